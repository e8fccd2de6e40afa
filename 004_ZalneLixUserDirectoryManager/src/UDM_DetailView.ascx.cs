/*
 * Renders one portal user's details as HTML through a text template and adds viewing helpers
 * around it. Page_Load loads the template named in module settings on every request, registers the
 * lightbox script, and adds a video window manager when the portal has a MyVideo or MyAudio
 * profile property. On the first request only, it localizes the return link, keeps the referrer in
 * view state, fills _literal1 from the user id in the query string or session, and then runs the
 * domain and evaluation checks. ModuleActions adds the Settings entry to the module menu.
 */
#region Usings

using System;
using System.Collections;
using System.Web.UI;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Entities.Users;

using ZalneLix.UserDirectoryManager.Utilities;
using ZalneLix.UserMediaComponents.Utilities;
using Telerik.Web.UI;
#endregion

namespace ZalneLix.UserDirectoryManager
{
	public  class UDM_DetailView:BasePage,IActionable
	{
        #region "Controls"
        protected System.Web.UI.WebControls.PlaceHolder _placeholder1;
        protected System.Web.UI.WebControls.HyperLink _hlReturn;
        protected System.Web.UI.WebControls.Literal _literal1;
        protected System.Web.UI.WebControls.PlaceHolder _phRadWindow;
        protected System.Web.UI.WebControls.Literal _litStyle;
        #endregion

        #region Event Handlers

