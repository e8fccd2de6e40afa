// Stand-in for DNN's ClientAPI: small client-side behaviours added to controls.
using System.Web.UI.WebControls;

namespace DotNetNuke.UI.Utilities
{
    public class ClientAPI
    {
        /// <summary>The button asks the user to confirm before it posts back.</summary>
        public static void AddButtonConfirm(WebControl objButton, string strText)
        {
            objButton.Attributes.Add("onclick", "return confirm('" + (strText ?? string.Empty).Replace("'", "\\'") + "');");
        }
    }
}
