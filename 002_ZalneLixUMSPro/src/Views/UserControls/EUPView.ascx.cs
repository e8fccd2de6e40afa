/*
 * Plain user control that holds the wizard and settings controls as fields; its Page_Load is empty
 * and configures neither.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    public class EUPView : UserControl
    {
        protected EUPWizardView EUPWizardView;
        protected EUPSettingsView EUPSettingsView;

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion Event Handlers
    }
}
