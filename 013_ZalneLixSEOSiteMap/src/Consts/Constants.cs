/*
 * Holds the fixed values shared by the site map code: setting, session and cache key names, type
 * names in type-plus-assembly form, and XML fragments for sitemap and sitemap index output. It
 * also holds default file and culture names and layout selector codes. Every member is a
 * compile-time const, so each value is copied into any assembly that uses it when that assembly is
 * built, and a change here only takes effect once those assemblies are rebuilt.
 */
namespace ZalneLix.SEO.SiteMap.Consts
{
    /// <summary>
    /// Declared abstract so it cannot be instantiated; its members are read through the class name,
    /// as in Constants._c_XML_UrlEnd.
    /// </summary>
    public abstract class Constants
    {
        public const string C_CHILDTABS = "_childTabs";
        public const string C_HIERARCHY_ON_OFF = "C_HIERARCHY_ON_OFF";
        public const string C_HIERARCHY_START_LEVEL ="HierarchyStartLevel";
        /// <summary>
        /// Assembly-qualified type name: the text before the comma is the full type name and the
        /// text after it names the assembly, so both parts must match the built type.
        /// </summary>
        public const string C_SCHEDULER_TYPEFULLNAME = "ZalneLix.SiteMap.Schedule.Schedule,ZalneLix.SiteMap";
        public const string C_SCHEDULER_SETTINGS_TABMODULEIDS = "SiteMapTabModuleIDs";


        /// <summary>
        /// Same type-plus-assembly form as above; here a space follows the comma, which type-name
        /// parsing allows.
        /// </summary>
        public const string _c_ZALNELIX_GOOGLESITEMAP_HANDLER = "ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap";
        public const string _c_ZALNELIX_GSM_AXD = "ZalneLixGoogleSiteMap.axd";
        /// <summary>
        /// The _c_XML_ fragments from here on are plain text. Those with {0} are string.Format
        /// patterns that do no escaping, so a value holding &amp; or &lt; must be XML-escaped
        /// before it is inserted.
        /// </summary>
        public const string _c_XML_UrlsetStart = "<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">";
        public const string _c_XML_UrlsetStop = "</urlset>";
        public const string _c_XML_UrlStart = "<url>";
        public const string _c_XML_loc = "<loc>{0}</loc>";
        public const string _c_XML_lastmod = "<lastmod>{0}</lastmod>";
        public const string _c_XML_ChangeFreq = "<changefreq>{0}</changefreq>";
        public const string _c_XML_Priority = "<priority>{0}</priority>";
        public const string _c_XML_UrlEnd = "</url>";

        public const int _c_MaxSizeOfSitemapFile = 10485760; //10 MBytes = 10*1024*1024
        /// <summary>
        /// Count limit for url entries in one sitemap file, paired with the byte limit above.
        /// </summary>
        public const int _c_MaxNumberOfUrlsInSitemapFile = 50000;

        /// <summary>
        /// An XML declaration is only valid as the very first text of a document, so it must come
        /// before the urlset or sitemapindex start tag.
        /// </summary>
        public const string _c_XML_SitemapHeader = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
        public const string _c_XML_SitemapindexHeader = "<sitemapindex xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">";
        public const string _c_XML_SitemapindexItemStart = "<sitemap>";
        public const string _c_XML_SitemapindexItemStop = "</sitemap>";
        public const string _c_XML_SitemapindexEnd = "</sitemapindex>";

        public const string _c_SitemapCache = "SitemapCache";
        public const string _c_Schedule_TypeFullName = "ZalneLix.SEO.SiteMap.Utils.SchedulerCreateSitemap,ZalneLix.SEO.SiteMap";

        //session vars
        public const string _SESS_PicsTab = "SiteMapPicsTab";
        public const string _SESS_PicsLevel = "SiteMapPicsLevel";

        public const string _DEF_CSS_FILENAME = "default.css";
        public const string _DEF_UNORDERED_CSS_FILENAME = "default_unorder.css";
        public const string _DEF_LocalizationExtension = "All";
        public const string _DEF_DefaultLanguage = "en-US";
        public const string _DEF_LocalizationExtRootTabId = "-1";
        public const string _c_PortalRoot = "PortalRoot";
        public const string _c_SiteRoot = "SiteRoot";
        public const string _c_Mixed_layouts = "-2";
        public const string _c_Customized_Table_Cells = "-3";
        public const string _c_Basic_Tree_Layout = "-4";
        public const string _c_Unordered_List = "-5";
        public const string _c_Org_Chart = "-6";

        #region usage limitation
        public const string _c_ZalneLix_SiteMap_License_Domains_Cache = "ZalneLix_SiteMap_License_Domains_Cache";
        public const string _c_ZalneLix_SiteMap_License_IsExpired_Cache = "ZalneLix_SiteMap_License_IsExpired_Cache";
        public const string _c_ZalneLix_SiteMap_License_Trial_Guid = "00000000-0000-0000-0000-000000000000";
        public const int _c_ZalneLix_SiteMap_License_CacheTimeout = 15;
        public const string _c_ZalneLix_SiteMap_License_NoOfDaysLeft_Cache = "ZalneLix_SiteMap_License_NoOfDaysLeft_Cache";
        public const string _c_CONFIGURATION_FOLDERNAME = "Config";
        public const string _c_LicenseKeyFileName = "sitemaplic.rgv";
        public const string _c_LicenseKeyFileNameTXT = "sitemaplic.txt";
        #endregion

        #region SiteMap Schedule
        public const string _c_ZALNELIX_SiteMap_TabsPortalAlias_Cache = "ZALNELIX_SiteMap_TabsPortalAlias_Cache";
        #endregion
        #region Sitemap type
        public const string _c_Sett_Type = "type";
        #endregion

    }
}
