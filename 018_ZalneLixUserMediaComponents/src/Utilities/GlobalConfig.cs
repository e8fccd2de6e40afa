/*
 * Keeps the license key and domain in an XML-serialized Config.udm file in the module folder. Load
 * returns an instance with empty strings when the file is absent. Save deletes any existing file
 * and writes the whole object again. LicensingControl is what reads and writes it.
 */
using System.Web;
using DotNetNuke.Common.Lists;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using System.Xml.Serialization;
using System.IO;

namespace ZalneLix.UserMediaComponents.Utilities
{
    public class GlobalConfig
    {
        /// <summary>
        /// XmlSerializer writes these public fields. Both stay empty until a caller assigns them
        /// and calls Save.
        /// </summary>
        public string Key = string.Empty;
        public string Domain = string.Empty;

        public static GlobalConfig Load()
        {

            string configPath = HttpContext.Current.Server.MapPath(Constants._path_Module + "Config.udm");

            if (File.Exists(configPath))
            {
                XmlSerializer serial = new XmlSerializer(typeof(GlobalConfig));
                Stream stream = File.OpenRead(configPath);
                GlobalConfig config = (GlobalConfig)serial.Deserialize(stream);
                stream.Close();
                return config;
            }
            else
            {
                return new GlobalConfig();
            }
        }

        public void Save()
        {

            string configPath = HttpContext.Current.Server.MapPath(Constants._path_Module + "Config.udm");

            //Check for any existing file and delete it if found
            if (File.Exists(configPath))
            {
                File.Delete(configPath);
            }

            //Create directory if check fails
            if (!Directory.Exists(Path.GetDirectoryName(configPath)))
            {
                // Creates the module folder when missing so File.Create has a directory to write
                // into.
                Directory.CreateDirectory(Path.GetDirectoryName(configPath));
            }
            Stream stream = File.Create(configPath);
            XmlSerializer serial = new XmlSerializer(typeof(GlobalConfig));
            serial.Serialize(stream, this);
            stream.Close();
        }

    }
}
