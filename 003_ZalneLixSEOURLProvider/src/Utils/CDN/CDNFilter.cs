using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils.LinkClick;

namespace ZalneLix.SEO.URLProvider.Utils.CDN
{
    /// <summary>
    /// Response filter that sends the page's assets to the content delivery network: every asset
    /// URL (src of images, scripts and media, href of link tags, CSS url(...)) that begins with a
    /// rule's LookFor gets that beginning replaced by the rule's SendTo. The rules are the
    /// portal's CDN rules; the first matching rule wins. The module installs the filter only when
    /// the portal's CDN flag (cdn_settings_N.xml) is on.
    /// </summary>
    public class CDNFilter : ResponseFilter
    {
        private static readonly Regex _srcRegex = new Regex(@"(?<pre><(?:img|script|input|source|embed|audio|video)\b[^>]*?\bsrc\s*=\s*(?<q>[""']))(?<url>[^""']*)\k<q>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _linkRegex = new Regex(@"(?<pre><link\b[^>]*?\bhref\s*=\s*(?<q>[""']))(?<url>[^""']*)\k<q>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _cssUrlRegex = new Regex(@"(?<pre>url\(\s*(?<q>[""']?))(?<url>[^)""']+)\k<q>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private readonly List<ZalneLix_SEOUP_CDNRulesInfo> _rules = new List<ZalneLix_SEOUP_CDNRulesInfo>();
        private readonly string _host;

        public CDNFilter(Stream responseStream, int portalId) : base(responseStream)
        {
            _host = HttpContext.Current != null ? HttpContext.Current.Request.Url.Host : string.Empty;

            // the rules are read while the request is running; the page is filtered at its end
            Dictionary<string, ArrayList> cdnDictionary = CDNRulesDictionaryController.GetCDNDictionary(returnCacheTimeout());
            ArrayList portalRules;
            if (cdnDictionary.TryGetValue(portalId.ToString(), out portalRules) && portalRules != null)
            {
                foreach (ZalneLix_SEOUP_CDNRulesInfo rule in portalRules)
                {
                    if (!string.IsNullOrEmpty(rule.LookFor) && rule.SendTo != null)
                    {
                        _rules.Add(rule);
                    }
                }
            }
        }

        protected override string Transform(string content)
        {
            if (_rules.Count == 0)
            {
                return content;
            }
            MatchEvaluator evaluator = new MatchEvaluator(replaceUrl);
            content = _srcRegex.Replace(content, evaluator);
            content = _linkRegex.Replace(content, evaluator);
            content = _cssUrlRegex.Replace(content, evaluator);
            return content;
        }

        private string replaceUrl(Match match)
        {
            string url = match.Groups["url"].Value;
            string quote = match.Groups["q"].Value;
            string newUrl = returnCDNUrl(url.Trim());
            if (newUrl == null)
            {
                return match.Value;
            }
            return match.Groups["pre"].Value + newUrl + quote;
        }

        /// <summary>
        /// The URL on the CDN, or null when no rule applies. An absolute URL of this site is
        /// compared by its path, so "http://site/Portals/0/a.jpg" matches LookFor "/Portals/0/".
        /// </summary>
        private string returnCDNUrl(string url)
        {
            string path = null;
            Uri absoluteUri;
            if (Uri.TryCreate(url, UriKind.Absolute, out absoluteUri)
                && (absoluteUri.Scheme == Uri.UriSchemeHttp || absoluteUri.Scheme == Uri.UriSchemeHttps)
                && string.Compare(absoluteUri.Host, _host, StringComparison.OrdinalIgnoreCase) == 0)
            {
                path = absoluteUri.PathAndQuery;
            }

            foreach (ZalneLix_SEOUP_CDNRulesInfo rule in _rules)
            {
                if (url.StartsWith(rule.LookFor, StringComparison.OrdinalIgnoreCase))
                {
                    return rule.SendTo + url.Substring(rule.LookFor.Length);
                }
                if (path != null && path.StartsWith(rule.LookFor, StringComparison.OrdinalIgnoreCase))
                {
                    return rule.SendTo + path.Substring(rule.LookFor.Length);
                }
            }
            return null;
        }

        /// <summary>
        /// Minutes the rules stay cached: the global CacheTimeout setting.
        /// </summary>
        private static int returnCacheTimeout()
        {
            GlobalConfiguration globalConfiguration = new GlobalConfiguration();
            string globalSettingsFileName = UtilsConfig.ReturnGlobalSettingsFileName();
            if (HttpContext.Current.Cache[Consts._c_CDN_DICTIONARY_CACHE] == null && File.Exists(globalSettingsFileName))
            {
                // only read when the rules are about to be loaded again
                globalConfiguration = (GlobalConfiguration)UtilsConfig.Deserialize(globalSettingsFileName, globalConfiguration);
            }
            return globalConfiguration.CacheTimeout;
        }
    }
}
