/*
 * Module control that holds an audit settings control as a field and does nothing in its empty
 * Page_Load.
 */
using DotNetNuke.Entities.Modules;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    public class AuditResultsView : PortalModuleBase
    {
        protected AuditSettingsView AuditSettingsView;

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion Event Handlers
    }
}
