/*
 * Loads the list of directory property names from an XML file under the module folder,
 * deserialising it into this class so that the root element's list becomes PropertiesList.
 */
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using System.Xml.Serialization;

namespace ZalneLix.UMS.Tools
{
    /// <summary>
    /// The directory properties the LDAP import offers for mapping, read from Tools/ADProperties.xml.
    /// </summary>
    public class ADProperties
    {
        public List<string> PropertiesList;

        public static List<string> GetPropertiesList()
        {
            string fileFullPath = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UMS/Tools/ADProperties.xml");
            // A missing file yields an empty list instead of an error.
            if (!File.Exists(fileFullPath))
            {
                return new List<string>();
            }
            using (Stream fs = File.OpenRead(fileFullPath))
            {
                return ((ADProperties)new XmlSerializer(typeof(ADProperties)).Deserialize(fs)).PropertiesList;
            }
        }
    }
}
