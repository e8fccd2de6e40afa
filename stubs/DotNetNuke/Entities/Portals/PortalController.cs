// Stand-in for DNN's PortalController and PortalInfo: the portals of the Portals table.
using System;
using System.Collections;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Portals
{
    public class PortalInfo : DotNetNuke.Abstractions.Portals.IPortalInfo
    {
        public PortalInfo()
        {
            DefaultLanguage = "en-US";
            HomeTabId = AdminTabId = SuperTabId = SplashTabId = LoginTabId = UserTabId = -1;
        }

        public int PortalID { get; set; }
        public string PortalName { get; set; }
        public string HomeDirectory { get; set; }
        public int AdministratorId { get; set; }
        public string LogoFile { get; set; }
        public string FooterText { get; set; }
        public DateTime ExpiryDate { get; set; }
        public int UserRegistration { get; set; }
        public int BannerAdvertising { get; set; }
        public string Currency { get; set; }
        public string Email { get; set; }
        public float HostFee { get; set; }
        public int HostSpace { get; set; }
        public int PageQuota { get; set; }
        public int UserQuota { get; set; }
        public int AdministratorRoleId { get; set; }
        public string AdministratorRoleName { get; set; }
        public int RegisteredRoleId { get; set; }
        public string RegisteredRoleName { get; set; }
        public string Description { get; set; }
        public string KeyWords { get; set; }
        public string BackgroundFile { get; set; }
        public Guid GUID { get; set; }
        public int AdminTabId { get; set; }
        public int SuperTabId { get; set; }
        public int SplashTabId { get; set; }
        public int HomeTabId { get; set; }
        public int LoginTabId { get; set; }
        public int UserTabId { get; set; }
        public string DefaultLanguage { get; set; }
        public int Pages { get; set; }
        public int Users { get; set; }
        public string CultureCode { get; set; }

        public string ProcessorUserId { get; set; }

        public int RegisterTabId { get; set; }

        /// <summary>DNN 9's name of the portal's id (IPortalInfo).</summary>
        public int PortalId
        {
            get { return PortalID; }
        }

        public int SiteLogHistory { get; set; }
    }

    public interface IPortalController
    {
        PortalInfo GetPortal(int portalId);

        ArrayList GetPortals();

        PortalSettings GetCurrentPortalSettings();
    }

    public class PortalController : ServiceLocator<IPortalController, PortalController>, IPortalController
    {

        public PortalInfo GetPortal(int portalId)
        {
            ArrayList portals = Read("WHERE p.PortalID = @p0", portalId);
            return portals.Count == 0 ? null : (PortalInfo)portals[0];
        }

        public ArrayList GetPortals()
        {
            return Read("ORDER BY p.PortalID");
        }

        PortalSettings IPortalController.GetCurrentPortalSettings()
        {
            return GetCurrentPortalSettings();
        }

        /// <summary>The portals whose names are like the pattern (SQL LIKE), a page of them, and their count.</summary>
        public static ArrayList GetPortalsByName(string nameToMatch, int pageIndex, int pageSize, ref int totalRecords)
        {
            ArrayList portals = Read("WHERE p.PortalName LIKE @p0 ORDER BY p.PortalID", nameToMatch);
            totalRecords = portals.Count;
            int start = Math.Min(pageIndex * pageSize, portals.Count);
            return portals.GetRange(start, Math.Min(pageSize, portals.Count - start));
        }

        /// <summary>A setting of the portal (the PortalSettings table), or the default where it has none.</summary>
        public static string GetPortalSetting(string settingName, int portalId, string defaultValue)
        {
            System.Data.DataTable setting = HostData.Query("SELECT SettingValue FROM {databaseOwner}{objectQualifier}PortalSettings WHERE PortalID = @p0 AND SettingName = @p1", portalId, settingName);
            // An empty stored value comes back here as the empty string, where DNN gives the
            // default for it as well.
            return setting.Rows.Count == 0 ? defaultValue : (string)setting.Rows[0][0];
        }

        public static bool GetPortalSettingAsBoolean(string key, int portalId, bool defaultValue)
        {
            string setting = GetPortalSetting(key, portalId, null);
            // Only TRUE or Y, in any case, count as true here, and an empty value gives false; DNN
            // also takes any value starting with Y as true and gives the default for an empty
            // value.
            return setting == null ? defaultValue : setting.ToUpperInvariant() == "TRUE" || setting.ToUpperInvariant() == "Y";
        }

        /// <summary>The portal of the current request.</summary>
        public static PortalSettings GetCurrentPortalSettings()
        {
            return HttpContext.Current == null ? null : (PortalSettings)HttpContext.Current.Items["PortalSettings"];
        }

        private static ArrayList Read(string where, params object[] values)
        {
            return CBO.FillCollection(HostData.Query("SELECT p.*, r.RoleName AS AdministratorRoleName FROM {databaseOwner}{objectQualifier}Portals p " +
                "LEFT JOIN {databaseOwner}{objectQualifier}Roles r ON r.RoleID = p.AdministratorRoleId " + where, values).CreateDataReader(), typeof(PortalInfo));
        }

        /// <summary>The portal whose data the portal shares (itself: the host keeps no shared portal groups).</summary>
        public static int GetEffectivePortalId(int portalId)
        {
            return portalId;
        }

        /// <summary>The portal's settings (the PortalSettings table) by name.</summary>
        public static System.Collections.Generic.Dictionary<string, string> GetPortalSettingsDictionary(int portalId)
        {
            System.Collections.Generic.Dictionary<string, string> settings = new System.Collections.Generic.Dictionary<string, string>();
            foreach (System.Data.DataRow row in HostData.Query("SELECT SettingName, SettingValue FROM {databaseOwner}{objectQualifier}PortalSettings WHERE PortalID = @p0", portalId).Rows)
            {
                settings[row["SettingName"].ToString()] = row["SettingValue"].ToString();
            }
            return settings;
        }
    }

    public interface IPortalAliasController
    {
        PortalAliasInfo GetPortalAlias(string alias);

        System.Collections.Generic.IEnumerable<PortalAliasInfo> GetPortalAliasesByPortalId(int portalId);
    }

    public class PortalAliasController : ServiceLocator<IPortalAliasController, PortalAliasController>, IPortalAliasController, DotNetNuke.Abstractions.Portals.IPortalAliasService
    {
        public PortalAliasInfo GetPortalAlias(string alias)
        {
            ArrayList aliases = Read("WHERE a.HTTPAlias = @p0", alias);
            return aliases.Count == 0 ? null : (PortalAliasInfo)aliases[0];
        }

        public static PortalAliasInfo GetPortalAliasInfo(string alias)
        {
            return Instance.GetPortalAlias(alias);
        }

        /// <summary>The portal's aliases by alias.</summary>
        public PortalAliasCollection GetPortalAliasByPortalID(int portalId)
        {
            PortalAliasCollection aliases = new PortalAliasCollection();
            foreach (PortalAliasInfo alias in GetPortalAliasesByPortalId(portalId))
            {
                aliases.Add(alias.HTTPAlias, alias);
            }
            return aliases;
        }

        /// <summary>The portal's alias that the address's domain is, or null.</summary>
        public static string GetPortalAliasByPortal(int portalId, string portalAlias)
        {
            foreach (PortalAliasInfo alias in Instance.GetPortalAliasesByPortalId(portalId))
            {
                if (string.Equals(alias.HTTPAlias, portalAlias, StringComparison.OrdinalIgnoreCase))
                {
                    return alias.HTTPAlias;
                }
            }
            return null;
        }

        /// <summary>The alias of the page's portal that the address's domain is, or null.</summary>
        public static string GetPortalAliasByTab(int tabId, string portalAlias)
        {
            DotNetNuke.Entities.Tabs.TabInfo tab = new DotNetNuke.Entities.Tabs.TabController().GetTab(tabId);
            return tab == null ? null : GetPortalAliasByPortal(tab.PortalID, portalAlias);
        }

        public int AddPortalAlias(PortalAliasInfo portalAlias)
        {
            // Only the portal id and the alias are stored here; DNN's AddPortalAlias also saves
            // the alias's culture, skin, browser type and primary flag, and clears its alias
            // cache.
            portalAlias.PortalAliasID = Convert.ToInt32(HostData.Query("INSERT INTO {databaseOwner}{objectQualifier}PortalAlias (PortalID, HTTPAlias) VALUES (@p0, @p1); SELECT LAST_INSERT_ID()",
                portalAlias.PortalID, portalAlias.HTTPAlias).Rows[0][0]);
            return portalAlias.PortalAliasID;
        }

        public void DeletePortalAlias(int portalAliasId)
        {
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}PortalAlias WHERE PortalAliasID = @p0", portalAliasId);
        }

        public PortalAliasInfo GetPortalAlias(string alias, int portalId)
        {
            ArrayList aliases = Read("WHERE a.HTTPAlias = @p0 AND a.PortalID = @p1", alias, portalId);
            return aliases.Count == 0 ? null : (PortalAliasInfo)aliases[0];
        }

        public System.Collections.Generic.IEnumerable<PortalAliasInfo> GetPortalAliasesByPortalId(int portalId)
        {
            foreach (PortalAliasInfo alias in Read("WHERE a.PortalID = @p0 ORDER BY a.PortalAliasID", portalId))
            {
                yield return alias;
            }
        }

        private static ArrayList Read(string where, params object[] values)
        {
            return CBO.FillCollection(HostData.Query("SELECT a.* FROM {databaseOwner}{objectQualifier}PortalAlias a " + where, values).CreateDataReader(), typeof(PortalAliasInfo));
        }

        /// <summary>All portals' aliases by alias (DNN 5 API).</summary>
        public PortalAliasCollection GetPortalAliases()
        {
            PortalAliasCollection aliases = new PortalAliasCollection();
            foreach (PortalAliasInfo alias in Read("ORDER BY a.PortalAliasID"))
            {
                aliases.Add(alias.HTTPAlias, alias);
            }
            return aliases;
        }
    }

    /// <summary>A portal's aliases by alias (DNN 5 API); enumerating it gives DictionaryEntry items.</summary>
    public class PortalAliasCollection : DictionaryBase
    {
        public PortalAliasInfo this[string key]
        {
            get { return (PortalAliasInfo)Dictionary[key]; }
        }

        public void Add(string key, PortalAliasInfo value)
        {
            Dictionary.Add(key, value);
        }

        public ICollection Keys
        {
            get { return Dictionary.Keys; }
        }
    }
}
