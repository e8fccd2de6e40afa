using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using ZalneLix.SEO.URLProvider.Config;
using DotNetNuke.UI.WebControls;

namespace ZalneLix.SEO.URLProvider.Utils.LocalExtens
{
    /// <summary>
    /// Language helpers used by the request module and the menu providers. One instance is shared
    /// through the ASP.NET cache, so it keeps no per-request state; per-request values travel in
    /// HttpContext.Items.
    /// </summary>
    public class LocalizeExtensionTools
    {
        private LocalizeExtensionConfiguration _cnfg;

        public LocalizeExtensionConfiguration Config
        {
            // Re-read on every access for the current portal, so configuration changes apply
            // without rebuilding the cached instance. With no portal settings, a default
            // configuration is returned.
            get
            {
                LocalizeExtensionConfiguration cnfg = new LocalizeExtensionConfiguration();
                PortalSettings portalSettings = Globals.GetPortalSettings();
                if (portalSettings != null)
                { cnfg = UtilsConfig.ReturnLocalizeExtensionConfigurationByPortalID(portalSettings.PortalId); }
                return cnfg;
            }
        }

        private const string cacheKey = "SEOUP_LE_LocalizeExtensionTools";

        private LocalizeExtensionTools()
        {
            _cnfg = new LocalizeExtensionConfiguration();
        }

		/// <summary>
		/// Needs HttpContext.Current; outside a request this throws. Two requests racing here can
		/// each build an instance; Cache.Add keeps the first and leaves an existing entry in place,
		/// and the extra instance is just used once.
		/// </summary>
		public static LocalizeExtensionTools Instance { 
			get {
                if (HttpContext.Current.Cache[cacheKey] != null) //see if cached object exists
				{
                    return (LocalizeExtensionTools)HttpContext.Current.Cache[cacheKey];
                }
                else  //cached object doesn't exist so create it and cache it
				{
                    LocalizeExtensionTools eltInstance = new LocalizeExtensionTools();
                    // Absolute expiry of 60 minutes with no sliding window, so the instance is
                    // rebuilt hourly even under steady use.
                    DateTime cacheExpires = DateTime.Now.AddMinutes(60.0);   // 60 minutes
                    if (HttpContext.Current.Cache[cacheKey] == null) //see if object already cached (has to be), and if not then cache this object, otherwise don't cache (no null object is allowed).
					{
                        HttpContext.Current.Cache.Add(cacheKey, eltInstance, null, cacheExpires, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.High, null);
                    }
                    return eltInstance;
                }
            }
		}

