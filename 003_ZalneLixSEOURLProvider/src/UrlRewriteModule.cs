/*
 * Maps incoming friendly URLs to DotNetNuke pages, answers stored rules with 301 redirects, and
 * serves a localized 404 page when nothing matches. Init reads the "friendlyUrl" provider into
 * _mSettings and hooks three pipeline events. OnBeginRequest filters out static files and
 * path-traversal attempts, then calls rewriteUrl, which tries, in order: plugin rules, the
 * redirect-rule tables, web.config rewriter rules, the cached tab dictionary, special pages and
 * raw tab paths. After that OnBeginRequest resolves the portal and its SSL and alias redirects.
 * context_ReleaseRequestState wraps page output in filters, and
 * application_PostRequestHandlerExecute rebuilds queued tabs. All handlers share _mSettings, whose
 * PortalId and LastTabId are written per request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;

using DotNetNuke;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.HttpModules.Config;
using DotNetNuke.Security.Roles;
using DotNetNuke.ComponentModel;

using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Entities;
using ZalneLix.SEO.URLProvider.Cache;
using ZalneLix.SEO.URLProvider.Utils.Urls;
using ZalneLix.SEO.URLProvider.Utils.Plugins;

using ZalneLix.SEO.URLProvider.Utils.Tabs;
using ZalneLix.SEO.URLProvider.Utils.LocalExtens;
using ZalneLix.SEO.URLProvider.Utils.ViewState;

namespace ZalneLix.SEO.URLProvider
{
    /// <summary>
    /// ASP.NET gives each HttpApplication instance its own module object and calls Init once on it.
    /// The fields below therefore carry over between the requests that instance serves.
    /// </summary>
    public class UrlRewriteModule : System.Web.IHttpModule
    {
        /// <summary>
        /// Read once, when the module is constructed. Init takes the entry named by DefaultProvider
        /// from it to build _mSettings.
        /// </summary>
        private readonly ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
        /// <summary>
        /// Created in Init and shared by every handler. PortalId and LastTabId are overwritten
        /// while a request runs, so until they are set again they still hold the values from the
        /// previous request.
        /// </summary>
        private DNNFriendlyUrl _mSettings;
        /// <summary>
        /// Set to true by isNotAllowedExtension when the request path contains ".axd".
        /// </summary>
        private bool _isNotAllowed = false;

        private static String formatDomain(String URL, String replaceDomain, String withDomain)
        {
            if (replaceDomain != "" & withDomain != "" && URL.IndexOf(replaceDomain) != -1)
            {
                URL = URL.Replace(replaceDomain, withDomain);
            }
            return URL;
        }

        /// <summary>
        /// Builds the URL of the 404 page in the visitor's language, downloads that page over HTTP
        /// and writes its HTML into the current response with status 404, then completes the
        /// request. It returns without touching the response when the tab is missing or deleted, or
        /// when no domain redirect has status 200.
        /// </summary>
        private void get404Page(HttpApplication app, int tabID, int portalID, string replaceWith, bool rightToLeftLanguage)
        {
            //check if language is given
            string languageKey = string.Empty;
            // Request[...] also searches form, cookie and server values. A language named this way
            // wins over browser detection, because it replaces the browser value a few steps
            // below.
            if (!string.IsNullOrEmpty(app.Request["language"]))
            {
                languageKey = app.Request["language"];
            }
            // Browser languages are the fallback. When the browser gives no usable code, the
            // portal's default language is used.
            string languageKeyFromBrowserLanguages = getLanguageCodeFromBrowserLanguages(app.Request);
            if (string.IsNullOrEmpty(languageKeyFromBrowserLanguages))
            {
                languageKeyFromBrowserLanguages = Globals.GetPortalSettings().DefaultLanguage;
            }
            if (!string.IsNullOrEmpty(languageKey))
            {
                languageKeyFromBrowserLanguages = languageKey;
            }
            var tabController = new TabController();
            // With no 404 tab configured, the first page that holds this module stands in for it.
            // If the portal has no such module, tabID stays unset.
            if (tabID == Null.NullInteger)
            {
                // The 404 module records its page when first shown; until then it is the page that holds the module.
                ArrayList notFoundModules = new ModuleController().GetModulesByDefinition(portalID, "ZalneLix SEO URLProvider");
                tabID = notFoundModules.Count > 0 ? ((ModuleInfo)notFoundModules[0]).TabID : tabID;
            }
            var currentTab = tabController.GetTab(tabID, portalID, true);
            if (currentTab != null && !currentTab.IsDeleted)
            {

                //check language of tab and set corrected language if necessary
                if (currentTab.CultureCode.ToLower() != languageKeyFromBrowserLanguages.ToLower())
                {
                    //find "non-admin" module of portal, because module settings are same between tabs
                    var moduleController = new ModuleController();
                    ArrayList portalModules = moduleController.GetModulesByDefinition(portalID, "ZalneLix SEO URLProvider");
                    foreach (ModuleInfo portalModule in portalModules)
                    {
                        //find module of same language
                        var pageInfo = tabController.GetTab(portalModule.TabID, portalID, true);
                        if (pageInfo != null && pageInfo.CultureCode.ToLower() == languageKeyFromBrowserLanguages.ToLower())
                        {
                            currentTab = pageInfo;
                            break;
                        }
                    }
                }

                // Only the first domain-redirect entry with HttpStatus 200 is used. Its
                // DomainAlias becomes the host of the 404 URL, and the loop breaks after it.
                DomainRedirectController domRedController = new DomainRedirectController();
                ArrayList domainsListRD = domRedController.GetAllByPortalID(portalID);

                string URLStatus404 = null;
                foreach (DomainRedirectInfo aDomain in domainsListRD)
                {
                    if (aDomain.HttpStatus == 200)
                    {
                        RedirectRulesInfo compatibleRule = null;
                        RedirectRulesController redirectRulesController = new RedirectRulesController();
                        // A 301 rule for this tab in the chosen language gives the path directly.
                        // Without one, the path is built from the tab itself.
                        ArrayList URLRules = redirectRulesController.GetByTabId(currentTab.TabID);
                        foreach (RedirectRulesInfo aRule in URLRules)
                        {
                            if (aRule.Locale.ToLower() == languageKeyFromBrowserLanguages.ToLower() & aRule.HttpStatus == 301)
                            {
                                compatibleRule = aRule;
                                break;
                            }
                        }
                        if (compatibleRule != null)
                        {
                            // The scheme is always plain http, whatever scheme the visitor used.
                            URLStatus404 = aDomain.DomainAlias + compatibleRule.Url;
                            URLStatus404 = "http://" + URLStatus404;
                        }
                        else
                        {
                            URLStatus404 = aDomain.DomainAlias + TabUtils.ReturnTabPathUsingReplaceChar(currentTab, replaceWith, rightToLeftLanguage, false, currentTab.CultureCode, _mSettings.LocalizationSelect);
                            URLStatus404 = "http://" + URLStatus404.Replace("//", "/") + _mSettings.PageExtension;
                        }
                        // In DNNFriendly format this replaces whichever URL was chosen above,
                        // including one taken from a rule.
                        if (_mSettings.DefaultURLFormat == "DNNFriendly")
                        {
                            URLStatus404 = aDomain.DomainAlias + TabUtils.GetDNNFriendlyTabPath(currentTab, true);
                            URLStatus404 = "http://" + URLStatus404.Replace("//", "/");
                        }
                        // Lower-casing applies to the whole URL, host included.
                        if (_mSettings.CapitalsURLToSmallLetters)
                        {
                            URLStatus404 = URLStatus404.ToLower();
                        }
                        break;
                    }
                }
                // With no usable domain, nothing is written and the request goes on through normal
                // handling.
                if (URLStatus404 == null)
                {
                    return;
                }
                // The 404 page is fetched by a separate HTTP request, so it is rendered by the
                // site's normal pipeline before its HTML is copied here. The request is sent with
                // a fixed browser user-agent header.
                WebClient webClient = new WebClient();
                webClient.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

                try
                {
                    // OpenRead throws a WebException when the server answers with an error status.
                    // That ends up in the catch below.
                    Stream strm = webClient.OpenRead(URLStatus404);
                    StreamReader sr = new StreamReader(strm);
                    string responseString = sr.ReadToEnd();
                    // Clear drops any output written so far. The status is then forced to 404 even
                    // though the fetched page itself came back successfully.
                    app.Context.Response.Clear();
                    app.Context.Response.StatusCode = 404;
                    app.Context.Response.TrySkipIisCustomErrors = true;
                    //Don't leak the IIS custom error page
                    app.Context.Response.Write(responseString);
                    // CompleteRequest skips the remaining pipeline events up to EndRequest, so no
                    // page handler runs for the original URL.
                    app.Context.ApplicationInstance.CompleteRequest();
                }
                catch (Exception ex)
                {
                    // The original exception is kept as the inner exception, and the failing URL
                    // is added to the message.
                    throw new ApplicationException(ex.Message + " - path: " + URLStatus404, ex);
                }
            }
        }

        /// <summary>
        /// Decides, in stages, whether a request is redirected, rewritten internally, answered with
        /// a 404, or left alone. Each stage returns once it acts. redirected is set to true
        /// whenever the caller must stop, which happens on every 301 and also when a root request
        /// matching a "/" rule is deliberately left untouched.
        /// </summary>
        private void rewriteUrl(HttpApplication app, ref bool redirected)
        {
            HttpRequest request = app.Request;
            HttpResponse response = app.Response;

            var requestURL = app.Request.Url.AbsoluteUri;
            //skip unwanted requests
            if (String.IsNullOrEmpty(requestURL))
            {
                // This return leaves redirected as the caller passed it in.
                return;
            }
            redirected = false;
            //-1 if not sent, otherwise > 0
            _mSettings.LastTabId = -1;
            // The URL is stored before any rewrite. Later stages remove the key again when they
            // want further rewriting to stop.
            app.Context.Items.Add("UrlRewrite:OriginalUrl", app.Request.Url.AbsoluteUri);

            // DoNotRewrite is a regular expression from the settings. Any URL it matches skips
            // every stage.
            if (Regex.IsMatch(requestURL, _mSettings.DoNotRewrite, RegexOptions.IgnoreCase))
            {
                return;
            }
            // URLs with these fixed markers, and requests with a fileticket parameter, are never
            // rewritten.
            if (Regex.IsMatch(requestURL, "allogmodReturnurl", RegexOptions.IgnoreCase))
            {
                return;
            }
            if (Regex.IsMatch(requestURL, "cartpageno", RegexOptions.IgnoreCase))
            {
                return;
            }
            if (request.QueryString["fileticket"] != null)
            {
                return;
            };

            // Outside /Host/ paths, DoNotRewrite is tested again, here ignoring null and
            // out-of-range errors from the regex call.
            if (!Regex.IsMatch(requestURL, "/Host/", RegexOptions.IgnoreCase))
            {
                try
                {
                    if (Regex.IsMatch(requestURL, _mSettings.DoNotRewrite, RegexOptions.IgnoreCase))
                    {
                        return;
                    }
                }
                catch (ArgumentNullException)
                {
                    // ignore
                }
                catch (ArgumentOutOfRangeException)
                {
                    // ignore
                }
            }

            // rebuild the modified tabs when the tab dictionary needs it
            if (TabDictionaryController.GetNeedRebuild(_mSettings))
            {
                // Rebuilds the queued tabs before any lookup, so the rules and the dictionary
                // below reflect recent tab changes.
                rebuildModifiedTabs();
            }



            // Splits the query string. Any parameter whose text contains "tabid" is put back onto
            // requestURL; the others go into parametersString, keeping only the first value of
            // each name. For example, "?tabid=5&a=1&a=2&b" leaves requestURL ending in "?tabid=5"
            // and parametersString as "?a=1&b".
            string queryStringSave = "";
            string parametersString = "";
            if (app.Request.Url.Query != "")
            {
                queryStringSave = app.Request.Url.Query;
                if (queryStringSave.StartsWith("?"))
                {
                    // Replace removes every "?" in the query, not only the leading one.
                    queryStringSave = queryStringSave.Replace("?", "");
                }
                if (!string.IsNullOrEmpty(requestURL))
                {
                    // requestURL loses its query here; only the tabid parameters are added back
                    // below.
                    requestURL = requestURL.Replace(app.Request.Url.Query, "");
                }
                if (queryStringSave != "")
                {
                    var qsParams = queryStringSave.Split(Convert.ToChar("&"));
                    for (int i = 0; i <= qsParams.Length - 1; i++)
                    {
                        var QSParam = qsParams[i];
                        if (QSParam.ToLower().Contains("tabid"))
                        {
                            requestURL = requestURL + "?" + QSParam;
                        }
                        else
                        {
                            if (QSParam.IndexOf("=") != -1)
                            {
                                // parameter with values
                                QSParam = QSParam.Substring(0, QSParam.IndexOf("="));
                            }
                            if (parametersString.ToLower().IndexOf("?" + QSParam.ToLower() + "=") == -1 & parametersString.ToLower().IndexOf("&" + QSParam.ToLower() + "=") == -1)
                            {
                                if (parametersString.IndexOf("?") != -1)
                                {
                                    parametersString = parametersString + "&" + qsParams[i];
                                }
                                else
                                {
                                    parametersString = parametersString + "?" + qsParams[i];
                                }
                            }
                        }
                    }
                }
            }

            #region "Language Code detect and correction"
            // wrong language handling
            string language = System.Globalization.CultureInfo.CurrentCulture.Name;
            // The language is worked out from weakest to strongest source: current thread culture,
            // then the "language" cookie, then a "/lang/xx" path segment, then a "language" query
            // value.
            if (request.Cookies["language"] != null)
            {
                language = request.Cookies["language"].Value;
            }
            if (string.IsNullOrEmpty(language))
            {
                language = string.Empty;
            }
            //if non-DNN (like MFE)
            if (app.Request.Url.AbsolutePath.Contains("/lang/")) {
                // Takes the path from the first "/lang/" onward and uses the segment after "lang".
                // For example, "/shop/lang/de-DE/item" splits into "", "lang", "de-DE", "item",
                // giving "de-DE". A trailing "/lang/" gives an empty string.
                var subUrlPath = app.Request.Url.AbsolutePath.Substring(app.Request.Url.AbsolutePath.IndexOf("/lang/"), app.Request.Url.AbsolutePath.Length - app.Request.Url.AbsolutePath.IndexOf("/lang/"));
                var splittedPath = subUrlPath.Split(Convert.ToChar("/"));
                string tempLanguage = "";
                for (var i = 0; i < splittedPath.Length; i += 1) {
                    if (splittedPath[i] == "lang") {
                        tempLanguage = splittedPath[i + 1];
                        break;
                    }
                }
                if (tempLanguage != language) {
                    language = tempLanguage;
                }
            }
            //if DNN
            if (app.Request.Url.Query.Contains("language"))
            {
                // GetQueryStringDictionary lower-cases the whole URL, so the language taken from
                // here is always lower-case.
                Dictionary<string, string> ret = GetQueryStringDictionary(app.Request.Url.AbsoluteUri);
                if(ret.ContainsKey("language"))
                {
                    language = ret["language"];
                }
            }
            // Drops "language=xx" from the collected parameters when its value equals the detected
            // language, whether it came first or later. If it was first, the rest is left starting
            // with "&", which is turned back into "?". For example, "?language=de-de&a=1" becomes
            // "?a=1".
            parametersString = ReplaceUrlLanguageParam(parametersString, "language=" + language.ToLower());
            if (!string.IsNullOrEmpty(parametersString) && parametersString.StartsWith("&"))
            {
                parametersString = parametersString.Remove(0, 1);
                parametersString = "?" + parametersString;
            }
            #endregion


            #region "Search in database"
            // ***************************************************
            // Codice di ricerca su database
            // ***************************************************
            RedirectRulesController redirectRulesController = new RedirectRulesController();
            string urlPath = requestURL.Replace(app.Request.Url.Scheme + "://", "");
            // convert only for file name
            urlPath = HttpUtility.UrlDecode(urlPath);


            // is the request an old redirect ?
            // start the old parser
            string tmpNewUrl = "";
            int httpStatusForMatch = 200;
            // Plugins.ParseRewriteUrl returns a target URL and an HTTP status. A 301 status leads
            // to a permanent redirect; any other status leads to an internal rewrite or a redirect
            // further below.
            if (Plugins.ParseRewriteUrl(urlPath, parametersString, out tmpNewUrl, _mSettings.PageExtension, _mSettings.ReplaceSpaceWithChar, _mSettings.EncodeNationalCharacters, out httpStatusForMatch))
            {
                if (tmpNewUrl != "")
                {
                    tmpNewUrl = HttpUtility.UrlDecode(tmpNewUrl);
                    // When the target already has a query, each request parameter it does not
                    // already contain is appended with "&". The check is a case-insensitive
                    // substring test.
                    if (parametersString != "" && tmpNewUrl.Contains("?"))
                    {
                        var parameters = parametersString.Replace("?", "").Split(Convert.ToChar("&"));
                        foreach (string parameter in parameters)
                        {
                            if (parameter != "")
                            {
                                string escapedParameter = Regex.Escape(parameter);
                                if (!Regex.IsMatch(tmpNewUrl, escapedParameter, RegexOptions.IgnoreCase))
                                {
                                    tmpNewUrl = tmpNewUrl + "&" + parameter;
                                }
                            }
                        }
                    }
                    // directive 301
                    bool isApply = true;

                    // PageExtension is used as a regex pattern here. When the target contains the
                    // extension followed by "default", a non-301 match is ignored and processing
                    // continues to the later stages.
                    if (_mSettings.PageExtension != "")
                    {
                        if (Regex.IsMatch(tmpNewUrl, _mSettings.PageExtension + "default", RegexOptions.IgnoreCase))
                        {
                            isApply = false;
                        }
                    }
                    // A 301 target gets the request's authority and scheme prefixed, unless the
                    // scheme text already appears in it. Both the Location header and
                    // RedirectLocation are set, and Response.End stops the request.
                    if (httpStatusForMatch == 301)
                    {
                        tmpNewUrl = string.Concat(app.Request.Url.Authority, tmpNewUrl);
                        tmpNewUrl = (tmpNewUrl.Contains(app.Request.Url.Scheme) ? tmpNewUrl : string.Concat(app.Request.Url.Scheme, "://", tmpNewUrl));
                        response.Status = "301 Moved Permanently";
                        response.AppendHeader("X-Redirect-Reason", "Requested");
                        response.AddHeader("Location", tmpNewUrl);

                        app.Context.Response.RedirectLocation = new Uri(tmpNewUrl).ToString();
                        app.Context.Response.StatusCode = 301;
                        redirected = true;
                        app.Context.Response.End();
                        return;
                    }
                    else
                    {
                        if (isApply)
                        {
                            // A target starting with "~" is rewritten internally, so the browser
                            // keeps its URL. Any other target is answered with a 301; the scheme
                            // is added when missing, but the authority is not.
                            if (tmpNewUrl.StartsWith("~"))
                            {
                                UrlRewriter.RewriteUrl(app.Context, tmpNewUrl);
                                return;
                            }
                            else
                            {
                                tmpNewUrl = (tmpNewUrl.Contains(app.Request.Url.Scheme) ? tmpNewUrl : string.Concat(app.Request.Url.Scheme, "://", tmpNewUrl));
                                response.Status = "301 Moved Permanently";
                                response.AppendHeader("X-Redirect-Reason", "Requested");
                                response.AddHeader("Location", tmpNewUrl);

                                app.Context.Response.RedirectLocation = new Uri(tmpNewUrl).ToString();
                                app.Context.Response.StatusCode = 301;
                                redirected = true;
                                app.Context.Response.End();
                                return;
                            }
                        }
                    }
                }
            }

            // The portal alias is the longest matching prefix of urlPath, for example "site.com"
            // or "site.com/child".
            string portalAlias = returnAliasFromUrl(urlPath);
            #region "Check Plugin Rule"

            // Plug rules are looked up by the request URL with alias and scheme removed,
            // lower-cased and including the query. A hit is sent with Response.Redirect, which
            // answers with status 302.
            if (_mSettings.EnablePlugRules)
            {
                Dictionary<string, string> PlugRules = PlugRulesDictionaryController.GetPlugDictionary(15);
                string checkUrl = app.Request.Url.AbsoluteUri.Replace(portalAlias, "").Replace(app.Request.Url.Scheme + "://", "");
                if (PlugRules.ContainsKey(checkUrl.ToLower()))
                {
                    response.Redirect(app.Request.Url.Scheme + "://" + portalAlias + PlugRules[checkUrl.ToLower()], true);
                    redirected = true;
                    app.Context.Response.End();
                    return;
                }
            }
            #endregion


            #region "Rebuild in case"
            // call rebuild if needed
            if (Regex.IsMatch(urlPath, "/Tab/", RegexOptions.IgnoreCase))
            {
                if (DataProvider.Instance().ZalneLix_SEOUP_Update_RebuildCache())
                {
                    rebuildModifiedTabs();
                }
            }
            #endregion


            if (HttpContext.Current.Items["PortalSettings"] != null)
            {
                DotNetNuke.Services.Localization.Localization.GetPageLocale((PortalSettings)HttpContext.Current.Items["PortalSettings"]);
            }
            // True only when the browser sent at least one language.
            bool _isRequestUserLanguagesArrayNotNullOrZero = (app.Request.UserLanguages != null);
            if (_isRequestUserLanguagesArrayNotNullOrZero)
            {
                _isRequestUserLanguagesArrayNotNullOrZero = _isRequestUserLanguagesArrayNotNullOrZero && app.Request.UserLanguages.Length > 0;
            }
            // The browser's first language is used only when no language was found earlier. A
            // neutral code such as "de" is matched against the part of each portal locale before
            // the "-", so it becomes, for example, "de-DE". A full code must equal a locale code
            // exactly, ignoring case.
            if (string.IsNullOrEmpty(language) && _isRequestUserLanguagesArrayNotNullOrZero)
            {
                string userLanguageFromBrowser = string.Empty;
                if (app.Request.UserLanguages[0] != null)
                {
                    userLanguageFromBrowser = app.Request.UserLanguages[0];
                }
                //comparing against all existing portal locales
                PortalAliasInfo portalAliasInfo = PortalAliasController.GetPortalAliasInfo(portalAlias);
                if (portalAliasInfo != null && !String.IsNullOrEmpty(userLanguageFromBrowser))
                {
                    bool _localForLanguageFromBrowserFound = false;
                    // the current culture of the request is available for the portal
                    foreach (var _locale in (DotNetNuke.ComponentModel.ComponentBase<DotNetNuke.Services.Localization.ILocaleController, DotNetNuke.Services.Localization.LocaleController>.Instance.GetLocales(portalAliasInfo.PortalID).Values))
                    {
                        if (!userLanguageFromBrowser.Contains("-"))
                        {
                            //try neutral culture to compare
                            if (userLanguageFromBrowser.ToLower() == _locale.Code.Substring(0, _locale.Code.IndexOf("-")).ToLower())
                            {
                                userLanguageFromBrowser = _locale.Code;
                                _localForLanguageFromBrowserFound = true;
                                break;
                            }
                        }
                        else if (userLanguageFromBrowser.ToLower() == _locale.Code.ToLower())
                        {
                            _localForLanguageFromBrowserFound = true;
                            break;
                        }
                    }

                    //set portal default language
                    var _portalController = new PortalController();
                    var _portal = _portalController.GetPortal(portalAliasInfo.PortalID);
                    // language ends up as the portal's DefaultLanguage, unless the browser
                    // language matched a portal locale.
                    language = _portal.CultureCode;
                    language = _portal.DefaultLanguage;

                    if (_localForLanguageFromBrowserFound)
                    {
                        //user language is valid for portal, correct it.
                        language = userLanguageFromBrowser;
                    }
                }
            }

            // Looks up exact redirect rules for the path without the alias, the language and the
            // alias. A null result skips the whole rule section.
            ArrayList urlRules = redirectRulesController.GetByUrl(urlPath.Replace(portalAlias, ""), language, portalAlias);
            if (urlRules != null)
            {
                // With no exact rule, a regex search runs on the path alone, then on the path with
                // the parameters. One regex hit makes the parameters redundant, so they are
                // dropped. With several hits, the one matching the language is kept. If none
                // matches the language, the count stays above one and the request is handled as
                // not found below.
                if (urlRules.Count == 0)
                {
                    // empty => try regex selection (try active language first -> done, then without language)
                    urlRules = redirectRulesController.GetByUrlRegex(urlPath.Replace(portalAlias, ""));
                    if (urlRules.Count == 0)
                    {
                        // try with query string as well
                        urlRules = redirectRulesController.GetByUrlRegex(urlPath.Replace(portalAlias, "") + parametersString);
                    }
                    if (urlRules.Count == 1)
                    {
                        // delete the parameters
                        parametersString = string.Empty;
                    }
                    else if (urlRules.Count > 1)
                    {
                        // select by active culture
                        RedirectRulesInfo result = null;
                        foreach (RedirectRulesInfo aRule in urlRules)
                        {
                            if (aRule.Locale.ToLower() == language.ToLower())
                            {
                                result = aRule;
                                break;
                            }
                        }
                        if (result != null)
                        {
                            urlRules.Clear();
                            urlRules.Add(result);
                        }
                    }
                    else if (request.Url.LocalPath == "/" & !_mSettings.GenerateEmptyRuleDefaultHomePage)
                    {
                        //check for Default page / Home page
                        // at this point, url was not found, try for homepage based on portalalias
                        if (_mSettings.PortalId == -1)
                        {
                            PortalAliasInfo par = PortalAliasController.GetPortalAliasInfo(portalAlias);
                            if (par != null)
                            {
                                _mSettings.PortalId = par.PortalID;
                            }
                        }
                        // ReturnDomainRedirect200 yields the portal's preferred alias. When it
                        // differs from the requested alias, the root request is sent with a 301 to
                        // the root of that alias.
                        string refNew = UtilsConfig.ReturnDomainRedirect200(_mSettings.PortalId, portalAlias);
                        if (!string.IsNullOrEmpty(refNew) && portalAlias != refNew)
                        {
                            //external redirect
                            response.Status = "301 Moved Permanently";
                            response.AppendHeader("X-Redirect-Reason", "Requested");
                            response.AddHeader("Location", "/");
                            app.Context.Response.RedirectLocation = new Uri(app.Request.Url.Scheme + "://" + refNew + "/").ToString();

                            app.Context.Response.StatusCode = 301;
                            redirected = true;
                            app.Context.Response.End();
                            return;
                        }

                        // With Localize Extension enabled, the root is rewritten to the home tab
                        // for the language. No return follows, so the request still passes through
                        // the not-found handling below.
                        if (LocalizeExtensionTools.Instance.Config.EnableLocalizeExtension)
                        {
                            int localizedHomeTabId = LocalizeExtensionTools.Instance.GetLocalizedHomeTabId(_mSettings.PortalId, language);
                            if (localizedHomeTabId != -1)
                            {
                                UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?TabID=" + localizedHomeTabId);
                            }
                        }
                    }
                }
                // With exactly one rule, that rule's locale replaces the detected language.
                if (urlRules.Count == 1)
                {
                    //try to correct language if incorrect by rule
                    if (language.ToLower() != ((RedirectRulesInfo)urlRules[0]).Locale.ToLower())
                    {
                        language = ((RedirectRulesInfo)urlRules[0]).Locale;
                    }
                    // done
                    RedirectRulesInfo rule = (RedirectRulesInfo)urlRules[0];
                    string sendToAlias = rule.Url;
                    // A preferred alias that differs becomes the host of the redirect. A root
                    // request whose rule points to "/", with GenerateEmptyRuleDefaultHomePage off,
                    // is left as it is; redirected = true makes OnBeginRequest return straight
                    // away, skipping its portal setup.
                    string _ConditionalAlias = UtilsConfig.ReturnDomainRedirect200(((RedirectRulesInfo)urlRules[0]).PortalId, portalAlias);
                    if (!string.IsNullOrEmpty(_ConditionalAlias))
                    {
                        if (portalAlias != _ConditionalAlias)
                        {
                            portalAlias = _ConditionalAlias;
                        }
                        else
                        {
                            if (request.Url.LocalPath == "/" & (_mSettings.GenerateEmptyRuleDefaultHomePage == false) & sendToAlias == "/")
                            {
                                if (app.Context.Items["UrlRewrite:OriginalUrl"] != null)
                                {
                                    app.Context.Items.Remove("UrlRewrite:OriginalUrl");
                                }
                                redirected = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (request.Url.LocalPath == "/" & (_mSettings.GenerateEmptyRuleDefaultHomePage == false) & sendToAlias == "/")
                        {
                            if (app.Context.Items["UrlRewrite:OriginalUrl"] != null)
                            {
                                app.Context.Items.Remove("UrlRewrite:OriginalUrl");
                            }
                            redirected = true;
                            return;
                        }
                    }
                    if (urlPath.Replace(portalAlias, "") != sendToAlias)
                    {
                        if (_mSettings.CapitalsURLToSmallLetters)
                        {
                            sendToAlias = sendToAlias.ToLower();
                        }
                        if (!string.IsNullOrEmpty(rule.SubRuleUrl))
                        {
                            if (parametersString != "")
                            {
                                parametersString = parametersString + "&" + rule.SubRuleUrl;
                            }
                            else
                            {
                                parametersString = parametersString + "?" + rule.SubRuleUrl;
                            }
                        }
                        if (parametersString != "")
                        {
                            // attach params just once
                            sendToAlias = sendToAlias + parametersString;
                        }
                        response.Status = "301 Moved Permanently";
                        response.AppendHeader("X-Redirect-Reason", "Requested");
                        response.AddHeader("Location", sendToAlias);

                        app.Context.Response.RedirectLocation = new Uri(app.Request.Url.Scheme + "://" + portalAlias + sendToAlias).ToString();
                        app.Context.Response.StatusCode = 301;
                        redirected = true;
                        app.Context.Response.End();
                        return;
                    }
                }
                else
                {
                    // No single rule matched. For paths outside /ctl/ and /admin/, a pending
                    // rebuild runs first, then the lookup is retried with the full urlPath, alias
                    // included, and the thread culture.
                    if (!Regex.IsMatch(urlPath, "/ctl/", RegexOptions.IgnoreCase) & !Regex.IsMatch(urlPath, "/admin/", RegexOptions.IgnoreCase))
                    {
                        if (DataProvider.Instance().ZalneLix_SEOUP_Update_RebuildCache())
                        {
                            rebuildModifiedTabs();
                            // search by urlPath and current culture
                            urlRules = redirectRulesController.GetByUrl(urlPath, Thread.CurrentThread.CurrentCulture.Name, portalAlias);
                            if (urlRules.Count == 1)
                            {
                                var rule = (RedirectRulesInfo)urlRules[0];
                                var sendToURL = rule.Url;
                                if (urlPath != sendToURL)
                                {
                                    if (_mSettings.CapitalsURLToSmallLetters)
                                    {
                                        sendToURL = sendToURL.ToLower();
                                    }
                                    if (parametersString != "")
                                    {
                                        sendToURL = sendToURL + parametersString;
                                    }
                                    response.Status = "301 Moved Permanently";
                                    response.AppendHeader("X-Redirect-Reason", "Requested");
                                    response.AddHeader("Location", sendToURL);

                                    app.Context.Response.RedirectLocation = new Uri(app.Request.Url.Scheme + "://" + sendToURL).ToString();
                                    app.Context.Response.StatusCode = 301;
                                    redirected = true;
                                    app.Context.Response.End();
                                    return;

                                }
                            }
                        }
                    }
                    // Module, admin and host URLs never get the 404 page here. With
                    // AbsoluteRulesMatch on, every other unmatched URL ends in get404Page, even
                    // when it writes nothing.
                    if (!Regex.IsMatch(urlPath, "/ctl/", RegexOptions.IgnoreCase) & !Regex.IsMatch(urlPath, "/mid/", RegexOptions.IgnoreCase) & !Regex.IsMatch(urlPath, "/admin/", RegexOptions.IgnoreCase)
                        & !Regex.IsMatch(urlPath, "/host/", RegexOptions.IgnoreCase)) //if module call do not handle errors
                    {
                        if (_mSettings.AbsoluteRulesMatch)
                        {
                            // final when url is not found in the urlrewrite table
                            get404Page(app, _mSettings.ModuleTabID, _mSettings.PortalId, _mSettings.ReplaceSpaceWithChar, _mSettings.RightToLeftLanguage);
                            return;
                        }
                    }
                }
            }
            #endregion


            #region "URL not found normal"
            // Normal Rewrite mode for the elements no present in the tabs

            parametersString = string.Empty;
            // The query is collected again from request.QueryString, for the web.config and plugin
            // stages.
            queryStringSave = "";
            if (app.Request.Url.Query != string.Empty)
            {
                queryStringSave = request.QueryString.ToString();
                requestURL = requestURL.Replace(app.Request.Url.Query, "");
            }

            // add here the rewrite by web config if match is find it exit right away
            var reWriteRules = RewriterConfiguration.GetConfig().Rules;
            int i_ReWriteCompatible = -1;
            for (int i = 0; i <= reWriteRules.Count - 1; i++)
            {
                string URLToTest = "^" + UrlRewriter.ResolveUrl(app.Context.Request.ApplicationPath, reWriteRules[i].LookFor) + "$";
                var rx = new Regex(URLToTest, RegexOptions.IgnoreCase);
                if (rx.IsMatch(requestURL))
                {
                    parametersString = UrlRewriter.ResolveUrl(app.Context.Request.ApplicationPath, rx.Replace(requestURL, reWriteRules[i].SendTo));
                    // handle parameter
                    Match m = rx.Match(requestURL);

                    // Group 2 carries trailing "/name/value" segments, which become query
                    // parameters. For example, a SendTo result "/Default.aspx" with group 2
                    // "/mid/7/ctl/edit" becomes "/Default.aspx?mid=7&ctl=edit". Segments
                    // containing ".aspx" are skipped.
                    var parms = m.Groups[2].Value;
                    if (parms.Trim().Length > 0)
                    {
                        //handle the query string
                        parms = parms.Replace("\\", "/");
                        var parmsArray = parms.Split(Convert.ToChar("/"));
                        for (var parmscount = 1; parmscount <= parmsArray.Length - 1; parmscount++)
                        {
                            if (parmsArray[parmscount].ToLower().IndexOf(".aspx") == -1)
                            {
                                // skip aspx pages
                                string parm = parmsArray[parmscount].Trim();
                                if (parm.Length > 0)
                                {
                                    if (parametersString.ToLower().IndexOf("?" + parm.ToLower() + "=") == -1 & parametersString.ToLower().IndexOf("&" + parm.ToLower() + "=") == -1)
                                    {
                                        string seperator = parametersString.IndexOf("?") == -1 ? "?" : "&";
                                        parametersString = parametersString + seperator + parm;
                                        string parmval = "";
                                        if (parmscount < parmsArray.Length - 1)
                                        {
                                            parmscount = parmscount + 1;
                                            if (parmsArray[parmscount].Trim() != "")
                                            {
                                                parmval = parmsArray[parmscount].Trim();
                                            }
                                        }
                                        if (parmval.Length > 0)
                                        {
                                            parametersString = parametersString + "=" + parmval;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    i_ReWriteCompatible = i;
                    break;
                }

            }

            // The original query parameters are merged in after the rule's parameters, keeping the
            // first value of each name. "Default.aspx" is put in front when the result does not
            // already name it.
            if (queryStringSave != "")
            {
                var qsParams = queryStringSave.Split(Convert.ToChar("&"));
                for (int i = 0; i <= qsParams.Length - 1; i++)
                {
                    var QSParam = qsParams[i];
                    if (QSParam.IndexOf("=") != -1)
                    {
                        // parameter with values
                        QSParam = QSParam.Substring(0, QSParam.IndexOf("="));
                    }
                    if (parametersString.ToLower().IndexOf("?" + QSParam.ToLower() + "=") == -1 & parametersString.ToLower().IndexOf("&" + QSParam.ToLower() + "=") == -1)
                    {
                        if (parametersString.IndexOf("?") != -1)
                        {
                            parametersString = parametersString + "&" + qsParams[i];
                        }
                        else
                        {
                            parametersString = parametersString + "?" + qsParams[i];
                        }
                    }
                }
                // prefix the page when default.aspx is missing from the returned URL
                if (!parametersString.ToLower().Contains("default.aspx"))
                {
                    parametersString = "Default.aspx" + parametersString;
                }
            }
            string newUrl = "";
            // Plugins.ParseUrl is skipped for POST requests, so posted forms are never redirected
            // by this stage.
            if (app.Request.HttpMethod != "POST")
            {
                Plugins.ParseUrl(parametersString, out newUrl, _mSettings.PageExtension, _mSettings.ReplaceSpaceWithChar, _mSettings.EncodeNationalCharacters, app.Request.Url.Host);
            }
            // A plugin URL leads to an internal rewrite to parametersString, followed by a 301 to
            // newUrl. newUrl is prefixed only with the scheme, so it has to carry the host itself.
            if (newUrl != "")
            {
                UrlRewriter.RewriteUrl(app.Context, parametersString);
                if (_mSettings.CapitalsURLToSmallLetters)
                {
                    newUrl = newUrl.ToLower();
                }
                response.Status = "301 Moved Permanently";
                response.AppendHeader("X-Redirect-Reason", "Requested");
                response.AddHeader("Location", newUrl);
                app.Context.Response.RedirectLocation = new Uri(app.Request.Url.Scheme + "://" + newUrl).ToString();
                app.Context.Response.StatusCode = 301;
                redirected = true;
                app.Context.Response.End();
                return;
            }
            // For a web.config match, a SendTo starting with "~" is rewritten internally. Any
            // other SendTo is sent with Response.Redirect, which answers with 302.
            if (i_ReWriteCompatible != -1)
            {
                // rewrite and exit
                if (reWriteRules[i_ReWriteCompatible].SendTo.StartsWith("~"))
                {
                    UrlRewriter.RewriteUrl(app.Context, parametersString);
                }
                else
                {
                    response.Redirect(parametersString, true);
                }
                return;
            }

            //Special Rewrite section for the links that are not matched with the regular expressions

            string originalURLPath = string.Concat(app.Request.Url.Authority, app.Request.Url.LocalPath);
            // The path is authority plus local path, for example "site.com/de-de/produkte.aspx".
            // Pieces that are empty or contain "http" are skipped. Pieces are joined until a
            // prefix is a known alias; one more piece is then tried and kept only if it is an
            // alias too.
            string[] pathData = originalURLPath.Split(Convert.ToChar("/"));
            string portalAliasdll = "";
            if (pathData.Length > 0)
            {
                PortalAliasInfo pai = null;
                PortalAliasInfo pai2 = null;

                foreach (string piece in pathData)
                {
                    if ((piece.Contains("http") | string.IsNullOrEmpty(piece)))
                    {
                        //do nothing
                    }
                    else
                    {
                        if (portalAliasdll == "")
                        {
                            portalAliasdll = piece;
                        }
                        else
                        {
                            portalAliasdll = portalAliasdll + "/" + piece;
                        }
                        if (pai == null)
                        {
                            pai = PortalAliasController.GetPortalAliasInfo(portalAliasdll);
                        }
                        else
                        {
                            pai2 = PortalAliasController.GetPortalAliasInfo(portalAliasdll);
                            if (pai2 == null)
                            {
                                portalAliasdll = portalAliasdll.Replace("/" + piece, "");
                                break;
                            }
                            pai = pai2;
                            break;
                        }
                    }
                }

                if (pai != null)
                {
                    int portalId = pai.PortalID;
                    string _currentAlias = originalURLPath;

                    // _currentAlias becomes the part after the alias, for example
                    // "/de-de/produkte.aspx".
                    if (_currentAlias.StartsWith(portalAliasdll))
                    {
                        _currentAlias = originalURLPath.Remove(0, portalAliasdll.Length);
                    }

                    // A plain "/default.aspx" is left for DNN to handle.
                    if (_currentAlias.ToLower() == "/default.aspx")
                    {
                        return;
                    }

                    //continue if path is different from root
                    string currentLanguageCode = String.Empty;
                    Dictionary<string, DotNetNuke.Services.Localization.Locale> localeCollection = DotNetNuke.ComponentModel.ComponentBase<DotNetNuke.Services.Localization.ILocaleController, DotNetNuke.Services.Localization.LocaleController>.Instance.GetLocales(portalId);
                    // With more than one portal locale, any URL segment containing "-" that equals
                    // a locale key, ignoring case, sets the language code and is cut from the
                    // path. For example, "/de-de/produkte.aspx" becomes "/produkte.aspx" with code
                    // "de-DE". The break leaves only the inner loop, so a later matching segment
                    // wins.
                    if (localeCollection.Count > 1)
                    {
                        //check for language in url
                        string[] urlPaths = app.Request.Url.ToString().Split(Convert.ToChar("/"));

                        foreach (string path in urlPaths)
                        {
                            if (path.IndexOf("-") > -1)
                            {
                                foreach (var localeEntry in localeCollection)
                                {
                                    if (localeEntry.Key.ToLower().Equals(path.ToLower()))
                                    {
                                        currentLanguageCode = localeEntry.Value.Code;
                                        _currentAlias = _currentAlias.Replace("/" + path, "");
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // check if file exists in DNN
                    int currentTab = TabController.GetTabByTabPath(portalId, _currentAlias.Replace("/", "//").Replace(".aspx", ""), currentLanguageCode);
                    if (currentTab == Null.NullInteger)
                    {
                        //try without language
                        if ((currentLanguageCode.Length > 0))
                        {
                            currentTab = TabController.GetTabByTabPath(portalId, _currentAlias.Replace("/", "//").Replace(".aspx", ""), "");
                        }
                    }
                    // Dictionary keys have the form "alias::path", followed by "::language" when
                    // languages are not part of URLs. The values are relative URLs carrying a
                    // tabid parameter.
                    var dicItems = TabDictionaryController.GetTabDictionary(_mSettings);
                    string dictionaryValue = string.Empty;

                    // search in dictionary / cache - the key is path + language
                    string keyToSearch = string.Empty;
                    // The resolved portal is stored so the response filters and later stages of
                    // this request use it.
                    _mSettings.PortalId = portalId;
                    // Builds the key from the path without its leading "/". The page extension is
                    // removed and Consts._c_CHAR_TO_REPLACE is replaced by ReplaceSpaceWithChar.
                    // For example, alias "site.com", "/produkte.aspx" and ".aspx" give
                    // "site.com::produkte", which becomes "site.com::produkte::de-de" below.
                    if (_currentAlias.Length > 0)
                    {
                        if (_mSettings.PageExtension != string.Empty)
                        {
                            keyToSearch = portalAliasdll + "::" + _currentAlias.Substring(1).Replace(_mSettings.PageExtension, "").Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar);
                        }
                        else
                        {
                            keyToSearch = portalAliasdll + "::" + _currentAlias.Substring(1).Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar);
                        }
                    }
                    // Paths of one or two characters are cleaned first. The root "/" gives an
                    // empty key, which selects the home-tab branch below.
                    if (_currentAlias.Length > 0 && _currentAlias[0] == '/' && _currentAlias.Length <= 2)
                    {
                        _currentAlias = TabUtils.ReplaceIllegalCharacters(false, _currentAlias, _mSettings.ReplaceSpaceWithChar, _mSettings.EncodeNationalCharacters);
                        if (_mSettings.PageExtension != string.Empty)
                        {
                            keyToSearch = portalAliasdll + "::" + _currentAlias.Substring(1).Replace(_mSettings.PageExtension, "").Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar);
                        }
                        if (_currentAlias == "/")
                        {
                            keyToSearch = "";
                        }
                    }

                    keyToSearch = keyToSearch.ToLower();
                    // Removing "default.aspx" turns a request for the default page into the same
                    // key as the bare path.
                    keyToSearch = keyToSearch.Replace("default.aspx", "");

                    //Support language extenders
                    if (keyToSearch == "")
                    {
                        // based on the Portal alias
                        PortalSettings ps = new PortalSettings(portalId);
                        TabController tc = new TabController();
                        if (ps.HomeTabId != -1)
                        {
                            //Set HomeTab as new rewrite path
                            //Stop any further rewriting of the requested path
                            app.Context.Items.Remove("UrlRewrite:OriginalUrl");

                            var tab = tc.GetTab(ps.HomeTabId, portalId, false);
                            tab = TabUtils.getLocalizedTab(tab, language, _mSettings.LocalizationSelect);

                            _currentAlias = TabUtils.ReplaceIllegalCharacters(false, tab.TabPath, _mSettings.ReplaceSpaceWithChar, _mSettings.EncodeNationalCharacters);
                            if (_mSettings.PageExtension != "")
                            {
                                _currentAlias = _currentAlias.Substring(2).Replace(_mSettings.PageExtension, "").Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar).ToLower();
                            }
                            else
                            {
                                _currentAlias = _currentAlias.Substring(2).Replace(Consts._c_CHAR_TO_REPLACE, _mSettings.ReplaceSpaceWithChar).ToLower();
                            }

                            if (_mSettings.EnableLanguageParameterInUrls)
                            {
                                keyToSearch = portalAliasdll + "::" + UtilsConfig.ReturnLangParam(_mSettings.FormatOfLanguageStringInUrl, language).TrimStart('/').ToLower() + "/" + _currentAlias;
                                keyToSearch = keyToSearch.Replace("//", "/");
                            }
                            else
                            {
                                keyToSearch = portalAliasdll + "::" + _currentAlias;
                            }

                            if (!_mSettings.EnableLanguageParameterInUrls)
                            {
                                keyToSearch = keyToSearch + "::" + language.ToLower();
                            }

                        }
                    }
                    else
                    {
                        //Support language extenders
                        if (LocalizeExtensionTools.Instance.Config.EnableLocalizeExtension)
                        {
                            string url_langcode = LocalizeExtensionTools.Instance.GetLanguageCode(_currentAlias);
                            if (!String.IsNullOrEmpty(url_langcode))
                            {
                                CultureInfo culture = LocalizeExtensionTools.LanguageCodeToCulture(url_langcode);
                                if (culture != null)
                                {
                                    language = culture.ToString();
                                }
                            }
                        }
                        if (!_mSettings.EnableLanguageParameterInUrls)
                        {
                            keyToSearch = keyToSearch + "::" + language.ToLower();
                        }
                    }


                    if (dicItems.ContainsKey(keyToSearch))
                    {
                        dictionaryValue = dicItems[keyToSearch];
                    }
                    // On a dictionary hit, the request is rewritten to "~/" plus the value. Query
                    // parameters already in the value are dropped by ReplaceUrlParams. For
                    // example, value "Default.aspx?TabId=12" with query "?x=1" rewrites to
                    // "~/Default.aspx?TabId=12&x=1".
                    if (dictionaryValue != string.Empty)
                    {
                        if (app.Request.Url.Query != "")
                        {
                            // Entry in vanity URL found
                            // For non 404.aspx items, the default.aspx is loaded with the Query string and this information is in the Cache
                            String newQueryString = ReplaceUrlParams(dictionaryValue, app.Request.Url.Query, true);
                            if (newQueryString.Contains("?"))
                            {
                                newQueryString = newQueryString.Replace("?", "");
                            }
                            UrlRewriter.RewriteUrl(app.Context, "~/" + dictionaryValue + "&" + newQueryString);
                        }
                        else
                        {
                            UrlRewriter.RewriteUrl(app.Context, "~/" + dictionaryValue);
                        }
                        // The tab id is read out of the value: first the '?' part containing
                        // "tabid", then its "tabid=" pair. For example,
                        // "Default.aspx?TabId=12&noindex" gives 12. A value that fails to parse
                        // gives 0.
                        var dicSearchKeys = dictionaryValue.Split('?');
                        string TabIdKey = "";

                        foreach (string _dicSearchKey in dicSearchKeys)
                        {
                            if (_dicSearchKey.ToLower().Contains("tabid"))
                            {
                                TabIdKey = _dicSearchKey;
                                break;
                            }
                        }

                        //handle possible rewriter parameters (for NoIndex)
                        dicSearchKeys = TabIdKey.Split('&');
                        for (int i = 0; i < dicSearchKeys.Length; i++)
                        {
                            if (dicSearchKeys[i].ToLower().Contains("tabid"))
                            {
                                TabIdKey = dicSearchKeys[i].ToLower().Replace("tabid=", "");
                                break;
                            }
                        }


                        int originalTabId = 0;
                        int.TryParse(TabIdKey, out originalTabId);
                        // LastTabId records a noindexed tab only. It is reset to -1 at the start
                        // of every rewriteUrl call.
                        if (CacheNoindexTabs.IsTabNoindexed(originalTabId))
                        {
                            _mSettings.LastTabId = originalTabId;
                        }
                        return;
                    }


                    // Messed up URL here
                    // if the url is for login on register etc. 
                    // look at what is the custpm extensions of these pages
                    // if no custom extensions exitst
                    // and url doe not match a tab, may be its a mess up url. That correct it
                    _currentAlias = _currentAlias.ToLower();
                    if (_currentAlias.IndexOf('?') != -1)
                    {
                        _currentAlias = _currentAlias.Substring(0, _currentAlias.IndexOf('?'));
                    }
                    string loginExtension = ".aspx";
                    string registerExtension = ".aspx";
                    if (_mSettings.RewriteLogin)
                    {
                        loginExtension = _mSettings.PageExtension;
                    }
                    if (_mSettings.RewriteRegister)
                    {
                        registerExtension = _mSettings.PageExtension;
                    }
                    if (_currentAlias == "/login" + loginExtension)
                    {
                        PortalController pc = new PortalController();
                        PortalInfo p = pc.GetPortal(portalId);
                        // A LoginTabId above -1 means the portal has its own login page. Without
                        // one, DNN's built-in login control is used.
                        if (p.LoginTabId > Null.NullInteger)
                        {
                            // custom tab is defined
                            if (app.Request.Url.Query != "")
                            {
                                UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?TabID=" + p.LoginTabId + "&" + app.Request.Url.Query.TrimStart("?".ToCharArray()));
                            }
                            else
                            {
                                UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?TabID=" + p.LoginTabId);
                            }
                        }
                        else
                        {
                            if (app.Request.Url.Query != "")
                            {
                                UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?portalid=" + portalId + "&ctl=login&" + app.Request.Url.Query.TrimStart("?".ToCharArray()));
                            }
                            else
                            {
                                UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?portalid=" + portalId + "&ctl=login");
                            }
                        }
                        return;
                    }

                    if (_currentAlias == "/register" + registerExtension)
                    {
                        if (app.Request.Url.Query != "")
                        {
                            UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?portalid=" + portalId + "&ctl=Register&" + app.Request.Url.Query.TrimStart("?".ToCharArray()));
                        }
                        else
                        {
                            UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?portalid=" + portalId + "&ctl=Register");
                        }
                        return;
                    }
                    if (_currentAlias == "/terms" + _mSettings.PageExtension)
                    {
                        if (app.Request.Url.Query != "")
                        {
                            UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?portalid=" + portalId + "&ctl=Terms&" + app.Request.Url.Query.TrimStart("?".ToCharArray()));
                        }
                        else
                        {
                            UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?portalid=" + portalId + "&ctl=Terms");
                        }
                        return;
                    }
                    if (_currentAlias == "/privacy" + _mSettings.PageExtension)
                    {
                        if (app.Request.Url.Query != "")
                        {
                            UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?portalid=" + portalId + "&ctl=Privacy&" + app.Request.Url.Query.TrimStart("?".ToCharArray()));
                        }
                        else
                        {
                            UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?portalid=" + portalId + "&ctl=Privacy");
                        }
                        return;
                    }

                    //lets look at corresponding tab, if tab exists then correct URL comes from database
                    _currentAlias = _currentAlias.Replace("/", "//");
                    _currentAlias = _currentAlias.Replace(".aspx", "");
                    TabController tabController = new TabController();
                    TabCollection  tempTabs = _currentAlias.StartsWith("//host") == false ? tabController.GetTabsByPortal(portalId) : tabController.GetTabsByPortal(Null.NullInteger);
                    foreach (var kvp in tempTabs)
                    {
                        if (kvp.Value.IsDeleted == false & kvp.Value.TabPath.ToLower() == _currentAlias)
                        {
                            //If Tab found
                            if (app.Request.Url.Query != "")
                            {
                                UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?portalid=" + portalId + "&" + app.Request.Url.Query.TrimStart("?".ToCharArray()));
                            }
                            else
                            {
                                // Without a query, a status-200 rule for the tab sends a 301 to
                                // its URL on the alias found earlier. Otherwise the request is
                                // rewritten to the tab id.
                                RedirectRulesInfo redirect200 = redirectRulesController.GetByTabId_Status200(kvp.Value.TabID);

                                if (redirect200 != null)
                                {
                                    // return new 200
                                    string refNew = redirect200.Url;
                                    response.Status = "301 Moved Permanently";
                                    response.AppendHeader("X-Redirect-Reason", "Requested");
                                    response.AddHeader("Location", refNew);

                                    app.Context.Response.RedirectLocation = new Uri(app.Request.Url.Scheme + "://" + portalAlias + refNew).ToString();
                                    app.Context.Response.StatusCode = 301;
                                    redirected = true;
                                    app.Context.Response.End();
                                    return;
                                }
                                UrlRewriter.RewriteUrl(app.Context, "~/Default.aspx?TabID=" + kvp.Value.TabID);
                            }
                            return;
                        }
                    }
                }

                // Reached when nothing above matched. The 404 page is served unless the path and
                // query match ExcludeFileExtensions or Enable404Redirect is off.
                var _call404 = !Regex.IsMatch(app.Request.Url.PathAndQuery, _mSettings.ExcludeFileExtensions, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (_call404 && _mSettings.Enable404Redirect)
                {
                    // final when url is not found
                    get404Page(app, _mSettings.ModuleTabID, _mSettings.PortalId, _mSettings.ReplaceSpaceWithChar, _mSettings.RightToLeftLanguage);
                }
            }
            #endregion
        }
        #region IHttpModule Members

        /// <summary>
        /// The fixed name under which this module identifies itself.
        /// </summary>
        public string ModuleName
        {
            get
            {
                return "ZalneLix.SEO.URLProvider";
            }
        }

        /// <summary>
        /// BeginRequest performs the rewriting. PostRequestHandlerExecute rebuilds tabs after the
        /// page has run. PostReleaseRequestState installs output filters after session state is
        /// released and before the response is sent. _mSettings is built from the provider named as
        /// default in the configuration.
        /// </summary>
        void IHttpModule.Init(HttpApplication application)
        {
            application.PostReleaseRequestState += new EventHandler(context_ReleaseRequestState);
            application.BeginRequest += new EventHandler(OnBeginRequest);
            application.PostRequestHandlerExecute += new EventHandler(application_PostRequestHandlerExecute);

            DotNetNuke.Framework.Providers.Provider objProvider = (DotNetNuke.Framework.Providers.Provider)this._providerConfiguration.Providers[this._providerConfiguration.DefaultProvider];
            _mSettings = new DNNFriendlyUrl(objProvider);

            KeepAliveController KeepAliveCtrl = new KeepAliveController();
            KeepAliveCtrl.AddKeepAliveToCache();


            bool boolHide = WebConfigController.IsCompilationBatchattributeAdded();

        }


        /// <summary>
        /// Only robots.txt gets a filter when the handler is not a Page, and only once a portal is
        /// known. For page requests of a known portal not excluded by DoNotRewrite, each filter is
        /// built around the current Response.Filter: meta robots for noindexed tabs, link
        /// rewriting, CDN, plugin link replacement, and the evaluation notice.
        /// </summary>
        private void context_ReleaseRequestState(object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            HttpRequest request = app.Request;
            string path = app.Request.Url.LocalPath;
            string extension = System.IO.Path.GetExtension(path).ToLower();
            if (app == null || !(app.Context.CurrentHandler is System.Web.UI.Page))
            {
                if (_mSettings.PortalId != -1 & _mSettings.ReplaceRobotstxtFile && Regex.IsMatch(request.FilePath, "robots.txt"))
                {
                    app.Response.Filter = new ZalneLix.SEO.URLProvider.Utils.Robots.RobotsReplace(app.Response.Filter, _mSettings.PortalId);
                }
                return;
            }
            if (_mSettings.PortalId != -1)
            {
                string requestUrl = app.Request.Url.AbsoluteUri;
                if (Regex.IsMatch(requestUrl, _mSettings.DoNotRewrite, RegexOptions.IgnoreCase))
                {
                    return;
                }

                int currentTabId = -1;
                // A missing or non-numeric tabid becomes Null.NullInteger, so no noindex filter is
                // added.
                if (!int.TryParse(request.QueryString["tabid"], out currentTabId))
                {
                    currentTabId = Null.NullInteger;
                }

                if (currentTabId != -1 && CacheNoindexTabs.IsTabNoindexed(currentTabId))
                {
                    app.Response.Filter = new ZalneLix.SEO.URLProvider.Utils.LinkClick.ReplaceMetaRobots(app.Response.Filter, _mSettings.PortalId);
                }

                string querystringParams = request.QueryString.ToString();
                // rewriteLinks ends up true, so only EnableRewriteLinkClick decides whether link
                // rewriting is added.
                bool rewriteLinks = false;
                rewriteLinks = true;
                if (_mSettings.EnableRewriteLinkClick && rewriteLinks)
                {
                    app.Response.Filter = new ZalneLix.SEO.URLProvider.Utils.LinkClick.ReplaceLCEx(app.Response.Filter, _mSettings.PortalId, _mSettings.ReplaceSpaceWithChar, _mSettings.PageExtension, _mSettings.RightToLeftLanguage, _mSettings.EncodeNationalCharacters, _mSettings.CapitalsURLToSmallLetters, _mSettings.LocalizationSelect);
                }

                if (_mSettings.EnableCDN)
                {
                    app.Response.Filter = new ZalneLix.SEO.URLProvider.Utils.CDN.CDNFilter(app.Response.Filter, _mSettings.PortalId);
                }
                
                // Plugin link replacement is skipped for Telerik resource paths and for any URL
                // containing "ctl".
                if (!Regex.IsMatch(request.FilePath, "/telerik/", RegexOptions.IgnoreCase) &
                    !Regex.IsMatch(request.FilePath, "/TelerikWebUI/", RegexOptions.IgnoreCase) & 
                    !Regex.IsMatch(requestUrl, "ctl", RegexOptions.IgnoreCase))
                {
                    app.Response.Filter = new ZalneLix.SEO.URLProvider.Utils.LinkClick.PluginLinkReplace(app.Response.Filter, _mSettings.PortalId, _mSettings.ReplaceSpaceWithChar, _mSettings.PageExtension, _mSettings.RightToLeftLanguage, _mSettings.EncodeNationalCharacters);
                }

                // The alias comes from the URL, is replaced by the tab's own alias when there is
                // one, and then by the preferred status-200 alias. In this method it is used only
                // for the domain registration check.
                string portalAlias = UtilsConfig.ReturnAliasFromUrl(requestUrl, request.Url.Scheme, true);
                //try get conditional portalalias, regardless of language, based on alias path
                if (currentTabId != -1)
                {
                    string _condAlias = UtilsConfig.ReturnPortalAliasByTabId(currentTabId).ToLower();
                    if (!string.IsNullOrEmpty(_condAlias))
                    {
                        portalAlias = _condAlias;
                    }
                }
                if (_mSettings.EnableFriendlyURLs)
                {
                    string _ConditionalAlias = UtilsConfig.ReturnDomainRedirect200(_mSettings.PortalId, portalAlias);
                    if (!string.IsNullOrEmpty(_ConditionalAlias))
                    {
                        if (_ConditionalAlias.ToLower() != portalAlias.ToLower())
                        {
                            portalAlias = _ConditionalAlias;
                        }
                    }
                    // The evaluation filter is added only when the alias is not registered and the
                    // evaluation for the host has expired.
                    if (!ZalneLix.SEO.URLProvider.Utils.Licensing.LicenseTools.IsDomainRegistered(portalAlias) && ZalneLix.SEO.URLProvider.Utils.Licensing.LicenseTools.IsEvaluationExpired(app.Request.Url.Host))
                    {
                        app.Response.Filter = new ZalneLix.SEO.URLProvider.Utils.Licensing.EvaluationFilterInfo(app.Response.Filter);
                    }
                }

            }
        }

        /// <summary>
        /// Runs first for every request. It skips static resources, rejects traversal paths with
        /// 404, and skips installer and captcha pages. It then calls rewriteUrl and, unless that
        /// redirected, resolves the portal and stores its PortalSettings in Context.Items.
        /// Alias-mapping, tab permanent-redirect and SSL redirects are applied, and queued
        /// first-request events are processed.
        /// </summary>
        public void OnBeginRequest(Object s, EventArgs e)
        {
            HttpApplication application = (HttpApplication)s;
            HttpServerUtility server = application.Server;
            HttpRequest request = application.Request;
            HttpResponse response = application.Response;
            string originalUrl = application.Request.Url.AbsoluteUri;

            //skip most images
            if (request.Url.LocalPath.ToLower().EndsWith("scriptresource.axd", StringComparison.InvariantCultureIgnoreCase) ||
                        request.Url.LocalPath.ToLower().EndsWith("webresource.axd", StringComparison.InvariantCultureIgnoreCase) ||
                        request.Url.LocalPath.ToLower().EndsWith("gif", StringComparison.InvariantCultureIgnoreCase) ||
                        request.Url.LocalPath.ToLower().EndsWith("ico", StringComparison.InvariantCultureIgnoreCase) ||
                        request.Url.LocalPath.ToLower().EndsWith("jpg", StringComparison.InvariantCultureIgnoreCase) ||
                        request.Url.LocalPath.ToLower().EndsWith("jpeg", StringComparison.InvariantCultureIgnoreCase) ||
                        request.Url.LocalPath.ToLower().EndsWith("png", StringComparison.InvariantCultureIgnoreCase) ||
                        request.Url.LocalPath.ToLower().EndsWith("css", StringComparison.InvariantCultureIgnoreCase) ||
                        request.Url.LocalPath.ToLower().EndsWith("js", StringComparison.InvariantCultureIgnoreCase) ||
                        request.Url.LocalPath.ToLower().EndsWith("zip", StringComparison.InvariantCultureIgnoreCase)
                        )
            {
                return;
            }
        
            // DNN's own application initialization runs before any of the DNN lookups below.
            DotNetNuke.Common.Initialize.Init(application);

            string FilePath = request.Url.AbsolutePath;

            // The raw URL is decoded twice, so double-encoded dots are caught as well. For
            // example, "/a/%252e%252e/b" becomes "/a/%2e%2e/b" and then "/a/../b", which matches
            // the "/../" pattern with either kind of slash and ends in a 404.
            string sanitizedPath = server.UrlDecode(server.UrlDecode(request.RawUrl));
            if ((System.Text.RegularExpressions.Regex.Match(FilePath, "[\\\\/]\\.\\.[\\\\/]").Success | System.Text.RegularExpressions.Regex.Match(sanitizedPath, "[\\\\/]\\.\\.[\\\\/]").Success))
            {
                throw new System.Web.HttpException((int)System.Net.HttpStatusCode.NotFound, "Not Found");
            }
            try
            {
                // A backslash in the path, or a physical path that differs from its canonical full
                // path, gives a 404. Other exceptions, such as GetFullPath rejecting the path, are
                // swallowed, and the request goes on.
                if (request.Path.IndexOf('\\') >= 0 | System.IO.Path.GetFullPath(request.PhysicalPath) != request.PhysicalPath)
                {
                    throw new System.Web.HttpException((int)System.Net.HttpStatusCode.NotFound, "Not Found");
                }

            }
            catch (System.Web.HttpException)
            {
                throw;
            }
            catch (Exception)
            {
            }
            
            if (request.Url.LocalPath.ToLower().EndsWith("install.aspx", StringComparison.InvariantCultureIgnoreCase) ||
                request.Url.LocalPath.ToLower().EndsWith("installwizard.aspx", StringComparison.InvariantCultureIgnoreCase) ||
                request.Url.LocalPath.ToLower().EndsWith("captcha.aspx", StringComparison.InvariantCultureIgnoreCase) ||
                request.Url.LocalPath.ToLower().Contains("HtmlEditorProviders"))
            {
                return;
            }

            bool redirected = false;

            rewriteUrl(application, ref redirected);

            // Once rewriteUrl has redirected or deliberately left the request alone, the portal
            // setup below is skipped.
            if (redirected == true)
            {
                //Redirected URL
                return;
            }

           #region "Viewstate"
            // Viewstate filters wrap both the request and the response when the portal has them
            // enabled, the path is not excluded, and the path contains no ".axd". PortalId here is
            // whatever rewriteUrl or an earlier request left in _mSettings.
            if (_mSettings.PortalId != -1 && ViewStateConfiguration.IsViewStateEnabledForPortal(_mSettings.PortalId) & 
                !ViewStateConfiguration.IsUrlExcluded(_mSettings.PortalId, FilePath) && !isNotAllowedExtension())
            {
                System.Web.HttpContext.Current.Request.Filter = new ViewStatePageRequestStream(System.Web.HttpContext.Current.Request.Filter, _mSettings.PortalId);
                System.Web.HttpContext.Current.Response.Filter = new ViewStatePageResponseStream(System.Web.HttpContext.Current.Response.Filter, _mSettings.PortalId);
            }
           #endregion

            
            int tabId;
            int portalId;
            string portalAlias = null;
            string domain = null;
            string redirectPath;
            PortalAliasInfo pai = null;

            //  when the querystring has params that have dots in them, it errors

            try
            {
                // A missing or non-numeric value becomes Null.NullInteger, which the checks below
                // treat as -1.
                if (!int.TryParse(request.QueryString["tabid"], out tabId))
                {
                    tabId = Null.NullInteger;
                }

                if (!int.TryParse(request.QueryString["portalid"], out portalId))
                {
                    portalId = Null.NullInteger;
                }
            }
            catch (Exception)
            {
                throw new System.Web.HttpException((int)System.Net.HttpStatusCode.NotFound, "Not Found");
            }

            try
            {
                domain = Globals.GetDomainName(request, true); // parses http(s)://(www.)?domain.com:Port/dir/page.aspx into domain.com:Port
                // An alias passed in the query is used only if it is a known alias. The port is
                // removed from it unless port numbers are in use. A known alias that does not
                // contain the current domain triggers a redirect to that alias's domain.
                if (request.QueryString["alias"] != null)
                {
                    // maybe the alias has been passed in the url
                    string alias = request.QueryString["alias"];

                    if (!Globals.UsePortNumber())
                    {
                        // don't remove port number if specified
                        alias = alias.Replace(":" + request.Url.Port.ToString(), "");
                    }
                    if (PortalAliasController.GetPortalAliasInfo(alias) != null)
                    {
                        // and it's valid
                        if (alias.IndexOf(domain, StringComparison.OrdinalIgnoreCase) == -1) // because of case insensitive nature of the databse lookup
                        {
                            // invalid domain name (domain.com3 for example)
                            response.Redirect(Globals.GetPortalDomainName(alias, request, true), true);
                        }
                        else
                        {
                            portalAlias = alias;
                        }
                    }
                }

                // An explicit portalid leads to the alias of that portal on the current domain.
                if (portalAlias == null & portalId != -1)
                {
                    portalAlias = PortalAliasController.GetPortalAliasByPortal(portalId, domain);
                }

                // An explicit tabid leads to the tab's alias. Failing that, the domain's own alias
                // is used. If the tab does not exist, the 404 page is tried first; otherwise the
                // browser is redirected to the alias, with any "*." wildcard removed and the
                // scheme kept.
                if (portalAlias == null & tabId != -1)
                {
                    // alias null means either no portal scoping passed or there was an invalid one

                    TabController controller = new TabController();
                    TabInfo tab = controller.GetTab(tabId);

                    portalAlias = PortalAliasController.GetPortalAliasByTab(tabId, domain);
                    if (portalAlias == null | String.IsNullOrEmpty(portalAlias))
                    {
                        pai = PortalAliasController.GetPortalAliasInfo(domain);
                        if (pai != null)
                        {
                            if (tab == null)
                            {
                                _mSettings.PortalId = pai.PortalID;
                                bool _call404 =  !Regex.IsMatch(application.Request.Url.PathAndQuery, _mSettings.ExcludeFileExtensions, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                if (_call404 && _mSettings.Enable404Redirect)
                                {
                                    // final when url is not found
                                    get404Page(application, _mSettings.ModuleTabID, _mSettings.PortalId, _mSettings.ReplaceSpaceWithChar, _mSettings.RightToLeftLanguage);
                                    return;
                                }
                            }

                            if (application.Request.Url.AbsoluteUri.ToLower().StartsWith("https://"))
                            {
                                redirectPath = "https://" + pai.HTTPAlias.Replace("*.", "");
                            }
                            else
                            {
                                redirectPath = "http://" + pai.HTTPAlias.Replace("*.", "");
                            }
                            // The path and query are appended only when the alias does not contain
                            // the current domain.
                            if (redirectPath.ToLower().IndexOf(domain.ToLower()) == -1)
                            {
                                //Append other elements in the URL if the host name is different
                                redirectPath = redirectPath + application.Request.Url.PathAndQuery;
                            }
                            response.Redirect(redirectPath, true);
                        }
                    }
                }


                // no matter what we have there may still not be a valid portal alias at this point
                if (portalAlias == null | String.IsNullOrEmpty(portalAlias))
                {
                    // With nothing better found, the request's domain itself is treated as the
                    // alias.
                    portalAlias = domain;
                }




                //Most URLs are home.aspx?PortalId=0  However, if the HostHeader isn't set OR it is a host level request
                //  then we need to see if we need to re-write the URL to home.aspx?PortalId=0
#pragma warning disable 612,618
                pai = PortalAliasController.GetPortalAliasInfo(portalAlias);
#pragma warning restore 612,618
                
                // A known alias decides the portal, overriding any portalid in the query.
                if (pai != null)
                {
                    portalId = pai.PortalID;
                }

                // An unknown portal is handled only for default.aspx. When a single portal exists
                // and PortalAliasMapping is not "NONE", the domain is registered as an alias of
                // the host portal and the browser is redirected to the same URL, so the next
                // request resolves. Otherwise portalId stays -1 and the request ends on the 404
                // error page.
                if (portalId == -1)
                {
                    if (request.Url.LocalPath.ToLower().EndsWith("default.aspx", StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        return; // only run for default.aspx requests
                    }
                    if (UtilsConfig.GetPortals().Count == 1 && (PortalController.GetPortalSetting("PortalAliasMapping", Host.HostPortalID, "NONE").ToUpperInvariant()!="NONE"))
                    {
                        PortalAliasController pac = new PortalAliasController();
                        portalId = Host.HostPortalID;
                        if (portalId > Null.NullInteger) // use the host portal
                        {
                            pai = new PortalAliasInfo();
                            pai.PortalID = portalId;
                            pai.HTTPAlias = portalAlias;
                            pac.AddPortalAlias(pai);
                            if (request.Url.AbsoluteUri.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase)) // we dont want to stay on SSL if it was original requested
                            {
                                redirectPath = "https://" + pai.HTTPAlias.Replace("*.", "");
                            }
                            else
                            {
                                redirectPath = "http://" + pai.HTTPAlias.Replace("*.", "");
                            }
                            response.Redirect(request.Url.ToString(), true);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Response.Redirect with endResponse true raises ThreadAbortException. It is
                // rethrown so that redirects made inside the try are not turned into the 500 error
                // page below.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure transfers to ErrorPage.aspx with status 500 and the
                // URL-encoded message.
                redirectPath = "~/ErrorPage.aspx?status=500&error=" + server.UrlEncode(ex.Message);
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Server.Transfer(redirectPath);
            }

            #region "Step 4"
            if (portalId != -1)
            {
                // Records the resolved portal and stores a PortalSettings for the active tab and
                // alias under "PortalSettings" in the request items.
                _mSettings.PortalId = portalId;
                var portalSettings = new PortalSettings(tabId, pai);
                application.Context.Items.Add("PortalSettings", portalSettings);
                // In Redirect mapping mode, a non-default alias gets a 301 status and a Location
                // header pointing to the default alias. Only the status and header are set here;
                // the request is not ended.
                if ((portalSettings.PortalAliasMappingMode == PortalSettings.PortalAliasMapping.Redirect) && !String.IsNullOrEmpty(portalSettings.DefaultPortalAlias)
                    && pai.HTTPAlias != portalSettings.DefaultPortalAlias)
                {
                    response.StatusCode = 301;
                    response.AppendHeader("Location", Globals.AddHTTP(portalSettings.DefaultPortalAlias));
                }

                //PermanentRedirect
                var propInfo = portalSettings.ActiveTab.GetType().GetProperty("PermanentRedirect");

                if ((propInfo != null) 
                    && !(string.IsNullOrEmpty(portalSettings.ActiveTab.Url)) && HttpContext.Current.Request.QueryString["ctl"] == null && HttpContext.Current.Request.QueryString["fileticket"] == null)
                {
                    string fullURL = portalSettings.ActiveTab.FullUrl;
                    //PermanentRedirect
                    if (System.Convert.ToBoolean(propInfo.GetValue(portalSettings.ActiveTab, null)))
                    {
                        HttpContext.Current.Response.StatusCode = 301;
                        HttpContext.Current.Response.AppendHeader("Location", fullURL);
                    }
                    else
                    {
                        HttpContext.Current.Response.Redirect(fullURL, true);
                    }
                }

                // switch between secure and standard urls
                if (request.Url.AbsolutePath.ToLower().EndsWith(".aspx", StringComparison.InvariantCultureIgnoreCase))
                {
                    redirectPath = "";
                    if (PortalController.GetPortalSetting("SSLEnabled", portalId, "False") == "True" && portalSettings.ActiveTab.IsSecure & !request.IsSecureConnection)
                    {
                        redirectPath = originalUrl.Replace("http://", "https://");
                        redirectPath = formatDomain(redirectPath, PortalController.GetPortalSetting("STDURL", portalId, ""), PortalController.GetPortalSetting("SSLURL", portalId, ""));
                    }
                    if (PortalController.GetPortalSetting("SSLEnforced", portalId, "False") == "True" && !portalSettings.ActiveTab.IsSecure & request.IsSecureConnection && request.QueryString["ssl"] == null)
                    {
                        redirectPath = originalUrl.Replace("https://", "http://");
                        redirectPath = formatDomain(redirectPath, PortalController.GetPortalSetting("SSLURL", portalId, ""), PortalController.GetPortalSetting("STDURL", portalId, ""));
                    }
                    if (redirectPath != "")
                    {
                        if (redirectPath.ToLower().StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            response.Redirect(redirectPath, true);
                        }
                        else
                        {
                            // The move to http is done with a zero-second Refresh header on an
                            // otherwise empty page, and the response is then ended.
                            response.Clear();
                            response.AddHeader("Refresh", "0;URL=" + redirectPath);
                            response.Write("<html><head><title></title>");
                            response.Write("<!-- <script language=\"javascript\">window.location.replace(\"" + redirectPath + "\")</script> -->");
                            response.Write("</head><body></body></html>");
                            response.End();
                        }
                    }
                }
            }
            else
            {
                // No portal could be resolved, so the request is transferred to ErrorPage.aspx
                // with status 404 and the domain.
                redirectPath = "~/ErrorPage.aspx?status=404&error=" + domain;
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Server.Transfer(redirectPath);
            }
            #endregion

            // The FirstRequest flag is removed before the queued "Application_Start_FirstRequest"
            // events are processed, so they run once for this request.
            if (application.Context.Items["FirstRequest"] != null)
            {
                application.Context.Items.Remove("FirstRequest");
                DotNetNuke.Services.EventQueue.EventQueueController.ProcessMessages("Application_Start_FirstRequest");
            }

        }

        void IHttpModule.Dispose()
        {
        }

        /// <summary>
        /// Looks up a portal id for a domain: first the whole string as an alias, then one
        /// substring of it when it contains a slash after the first character. It returns 0 for
        /// empty input, for no match, and for any exception.
        /// </summary>
        private int getPortalId(string domainName)
        {
            //returns the correct portalid

            if (string.IsNullOrEmpty(domainName))
            {
                return 0;
            }

            #region "Portal Alias"
            string alias;
            try
            {
                if ((PortalAliasController.GetPortalAliasInfo(domainName) != null))
                {
                    return PortalAliasController.GetPortalAliasInfo(domainName).PortalID;
                }
                if (domainName.LastIndexOf("/") > 0)
                {
                    alias = domainName.Substring(1, domainName.LastIndexOf("/"));
                    if ((PortalAliasController.GetPortalAliasInfo(alias) != null))
                    {
                        return PortalAliasController.GetPortalAliasInfo(alias).PortalID;
                    }
                    return 0;
                }
                return 0;

            }
            catch
            {
                return 0;
            }
            #endregion

        }
        #endregion

        /// <summary>
        /// Returns pUrlParams without the parameters that already occur in pUrl. Each one is
        /// removed in its "&amp;param" form and, if still present, in its "?param" form. Matching
        /// is a case-insensitive substring test on the escaped text. For example, pUrl
        /// "Default.aspx?TabId=12" with "?TabId=12&amp;x=1" leaves "&amp;x=1".
        /// </summary>
        public static string ReplaceUrlParams(string pUrl, string pUrlParams, bool pReplaceSortFieldParam)
        {
            string _result = pUrlParams;
            string[] parametres = pUrlParams.Replace("?", "").Split(Convert.ToChar("&"));
            foreach (string param in parametres)
            {
                if (param != "")
                {
                    string escapedParam = Regex.Escape(param);
                    if (Regex.IsMatch(pUrl, escapedParam, RegexOptions.IgnoreCase))
                    {
                        _result = Regex.Replace(_result, "&" + escapedParam, "", RegexOptions.IgnoreCase);
                        if (Regex.IsMatch(_result, escapedParam, RegexOptions.IgnoreCase))
                        {
                            _result = Regex.Replace(_result, @"\?" + escapedParam, "", RegexOptions.IgnoreCase);
                        }
                    }
                }
            }

            return _result;
        }
        /// <summary>
        /// Replace LanguageParameter from SendTo in the UrlRewrite. 
        /// </summary>
        /// <param name="pSendTo"></param>
        /// <param name="pParam"></param>
        /// <returns></returns>
        public static string ReplaceUrlLanguageParam(string pSendTo, string pParam)
        {
            // The parameter is first removed where it starts the query, then where it follows "&".
            // Removing a leading "?param" leaves the next parameter starting with "&", which
            // rewriteUrl turns back into "?".
            string sendTo = pSendTo;
            string escapedParam = Regex.Escape(pParam);


            if (Regex.IsMatch(sendTo, escapedParam, RegexOptions.IgnoreCase))
            {
                sendTo = Regex.Replace(sendTo, @"\?" + escapedParam, "", RegexOptions.IgnoreCase);
            }
            if (Regex.IsMatch(sendTo, escapedParam, RegexOptions.IgnoreCase))
            {
                sendTo = Regex.Replace(sendTo, @"\&" + escapedParam, "", RegexOptions.IgnoreCase);
            }
            return sendTo;
        }

        // ---------------------------------------------
        // Private Methods
        // -----------------------------------------------
        private string returnAliasFromUrl(string inputUrl)
        {
            string returnAlias = "";
            var pathData = inputUrl.Split(Convert.ToChar("/"));

            PortalAliasInfo pai = null;
            PortalAliasInfo pai2 = null;

            if (pathData.Length > 0)
            {
                foreach (string piece in pathData)
                {
                    if (returnAlias == "")
                    {
                        returnAlias = piece;
                    }
                    else
                    {
                        returnAlias = returnAlias + "/" + piece;
                    }
                    if (pai == null)
                    {
                        pai = PortalAliasController.GetPortalAliasInfo(returnAlias);
                    }
                    else
                    {
                        pai2 = PortalAliasController.GetPortalAliasInfo(returnAlias);
                        if (pai2 == null)
                        {
                            returnAlias = returnAlias.Replace("/" + piece, "");
                            break;
                        }
                        pai = pai2;
                        break;
                    }

                }
            }
            return returnAlias;
        }

        /// <summary>
        /// True for any request path containing ".axd"; viewstate filtering is skipped for such
        /// paths.
        /// </summary>
        private bool isNotAllowedExtension()
        {
            if (HttpContext.Current.Request.Path.Contains(".axd"))
            {
                _isNotAllowed = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs after the page handler. A referrer URL containing "tab" is taken as a sign that
        /// tabs may have changed, and queued tabs are rebuilt if the data layer reports a rebuild
        /// is pending.
        /// </summary>
        private void application_PostRequestHandlerExecute(object sender, EventArgs e)
        {
            if (System.Web.HttpContext.Current.Request.UrlReferrer != null && System.Web.HttpContext.Current.Request.UrlReferrer.ToString().ToLower().Contains("tab"))
            {
                if (DataProvider.Instance().ZalneLix_SEOUP_Update_RebuildCache())
                {
                    rebuildModifiedTabs();
                }
            }
        }

        /// <summary>
        /// Parses the query of a lower-cased URL into a dictionary. This works only when the URL
        /// contains exactly one "?". Pairs without exactly one "=" are ignored, and a repeated key
        /// keeps its last value.
        /// </summary>
        private Dictionary<string, string> GetQueryStringDictionary(string path)
        {
            string[] parts = path.ToLowerInvariant().Split('?');
            var ret = new Dictionary<string, string>();
            if (parts.Length == 2)
            {
                string[] keyPairs = parts[1].Split('&');

                foreach (string keyPair in keyPairs)
                {
                    string[] items = keyPair.Split('=');
                    if (items.Length == 2)
                    {
                        ret[items[0]] = items[1];
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Loads the whole queue of tabs to rebuild into a table before the loop, so deleting queue
        /// rows while iterating does not touch an open reader. The module cache is cleared once if
        /// any rows exist. Each tab's subtree is then regenerated for _mSettings.PortalId and
        /// removed from the queue.
        /// </summary>
        private void rebuildModifiedTabs()
        {
            IDataReader tabsToRebuildReader = DataProvider.Instance().ZalneLix_SEOUP_TabsToRebuildGetAll();
            DataTable tabsToRebuildTable = Globals.ConvertDataReaderToDataTable(tabsToRebuildReader);
            if (tabsToRebuildTable.Rows.Count > 0)
            {
                TabUtils.RemoveCacheModuleItems();
            }
            foreach (DataRow tabToRebuildRow in tabsToRebuildTable.Rows)
            {
                TabUtils.ReGenerateSubTabs(Convert.ToInt32(tabToRebuildRow["TabId"]), _mSettings.PortalId, true);
                DataProvider.Instance().ZalneLix_SEOUP_TabsToRebuildDelete(Convert.ToInt32(tabToRebuildRow["TabId"]));
            }
        }

        /// <summary>
        /// Writes a HOST_ALERT entry to the DNN event log, carrying the message as a single
        /// property.
        /// </summary>
        private void TESTLOG(string pInputMsg)
        {
            var logger = new DotNetNuke.Services.Log.EventLog.EventLogController();
            DotNetNuke.Services.Log.EventLog.LogInfo _logMessage = new DotNetNuke.Services.Log.EventLog.LogInfo() { LogTypeKey = "HOST_ALERT"};
            _logMessage.AddProperty("ZalneLix.SEO.URLProvider.TESTMessage", pInputMsg);
            logger.AddLog(_logMessage);
        }

        #region DNN 5.x
        /// <summary>
        /// Hands the browser-language lookup to LocalizeExtensionTools. An empty result makes
        /// get404Page fall back to the portal's default language.
        /// </summary>
        private string getLanguageCodeFromBrowserLanguages(HttpRequest request)
        {
            return ZalneLix.SEO.URLProvider.Utils.LocalExtens.LocalizeExtensionTools.Instance.GetLanguageCodeFromBrowserLanguages(request);
        }
        #endregion

    }
}
