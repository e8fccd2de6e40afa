/*
 * Returns a user's vCard as the whole HTTP response. It does this only on a first, non-postback
 * request from an authenticated user that carries userid, portalid and template in the query
 * string. It loads that user, has Utils.GenerateVcard fill the template, and writes the result
 * with a vCard content type. If any of these conditions is missing, the page renders its normal
 * output.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using ZalneLix.UserDirectoryManager.Utilities;

namespace ZalneLix.UserDirectoryManager
{
    public class VCardGenerator : System.Web.UI.Page
    {
        #region ASPX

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

        #endregion ASPX

        #region Event Handlers

        private void Page_Load(object sender, EventArgs e)
        {
            if (Page.IsPostBack) return;
            if (!Request.IsAuthenticated) return;
            if ((Request.QueryString["userid"] == null) || (Request.QueryString["portalid"] == null) || (Request.QueryString["template"] == null)) return;

            // int.Parse throws on a non-numeric value, so a bad userid or portalid ends the
            // request with an error.
            int userid = int.Parse(Request.QueryString["userid"]);
            int portalid = int.Parse(Request.QueryString["portalid"]);
            string templatestring = Request.QueryString["template"];

            UserInfo user = UserController.GetUserById(portalid, userid);
            var module = new PortalModuleBase();

            string vCardFile = Utils.GenerateVcard(user, templatestring, module.Settings);

            Response.Clear();
            // The suggested filename is the bare username, with no extension added.
            Response.AddHeader("content-disposition", "inline;filename=" + user.Username);
            Response.Charset = "";
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.ContentType = "text/x-vcard";
            Response.Write(vCardFile);
            // Ends the response here so no page markup follows the vCard text.
            Response.End();
        }

        #endregion Event Handlers
    }
}
