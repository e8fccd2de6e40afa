/*
 * Builds and caches lookup tables that map friendly URL paths on each portal alias to DNN
 * "Default.aspx" query strings. It also builds a table of status-200 redirect rules keyed by tab
 * and locale. The Get methods look in HttpContext.Current.Cache first and call the matching Create
 * method only when the entry is absent, then hand the result to TabsDictionary for caching and,
 * when logging is on, log the item count as a host alert. CreateTabsDictionary walks portals,
 * locales, aliases and tabs, and sends every path through addTabToTabDictionary. That method
 * normalizes the path and skips keys already present, so the first value written for a key is the
 * one kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using ZalneLix.SEO.URLProvider.Cache;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;

namespace ZalneLix.SEO.URLProvider.Utils.Tabs
{

    /// <summary>
    /// Holds no state of its own; every table it builds lives in the ASP.NET cache under the keys
    /// in Consts.
    /// </summary>
    internal static class TabDictionaryController
    {
        /// <summary>
        /// Keys each rule as "TabId::locale", so a rule for tab 42 with locale "en-US" is stored
        /// under "42::en-us".
        /// </summary>
        internal static Dictionary<string, RedirectRulesInfo> CreateTabsStatus200Dictionary(Config.DNNFriendlyUrl pSettings)
        {
            Dictionary<string, RedirectRulesInfo> ruleDictionary = new Dictionary<string, RedirectRulesInfo>();
            RedirectRulesController ruleController = new RedirectRulesController();

            // When two rules share a tab and locale, only the first one returned here is kept,
            // because addRuleInfoToTabDictionary ignores duplicate keys.
            foreach (RedirectRulesInfo rule in ruleController.GetAllByStatus200())
            {
                addRuleInfoToTabDictionary(ruleDictionary, rule);
            }
            return ruleDictionary;
        }

        /// <summary>
        /// Produces keys of the form "alias::path" and "alias::path::locale" (or an alias plus
        /// language-prefixed path), each mapped to "Default.aspx?tabId=N&amp;language=xx-XX".
        /// </summary>
        internal static Dictionary<string, string> CreateTabsDictionary(Config.DNNFriendlyUrl pSettings)
        {
            Dictionary<string, string> tabDictionary = new Dictionary<string, string>();
            TabController tabCtrl = new TabController();
            PortalController pCtrl = new PortalController();
            PortalAliasController portalAliasCtrl = new PortalAliasController();

            // Rules are read once into a DataTable and then filtered per tab in memory, rather
            // than queried once per tab.
            var rdr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByTabIdAlias(Null.NullInteger);
            DataTable dt = Globals.ConvertDataReaderToDataTable(rdr);

            foreach (PortalInfo pInfo in UtilsConfig.GetPortals())
            {
                var pSet = new PortalConfiguration();
                // A portal with no settings file keeps a default PortalConfiguration, so its
                // language-parameter flag takes the class default.
                var pFileName = UtilsConfig.ReturnPortalSettingsFileName("", pInfo.PortalID);

                if (File.Exists(pFileName))
                {
                    pSet = (PortalConfiguration)UtilsConfig.Deserialize(pFileName, pSet);
                }

                // The portal's flag is passed to addTabToTabDictionary and decides whether keys
                // carry a language prefix in place of a "::locale" suffix.
                var enableLangParamInUrl = pSet.EnableLanguageParameterInUrls;

                var tabs = tabCtrl.GetTabsByPortal(pInfo.PortalID);
                var aliases = portalAliasCtrl.GetPortalAliasByPortalID(pInfo.PortalID);

                var enabledLocales = Localization.GetLocales(pInfo.PortalID);

                foreach (KeyValuePair<string, Locale> pair in enabledLocales)
                {
                    // This writes into the caller's settings object, so after the method returns,
                    // pSettings.PortalId holds the last portal that had at least one locale.
                    pSettings.PortalId = pInfo.PortalID;

                    foreach (DictionaryEntry aliasInfoEntry in aliases)
                    {
                        DomainRedirectController dRedirectController = new DomainRedirectController();
                        // Aliases that have a domain redirect record with a status other than 200
                        // are skipped entirely, so no friendly URLs are produced for them.
                        var dAlias = dRedirectController.GetByDNNPortalAliasID(((PortalAliasInfo)aliasInfoEntry.Value).PortalAliasID);

                        //if alias is null or alias.httpStatus = 200
                        if ((dAlias == null) || (dAlias.HttpStatus == 200))
                        {
                            PortalAliasInfo aliasInfo = (PortalAliasInfo)aliasInfoEntry.Value;

                            string alias = aliasInfo.HTTPAlias;
                            foreach (KeyValuePair<int, TabInfo> pair2 in tabs)
                            {
                                if (!pair2.Value.IsDeleted)
                                {
                                    // A tab is used for this locale when content localization is
                                    // off, when the tab has no culture, or when its culture equals
                                    // this locale's code.
                                    if (!Host.EnableContentLocalization || string.IsNullOrEmpty(pair2.Value.CultureCode) || (pair2.Value.CultureCode == pair.Value.Code))
                                    {
                                        // DefaultView is one shared view, so RowFilter is
                                        // reassigned for each tab, and ToTable copies out only
                                        // that tab's rows, e.g. " TabID = 57".
                                        var dView = dt.DefaultView;
                                        dView.RowFilter = " TabID = " + pair2.Value.TabID;

                                        DataTable dTable = dView.ToTable();
                                        // The localized tab path is computed up front but added
                                        // only after the rule URLs, so a rule URL with the same
                                        // key takes precedence over it.
                                        TabInfo currentTab = TabUtils.getLocalizedTab(pair2.Value, pair.Key, pSettings.LocalizationSelect);
                                        string destTabPath = TabUtils.ReturnTabPathUsingReplaceChar(currentTab, pSettings.ReplaceSpaceWithChar, pSettings.RightToLeftLanguage, pSettings.EncodeNationalCharacters, pair.Key, pSettings.LocalizationSelect);

                                        // Exactly one rule row means the tab isn't localized, so
                                        // the row is used for every locale. With several rows,
                                        // only the row whose Locale matches the current locale and
                                        // whose HttpStatus is 200 is used, and only the first such row.
                                        if (dTable.Rows.Count == 1)
                                        {
                                            //The tab isnt localized
                                            if (Convert.ToInt32(dTable.Rows[0]["HttpStatus"]) == 200)
                                            {
                                                string urlPath = dTable.Rows[0]["Url"].ToString();

                                                // Replace removes every occurrence, so with
                                                // extension ".aspx", "/about.aspx" becomes "/about".
                                                if (pSettings.PageExtension != string.Empty) //clear extension
                                                {
                                                    urlPath = urlPath.Replace(pSettings.PageExtension, "");
                                                }

                                                urlPath = TabUtils.ReplaceIllegalCharacters(false, urlPath, pSettings.ReplaceSpaceWithChar, pSettings.EncodeNationalCharacters);

                                                // In "DNNFriendly" mode the rule's URL is discarded
                                                // and the tab's DNN-style path is used instead.
                                                if (pSettings.DefaultURLFormat == "DNNFriendly")
                                                {
                                                    urlPath = TabUtils.GetDNNFriendlyTabPath(pair2.Value, true);
                                                }

                                                addTabToTabDictionary(tabDictionary, alias, urlPath, "?tabId=" + pair2.Value.TabID, pair2.Value.TabID, pair.Key, enableLangParamInUrl, pSettings.FormatOfLanguageStringInUrl);
                                            }
                                        }
                                        else
                                        {
                                            // Rows whose Locale differs from the current locale,
                                            // or whose status isn't 200, add nothing here; the tab
                                            // path below is still added.
                                            foreach (DataRow dr in dTable.Rows)
                                            {
                                                if (dr["Locale"].ToString().ToLower() == pair.Key.ToLower() && Convert.ToInt32(dr["HttpStatus"]) == 200)
                                                {
                                                    string urlPath = dr["Url"].ToString();

                                                    if (pSettings.PageExtension != string.Empty) //clear extension
                                                    {
                                                        urlPath = urlPath.Replace(pSettings.PageExtension, "");
                                                    }
                                                    urlPath = TabUtils.ReplaceIllegalCharacters(false, urlPath, pSettings.ReplaceSpaceWithChar, pSettings.EncodeNationalCharacters);

                                                    if (pSettings.DefaultURLFormat == "DNNFriendly")
                                                    {
                                                        urlPath = TabUtils.GetDNNFriendlyTabPath(pair2.Value, true);
                                                    }

                                                    addTabToTabDictionary(tabDictionary, alias, urlPath, "?tabId=" + pair2.Value.TabID, pair2.Value.TabID, pair.Key, enableLangParamInUrl, pSettings.FormatOfLanguageStringInUrl);
                                                    break;
                                                }
                                            }
                                        }

                                        // This replaces the localized path computed earlier with
                                        // the DNN-style path, matching what the rule branches do
                                        // in this mode.
                                        if (pSettings.DefaultURLFormat == "DNNFriendly")
                                        {
                                            destTabPath = TabUtils.GetDNNFriendlyTabPath(pair2.Value, true);
                                        }

                                        // The tab's own path is added for every qualifying tab,
                                        // whether or not a rule row matched; an existing key is
                                        // left unchanged.
                                        addTabToTabDictionary(tabDictionary, alias, destTabPath, "?tabId=" + pair2.Value.TabID, pair2.Value.TabID, pair.Key, enableLangParamInUrl, pSettings.FormatOfLanguageStringInUrl);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return tabDictionary;
        }

        /// <summary>
        /// Rebuilds only on a cache miss; otherwise it returns the cached instance, so callers
        /// share one dictionary object.
        /// </summary>
        internal static Dictionary<string, RedirectRulesInfo> GetTabsStatus200Dictionary(Config.DNNFriendlyUrl pSettings, string pLocale)
        {
            Dictionary<string, RedirectRulesInfo> tabDictionary = null;

            // A missing entry, whether never built or already removed from the cache, triggers a
            // full rebuild from the rules table.
            if (HttpContext.Current.Cache[Consts._c_TABS_STATUS_200_DICTIONARY_CACHE] == null)
            {
                tabDictionary = CreateTabsStatus200Dictionary(pSettings);

                TabsDictionary td = new TabsDictionary();
                // Cache lifetime and dependencies are set by TabsDictionary, and this method only
                // decides when to build.
                td.AddTabsStatus200DictionaryToCache(tabDictionary, pSettings);

                //Log dictionary rebuild to the event-log, which is easy to see from the console
                if (UtilsConfig.IsLoggingOn())
                {
                    var elc = new EventLogController();
                    var lr = new LogInfo();
                    lr.LogTypeKey = "HOST_ALERT";
                    lr.AddProperty("ZalneLix.SEO.URLProvider.Message", "Rules with status 200 dictionary built and cached: " + tabDictionary.Count + " items.");
                    elc.AddLog(lr);
                }
            }
            else
            {
                tabDictionary = (Dictionary<string, RedirectRulesInfo>)HttpContext.Current.Cache[Consts._c_TABS_STATUS_200_DICTIONARY_CACHE];
            }
            return tabDictionary;

        }

        /// <summary>
        /// Returns the cached rebuild flag, asking RedirectRulesController for it and caching the
        /// answer only when no cached value exists.
        /// </summary>
        internal static bool GetNeedRebuild(Config.DNNFriendlyUrl pSettings)
        {
            bool rebuild = false;
            // A cached false is still a non-null boxed value, so it is returned as is and doesn't
            // trigger a new query.
            if (HttpContext.Current.Cache[Consts._c_NEED_REBUILD_CACHE] == null)
            {
                RedirectRulesController rr = new RedirectRulesController();
                rebuild = rr.NeedRebuild();

                TabsDictionary td = new TabsDictionary();
                td.AddNeedRebuildToCache(rebuild, pSettings);
            }
            else
            {
                rebuild = (bool)HttpContext.Current.Cache[Consts._c_NEED_REBUILD_CACHE];
            }
            return rebuild;
        }

        /// <summary>
        /// Same cache-or-build pattern as GetTabsStatus200Dictionary, using CreateTabsDictionary
        /// across all portals.
        /// </summary>
        internal static Dictionary<string, string> GetTabDictionary(Config.DNNFriendlyUrl pSettings)
        {
            Dictionary<string, string> tabDictionary = null;

            if (HttpContext.Current.Cache[Consts._c_TABS_DICTIONARY_CACHE] == null)
            {
                tabDictionary = CreateTabsDictionary(pSettings);

                TabsDictionary td = new TabsDictionary();
                td.AddTabsDictionaryToCache(tabDictionary, pSettings);

                //Log dictionary rebuild to the event-log, which is easy to see from the console
                if (UtilsConfig.IsLoggingOn())
                {
                    var elc = new EventLogController();
                    var lr = new LogInfo();
                    lr.LogTypeKey = "HOST_ALERT";
                    lr.AddProperty("ZalneLix.SEO.URLProvider.Message", "Tabs dictionary built and cached: " + tabDictionary.Count + " items.");
                    elc.AddLog(lr);
                }
            }
            else
            {
                tabDictionary = (Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_TABS_DICTIONARY_CACHE];
            }
            return tabDictionary;
        }

        /// <summary>
        /// Adds up to two entries per call: a locale-specific key and a locale-less key, each added
        /// only if absent. The locale-less key is therefore owned by whichever locale reaches it
        /// first.
        /// </summary>
        private static void addTabToTabDictionary(Dictionary<string, string> tabDictionary, string httpAlias, string tabPath,
                                                  string destParms, int tabId, string pLocale, bool enableLangParamInUrl, string formatlanguageinurl)
        {
            if (tabDictionary == null)
            {
                throw new ArgumentNullException("tabDictionary");
            }

            // One pass of Replace collapses each "//" pair, e.g. "//Products//Shoes" becomes
            // "/products/shoes", which the next step turns into "products/shoes". A run of three
            // slashes still leaves two.
            string tmpTabPath = tabPath.Replace("//", "/").ToLower();

            // The length check keeps an empty path from being indexed; an empty path yields keys
            // like "alias::" for the home mapping.
            if (tmpTabPath.Length > 0)
            {
                if (tmpTabPath[0] == '/')
                {
                    tmpTabPath = tmpTabPath.Substring(1);
                }
            }

            string key;
            //Check if tab path is localized
            if (!tmpTabPath.Contains(UtilsConfig.ReturnLangParam(formatlanguageinurl, pLocale).ToLower() + "/") & (enableLangParamInUrl))
            {
                string pStrLangParam = UtilsConfig.ReturnLangParam(formatlanguageinurl, pLocale).ToLower();

                if (pStrLangParam.StartsWith("/"))
                {
                    pStrLangParam = pStrLangParam.TrimStart(new[] { '/' });
                }

                key = (httpAlias + "::" + pStrLangParam + tmpTabPath).ToLower();
            }
            else
            {
                key = (httpAlias + "::" + tmpTabPath).ToLower() + "::" + pLocale.ToLower();
            }

            // Existing keys are never overwritten, which is what gives rule URLs added earlier in
            // CreateTabsDictionary priority over later tab paths.
            if (!tabDictionary.ContainsKey(key))
            {
                if (!string.IsNullOrEmpty(pLocale))
                {
                    // Escape leaves letters unchanged, so this is a case-insensitive search for
                    // "language" anywhere in the parameters. An empty locale adds no language
                    // parameter.
                    if (!Regex.IsMatch(Regex.Escape(destParms), "language", RegexOptions.IgnoreCase)) // If query string does not contain language
                    {
                        destParms = destParms + "&language=" + pLocale;
                    }
                }
                tabDictionary.Add(key, "Default.aspx" + destParms);
            }

            // destParms may already hold "&language=..." from the block above, so the same check
            // keeps it from being appended twice. Example: "?tabId=5&language=en-US".
            key = (httpAlias + "::" + tmpTabPath).ToLower();
            if (!tabDictionary.ContainsKey(key))
            {
                if (!string.IsNullOrEmpty(pLocale))
                {
                    if (!Regex.IsMatch(Regex.Escape(destParms), "language", RegexOptions.IgnoreCase)) // If query string does not contain language
                    {
                        destParms = destParms + "&language=" + pLocale;
                    }
                }
                tabDictionary.Add(key, "Default.aspx" + destParms);
            }
        }

        /// <summary>
        /// Lowercasing the locale in the key lets lookups for "en-US" and "en-us" find the same
        /// rule; the first rule for a key is kept.
        /// </summary>
        private static void addRuleInfoToTabDictionary(Dictionary<string, RedirectRulesInfo> ruleDictionary, RedirectRulesInfo rule)
        {
            if (ruleDictionary == null)
            {
                throw new ArgumentNullException("ruleDictionary");
            }

            string key = rule.TabId + "::" + rule.Locale.ToLower();

            if (!ruleDictionary.ContainsKey(key))
            {
                ruleDictionary.Add(key, rule);
            }
        }
    }
}
