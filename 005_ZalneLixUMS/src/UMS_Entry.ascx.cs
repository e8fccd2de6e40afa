/*
 * A module control whose only work at run time is setting its home hyperlink to a fixed external
 * site on every load.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;


namespace ZalneLix.UMS
{
    public class UMS_Entry : PortalModuleBase
    {
        protected System.Web.UI.WebControls.Image Image1;
        protected System.Web.UI.WebControls.HyperLink hlnkHome;
        
        /// <summary>
        /// Runs on every request, postbacks included, so the link target is set again each time.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            hlnkHome.NavigateUrl = "http://www.vendor.example/";
        }

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent attaches Page_Load before base.OnInit runs, so the handler is
        /// already in place when Load fires.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
        
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
