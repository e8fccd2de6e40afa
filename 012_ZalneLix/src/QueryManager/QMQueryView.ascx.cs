/*
 * Lists the stored queries, shows the selected query's text and description, and runs the query
 * with its results bound to a grid. The add, edit and delete buttons act on the selected entry.
 * Page_Load recreates the query controller and refreshes the text boxes on every request, before
 * any click handler runs. The list itself is bound only on the first load and again after a
 * delete. The export and search members return null and import does nothing.
 */
#region Usings

using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Search;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using ZalneLix;
using ZalneLix.QueryManager.Business;
using ZalneLix.QueryManager.Tools;

#endregion

namespace ZalneLix.QueryManager
{
	/// <summary>
	///	Lists, runs and manages the stored queries
	/// </summary>
	public class QMQueryView : PortalModuleBase, IPortable, ISearchable
	{
		protected ListBox lbxQueries;
		protected TextBox tbxQueryText;
		protected TextBox tbxQueryDescription;
		protected CheckBox cbxShowQueryText;
		protected CheckBox cbxShowQueryDescription;
		protected Panel pnlQueryText;
		protected Panel pnlQueryDescription;
		protected LinkButton btnAddQuery;
		protected LinkButton btnEditQuery;
		protected LinkButton btnDelete;
		protected Panel pnlMessage;
		protected System.Web.UI.WebControls.Image Image3;
		protected HyperLink editUserInfo;
		protected System.Web.UI.WebControls.Image Image1;
		protected System.Web.UI.WebControls.Image Image2;
		protected System.Web.UI.WebControls.Image Image4;
		protected LinkButton btnExecute;
		protected DataGrid dlsResults;

		/// <summary>
		/// Created in each Page_Load. Every handler and the refresh use it, so none of them can run
		/// before Load.
		/// </summary>
		private QueryManagerController _qCtl = null;
		#region Event Handlers

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				//Instantiate the controller
				_qCtl = new QueryManagerController();

				// This also runs on postbacks, before the click and change handlers, so the posted
				// selection is already shown when they run. That is why the list's change handler
				// can stay empty.
				RefreshQueryTextAndDescription();

				if (Page.IsPostBack == false)
				{
					//Register Ajax for use
					if (DotNetNuke.Framework.AJAX.IsInstalled())
					{
						// The web service reference is added only when AJAX is installed and a
						// ScriptManager is found on the page.
						DotNetNuke.Framework.AJAX.RegisterScriptManager();
						ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);
						ServiceReference svrRef = new ServiceReference("~/DesktopModules/ZalneLix.QueryManager/UI/CheckService.asmx");
                        if (scriptManager != null)
                        {
                            scriptManager.Services.Add(svrRef);
                        }
					}

					//Confirm delete
					btnDelete.Attributes.Add("onClick", "javascript:return confirm('" + Localization.GetString("DeleteSelectedQuery", this.LocalResourceFile) + "');");

