/*
 * A help module control that, on each load, registers a startup script opening a separate
 * resizable browser window of 800 by 800 pixels without toolbars or menus, and points its help
 * hyperlink at a fixed page.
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

namespace ZalneLix.UserImportManager
{
    public class UMS_Help : PortalModuleBase
    {
        protected System.Web.UI.WebControls.HyperLink hlnkHelp;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // The script is built as one string of statements wrapped in a script tag, so it runs
            // once the page has rendered in the browser.
            string s = "<script language=\"javascript\">";
            s += "var target = '_blank';";
            s += "window.open('website', 'target', 'fullscreen=no,channelmode=no, toolbar=no,menubar=no,location=no,directories=no,height=800,width=800,resizable=yes,scrollbars=yes')";
            s += "</script>";

            // The script is registered under the key winOpen, so any further registration with the
            // same key on the same page is ignored.
            Page.RegisterStartupScript("winOpen", s);

            hlnkHelp.NavigateUrl = "http://www.vendor.example/Help/tabid/141/Default.aspx";
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Page_Load is attached in InitializeComponent before base.OnInit, so it is ready for the
        /// Load event.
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
