/*
 * Maps a tab module's stored settings to and from a SiteMapSettingsInfo object.
 * LoadTabModuleSettings fetches the tab module and reads each key from its TabModuleSettings
 * hashtable through getSetting, using a per-key default when a key is absent. It also turns a few
 * values into a bool or an enum. UpdateTabModuleSettings writes the fields back one key at a time,
 * then the LevelIcons entries, and finally clears the module cache for the given tab. The constant
 * strings are the shared key names, so both methods read and write under the same keys.
 */
using System;
using System.Collections;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using ZalneLix.SEO.SiteMap.Utils;

namespace ZalneLix.SEO.SiteMap.Config
{
    /// <summary>
    /// Static-only helper with no state of its own, so every call goes straight to the module
    /// settings store.
    /// </summary>
    internal class SiteMapSettingsController
    {

        /// <summary>
        /// Each constant's string value, not its identifier, is the key kept in the settings store.
        /// Changing a value strands earlier saved settings under the old key, where load no longer
        /// finds them and falls back to the default.
        /// </summary>
        const string CTYPE = "type"; //<== SiteMap Type
        const string CTEMPLATE = "template"; //<== SiteMap Template
        const string CCHILDONLY = "_childTabs"; //<== SiteMap Child only
        const string CHIERARCHYSTARTLEVEL = "HierarchyStartLevel";
        const string CICONSOURCE = "IconSource";
        const string CMULTIPORTAL = "multiportal"; //<== Support for multiportal or Child Portals
        const string CPARENTICONON = "parentIconOn";
        const string CPARENTICON = "parentIcon";
        const string CGOOGLEFREQUENCY = "googleFrequency";
        const string CGOOGLEINCLUDEHIDDENTABS = "googleHiddenTabs"; //<==support of hidden Tabs in google File
        const string CGOOGLEPRIORITY = "googlePriority";
        const string CPORTALALIASID = "portalAlias";
        const string CRESUBMITTOGOOGLE = "resubmitToGoogle";
        const string CACTIVEFORUMSENTRIES = "activeForumsEntries";
        const string CBLOGENTRIES = "blogEntries";
        const string CFORUMENTRIES = "forumEntries";
        const string CMYPROFILEENTRIES = "myProfileEntries";
        const string CNEWSARTICLESENTRIES = "newsArticlesEntries";
        const string CPROPERTYAGENTENTRIES = "propertyAgentEntries";
        const string CUVGENTRIES = "UVGEntries";
        const string CSHOWALSOCURRENTTAB = "ShowAlsoCurrentTab";
        /// <summary>
        /// The stored key here does not follow the identifier's wording; only this string matters
        /// for lookups.
        /// </summary>
        const string CSHOWCURRENTHIERARCHY = "C_HIERARCHY_ON_OFF";
        const string CSHOWHIDDENTABS = "showHiddenTabs"; //<== support to show hidden pages
        const string CSHOWLINES = "showLines"; //<== support to show tree lines
        const string CEXCLUDEDHIDDENTABS = "ExcludedHiddenTabs";
        const string CEXCLUDEDGOOGLEHIDDENTABS = "ExcludedGoogleHiddenTabs";
        const string CGOOGLESUBMITURL = "GoogleSubmitUrl";
        const string CNORDERELENTRIES = "NorderelEntries";
        const string CBENTRIES = "CBEntries";
        const string USECACHE = "UseCache";

        /// <summary>
        /// Keys with the _c_ prefix follow the same rule: load and save both use them, so each pair
        /// must stay in step.
        /// </summary>
        const string _c_IncludeOnlyActiveProducts = "IncludeOnlyActiveProducts";
        const string _c_PackSitemapFiles = "PackSitemapFiles";
        const string _c_StorePlaceSitemapFiles = "StorePlaceSitemapFiles";

        const string _c_TemplateUnorderedList = "TemplateUnorderedList";
        const string _c_LocalizatorSelect = "LocalizatorSelect";
        const string _c_LocalizationExtension = "LocalizationExtension";
        const string _c_DefaultLanguage = "DefaultLanguage";
        const string _c_ASEntries = "ASEntries";
        const string _c_LocalizationExtRootTabId = "LocalizationExtRootTabId";
        const string _c_LiveBlogEntries = "LiveBlogEntries";
        const string _c_SunBlogEntries = "SunBlogEntries";
        const string _c_EasyNewsEntries = "EasyNewsEntries";
        const string _c_NBStoreEntries = "NBStoreEntries";
        const string _c_UseTabTitles = "UseTabTitles";
        const string _c_OrgChartStartCollapsed = "OrgChartStartCollapsed";

        const string CMODULEPATH = "ModulePath";


