// Stand-in for DNN's Host settings: values of the HostSettings table.
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Host
{
    public class Host
    {
        /// <summary>The installation's own identifier, made by the host's install.</summary>
        public static string GUID
        {
            get { return GetString("GUID"); }
        }

        /// <summary>Whether page addresses go through the friendly-URL provider (host setting UseFriendlyUrls, "Y").</summary>
        public static bool UseFriendlyUrls
        {
            get { return GetString("UseFriendlyUrls") == "Y"; }
        }

        /// <summary>How much the host caches (host setting PerformanceSetting, a number; moderate caching when unset).</summary>
        public static DotNetNuke.Common.Globals.PerformanceSettings PerformanceSetting
        {
            get
            {
                string setting = GetString("PerformanceSetting");
                return setting == null ? DotNetNuke.Common.Globals.PerformanceSettings.ModerateCaching : (DotNetNuke.Common.Globals.PerformanceSettings)int.Parse(setting);
            }
        }

        /// <summary>Whether pages have a copy per language (host setting EnableContentLocalization, "True").</summary>
        public static bool EnableContentLocalization
        {
            get { return GetString("EnableContentLocalization") == "True"; }
        }

        /// <summary>The host's own portal (host setting HostPortalId; none when unset).</summary>
        public static int HostPortalID
        {
            get
            {
                string setting = GetString("HostPortalId");
                return setting == null ? -1 : int.Parse(setting);
            }
        }

        private static string GetString(string settingName)
        {
            DataTable setting = HostData.Query("SELECT SettingValue FROM {databaseOwner}{objectQualifier}HostSettings WHERE SettingName = @p0", settingName);
            return setting.Rows.Count == 0 ? null : (string)setting.Rows[0][0];
        }

        /// <summary>The file extensions users may upload (host setting FileExtensions, comma-separated).</summary>
        public static DotNetNuke.Entities.Controllers.FileExtensionWhitelist AllowedExtensionWhitelist
        {
            get { return new DotNetNuke.Entities.Controllers.FileExtensionWhitelist(GetString("FileExtensions") ?? ""); }
        }

        /// <summary>The host's SMTP server (host setting SMTPServer); mail goes where the host's mailSettings say.</summary>
        public static string SMTPServer
        {
            get { return GetString("SMTPServer"); }
        }

        public static string SMTPAuthentication
        {
            get { return GetString("SMTPAuthentication"); }
        }

        public static string SMTPUsername
        {
            get { return GetString("SMTPUsername"); }
        }

        public static string SMTPPassword
        {
            get { return GetString("SMTPPassword"); }
        }

        /// <summary>The host's own address (host setting HostEmail), sender of the host's mail.</summary>
        public static string HostEmail
        {
            get { return GetString("HostEmail"); }
        }
    }
}
