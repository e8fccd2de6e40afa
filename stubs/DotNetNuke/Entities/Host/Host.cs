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

        private static string GetString(string settingName)
        {
            DataTable setting = HostData.Query("SELECT SettingValue FROM {databaseOwner}{objectQualifier}HostSettings WHERE SettingName = @p0", settingName);
            return setting.Rows.Count == 0 ? null : (string)setting.Rows[0][0];
        }
    }
}
