/*
 * Keeps the list of audited profile properties in one XML file per name under the settings folder.
 * LoadSettings deserializes that file or, when it is missing, returns the defaults, and
 * SaveSettings writes the object back, replacing any earlier file.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;

namespace ZalneLix.UMS_Pro.Components.Audit
{
    /// <summary>
    /// The profile properties audited in a portal (ids followed by a comma; an empty list audits every property),
    /// one XML file per portal.
    /// </summary>
    [Serializable]
    public class ProfileAuditSettings
    {
        public int PortalId { get; set; }
        public string EnableProfileList { get; set; }

        /// <summary>
        /// These defaults are what LoadSettings returns when there is no file, and the empty list
        /// there means every property is audited.
        /// </summary>
        public ProfileAuditSettings()
        {
            PortalId = -1;
            EnableProfileList = string.Empty;
        }

        public static ProfileAuditSettings LoadSettings(string fileName)
        {
            // MapPath goes through HttpContext.Current, so a current HTTP request is needed.
            string path = HttpContext.Current.Server.MapPath(Consts._c_path_ProfileAuditSettings + "/" + fileName + ".xml");
            if (File.Exists(path))
            {
                XmlSerializer xs = new XmlSerializer(typeof(ProfileAuditSettings));
                using (FileStream sr = File.OpenRead(path))
                {
                    return (ProfileAuditSettings)xs.Deserialize(sr);
                }
            }

            return new ProfileAuditSettings();
        }

        public void SaveSettings(string fileName)
        {
            string path = HttpContext.Current.Server.MapPath(Consts._c_path_ProfileAuditSettings + "/" + fileName + ".xml");
            // The folder is created on the first save, and File.Create then truncates any existing
            // file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream sw = File.Create(path))
            {
                new XmlSerializer(typeof(ProfileAuditSettings)).Serialize(sw, this);
            }
        }
    }
}
