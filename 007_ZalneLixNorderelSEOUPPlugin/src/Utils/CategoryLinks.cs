/*
 * Holds a category URL and its rewrite target, and returns the rewrite with its query parameters
 * in sorted order, so parameter order does not change the result.
 */
using System;

namespace ZalneLix.Norderel.SEOUP.Plugin.Utils
{
    public class CategoryLinks
    {
        private Boolean _isUrlRewriteSorted;
        private String _UrlRewrite;

        public CategoryLinks()
        {
            Url = "";
            UrlRewrite = "";
        }

        public String Url { get; set; }

        public String UrlRewrite
        {
            get
            {
                // Sorting is lazy and happens on the first read after each set. If the URL has no
                // single '?', the flag stays false and the check runs again on every read.
                if (!_isUrlRewriteSorted)
                {
                    sortUrlRewrite();
                }
                return _UrlRewrite;
            }
            set
            {
                _UrlRewrite = value;
                _isUrlRewriteSorted = false;
            }
        }

        private void sortUrlRewrite()
        {
            string strUrl = _UrlRewrite;
            string[] strSplitedUrl = strUrl.Split('?');
            // Only URLs with exactly one '?' are sorted: "a?b=2&a=1" splits into "b=2" and "a=1"
            // and is rebuilt as "a?a=1&b=2".
            if (strSplitedUrl.Length == 2)
            {
                string[] strSplitedParamUrl = strSplitedUrl[1].Split('&');
                System.Array.Sort(strSplitedParamUrl);
                _UrlRewrite = strSplitedUrl[0] + "?";
                foreach (var paramItem in strSplitedParamUrl)
                {
                    // The first item gets no '&' because the string still equals the prefix. An
                    // empty item, as from "&&", also leaves it equal, so the next item gets no '&'
                    // either.
                    _UrlRewrite += (_UrlRewrite == strSplitedUrl[0] + "?" ? paramItem : "&" + paramItem);
                }
                _isUrlRewriteSorted = true;
            }
        }
    }
}