        /// <summary>
        /// The template must be loaded before buildDetailView, because buildData reads
        /// _userTemplate. The script include and the startup call run on postbacks too, so the
        /// lightbox is set up again after every round trip.
        /// </summary>
        private void Page_Load ( object sender, System.EventArgs e)
		{
            loadTemplateFromDisk();
            this.Page.ClientScript.RegisterClientScriptInclude("slimbox",  ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/tools/") + "slimbox/js/slimbox2.js");
            ScriptManager.RegisterStartupScript(Page, typeof(string), this.ClientID + "SetLigntBox", "SetLigntBox();", true);
            
            // The window manager is created in code, so it is added again on every request,
            // postbacks included. It is only added when at least one of the two media data types
            // is mapped to a profile property.
            if (!string.IsNullOrEmpty(ZalneLix.UserDirectoryManager.Utilities.Utils.GetPropertyNameByDataType(PortalId, "MyVideo")) ||
                !string.IsNullOrEmpty(ZalneLix.UserDirectoryManager.Utilities.Utils.GetPropertyNameByDataType(PortalId, "MyAudio")))
            {
                //RadWindow
                VideoConfig videoConfig = VideoConfig.LoadConfig(PortalId);

                RadWindowManager rad = new RadWindowManager { ID = "VidWindow" };
                rad.VisibleOnPageLoad = true;
                // The sizes come from the portal's VideoConfig. Convert.ToInt32 throws if they
                // cannot be read as integers.
                rad.Width = Convert.ToInt32(videoConfig.WindowWidth);
                rad.Height = Convert.ToInt32(videoConfig.WindowHeight);
                rad.VisibleStatusbar = false;
                rad.DestroyOnClose = true;
                rad.ShowContentDuringLoad = true;
                rad.Skin = "Vista";
                rad.Behaviors = WindowBehaviors.Resize | WindowBehaviors.Close | WindowBehaviors.Maximize | WindowBehaviors.Move;
                _phRadWindow.Controls.Add(rad);
            }
          
            if (Page.IsPostBack == false)
			{
                loadFromResources();
                try
                {
                    // UrlReferrer is null when the request has no Referer header, so ToString
                    // throws and the catch stores an empty string instead.
                    ViewState["UrlReferrer"] = Request.UrlReferrer.ToString();
                }
                catch     
                {
                    ViewState["UrlReferrer"] = "";                    
                }
                
                buildDetailView();
                
				string url = Request.Url.AbsoluteUri;
				string returnUrlAlias = ZalneLix.UserDirectoryManager.Utilities.Utils.ReturnAliasFromUrl(url, Request.Url.Scheme, true);
				
				// The evaluation check only runs when the request's alias is not registered. When
				// the evaluation has expired, the notice replaces the rendered profile, because
				// _literal1 is cleared after buildDetailView has filled it.
				if (!ZalneLix.UserDirectoryManager.Utilities.Licensing.LicenseTools.IsDomainRegistered(returnUrlAlias))
				{
					if (ZalneLix.UserDirectoryManager.Utilities.Licensing.LicenseTools.IsEvaluationExpired(Request.Url.Host))
					{
						string litStyle = "<table border=\"1\" bordercolor=\"#FFCC00\" style=\"background-color:#FFFFCC\" width=\"100%\" cellpadding=\"3\" cellspacing=\"3\">\t<tr>\t\t<td align=\"center\"><h1>ZalneLix.UDM license is expired. Please purchase license on <a href=\"{0}\" target=\"_blank\">www.zalnelix.example</a></h1></td>\t</tr></table>";
						_litStyle.Text = litStyle;
						_literal1.Text = string.Empty;
					}
					else
					{
						//valid
					}
				}
			}
		}
        
        #endregion

        #region "Private Methods"
        /// <summary>
        /// Falls back to default.tpl when the UDMTemplate setting has never been saved.
        /// </summary>
        private void loadTemplateFromDisk()
        {
            string tmp = "default.tpl";
            if (Settings["UDMTemplate"] != null)
                tmp = Settings["UDMTemplate"].ToString();
            LoadMyTemplate(tmp);       
        }
        #endregion

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

        private void InitializeComponent()
		{
			this.Load += new EventHandler(Page_Load);
		}

		#endregion

		#region Optional Interfaces
        private void buildDetailView()
        {
            // An id in the query string wins and is copied into the session. A later request
            // without an id reuses the last one: after ?id=42, the session holds "42" and
            // buildData(42) runs. With neither source, _literal1 keeps its markup text.
            if (Request.QueryString["id"] != null || Session["DNNM_UDM_DetailViewID"] != null)
            {
                if (Request.QueryString["id"] != null)
                    Session["DNNM_UDM_DetailViewID"] = Request.QueryString["id"];
                               
                int id = Int32.Parse(Session["DNNM_UDM_DetailViewID"].ToString());
                _literal1.Text = buildData(id);
            }
        }

        /// <summary>
        /// Looks up the user in the current portal, gathers the field tokens found in the loaded
        /// template, and passes both to ProcessTemplate with the module settings to produce the
        /// HTML.
        /// </summary>
        private string buildData(int userId)
        {
            UserInfo user = UserController.GetUserById(PortalId, userId);
            ArrayList _userFields = getFieldsFromTemplate(_userTemplate);
            return ProcessTemplate(_userTemplate, _userFields, user,Settings,true);
        }

        private void loadFromResources()
        {
            _hlReturn.Text = DotNetNuke.Services.Localization.Localization.GetString("Return.Text", this.LocalResourceFile);
            
        }

        /// <summary>
        /// Return JS path
        /// </summary>
        /// <returns></returns>
        public string ScriptPath()
        {
            // Swaps the DetailView folder segment of ControlPath for the GridView one, so scripts
            // resolve from the grid module's folder.
            return ControlPath.Replace("ZalneLix.UDM.DetailView", "ZalneLix.UDM.GridView");
        }

		public ModuleActionCollection ModuleActions
		{
			get
			{
				ModuleActionCollection Actions = new ModuleActionCollection();
				// Adds a single localized Settings action that opens the ModuleOptions control and
				// is shown only to users with edit rights.
				Actions.Add(GetNextActionID(), Localization.GetString("SettingsAction.Text", LocalResourceFile), ModuleActionType.EditContent, "", "", EditUrl("ModuleOptions"), false, SecurityAccessLevel.Edit, true, false);
				
				return Actions;
			}
		}
		#endregion
	}
}
