/*
 * Collects the plugin's shared string literals: setting names, cache keys, localization selector
 * values, the default URL filter pattern and format templates. The class is abstract and holds
 * only const and static members, so callers read each value through the class name instead of
 * repeating the literal.
 */
namespace ZalneLix.Norderel.SEOUP.Plugin.Utils
{
    public abstract class Consts
    {
        /// <summary>
        /// These three are const, so they can serve as switch case labels when code checks the
        /// selected localization.
        /// </summary>
        public const string _c_LocalizationSelector_None = "None";
        public const string _c_LocalizationSelector_Apollo = "Apollo";
        public const string _c_LocalizationSelector_Ealo = "Ealo";
        /// <summary>
        /// The fields from here on are static rather than const, so code can reassign them at run
        /// time and every reader sees the new value.
        /// </summary>
        public static string _c_NorderelUrlPart = "NordeRelStore";
        /// <summary>
        /// Each key string matches its own field name, which makes a stored setting easy to trace
        /// back to its constant.
        /// </summary>
        public static string _c_ZALNELIX_NORDEREL_CATEGORIES_SOURCE = "ZALNELIX_NORDEREL_CATEGORIES_SOURCE";
        public static string _c_ZALNELIX_NORDEREL_URL_STRUCTURE = "ZALNELIX_NORDEREL_URL_STRUCTURE";
        public static string _c_ZALNELIX_NORDEREL_CONVERT_UPPER_TO_LOWER = "ZALNELIX_NORDEREL_CONVERT_UPPER_TO_LOWER";
        public static string _c_ZALNELIX_NORDEREL_LEVELS_ON_OFF = "ZALNELIX_NORDEREL_LEVELS_ON_OFF";
        public static string _c_ZALNELIX_NORDEREL_SORTFIELD_REPLACE_ON_OFF = "ZALNELIX_NORDEREL_SORTFIELD_REPLACE_ON_OFF";
        public static string _c_ZALNELIX_NORDEREL_ENABLE_WEBSERVICE_ON_OFF = "ZALNELIX_NORDEREL_ENABLE_WEBSERVICE_ON_OFF";
        public static string _c_ZALNELIX_NORDEREL_RegexFilters = "ZALNELIX_NORDEREL_RegexFilters";
        public static string _c_ZALNELIX_NORDEREL_LocalizationSelector = "ZALNELIX_NORDEREL_LocalizationSelector";
        /// <summary>
        /// The values are regex alternatives joined by '|'. The doubled backslash yields "\." in
        /// the pattern, so only a literal ".aspx" matches and not any character followed by "aspx".
        /// </summary>
        public static string _c_ZALNELIX_NORDEREL_DefaultRegexFilters="addmessage|cartpageno|login|ctl/|ctli/|maindata|returnurl|advcategories|LinkClick\\.aspx|ctl=|orderid";
        /// <summary>
        /// Cache keys, kept apart from the setting names above so cached data and stored settings
        /// never share a key.
        /// </summary>
        public static string _c_ZALNELIX_NORDEREL_UrlStructureType_Cache = "ZALNELIX_NORDEREL_UrlStructureType_Cache";
        public static string _c_ZALNELIX_NORDEREL_ProductsNames_Cache = "ZALNELIX_NORDEREL_ProductsNames_Cache";
        public static string _c_ZALNELIX_NORDEREL_ModuleSettings_Cache = "ZALNELIX_NORDEREL_ModuleSettings_Cache";
        public static string _c_ZALNELIX_NORDEREL_TabsProtalAlias_Cache = "ZALNELIX_NORDEREL_TabsProtalAlias_Cache";
        public static string _c_ZALNELIX_NORDEREL_CategoryNames_Cache = "ZALNELIX_NORDEREL_CategoryNames_Cache";
        public static string _c_ZALNELIX_NORDEREL_CategoryNames_CacheOpposite = "ZALNELIX_NORDEREL_CategoryNames_CacheOpposite";
        public static string _c_ZALNELIX_NORDEREL_FreeUrlList_Cache = "ZALNELIX_NORDEREL_FreeUrlList_Cache";
        public static string _c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache = "ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache";
        public static string _c_ZALNELIX_NorderelPlugin_CacheTabs = "ZALNELIX_NorderelPlugin_CacheTabs";
        public static string _c_ZALNELIX_NorderelPlugin_CacheResources = "ZALNELIX_NorderelPlugin_CacheResources";
        public static string _c_ZALNELIX_NORDEREL_RebuildCache_Cache = "ZALNELIX_NORDEREL_RebuildCache_Cache";
        public static string _c_AdvancedSearch_ControlName = "ipaneadvsearch";
        /// <summary>
        /// Composite format template: string.Format with 12 and 3 produces "Product_12_Name_3".
        /// </summary>
        public static string _c_CAT_ResourceProductName = "Product_{0}_Name_{1}";
        public static string _c_CAT_ResourceAdvCatName = "AdvCat_{0}_Name_{1}";
        public static string _c_ZALNELIX_Plugin_Apollo_Resources = "ZALNELIX_Plugin_Apollo_Resources";
        public const byte _c_ENQ = (byte)5;
        public static string _c_DefaultFormatOfLanguageStringInURL = "/lang/xx-zz-YYYY/";
        /// <summary>
        /// This is const, so its text is compiled into every caller that uses it.
        /// </summary>
        public const string ASK_TO_SURE_PERFORM = "Are You Sure You Want To Perform This Operation ?";
    }
}