					{
						//Loads the first time the form is displayed.  This part of the code loads the list box with all the queries
						//that are available.
						//
						System.Collections.ArrayList queries = _qCtl.GetAll();
						lbxQueries.DataSource = queries;
						lbxQueries.DataTextField = "name";
						lbxQueries.DataValueField = "queryId";
						lbxQueries.DataBind();
					}
				}
			}
			catch (Exception exc) //Module failed to load
			{
				// A failure anywhere in loading, including the controller or the first binding, is
				// passed to the platform's module-load exception handling instead of being thrown
				// out of the page.
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		/// <summary>
		/// Export returns null, and import ignores the content it is given, so the module carries
		/// no data between portals.
		/// </summary>
		public string ExportModule(int moduleID)
		{
			return null;
		}

		public void ImportModule(int moduleID, string content, string version, int userId)
		{
		}

        /// <summary>
        /// Returns null rather than an empty collection, so the module adds nothing to site search.
        /// </summary>
        public SearchItemInfoCollection GetSearchItems(ModuleInfo modInfo)
        {
            return null;
        }

		#endregion

        #region Event Handlers

        private void InitializeComponent()
        {
            this.lbxQueries.SelectedIndexChanged += new EventHandler(lbxQueries_SelectedIndexChanged);
            this.btnAddQuery.Click += new EventHandler(btnAddQuery_Click);
            this.btnEditQuery.Click += new EventHandler(btnEditQuery_Click);
            this.btnDelete.Click += new EventHandler(btnDelete_Click);
            this.btnExecute.Click += new EventHandler(btnExecute_Click);
            this.cbxShowQueryText.CheckedChanged += new EventHandler(cbxShowQueryText_CheckedChanged);
            Load += new EventHandler(Page_Load);
        }

        #endregion

        #region Private Methods

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
        }

        //Loads the query text and description based on the selected query
        private void RefreshQueryTextAndDescription()
        {
            // With no selection, both text boxes keep their current text. With a selection, each
            // box is filled only when its check box is ticked, so unticking leaves the last text
            // in place.
            if (lbxQueries.SelectedItem != null)
            {
                QueryManagerInfo q = _qCtl.GetItem(int.Parse(lbxQueries.SelectedValue));
                if (q != null)
                {
                    if (cbxShowQueryText.Checked)
                    {
                        tbxQueryText.Text = q.Query;
                    }

                    if (cbxShowQueryDescription.Checked)
                    {
                        tbxQueryDescription.Text = q.Description;
                    }
                }
                else
                {
                    // Both boxes are cleared when the selected id no longer resolves to a query,
                    // for example after it has been deleted elsewhere.
                    tbxQueryText.Text = "";
                    tbxQueryDescription.Text = "";
                    ShowErrorMessage(Localization.GetString("ErrorUnknownErrorDuringRefreshing", this.LocalResourceFile));
                }
            }
            else
            {
            }
        }

        private void lbxQueries_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void cbxShowQueryText_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The confirm dialog attached on first load runs in the browser, and cancelling it stops
        /// the postback, so this handler only runs after the user agrees.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (lbxQueries.SelectedItem != null)
            {
                // The list box is rebound after the delete so the removed query is no longer listed.
                _qCtl.Delete(int.Parse(lbxQueries.SelectedValue));
                lbxQueries.DataSource = _qCtl.GetAll();
                lbxQueries.DataBind();
            }
            else
            {
                ShowErrorMessage(Localization.GetString("ErrorNoQuerySelected", this.LocalResourceFile));
            }
        }

        private void btnAddQuery_Click(object sender, EventArgs e)
        {
            // Without an id, the edit control opens empty for a new query, while the edit button
            // passes the selected QueryId.
            string editParam = EditUrl("Edit");
            Response.Redirect(editParam, true);
        }

        private void btnEditQuery_Click(object sender, EventArgs e)
        {
            if (lbxQueries.SelectedItem != null)
            {
                string editParam = EditUrl("QueryId", lbxQueries.SelectedValue, "Edit");
                Response.Redirect(editParam, true);
            }
            else
            {
                ShowErrorMessage(Localization.GetString("ErrorNoQuerySelected", this.LocalResourceFile));
            }
        }

        private void ShowErrorMessage(string message)
        {
            // Shows the text as passed, so callers localize it first, except for exception
            // messages, which are shown as they are.
            pnlMessage.Controls.Add(Skin.GetModuleMessageControl("", message, ModuleMessage.ModuleMessageType.RedError));
        }

        /// <summary>
        /// Works like ShowErrorMessage but shows a yellow warning. It is used when a query returns
        /// no rows.
        /// </summary>
        private void ShowWarningMessage(string message)
        {
            pnlMessage.Controls.Add(Skin.GetModuleMessageControl("", message, ModuleMessage.ModuleMessageType.YellowWarning));
        }

        private void btnExecute_Click(object sender, EventArgs e)
        {
            if (lbxQueries.SelectedItem != null)
            {
                // The grid is emptied first so that a failed or empty run never leaves the
                // previous query's rows on screen.
                dlsResults.DataSource = null;
                dlsResults.DataBind();
                QueryManagerInfo q = _qCtl.GetItem(int.Parse(lbxQueries.SelectedValue));
                if (q != null)
                {
                    try
                    {
                        IDataReader rdr;
                        // The stored query text goes straight to the controller, and the reader is
                        // turned into a DataTable so the row count can be checked after binding.
                        rdr = _qCtl.ExecuteQuery(q.Query);
                        DataTable rs;
                        rs = Globals.ConvertDataReaderToDataTable(rdr);
                        dlsResults.DataSource = rs;
                        dlsResults.Visible = true;
                        dlsResults.DataBind();

                        if (rs.Rows.Count == 0)
                        {
                            // The grid is made visible again before each bind, so it only stays
                            // hidden while the result is empty.
                            dlsResults.Visible = false;
                            ShowWarningMessage(Localization.GetString("NoItemsFound", this.LocalResourceFile));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error from running the query or converting its results is shown with
                        // the exception's own message, without a resource lookup.
                        ShowErrorMessage(ex.Message);
                    }
                }
                else
                {
                    ShowErrorMessage(Localization.GetString("ErrorUnknownErrorDuringRefreshing", this.LocalResourceFile));
                }
            }
            else
            {
                ShowErrorMessage(Localization.GetString("ErrorNoQuerySelected", this.LocalResourceFile));
            }


        }

        private void lbtnDefinedActions_Click(object sender, EventArgs e)
        {
            // Redirects to the module control registered under the "ViewActions" key.
            string editParam = EditUrl("ViewActions");
            Response.Redirect(editParam, true);
        }

        #endregion


        #region Utils
        protected string GetFullControlPath()
        {
            // Removes the file name from this control's app-relative path to get its folder, so
            // "~/Some/Folder/QMQueryView.ascx" becomes "~/Some/Folder/". It maps that folder to a
            // physical path and returns what Tools.Utils.GetVirtualPath makes of it.
            return Tools.Utils.GetVirtualPath(Server.MapPath(AppRelativeVirtualPath.Replace(@"QMQueryView.ascx", "")));
        }


        #endregion

    }
}
