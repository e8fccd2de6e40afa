/*
 * Holds which user fields (first name, last name, display name, email) are audited for a portal,
 * and stores them as an XML file under the site's audit settings folder. LoadSettings and
 * SaveSettings map the same folder and naming, so a file saved under a name is read back by
 * loading that name.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace ZalneLix.UMS.Audit
{
    [Serializable]
    public class UserAuditSettings
    {


        #region Constructors

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor and runs it before filling in
        /// members, so any element missing from a file keeps these defaults: all four fields
        /// audited and portal id -1.
        /// </summary>
        public UserAuditSettings()
        {
            PortalId = -1;
            EnableFirstName = true;
            EnableLastName = true;
            EnableDisplayName = true;
            EnableEmail = true;
        }
        #endregion

        #region Public Properties
        public int PortalId { get; set; }
        public Boolean EnableFirstName { get; set; }
        public Boolean EnableLastName { get; set; }
        public Boolean EnableDisplayName { get; set; }
        public Boolean EnableEmail { get; set; }


        #endregion

        #region Public Methods
        /// <summary>
        /// Loads a UserAuditSettings file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static UserAuditSettings LoadSettings(string fileName)
        {
            // The name gets ".xml" appended under the mapped settings folder, e.g. name "X" maps
            // to the folder's X.xml.
            string xmlPath = HttpContext.Current.Server.MapPath(Tools.Consts._c_path_UsersAuditSettings + "/" + fileName + ".xml");

            // A missing file is not an error: a fresh default object is returned and nothing is
            // written.
            if (File.Exists(xmlPath))
            {
                var serializer = new XmlSerializer(typeof(UserAuditSettings));
                FileStream stream = File.OpenRead(xmlPath);
                // DTD processing is prohibited and no resolver is set, so the document cannot pull
                // in external entities.
                XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                UserAuditSettings setting = (UserAuditSettings)serializer.Deserialize(reader);
                stream.Close();

                return setting;
            }
            else
            {
                return (new UserAuditSettings());
            }
        }

        /// <summary>
        /// Saves a UserAuditSettings file
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveSettings(string fileName)
        {
            string xmlPath = HttpContext.Current.Server.MapPath(Tools.Consts._c_path_UsersAuditSettings + "/" + fileName + ".xml");

            // Any existing file is deleted and a new one is created, and the folder is created on
            // the first save.
            if (File.Exists(xmlPath))
            {
                File.Delete(xmlPath);
            }
            if (!Directory.Exists(Path.GetDirectoryName(xmlPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(xmlPath));
            }
            FileStream stream = File.Create(xmlPath);
            XmlSerializer serializer = new XmlSerializer(typeof(UserAuditSettings));
            serializer.Serialize(stream, this);
            stream.Close();
        }

        #endregion
    }
}
