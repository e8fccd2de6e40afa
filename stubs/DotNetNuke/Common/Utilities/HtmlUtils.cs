// Stand-in for DNN's HtmlUtils: an e-mail address as a mailto link.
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
            string encoded = HttpUtility.HtmlAttributeEncode(email.Trim());
            return "<a href=\"mailto:" + encoded + "\">" + encoded + "</a>";
        }

        /// <summary>The web site as a link (http:// added where the address has no scheme).</summary>
        public static string FormatWebsite(object website)
        {
            string url = website == null ? string.Empty : website.ToString().Trim();
            if (url.Length == 0)
            {
                return string.Empty;
            }
            string href = url.Contains("://") ? url : "http://" + url;
            return "<a href=\"" + System.Web.HttpUtility.HtmlAttributeEncode(href) + "\" target=\"_new\">" + System.Web.HttpUtility.HtmlEncode(url) + "</a>";
        }
    }
}
