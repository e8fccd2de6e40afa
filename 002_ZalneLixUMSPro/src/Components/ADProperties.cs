/*
 * Reads property names from an XML file under the module's Tools folder by deserializing it into
 * an ADProperties instance and returning its PropertiesList. When the file is missing, an empty
 * list comes back instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using System.Xml.Serialization;

namespace ZalneLix.UMS_Pro.Components
{
    public class ADProperties
    {
        public List<string> PropertiesList;

        public static List<string> GetPropertiesList()
        {
            string FileFullPath = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UMS_Pro/Tools/ADProperties.xml");
            if (File.Exists(FileFullPath))
            {
                // XmlSerializer can only fill this object if the element names in the file match
                // this class and its public field.
                XmlSerializer deserializer = new XmlSerializer(typeof(ADProperties));
                Stream fs = File.OpenRead(FileFullPath);
                ADProperties adProperties = (ADProperties)deserializer.Deserialize(fs);
                fs.Close();
                return adProperties.PropertiesList;
            }
            else
            {
                return new List<string>();
            }
        }
    }
}
