/*
 * Plain user control with an empty Page_Load; EUPView declares a field of this type.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    public class EUPSettingsView : UserControl
    {
        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion Event Handlers
    }
}
