// Stand-in for DNN's Calendar: the address of a date picker for a text box. Here a small script that asks for the
// date (yyyy-MM-dd) and puts it in the box.
using System.Web.UI.WebControls;

namespace DotNetNuke.Common.Utilities
{
    public class Calendar
    {
        public static string InvokePopupCal(TextBox field)
        {
            return "javascript:(function(f){var d=prompt('Date (yyyy-MM-dd)',f.value);if(d!=null){f.value=d;}})(document.getElementById('" + field.ClientID + "'));";
        }
    }
}
