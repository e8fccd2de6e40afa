// Stand-in for DNN's HostController: the host settings (table HostSettings).
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Controllers
{
    public class HostController
    {
        private static readonly HostController _instance = new HostController();

        public static HostController Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// This reads the table on every call, whereas DNN's HostController serves the settings
        /// from its cache.
        /// </summary>
        public Dictionary<string, string> GetSettingsDictionary()
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            foreach (DataRow row in HostData.Query("SELECT SettingName, SettingValue FROM {databaseOwner}{objectQualifier}HostSettings").Rows)
            {
                settings[(string)row["SettingName"]] = row["SettingValue"] as string ?? "";
            }
            return settings;
        }
    }
}
