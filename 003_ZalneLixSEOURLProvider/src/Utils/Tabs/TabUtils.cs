/*
 * Turns DNN page (tab) hierarchies into URL paths and stores them as redirect rules through
 * RedirectRulesController. ReturnTabPathUsingReplaceChar climbs a tab's parent chain recursively,
 * and appendToTabPath adds each ancestor's localized and sanitized name, joined with "//", using
 * getLocalizedTab and ReplaceIllegalCharacters. threadJob walks portals, then their locales, then
 * their tabs; for each eligible tab it adds a 301 rule from the DNN-style URL, an optional 301
 * from a mixed-case URL and a 200 rule for the final path, plus home-page rules, and
 * ReGenerateSubTabs does similar work for one subtree. GenerateRedirectRules and
 * GenerateRedirectRulesForPortal clear the module's cache entries before threadJob runs, either on
 * a background thread or inline. GetTab and GetApolloResource share dictionaries in the ASP.NET
 * cache; these are rebuilt from scratch on any miss and expire 60 minutes after being added.
 */
#region Usings

using System;
using System.Collections;
using System.Data.SqlClient;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System.Threading;



using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Common;

using System.Data;


#endregion

namespace ZalneLix.SEO.URLProvider.Utils.Tabs
{
    /// <summary>
    /// A set of methods for TAB handling
    /// </summary>
    public static class TabUtils
    {
        
        #region Helper functions


