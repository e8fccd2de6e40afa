/*
 * Code-behind for the settings wizard user control; its Page_Load runs no code, so it adds no
 * server-side logic beyond the base UserControl.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Users;
using ZalneLix.UDM_Pro.Components;
using ZalneLix.UDM_Pro.Entities;
using ZalneLix.UDM_Pro.Tools;

namespace ZalneLix.UDM_Pro.Views.UserControls
{
    public partial class SettingsWizardView : System.Web.UI.UserControl
    {

        protected void Page_Load(object sender, EventArgs e)
        {
        }

    }
}
