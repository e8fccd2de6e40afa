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
    }
}
