/*
 * Module control that groups EIImportView, SqlImportView and AdImportView as fields; its Page_Load
 * is empty and configures none of them in code.
 */
using DotNetNuke.Entities.Modules;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    public class ImportTabView : PortalModuleBase
    {
        protected EIImportView EIImportView;
        protected SqlImportView SqlImportView;
        protected AdImportView AdImportView;

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion Event Handlers
    }
}
