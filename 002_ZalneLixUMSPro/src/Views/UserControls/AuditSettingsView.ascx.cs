/*
 * DNN module control with an empty Page_Load; AuditResultsView declares a field of this type.
 */
using DotNetNuke.Entities.Modules;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    public class AuditSettingsView : PortalModuleBase
    {
        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion Event Handlers
    }
}