        /// <summary>
        /// appends a tab-name to a tab-path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="tab"></param>
        /// <returns></returns>
        private static string appendToTabPath(string path, TabInfo tab, string replaceCharacter, string replaceWith,
                    bool rightToLeftLanguage,  bool encodeNationalChars, string pLocale, LocalizationSelector pLocalizeSelection)
        {

            // remove all characters not allowed in names
            


            string tabName = getLocalizedTab(tab, pLocale, pLocalizeSelection).TabName.Replace("&nbsp;", "").Replace("[L]", "").Replace("Log Viewer", "Event Viewer").Replace(replaceCharacter, replaceWith);

            // The name above is already localized, stripped of "&nbsp;" and "[L]", and has the
            // configured replace character swapped for replaceWith. Here the first pass deletes ´
            // ! : ; ' ` % and the double quote. The second pass turns & $ + , / = ? @ ~ # < > \ .
            // * into replaceWith. For example, "Q&A/Help" with replaceWith "-" becomes "Q-A-Help".
            tabName = Regex.Replace(Regex.Replace(tabName, @"([\´\!\:\;\'\`\%\""])", ""), @"([\´\&\$\+\,\/\=\?\@\~\#\<\>\\\.\\*])", replaceWith);

            // These single-character passes delete the listed characters with no replacement. For
            // example, "Team (Old)" loses both parentheses.
            tabName = Regex.Replace(tabName, @"`", "");
            tabName = Regex.Replace(tabName, @"\.", "");
            tabName = Regex.Replace(tabName, @"\(", "");
            tabName = Regex.Replace(tabName, @"\)", "");
            tabName = Regex.Replace(tabName, @"\*", "");
            // With replaceNonAlpha false, this call only folds national characters (if enabled),
            // collapses runs of replaceWith, and trims one replaceWith from each end. So a name
            // like "-Team-" ends up as "Team".
            tabName = ReplaceIllegalCharacters(false, tabName, replaceWith, encodeNationalChars);
            
            
            // A non-empty replaceWith can leave doubled separators where the name joins the path.
            // Each String.Replace is a single left-to-right pass, so "----" becomes "--" after the
            // first pass and "-" after the second.
            if (replaceWith != string.Empty)
            {
                if (!rightToLeftLanguage)
                {
                    // Left-to-right: the parent path comes first. For example, parent "//About"
                    // plus name "Team" gives "//About//Team"; a root tab with an empty path gives
                    // "//Team".
                    path = path + "//" + tabName.Replace(replaceWith + replaceWith, replaceWith);
                    path = path.Replace(replaceWith + replaceWith, replaceWith);
                }
                else
                {
                    // No separator is written here. The separator comes from the parent path,
                    // which already starts with "//" after the RTL prefixing below. For example,
                    // "Team" + "//About" gives "Team//About", which is then prefixed to
                    // "//Team//About".
                    path = tabName.Replace(replaceWith + replaceWith, replaceWith) + path;
                    path = path.Replace(replaceWith + replaceWith, replaceWith);

                }
            }
            else
            {
                if (!rightToLeftLanguage)
                {
                    // With an empty replaceWith nothing is collapsed, so the name is joined
                    // exactly as sanitized.
                    path = path + "//" + tabName;
                }
                else
                {
                    // For a root tab the path is empty, so "Team" + "//" gives "Team//". The
                    // trailing-slash trim and the prefix below then turn it into "//Team".
                    path = tabName + "//" + path;
                }
            }
            
            // RTL-languages should allways start with "//"
            if (rightToLeftLanguage)
            {
                // Trailing slashes are trimmed before the leading "//" is forced, so an RTL path
                // never ends with a separator. An empty path is left empty before the prefix is
                // added.
                while (path.Length > 0 && path[path.Length-1] == System.Convert.ToChar("/"))
                {
                    // The loop condition checks the length first, so a path made only of slashes
                    // shrinks to empty instead of indexing past the start.
                    path = path.Substring(0, path.Length - 1);
                }
                // The prefix check keeps an existing leading "//" from being doubled when this RTL
                // path is later used as a parent.
                if (!path.StartsWith("//"))
                {
                    path = "//" + path;
                }
            }
          
            // The result always uses "//" between segments. Callers collapse it to "/" and trim
            // leading slashes before using it as a URL.
            return path;
        }

        /// <param name="tab"></param>
        /// <param name="replaceWith"></param>
        /// <returns></returns>
        public static string ReturnTabPathUsingReplaceChar(TabInfo tab, string replaceWith,
                    bool rightToLeftLanguage, bool encodeNationalChars, string pLocale, LocalizationSelector pLocaleSelection)
        {

            // A tab whose ParentId is -1 or less skips the recursion, so its path is just its own
            // segment.
            string path = "";

            // Recursion goes to the root first, so ancestors' segments are built before this tab's
            // name is appended.
            if (tab.ParentId > -1)
            {
                TabController tc = new TabController();
                // The parent is fetched by id and portal each time, so a chain of depth N costs N
                // TabController lookups per call.
                TabInfo pTab = tc.GetTab(tab.ParentId, tab.PortalID, true);
                path = ReturnTabPathUsingReplaceChar(pTab, replaceWith,
                    rightToLeftLanguage, encodeNationalChars, pLocale, pLocaleSelection);
            }

            // The replace character passed on is always Consts._c_CHAR_TO_REPLACE. For example,
            // Home > About > Team (left-to-right) yields "//Home//About//Team".
            return appendToTabPath(path, tab, Consts._c_CHAR_TO_REPLACE, replaceWith, rightToLeftLanguage, encodeNationalChars, pLocale, pLocaleSelection);
        }

        /// <summary>
        /// TabName has to be set
        /// </summary>
        /// <returns></returns>
        public static TabInfo GetTab(int tabId, int pPortalId)
        {
            // Outside a request there is no ASP.NET cache, so the tab is read straight from
            // TabController and nothing is cached.
            if (System.Web.HttpContext.Current == null)
            {
                TabController tc = new TabController();
                return tc.GetTab(tabId, pPortalId, false);
            }

            // The dictionary is keyed by the TabID as a string, for example "57". It holds every
            // tab returned by GetAllTabs.
            Dictionary<string, TabInfo> tabs = new Dictionary<string, TabInfo>();
            string key = tabId.ToString();

            if (System.Web.HttpContext.Current.Cache["_c_ZALNELIX_SEOUP_CacheTabs"] != null)
            {
                tabs = (Dictionary<string, TabInfo>)System.Web.HttpContext.Current.Cache["_c_ZALNELIX_SEOUP_CacheTabs"];
                // On a hit, the cached TabInfo instance itself is returned, so callers share it
                // with every other request.
                if (tabs.ContainsKey(key))
                {
                    return (tabs[key]);
                }
                else
                {
                    // A miss on an existing dictionary is treated as stale data. The entry is
                    // dropped and all tabs are reloaded, so each lookup of an id that does not
                    // exist reloads every tab.
                    System.Web.HttpContext.Current.Cache.Remove("_c_ZALNELIX_SEOUP_CacheTabs");
                    // A new dictionary is built, so the removed instance that other requests may
                    // still be reading is left untouched.
                    tabs = new Dictionary<string, TabInfo>();

                    TabController tc = new TabController();
                    foreach (TabInfo tab in tc.GetAllTabs())
                    {
                        // Dictionary.Add throws if the same TabID string is added twice.
                        tabs.Add(tab.TabID.ToString(), tab);
                    }
                    DateTime ddt = DateTime.Now;
                    // The entry has an absolute expiry 60 minutes from now and no sliding renewal,
                    // so reads do not extend its life.
                    DateTime cachingDTTM = ddt.AddMinutes(60);
                    
                    // Another request may have stored a dictionary in the meantime. Cache.Add does
                    // not overwrite an existing entry, and the check skips the call in that case;
                    // this request still answers from its own copy.
                    if (System.Web.HttpContext.Current.Cache["_c_ZALNELIX_SEOUP_CacheTabs"] == null){
                        System.Web.HttpContext.Current.Cache.Add("_c_ZALNELIX_SEOUP_CacheTabs", tabs, null, cachingDTTM, System.Web.Caching.Cache.NoSlidingExpiration,
                            System.Web.Caching.CacheItemPriority.High, null);
                    }
                    // If the id is still missing after a full reload, control falls through to the
                    // null return at the end.
                    if (tabs.ContainsKey(key))
                    {
                        return (tabs[key]);
                    }
                }
            }
            else
            {
                // First use, or use after expiry: the dictionary is built and cached the same way
                // as in the rebuild branch.
                TabController tc = new TabController();
                foreach (TabInfo tab in tc.GetAllTabs())
                {
                    tabs.Add(tab.TabID.ToString(), tab);
                }
                DateTime ddt = DateTime.Now;
                DateTime cachingDTTM = ddt.AddMinutes(60);
                if (System.Web.HttpContext.Current.Cache["_c_ZALNELIX_SEOUP_CacheTabs"] == null){
                    System.Web.HttpContext.Current.Cache.Add("_c_ZALNELIX_SEOUP_CacheTabs", tabs, null, cachingDTTM, System.Web.Caching.Cache.NoSlidingExpiration,
                        System.Web.Caching.CacheItemPriority.High, null);
                }
                if (tabs.ContainsKey(key))
                {

                    return (tabs[key]);
                }
            }
          
            // Null means the id was not among the tabs after a fresh load. Callers must handle it.
            return null;
        }

        /// <summary>
        /// Removes illegal characters from TabName
        /// </summary>
        /// <param name="replaceNonAlpha"></param>
        /// <param name="tabName"></param>
        /// <param name="replaceWith"></param>
        /// <returns></returns>
        public static string ReplaceIllegalCharacters(Boolean replaceNonAlpha, string tabName, string replaceWith, bool encodeNationalChars)
        {
            
            // take out national chars, e.g. umlauts ä,ö,ü etc.
            if (encodeNationalChars) tabName = ReplaceNationalCharacters(tabName);

            // Every call in this file passes false, so this filter is skipped on those paths.
            if (replaceNonAlpha)
            {
                tabName = Regex.Replace(tabName, @"[^A-Za-z0-9-+_]", "");
            }          

            if (replaceWith != string.Empty)
            {
                // The pattern is a character class built from replaceWith, so "-" gives "[-]+".
                // That turns "a---b" into "a-b". An empty replaceWith skips this step.
                tabName = Regex.Replace(tabName, "["+replaceWith+"]+", replaceWith);
            }
            
            // remove the LEADING replaceWith
            tabName = Regex.Replace(tabName, "^" + replaceWith, "");

            // "+" is a regex quantifier, so it is escaped before building the end-of-string
            // pattern below. The earlier patterns in this method use replaceWith unescaped.
            if (replaceWith == "+") replaceWith = @"\+";

            // remove REGISTERED TRADEMARK characters
            tabName = Regex.Replace(tabName, "®", "");     // UTF-8
                        
            // One trailing replaceWith is removed, for example "team-" becomes "team". With an
            // empty replaceWith the pattern is just "$", which matches an empty position and
            // changes nothing.
            tabName = Regex.Replace(tabName, replaceWith + "$", "");
            
            return tabName;
        }

        public static void GenerateRedirectRules(bool capitalsURLSmallLetters)
        {
            // The controller regenerates rules for all portals (-1) and receives the
            // comma-terminated list of portals whose friendly URLs are off.
            RedirectRulesController redirectRules = new RedirectRulesController();
            string notenabledPortals = returnNotEnabledPortals();

            PortalController portalController = new PortalController();
            // Existing rules of every portal are deleted first, with the flag false, before
            // anything is regenerated.
            foreach (PortalInfo portal in UtilsConfig.GetPortals())
            {
                DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesDelete_ByPortal(portal.PortalID, false);  
            }

            

            redirectRules.GenerateRedirectRules(-1, notenabledPortals);
            // The module's cached dictionaries are cleared on the request thread, because
            // RemoveCacheModuleItems needs HttpContext.Current.
            RemoveCacheModuleItems();

            // threadJob runs on a separate thread, so this method returns before the rules are
            // written. The parameters array is unpacked by threadJob as {portalId,
            // capitalsUrlSmallLetters}, and -1 means every portal.
            System.Threading.Thread regenerate = new System.Threading.Thread(new System.Threading. ParameterizedThreadStart(threadJob));
            object[] parameters = {  -1 , capitalsURLSmallLetters};
            regenerate.Start(parameters);

        }

        public static void GenerateRedirectRulesForPortal(int portalId, bool capitalsUrlSmallLetters)
        {
            // The default overload starts a background thread unless the global localization
            // selector forces inline execution.
            GenerateRedirectRulesForPortal(portalId, capitalsUrlSmallLetters, false);
        }
        
        
        public static void GenerateRedirectRulesForPortal(int portalId, bool capitalsUrlSmallLetters, bool noThread)
        {

            // Defaults are used when the global settings file is missing.
            GlobalConfiguration globalConfig = new GlobalConfiguration();
            string sFile = UtilsConfig.ReturnGlobalSettingsFileName();
            if (File.Exists(sFile))
            {
                globalConfig = (GlobalConfiguration)UtilsConfig.Deserialize(sFile, globalConfig);
            }
            // A thread started with new Thread has no HttpContext.Current, and GetApolloResource
            // returns an empty string without it, so localized names would fall back to plain tab
            // names. Running inline keeps the request context.
            if (globalConfig.LocalizationSelect != LocalizationSelector.Off)
            {
                noThread = true;
            }

            string notenabledPortals = returnNotEnabledPortals();
            RedirectRulesController redirectRules = new RedirectRulesController();
            // Rules are regenerated only for portalId here; unlike GenerateRedirectRules, no
            // per-portal delete runs first.
            redirectRules.GenerateRedirectRules(portalId, notenabledPortals);

            RemoveCacheModuleItems();
            if (!noThread)
            {
                // This is the same background path as GenerateRedirectRules, limited to one
                // portal.
                System.Threading.Thread regenerate = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(threadJob));
                object[] parameters = { portalId, capitalsUrlSmallLetters };
                regenerate.Start(parameters);
            }            
            else
            {
                // ScriptTimeout is in seconds. It is raised to 50000 so a long inline rebuild is
                // not cut off, and the finally block restores the old value even if threadJob
                // throws. This path needs a live request context.
                int scriptTimeout = System.Web.HttpContext.Current.Server.ScriptTimeout;
                System.Web.HttpContext.Current.Server.ScriptTimeout = 50000;

                try
                {
                    object[] parameters = { portalId, capitalsUrlSmallLetters };
                    threadJob(parameters);
                }
                finally
                {
                    System.Web.HttpContext.Current.Server.ScriptTimeout = scriptTimeout;
                }
            }
                

        }
        
        /// <summary>
        /// Returns portals who does not have module enabled (settings XML exists but enabled is false __or XML does not exists)
        /// </summary>
        /// <returns></returns>
        private static string returnNotEnabledPortals()
        {
            // Result example: "0,3," — each id is followed by a comma, including the last. An
            // empty string means every portal is enabled.
            string notenabledPortals = "";
            PortalController portalController = new PortalController();
            foreach (PortalInfo portal in UtilsConfig.GetPortals())
            {
                PortalConfiguration collection = new PortalConfiguration();
                string sFile = UtilsConfig.ReturnPortalSettingsFileName(Consts._c_MODULE_NAME, portal.PortalID);

                // A portal without a settings file counts as not enabled, the same as one whose
                // EnableFriendlyURLs is false.
                if (File.Exists(sFile))
                {
                    collection = (PortalConfiguration)UtilsConfig.Deserialize(sFile, collection);
                }
                else
                {
                    collection = null;
                }

                if (collection == null || !collection.EnableFriendlyURLs)
                {
                    notenabledPortals = notenabledPortals + portal.PortalID.ToString() + ",";
                }
            }

            return notenabledPortals;
        }

        /// <summary>
        /// parameters must be an object[] holding an int and a bool in that order; any other shape
        /// throws InvalidCastException on the casts below.
        /// </summary>
        private static void threadJob(object parameters)
        {
            GlobalConfiguration globalConfig = new GlobalConfiguration();
            string sFile = UtilsConfig.ReturnGlobalSettingsFileName();
            if (File.Exists(sFile))
            {
                globalConfig = (GlobalConfiguration)UtilsConfig.Deserialize(sFile, globalConfig);
            }
            TabController tabController = new TabController();
            PortalController portalController = new PortalController();
            RedirectRulesController redirectRules = new RedirectRulesController();

            object[] parameterArray = (object[])parameters;
            int portalId             = (int)parameterArray[0];
            Boolean capitalsUrlSmallLetters        = (Boolean)parameterArray[1];
                
            foreach (PortalInfo portal in UtilsConfig.GetPortals())
            {
                // -1 selects every portal; any other value processes only the matching PortalID.
                if (System.Convert.ToInt32(portalId) == -1 || System.Convert.ToInt32(portalId) == portal.PortalID)
                {

                    // Rules are generated once per locale of the portal, so a portal with two
                    // locales gets two sets of rules for each tab.
                    Dictionary<string, Locale> portalLocales = Localization.GetLocales(portal.PortalID);
                    PortalSettings ps = new PortalSettings(portal.PortalID);

                    foreach (KeyValuePair<string, Locale> loc in portalLocales)
                    {
                        PortalConfiguration collection = new PortalConfiguration();
                        PortalDefaultConfiguration dcollection = new PortalDefaultConfiguration();
                        // The portal settings file is read again for every locale.
                        string portalSettingsFile = UtilsConfig.ReturnPortalSettingsFileName(Consts._c_MODULE_NAME, portal.PortalID);

                        if (File.Exists(portalSettingsFile))
                        {
                            collection = (PortalConfiguration)UtilsConfig.Deserialize(portalSettingsFile, collection);
                        }
                        else
                        {
                            collection = null;
                        }
                        // For a portal with friendly URLs off, its rules are deleted (flag true)
                        // and no rules are added for this locale.
                        if (collection == null || !collection.EnableFriendlyURLs)
                        {
                            DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesDelete_ByPortal(portal.PortalID, true);   
                        }
                        else
                        {
                            Boolean addLanguageParameter = (collection == null) ? dcollection.EnableLanguageParameterInUrls : collection.EnableLanguageParameterInUrls;
                            string formatOfLanguageStringInUrl = (collection == null) ? dcollection.FormatOfLanguageStringInURL : collection.FormatOfLanguageStringInURL;

                            foreach (KeyValuePair<int, TabInfo> tab in tabController.GetTabsByPortal(portal.PortalID))
                            {
                                // A tab is used when content localization is off host-wide, when
                                // it has no culture, or when its culture matches the current
                                // locale's code.
                                if (!DotNetNuke.Entities.Host.Host.EnableContentLocalization || string.IsNullOrEmpty(tab.Value.CultureCode) || tab.Value.CultureCode == loc.Value.Code)
                                { 
                                    // Deleted tabs, tabs with TabOrder above 10000, and tabs whose
                                    // TabPath contains "/Admin" or "/Host/" as a substring get no
                                    // rules.
                                    if (!tab.Value.IsDeleted && tab.Value.TabOrder <= 10000 && tab.Value.TabPath.IndexOf("/Admin") == -1 && tab.Value.TabPath.IndexOf("/Host/") == -1)
                                    {

                                        string replaceCharWith = (collection == null) ? dcollection.ReplaceSpaceWithChar : collection.ReplaceSpaceWithChar;
                                        Boolean rightToLeftLanguage = (collection == null) ? dcollection.RightToLeftLanguage : collection.RightToLeftLanguage;

                                        string tabPath = ReturnTabPathUsingReplaceChar(tab.Value, replaceCharWith, rightToLeftLanguage, globalConfig.EncodeNationalCharacters,
                                                loc.Key, globalConfig.LocalizationSelect);
                                        // For example, "//About//Team" becomes "About/Team"; the
                                        // leading slash is added back further down.
                                        tabPath = tabPath.Replace("//", "/").TrimStart(System.Convert.ToChar("/"));

                                        // A single-segment path that already equals the tab name,
                                        // ignoring case, skips the clean-up below.
                                        if (tab.Value.TabName.ToLower() != tabPath.ToLower())
                                        {

                                            // The needle is the lowercased TabName with "[L]" and
                                            // spaces removed, and it is replaced with the
                                            // lowercased TabName. String.Replace is
                                            // case-sensitive, so only an all-lowercase occurrence
                                            // of the needle in the path is swapped.
                                            tabPath = tabPath.Replace(tab.Value.TabName.ToLower().Replace("[L]", "").Replace(" ", ""), tab.Value.TabName.ToLower());

                                            // After that swap, Consts._c_CHAR_TO_REPLACE is turned
                                            // into the separator again. Then the whole path is
                                            // sanitized; "/" survives because replaceNonAlpha is
                                            // false.
                                            tabPath = tabPath.Replace(Consts._c_CHAR_TO_REPLACE, replaceCharWith);
                                            tabPath = ReplaceIllegalCharacters(false, tabPath, replaceCharWith, globalConfig.EncodeNationalCharacters);


                                        }

                                        // A path that sanitizing emptied completely gets
                                        // Consts._c_MISSING_TABNAME, so no rule is made for a bare
                                        // "/".
                                        if (tabPath == string.Empty) tabPath = Consts._c_MISSING_TABNAME;

                                        tabPath = "/" + tabPath;

                                        // The extension is appended only if it appears nowhere in
                                        // the path, not only at its end. An empty PageExtension is
                                        // found at index 0, so nothing is appended.
                                        if (tabPath.IndexOf(collection.PageExtension) == -1) tabPath = tabPath + collection.PageExtension;

                                        if (collection.DefaultURLFormat == URLFormat.DNNFriendly)
                                        {
                                            // In DNN-friendly mode the computed path is discarded
                                            // entirely. For example, it becomes
                                            // "/About/Team/tabid/57/Default.aspx".
                                            tabPath = GetDNNFriendlyTabPath(tab.Value, true);
                                        }

                                        // redirect rule for the default friendly URL
                                        RedirectRulesInfo redirectDefault = new RedirectRulesInfo();
                                        redirectDefault.PortalId = tab.Value.PortalID;
                                        redirectDefault.TabId = tab.Value.TabID;
                                        redirectDefault.HttpStatus = (int)HttpStatusCode.MovedPermanently;
                                        redirectDefault.Active = true;
                                        // The default rule always redirects (301) from the
                                        // DNN-style URL, whatever the chosen URL format, and it is
                                        // added with the second argument false, unlike the other
                                        // rules.
                                        redirectDefault.Url = GetDNNFriendlyTabPath(tab.Value, true);
                                        redirectDefault.Auto = true;
                                        redirectDefault.Manual = false;
                                        redirectDefault.IsDeleted = tab.Value.IsDeleted;
                                        redirectDefault.Hidden = !tab.Value.IsVisible;
                                        redirectDefault.Disabled = tab.Value.DisableLink;
                                        redirectDefault.Locale = loc.Key;

                                        redirectRules.Add(redirectDefault, false, UtilsConfig.ReturnLangParam(formatOfLanguageStringInUrl, loc.Key));

                                        // create redirect rule of non lowercase URLs if needed ---  BEGIN
                                        if (capitalsUrlSmallLetters)
                                        {
                                            // The mixed-case URL gets its own 301 rule only when
                                            // it differs from its lowercase form. For example,
                                            // "/About/Team.aspx" gets one, while
                                            // "/about/team.aspx" does not.
                                            string lowercaseTabpath = tabPath.ToLower();
                                            if (lowercaseTabpath != tabPath)
                                            {
                                                RedirectRulesInfo redirectLowerCase = new RedirectRulesInfo();
                                                redirectLowerCase.PortalId = tab.Value.PortalID;
                                                redirectLowerCase.TabId = tab.Value.TabID;
                                                redirectLowerCase.HttpStatus = (int)HttpStatusCode.MovedPermanently;
                                                redirectLowerCase.Active = true;
                                                redirectLowerCase.Url = tabPath;
                                                redirectLowerCase.Auto = true;
                                                redirectLowerCase.Manual = false;
                                                redirectLowerCase.IsDeleted = tab.Value.IsDeleted;
                                                redirectLowerCase.Hidden = !tab.Value.IsVisible;
                                                redirectLowerCase.Disabled = tab.Value.DisableLink;
                                                redirectLowerCase.Locale = loc.Key;

                                                redirectRules.Add(redirectLowerCase, true, UtilsConfig.ReturnLangParam(formatOfLanguageStringInUrl, loc.Key));

                                                if (addLanguageParameter)
                                                {
                                                    // With language parameters on, the mixed-case path
                                                    // with its language prefix gets a second 301 rule.
                                                    // Any "//" at the join is collapsed.
                                                    tabPath = UtilsConfig.ReturnLangParam(formatOfLanguageStringInUrl, loc.Key) + tabPath;
                                                    tabPath = tabPath.Replace("//", "/");

                                                    RedirectRulesInfo redirectLowerCaseLanguage = new RedirectRulesInfo();
                                                    redirectLowerCaseLanguage.PortalId = tab.Value.PortalID;
                                                    redirectLowerCaseLanguage.TabId = tab.Value.TabID;
                                                    redirectLowerCaseLanguage.HttpStatus = (int)HttpStatusCode.MovedPermanently;
                                                    redirectLowerCaseLanguage.Active = true;
                                                    redirectLowerCaseLanguage.Url = tabPath;
                                                    redirectLowerCaseLanguage.Auto = true;
                                                    redirectLowerCaseLanguage.Manual = false;
                                                    redirectLowerCaseLanguage.IsDeleted = tab.Value.IsDeleted;
                                                    redirectLowerCaseLanguage.Hidden = !tab.Value.IsVisible;
                                                    redirectLowerCaseLanguage.Disabled = tab.Value.DisableLink;
                                                    redirectLowerCaseLanguage.Locale = loc.Key;

                                                    redirectRules.Add(redirectLowerCaseLanguage, true, UtilsConfig.ReturnLangParam(formatOfLanguageStringInUrl, loc.Key));
                                                }
                                            }
                                            else if (addLanguageParameter)
                                            {
                                                // When the path is already lowercase, only the
                                                // prefix is added, so the 200 rule below still
                                                // carries the language part.
                                                tabPath = UtilsConfig.ReturnLangParam(formatOfLanguageStringInUrl, loc.Key) + tabPath;
                                                tabPath = tabPath.Replace("//", "/");
                                            }


                                            // The prefix and the path are lowercased together
                                            // here, so the final URL is entirely lowercase.
                                            tabPath = tabPath.ToLower();
                                        }
                                        // create redirect rule of non lowercase URLs if needed ---  END
                                        else if (addLanguageParameter)
                                        {
                                            // As in the two lowercase branches above, "//" is
                                            // collapsed.
                                            tabPath = UtilsConfig.ReturnLangParam(formatOfLanguageStringInUrl, loc.Key) + tabPath;
                                            tabPath = tabPath.Replace("//", "/");
                                        }

                                        RedirectRulesInfo redirectRuleInfo = new RedirectRulesInfo();
                                        redirectRuleInfo.PortalId = tab.Value.PortalID;
                                        redirectRuleInfo.TabId = tab.Value.TabID;
                                        // The 200 rule records the URL that serves the page. Every
                                        // other rule for this tab and locale redirects here.
                                        redirectRuleInfo.HttpStatus = (int)HttpStatusCode.OK;
                                        redirectRuleInfo.Active = true;
                                        redirectRuleInfo.Url = tabPath;
                                        redirectRuleInfo.Auto = true;
                                        redirectRuleInfo.Manual = false;
                                        redirectRuleInfo.IsDeleted = tab.Value.IsDeleted;
                                        redirectRuleInfo.Hidden = !tab.Value.IsVisible;
                                        redirectRuleInfo.Disabled = tab.Value.DisableLink;
                                        redirectRuleInfo.Locale = loc.Key;

                                        redirectRules.Add(redirectRuleInfo, true, UtilsConfig.ReturnLangParam(formatOfLanguageStringInUrl, loc.Key));
                                    }
                                }
                            }

                            Locale locale     = LocaleController.Instance.GetLocale(loc.Key);
                            // Home-page rules need the home tab's variant for this locale; when
                            // none is found, both rules are skipped.
                            TabInfo homeTab = tabController.GetTabByCulture(portal.HomeTabId, portalId, locale);

                            if (homeTab != null)
                            {
                                if ((collection == null) ? dcollection.GenerateRuleDefaultHomePage : collection.GenerateRuleDefaultHomePage)
                                {
                                    RedirectRulesInfo redirectRuleInfo = new RedirectRulesInfo();
                                    redirectRuleInfo.PortalId = portal.PortalID;
                                    redirectRuleInfo.TabId = homeTab.TabID;
                                    redirectRuleInfo.HttpStatus = (int)HttpStatusCode.MovedPermanently;
                                    redirectRuleInfo.Active = true;
                                    // A 301 rule from "/Default.aspx" to the home tab, for each
                                    // locale.
                                    redirectRuleInfo.Url = "/Default.aspx";
                                    redirectRuleInfo.Auto = true;
                                    redirectRuleInfo.Manual = false;
                                    redirectRuleInfo.IsDeleted = false;
                                    redirectRuleInfo.Hidden = false;
                                    redirectRuleInfo.Disabled = false;
                                    redirectRuleInfo.Locale = loc.Key;

                                    redirectRules.Add(redirectRuleInfo, true, UtilsConfig.ReturnLangParam(formatOfLanguageStringInUrl, loc.Key));
                                }

                                // rule for the empty URL
                                if ((collection == null) ? dcollection.GenerateEmptyRuleDefaultHomePage : collection.GenerateEmptyRuleDefaultHomePage)
                                {
                                    // The root URL "/" gets a rule only for the portal's default
                                    // culture, so locales never compete for it.
                                    if (loc.Key == ps.CultureCode)
                                    {
                                        RedirectRulesInfo redirectRuleInfo = new RedirectRulesInfo();
                                        redirectRuleInfo.PortalId = portal.PortalID;
                                        redirectRuleInfo.TabId = homeTab.TabID;
                                        // The status code comes from settings through
                                        // Convert.ToInt32, so it must be a numeric value.
                                        redirectRuleInfo.HttpStatus = System.Convert.ToInt32((collection == null) ? dcollection.EmptyRuleDefaultHomePageHttpStatus : collection.EmptyRuleDefaultHomePageHttpStatus);
                                        redirectRuleInfo.Active = true; 
                                        
                                        
                                        redirectRuleInfo.Url = "/";
                                        redirectRuleInfo.Auto = true;
                                        redirectRuleInfo.Manual = false;
                                        redirectRuleInfo.IsDeleted = false;
                                        redirectRuleInfo.Hidden = false;
                                        redirectRuleInfo.Disabled = false;
                                        redirectRuleInfo.Locale = loc.Key;

                                        redirectRules.Add(redirectRuleInfo, true, UtilsConfig.ReturnLangParam(formatOfLanguageStringInUrl, loc.Key));



                                    }
                                }
                            }
                        }

                    }

                    // This runs once per processed portal, after all its locales, and removes
                    // rules through the data provider when content localization is enabled.
                    bool contentLocalizations = UtilsConfig.IsContentLocalizationEnabled(portalId);
                    if (contentLocalizations)                    
                    {
                        DataProvider.Instance().ZalneLix_SEOUP_ContentLocalizationEnabled_DeleteRules(portalId);
                    }
                    
                }
            }
        }
       
        /// <summary>
        /// Removes items for this module from Cache
        /// </summary>
        public static void RemoveCacheModuleItems()
        {
            // HttpContext.Current is dereferenced without a null check, so this method and the
            // generators that call it must run inside a request. Removing a missing key is avoided
            // by checking for it first.
            if (System.Web.HttpContext.Current.Cache[Consts._c_PORTAL_SETTINGS_DICTIONARY_CACHE] != null)
            {
                System.Web.HttpContext.Current.Cache.Remove(Consts._c_PORTAL_SETTINGS_DICTIONARY_CACHE);
            }
            if (System.Web.HttpContext.Current.Cache[Consts._c_TABS_DICTIONARY_CACHE] != null)
            {
                System.Web.HttpContext.Current.Cache.Remove(Consts._c_TABS_DICTIONARY_CACHE);
            }
            if (System.Web.HttpContext.Current.Cache[Consts._c_TABS_STATUS_200_DICTIONARY_CACHE] != null)
            {
                System.Web.HttpContext.Current.Cache.Remove(Consts._c_TABS_STATUS_200_DICTIONARY_CACHE);
            }

            if (System.Web.HttpContext.Current.Cache[Consts._c_PLUGINS_DICTIONARY_CACHE] != null)
            {
                System.Web.HttpContext.Current.Cache.Remove(Consts._c_PLUGINS_DICTIONARY_CACHE);
            }


            if (System.Web.HttpContext.Current.Cache[Consts._c_NEED_REBUILD_CACHE] != null)
            {
                System.Web.HttpContext.Current.Cache.Remove(Consts._c_NEED_REBUILD_CACHE);
            }



            foreach (PortalInfo portal in UtilsConfig.GetPortals())
            {
                // Per-portal keys are the constant prefix followed by the PortalID, for example
                // the prefix plus "0" for portal 0.
                String cacheKey = Consts._c_ZALNELIX_ViewStateConfig_ForPortal + portal.PortalID;

                if (System.Web.HttpContext.Current.Cache[cacheKey] != null)
                {
                    System.Web.HttpContext.Current.Cache.Remove(cacheKey);
                }

                String cacheKeyProvider = Consts._c_ZALNELIX_ViewState_CacheProviderType + portal.PortalID;

                if (System.Web.HttpContext.Current.Cache[cacheKeyProvider] != null)
                {
                    System.Web.HttpContext.Current.Cache.Remove(cacheKeyProvider);
                }
            }

        }


        public static String GetDNNFriendlyTabPath(TabInfo tab, bool includePageName)
        {

            // TabPath "//About//Team" with TabID 57 gives "/About/Team/tabid/57/Default.aspx". The
            // path is not sanitized or lowercased.
            return "/" + tab.TabPath.Replace("//", "/").TrimStart(System.Convert.ToChar("/")) + "/tabid/" + tab.TabID + "/Default.aspx" ;

        }

        public static string ReplaceNationalCharacters(string tabPath)
        {

            // Umlauts are expanded before normalization; otherwise FormD would split "ä" into "a"
            // plus a mark and it would end up as "a" instead of "ae".
            tabPath = umlautReplace(tabPath);

            // FormD splits accented letters into a base letter plus combining marks, for example
            // "è" becomes "e" followed by a grave accent mark.
            tabPath = tabPath.Normalize(NormalizationForm.FormD);

            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < tabPath.Length; i++)
            {
                char ch = tabPath[i];
                // Dropping NonSpacingMark characters leaves the base letters, so "Crème" becomes
                // "Creme". Letters with no decomposition, such as "ø", pass through unchanged.
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch) != System.Globalization.UnicodeCategory.NonSpacingMark)
                    stringBuilder.Append(ch);
            }
            return stringBuilder.ToString();


        }

        private static string umlautReplace(string input)
        {
            // Matches are case-sensitive and apply only to precomposed characters. "ÄPFEL" becomes
            // "AePFEL". An "a" followed by a separate combining diaeresis is not matched here and
            // later loses its mark, ending up as "a".
            input = Regex.Replace(input, "Ä", "Ae", RegexOptions.None);
            input = Regex.Replace(input, "Ö", "Oe", RegexOptions.None); 
            input = Regex.Replace(input, "Ü", "Ue", RegexOptions.None); 
            input = Regex.Replace(input, "ä", "ae", RegexOptions.None); 
            input = Regex.Replace(input, "ö", "oe", RegexOptions.None); 
            input = Regex.Replace(input, "ü", "ue", RegexOptions.None); 
            input = Regex.Replace(input, "ß", "ss", RegexOptions.None);

            return input;
        }

        /// <param name="rootTabId"></param>
        /// <param name="portalId"></param>
        /// <param name="includeRootTab"></param>
        public static void ReGenerateSubTabs(int rootTabId, int portalId, bool includeRootTab) 
        {
            // Ids below 1 return at once, before the database is touched.
            if (rootTabId < 1) return;
            // Returns a table with a TABID column for the subtree below rootTabId.
            IDataReader reader = DataProvider.Instance().ZalneLix_SEOUP_RedirectRules_GetSubTabs(rootTabId);
            DataTable subTabsPath = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(reader);
        

            if (includeRootTab)
            {
                // The root is added as an extra row with only TABID set, which is the one column
                // read below.
                DataRow newRow = subTabsPath.NewRow();
                newRow["TABID"] = rootTabId;
                subTabsPath.Rows.Add(newRow);
                subTabsPath.AcceptChanges();
            }

            // The shared tab dictionary is dropped so the next GetTab call reloads tabs that have
            // just changed.
            if (System.Web.HttpContext.Current.Cache["_c_ZALNELIX_SEOUP_CacheTabs"] != null)
            {
                System.Web.HttpContext.Current.Cache.Remove("_c_ZALNELIX_SEOUP_CacheTabs");
            }
            
            TabController tabController = new TabController();


            DomainRedirectController domainRedirectControl = new DomainRedirectController();
            ArrayList listOfDomainRedirects = domainRedirectControl.GetAllByPortalID(portalId);

            DomainRedirectInfo domainRedirectInfo = new DomainRedirectInfo();

            foreach (DomainRedirectInfo domainRedirect in listOfDomainRedirects)
            {
                int redirectHttpCode = domainRedirect.HttpStatus;
            }

            RedirectRulesController redirectRules = new RedirectRulesController();

            // Unlike threadJob, the lowercase switch comes from the global settings file, not from
            // a parameter.
            GlobalConfiguration globalConfig = new GlobalConfiguration();
            string sFile = UtilsConfig.ReturnGlobalSettingsFileName();
            if (File.Exists(sFile))
            {
                globalConfig = (GlobalConfiguration)UtilsConfig.Deserialize(sFile, globalConfig);
            }
            

            Boolean capitalsUrlSmallLetters = globalConfig.CapitalsURLToSmallLetters;

            PortalConfiguration collection = new PortalConfiguration();
            PortalDefaultConfiguration dcollection = new PortalDefaultConfiguration();
            string sFile2 = UtilsConfig.ReturnPortalSettingsFileName(Consts._c_MODULE_NAME, portalId);

            if (File.Exists(sFile2))
            {
                collection = (PortalConfiguration)UtilsConfig.Deserialize(sFile2, collection);
            }
            else
            {
                collection = null;
            }
            // When the portal file is missing, the module's default settings file is tried. If
            // that is missing too, PortalDefaultConfiguration's built-in defaults apply.
            if (collection == null)
            {
                string defaultSettingsFileName = UtilsConfig.ReturnPortalDefaultSettingsFileName(Consts._c_MODULE_NAME);
                if (File.Exists(defaultSettingsFileName))
                {

                    dcollection = (PortalDefaultConfiguration)UtilsConfig.Deserialize(defaultSettingsFileName, dcollection);
                }
            }

            Boolean addLanguageParameter = (collection == null) ? dcollection.EnableLanguageParameterInUrls : collection.EnableLanguageParameterInUrls;

            Dictionary<string, Locale> portalLocales = Localization.GetLocales(portalId);

            // Locales form the outer loop, so each subtab is fetched once per locale.
            foreach (KeyValuePair<string, Locale> loc in portalLocales)
            {

                foreach (DataRow subTab in subTabsPath.Rows)
                {

                    // TABID is converted through its string form, so a non-numeric value throws
                    // FormatException.
                    TabInfo tab = tabController.GetTab(System.Convert.ToInt32(subTab["TABID"].ToString()), portalId, true);

                    if (tab != null)
                    {

                        if (!DotNetNuke.Entities.Host.Host.EnableContentLocalization || string.IsNullOrEmpty(tab.CultureCode) || tab.CultureCode == loc.Value.Code)
                        { 

                            // The same filters as threadJob apply: deleted tabs, tabs with
                            // TabOrder above 10000, and Admin or Host paths are skipped.
                            if (!tab.IsDeleted && tab.TabOrder <= 10000 && tab.TabPath.IndexOf("/Admin") == -1 && tab.TabPath.IndexOf("/Host/") == -1)
                            {

                                string replaceCharWith = (collection == null) ? dcollection.ReplaceSpaceWithChar : collection.ReplaceSpaceWithChar;
                                Boolean rightToLeftLanguage = (collection == null) ? dcollection.RightToLeftLanguage : collection.RightToLeftLanguage;

                                string tabPath = ReturnTabPathUsingReplaceChar(tab, replaceCharWith, rightToLeftLanguage, globalConfig.EncodeNationalCharacters,
                                    loc.Key, globalConfig.LocalizationSelect);
                                tabPath = tabPath.Replace("//", "/").TrimStart(System.Convert.ToChar("/"));

                                // The same name clean-up as threadJob applies: a lowercase,
                                // space-free occurrence of the name is replaced with the
                                // lowercased TabName, then the path is sanitized again.
                                if (tab.TabName.ToLower() != tabPath.ToLower())
                                {

                                    tabPath = tabPath.Replace(tab.TabName.ToLower().Replace("[L]", "").Replace(" ", ""), tab.TabName.ToLower());

                                    tabPath = tabPath.Replace(Consts._c_CHAR_TO_REPLACE, replaceCharWith);
                                    tabPath = ReplaceIllegalCharacters(false, tabPath, replaceCharWith, globalConfig.EncodeNationalCharacters);

                                }

                                if (tabPath == string.Empty) tabPath = Consts._c_MISSING_TABNAME;

                                    tabPath = "/" + tabPath;

                                string strlang = "";
                                if (collection != null)
                                {
                                    // The page extension and language format come from whichever
                                    // configuration is active: the portal file if present,
                                    // otherwise the defaults.
                                    if (tabPath.IndexOf(collection.PageExtension) == -1) tabPath = tabPath + collection.PageExtension;
                                    strlang = collection.FormatOfLanguageStringInURL;
                                }
                                else
                                {
                                    if (tabPath.IndexOf(dcollection.PageExtension) == -1) tabPath = tabPath + dcollection.PageExtension;
                                    strlang = dcollection.FormatOfLanguageStringInURL;
                                }

                                if (collection != null)
                                {

                                    if (collection.DefaultURLFormat == URLFormat.DNNFriendly)
                                    {
                                        // DNN-friendly format replaces the computed path with the
                                        // "/…/tabid/N/Default.aspx" form.
                                        tabPath = GetDNNFriendlyTabPath(tab, true);
                                    }
                                }
                                else
                                {

                                    if (dcollection.DefaultURLFormat == URLFormat.DNNFriendly)
                                    {
                                        tabPath = GetDNNFriendlyTabPath(tab, true);
                                    }
                                }

                                // create redirect rule of non lowercase URLs if needed ---  BEGIN


                                if (capitalsUrlSmallLetters)
                                {
                                    String lowercaseTabpath = tabPath.ToLower();
                                    // Only the mixed-case 301 rule is added here. No
                                    // language-prefixed mixed-case rule and no rule from the
                                    // DNN-style URL is created in this method.
                                    if (lowercaseTabpath != tabPath)
                                    {
                                        RedirectRulesInfo redirectLowerCase = new RedirectRulesInfo();
                                        redirectLowerCase.PortalId = tab.PortalID;
                                        redirectLowerCase.TabId = tab.TabID;
                                        redirectLowerCase.HttpStatus = (int)HttpStatusCode.MovedPermanently;
                                        redirectLowerCase.Active = true;
                                        redirectLowerCase.Url = tabPath;
                                        redirectLowerCase.Auto = true;
                                        redirectLowerCase.Manual = false;
                                        redirectLowerCase.IsDeleted = tab.IsDeleted;
                                        redirectLowerCase.Hidden = !tab.IsVisible;
                                        redirectLowerCase.Disabled = tab.DisableLink;
                                        redirectLowerCase.Locale = loc.Key;

                                        redirectRules.Add(redirectLowerCase, true, UtilsConfig.ReturnLangParam(strlang, loc.Key));
                                    }


                                    // The path is lowercased before the language prefix is added
                                    // below.
                                    tabPath = tabPath.ToLower();
                                }
                                // create redirect rule of non lowercase URLs if needed ---  END

                                if (addLanguageParameter)
                                {
                                    // The language prefix is added after lowercasing, so it keeps
                                    // the case ReturnLangParam gives it; a "//" at the join is
                                    // collapsed.
                                    tabPath = UtilsConfig.ReturnLangParam(strlang, loc.Key) + tabPath;
                                    tabPath = tabPath.Replace("//", "/");
                                }

                                RedirectRulesInfo redirectRuleInfo = new RedirectRulesInfo();
                                redirectRuleInfo.PortalId = tab.PortalID;
                                redirectRuleInfo.TabId = tab.TabID;
                                // The served URL for this tab and locale; the lowercase redirect
                                // above, if any, points here.
                                redirectRuleInfo.HttpStatus = (int)HttpStatusCode.OK;
                                redirectRuleInfo.Active = true;
                                redirectRuleInfo.Url = tabPath;
                                redirectRuleInfo.Auto = true;
                                redirectRuleInfo.Manual = false;
                                redirectRuleInfo.IsDeleted = tab.IsDeleted;
                                redirectRuleInfo.Hidden = !tab.IsVisible;
                                redirectRuleInfo.Disabled = tab.DisableLink;
                                redirectRuleInfo.Locale = loc.Key;

                                redirectRules.Add(redirectRuleInfo, true, UtilsConfig.ReturnLangParam(strlang, loc.Key));
                                
                            }
                        }
                    }
                }
            }

        }




        /// <param name="tabInfo"></param>
        /// <param name="pLocale"></param>
        /// <param name="pLocalizeSelection"></param>
        /// <returns></returns>
        public static TabInfo getLocalizedTab(TabInfo tabInfo, string pLocale, LocalizationSelector pLocalizeSelection)
        {
            // Pass-through kept so callers can use either name.
            return getLocalizedTabEx(tabInfo, pLocale, pLocalizeSelection);

        }

        public static TabInfo getLocalizedTabEx(TabInfo tabInfo, string pLocale, LocalizationSelector pLocalizeSelection)
        {

            // A null tab gives null rather than throwing.
            if (tabInfo == null) return null;

            // TabName is set on the clone, never on the TabInfo passed in, which may be the shared
            // instance from the tab cache.
            TabInfo localizedTab = tabInfo.Clone();
            // The key has the form "TabID::locale", for example "57::de-DE". It matches the keys
            // GetApolloResource builds and is compared case-sensitively there.
            string key = tabInfo.TabID.ToString() + "::" + pLocale;

            // Find localized name
            if (pLocalizeSelection != LocalizationSelector.Off)
            {
                string tName = localizedTab.TabName;
                switch (pLocalizeSelection)
                {
                    case LocalizationSelector.Apollo:
                        tName = GetApolloResource(key);
                        break;

                    case LocalizationSelector.Ealo:
                        // Ealo lookups go through EaloTabsController with the tab and locale; the
                        // key above is used only for Apollo.
                        tName = GetEaloResourceEx(tabInfo, pLocale);
                        break;

                    default:
                        break;
                }
                // An empty or null lookup result keeps the original TabName, so a missing
                // translation never blanks the name.
                if (!string.IsNullOrEmpty(tName)) localizedTab.TabName = tName;
            }

            return localizedTab;         

        }


        public static string GetApolloResource(string pName)
        {
            // An empty name returns an empty string before the cache is touched.
            if (string.IsNullOrEmpty(pName)) return string.Empty;

            Dictionary<string, string> values = new Dictionary<string, string>();
            // Without a request there is no cache to use, so the result is empty and the caller
            // keeps the untranslated name.
            if (System.Web.HttpContext.Current == null)
            {
                return string.Empty;
            }

            if (System.Web.HttpContext.Current.Cache == null)
            {
                return string.Empty;
            }

            if (System.Web.HttpContext.Current.Cache[Consts._c_ZALNELIX_Apollo_Resources] != null)
            {

                values = (Dictionary<string, string>)System.Web.HttpContext.Current.Cache[Consts._c_ZALNELIX_Apollo_Resources];
                // A hit returns the cached translation; a miss rebuilds the whole dictionary from
                // the database.
                if (values.ContainsKey(pName))
                {
                    return (values[pName]);
                }
                else
                {
                    System.Web.HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_Apollo_Resources);
                    values = new Dictionary<string, string>();
                    IDataReader reader = DataProvider.Instance().Apollo_GetLocalizedTabNames();
                    DataTable data = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(reader);

                    foreach (System.Data.DataRow row in data.Rows)
                    {
                        // Keys are TabID + "::" + Locale, exactly as read from the database.
                        // Dictionary.Add throws on a duplicate TabID and Locale pair; the Ealo
                        // loader below skips duplicates instead.
                        values.Add(row["TabID"] + "::" + row["Locale"], row["TabName"].ToString());
                    }

                    DateTime ddt = DateTime.Now;
                    // The dictionary expires 60 minutes after it is added, with no sliding
                    // renewal.
                    DateTime cachingDTTM = ddt.AddMinutes(60);
                    // Cache.Add would not replace an entry stored meanwhile by another request,
                    // and this check skips the call in that case; the lookup still uses this
                    // request's dictionary.
                    if (System.Web.HttpContext.Current.Cache[Consts._c_ZALNELIX_Apollo_Resources] == null)
                    {
                        System.Web.HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_Apollo_Resources, values, null, cachingDTTM, System.Web.Caching.Cache.NoSlidingExpiration,
                            System.Web.Caching.CacheItemPriority.High, null);
                    }

                    if (values.ContainsKey(pName))
                    {
                        return (values[pName]);
                    }
                    else
                    {
                        // A name missing even after a reload gives an empty string, which
                        // getLocalizedTabEx treats as "no translation".
                        return string.Empty;
                    }

                }

            }
            else
            {

                IDataReader reader = DataProvider.Instance().Apollo_GetLocalizedTabNames();
                DataTable data = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(reader);

                foreach (System.Data.DataRow row in data.Rows)
                {
                    values.Add(row["TabID"] + "::" + row["Locale"], row["TabName"].ToString());
                }
                DateTime ddt = DateTime.Now;
                DateTime cachingDTTM = ddt.AddMinutes(60);

                if (System.Web.HttpContext.Current.Cache[Consts._c_ZALNELIX_Apollo_Resources] == null)
                {
                    System.Web.HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_Apollo_Resources, values, null, cachingDTTM, System.Web.Caching.Cache.NoSlidingExpiration,
                        System.Web.Caching.CacheItemPriority.High, null);
                }

                if (values.ContainsKey(pName))
                {
                    return (values[pName]);
                }
                else
                {
                    return string.Empty;
                }
            }
        }  // function


        /// <param name="tab"></param>
        /// <param name="pLocale"></param>
        /// <returns></returns>
        public static string GetEaloResourceEx(TabInfo tab, string pLocale)
        {
            // The lookup is delegated entirely to EaloTabsController with the tab and locale.
            return EaloTabsController.GetLocalizeTabName(tab, pLocale);
        }



        
        public static string GetEaloResource(string pName)
        {

            // callStack collects a trace of the steps reached. It is added to the exception
            // message if anything below fails.
            string callStack = "";

            try
            {

                callStack = "";

                try
                {
                    if (string.IsNullOrEmpty(pName)) return string.Empty;

                    callStack = callStack + "Parameter pName is not empty\r\n";

                    Dictionary<string, string> values = new Dictionary<string, string>();
                    if (System.Web.HttpContext.Current == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        callStack = callStack + "HttpContext.Current is not null\r\n";
                    }

                    if (System.Web.HttpContext.Current.Cache == null)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        callStack = callStack + "HttpContext.Current.Cache is not null\r\n";
                    }

                    if (System.Web.HttpContext.Current.Cache[Consts._c_ZALNELIX_Ealo_Resources] != null)
                    {

                        callStack = callStack + "Cache[Consts._c_ZALNELIX_Ealo_Resources] is not null\r\n";

                         values = (Dictionary<string, string>)System.Web.HttpContext.Current.Cache[Consts._c_ZALNELIX_Ealo_Resources];
                        // Keys are lowercased both when stored and when looked up, so lookups
                        // ignore case, for example "57::DE-de" finds "57::de-de".
                        if (values != null && values.ContainsKey(pName.ToLower()))
                        {
                            callStack = callStack + "found value for key: " + pName + "\r\n";
                            return (values[pName.ToLower()]);
                        }
                        else
                        {
                            callStack = callStack + "value for key: " + pName + " not found\r\n";

                            // A miss triggers a full reload from the database, the same as for the
                            // Apollo dictionary.
                            System.Web.HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_Ealo_Resources);
                            callStack = callStack + "Cache[Consts._c_ZALNELIX_Ealo_Resources] removed from cache \r\n";
                            values = new Dictionary<string, string>();
                            IDataReader reader = DataProvider.Instance().Ealo_GetLocalizedTabNames();
                            callStack = callStack + "List of Ealo tabs gets from database \r\n";
                            DataTable data = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(reader);
                            callStack = callStack + "reader converted for datatable \r\n";

                            foreach (System.Data.DataRow row in data.Rows)
                            {
                                string rowKey = row["TabID"] + "::" + row["Locale"];
                                rowKey = rowKey.ToLower();
                                // Duplicate keys after lowercasing keep the first row, so a
                                // duplicate never throws here.
                                if (!values.ContainsKey(rowKey))
                                {
                                    values.Add(rowKey, row["TabName"].ToString());
                                }

                            }
                            callStack = callStack + "dictionary created \r\n";

                            DateTime ddt = DateTime.Now;
                            DateTime cachingDTTM = ddt.AddMinutes(60);

                            if (System.Web.HttpContext.Current.Cache[Consts._c_ZALNELIX_Ealo_Resources] == null)
                            {
                                callStack = callStack + "Cache[Consts._c_ZALNELIX_Ealo_Resources] is null \r\n";

                                // The dictionary expires 60 minutes after it is added; an entry
                                // stored meanwhile by another request is left in place.
                                System.Web.HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_Ealo_Resources, values, null, cachingDTTM, System.Web.Caching.Cache.NoSlidingExpiration,
                                    System.Web.Caching.CacheItemPriority.High, null);
                                callStack = callStack + "dictionary added to Cache[Consts._c_ZALNELIX_Ealo_Resources]\r\n";

                            }


                            if (values.ContainsKey(pName.ToLower()))
                            {
                                callStack = callStack + "found value for key: " + pName + " after recreating dictionary\r\n";
                                return (values[pName.ToLower()]);
                            }
                            else
                            {
                                return string.Empty;
                            }
                           
                        }

                    }
                    else
                    {
                        callStack = callStack + "Cache[Consts._c_ZALNELIX_Ealo_Resources] is null, needs to be created \r\n";
                        // First use or use after expiry: the dictionary is built from the database
                        // and cached.
                        IDataReader reader = DataProvider.Instance().Ealo_GetLocalizedTabNames();
                        callStack = callStack + "list of Ealo tabs gets from database to create dictionary \r\n";
                        DataTable data = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(reader);
                        callStack = callStack + "reader converted to datatable \r\n";

                        foreach (System.Data.DataRow row in data.Rows)
                        {
                            string rowKey = row["TabID"] + "::" + row["Locale"];
                            rowKey = rowKey.ToLower();
                            if (!values.ContainsKey(rowKey))
                            {
                                values.Add(rowKey, row["TabName"].ToString());
                            }
                        }
                        callStack = callStack + "reader converted to datatable \r\n";
                        DateTime ddt = DateTime.Now;
                        DateTime cachingDTTM = ddt.AddMinutes(60);

                        if (System.Web.HttpContext.Current.Cache[Consts._c_ZALNELIX_Ealo_Resources] == null)
                        {
                            System.Web.HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_Ealo_Resources, values, null, cachingDTTM, System.Web.Caching.Cache.NoSlidingExpiration,
                                System.Web.Caching.CacheItemPriority.High, null);
                            callStack = callStack + "created dictionary added to cache \r\n";
                        }

                        if (values.ContainsKey(pName.ToLower()))
                        {
                            callStack = callStack + "found value for key: " + pName + " after creating dictionary\r\n";
                            return (values[pName.ToLower()]);
                        }
                        else
                        {
                            return string.Empty;
                        }

                    }
                }// try
                catch (Exception ex)
                {
                    // Any failure is rethrown as an ApplicationException whose message ends with
                    // the step trace. The original exception is not attached as the inner
                    // exception.
                    throw new ApplicationException(ex.Message+" custom log:"+callStack);
                }
            }// try
            catch (Exception exc) //Module failed to load
            {
                // The wrapped exception is logged through DNN's exception service before it is
                // rethrown to the caller.
                Exceptions.LogException(exc);
                throw exc;
            }
        }
        #endregion
    }
}