        /// <summary>
        /// Default submit address, used when no GoogleSubmitUrl setting is stored. It ends in an
        /// open query parameter.
        /// </summary>
        const string CDEFAULTGOOGLESUBMITURL =
            "http://www.google.com/webmasters/sitemaps/ping?sitemap=";

        /// <summary>
        /// Returns the stored value's text, or defaultValue when nothing usable is stored. For
        /// example, settings with no "googlePriority" key give "0.5" for GooglePriority.
        /// </summary>
        private static string getSetting(System.Collections.Hashtable settings, string settingName, string defaultValue)
        {
            // A Hashtable indexer yields null for a missing key, so this one check covers both an
            // absent key and a key stored with a null value.
            if (settings[settingName] != null)
            {
                return settings[settingName].ToString();
            }

            return defaultValue;
        }


        /// <summary>
        /// Builds a fresh SiteMapSettingsInfo for the given tab module. Every string field gets
        /// either the stored text or its default, so only fields whose default is null (Template,
        /// TemplateUnorderedList) can come back null. LevelIcons and ParentIcon are not read here.
        /// </summary>
        public static SiteMapSettingsInfo LoadTabModuleSettings(int tabModuleId)
        {
            var smInfo = new SiteMapSettingsInfo();


            var objModules = new ModuleController();
            var objMod = objModules.GetTabModule(tabModuleId);

            objMod = ServiceLocator<IModuleController, ModuleController>.Instance.GetTabModule(tabModuleId);
            DataCache.ClearCache();

            // All reads below come from this one hashtable.
            var settings = objMod.TabModuleSettings;

            // Flag-like defaults are mixed: many use false.ToString(), which is "False", while
            // others use "0" or "1". Callers must compare against each field's own form, not one
            // shared convention.
            smInfo.Type = getSetting(settings, CTYPE, SiteMapLayoutType.Basic.ToString());
            smInfo.Template = getSetting(settings, CTEMPLATE, null);
            smInfo.ActiveForumsEntries = getSetting(settings, CACTIVEFORUMSENTRIES, false.ToString());
            smInfo.BlogEntries = getSetting(settings, CBLOGENTRIES, false.ToString());
            smInfo.ChildOnly = getSetting(settings, CCHILDONLY, "0");
            smInfo.ForumEntries = getSetting(settings, CFORUMENTRIES, false.ToString());
            smInfo.GoogleFrequency = getSetting(settings, CGOOGLEFREQUENCY, "daily");
            smInfo.GoogleIncludeHiddenTabs = getSetting(settings, CGOOGLEINCLUDEHIDDENTABS, "0");
            // Number-like values such as "0.5" or "-1" stay strings; nothing here parses or
            // range-checks them.
            smInfo.GooglePriority = getSetting(settings, CGOOGLEPRIORITY, "0.5");
            smInfo.HierarchyStartLevel = getSetting(settings, CHIERARCHYSTARTLEVEL, "");
            smInfo.IconSource = getSetting(settings, CICONSOURCE, "0");
            smInfo.MultiPortal = getSetting(settings, CMULTIPORTAL, "0");
            smInfo.MyProfileEntries = getSetting(settings, CMYPROFILEENTRIES, false.ToString());
            smInfo.NewsArticlesEntries = getSetting(settings, CNEWSARTICLESENTRIES, false.ToString());
            smInfo.ParentIconOn = getSetting(settings, CPARENTICONON, "0");
            smInfo.PortalAliasId = getSetting(settings, CPORTALALIASID, "");
            smInfo.PropertyAgentEntries = getSetting(settings, CPROPERTYAGENTENTRIES, false.ToString());
            smInfo.ResubmitToGoogle = getSetting(settings, CRESUBMITTOGOOGLE, false.ToString());
            smInfo.ShowAlsoCurrentTab = getSetting(settings, CSHOWALSOCURRENTTAB, false.ToString());
            smInfo.ShowCurrentHierarchy = getSetting(settings, CSHOWCURRENTHIERARCHY, false.ToString());
            // Only the exact string "1" yields true; "True", "yes" or an empty value all give
            // false.
            smInfo.ShowHiddenTabs = getSetting(settings, CSHOWHIDDENTABS, "0") == "1";
            smInfo.ShowLines = getSetting(settings, CSHOWLINES, "1");
            smInfo.UVgEntries = getSetting(settings, CUVGENTRIES, false.ToString());
            smInfo.ExcludedHiddenTabs = getSetting(settings, CEXCLUDEDHIDDENTABS, "");
            smInfo.ExcludedGoogleHiddenTabs = getSetting(settings, CEXCLUDEDGOOGLEHIDDENTABS, "");
            smInfo.GoogleSubmitUrl = getSetting(settings, CGOOGLESUBMITURL, CDEFAULTGOOGLESUBMITURL);
            smInfo.NorderelEntries = getSetting(settings, CNORDERELENTRIES, false.ToString());
            smInfo.CBEntries = getSetting(settings, CBENTRIES, false.ToString());
            smInfo.UseCache = getSetting(settings, USECACHE, false.ToString());
            // This is the only entry flag here whose default is "True" rather than "False".
            smInfo.IncludeOnlyActiveProducts = getSetting(settings, _c_IncludeOnlyActiveProducts, true.ToString());
            smInfo.PackSitemapFiles = getSetting(settings, _c_PackSitemapFiles, false.ToString());
            smInfo.StorePlaceSitemapFiles = getSetting(settings, _c_StorePlaceSitemapFiles, "PortalRoot");


            smInfo.TemplateUnorderedList = getSetting(settings, _c_TemplateUnorderedList, null);

            // Matching is exact and case-sensitive. A stored "apollo" or an unknown name hits no
            // case, so LocalizationSelector keeps the value a new SiteMapSettingsInfo starts with.
            // Save writes the enum's ToString, which produces these same names.
            switch (getSetting(settings, _c_LocalizatorSelect, LocalizationSelector.None.ToString()))
            {
                case "None":
                    smInfo.LocalizationSelector = LocalizationSelector.None;
                    break;
                case "Apollo":
                    smInfo.LocalizationSelector = LocalizationSelector.Apollo;
                    break;
                case "Ealo":
                    smInfo.LocalizationSelector = LocalizationSelector.Ealo;
                    break;
            }

            smInfo.LocalizationExtension = getSetting(settings, _c_LocalizationExtension, "All");
            smInfo.DefaultLanguage = getSetting(settings, _c_DefaultLanguage, "en-US");
            smInfo.ASEntries = getSetting(settings, _c_ASEntries, false.ToString());
            smInfo.LocalizationExtRootTabId = getSetting(settings, _c_LocalizationExtRootTabId, "-1");
            smInfo.LiveBlogEntries = getSetting(settings, _c_LiveBlogEntries, false.ToString());
            smInfo.SunBlogEntries = getSetting(settings, _c_SunBlogEntries, false.ToString());
            smInfo.EasyNewsEntries = getSetting(settings, _c_EasyNewsEntries, false.ToString());
            smInfo.NBStoreEntries = getSetting(settings, _c_NBStoreEntries, false.ToString());

            // Convert.ToBoolean accepts "True" or "False" in any case, with surrounding spaces.
            // Any other stored text, such as "1", throws FormatException and ends the whole load.
            smInfo.UseTabTitle = Convert.ToBoolean(getSetting(settings, _c_UseTabTitles, false.ToString()));
            smInfo.OrgChartStartCollapsed = getSetting(settings, _c_OrgChartStartCollapsed, "1");

            return smInfo;
        }

