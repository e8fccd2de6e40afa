using System;
using System.IO;
using System.Text.RegularExpressions;

using ZalneLix.SEO.URLProvider.Utils.LinkClick;

namespace ZalneLix.SEO.URLProvider.Utils.Licensing
{
    /// <summary>
    /// Response filter installed by the rewrite module when the site's domain is not registered
    /// and the evaluation period is over: a notice is put at the top of the page, right after
    /// the body tag. The page itself is left as it is.
    /// </summary>
    public class EvaluationFilterInfo : ResponseFilter
    {
        private static readonly Regex _bodyRegex = new Regex(@"<body\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private const string _notice =
            "<div id=\"ZalneLixSEOUPEvaluationNotice\" style=\"display:block;margin:0;padding:8px;border:2px solid #c00;background:#ffd;color:#c00;font:bold 13px Arial,sans-serif;text-align:center;position:relative;z-index:100000;\">" +
            "The evaluation period of ZalneLix SEO URL Provider has expired. Please register a licence for this domain." +
            "</div>";

        public EvaluationFilterInfo(Stream responseStream) : base(responseStream)
        {
        }

        protected override string Transform(string content)
        {
            Match body = _bodyRegex.Match(content);
            if (!body.Success)
            {
                return content;
            }
            return content.Insert(body.Index + body.Length, _notice);
        }
    }
}
