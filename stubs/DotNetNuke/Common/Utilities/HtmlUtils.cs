// Stand-in for DNN's HtmlUtils: an e-mail address as a mailto link.
namespace DotNetNuke.Common.Utilities
{
    public class HtmlUtils
    {
        public static string FormatEmail(string email)
        {
            return string.IsNullOrEmpty(email) ? string.Empty : "<a href=\"mailto:" + System.Web.HttpUtility.HtmlAttributeEncode(email) + "\">" + System.Web.HttpUtility.HtmlEncode(email) + "</a>";
        }
    }
}