        /// <summary>
        /// Returns a list of nodes with the language-specific elements rearranged to come first.
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public DNNNodeCollection GetNodesList(DNNNodeCollection nodes)
        {
            try
            {
                if (!Config.EnableLocalizeExtension)
                { return nodes; }

                PortalSettings portalSettings = Globals.GetPortalSettings();
                if (portalSettings == null)
                { return nodes; }

                //Get language code
                string strLanguageCode = GetCurrentLanguageCode();
                // The code is normalised through ReturnLangParam with "xx" before it is matched
                // against node text, so menu roots must be named in that form to be found.
                strLanguageCode = UtilsConfig.ReturnLangParam("xx", strLanguageCode);

                DNNNode CurrentLanguageNode = null,
                    AdminNode = null,
                    SuperUserNode = null;

                string strAdminKey = portalSettings.AdminTabId.ToString(),
                    strSuperUserKey = portalSettings.SuperTabId.ToString();

                //Find current language, admin and super user nodes
                foreach (DNNNode DNNNode in nodes)
                {
                    // A top-level node whose text equals the language code is treated as the
                    // language root. Its children replace the whole top level of the menu.
                    if (DNNNode.Text != null && String.Compare(DNNNode.Text, strLanguageCode, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        CurrentLanguageNode = DNNNode;

                    }
                    else if (DNNNode.Key == strAdminKey)
                    {
                        AdminNode = DNNNode;
                    }
                    else if (DNNNode.Key == strSuperUserKey)
                    {
                        SuperUserNode = DNNNode;
                    }
                }

                //Generate new list of nodes
                if (CurrentLanguageNode != null)
                {
                    // The new collection reuses the id attribute of the original XML node; this
                    // throws if that node has no id attribute.
                    DNNNodeCollection newNodes = new DNNNodeCollection(nodes.XMLNode.Attributes["id"].Value);
                    foreach (DNNNode DNNNode in CurrentLanguageNode.DNNNodes)
                    {
                        newNodes.Add(DNNNode);
                    }

                    // Admin and host menus are appended after the language pages so they stay
                    // reachable. If no language node matches, the original menu is returned
                    // unchanged.
                    if (AdminNode != null)
                    {
                        newNodes.Add(AdminNode);
                    }

                    if (SuperUserNode != null)
                    {
						
                        newNodes.Add(SuperUserNode);
                    }
                    return newNodes;
                }
                return nodes;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            
        }

        /// <summary>
        /// Determins the languages specified for the page based on the given page's url.
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        public string GetLanguageCode(TabInfo tab)
        {
            string tmpTabPath = tab.TabPath;
            // TabPath separates levels with "//"; only the first, top-level segment is examined.
            string[] tabElements = tmpTabPath.Split(new[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
            if (tabElements.Length == 0)
            {
                return null;
            }
            // A top-level segment holding non-ASCII text is never treated as a language code.
            if (UtilsConfig.IsContainsUnicode(tabElements[0]))
            {
                return null;
            }
            // A two-character first segment is accepted as a language code without checking it
            // against the portal's languages.
            if (tabElements[0].Length == 2)
            {
                return tabElements[0].ToLowerInvariant();
            }
            // A four-character segment such as "EnUs" becomes "en-us", and it is returned only if
            // the portal has that language enabled.
            if (tabElements[0].Length == 4)
            {
                string tmp = tabElements[0].Substring(0, 2).ToLowerInvariant() + "-"
                    + tabElements[0].Substring(2, 2).ToLowerInvariant();

                if (GetValidLanguageCode(tab.PortalID, tmp) != null)
                {
                    return tmp;
                }
            }

            return null;
        }

        /// <summary>
        /// Determines the language code from a tabpath.
        /// </summary>
        /// <param name="tabPath"></param>
        /// <returns></returns>
        public string GetLanguageCode(string tabPath)
        {
            // Works on a URL path rather than a TabPath. For "/de/Products.aspx" it yields "de".
            // Only a two-character first segment counts.
            string tmpTabPath = tabPath.Replace(".aspx", "");
            string[] tabElements = tmpTabPath.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (tabElements.Length == 0)
            {
                return null;
            }
            if (tabElements[0].Length == 2)
            {
                return tabElements[0].ToLowerInvariant();
            }
            return null;
        }

        /// <summary>
        /// Returns a valid language code for the portal, if not a valid language code is returned null.
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public string GetValidLanguageCode(int portalId, string culture)
        {
            // Returns the portal's own spelling of the language, so callers can compare results
            // directly against configuration. Null means not enabled or not parseable.
            if (String.IsNullOrEmpty(culture))
            {
                return null;
            }
            CultureInfo ci;
            // A bare code such as "de" goes through the lang-to-culture map first. An unknown bare
            // code can still throw from CultureInfo, since only the hyphenated branch is wrapped
            // in try/catch.
            if (culture.IndexOf('-') < 0)
            {
                ci = LanguageCodeToCulture(culture);
            }
            else
            {
                try
                {
                    ci = new CultureInfo(culture);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // Reduced to either the full culture name or a two-letter fallback before matching;
            // see GetLanguageCode(CultureInfo).
            string langCode = GetLanguageCode(ci);

            StringCollection langs =
                UtilsConfig.GetLanguagesByPortalID(portalId);
            foreach (string lang in langs)
            {
                if (String.Compare(langCode, lang, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return lang;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a CultureInfo from a language code.
        /// </summary>
        /// <param name="languageCode"></param>
        /// <returns></returns>
        public static CultureInfo LanguageCodeToCulture(string languageCode)
        {
            if (languageCode.Contains("-"))
            {
                return new CultureInfo(languageCode);
            }
            else
            {
                // Maps a two-letter code to a full culture. If there is no mapping, the bare code
                // is used as it is, e.g. "fr" becomes the neutral French culture.
                string tmp = UtilsConfig.ReturnCultureCodeByLangCode(languageCode);
                if (tmp == null)
                {
                    tmp = languageCode; 
                }
                return new CultureInfo(tmp);
            }
            
        }

        /// <summary>
        /// Returns a language code for a CultureInfo object.
        /// </summary>
        /// <param name="culture"></param>
        /// <returns></returns>
        public string GetLanguageCode(CultureInfo culture)
        {
            // Reads the current request's portal, not a portal passed in by the caller.
            int portalId = Globals.GetPortalSettings().PortalId;

            StringCollection configuredCultures = UtilsConfig.GetLanguagesByPortalID(portalId);
            // Matches exactly when the lower-cased culture name is configured. Otherwise the code
            // falls back to two letters, e.g. "de-at" becomes "de".
            if (configuredCultures.Contains(culture.Name.ToLowerInvariant()))
            {
                return culture.Name.ToLowerInvariant();
            }
            // if the culture is not enabled fall back to first 2 letter culture
            if (culture.Parent.LCID != CultureInfo.InvariantCulture.LCID)
            {
                return culture.Parent.TwoLetterISOLanguageName.ToLowerInvariant();
            }
            return culture.TwoLetterISOLanguageName.ToLowerInvariant();
		}


        /// <summary>
        /// Determines the preferred language code for the portal. Checks the language
        /// preference cookie to determine preference.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public string GetPreferredLanguageCode(HttpRequest request)
        {
            // Browser languages take priority over the "language" cookie, and the portal default
            // is used last, so a cookie only decides when no browser language is enabled.
            string currLanguageCode = GetLanguageCodeFromBrowserLanguages(request);
            if (currLanguageCode != null)
            {
                return currLanguageCode;
            }

            HttpCookie languageCookie = request.Cookies["language"];
            if (languageCookie != null && !String.IsNullOrEmpty(languageCookie.Value))
            {
                currLanguageCode = GetValidLanguageCode(Globals.GetPortalSettings().PortalId, languageCookie.Value);
                if (currLanguageCode != null)
                {
                    return currLanguageCode;
                }
            }
            return GetDefaultLanguageCode(Globals.GetPortalSettings().PortalId);
        }

        /// <summary>
        /// Determines the language code frmo the preferred browser languages.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public string GetLanguageCodeFromBrowserLanguages(HttpRequest request)
        {

            string[] languages = request.UserLanguages;
            if (languages != null)
            {
                foreach (string language in languages)
                {
                    string languageWithOptionalQ = language;
                    // Strips the quality weight, e.g. "de-DE;q=0.8" becomes "de-DE". Entries are
                    // tried in the order the client sent them, not sorted by q.
                    if (languageWithOptionalQ.Contains(";"))
                    {
                        languageWithOptionalQ = languageWithOptionalQ.Split(';')[0];
                    }
                    try
                    {
                        string cultureStr = GetValidLanguageCode(Globals.GetPortalSettings().PortalId, languageWithOptionalQ);
                        if (cultureStr != null)
                        {
                            return cultureStr;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the default language code.
        /// </summary>
        /// <param name="portalId"></param>
        /// <returns></returns>
        public string GetDefaultLanguageCode(int portalId)
        {
            // The portalId argument is ignored; the current request's portal default is always
            // used.
            return Globals.GetPortalSettings().DefaultLanguage;
        }

        /// <summary>
        /// Determines the current language code from the different language templates.
        /// </summary>
        /// <returns></returns>
        public string GetCurrentLanguageCode()
        {
            // A language recorded earlier in this request under "SEOUP_CurrentLanguage" wins over
            // the thread UI culture.
            if (HttpContext.Current != null)
            {
                string lngStr = (string)HttpContext.Current.Items["SEOUP_CurrentLanguage"];

                if (!String.IsNullOrEmpty(lngStr))
                {
                    return GetValidLanguageCode(Globals.GetPortalSettings().PortalId,lngStr);
                }
            }
            return GetValidLanguageCode(Globals.GetPortalSettings().PortalId,Thread.CurrentThread.CurrentUICulture.ToString());
        }

        /// <summary>
        /// Determines if the request is for the portal root, and if it is redirects based on the 
        /// locale the client prefers. If the client has not specified any preferred language,
        /// the portal default language is assumed.
        /// </summary>
        /// <returns></returns>
        public bool ProcessRedirectOnHomePageAccess()
        {
            // Only home page requests, or requests without a tabid, are handled. A non-numeric
            // tabid makes Convert.ToInt32 throw.
            if (HttpContext.Current.Request["tabid"] != null)
            {
                if (Globals.GetPortalSettings().HomeTabId != Convert.ToInt32(HttpContext.Current.Request["tabid"]))
                {
                    return false;
                }
            }

            // Control requests (ctl=...) such as login or edit screens are never redirected.
            if (HttpContext.Current.Request["ctl"] != null)
            {
                return false;
            }

            string currLngCode = GetPreferredLanguageCode(HttpContext.Current.Request);

            bool isSubordinateDomain = true;
            string currUrl = HttpContext.Current.Request.Url.Host + HttpContext.Current.Request.Url.LocalPath;

            // Each growing prefix of host plus path is checked as a portal alias. For
            // "site.com/child/default.aspx", the prefixes "site.com", "site.com/child" and so on
            // are tried, and a matching alias followed by a bare "/default.aspx" marks the request
            // as a portal root.
            string[] currUrlParts = currUrl.Split(Convert.ToChar("/"));
            string currUrlForCheck = "";
            if (currUrlParts.Length > 0) //just in case there are no '/' chars found, avoid "Index Out of bounds" exception
            {
                foreach (string urlParts in currUrlParts)
                {
                    if (currUrlForCheck == "")
                    {
                        currUrlForCheck = urlParts;
                    }
                    else
                    {
                        currUrlForCheck += "/" + urlParts;
                    }

                    PortalAliasInfo portalAlias = PortalAliasController.GetPortalAliasInfo(currUrlForCheck);
                    if (portalAlias != null)
                    {
                        string tmpRequest = currUrl; //Need to compare with all Aliases and then determine if if subordinate or not
                        if (tmpRequest.StartsWith(currUrlForCheck))
                        {
                            tmpRequest = currUrl.Remove(0, currUrlForCheck.Length);
                        }

                        //Check to see if the url is the root default page
                        if (tmpRequest.ToLower() == "/default.aspx" && HttpContext.Current.Request["tabid"] == null)
                        {
                            isSubordinateDomain = false;
                        }
                    }
                }
            } //end if currParts Count (number of "/" chars found)

            // When the request is not a bare alias root, a language prefix in the active tab's
            // path overrides the visitor's preference.
            if (isSubordinateDomain)
            {
                TabInfo activeTab = Globals.GetPortalSettings().ActiveTab;
                if (activeTab!=null) {
                    string tmpLngCode = GetLanguageCode(activeTab.TabPath);
                    if (!string.IsNullOrEmpty(tmpLngCode)) {
                        CultureInfo ci = LanguageCodeToCulture(tmpLngCode);
                        if (ci!=null)
                        {
                            currLngCode = ci.ToString();
                        }
                    }
                }                
                
            }

            

            // A negative id means no home page for the language, and the page is left alone.
            int tabId = GetLocalizedHomeTabId(Globals.GetPortalSettings().PortalId, currLngCode);

            if (tabId < 0)
            {
                return false;
            }

            string newUrl = Globals.NavigateURL(tabId);
            if (newUrl == null)
            {
                return false;
            }

            // Only records the redirect; nothing is sent here.
            return ClientRedirect(newUrl, "Redirect to Localized Home Page on first request");
        }

        /// <summary>
        /// Processes the redirect for pages after login, logout and registration.
        /// </summary>
        /// <returns></returns>
        public bool ProcessCustomPageRedirect()
        {
            PortalSettings portalSettings = Globals.GetPortalSettings();
            // The language configuration entry decides which localized login, logout and
            // registration targets apply; with no entry, nothing is redirected.
            string languageCode = GetCurrentLanguageCode();
            if (string.IsNullOrEmpty(languageCode))
            {
                languageCode = GetDefaultLanguageCode(portalSettings.PortalId);
            }

            LocalizeExtensionConfigLanguage lang = null;
            foreach (LocalizeExtensionConfigLanguage l in Config.Languages)
            {
                if (l.Language.ToLower() == languageCode.ToLower())
                {
                    lang = l;
                    break;
                }
            }

            if (lang == null)
            {
                return false;
            }

            int afterLoginTabId = -1,
                afterLogoutTabId = -1,
                afterRegistrationTabId = -1;

            // The portal's own post-login, logout and registration pages are taken from user
            // settings. Absent keys stay -1 and so never match a real tab.
            Hashtable portalSettingsHT = UserController.GetUserSettings(portalSettings.PortalId);
            if (portalSettingsHT["Redirect_AfterLogin"] != null)
            {
                afterLoginTabId = Convert.ToInt32(portalSettingsHT["Redirect_AfterLogin"]);
            }
            if (portalSettingsHT["Redirect_AfterLogout"] != null)
            {
                afterLogoutTabId = Convert.ToInt32(portalSettingsHT["Redirect_AfterLogout"]);
            }
            if (portalSettingsHT["Redirect_AfterRegistration"] != null)
            {
                afterRegistrationTabId = Convert.ToInt32(portalSettingsHT["Redirect_AfterRegistration"]);
            }

            // Checks run in order login, logout, registration, and the first match wins. A -1 in
            // the language entry leaves the standard page in place.
            if (portalSettings.ActiveTab.TabID == afterLoginTabId && lang.AfterLoginTabId != -1)
            {
                string redirectUrl = Globals.NavigateURL(lang.AfterLoginTabId);
                return ClientRedirect(redirectUrl, "Redirect to Localized after login");
            }

            if (portalSettings.ActiveTab.TabID == afterLogoutTabId && lang.AfterLogoutTabId != -1)
            {
                string redirectUrl = Globals.NavigateURL(lang.AfterLogoutTabId);
                return ClientRedirect(redirectUrl, "Redirect to Localized after logout");
            }

            if (portalSettings.ActiveTab.TabID == afterRegistrationTabId && lang.AfterRegistrationTabId != -1)
            {
                string redirectUrl = Globals.NavigateURL(lang.AfterRegistrationTabId);
                return ClientRedirect(redirectUrl, "Redirect to Localized after registration");
            }

            return false;
        }

        /// <summary>
        /// Redirects to a localized page if the current page accessed is a root language page.
        /// </summary>
        /// <returns></returns>
        public bool ProcessRedirectOnRootLanguagePageAccess()
        {
            PortalSettings portalSettings = Globals.GetPortalSettings();

            if (HttpContext.Current.Request["ctl"] != null)
            {
                return false;
            }

            TabInfo tab = portalSettings.ActiveTab;
            // Only top-level tabs named like "de" or "de-at" qualify.
            if (IsRootLanguageTab(tab))
            {
                //Lets check if we just hit a language root tab        
                string langCode = GetLanguageCode(tab);
                if (langCode == null)
                {
                    return false;
                }

                int tabId = GetLocalizedHomeTabId(Globals.GetPortalSettings().PortalId, langCode);
                if (tabId < 0)
                {
                    return false;
                }

                string newUrl = Globals.NavigateURL(tabId);
                if (newUrl == null)
                {
                    return false;
                }

                // The language is switched only when a redirect was actually registered, so a
                // request already on the target page keeps its culture.
                bool redirected = ClientRedirect(newUrl, "Redirect to localized home page on access to root language page");
                // if we redirected set the current culture
                if (redirected)
                {
                    CultureInfo cultureInfo = LanguageCodeToCulture(langCode);
                    HttpContext.Current.Items["SEOUP_CurrentLanguage"] = cultureInfo.ToString();
                    HttpCookie languageCookie = HttpContext.Current.Request.Cookies["language"];
                    // Sets the language even without a cookie; with a cookie, the cookie value and
                    // thread cultures are also updated for the rest of this request.
                    Localization.SetLanguage(cultureInfo.ToString());
                    if (languageCookie != null)
                    {
                        Localization.SetLanguage(cultureInfo.ToString());
                        languageCookie.Value = cultureInfo.ToString();
                        HttpContext.Current.Items["language"] = cultureInfo.ToString();
                        Thread.CurrentThread.CurrentUICulture = cultureInfo;
                        Thread.CurrentThread.CurrentCulture = cultureInfo;
                    }
                }
                return redirected;
            }

            return false;
        }

        /// <summary>
        /// Determines if a tab is a language root tab..
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        public static bool IsRootLanguageTab(TabInfo tab)
        {
            // Purely name based: a level-0 tab named "ab" or "ab-cd" counts, whether or not that
            // language is enabled.
            if (tab.Level == 0)
            {
                if (tab.TabName.Length == 2)
                {
                    return true;
                }
                
                if (tab.TabName.Length == 5)
                {
                    if (tab.TabName[2] == '-')
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Gets the Home page tabId for a specified language. If the language cannot
        /// be located -1 is returned.
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="languageCode"></param>
        /// <returns></returns>
        public int GetLocalizedHomeTabId(int portalId, string languageCode)
        {
            // The normalised code is used only for the page-name lookup below. Configured entries
            // match on either the raw or the normalised form.
            string tmpLC=UtilsConfig.ReturnLangParam("xx",languageCode);

            foreach (LocalizeExtensionConfigLanguage l in Config.Languages)
            {
                // A non-short-circuit "|"; both sides are evaluated, and the result is the same as
                // "||".
                if (l.Language.ToLower() == languageCode.ToLower() | UtilsConfig.ReturnLangParam("xx", l.Language.ToLower()) == languageCode.ToLower())
                {
                    if (l.HomeTabId != -1)
                    {
                        return l.HomeTabId;
                    }
                }
            }

            // Fallback when there is no configured home tab: the first non-deleted child of the
            // tab named after the language, or that tab itself when it has no children.
            TabInfo languagePage = GetPageByName(tmpLC);
            if (languagePage == null)
            {
                return -1;
            }
            TabInfo firstChildPage;
            firstChildPage = GetFirstChildPage(languagePage.TabID);
            if (firstChildPage == null)
            {
                firstChildPage = languagePage;
            }
            return firstChildPage.TabID;
        }

        /// <summary>
        /// Gets the Home page tabId for a specified language. If the language cannot
        /// be located -1 is returned.
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="languageCode"></param>
        /// <returns></returns>
        public int GetLocalizedHomeTabIdEx(int portalId, string languageCode)
        {
            // Like GetLocalizedHomeTabId, but matches and looks up by the raw code only, without
            // ReturnLangParam normalisation.
            foreach (LocalizeExtensionConfigLanguage l in Config.Languages)
            {
                if (l.Language.ToLower() == languageCode.ToLower())
                {
                    if (l.HomeTabId != -1)
                    {
                        return l.HomeTabId;
                    }
                }
            }

            TabInfo languagePage = GetPageByName(languageCode);
            if (languagePage == null)
            {
                return -1;
            }

            TabInfo firstChildPage;
            firstChildPage = GetFirstChildPage(languagePage.TabID);
            if (firstChildPage == null)
            {
                firstChildPage = languagePage;
            }
            return firstChildPage.TabID;
        }

        /// <summary>
        /// Returns the first configured language portal tabId. 
        /// </summary>
        /// <param name="pageName">Name of the tab to return</param>
        /// <returns></returns>
        public TabInfo GetPageByName(string pageName)
        {
            PortalSettings portalSettings = Globals.GetPortalSettings();
            TabController tabController = new TabController();

            // A deleted tab found by name falls through to a case-insensitive scan of the live
            // tabs. If that scan finds nothing, the deleted tab is still returned.
            TabInfo page = tabController.GetTabByName(pageName, portalSettings.PortalId);
            if (page == null || page.IsDeleted)
            {
                List<TabInfo> tabs = GetAllPages(portalSettings.PortalId);
                foreach (TabInfo tab in tabs)
                {
                    if (String.Compare(tab.TabName, pageName, true) == 0 && !tab.IsDeleted)
                    {
						return tab;
                    }
                }
            }
			return page;
		}

        /// <summary>
        /// Gets all pages for a portal.
        /// </summary>
        /// <param name="portalId"></param>
        /// <returns></returns>
        public List<TabInfo> GetAllPages(int portalId)
        {
            ArrayList tabs = new TabController().GetTabs(portalId);
            List<TabInfo> tabList = new List<TabInfo>();
            foreach (TabInfo t in tabs)
            {
                if (!t.IsDeleted)
                {
                    tabList.Add(t);
                }
            }
            return tabList;
        }

        /// <summary>
        /// Retrieves the first child page for the specified tab. If no child page exists null is returned.
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns></returns>
        public TabInfo GetFirstChildPage(int tabId)
        {
            PortalSettings portalSettings = Globals.GetPortalSettings();
            TabController tabController = new TabController();

            ArrayList childTabs = tabController.GetTabsByParentId(tabId,
              portalSettings.PortalId);

            // "First" follows the order the controller returns the tabs in; deleted children are
            // skipped.
            foreach (TabInfo childTab in childTabs)
            {
                if (!childTab.IsDeleted)
                {
                    return childTab;
                }
            }
            return null;
        }

        /// <summary>
        /// Registers a url for redirect at page end, thereby not interupting default page processing the
        /// default one.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private bool ClientRedirect(string url, string reason)
        {
            // A BypassRedirect parameter in the request turns off every redirect this class
            // registers.
            if (HttpContext.Current.Request["BypassRedirect"] != null)
            { return false; }

            //First check to make sure that we are not trying to redirect to the same Url
            //If we are then let it ride. Although not vital, there's no reason to keep callign
            //the client redirect everytime.
            //Also if the url requested has the bypass parameter we don't need to redirect.
            //Lets look at the raw request url and see if we are the same

            string origUrl = url;
            if (url.IndexOf("//") > 0)
            {
                url = url.Substring(url.IndexOf('/', url.IndexOf("//") + 2));
            }
            if (IsSameUrl(url, HttpContext.Current.Request.RawUrl))
            {
                return false;
            }

            // The module reads this item at the end of the page to perform the redirect. A later
            // call in the same request overwrites it.
            HttpContext.Current.Items["SEOU_LE_Redirect"] = new string[] { origUrl, reason };

            return true;
        }

        /// <summary>
        /// Determins if the requests
        /// </summary>
        /// <param name="url1"></param>
        /// <param name="url2"></param>
        /// <returns></returns>
        private bool IsSameUrl(string url1, string url2)
        {
            // Appends "default.aspx" to both URLs so that "/de/" and "/de/default.aspx" compare as
            // equal. The comparison ignores case and includes any query string.
            if (!url1.EndsWith("default.aspx", StringComparison.InvariantCultureIgnoreCase))
            {
                url1 += "default.aspx";
            }
            if (!url2.EndsWith("default.aspx", StringComparison.InvariantCultureIgnoreCase))
            {
                url2 += "default.aspx";
            }
            return String.Compare(url1, url2, true) == 0;
        }

        /// <summary>
        /// Sets the portal pages depending on th current language code.
        /// </summary>
        /// <param name="languageCode"></param>
        public void SetPortalPages(string languageCode)
        {
            PortalSettings portalSettings = Globals.GetPortalSettings();

            bool hasHomeTabId = false;

            LocalizeExtensionConfigLanguage conf = null;
            foreach (LocalizeExtensionConfigLanguage l in Config.Languages)
            {

                // No break, so the last matching entry with a home tab wins. Entries whose
                // HomeTabId is -1 are ignored entirely, including their other tab ids.
                if (UtilsConfig.ReturnLangParam("xx", l.Language.ToLower()) == languageCode.ToLower() || l.Language.ToLower() == languageCode.ToLower())
                {
                    if (l.HomeTabId != -1)
                    {   // TabId=-1 in the configuration will prevent TabId overwrite
                        conf = l;
                    }
                }
            }

            if (conf != null)
            {
                if (conf.LoginTabId != -1)
                {
                    portalSettings.LoginTabId = conf.LoginTabId;
                }

                if (conf.HomeTabId != -1)
                {
                    portalSettings.HomeTabId = conf.HomeTabId;
                    hasHomeTabId = true;
                }

                if (conf.SplashTabId != -1)
                {
                    portalSettings.SplashTabId = conf.SplashTabId;
                }

                if (conf.UserTabId != -1)
                {
                    portalSettings.UserTabId = conf.UserTabId;
                }

                if (conf.RegisterTabId != -1)
                {
                    portalSettings.RegisterTabId = conf.RegisterTabId;
                }
            }

            // Without a configured home tab, the name-based lookup is used, and the home tab is
            // set only if a page is found.
            if (!hasHomeTabId)
            {
                int homeTabId = GetLocalizedHomeTabId(portalSettings.PortalId, languageCode);

                if (homeTabId >= 0)
                {
                    portalSettings.HomeTabId = homeTabId;
                }
            }
        }

        /// <summary>
        /// Handles ?language=xx. The raw value is stored in the session first; on the home page it
        /// is replaced by the validated code before redirecting to that language's home page.
        /// Requires session state.
        /// </summary>
        public bool ProcessRedirectOnLanguageParameter ()
        {
            HttpContext c = HttpContext.Current;
            if (!Config.EnableLocalizeExtension)
            {
                return false;
            }

            //Check for language parameter in the querystring
            

            string sLanguageRequested = c.Request.QueryString["language"];
            if (string.IsNullOrEmpty(sLanguageRequested))
            {
                return false;
            }

            string langCode = GetValidLanguageCode(Globals.GetPortalSettings().PortalId,sLanguageRequested);
            if (langCode == null)
            {
                return false;
            }

            if (HttpContext.Current.Session["test_lang_session"] == null)
            {
                HttpContext.Current.Session["test_lang_session"] = sLanguageRequested;
            }            

            //Check to see if this page is the homepage and is the requested page
            if (HttpContext.Current.Request["tabid"] != null)
            {
                if (Globals.GetPortalSettings().HomeTabId != Convert.ToInt32(HttpContext.Current.Request["tabid"]))
                {
                    return false;
                }
            }

            // Save the value in the session
            HttpContext.Current.Session["test_lang_session"] = langCode;

            int tabId = GetLocalizedHomeTabId(Globals.GetPortalSettings().PortalId, langCode);
            if (tabId != -1)
            {
                string newUrl = Globals.NavigateURL(tabId);
                return ClientRedirect(newUrl, "Redirect to Localized Home Page on language parameter present in URL");
            }

            return false;
        }
    }
}
