using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Exceptions;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils.Tabs;

namespace ZalneLix.SEO.URLProvider.Utils.LinkClick
{
    /// <summary>
    /// Response filter that replaces DNN's LinkClick.aspx links in the page by the address they
    /// lead to:
    /// - file links (link=FileID=n): the file's own URL under the portal's
    ///   home folder, the file found through ZalneLix_SEOUP_LinkClickMediaGetFilePath;
    /// - page links (link=&lt;tabid&gt;): the page's friendly path, made as the provider makes it
    ///   (tab path with the replace character, page extension, lowercase when set);
    /// - URL links (link=http://...): the URL itself.
    /// Links that cannot be resolved keep their LinkClick form.
    /// </summary>
    public class ReplaceLCEx : ResponseFilter
    {
        private static readonly Regex _linkClickRegex = new Regex(@"\b(?<attr>href|src)\s*=\s*(?<q>[""'])(?<url>[^""']*?linkclick\.aspx\?[^""']*)\k<q>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private const string _cachePrefix = "ZalneLix_SEOUP_LinkClickFilePath_";
        private const int _cacheMinutes = 20;

        private readonly int _portalId;
        private readonly string _replaceChar;
        private readonly string _pageExtension;
        private readonly bool _rightToLeftLanguage;
        private readonly bool _encodeNationalChars;
        private readonly bool _lowercase;
        private readonly LocalizationSelector _localizationSelector;
        private readonly string _locale;
        private readonly Dictionary<string, string> _resolvedLinks = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ReplaceLCEx(Stream responseStream, int portalId, string replaceChar, string pageExtension, bool rightToLeftLanguage, bool encodeNationalChars, bool lowercase, LocalizationSelector localizationSelector)
            : base(responseStream)
        {
            _portalId = portalId;
            _replaceChar = replaceChar;
            _pageExtension = pageExtension;
            _rightToLeftLanguage = rightToLeftLanguage;
            _encodeNationalChars = encodeNationalChars;
            _lowercase = lowercase;
            _localizationSelector = localizationSelector;
            // the language the page was rendered in names the linked pages
            _locale = Thread.CurrentThread.CurrentCulture.Name;
        }

        protected override string Transform(string content)
        {
            return _linkClickRegex.Replace(content, new MatchEvaluator(replaceLink));
        }

        private string replaceLink(Match link)
        {
            string url = HttpUtility.HtmlDecode(link.Groups["url"].Value);
            string newUrl;
            if (!_resolvedLinks.TryGetValue(url, out newUrl))
            {
                try
                {
                    newUrl = resolveLink(url);
                }
                catch (Exception ex)
                {
                    // a link that cannot be resolved must not break the page
                    Exceptions.LogException(ex);
                    newUrl = null;
                }
                _resolvedLinks[url] = newUrl;
            }
            if (string.IsNullOrEmpty(newUrl))
            {
                return link.Value;
            }
            string quote = link.Groups["q"].Value;
            return link.Groups["attr"].Value + "=" + quote + HttpUtility.HtmlAttributeEncode(newUrl) + quote;
        }

        #region Resolving

        /// <summary>
        /// Returns the address behind a LinkClick link, or null to keep the link.
        /// </summary>
        private string resolveLink(string url)
        {
            Dictionary<string, string> parameters = returnQueryParameters(url);

            int tabId = returnInt(parameters, "tabid");
            int moduleId = returnInt(parameters, "mid");

            string linkValue = null;
            if (parameters.ContainsKey("link"))
            {
                linkValue = parameters["link"];
            }
            if (string.IsNullOrEmpty(linkValue))
            {
                return null;
            }

            // the link types of DNN's Url control: file, page, member or plain URL
            if (linkValue.StartsWith("FileID=", StringComparison.OrdinalIgnoreCase))
            {
                return returnFileUrl(tabId, moduleId, linkValue);
            }
            if (linkValue.StartsWith("UserID=", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            int linkTabId;
            if (int.TryParse(linkValue, out linkTabId))
            {
                return returnTabUrl(linkTabId);
            }
            if (linkValue.IndexOf("://", StringComparison.Ordinal) != -1 || linkValue.StartsWith("/"))
            {
                return linkValue;
            }
            return null;
        }

        /// <summary>
        /// The file's URL: the portal's home folder plus the path the procedure returns for the
        /// file (folder and file name, relative to the home folder). The path is not lowercased,
        /// since it names a real file.
        /// </summary>
        private string returnFileUrl(int tabId, int moduleId, string file)
        {
            string cacheKey = _cachePrefix + _portalId + "_" + tabId + "_" + moduleId + "_" + file.ToLowerInvariant();
            string filePath = (string)HttpRuntime.Cache[cacheKey];
            if (filePath == null)
            {
                filePath = DataProvider.Instance().ZalneLix_SEOUP_LinkClickMediaGetFilePath(tabId, moduleId, file, _portalId);
                if (filePath == null)
                {
                    filePath = string.Empty;
                }
                HttpRuntime.Cache.Insert(cacheKey, filePath, null, DateTime.Now.AddMinutes(_cacheMinutes), System.Web.Caching.Cache.NoSlidingExpiration);
            }
            if (filePath == string.Empty)
            {
                return null;
            }

            PortalInfo portal = new PortalController().GetPortal(_portalId);
            if (portal == null)
            {
                return null;
            }
            string homeDirectory = portal.HomeDirectory.Replace("\\", "/").Trim('/');
            filePath = filePath.Replace("\\", "/").TrimStart('/');
            return Globals.ApplicationPath + "/" + homeDirectory + "/" + HttpUtility.UrlPathEncode(filePath);
        }

        /// <summary>
        /// The page's path as the provider builds it for a page without a rule, e.g.
        /// "/Products/Shoes.aspx".
        /// </summary>
        private string returnTabUrl(int tabId)
        {
            TabInfo tab = TabUtils.GetTab(tabId, _portalId);
            if (tab == null || tab.IsDeleted)
            {
                return null;
            }
            string locale = string.IsNullOrEmpty(tab.CultureCode) ? _locale : tab.CultureCode;
            string tabPath = TabUtils.ReturnTabPathUsingReplaceChar(tab, _replaceChar, _rightToLeftLanguage, _encodeNationalChars, locale, _localizationSelector);
            string tabUrl = Globals.ApplicationPath + tabPath.Replace("//", "/") + _pageExtension;
            if (_lowercase)
            {
                tabUrl = tabUrl.ToLower();
            }
            return tabUrl;
        }

        #endregion

        #region Query string

        private static Dictionary<string, string> returnQueryParameters(string url)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int queryIndex = url.IndexOf('?');
            if (queryIndex == -1)
            {
                return parameters;
            }
            string[] pairs = url.Substring(queryIndex + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string pair in pairs)
            {
                int equalsIndex = pair.IndexOf('=');
                if (equalsIndex <= 0)
                {
                    continue;
                }
                string key = HttpUtility.UrlDecode(pair.Substring(0, equalsIndex));
                if (!parameters.ContainsKey(key))
                {
                    parameters.Add(key, HttpUtility.UrlDecode(pair.Substring(equalsIndex + 1)));
                }
            }
            return parameters;
        }

        private static int returnInt(Dictionary<string, string> parameters, string key)
        {
            int value;
            if (parameters.ContainsKey(key) && int.TryParse(parameters[key], out value))
            {
                return value;
            }
            return -1;
        }

        #endregion
    }
}
