/*
 * Plain user control, not a DNN module control, that holds the audit results and import audit
 * controls as fields; Page_Load is empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    public class AuditProviderView : UserControl
    {
        protected AuditResultsView AuditResultsView;
        protected EIImportAuditView EIImportAuditView;

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion Event Handlers
    }
}
