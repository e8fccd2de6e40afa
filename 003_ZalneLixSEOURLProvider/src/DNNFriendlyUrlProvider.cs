/*
 * Turns DotNetNuke page paths such as "~/Default.aspx?tabid=5&ctl=login" into public URLs through
 * a FriendlyUrlProvider subclass. The four FriendlyUrl overrides all end in the overload that
 * takes a portal alias. In HumanFriendly mode that overload sends special controls, admin and host
 * pages, and pages with active SEO redirect entries to their own URL forms. Other pages fall back
 * to DNN-style "/key/value" paths, which getFriendlyQueryString builds and getFriendlyAlias makes
 * absolute. FriendlyUrl_EX takes a similar route but also reads the culture and can rebuild the
 * redirect rules. Every route reads the one _mSettings object, and its PortalId must be set for
 * the current portal before any dictionary or rule lookup.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Threading;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Url.FriendlyUrl;
using DotNetNuke.UI.WebControls;
using ZalneLix.SEO.URLProvider.Utils.Tabs;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider
{
    /// <summary>
    /// One instance serves every URL request, so anything stored on it, above all _mSettings, is
    /// shared between concurrent calls.
    /// </summary>
    public class DNNFriendlyUrlProvider : FriendlyUrlProvider
    {
        #region "Constants"

        /// <summary>
        /// Name of the provider configuration section. The field initializer below passes it to
        /// ProviderConfiguration to find this provider's settings.
        /// </summary>
        private const string PROVIDERTYPE = "friendlyUrl";

        #endregion

        #region "Private Members"

        /// <summary>
        /// Runs before the constructor body, so the constructor can rely on it to pick out the
        /// default provider entry.
        /// </summary>
        private readonly ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(PROVIDERTYPE);
        /// <summary>
        /// Settings built once from the provider's configuration attributes. Every method here
        /// reads its flags, such as UrlFormat, PageExtension, DoNotRewrite and RegexMatch. Several
        /// methods also write its PortalId, and the tab dictionaries and redirect rules they fetch
        /// through TabDictionaryController depend on that value.
        /// </summary>
        private readonly Config.DNNFriendlyUrl _mSettings;

        #endregion

        #region "Constructors"
        
        /// <summary>
        /// Looks up the configured default provider by name, casts it to Provider and wraps its
        /// attributes in Config.DNNFriendlyUrl. A missing default provider entry makes the cast or
        /// the settings constructor fail, so the provider cannot be created.
        /// </summary>
        public DNNFriendlyUrlProvider()
        {
            //Read the configuration specific information for this provider
            Provider objProvider = (Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]);
            // The settings object is created once here and never replaced, which is what lets the
            // main overload lock on it.
            _mSettings = new Config.DNNFriendlyUrl(objProvider);
        }

        #endregion


        //Friendly versions from the Core
        #region "Friendly versions from the Core DotNetNuke.Services.Url.FriendlyUrl.FriendlyUrlProvider"

        public override string FriendlyUrl(TabInfo tab, string path)
        {
            // Reads the current request's portal settings and uses "Default.aspx" as the page
            // name, then passes both to the overload that takes a PortalSettings.
            PortalSettings settings = PortalController.GetCurrentPortalSettings();
            return FriendlyUrl(tab, path, "Default.aspx", settings);
        }

        public override string FriendlyUrl(TabInfo tab, string path, string pageName)
        {
            // Same as the two-argument overload but keeps the caller's page name.
            PortalSettings settings = PortalController.GetCurrentPortalSettings();
            return FriendlyUrl(tab, path, pageName, settings);
        }

        public override string FriendlyUrl(TabInfo tab, string path, string pageName, PortalSettings settings)
        {
            // Reduces the PortalSettings to its HTTPAlias string. The alias later becomes the
            // scheme-qualified prefix of absolute URLs in getFriendlyAlias.
            return FriendlyUrl(tab, path, pageName, settings.PortalAlias.HTTPAlias);
        }
        
        /// <summary>
        /// Does the actual work for all the overrides. The result is either the input path with "~"
        /// removed, a path made absolute or app-relative by getFriendlyAlias, or a SEO or redirect
        /// URL. Every exception is logged through Exceptions.LogException and then rethrown
        /// unchanged. The lock is released on both normal return and throw.
        /// </summary>
        public override string FriendlyUrl(TabInfo tab, string path, string pageName, string portalAlias)
        {
            string friendlyPath = path;
            // Records whether a tab was supplied. getFriendlyAlias later uses it to decide whether
            // a leading "//" is cut down to "/".
            bool IsPagePath = tab != null;

            // Concurrent requests share this provider and its _mSettings: one call at a time
            // sets and reads its PortalId.
            lock (_mSettings)
            try
            {
                if (tab != null)
                {
                    // _mSettings is an instance field, and PortalId is mutated on every call. The
                    // dictionaries and rules read later use the portal set last, which the lock
                    // above keeps to this call's.
                    _mSettings.PortalId = tab.PortalID;
                }

                //Check if we are using 'humanfriendly' urls
                if (_mSettings.UrlFormat == "HumanFriendly")
                {
                    // Paths that match the configured DoNotRewrite pattern come back unchanged
                    // except that every "~" is removed. No tab lookup happens for them.
                    if (Regex.IsMatch(path, _mSettings.DoNotRewrite, RegexOptions.IgnoreCase))
                    {
                        //Strip export file names from file paths.
                        return friendlyPath.Replace("~", "");
                    }

                    //Articles and shopping cart urls are managed by dbase URL links and should not be rewritten
                    if (Regex.IsMatch(path, "articleType", RegexOptions.IgnoreCase) |
                        Regex.IsMatch(path, "cartpageno", RegexOptions.IgnoreCase) |
                        Regex.IsMatch(path, "catpageindex", RegexOptions.IgnoreCase) |
                        Regex.IsMatch(path, "artmid", RegexOptions.IgnoreCase))
                    {
                        // Uses the non-short-circuit "|", so all four regexes run before this
                        // returns. Any path containing one of these keywords, in any case, is
                        // returned with its "~" removed and nothing else changed.
                        return friendlyPath.Replace("~", "");
                    }

                    //If not tab is supplied just return path; this is the case for some DNN specific requests
                    if (tab == null)
                    {
                        // Here, unlike the branches above, the "~" is kept, so callers can get an
                        // app-relative path back when no tab is supplied.
                        return friendlyPath;
                    }

                    // Keys and values come back lowercased. For example,
                    // "~/Default.aspx?TabId=5&ctl=Login" gives {"tabid":"5","ctl":"login"}, so the
                    // case labels below must be lowercase.
                    var querystringCol = GetQueryStringDictionary(path);
                    //Check if a friendly path exists for this specific querystring combination
                    if (querystringCol.Count == 0 || (querystringCol.Count == 1 && querystringCol.ContainsKey("tabid")))
                    {
                        // Returns an empty string unless the tab has an active entry in the
                        // status-200 redirect dictionary for the thread's culture. In that case it
                        // returns the entry's URL.
                        string seoUPTabPath = getSEOUPTabPath(tab);
                        // A plain page, meaning one with no redirect entry and outside "/Admin"
                        // and "/Host", gets its own path, without "~", resolved through
                        // getFriendlyAlias.
                        if (string.IsNullOrEmpty(seoUPTabPath) & tab.TabPath.IndexOf("/Admin") == -1 & tab.TabPath.IndexOf("/Host") == -1)
                        {
                            return getFriendlyAlias(friendlyPath.Replace("~", ""), portalAlias, IsPagePath);
                        }
                        //We have admin or host page; just return with .aspx extension
                        else if (tab.TabPath.IndexOf("/Admin") != -1 || tab.TabPath.IndexOf("/Host") != -1)
                        {
                            // Should be a single tab but let's make sure
                            string languageSpecificTabPath = TabUtils.ReturnTabPathUsingReplaceChar(tab,
                                                                                                    _mSettings.
                                                                                                        ReplaceSpaceWithChar,
                                                                                                    _mSettings.
                                                                                                        RightToLeftLanguage,
                                                                                                    _mSettings.
                                                                                                        EncodeNationalCharacters,
                                                                                                    DotNetNuke.Entities.
                                                                                                        Portals.
                                                                                                        PortalController.
                                                                                                        GetCurrentPortalSettings
                                                                                                        ().DefaultLanguage,
                                                                                                    _mSettings.
                                                                                                        LocalizationSelect);
                            // Overwrites the value computed just above, so the returned path comes
                            // from GetDNNFriendlyTabPath.
                            languageSpecificTabPath = TabUtils.GetDNNFriendlyTabPath(tab, true);
                            // Doubled slashes are collapsed, and ".aspx" is added only when the
                            // DNN path lacks it. For example, a path "/Admin/Pages" becomes
                            // "~/Admin/Pages.aspx" before alias resolution.
                            return getFriendlyAlias("~" + languageSpecificTabPath.Replace("//", "/") + (languageSpecificTabPath.Contains(".aspx") ? "" : ".aspx"), portalAlias, IsPagePath);
                        }
                        else
                        {
                            // A page with an active redirect entry is sent to the entry's URL,
                            // prefixed with "~" so that getFriendlyAlias puts the portal's
                            // absolute address in its place.
                            return getFriendlyAlias("~" + seoUPTabPath, portalAlias, IsPagePath);
                        }
                    }
                    //present the user with the login page with returnurl set
                    else if (querystringCol.ContainsKey("ctl") && !querystringCol.ContainsKey("language"))
                    {
                        //else append any actionparameters
                        switch (querystringCol["ctl"])
                        {
                            // The terms and privacy controls map to fixed root pages that end in
                            // the configured PageExtension.
                            case "terms":
                                return getFriendlyAlias("~/terms" + _mSettings.PageExtension, portalAlias, IsPagePath);
                            case "privacy":
                                return getFriendlyAlias("~/privacy" + _mSettings.PageExtension, portalAlias, IsPagePath);
                            // Login and register always keep ".aspx". The lowercased return URL is
                            // carried over as the only query parameter; the key is written
                            // "ReturnUrl" for login and "returnurl" for register.
                            case "login":
                                if (querystringCol.ContainsKey("returnurl"))
                                {
                                    return getFriendlyAlias("~/login.aspx?ReturnUrl=" + querystringCol["returnurl"],
                                                            portalAlias, IsPagePath);
                                }
                                else
                                {
                                    return getFriendlyAlias("~/login.aspx", portalAlias, IsPagePath);
                                }
                            case "register":
                                if (querystringCol.ContainsKey("returnurl"))
                                {
                                    return
                                        getFriendlyAlias(
                                            "~/register.aspx?returnurl=" + querystringCol["returnurl"],
                                            portalAlias, IsPagePath);
                                }
                                else
                                {
                                    return getFriendlyAlias("~/register.aspx", portalAlias, IsPagePath);
                                }
                            // Any other control gets the generic "/key/value" form from
                            // getFriendlyQueryString, built on the alias-resolved path.
                            default:
                                return getFriendlyQueryString(tab, getFriendlyAlias(path, portalAlias, IsPagePath),
                                                              pageName);
                        }
                    }
                    else if ((tab.TabPath.IndexOf("/Admin") != -1 || tab.TabPath.IndexOf("/Host") != -1))
                    {
                        // Protection condition to prevent admin and host area links from being friendly

                        return getFriendlyQueryString(tab, getFriendlyAlias(path, portalAlias, IsPagePath),pageName);
                    }
                    else
                    {
                        ////strip query strings and create a new querystring
                        friendlyPath = getFriendlyQueryString(tab, getFriendlyAlias(path, portalAlias, IsPagePath),
                                                              pageName);
                        // Returns an empty string unless the path holds a "/language/<value>"
                        // segment and a "/TabId/<n>" segment, none of the excluded commerce
                        // keywords, and an alias that resolves. Otherwise it returns a full
                        // absolute URL.
                        var seoUPTabPath2 = getSEOUPTabPathEx(tab, friendlyPath, portalAlias);
                        // Uses non-short-circuit "&". A SEO URL is used only if one was built and
                        // the query has neither "ctl" nor "txtsearch". A "ctl" can still reach
                        // this point only when "language" is also present, because the branch
                        // above handles "ctl" without it.
                        if (!string.IsNullOrEmpty(seoUPTabPath2) & (!(querystringCol.ContainsKey("ctl"))) &
                            (!(querystringCol.ContainsKey("txtsearch"))))
                        {
                            // A SEO URL that itself matches DoNotRewrite is dropped for the
                            // original path with "~" removed.
                            if (Regex.IsMatch(seoUPTabPath2, _mSettings.DoNotRewrite, RegexOptions.IgnoreCase))
                            {
                                Globals.NavigateURL(tab.TabID);
                                return path.Replace("~", "");
                            }
                            // The URL from getSEOUPTabPathEx already has its alias, scheme and any
                            // lowercasing applied, so it is returned as is.
                            return seoUPTabPath2;
                        }
                        else
                        {
                            // The DNN-style path must also pass the DoNotRewrite check, or the
                            // untouched original path with "~" removed is returned instead.
                            if (Regex.IsMatch(friendlyPath, _mSettings.DoNotRewrite, RegexOptions.IgnoreCase))
                            {
                                return path.Replace("~", "");
                            }
                            return friendlyPath;
                        }
                    }
                }
                // Reached only when UrlFormat is not "HumanFriendly", because every branch of the
                // block above returns.
                friendlyPath = getFriendlyQueryString(tab, getFriendlyAlias(path, portalAlias, IsPagePath), pageName);

                //Check if the target path length will exceed 260 characters, which is .NET's MAX_PATH (Server.Transfers will fail if this happens)
                friendlyPath = checkPathLength(friendlyPath, path);

                //Apply lowercase if the option is set
                if (_mSettings.UrlFormat == "HumanFriendly" & _mSettings.CapitalsURLToSmallLetters)
                {
                    friendlyPath = friendlyPath.ToLower();
                }
            }
            catch (Exception exc)
            {
                // Logs through the DNN exception service and rethrows the same exception, so
                // callers still see the failure.
                Exceptions.LogException(exc);
                throw;
            }
            // Returns the value built in the non-HumanFriendly route. Every HumanFriendly case has
            // already returned inside the try.
            return friendlyPath;
        }

        #endregion

        //Method dedicted to replace the FriendlyUrl method call chain
        #region "New Version of the FriendlyUrl method"

        public string FriendlyUrl_EX(TabInfo tab, string path, string pageName, string portalAlias)
        {
            #region "Initial code lines"
            //Get local initials
            var friendlyPath = path;

            // Unlike the override, this method checks only "articleType" before doing any work.
            if (Regex.IsMatch(path, "articleType", RegexOptions.IgnoreCase))
            {
                return friendlyPath.Replace("~", "");
            }

            #region "Get the Culture"
            //get the current culture
            var cultureCode = Thread.CurrentThread.CurrentCulture.Name;

            //check if a language directive is in the url, and override the culture
            if (HttpContext.Current.Request.Url.AbsolutePath.Contains("/lang/"))
            {
                // Takes everything from the first "/lang/" to the end of the request path. For
                // example, "/lang/fr-FR/home.aspx" stays "/lang/fr-FR/home.aspx".
                string sLanguage = HttpContext.Current.Request.Url.AbsolutePath.Substring(
                    HttpContext.Current.Request.Url.AbsolutePath.IndexOf("/lang/"),
                    HttpContext.Current.Request.Url.AbsolutePath.Length - HttpContext.Current.Request.Url.AbsolutePath.IndexOf("/lang/"));

                // Splitting that example on "/" gives ["", "lang", "fr-FR", "home.aspx"], and the
                // loop takes the element after "lang", here "fr-FR".
                var sLanguages = sLanguage.Split('/');
                string temp = "";
                for (int i = 0; i < sLanguages.Length; i++)
                {
                    if (sLanguages[i] == "lang")
                    {
                        temp = sLanguages[i + 1];
                        break;
                    }
                }
                // When no element follows "lang" inside the loop, temp stays empty, and an empty
                // culture can be chosen here.
                if (temp != cultureCode)
                {
                    cultureCode = temp;
                }
            }

            //Gets the portall settings to get current tab
            PortalSettings portalSettings = DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings();
            // When portal settings are available, the portal's CultureCode replaces whatever
            // culture was chosen above, including one taken from "/lang/".
            if (portalSettings != null)
            {
                cultureCode = portalSettings.CultureCode;
            }
            #endregion

            #region "Checks the tab"
            // Only a supplied tab is checked against the provider's own tab dictionary. A tab
            // missing from it is reloaded from the database with caching off.
            if (tab != null)
            {
                //Refresh local tabs structure
                var tabDictionary = TabDictionaryController.GetTabDictionary(_mSettings);

                //Get the correct Url with langage & extention.
                var tabpath = string.Empty;
                // Builds the tab's SEO path for the chosen culture with the configured space
                // character, right-to-left, national-character and localization settings.
                var seoURLTabPath = TabUtils.ReturnTabPathUsingReplaceChar(tab, _mSettings.ReplaceSpaceWithChar,
                                                                           _mSettings.RightToLeftLanguage,
                                                                           _mSettings.EncodeNationalCharacters,
                                                                           cultureCode, _mSettings.LocalizationSelect);

                //Make sure there are no "//" within the path
                seoURLTabPath = seoURLTabPath.Replace("//", "/").TrimStart(Convert.ToChar("/"));

                //This is for "homepages"
                if (tab.TabName.ToLower() != seoURLTabPath.ToLower())
                {
                    // Runs only when the path differs from the tab name. It puts the lowercased
                    // tab name back in place of its form without "[L]" and without spaces, then
                    // replaces characters and removes illegal ones again.
                    seoURLTabPath = seoURLTabPath.Replace(tab.TabName.ToLower().Replace("[L]", "").Replace(" ", ""), tab.TabName.ToLower());
                    seoURLTabPath = seoURLTabPath.Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar);
                    seoURLTabPath = TabUtils.ReplaceIllegalCharacters(false, seoURLTabPath, _mSettings.ReplaceSpaceWithChar, _mSettings.EncodeNationalCharacters);
                }

                // Removes the page extension so the key matches how dictionary keys are stored.
                // For example, alias "site", culture "en-US" and path "About-Us.aspx" with
                // extension ".aspx" give "site::lang/en-US/About-Us".
                if (_mSettings.PageExtension != string.Empty)
                {
                    tabpath = portalAlias + "::lang/" + cultureCode + "/" + seoURLTabPath.Replace(_mSettings.PageExtension, "").Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar);
                }
                else
                {
                    tabpath = portalAlias + "::lang/" + cultureCode + "/" + seoURLTabPath.Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar);
                }
                //Append the language
                tabpath += "::" + cultureCode;
                // Keys are compared in lower case, so the example ends as
                // "site::lang/en-us/about-us::en-us".
                tabpath = tabpath.ToLower();

                //Check if we can find it in URLProvider's own tab dictionary
                if (!tabDictionary.ContainsKey(tabpath))
                {
                    //Get the up-to-date information from non-cached tabs
                    var tabController = new TabController();
                    // A tab missing from the dictionary is read again without cache, and PortalId
                    // follows the fresh tab so the lookups and rebuilds that come later target its
                    // portal.
                    tab = tabController.GetTab(tab.TabID, tab.PortalID, false);
                    _mSettings.PortalId = tab.PortalID;
                }
            }

            //Refreshes system if set in config file
            if (TabDictionaryController.GetNeedRebuild(_mSettings))
            {
                //Remove module caches
                TabUtils.RemoveCacheModuleItems();

                //Refreshes dictionaries
                if (tab != null)
                {
                    // Before a rebuild, module caches are cleared and the tab is reloaded without
                    // cache, so the rules come from current data.
                    var tabController = new TabController();
                    tab = tabController.GetTab(tab.TabID, tab.PortalID, false);
                    _mSettings.PortalId = tab.PortalID;
                }
                else
                {
                    // With no tab, the portal comes from the alias. If the alias is unknown,
                    // PortalId keeps its last value and the rebuild runs for that portal.
                    var pa = PortalAliasController.GetPortalAliasInfo(portalAlias);
                    if (pa != null)
                        _mSettings.PortalId = pa.PortalID;
                }

                //Rebuild structure.
                TabUtils.GenerateRedirectRulesForPortal(_mSettings.PortalId, _mSettings.CapitalsURLToSmallLetters);
            }

            //THIS BIT IS VERY THOUGH TO UNDERSTAND WHY: Gets the DNN version of friendly path
            //It is needed for parameters which are not managed by the URLProvider to display the correct Url.
            friendlyPath = getFriendlyQueryString(tab, friendlyPath, pageName);

            //Checkes if it's NULL
            if (tab == null)
            {
                // With no tab, the result is only the DNN-style query-string path, and pageName is
                // appended to it.
                return friendlyPath;
            }
            #endregion

            #region "Get HTTP 200 pages status"
            // Entries are keyed as "<TabID>::<culture lowercased>", for example "42::en-us".
            var tabs200 = TabDictionaryController.GetTabsStatus200Dictionary(_mSettings, cultureCode);
            //Is the page a 200 HTTP result?
            if (tabs200.ContainsKey(tab.TabID + "::" + cultureCode.ToLower()))
            {
                var status200Redirect = tabs200[tab.TabID + "::" + cultureCode.ToLower()];
                // An entry that exists but is inactive stops further rewriting, and the DNN-style
                // path is used.
                if ((status200Redirect != null) && (!status200Redirect.Active))
                {
                    return friendlyPath;
                }
            }
            #endregion

            #region "Makes sure we don't have an admin or host page"

            //We have admin or host page; just return with .aspx extension
            if (tab.TabPath.IndexOf("/Admin") != -1 || tab.TabPath.IndexOf("/Host/") != -1)
            {
                // Matches "/Admin" anywhere in the tab path but "/Host/" only with its trailing
                // slash. Matching pages keep the DNN-style path.
                return friendlyPath;
            }
            #endregion

            #region "Gets the Portal ID"

            //Sets the portal ID
            _mSettings.PortalId = tab.PortalID;

            #endregion
            #endregion

            #region "General processing of the provider"
            // HumanFriendly mode tries, in order: a language-switch URL, then a plain tab URL
            // ending in "/TabId/n/default.aspx", then the terms, privacy, login and register
            // controls. Each step returns as soon as it applies.
            if (_mSettings.UrlFormat == "HumanFriendly")
            {
                //Get all parameters
                var sParamRegEx = new System.Text.RegularExpressions.Regex(@"/language/(?:.[^/]+)(?:/|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // The language route runs only for paths with a "/language/<value>" segment that
                // do not mention CategoryID, ProductID or List, in any case.
                if (sParamRegEx.IsMatch(friendlyPath) &&
                   (!Regex.IsMatch(friendlyPath, "CategoryID", RegexOptions.IgnoreCase)) &&
                   (!Regex.IsMatch(friendlyPath, "ProductID", RegexOptions.IgnoreCase)) &&
                   (!Regex.IsMatch(friendlyPath, "List", RegexOptions.IgnoreCase)))
                {
                    // Group 1 is the numeric tab ID after "/TabId/" before any "?", and group 2 is
                    // everything after it. For "/TabId/5/language/fr-FR/Default.aspx", group 2 is
                    // "/language/fr-FR/Default.aspx".
                    var tabIdRegEx = new System.Text.RegularExpressions.Regex(@"^[^?]*/TabId/(\d+)(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (tabIdRegEx.IsMatch(friendlyPath))
                    {
                        var match = tabIdRegEx.Match(friendlyPath);
                        var tabId = -1;
                        // TryParse fails only when the digits overflow an int. The NullInteger
                        // marker then skips the language route.
                        if (!int.TryParse(match.Groups[1].Value, out tabId))
                        {
                            tabId = Null.NullInteger;
                        }
                        if (tabId != Null.NullInteger)
                        {
                            // PortalId is taken from the alias here. An unknown alias skips the
                            // language route and falls through to the later checks.
                            var tempportalAlias = PortalAliasController.GetPortalAliasInfo(portalAlias);
                            if (tempportalAlias != null)
                            {
                                _mSettings.PortalId = tempportalAlias.PortalID;

                                // The parameter path is replaced with the tab's SEO path plus
                                // PageExtension, and the segments from group 2 are then appended
                                // to it.
                                path = TabUtils.ReturnTabPathUsingReplaceChar(tab, _mSettings.ReplaceSpaceWithChar,
                                _mSettings.RightToLeftLanguage, _mSettings.EncodeNationalCharacters,
                                cultureCode, _mSettings.LocalizationSelect);

                                path = path.Replace("//", "/") + _mSettings.PageExtension;



                                if (path != null)
                                {
                                    // Splitting group 2 on "/" leaves an empty element 0, which is
                                    // why the loops below start at index 1.
                                    var sQuerystring = match.Groups[2].Value;

                                    //append language to path as a search friendly path (ie not lang=en-US) unless it is the default language
                                    if (_mSettings.EnableLanguageParameterInUrls == false)
                                    {
                                        // With language parameters off, only a "language" segment
                                        // is kept. It is appended as a query pair, so the example
                                        // gives "<tab path><ext>?language=fr-FR". Every other
                                        // segment is dropped.
                                        if (sQuerystring.Trim().Length > 0)
                                        {
                                            sQuerystring = sQuerystring.Replace(@"\", "/");
                                            var sPathToReturn = sQuerystring.Split('/');
                                            //Start at 1 so we don't process the empty string in element 0
                                            for (int i = 1; i <= sPathToReturn.Length - 1; i++)
                                            {
                                                //filter out requests to .aspx pages!
                                                if (sPathToReturn[i].ToLower().IndexOf(".aspx") == -1)
                                                {
                                                    var urlParam = sPathToReturn[i].Trim();
                                                    // The key is added only when neither "?language="
                                                    // nor "&language=" is already in the path, so it
                                                    // never appears twice.
                                                    if (urlParam.ToLower() == "language" && urlParam.Length > 0 && path.ToLower().IndexOf("?" + urlParam.ToLower() + "=") == -1 & path.ToLower().IndexOf("&" + urlParam.ToLower() + "=") == -1)
                                                    {
                                                        // The pair starts with "?" while the path has no
                                                        // query yet, and with "&" afterwards.
                                                        path += (path.IndexOf("?") == -1 ? "?" : "&") + urlParam; //see which is relevant first
                                                        var urlValue = string.Empty;
                                                        // The value is the next segment, and the index moves
                                                        // past it. A "language" key in the last segment is
                                                        // added without "=value".
                                                        if (i < sPathToReturn.Length - 1)
                                                        {
                                                            i = i + 1;
                                                            if (sPathToReturn[i].Trim() != "")
                                                            {
                                                                urlValue = sPathToReturn[i].Trim();
                                                            }
                                                        }
                                                        if (urlValue.Length > 0)
                                                        {
                                                            path = path + "=" + urlValue;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    else
                                    {
                                        if (sQuerystring.Trim().Length > 0)
                                        {
                                            sQuerystring = sQuerystring.Replace(@"\", "/");
                                            var sPathToReturn = sQuerystring.Split('/');
                                            //Start at 1 so we don't process the empty string in element 0
                                            for (int i = 1; i <= sPathToReturn.Length - 1; i++)
                                            {
                                                //filter out requests to .aspx pages!
                                                if (sPathToReturn[i].ToLower().IndexOf(".aspx") == -1)
                                                {
                                                    var urlParam = sPathToReturn[i].Trim();
                                                    // With language parameters on, a "language" segment
                                                    // switches the link to the target culture's page
                                                    // path and puts the language prefix from
                                                    // UtilsConfig.ReturnLangParam in front of it.
                                                    if ((urlParam.ToLower() == "language") & _mSettings.EnableLanguageParameterInUrls)
                                                    {
                                                        //Remember what language was from
                                                        var sLang = cultureCode;

                                                        //Get the destination language from the querystring
                                                        cultureCode = sPathToReturn[i + 1];

                                                        //New destination
                                                        var newTabPath = TabUtils.ReturnTabPathUsingReplaceChar(tab,
                                                                        _mSettings.ReplaceSpaceWithChar,
                                                                        _mSettings.RightToLeftLanguage,
                                                                        _mSettings.EncodeNationalCharacters,
                                                                        cultureCode, _mSettings.LocalizationSelect);

                                                        newTabPath = newTabPath.Replace("//", "/") + _mSettings.PageExtension;

                                                        // When the culture changes, the source culture's
                                                        // page path is replaced with the target's in the
                                                        // path, case-insensitively.
                                                        if (cultureCode != sLang)
                                                        {
                                                            //old origin, to be replaced
                                                            var oldTabPath = TabUtils.ReturnTabPathUsingReplaceChar(tab,
                                                                            _mSettings.ReplaceSpaceWithChar,
                                                                            _mSettings.RightToLeftLanguage,
                                                                            _mSettings.EncodeNationalCharacters,
                                                                            sLang, _mSettings.LocalizationSelect);

                                                            oldTabPath = oldTabPath.Replace("//", "/") + _mSettings.PageExtension;
                                                            // Regex.Replace treats oldTabPath as a regular
                                                            // expression pattern, not as literal text.
                                                            path = Regex.Replace(path, oldTabPath, newTabPath, RegexOptions.IgnoreCase);

                                                        }
                                                        //remove all the qs from after the page name so the language change link is correct URL

                                                        if (path.Contains("?"))
                                                        {
                                                            var pageinfo = path.Split('?');
                                                            // Keeps the query part but puts the target culture's
                                                            // page path in front of it, for example newTabPath +
                                                            // "?x=1".
                                                            path = newTabPath + "?" + pageinfo[1];
                                                        }
                                                        // The prefix is built from
                                                        // FormatOfLanguageStringInUrl and the raw segment
                                                        // value. Any "//" made by joining it to the path is
                                                        // collapsed on the next line.
                                                        path = UtilsConfig.ReturnLangParam(_mSettings.FormatOfLanguageStringInUrl, sPathToReturn[i + 1]) + path;

                                                        path = path.Replace("//", "/");

                                                        // Moves past the language value so it is not read as
                                                        // a key on the next pass.
                                                        i = i + 1;
                                                    }
                                                    else if (urlParam.Length > 0 && path.ToLower().IndexOf("?" + urlParam.ToLower() + "=") == -1 & path.ToLower().IndexOf("&" + urlParam.ToLower() + "=") == -1)
                                                    {
                                                        path += (path.IndexOf("?") == -1 ? "?" : "&") + urlParam; //see which is relevant first
                                                        var urlValue = string.Empty;
                                                        if (i < sPathToReturn.Length - 1)
                                                        {
                                                            i = i + 1;
                                                            if (sPathToReturn[i].Trim() != "")
                                                            {
                                                                urlValue = sPathToReturn[i].Trim();
                                                            }
                                                        }
                                                        if (urlValue.Length > 0)
                                                        {
                                                            path = path + "=" + urlValue;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    //Return with the final Url based on what is in the configuration
                                    if (_mSettings.DefaultURLFormat == "DNNFriendly")
                                    {

                                        // With the DNNFriendly format, the segments built above
                                        // are dropped and DNN's own tab path is put after the
                                        // alias.
                                        path = portalAlias + TabUtils.GetDNNFriendlyTabPath(tab, true);
                                    }
                                    else
                                    {
                                        path = portalAlias + path;
                                    }

                                    //Apply lowercase if the option is set
                                    if (_mSettings.CapitalsURLToSmallLetters)
                                    {
                                        path = path.ToLower();
                                    }
                                    // AddHTTP puts a scheme in front of the alias-prefixed path.
                                    return Globals.AddHTTP(path);
                                }
                            }
                        }
                    }
                }

                // Handles a plain page URL that ends in "/TabId/<n>/default.aspx", matched
                // case-insensitively. Such a URL carries no other parameters.
                if (Regex.IsMatch(friendlyPath, @"[^?]*/Tab[Ii]d/(\d+)/default.aspx$", RegexOptions.IgnoreCase))
                {
                    if (tab != null)
                    {
                        var seoURLTabPath = TabUtils.ReturnTabPathUsingReplaceChar(tab, _mSettings.ReplaceSpaceWithChar,
                                                            _mSettings.RightToLeftLanguage,
                                                            _mSettings.EncodeNationalCharacters,
                                                            cultureCode, _mSettings.LocalizationSelect);

                        //Make sure there are no "//" within the path
                        seoURLTabPath = seoURLTabPath.Replace("//", "/").TrimStart(Convert.ToChar("/"));

                        //This is for "homepages"
                        if (tab.TabName.ToLower() != seoURLTabPath.ToLower())
                        {
                            seoURLTabPath = seoURLTabPath.Replace(tab.TabName.ToLower().Replace("[L]", "").Replace(" ", ""), tab.TabName.ToLower());
                            seoURLTabPath = seoURLTabPath.Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar);
                            seoURLTabPath = TabUtils.ReplaceIllegalCharacters(false, seoURLTabPath, _mSettings.ReplaceSpaceWithChar, _mSettings.EncodeNationalCharacters);
                        }

                        // A page whose SEO path comes out empty uses Consts._c_MISSING_TABNAME, so
                        // the URL still has a page segment.
                        if (seoURLTabPath == string.Empty)
                        {
                            seoURLTabPath = Consts._c_MISSING_TABNAME;
                        }
                        // Removes "default.aspx" only when it is lowercase. Replace is
                        // case-sensitive here.
                        seoURLTabPath = seoURLTabPath.Replace("default.aspx", "");

                        //Return with the final Url based on what is in the configuration
                        if (_mSettings.DefaultURLFormat == "DNNFriendly")
                        {
                            path = portalAlias + TabUtils.GetDNNFriendlyTabPath(tab, true);
                        }
                        else
                        {
                            #region "SEO TOOLBOX"

                            //Is the page a 301 HTTP result?
                            var isRedirection = false;
                            // Checks the same status-200 dictionary as above. Inactive entries
                            // have already returned, so any entry found here is active and its URL
                            // is used.
                            if (tabs200.ContainsKey(tab.TabID + "::" + cultureCode.ToLower()))
                            {
                                var status301Redirect = tabs200[tab.TabID + "::" + cultureCode.ToLower()];
                                if ((status301Redirect != null) && (status301Redirect.Active))
                                {
                                    //Do a manual redirection because IIS doesn't suport Server.Transfers between virtual directories (I have virtual folder, seo toolbox is in the other one)
                                    path = portalAlias + status301Redirect.Url;
                                    isRedirection = true;
                                }
                            }

                            if (!isRedirection)
                            {
                                // Without a redirect, the URL is the alias, "/", the SEO page path
                                // and PageExtension.
                                path = portalAlias + "/" + seoURLTabPath + _mSettings.PageExtension;
                            }
                            #endregion
                        }

                        //Apply lowercase if the option is set
                        if (_mSettings.CapitalsURLToSmallLetters)
                        {
                            path = path.ToLower();
                        }
                        // Lowercasing, when set, covers the alias and any redirect URL as well as
                        // the page path.
                        return Globals.AddHTTP(path);
                    }
                }

                //We have a login/register request

                //Is there a querystring
                var ctlRegEx = new System.Text.RegularExpressions.Regex(
                    @"[^?]*/Tab[Ii]d/(\d+)/ctl/([A-Z][a-z]+)/default.aspx(\?returnurl=([^>]+))?$",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                // Group 2 is the control name, and group 4 is the return URL taken from an
                // optional "?returnurl=" suffix. IgnoreCase lets "[A-Z][a-z]+" match any casing,
                // such as "Login" or "LOGIN".
                if (ctlRegEx.IsMatch(friendlyPath))
                {
                    var match = ctlRegEx.Match(friendlyPath);
                    if (match.Groups.Count > 2)
                    {
                        // Cases are compared in lower case, but the URLs below use the control
                        // name in its original casing, so "Login" gives "/Login<ext>".
                        switch (match.Groups[2].Value.ToLower())
                        {
                            case ("terms"):
                                return Globals.AddHTTP(portalAlias + "/" + (match.Groups[2].Value) + _mSettings.PageExtension);
                            case ("privacy"):
                                return Globals.AddHTTP(portalAlias + "/" + (match.Groups[2].Value) + _mSettings.PageExtension);
                            //Force login page to .aspx extension 
                            case ("login"):
                                // Login and register keep ".aspx" unless RewriteLogin or
                                // RewriteRegister is on. That choice applies only when a return
                                // URL is present; without one, PageExtension is used.
                                var sLoginExt = ".aspx";
                                if (_mSettings.RewriteLogin)
                                {
                                    sLoginExt = _mSettings.PageExtension;
                                }
                                // Group 4 holds the return URL text exactly as it appears in the
                                // path, and it is added after "?ReturnUrl=".
                                return ((match.Groups[4].Value.ToLower() != "")
                                    ? Globals.AddHTTP(portalAlias + "/" + match.Groups[2].Value + sLoginExt +
                                                      "?ReturnUrl=" + match.Groups[4].Value)
                                    : Globals.AddHTTP(portalAlias + "/" + match.Groups[2].Value + _mSettings.PageExtension));
                            //Force registration page to .aspx extension 
                            case ("register"):
                                var sRegisterExt = ".aspx";
                                if (_mSettings.RewriteRegister)
                                {
                                    sRegisterExt = _mSettings.PageExtension;
                                }
                                return ((match.Groups[4].Value.ToLower() != "")
                                    ? Globals.AddHTTP(portalAlias + "/" + match.Groups[2].Value + sRegisterExt +
                                                      "?ReturnUrl=" + match.Groups[4].Value)
                                    : Globals.AddHTTP(portalAlias + "/" + match.Groups[2].Value + _mSettings.PageExtension));
                            default:
                                return friendlyPath;
                        }
                    }
                    return friendlyPath;
                }
                // Any other HumanFriendly path keeps the DNN-style form, without a length check or
                // lowercasing.
                return friendlyPath;
            }
            #endregion

            else
            //Standard DNN rewriting
            {
                //Check if the target path length will exceed 260 characters, which is .NET's MAX_PATH (Server.Transfers will fail if this happens)
                friendlyPath = checkPathLength(friendlyPath, path);

                //Apply lowercase if the option is set
                if (_mSettings.CapitalsURLToSmallLetters)
                {
                    friendlyPath = friendlyPath.ToLower();
                }
                return friendlyPath;
            }
        }
        #endregion

        #region "Methods"
        #region "DNN disabled"
        /// <summary>
        /// Appends the page name with exactly one "/" between the parts. For example, "~/tabid/5"
        /// and "Default.aspx" give "~/tabid/5/Default.aspx", and "~/tabid/5/" gives the same. A
        /// null or empty page name returns the path unchanged.
        /// </summary>
        private static string addPage(string path, string pageName)
        {
            var friendlyPath = path;
            if (!string.IsNullOrEmpty(pageName))
            {
                if (friendlyPath.EndsWith("/"))
                {
                    friendlyPath += pageName;
                }
                else
                {
                    friendlyPath += "/" + pageName;
                }
            }
            return friendlyPath;
        }

        /// <summary>
        /// Keeps the result below 260 characters. At 260 or more, it returns the original path
        /// resolved by Globals.ResolveUrl instead of the friendly one.
        /// </summary>
        private static string checkPathLength(string friendlyPath, string originalpath)
        {
            //If the path produced is ok (less than 260 chars) then send it; otherwise send DNN's old friendly url
            if (friendlyPath.Length < 260)
                return friendlyPath;
            else
                return Globals.ResolveUrl(originalpath);
        }

        /// <summary>
        /// Makes a path absolute when the request's original URL shows the alias should be used;
        /// otherwise it resolves the path relative to the application. Reads HttpContext.Current,
        /// so it must run inside a request whenever the alias is set.
        /// </summary>
        private string getFriendlyAlias(string path, string portalAlias, bool IsPagePath)
        {
            var friendlyPath = path;

            var protocol = "";
            // Protocol detection needs the original URL stored under "UrlRewrite:OriginalUrl" in
            // the request items. Without it, the path is only app-resolved.
            if ((portalAlias != Null.NullString) && HttpContext.Current.Items["UrlRewrite:OriginalUrl"] != null)
            {
                var absolutePath = Globals.AddHTTP(portalAlias).ToLowerInvariant();
                var originalUrl =
                    HttpContext.Current.Items["UrlRewrite:OriginalUrl"].ToString().ToLowerInvariant();

                //include http addition to resolve Windows authentication/https issue
                absolutePath = Globals.AddPort(absolutePath, originalUrl);
                // First test: the original URL begins with the alias, given a scheme and the
                // original port, so the same scheme and port are kept.
                if (originalUrl.StartsWith(absolutePath))
                {
                    protocol = absolutePath;
                }
                if (string.IsNullOrEmpty(protocol))
                {
                    //This is for "http" vs "https" sites
                    Match match = Regex.Match(originalUrl, "^?alias=" + portalAlias, RegexOptions.IgnoreCase);
                    // Second test: a regex built from the alias is run against the original URL.
                    // If it matches, the first test's absolute alias is used.
                    if (!ReferenceEquals(match, Match.Empty))
                    {
                        protocol = absolutePath;
                    }
                }
                if (string.IsNullOrEmpty(protocol))
                {
                    // Third test: when the current host plus the resolved path does not contain
                    // the alias, the alias belongs to a different portal and must be written out
                    // in full.
                    var qualifiedUrl = HttpContext.Current.Request.Url.Host + Globals.ResolveUrl(friendlyPath);

                    if (!qualifiedUrl.Contains(portalAlias))
                    {
                        //This is for multiple portals cases
                        protocol = absolutePath;
                    }
                }

                if (string.IsNullOrEmpty(protocol))
                {
                    absolutePath = Globals.AddHTTP("www." + portalAlias);
                    if (originalUrl.StartsWith(absolutePath))
                    {
                        //This is when requests are for www and original ones don't
                        protocol = absolutePath;
                    }
                }
            }

            if (!string.IsNullOrEmpty(protocol))
            {
                // A "~" is replaced with the protocol. When the protocol ends in "/", "~/" is
                // replaced as a whole to avoid "//". A path without "~" gets the protocol
                // prepended.
                if (path.IndexOf("~") != -1)
                {
                    if (protocol.EndsWith("/"))
                    {
                        friendlyPath = friendlyPath.Replace("~/", protocol);
                    }
                    else
                    {
                        friendlyPath = friendlyPath.Replace("~", protocol);
                    }
                }
                else
                {
                    friendlyPath = protocol + friendlyPath;
                }
            }
            else
            {
                friendlyPath = Globals.ResolveUrl(friendlyPath);
            }
            // Only page paths lose one leading "/" when the result starts with "//". For example,
            // "//Home" becomes "/Home".
            if (friendlyPath.StartsWith("//") & IsPagePath)
            {
                friendlyPath = friendlyPath.Substring(1);
            }
            return friendlyPath;
        }

        /// <summary>
        /// Rewrites "path?query" into DNN's "/key/value" form. Parameters whose value matches the
        /// configured RegexMatch stay in a query string. The page name is then appended through
        /// addPage.
        /// </summary>
        private string getFriendlyQueryString(TabInfo tab, string path, string pageName)
        {
            var friendlyPath = path;

            // Group 1 is the text before the first "?", and group 2 is the rest including "?". For
            // "~/Default.aspx?tabid=5&x=1", that is "~/Default.aspx" and "?tabid=5&x=1".
            var match = Regex.Match(friendlyPath, @"(.[^\\?]*)\\?(.*)", RegexOptions.IgnoreCase);
            var parameters = "";
            if (!ReferenceEquals(match, Match.Empty))
            {
                friendlyPath = match.Groups[1].Value;
                friendlyPath = Regex.Replace(friendlyPath, "Default.aspx", "", RegexOptions.IgnoreCase);
                
                // "&amp;" is turned back into "&" before splitting, so encoded and plain
                // separators give the same pairs.
                var queryString = match.Groups[2].Value.Replace("&amp;", "&");
                if (queryString.StartsWith("?"))
                {
                    queryString = queryString.TrimStart(Convert.ToChar("?"));
                }

                if (!String.IsNullOrEmpty(queryString))
                {
                    #region "get parameters"
                    // Tracing the example with RegexMatch not matching "5" or "1": "~/" becomes
                    // "~/tabid/5", then "~/tabid/5/x/1". With "Default.aspx" as the page name, the
                    // final result is "~/tabid/5/x/1/Default.aspx".
                    var paramList = queryString.Split('&');
                    for (int i = 0; i <= paramList.Length - 1; i++)
                    {
                        var customPath = "";
                        // Splits on every "=", so only the first two parts are used, and any later
                        // "=" text in a value is lost.
                        var param = paramList[i].Split(Convert.ToChar("="));
                        if (friendlyPath.EndsWith("/"))
                        {
                            customPath += param[0];
                        }
                        else
                        {
                            customPath += "/" + param[0];

                        }
                        // A key with no "=" becomes just "/key". A key with an empty value becomes
                        // "/key/+".
                        if (param.Length > 1)
                        {
                            if (param[1].Length > 0)
                            {
                                // The pattern comes from configuration and is compiled once per
                                // parameter. Values it matches are kept out of the path.
                                var regExp = new System.Text.RegularExpressions.Regex(_mSettings.RegexMatch);
                                if (!regExp.IsMatch(param[1]))
                                {
                                    // With IncludePageName on, the tabid pair for this same tab
                                    // gets the tab's path, leading slashes removed, in front of
                                    // it. For example, a TabPath of "//About" gives
                                    // "About/tabid/5".
                                    if (param[0].ToLower() == "tabid")
                                    {
                                        var tabId = -1;
                                        if (int.TryParse(param[1], out tabId) && tab != null)
                                        {
                                            tabId = Convert.ToInt32(param[1]);
                                            if (tab.TabID == tabId)
                                            {
                                                if (tab.TabPath != Null.NullString & _mSettings.IncludePageName)
                                                {
                                                    customPath = tab.TabPath.Replace("//", "/").TrimStart(Convert.ToChar("/")) + "/" + customPath;
                                                }
                                            }
                                        }
                                    }
                                    // Values in the path are encoded with UrlPathEncode, so spaces
                                    // become "%20" rather than "+".
                                    customPath += "/" + HttpUtility.UrlPathEncode(param[1]);
                                }
                                else
                                {
                                    //append to querystring
                                    if (parameters.Length == 0)
                                    {
                                        // A parameter kept in the query string adds nothing to the
                                        // path, because customPath is cleared.
                                        parameters = param[0] + "=" + param[1];
                                    }
                                    else
                                    {
                                        parameters += "&" + param[0] + "=" + param[1];
                                    }
                                    customPath = "";
                                }
                            }
                            else
                            {
                                customPath += "/+";
                            }
                        }
                        friendlyPath += customPath;
                    }
                    #endregion "get parameters"
                }
            }
            // For admin and host tabs this gives the same result as the general return below.
            if (tab != null)
            {
                if (tab.TabPath.IndexOf("/Admin") != -1 || tab.TabPath.IndexOf("/Host") != -1)
                {
                    if (parameters.Length > 0)
                    {
                        return addPage(friendlyPath, pageName) + "?" + parameters;
                    }
                    else
                    {
                        return addPage(friendlyPath, pageName);
                    }
                }
            }
            if (parameters.Length > 0)
            {
                return addPage(friendlyPath, pageName) + "?" + parameters;
            }
            return addPage(friendlyPath, pageName);
        }

        //This function breaks an url to a Query String Dictionary e.g.: key=value
        private Dictionary<string, string> GetQueryStringDictionary(string path)
        {
            // The whole path is lowercased, so keys and values are lowercase and key lookups are
            // case-insensitive only in effect.
            var patharr = path.ToLowerInvariant().Split('?');
            //extract the query string key value pairs
            var querystringCol = new Dictionary<string, string>();
            // A path without "?", or with more than one, gives an empty dictionary.
            if (patharr.Length == 2)
            {
                var querystring = patharr[1].Split('&');
                for (int i = 0; i < querystring.Length; i++)
                {
                    var keyvaluepair = querystring[i];
                    var keyvaluearr = keyvaluepair.Split('=');
                    // Pairs without "=" or with more than one "=" are skipped.
                    if (keyvaluearr.Length == 2)
                    {
                        // If a key appears twice, the later value replaces the earlier one.
                        querystringCol[keyvaluearr[0]] = keyvaluearr[1];
                    }
                }
            }
            return querystringCol;
        }

        #endregion

        #region "HumanFriendly"

        /// <summary>
        /// Returns the URL of an active status-200 redirect entry for this tab in the current
        /// thread's culture, or an empty string. The SEO path computed on the way is thrown away
        /// when no entry is active.
        /// </summary>
        private string getSEOUPTabPath(TabInfo tab)
        {

            //we return more full path as this is a fallback for incorrect pages only
            var tabpath = "";
            // Uses the thread culture, not the portal culture that FriendlyUrl_EX uses, so the key
            // is, for example, "42::en-us" for a thread running "en-US".
            var cultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;

            if (tab != null)
            {
                //Get the redirect rules to find desired tab's SEO destination
                var tabs200 =
                    TabDictionaryController.GetTabsStatus200Dictionary(_mSettings, cultureCode);

                //Get the correct Url corresponding to the Tab name /path,
                //Sring.Replace is done cause all white spaces are removed in structure names
                var seoURLTabPath = TabUtils.ReturnTabPathUsingReplaceChar(tab, _mSettings.ReplaceSpaceWithChar,
                                                                    _mSettings.RightToLeftLanguage,
                                                                    _mSettings.EncodeNationalCharacters,
                                                                    cultureCode, _mSettings.LocalizationSelect);

                //Make sure there are no "//" within the path
                seoURLTabPath = seoURLTabPath.Replace("//", "/").TrimStart(Convert.ToChar("/"));

                //This is for "homepages"
                if (tab.TabName.ToLower() != seoURLTabPath.ToLower())
                {
                    seoURLTabPath = seoURLTabPath.Replace(tab.TabName.ToLower().Replace("[L]", "").Replace(" ", ""), tab.TabName.ToLower());
                    seoURLTabPath = seoURLTabPath.Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar);
                    seoURLTabPath = TabUtils.ReplaceIllegalCharacters(false, seoURLTabPath, _mSettings.ReplaceSpaceWithChar, _mSettings.EncodeNationalCharacters);
                }


                // isRedirection stays false for a missing, null or inactive entry, and each of
                // those gives an empty result.
                var isRedirection = false;
                //Check if loaded tab has a 200 HTTP result
                if (tabs200.ContainsKey(tab.TabID + "::" + cultureCode.ToLower()))
                {
                    //Load 200 result details
                    var status200Redirect = tabs200[tab.TabID + "::" + cultureCode.ToLower()];
                    if ((status200Redirect != null))
                    {
                        if (status200Redirect.Active)
                        {
                            //Do a manual redirection because IIS doesn't suport Server.Transfers between virtual directories (I have virtual folder, seo toolbox is in the other one)
                            seoURLTabPath = status200Redirect.Url;
                            isRedirection = true;
                        }
                    }
                }

                // The empty result is what makes FriendlyUrl fall back to the plain page path for
                // ordinary tabs.
                if (!isRedirection)
                {
                    seoURLTabPath = string.Empty;
                }
                tabpath = seoURLTabPath;
            }
            return tabpath;
        }

        /// <summary>
        /// Builds the same language-aware URL as the language route in FriendlyUrl_EX but returns
        /// it instead of redirecting. It sets _mSettings.PortalId from the alias as it runs. An
        /// empty string means no SEO URL applies.
        /// </summary>
        private string getSEOUPTabPathEx(TabInfo tab, string friendlyPath, string portalAlias)
        {
            var cultureCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            var tabpath = "";
            // Matches a "/language/<value>" segment followed by "/" or the end of the path, in any
            // case.
            var sParamRegEx = new System.Text.RegularExpressions.Regex(@"/language/(?:.[^/]+)(?:/|$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Also skips OrderID, CustomerID and TagID paths, on top of the CategoryID, ProductID
            // and List checks used by FriendlyUrl_EX.
            if (sParamRegEx.IsMatch(friendlyPath) &&
                (!Regex.IsMatch(friendlyPath, "CategoryID", RegexOptions.IgnoreCase)) &&
                (!Regex.IsMatch(friendlyPath, "ProductID", RegexOptions.IgnoreCase)) &&
                (!Regex.IsMatch(friendlyPath, "List", RegexOptions.IgnoreCase)) &&
                (!Regex.IsMatch(friendlyPath, "OrderID", RegexOptions.IgnoreCase)) &&
                !(Regex.IsMatch(friendlyPath, "CustomerID", RegexOptions.IgnoreCase) |
                Regex.IsMatch(friendlyPath, "TagID", RegexOptions.IgnoreCase)))
            {

                // Needs "/TabId/<digits>" before any "?". Group 2 holds the rest of the path,
                // which becomes the parameter segments.
                var tabIdRegEx = new System.Text.RegularExpressions.Regex(@"^[^?]*/TabId/(\d+)(.*)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (tabIdRegEx.IsMatch(friendlyPath))
                {
                    var match = tabIdRegEx.Match(friendlyPath);
                    var tabId = -1;
                    if (!int.TryParse(match.Groups[1].Value, out tabId))
                    {
                        tabId = Null.NullInteger;
                    }

                    if (tabId != Null.NullInteger)
                    {
                        var tempportalAlias = PortalAliasController.GetPortalAliasInfo(portalAlias);
                        if (tempportalAlias != null)
                        {
                            // The caller holds the lock on _mSettings, so this PortalId change
                            // stays within the current call.
                            _mSettings.PortalId = tempportalAlias.PortalID;

                            tabpath = TabUtils.ReturnTabPathUsingReplaceChar(tab, _mSettings.ReplaceSpaceWithChar,
                            _mSettings.RightToLeftLanguage, _mSettings.EncodeNationalCharacters,
                            cultureCode, _mSettings.LocalizationSelect);

                            // Starts from the tab's SEO path in the thread culture plus
                            // PageExtension. Parameters are then added as a query string.
                            tabpath = tabpath.Replace("//", "/") + _mSettings.PageExtension;

                            if (tabpath != null)
                            {
                                // For ".../TabId/5/language/fr-FR/Default.aspx", this is
                                // "/language/fr-FR/Default.aspx". Segment 3 contains ".aspx" and
                                // is skipped by the loops.
                                var sQuerystring = match.Groups[2].Value;

                                //append language to path as a search friendly path (ie not lang=en-US) unless it is the default language
                                if (_mSettings.EnableLanguageParameterInUrls == false)
                                {
                                    if (sQuerystring.Trim().Length > 0)
                                    {
                                        sQuerystring = sQuerystring.Replace(@"\", "/");
                                        var sPathToReturn = sQuerystring.Split('/');
                                        //Start at 1 so we don't process the empty string in element 0
                                        for (int i = 1; i <= sPathToReturn.Length - 1; i++)
                                        {
                                            //filter out requests to .aspx pages!
                                            if (sPathToReturn[i].ToLower().IndexOf(".aspx") == -1)
                                            {
                                                var urlParam = sPathToReturn[i].Trim();
                                                // With language parameters off, only "language" is
                                                // turned into "?language=<value>", and only when it
                                                // is not already present.
                                                if (urlParam.ToLower() == "language" && urlParam.Length > 0 && tabpath.ToLower().IndexOf("?" + urlParam.ToLower() + "=") == -1 & tabpath.ToLower().IndexOf("&" + urlParam.ToLower() + "=") == -1)
                                                {
                                                    tabpath += (tabpath.IndexOf("?") == -1 ? "?" : "&") + urlParam; //see which is relevant first
                                                    var urlValue = string.Empty;
                                                    // The language value is read from the next segment,
                                                    // and that segment is then skipped.
                                                    if (i < sPathToReturn.Length - 1)
                                                    {
                                                        i = i + 1;
                                                        if (sPathToReturn[i].Trim() != "")
                                                        {
                                                            urlValue = sPathToReturn[i].Trim();
                                                        }
                                                    }
                                                    if (urlValue.Length > 0)
                                                    {
                                                        tabpath = tabpath + "=" + urlValue;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    if (sQuerystring.Trim().Length > 0)
                                    {
                                        sQuerystring = sQuerystring.Replace(@"\", "/");
                                        var sPathToReturn = sQuerystring.Split('/');
                                        //Start at 1 so we don't process the empty string in element 0
                                        for (int i = 1; i <= sPathToReturn.Length - 1; i++)
                                        {
                                            //filter out requests to .aspx pages!
                                            if (sPathToReturn[i].ToLower().IndexOf(".aspx") == -1)
                                            {
                                                var urlParam = sPathToReturn[i].Trim();
                                                // With language parameters on, "language" switches
                                                // the page path to the target culture. Other
                                                // segments become "key=value" query pairs.
                                                if ((urlParam.ToLower() == "language") &
                                                    _mSettings.EnableLanguageParameterInUrls)
                                                {
                                                    //Remember what language was from
                                                    var sLang = cultureCode;

                                                    //Get the destination language from the querystring
                                                    cultureCode = sPathToReturn[i + 1];

                                                    //New destination
                                                    var newTabPath = TabUtils.ReturnTabPathUsingReplaceChar(tab,
                                                                    _mSettings.ReplaceSpaceWithChar,
                                                                    _mSettings.RightToLeftLanguage,
                                                                    _mSettings.EncodeNationalCharacters,
                                                                    cultureCode, _mSettings.LocalizationSelect);

                                                    newTabPath = newTabPath.Replace("//", "/") + _mSettings.PageExtension;

                                                    // The source path is replaced only when the target
                                                    // culture differs from the thread culture.
                                                    if (cultureCode != sLang)
                                                    {
                                                        //old origin, to be replaced
                                                        var oldTabPath = TabUtils.ReturnTabPathUsingReplaceChar(tab,
                                                                        _mSettings.ReplaceSpaceWithChar,
                                                                        _mSettings.RightToLeftLanguage,
                                                                        _mSettings.EncodeNationalCharacters,
                                                                        sLang, _mSettings.LocalizationSelect);

                                                        oldTabPath = oldTabPath.Replace("//", "/") + _mSettings.PageExtension;
                                                        // oldTabPath is used as a regular expression
                                                        // pattern, matched case-insensitively.
                                                        tabpath = Regex.Replace(tabpath, oldTabPath, newTabPath, RegexOptions.IgnoreCase);

                                                    }
                                                    //remove all the qs from after the page name so the language change link is correct URL

                                                    if (tabpath.Contains("?"))
                                                    {
                                                        var pageinfo = tabpath.Split('?');
                                                        tabpath = newTabPath + "?" + pageinfo[1];
                                                    }
                                                    // The language prefix from
                                                    // UtilsConfig.ReturnLangParam goes in front, and
                                                    // doubled slashes are then collapsed.
                                                    tabpath = UtilsConfig.ReturnLangParam(_mSettings.FormatOfLanguageStringInUrl, sPathToReturn[i + 1]) + tabpath;

                                                    tabpath = tabpath.Replace("//", "/");

                                                    // Skips the language value that was just used.
                                                    i = i + 1;
                                                }
                                                else if (urlParam.Length > 0 && tabpath.ToLower().IndexOf("?" + urlParam.ToLower() + "=") == -1 & tabpath.ToLower().IndexOf("&" + urlParam.ToLower() + "=") == -1)
                                                {
                                                    // Each other key is added once, with "?" for the
                                                    // first pair and "&" after that, and takes the next
                                                    // segment as its value.
                                                    tabpath += (tabpath.IndexOf("?") == -1 ? "?" : "&") + urlParam; //see which is relevant first
                                                    var urlValue = string.Empty;
                                                    if (i < sPathToReturn.Length - 1)
                                                    {
                                                        i = i + 1;
                                                        if (sPathToReturn[i].Trim() != "")
                                                        {
                                                            urlValue = sPathToReturn[i].Trim();
                                                        }
                                                    }
                                                    if (urlValue.Length > 0)
                                                    {
                                                        tabpath = tabpath + "=" + urlValue;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                //Return with the final Url based on what is in the configuration
                                if (_mSettings.DefaultURLFormat == "DNNFriendly")
                                {

                                    // The DNNFriendly format ignores the segments built above and
                                    // uses DNN's own tab path after the alias.
                                    tabpath = portalAlias + TabUtils.GetDNNFriendlyTabPath(tab, true);
                                }
                                else
                                {
                                    // Otherwise the SEO path and its query string follow the alias
                                    // directly.
                                    tabpath = portalAlias + tabpath;
                                }

                                //Apply lowercase if the option is set
                                if (_mSettings.CapitalsURLToSmallLetters)
                                {
                                    tabpath = tabpath.ToLower();
                                }
                                // The returned URL has a scheme and, when the option is on, is
                                // lowercased.
                                return Globals.AddHTTP(tabpath);
                            }
                        }
                    }
                }
            }
            // Still empty whenever one of the conditions above failed, which tells the caller to
            // keep the DNN-style path.
            return tabpath;
        }


        #endregion

        #endregion

    }
}
