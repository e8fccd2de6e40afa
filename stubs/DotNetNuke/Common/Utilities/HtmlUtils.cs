// Stand-in for DNN's HtmlUtils: an e-mail address or a web site as a link.
using System.Web;

namespace DotNetNuke.Common.Utilities
{
    public class HtmlUtils
    {
        public static string FormatEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }
            string encoded = HttpUtility.HtmlEncode(email.Trim());
            return "<a href=\"mailto:" + encoded + "\">" + encoded + "</a>";
        }

        public static string FormatWebsite(object website)
        {
            string url = website == null ? string.Empty : website.ToString().Trim();
            if (url.Length == 0)
            {
                return string.Empty;
            }
            string href = url.Contains("://") ? url : "http://" + url;
            return "<a href=\"" + HttpUtility.HtmlAttributeEncode(href) + "\" target=\"_new\">" + HttpUtility.HtmlEncode(url) + "</a>";
        }
    }
}
