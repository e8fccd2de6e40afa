using System;
using System.IO;
using System.Text.RegularExpressions;

namespace ZalneLix.SEO.URLProvider.Utils.LinkClick
{
    /// <summary>
    /// Response filter for pages marked noindex (PagesNoIndex settings): the robots meta tag of
    /// the page is set to NOINDEX, keeping its FOLLOW/NOFOLLOW part; a page without one gets the
    /// tag right after its head tag.
    /// </summary>
    public class ReplaceMetaRobots : ResponseFilter
    {
        private static readonly Regex _metaRobotsRegex = new Regex(@"<meta\b[^>]*\bname\s*=\s*[""']?robots[""']?[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _contentRegex = new Regex(@"\bcontent\s*=\s*(""[^""]*""|'[^']*'|[^\s/>]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _headRegex = new Regex(@"<head\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The module only installs the filter on noindexed pages, so the portal is not needed to
        /// decide anything here.
        /// </summary>
        public ReplaceMetaRobots(Stream responseStream, int portalId) : base(responseStream)
        {
        }

        protected override string Transform(string content)
        {
            if (_metaRobotsRegex.IsMatch(content))
            {
                return _metaRobotsRegex.Replace(content, new MatchEvaluator(replaceMetaTag));
            }

            Match head = _headRegex.Match(content);
            if (!head.Success)
            {
                return content;
            }
            return content.Insert(head.Index + head.Length, "<meta name=\"robots\" content=\"NOINDEX, FOLLOW\" />");
        }

        private static string replaceMetaTag(Match metaTag)
        {
            string tag = metaTag.Value;
            Match contentAttribute = _contentRegex.Match(tag);
            string follow = "FOLLOW";
            if (contentAttribute.Success && contentAttribute.Value.IndexOf("nofollow", StringComparison.OrdinalIgnoreCase) != -1)
            {
                follow = "NOFOLLOW";
            }
            string newContent = "content=\"NOINDEX, " + follow + "\"";

            if (contentAttribute.Success)
            {
                return tag.Substring(0, contentAttribute.Index) + newContent + tag.Substring(contentAttribute.Index + contentAttribute.Length);
            }
            // no content attribute: it is added before the end of the tag
            int end = tag.EndsWith("/>") ? tag.Length - 2 : tag.Length - 1;
            return tag.Substring(0, end).TrimEnd() + " " + newContent + " " + tag.Substring(end);
        }
    }
}
