/*
 * Fills the _litTokens literal through Utils.BindTokens for the current portal, on the first load
 * only; postbacks keep the text from view state. OnInit subscribes Page_Load to Load before
 * base.OnInit runs, so the handler is attached before any Load is raised.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ZalneLix.UDM_Pro.Components;
using DotNetNuke.Entities.Modules;
using ZalneLix.UDM_Pro.Tools;
using ZalneLix.UDM_Pro.Entities;

namespace ZalneLix.UDM_Pro.Views.UserControls
{
    public partial class PVTemplates : PortalModuleBase
    {
        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
        }
        
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                Utils.BindTokens(ref _litTokens, ModuleContext.PortalId);
            }
        }     
    }
}
