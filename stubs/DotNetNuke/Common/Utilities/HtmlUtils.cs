// Stand-in for DNN's HtmlUtils and Calendar: an e-mail address or a web site as a link, and the client call that
// opens the date picker for a text box.
using System.Web;
using System.Web.UI.WebControls;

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

    public class Calendar
    {
        /// <summary>The script address that opens the date picker writing into the box (as DNN's popup calendar is opened).</summary>
        public static string InvokePopupCal(TextBox field)
        {
            return "javascript:popupCal('Cal','" + field.ClientID + "','M/d/yyyy','January,February,March,April,May,June,July,August,September,October,November,December'," +
                "'Sun,Mon,Tue,Wed,Thu,Fri,Sat','Today','Close','Calendar',0);";
        }
    }
}
