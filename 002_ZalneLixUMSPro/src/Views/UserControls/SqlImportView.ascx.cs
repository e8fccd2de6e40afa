/*
 * Module control that holds the advanced and wizard SQL import controls as child fields; its
 * Page_Load is empty and configures neither child in code.
 */
using DotNetNuke.Entities.Modules;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    public class SqlImportView : PortalModuleBase
    {
        protected SqlImportAdvancedView SqlImportAdvancedView;
        protected SqlImportWizardView SqlImportWizardView;

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion Event Handlers
    }
}
