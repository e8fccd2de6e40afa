/*
 * Gathers the plugin's shared string and number values in one place: cache keys,
 * assembly-qualified type names, configuration attribute names, file and folder names, file
 * extensions and HTTP header names. Other classes read them through the type name, for example
 * TabsDictionary and PortalSettingsDictionaryController for their cache keys. The upper part holds
 * compile-time const values, which are copied into every caller at build time. The lower part
 * holds static fields, which are read at run time.
 */
using System;

namespace ZalneLix.SEO.URLProvider.Config
{
    /// <summary>
    /// Abstract only to block creating instances, since every member is static or const and is
    /// reached through the type name.
    /// </summary>
    public abstract class Consts
    {
		#region vars1

		/// <summary>
		/// Character class matching any single character that is not an ASCII letter, digit or
		/// space; in "Café &amp; Bar" it matches "é" and "&amp;" and nothing else.
		/// </summary>
		public const string REGEXMATCHEXPRESSION = "[^a-zA-Z0-9 ]";
		/// <summary>
		/// Written as "Namespace.Type, Assembly", the form Type.GetType and configuration type
		/// attributes accept. It must match the real namespace and assembly name to resolve.
		/// </summary>
		public const string _c_ZALNELIX_COMBINE_HANDLER = "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider";
		public const string _c_ZALNELIX_ROBOTS_HANDLER = "ZalneLix.SEO.URLProvider.Utils.Robots.RobotsHandler, ZalneLix.SEO.URLProvider";
		#endregion

		#region Cache Keys

		// Cache for Tabs in DNN Control Panel to Mark Tabs with their noindex property 
		public const string _c_ZALNELIX_SEOEUP_tabNoindex_Cache = "ZALNELIX_SEOEUP_tabNoindex_Cache";

		#endregion

		#region Language String in URL format

		/// <summary>
		/// Used by the PortalConfiguration constructor as the default for
		/// FormatOfLanguageStringInURL when a settings file gives none.
		/// </summary>
		public const string _c_DefaultFormatOfLanguageStringInURL = "/lang/xx-zz-YYYY/";

		#endregion

		#region cache list of domains redirects

		// Cache of list of domains redirects
		public const string _c_ZalneLix_SEOUP_DomainsRedirectsLists = "ZalneLix_SEOUP_DomainsRedirectsLists";

		#endregion

		

		#region Localize Extension

		//localize extension config - use one setting file for all le profiles
		public const string _c_ZalneLix_SEOUP_LEConfig = "ZalneLix_SEOUP_LEConfig";
		// object of localize extension tools from ZalneLix
		public const string _c_LE_SEOUP_DNNMenuNavigationProvider_name = "DNNMenuNavigationProvider",
					_c_LE_SEOUP_SolpartMenuNavigationProvider_name = "SolpartMenuNavigationProvider",
					_c_LE_SEOUP_DNNMenuNavigationProvider_type = "ZalneLix.SEO.URLProvider.Utils.LocalExtens.DNNMenuNavigationProvider, ZalneLix.SEO.URLProvider",
					_c_LE_SEOUP_SolpartMenuNavigationProvider_type = "ZalneLix.SEO.URLProvider.Utils.LocalExtens.SolpartMenuNavigationProvider, ZalneLix.SEO.URLProvider",
					_c_LE_DNN_DNNMenuNavigationProvider_type = "DotNetNuke.NavigationControl.DNNMenuNavigationProvider, DotNetNuke.DNNMenuNavigationProvider",
					_c_LE_DNN_SolpartMenuNavigationProvider_type = "DotNetNuke.NavigationControl.SolpartMenuNavigationProvider, DotNetNuke.SolpartMenuNavigationProvider",
					_c_LE_LocalizeExtensionTools = "SEOUP_LE_LocalizeExtensionTools",
					_c_LE_LocalizizationLists = "SEOUP_LE_LocalizizationLists",
					_c_LE_LanguagesPortal = "SEOUP_LE_LanguagesPortal",
					_c_LE_Current_Lang = "SEOUP_CurrentLanguage",
					_c_LE_Redirect = "SEOU_LE_Redirect";

		#endregion

		#region URL Tabs Settings

		// tabs cache ZalneLix 
		public const string _c_ZALNELIX_SEOUP_CacheTabs = "_c_ZALNELIX_SEOUP_CacheTabs";

		#endregion

		#region License

		//ZalneLix license
		public const string _c_ZalneLix_SEOUP_License_Domains_Cache = "ZalneLix_SEOUP_License_Domains_Cache";
		public const int _c_ZalneLix_SEOUP_License_CacheTimeout =15;
		public const string _c_ZalneLix_SEOUP_License_Trial_Guid = "f373d3d9-09fa-491f-a11d-07c452722eb2";
		public const string _c_ZalneLix_SEOUP_License_IsExpired_Cache = "ZalneLix_SEOUP_License_IsExpired_Cache",
							_c_ZalneLix_SEOUP_License_NoOfDaysLeft_Cache = "ZalneLix_SEOUP_License_NoOfDaysLeft_Cache",
							_c_LicenseKeyFileName = "seolic.rgv";

