// Stand-in for DNN's PortalSettings: the portal of the current request, as the host resolves it from the alias.
using System;
using DotNetNuke.Entities.Tabs;

namespace DotNetNuke.Entities.Portals
{
    public class PortalSettings
    {
        public PortalSettings()
        {
            CultureCode = DefaultLanguage = "en-US";
        }

        public enum PortalAliasMapping
        {
            None,
            CanonicalUrl,
            Redirect
        }

        /// <summary>The settings of a portal, with its first alias and no active page.</summary>
        public PortalSettings(int portalId)
            : this(-1, portalId)
        {
        }

        /// <summary>The settings of a portal, with the page as active page and the portal's first alias.</summary>
        public PortalSettings(int tabId, int portalId)
            : this(tabId, FirstAlias(portalId))
        {
        }

        /// <summary>The settings of the alias's portal, with the page as active page.</summary>
        public PortalSettings(int tabId, PortalAliasInfo portalAlias)
            : this()
        {
            PortalAlias = portalAlias;
            PortalInfo portal = new PortalController().GetPortal(portalAlias.PortalID);
            PortalId = portal.PortalID;
            PortalName = portal.PortalName;
            HomeDirectory = DotNetNuke.Common.Globals.ApplicationPath + "/" + portal.HomeDirectory + "/";
            AdministratorId = portal.AdministratorId;
            AdministratorRoleId = portal.AdministratorRoleId;
            AdministratorRoleName = portal.AdministratorRoleName;
            HomeTabId = portal.HomeTabId;
            LoginTabId = portal.LoginTabId;
            UserTabId = portal.UserTabId;
            SplashTabId = portal.SplashTabId;
            AdminTabId = portal.AdminTabId;
            RegisterTabId = int.Parse(PortalController.GetPortalSetting("Register_TabId", PortalId, "-1"));
            PortalAliasMappingMode = (PortalAliasMapping)Enum.Parse(typeof(PortalAliasMapping), PortalController.GetPortalSetting("PortalAliasMapping", PortalId, "None"), true);
            ActiveTab = FindActiveTab(tabId);
        }

        /// <summary>The page, or where it is none of the portal's live pages, the home page or else the first live page, as DNN picks it.</summary>
        private TabInfo FindActiveTab(int tabId)
        {
            TabController tabs = new TabController();
            foreach (int id in new int[] { tabId, HomeTabId })
            {
                TabInfo tab = id == -1 ? null : tabs.GetTab(id, PortalId, false);
                if (tab != null && tab.PortalID == PortalId && !tab.IsDeleted)
                {
                    return tab;
                }
            }
            foreach (TabInfo tab in TabController.GetTabsBySortOrder(PortalId, null, true))
            {
                if (!tab.IsDeleted && tab.IsVisible)
                {
                    return tab;
                }
            }
            return null;
        }

        /// <summary>The alias's record (DNN 5 API), or null.</summary>
        public static PortalAliasInfo GetPortalAliasInfo(string portalAlias)
        {
            return PortalAliasController.GetPortalAliasInfo(portalAlias);
        }

        private static PortalAliasInfo FirstAlias(int portalId)
        {
            foreach (PortalAliasInfo alias in PortalAliasController.Instance.GetPortalAliasesByPortalId(portalId))
            {
                return alias;
            }
            return null;
        }

        public int PortalId { get; set; }

        public string PortalName { get; set; }

        /// <summary>The portal's folder as a URL path (e.g. /Portals/1/).</summary>
        public string HomeDirectory { get; set; }

        public string HomeDirectoryMapPath
        {
            get { return System.Web.Hosting.HostingEnvironment.MapPath(HomeDirectory); }
        }

        public int AdministratorId { get; set; }

        public PortalAliasInfo PortalAlias { get; set; }

        public string DefaultPortalAlias
        {
            get { return PortalAlias == null ? null : PortalAlias.HTTPAlias; }
        }

        public TabInfo ActiveTab { get; set; }

        /// <summary>What is done with requests on an alias other than the portal's first (portal setting PortalAliasMapping).</summary>
        public PortalAliasMapping PortalAliasMappingMode { get; set; }

        public int RegisterTabId { get; set; }

        public string CultureCode { get; set; }

        public bool ContentLocalizationEnabled { get; set; }

        public string LogoFile { get; set; }
        public string FooterText { get; set; }
        public DateTime ExpiryDate { get; set; }
        private int? _userRegistration;

        /// <summary>How users register (portal setting UserRegistration; private where unset).</summary>
        public int UserRegistration
        {
            get { return _userRegistration ?? int.Parse(PortalController.GetPortalSetting("UserRegistration", PortalId, "1")); }
            set { _userRegistration = value; }
        }
        public int BannerAdvertising { get; set; }
        public string Currency { get; set; }
        private string _email;

        /// <summary>The portal's mail address: its administrator's where not set.</summary>
        public string Email
        {
            get
            {
                if (_email == null)
                {
                    System.Data.DataTable admin = DotNetNuke.Data.HostData.Query("SELECT Email FROM {databaseOwner}{objectQualifier}Users WHERE UserID = @p0", AdministratorId);
                    return admin.Rows.Count == 0 ? null : (string)admin.Rows[0][0];
                }
                return _email;
            }
            set { _email = value; }
        }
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

        /// <summary>The portal of the current request.</summary>
        public static PortalSettings Current
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }

        /// <summary>The signed-in user of the request.</summary>
        public DotNetNuke.Entities.Users.UserInfo UserInfo
        {
            get { return DotNetNuke.Entities.Users.UserController.GetCurrentUserInfo(); }
        }

        public int UserId
        {
            get { return UserInfo.UserID; }
        }

        /// <summary>The portal's time zone (portal setting TimeZone, a time zone id; UTC when unset).</summary>
        public TimeZoneInfo TimeZone
        {
            get
            {
                string id = PortalController.GetPortalSetting("TimeZone", PortalId, null);
                return string.IsNullOrEmpty(id) ? TimeZoneInfo.Utc : TimeZoneInfo.FindSystemTimeZoneById(id);
            }
        }

        /// <summary>The host's settings by name (DNN 4 API), from the HostSettings table.</summary>
        public System.Collections.Hashtable HostSettings
        {
            get
            {
                System.Collections.Hashtable settings = new System.Collections.Hashtable();
                foreach (System.Data.DataRow row in DotNetNuke.Data.HostData.Query("SELECT SettingName, SettingValue FROM {databaseOwner}{objectQualifier}HostSettings").Rows)
                {
                    settings[row["SettingName"]] = row["SettingValue"];
                }
                return settings;
            }
        }

        /// <summary>The portal's time zone as minutes from UTC (DNN 4; portal setting TimeZoneOffset, 0 when unset).</summary>
        public int TimeZoneOffset
        {
            get { return int.Parse(PortalController.GetPortalSetting("TimeZoneOffset", PortalId, "0")); }
        }

        /// <summary>The portal's settings by name (DNN 4 API).</summary>
        public static System.Collections.Hashtable GetSiteSettings(int PortalId)
        {
            return DotNetNuke.Entities.Users.UserController.GetUserSettings(PortalId);
        }
    }

    public class PortalAliasInfo
    {
        public int PortalAliasID { get; set; }

        public int PortalID { get; set; }

        public string HTTPAlias { get; set; }

        /// <summary>Whether it is the portal's primary alias (the PortalAlias table's IsPrimary).</summary>
        public bool IsPrimary { get; set; }

        public string HttpAlias
        {
            get { return HTTPAlias; }
            set { HTTPAlias = value; }
        }
    }
}
