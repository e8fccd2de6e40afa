/*
 * DNN module control whose Page_Load is empty, adding no server-side behavior; SqlImportView
 * declares a field of this type.
 */
using DotNetNuke.Entities.Modules;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    public class SqlImportWizardView : PortalModuleBase
    {
        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion Event Handlers
    }
}