		#endregion

		#region 404 Error Logger

		public const string _c_ZALNELIX_SEOUP_TabsPortalAlias_Cache = "ZALNELIX_SEOUP_TabsPortalAlias_Cache";

		#endregion

		#region ASP.NET Page optimization config strings

		/// <summary>
		/// One const statement can declare several constants separated by commas; each name here
		/// stands on its own and can be used separately.
		/// </summary>
		public const string _c_ZALNELIX_SEOUP_CP_DnnBodyProvider = "DnnBodyProvider",
							_c_ZALNELIX_SEOUP_CP_DnnFormBottomProvider = "DnnFormBottomProvider",
							_c_ZALNELIX_SEOUP_CP_PageHeaderProvider = "PageHeaderProvider",
							_c_ZALNELIX_SEOUP_CP_LazyLoadProvider = "LazyLoadProvider",
							_c_ZALNELIX_SEOUP_CP_LoaderControlProvider = "LoaderControlProvider",
							_c_ZALNELIX_SEOUP_CP_DnnPageHeaderProvider = "DnnPageHeaderProvider",
							_c_ZALNELIX_SEOUP_CP_CompositeFileProcessor = "CompositeFileProcessor",
							_c_ZALNELIX_SEOUP_CP_enableCompositeFiles = "enableCompositeFiles",
							_c_ZALNELIX_SEOUP_CP_enableCssMinify = "enableCssMinify",
							_c_ZALNELIX_SEOUP_CP_enableJsMinify = "enableJsMinify",
							_c_ZALNELIX_SEOUP_CP_persistFiles = "persistFiles";

		// Consts for clientcache profile
		public const string _c_ZALNELIX_SEOUP_CAP_JsProfile = ".js",
							_c_ZALNELIX_SEOUP_CAP_CssProfile = ".css",
							_c_ZALNELIX_SEOUP_CAP_HtmProfile = ".htm",
							_c_ZALNELIX_SEOUP_CAP_HtmlProfile = ".html",
							_c_ZALNELIX_SEOUP_CAP_IcoProfile = ".ico",
							_c_ZALNELIX_SEOUP_CAP_GifProfile = ".gif",
							_c_ZALNELIX_SEOUP_CAP_JpgProfile = ".jpg",
							_c_ZALNELIX_SEOUP_CAP_PngProfile = ".png";

		// ETag http header control consts
		public const string _c_ZALNELIX_SEOUP_CH_ETagHeader = "ETag";
		/// <summary>
		/// Header names compare case-insensitively in HTTP, so this casing matters only where code
		/// compares strings exactly.
		/// </summary>
		public const string _c_ZALNELIX_SEOUP_CH_VaryHeader = "Vary";

		public const string _c_ZALNELIX_SEOUP_CC_ClientCache = "clientCache";

		#endregion

		#region CDN config

		/// <summary>
		/// Cache key, kept distinct from every other key because the application cache is shared by
		/// the whole application.
		/// </summary>
		public const string _c_ZalneLix_SEOUP_CDNConfig = "ZalneLix_SEOUP_CDNConfig";
		
		#endregion

		#region I/O consts for ImportExport file folders in SEOUP

		/// <summary>
		/// Includes the leading dot, matching what Path.GetExtension returns, so the two can be
		/// compared directly.
		/// </summary>
		public const string _c_ZALNELIX_SEOUP_Import_Excel_File_Extension = ".xlsx";
		/// <summary>
		/// The folder name here and _c_IMPORT_FOLDERNAME below are separate members with equal
		/// text; changing one does not change the other.
		/// </summary>
		public const string _c_ImportFolder = "Import",
                            _c_SEOUPImportExcelWizardController = "SEOUPImportExcelWizardController",
                            _c_SEOUPImportPlugRulesController = "SEOUPImportPlugRulesController";
		public const string _c_ImportWizard_Control = "ImportWizard";
        public const string _c_ImportExcelPortalId = "ImportExcelPortalId";
		public const string _c_SelectedTab = "SEOUPSelectedTab";
        public const string _c_ImportWizardPR = "ImportWizardPR";

        #endregion

        #region vars

