using System.IO;
using System.Reflection;
using System.Web;
using System.Xml.Serialization;
using ZalneLix.Fusion.LS.Client;

namespace ZalneLix.UMS_Pro.Tools.Licensing
{
    /// <summary>
    /// The licence key file (Config/umsprolic.rgv under the module's folder, XML) and the licence client of this
    /// assembly for a key and the request's alias.
    /// </summary>
    public static class LicenseUtilsConfig
    {
        public static LicenseUtility ReturnLicenseInstallationStatus(HttpRequest request, string licenseKey)
        {
            return new LicenseUtility(Assembly.GetExecutingAssembly(), licenseKey, Utils.ReturnProperAlias(request));
        }

        public static string ReturnLicenseKeyFileName()
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, "DesktopModules", "ZalneLix.UMS_Pro", "Config", "umsprolic.rgv");
        }

        public static void Serialize(string file, object o)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (StreamWriter writer = File.CreateText(file))
            {
                new XmlSerializer(o.GetType()).Serialize(writer, o);
            }
        }

        public static object Deserialize(string file, object o)
        {
            using (StreamReader reader = File.OpenText(file))
            {
                return new XmlSerializer(o.GetType()).Deserialize(reader);
            }
        }
    }
}
