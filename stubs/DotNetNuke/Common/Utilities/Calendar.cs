// Stand-in for DNN's Calendar: the script that opens a date picker for a text box (here: asks for the date and puts it in the box).
using System.Web.UI.WebControls;

namespace DotNetNuke.Common.Utilities
{
    public class Calendar
    {
        public static string InvokePopupCal(TextBox field)
        {
            return "javascript:(function(){var b=document.getElementById('" + field.ClientID + "');var d=prompt('Date',b.value);if(d!==null){b.value=d;}})();";
        }
    }
}
