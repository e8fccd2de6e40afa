/*
 * Holds one tab module's sitemap configuration as plain properties.
 * SiteMapSettingsController.LoadTabModuleSettings fills it and UpdateTabModuleSettings writes it
 * back. Most flags are strings rather than bools and keep the stored text as-is, so whether a flag
 * reads "0"/"1" or "True"/"False" varies by property.
 */
using System.Collections;

namespace ZalneLix.SEO.SiteMap.Config
{
    public class SiteMapSettingsInfo
    {
        #region options for sitemap
        public string ResubmitToGoogle { get; set; }
        public string MultiPortal { get; set; }
        /// <summary>
        /// One of two bool properties: load sets it true only for stored "1", and save writes "1"
        /// or "0".
        /// </summary>
        public bool ShowHiddenTabs { get; set; }
        public string GoogleIncludeHiddenTabs { get; set; }
        public string ShowLines { get; set; }
        public string OrgChartStartCollapsed { get; set; }

        #endregion

        #region icon settings
        public string ParentIconOn { get; set; }
        public string IconSource { get; set; }
        public string ChildOnly { get; set; }
        public string BlogEntries { get; set; }
        public string ForumEntries { get; set; }
        public string MyProfileEntries { get; set; }
        public string UVgEntries { get; set; }
        public string NewsArticlesEntries { get; set; }
        public string PropertyAgentEntries { get; set; }
        public string ActiveForumsEntries { get; set; }
        public string PortalAliasId { get; set; }
        public string GoogleFrequency { get; set; }
        public string GooglePriority { get; set; }
        public string ShowAlsoCurrentTab { get; set; }
        public string HierarchyStartLevel { get; set; }
        public string ShowCurrentHierarchy { get; set; }
        public string ExcludedHiddenTabs { get; set; }
        public string ExcludedGoogleHiddenTabs { get; set; }
        /// <summary>
        /// Maps a settings key to an icon value. Save stores each entry as a separate module
        /// setting under its own key, while load never fills it, so it is null after a load.
        /// </summary>
        public Hashtable LevelIcons { get; set; }

        #endregion

        public string Type { get; set; }
        public string Template { get; set; }
        /// <summary>
        /// Neither load nor save in the controller touches this, so it carries only what a caller
        /// sets.
        /// </summary>
        public string ParentIcon { get; set; }
        public string GoogleSubmitUrl { get; set; }
        public string NorderelEntries { get; set; }
        public string CBEntries { get; set; }
        public string UseCache { get; set; }
        public string IncludeOnlyActiveProducts { get; set; }
        public string PackSitemapFiles { get; set; }
        public string StorePlaceSitemapFiles { get; set; }

        public string TemplateUnorderedList { get; set; }
        /// <summary>
        /// Load sets this only when the stored name matches None, Apollo or Ealo exactly; otherwise
        /// it keeps its default.
        /// </summary>
        public LocalizationSelector LocalizationSelector { get; set; }
        public string LocalizationExtension { get; set; }
        public string DefaultLanguage { get; set; }
        public string ASEntries { get; set; }
        public string LocalizationExtRootTabId { get; set; }
        public string LiveBlogEntries { get; set; }
        public string SunBlogEntries { get; set; }
        public string EasyNewsEntries { get; set; }
        public string NBStoreEntries { get; set; }
        /// <summary>
        /// Load parses this with Convert.ToBoolean and save stores it as "True" or "False".
        /// </summary>
        public bool UseTabTitle { get; set; }

    }
}
