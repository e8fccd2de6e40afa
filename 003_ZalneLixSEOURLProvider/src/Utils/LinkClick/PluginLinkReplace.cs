using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace ZalneLix.SEO.URLProvider.Utils.LinkClick
{
    /// <summary>
    /// Response filter that rewrites the page links still written in DNN's plain form
    /// (Default.aspx?TabId=..&amp;...) into the friendly URLs of the enabled URL plugins, asking
    /// the plugins exactly as the rewrite module does for such requests (Plugins.ParseUrl, i.e.
    /// each plugin's ParseUrl42x). Links that no plugin knows are left as they are.
    /// </summary>
    public class PluginLinkReplace : ResponseFilter
    {
        private static readonly Regex _linkRegex = new Regex(@"\bhref\s*=\s*(?<q>[""'])(?<url>[^""']*?default\.aspx\?[^""']*)\k<q>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly string _replaceChar;
        private readonly string _pageExtension;
        private readonly bool _encodeNationalChars;
        private readonly string _scheme;
        private readonly string _host;
        private readonly Dictionary<string, string> _parsedLinks = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The portal and the right-to-left flag are part of the module's call, but the plugins'
        /// ParseUrl42x takes neither: each plugin finds the portal alias from the tab itself.
        /// </summary>
        public PluginLinkReplace(Stream responseStream, int portalId, string replaceChar, string pageExtension, bool rightToLeftLanguage, bool encodeNationalChars)
            : base(responseStream)
        {
            _replaceChar = replaceChar;
            _pageExtension = pageExtension;
            _encodeNationalChars = encodeNationalChars;
            _scheme = "http";
            _host = string.Empty;
            if (HttpContext.Current != null)
            {
                _scheme = HttpContext.Current.Request.Url.Scheme;
                _host = HttpContext.Current.Request.Url.Host;
            }
        }

        protected override string Transform(string content)
        {
            return _linkRegex.Replace(content, new MatchEvaluator(replaceLink));
        }

        private string replaceLink(Match link)
        {
            string url = HttpUtility.HtmlDecode(link.Groups["url"].Value);
            string friendlyUrl;
            if (!_parsedLinks.TryGetValue(url, out friendlyUrl))
            {
                friendlyUrl = parseLink(url);
                _parsedLinks[url] = friendlyUrl;
            }
            if (string.IsNullOrEmpty(friendlyUrl))
            {
                return link.Value;
            }
            string quote = link.Groups["q"].Value;
            return "href=" + quote + HttpUtility.HtmlAttributeEncode(friendlyUrl) + quote;
        }

        /// <summary>
        /// Returns the plugin's URL for a page link, or null when no plugin rewrites it.
        /// </summary>
        private string parseLink(string url)
        {
            // links to other sites are not ours
            Uri absoluteUri;
            if (Uri.TryCreate(url, UriKind.Absolute, out absoluteUri))
            {
                if (string.Compare(absoluteUri.Host, _host, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return null;
                }
            }

            // The plugins get the link as the module hands them a request: "Default.aspx?..."
            int index = url.IndexOf("default.aspx?", StringComparison.OrdinalIgnoreCase);
            string urlToParse = "Default.aspx" + url.Substring(index + "default.aspx".Length);
            if (urlToParse.IndexOf("tabid=", StringComparison.OrdinalIgnoreCase) == -1)
            {
                return null;
            }

            string parsedUrl;
            if (!Plugins.Plugins.ParseUrl(urlToParse, out parsedUrl, _pageExtension, _replaceChar, _encodeNationalChars, _host) || string.IsNullOrEmpty(parsedUrl))
            {
                return null;
            }

            // The plugins answer with alias and path, without the scheme.
            if (parsedUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || parsedUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return parsedUrl;
            }
            return _scheme + "://" + parsedUrl.TrimStart('/');
        }
    }
}