        /// <summary>
        /// Writes the fields of smInfo back under the keys load reads, one call per key, so a
        /// failure midway leaves the earlier keys already saved. tabModuleId picks whose settings
        /// are written; TabId only names the page whose module cache is cleared at the end.
        /// </summary>
        public static void UpdateTabModuleSettings(int tabModuleId, SiteMapSettingsInfo smInfo, int TabId)
        {
            var objModules = new ModuleController();

            objModules.UpdateTabModuleSetting(tabModuleId, CTYPE, smInfo.Type);
            objModules.UpdateTabModuleSetting(tabModuleId, CTEMPLATE, smInfo.Template);
            objModules.UpdateTabModuleSetting(tabModuleId, CSHOWLINES, smInfo.ShowLines);
            objModules.UpdateTabModuleSetting(tabModuleId, CPARENTICONON, smInfo.ParentIconOn);
            objModules.UpdateTabModuleSetting(tabModuleId, CICONSOURCE, smInfo.IconSource);
            objModules.UpdateTabModuleSetting(tabModuleId, CCHILDONLY, smInfo.ChildOnly);
            // Turns the bool back into the "1"/"0" text that load compares against.
            objModules.UpdateTabModuleSetting(tabModuleId, CSHOWHIDDENTABS, Utils.Utils.Iif(smInfo.ShowHiddenTabs, "1", "0"));
            objModules.UpdateTabModuleSetting(tabModuleId, CMULTIPORTAL, smInfo.MultiPortal);
            objModules.UpdateTabModuleSetting(tabModuleId, CGOOGLEINCLUDEHIDDENTABS, smInfo.GoogleIncludeHiddenTabs);
            objModules.UpdateTabModuleSetting(tabModuleId, CBLOGENTRIES, smInfo.BlogEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, CFORUMENTRIES, smInfo.ForumEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, CMYPROFILEENTRIES, smInfo.MyProfileEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, CUVGENTRIES, smInfo.UVgEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, CNEWSARTICLESENTRIES, smInfo.NewsArticlesEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, CPROPERTYAGENTENTRIES, smInfo.PropertyAgentEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, CACTIVEFORUMSENTRIES, smInfo.ActiveForumsEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, CRESUBMITTOGOOGLE, smInfo.ResubmitToGoogle);
            objModules.UpdateTabModuleSetting(tabModuleId, CPORTALALIASID, smInfo.PortalAliasId);
            objModules.UpdateTabModuleSetting(tabModuleId, CGOOGLEPRIORITY, smInfo.GooglePriority);
            objModules.UpdateTabModuleSetting(tabModuleId, CGOOGLEFREQUENCY, smInfo.GoogleFrequency);
            objModules.UpdateTabModuleSetting(tabModuleId, CEXCLUDEDHIDDENTABS, smInfo.ExcludedHiddenTabs);
            objModules.UpdateTabModuleSetting(tabModuleId, CEXCLUDEDGOOGLEHIDDENTABS, smInfo.ExcludedGoogleHiddenTabs);
            objModules.UpdateTabModuleSetting(tabModuleId, CSHOWALSOCURRENTTAB, smInfo.ShowAlsoCurrentTab);
            objModules.UpdateTabModuleSetting(tabModuleId, "", smInfo.PortalAliasId);
            objModules.UpdateTabModuleSetting(tabModuleId, CHIERARCHYSTARTLEVEL, smInfo.HierarchyStartLevel);
            objModules.UpdateTabModuleSetting(tabModuleId, CSHOWCURRENTHIERARCHY, smInfo.ShowCurrentHierarchy);
            objModules.UpdateTabModuleSetting(tabModuleId, CGOOGLESUBMITURL, smInfo.GoogleSubmitUrl);
            objModules.UpdateTabModuleSetting(tabModuleId, CNORDERELENTRIES, smInfo.NorderelEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, CBENTRIES, smInfo.CBEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, USECACHE, smInfo.UseCache);

            objModules.UpdateTabModuleSetting(tabModuleId, _c_PackSitemapFiles, smInfo.PackSitemapFiles);
            objModules.UpdateTabModuleSetting(tabModuleId, _c_IncludeOnlyActiveProducts, smInfo.IncludeOnlyActiveProducts);
            objModules.UpdateTabModuleSetting(tabModuleId, _c_StorePlaceSitemapFiles, smInfo.StorePlaceSitemapFiles);

            objModules.UpdateTabModuleSetting(tabModuleId, _c_TemplateUnorderedList, smInfo.TemplateUnorderedList);
            // The enum name written here is what the load switch matches, so any new enum member
            // needs a matching case there to round-trip.
            objModules.UpdateTabModuleSetting(tabModuleId, _c_LocalizatorSelect, smInfo.LocalizationSelector.ToString());
            objModules.UpdateTabModuleSetting(tabModuleId, _c_LocalizationExtension, smInfo.LocalizationExtension);
            objModules.UpdateTabModuleSetting(tabModuleId, _c_DefaultLanguage, smInfo.DefaultLanguage);
            objModules.UpdateTabModuleSetting(tabModuleId, _c_ASEntries, smInfo.ASEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, _c_LocalizationExtRootTabId, smInfo.LocalizationExtRootTabId);
            objModules.UpdateTabModuleSetting(tabModuleId, _c_LiveBlogEntries, smInfo.LiveBlogEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, _c_SunBlogEntries, smInfo.SunBlogEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, _c_EasyNewsEntries, smInfo.EasyNewsEntries);
            objModules.UpdateTabModuleSetting(tabModuleId, _c_NBStoreEntries, smInfo.NBStoreEntries);
            // bool.ToString gives "True" or "False", the form Convert.ToBoolean reads back on
            // load.
            objModules.UpdateTabModuleSetting(tabModuleId, _c_UseTabTitles, smInfo.UseTabTitle.ToString());
            objModules.UpdateTabModuleSetting(tabModuleId, _c_OrgChartStartCollapsed, smInfo.OrgChartStartCollapsed);

            // Load never fills LevelIcons, so this block runs only when a caller has set it. Each
            // entry becomes its own setting keyed by the entry key: an entry "level1" ->
            // "icon.gif" is stored under key "level1". Key and Value must be non-null, since
            // ToString is called on both.
            if (smInfo.LevelIcons != null)
            {
                foreach (DictionaryEntry icon in smInfo.LevelIcons)
                {
                    objModules.UpdateTabModuleSetting(tabModuleId, icon.Key.ToString(), icon.Value.ToString());
                }
            }

            // Runs after all writes so later reads of this tab's modules fetch the new settings
            // rather than cached ones.
            DataCache.ClearModuleCache(TabId);
        }
    }
}
