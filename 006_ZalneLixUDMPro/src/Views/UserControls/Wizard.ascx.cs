/*
 * Code-behind for the wizard user control; Page_Load runs no code.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UDM_Pro.Views.UserControls
{
    public partial class WizardView :System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
