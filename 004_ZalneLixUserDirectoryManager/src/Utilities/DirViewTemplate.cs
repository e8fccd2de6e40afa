/*
 * XML-serializable template for the directory view, stored as a .tpl file in the templates folder.
 * LoadTemplate deserializes a file into an instance and falls back to a fresh default instance
 * when the file is absent. SaveTemplate replaces the file with the serialized current instance.
 */
using System.Xml.Serialization;

namespace ZalneLix.UserDirectoryManager.Utilities
{
    /// <summary>
    /// This class is a view-model for template in DirectoryView
    /// </summary>
    /// 
    [XmlRoot("template")]
    public class DirViewTemplate
    {
        /// <summary>
        /// XmlSerializer writes public fields. These two are mapped to the maintemplate and
        /// usertemplate elements, while the other fields use their own names as element names.
        /// </summary>
        [XmlElement("maintemplate")]
        public string _maintemplate;

        [XmlElement("usertemplate")]
        public string _usertemplate;

        /// <summary>
        /// The field initializers supply the value kept when a loaded file has no element for that
        /// field, because deserialization starts from a newly constructed instance.
        /// </summary>
        public string _detailPageField = "-1";

        public string _vcardField = "-1";

        public bool _formatEmail = true;

        
        /// <summary>
        /// Loads a template file from the DirectoryView template directory
        /// </summary>
        /// <param name="fileName">Name of the template file</param>
        /// <returns>An <see cref="ZalneLix.UserDirectoryManager.Utilities.DirViewTemplate"/> instance.</returns>
        public static DirViewTemplate LoadTemplate(string fileName)
        {
            // Any extension on fileName is dropped and .tpl appended; for example, list.html maps
            // to list.tpl in the templates folder.
            string path = System.Web.Hosting.HostingEnvironment.MapPath(Const._path_DirView_Templates + "\\") + System.IO.Path.GetFileNameWithoutExtension(fileName) + ".tpl";
            // A missing file yields a default instance rather than an error.
            if (System.IO.File.Exists(path))
            {
                // read the values saved in file
                XmlSerializer xs = new XmlSerializer(typeof(DirViewTemplate));
                System.IO.Stream s = System.IO.File.OpenRead(path);
                DirViewTemplate template = (DirViewTemplate)xs.Deserialize(s);
                s.Close();

                return template;
            }
            else
                return new DirViewTemplate();
        }

        
        /// <summary>
        /// Saves a template file
        /// </summary>
        /// <param name="fileName">Name of the template file</param>
        public void SaveTemplate(string fileName)
        {
            // Get the file to save to
            string path = System.Web.HttpContext.Current.Server.MapPath(Const._path_DirView_Templates + "\\") + fileName + ".tpl";

            // Delete the old file if one already exists
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);

            // Create the directory if it doesnt exist
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path))) System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));

            // create the new file.
            System.IO.FileStream fs = System.IO.File.Create(path);

            // save it
            XmlSerializer xs = new XmlSerializer(typeof(DirViewTemplate));
            // Writes this instance under the template root element. The path built above appends
            // .tpl to fileName as given, without stripping an extension, so pass the bare name
            // that LoadTemplate will map back to the same file.
            xs.Serialize(fs, this);

            // close the stream
            fs.Close();
        }
    }
}
