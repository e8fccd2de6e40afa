// Stand-in for DNN's ModuleController: module instances and their settings, from the Modules, TabModules,
// ModuleDefinitions, DesktopModules and (Tab)ModuleSettings tables.
using System.Collections;
using System.Data;
using DotNetNuke.Data;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Modules
{
    public interface IModuleController
    {
        ModuleInfo GetTabModule(int tabModuleId);

        void UpdateModuleSetting(int moduleId, string settingName, string settingValue);
    }

    public class ModuleController : ServiceLocator<IModuleController, ModuleController>, IModuleController
    {
        private const string ModuleQuery = "SELECT m.ModuleID, m.ModuleDefID, m.PortalID, m.IsDeleted, tm.TabID, tm.TabModuleID, tm.ModuleTitle, " +
            "dm.DesktopModuleID, dm.ModuleName, dm.FriendlyName, dm.FolderName " +
            "FROM {databaseOwner}{objectQualifier}Modules m JOIN {databaseOwner}{objectQualifier}TabModules tm ON tm.ModuleID = m.ModuleID " +
            "JOIN {databaseOwner}{objectQualifier}ModuleDefinitions md ON md.ModuleDefID = m.ModuleDefID " +
            "JOIN {databaseOwner}{objectQualifier}DesktopModules dm ON dm.DesktopModuleID = md.DesktopModuleID ";

        public ModuleInfo GetTabModule(int tabModuleId)
        {
            ArrayList modules = Read("WHERE tm.TabModuleID = @p0", tabModuleId);
            return modules.Count == 0 ? null : (ModuleInfo)modules[0];
        }

        /// <summary>The portal's module instances whose module definition has the friendly name.</summary>
        public ArrayList GetModulesByDefinition(int portalId, string friendlyName)
        {
            return Read("WHERE m.PortalID = @p0 AND md.FriendlyName = @p1", portalId, friendlyName);
        }

        /// <summary>The portal's first module instance of the definition, or null.</summary>
        public ModuleInfo GetModuleByDefinition(int portalId, string friendlyName)
        {
            ArrayList modules = GetModulesByDefinition(portalId, friendlyName);
            return modules.Count == 0 ? null : (ModuleInfo)modules[0];
        }

        public ArrayList GetModules(int portalId)
        {
            return Read("WHERE m.PortalID = @p0", portalId);
        }

        /// <summary>Shows the module on another page too (a new TabModules row), with the page settings where asked.</summary>
        public void CopyModule(int moduleId, int fromTabId, int toTabId, string toPaneName, bool includeSettings)
        {
            // toPaneName is ignored, and the new TabModules row gets only the page, module and
            // title, whereas DNN's CopyModule places the module in that pane.
            DataTable from = HostData.Query("SELECT TabModuleID, ModuleTitle FROM {databaseOwner}{objectQualifier}TabModules WHERE ModuleID = @p0 AND TabID = @p1", moduleId, fromTabId);
            if (from.Rows.Count == 0)
            {
                return;
            }
            int tabModuleId = System.Convert.ToInt32(HostData.Query("INSERT INTO {databaseOwner}{objectQualifier}TabModules (TabID, ModuleID, ModuleTitle) VALUES (@p0, @p1, @p2); SELECT LAST_INSERT_ID()",
                toTabId, moduleId, from.Rows[0]["ModuleTitle"]).Rows[0][0]);
            if (includeSettings)
            {
                HostData.Execute("INSERT INTO {databaseOwner}{objectQualifier}TabModuleSettings (TabModuleID, SettingName, SettingValue) " +
                    "SELECT @p0, SettingName, SettingValue FROM {databaseOwner}{objectQualifier}TabModuleSettings WHERE TabModuleID = @p1", tabModuleId, from.Rows[0]["TabModuleID"]);
            }
        }

        public void UpdateModuleSetting(int moduleId, string settingName, string settingValue)
        {
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}ModuleSettings WHERE ModuleID = @p0 AND SettingName = @p1; " +
                "INSERT INTO {databaseOwner}{objectQualifier}ModuleSettings (ModuleID, SettingName, SettingValue) VALUES (@p0, @p1, @p2)",
                moduleId, settingName, settingValue);
        }

        public void UpdateTabModuleSetting(int tabModuleId, string settingName, string settingValue)
        {
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}TabModuleSettings WHERE TabModuleID = @p0 AND SettingName = @p1; " +
                "INSERT INTO {databaseOwner}{objectQualifier}TabModuleSettings (TabModuleID, SettingName, SettingValue) VALUES (@p0, @p1, @p2)",
                tabModuleId, settingName, settingValue);
        }

        private static ArrayList Read(string where, params object[] values)
        {
            ArrayList modules = new ArrayList();
            foreach (DataRow row in HostData.Query(ModuleQuery + where, values).Rows)
            {
                ModuleInfo module = new ModuleInfo();
                module.ModuleID = (int)row["ModuleID"];
                module.ModuleDefID = (int)row["ModuleDefID"];
                module.PortalID = (int)row["PortalID"];
                module.IsDeleted = System.Convert.ToBoolean(row["IsDeleted"]);
                module.TabID = (int)row["TabID"];
                module.TabModuleID = (int)row["TabModuleID"];
                module.ModuleTitle = (string)row["ModuleTitle"];
                module.DesktopModule = new DesktopModuleInfo();
                module.DesktopModule.DesktopModuleID = (int)row["DesktopModuleID"];
                module.DesktopModule.ModuleName = (string)row["ModuleName"];
                module.DesktopModule.FriendlyName = (string)row["FriendlyName"];
                module.DesktopModule.FolderName = (string)row["FolderName"];
                modules.Add(module);
            }
            return modules;
        }

        internal static Hashtable ReadSettings(string table, string keyColumn, int key)
        {
            Hashtable settings = new Hashtable();
            foreach (DataRow row in HostData.Query("SELECT SettingName, SettingValue FROM {databaseOwner}{objectQualifier}" + table + " WHERE " + keyColumn + " = @p0", key).Rows)
            {
                settings[row["SettingName"]] = row["SettingValue"] == System.DBNull.Value ? null : row["SettingValue"];
            }
            return settings;
        }

        /// <summary>Marks the module's content changed (drops the cached module output).</summary>
        public static void SynchronizeModule(int moduleID)
        {
            DotNetNuke.Common.Utilities.DataCache.ClearCache();
        }

        /// <summary>The module instance on the page (or on its first page where the page is -1), or null.</summary>
        public ModuleInfo GetModule(int moduleId, int tabId, bool ignoreCache)
        {
            // ignoreCache is not used and every call reads the tables, whereas DNN's
            // ModuleController serves modules from its cache unless asked to bypass it.
            ArrayList modules = tabId == -1 ? Read("WHERE m.ModuleID = @p0", moduleId) : Read("WHERE m.ModuleID = @p0 AND tm.TabID = @p1", moduleId, tabId);
            return modules.Count == 0 ? null : (ModuleInfo)modules[0];
        }

        public ModuleInfo GetModule(int moduleId)
        {
            return GetModule(moduleId, -1, false);
        }

        /// <summary>The module's settings (ModuleSettings table).</summary>
        public Hashtable GetModuleSettings(int moduleId)
        {
            return ReadSettings("ModuleSettings", "ModuleID", moduleId);
        }

        public Hashtable GetTabModuleSettings(int tabModuleId)
        {
            return ReadSettings("TabModuleSettings", "TabModuleID", tabModuleId);
        }

        /// <summary>The page's modules by module id.</summary>
        public System.Collections.Generic.Dictionary<int, ModuleInfo> GetTabModules(int tabId)
        {
            System.Collections.Generic.Dictionary<int, ModuleInfo> modules = new System.Collections.Generic.Dictionary<int, ModuleInfo>();
            foreach (ModuleInfo module in Read("WHERE tm.TabID = @p0", tabId))
            {
                modules[module.ModuleID] = module;
            }
            return modules;
        }
    }
}