        /// <summary>
        /// Unlike the const members above, these static fields are neither const nor readonly. Any
        /// code can reassign one at run time, and the new value is seen by every reader in the
        /// application domain. They also cannot serve as switch case labels or attribute arguments.
        /// </summary>
        public static string _c_TABREWRITE_CONFIG_FILEPATH = "tabRewriteConfigFilePath";
		public static string _c_TABREWRITECONFIG_TAG = "TabRewriteConfig";
        public static string _c_TABREWRITECONFIG_CACHE = "TabRewriteConfigCache";
        /// <summary>
        /// File name only; callers combine it with a folder path.
        /// </summary>
        public static string _c_TABREWRITECONFIG_FILENAME = "tabrewrite.xml";
		public static string _c_PAGEEXTENSION = "pageExtension";
		/// <summary>
		/// Default separator; PortalConfiguration assigns it straight to its backing field, so the
		/// default skips the setter's validation. It is also one of the three characters listed in
		/// _c_AVAILABLE_REPLACE_CHARS.
		/// </summary>
		public static string _c_DEFAULT_REPLACE_WITH_CHAR = "-";
		public static string _c_REPLACE_WITH_CHAR_SETTING = "replaceSpaceWithChar";
		public static string _c_AVAILABLE_REPLACE_CHARS = "-_+";
		/// <summary>
		/// The single character that the replace setting substitutes for.
		/// </summary>
		public static string _c_CHAR_TO_REPLACE = " ";
		public static string _c_MODULE_TAB_ID_SETTINGS = "moduleTabID";
		/// <summary>
		/// Cache key written by TabsDictionary.AddTabsDictionaryToCache; the next two keys are
		/// written by its status-200 and rebuild-flag methods.
		/// </summary>
		public static string _c_TABS_DICTIONARY_CACHE = "TABS_DICTIONARY_CACHE";
        public static string _c_TABS_STATUS_200_DICTIONARY_CACHE = "TABS_STATUS_200_DICTIONARY_CACHE";
        public static string _c_NEED_REBUILD_CACHE = "NEED_REBUILD_CACHE";
        public static string _c_SUB_RULES_DICTIONARY_CACHE = "SUB_RULES_DICTIONARY_CACHE";

		public static string C_APP_KEY = "YOUR_APP_KEY_HERE";

		public static string _c_CONFIGURATION_FOLDERNAME = "Config";
		/// <summary>
		/// Name of the XML file holding portal default settings, kept in the folder named by
		/// _c_CONFIGURATION_FOLDERNAME.
		/// </summary>
		public static string _c_PORTAL_DEFAULT_SETTINGS_FILENAME = "portal_default.xml";
		public static string _c_404TEXT_FILENAME = "404text.xml";
		/// <summary>
		/// Assembly-qualified names in the same form as above; the first two name the plugin's own
		/// types and the next two name types in DotNetNuke.HttpModules.
		/// </summary>
		public static string _c_ZALNELIX_HTTPMODULETYPE = "ZalneLix.SEO.URLProvider.UrlRewriteModule, ZalneLix.SEO.URLProvider";
		public static string _c_ZALNELIX_FRIENDLYURL_TYPE = "ZalneLix.SEO.URLProvider.DNNFriendlyUrlProvider, ZalneLix.SEO.URLProvider";
		public static string _c_DOTNETNUKE_HTTPMODULETYPE = "DotNetNuke.HttpModules.UrlRewriteModule, DotNetNuke.HttpModules";
		public static string _c_DOTNETNUKE_FRIENDLYURL_TYPE = "DotNetNuke.Services.Url.FriendlyUrl.DNNFriendlyUrlProvider, DotNetNuke.HttpModules"; 
		public static string _c_MODULE_NAME = "ZalneLix.SEO.URLProvider";
		/// <summary>
		/// Cache key checked and filled by
		/// PortalSettingsDictionaryController.GetPortalSettingsDictionary.
		/// </summary>
		public static string _c_PORTAL_SETTINGS_DICTIONARY_CACHE = "PORTAL_SETTINGS_DICTIONARY_CACHE";
		public static string _c_GLOBAL_SETTINGS_FILENAME = "global_settings.xml";
		public static string _c_KEEPALIVE_CACHE = "KEEPALIVE_CACHE";
		public static string _c_ZALNELIX_SEOUP_REBUILD_CACHE = "ZALNELIX_SEOUP_REBUILD_CACHE";
		public static string _c_IMPORT_FOLDERNAME = "Import";
		public static string _c_PLUGINS_DICTIONARY_CACHE = "PLUGINS_DICTIONARY_CACHE";
		public static string _c_MISSING_TABNAME = "missing";
		public static string _c_ZALNELIX_Apollo_Resources = "ZALNELIX_Apollo_Resources";
		public static string _c_ZALNELIX_Ealo_Resources = "ZALNELIX_Ealo_Resources";
		public static int _c_ZALNELIX_ViewStateConfig_CacheTimeout = 10;
		public static string _c_ZALNELIX_ViewStateConfig_ForPortal = "ZALNELIX_ViewStateConfig_ForPortal";
		public static string _c_ZALNELIX_ViewState_XmlStoreFolder = "XMLCache";
		public static string _c_ZALNELIX_ViewState_CacheProviderType = "ZALNELIX_ViewState_CacheProviderType";
		public static string _c_Export_FOLDERNAME = "Export";
		public static string _c_ZALNELIX_CombineConfigFolder = "CombineConfig";
		public static string _c_CDN_DICTIONARY_CACHE = "CDN_DICTIONARY_CACHE";
		public static string _c_Plug_DICTIONARY_CACHE = "Plug_DICTIONARY_CACHE";

		#endregion

	}

}
