/*
 * Lists the portal's defined actions, each pairing a stored query with an action, and lets the
 * user add, edit, copy, delete or run them. Load creates the controller that every handler uses
 * and, on the first request only, binds the list box with names and ids. Add and edit redirect to
 * the edit view. Delete and copy also handle the scheduler entry keyed by the action query id as
 * text and the scheduler client's full type name. Execute runs the linked query, shows the rows in
 * a grid and passes the same table to the action implementation chosen by the action's symbol.
 * Problems are reported as red or yellow boxes in the message panel.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;

using DotNetNuke.Framework;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common.Utilities;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Services.Search;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

using ZalneLix.AdvancedScheduler;
using System.Data.SqlClient;
using ZalneLix.QueryManager.QMActions.Components;
using ZalneLix.QueryManager.QMActions.Business;

namespace ZalneLix.QueryManager.QMActions
{
    public class QueryManagerView : PortalModuleBase, IPortable, ISearchable
    {

        #region Controls declarations

        protected TextBox tbxQueryText;
        protected TextBox tbxQueryDescription;
        protected CheckBox cbxShowQueryText;
        protected CheckBox cbxShowQueryDescription;
        protected Panel pnlQueryText;
        protected Panel pnlQueryDescription;
        protected Panel pnlMessage;
        protected System.Web.UI.WebControls.Image Image3;
        protected HyperLink editUserInfo;
        protected System.Web.UI.WebControls.Image Image1;
        protected System.Web.UI.WebControls.Image Image2;
        protected System.Web.UI.WebControls.Image Image4;
        protected DataGrid dlsResults;
        protected ListBox lbxActionsQueries;
        protected LinkButton btnAddActionQuery;
        protected LinkButton btnEditActionQuery;
        protected LinkButton btnDeleteActionQuery;
        protected LinkButton btnExecuteActionQuery;
        protected System.Web.UI.WebControls.Image Image5;
        protected LinkButton btnCopyActionQuery;

        #endregion

        #region Private Members
        /// <summary>
        /// Created in Page_Load on every request, including postbacks, so the click handlers, which
        /// run after Load, can rely on it.
        /// </summary>
        private Business.QueryManagerActionsQueriesController _aqCtl = null;

        #endregion

        #region Event Handlers
        private void Page_Load(System.Object sender, System.EventArgs e)
        {
            try
            {
                _aqCtl = new Business.QueryManagerActionsQueriesController();
                if (!Page.IsPostBack)
                {
                    // The browser confirm dialog returns false on cancel, which stops the
                    // postback, so the delete handler runs only after the user confirms.
                    btnDeleteActionQuery.Attributes.Add("onClick", "javascript:return confirm('" + Localization.GetString("AreYouSureToDeleteSelectedDefinedAction", LocalResourceFile) + "');");

                    // Binding only on the first request lets view state keep the items and the
                    // user's selection across postbacks, and the handlers read that selection
                    // through SelectedValue.
                    ArrayList _aqList = _aqCtl.GetAll(PortalId);
                    lbxActionsQueries.DataSource = _aqList;
                    lbxActionsQueries.DataTextField = "name";
                    lbxActionsQueries.DataValueField = "ActionQueryId";
                    lbxActionsQueries.DataBind();
                }

            }
            catch (Exception exc)
            {
                //Module failed to load
                Exceptions.ProcessModuleLoadException(this, exc);
            }



        }
        #region "Optional Interfaces"

        #region Public methods

        /// <summary>
        /// Export returns null, import does nothing and search returns null, so these interfaces
        /// supply no content.
        /// </summary>
        public string ExportModule(int moduleID)
        {
            return null;

        }

        public void ImportModule(int moduleID, string content, string version, int userId)
        {
        }

        public SearchItemInfoCollection GetSearchItems(ModuleInfo modInfo)
        {
            return null;

        }
        #endregion
        #endregion

        #region Private Methods
        private void RefreshQueryTextAndDescription()
        {
        }

        #endregion

        #region Event Handlers


        private void lbxActionsQueries_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        private void cbxShowQueryText_CheckedChanged(object sender, EventArgs e)
        {
            
        }

        #endregion

        #region Web Form Designer Generated Code
        // This call is required by the Web Form Designer.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.lbxActionsQueries.SelectedIndexChanged += new EventHandler(lbxActionsQueries_SelectedIndexChanged);
            this.btnAddActionQuery.Click += new EventHandler(btnAddActionQuery_Click);
            this.btnEditActionQuery.Click += new EventHandler(btnEditActionQuery_Click);
            this.btnCopyActionQuery.Click += new EventHandler(btnCopyActionQuery_Click);
            this.btnDeleteActionQuery.Click += new EventHandler(btnDeleteActionQuery_Click);
            this.btnExecuteActionQuery.Click += new EventHandler(btnExecuteActionQuery_Click);
            this.cbxShowQueryText.CheckedChanged += new EventHandler(cbxShowQueryText_CheckedChanged);
            this.Load += new System.EventHandler(this.Page_Load);

        }



        #endregion

        #region Optional Interfaces

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }
        #endregion

        #endregion

        /// <summary>
        /// The schedule entry tied to the selected record is found and deleted before the action
        /// query itself. If the record no longer exists, both deletes are skipped but the redirect
        /// still happens.
        /// </summary>
        private void btnDeleteActionQuery_Click(object sender, EventArgs e)
        {
            if (lbxActionsQueries.SelectedItem != null)
            {
                // Int32.Parse works on SelectedValue because the list values were bound from the
                // numeric ActionQueryId.
                Business.QueryManagerActionsQueriesInfo _aqInfo = _aqCtl.GetItem(Int32.Parse(lbxActionsQueries.SelectedValue));
                if (_aqInfo != null)
                {   
                    //Delete schedule item
                    ASControl _ascCtl = new ASControl();
                    QMASchedulerClient _schedulerClient = new QMASchedulerClient();
                    ASInfo _aItem = _ascCtl.GetItemByObject(_aqInfo.ActionQueryId.ToString(), _schedulerClient.GetType().FullName);
                    if (_aItem != null)
                    {
                        _ascCtl.Delete(_aItem.ScheduleId);
                    }

                    _aqCtl.Delete(_aqInfo.ActionQueryId);                   
                }
                string _url = EditUrl("ViewActions");
                // Passing true ends the response, so no code after the redirect runs.
                Response.Redirect(_url, true);

            }
            else
            {
                ShowErrorMessage("ErrorNoDefinedActionSelected");
            }
        }

        private void btnAddActionQuery_Click(object sender, EventArgs e)
        {
            // A new definition opens the edit view without an id.
            string _url = EditUrl("EditActions");
            Response.Redirect(_url, true);

        }

        private void btnEditActionQuery_Click(object sender, EventArgs e)
        {
            if (lbxActionsQueries.SelectedItem != null)
            {
                // The selected id travels to the edit view as the ActionQueryId URL parameter.
                string _url = EditUrl("ActionQueryId", lbxActionsQueries.SelectedValue, "EditActions");
                Response.Redirect(_url, true);
            }
            else
            {
                ShowErrorMessage("ErrorNoDefinedActionSelected");
            }

        }

        /// <summary>
        /// With localize false the text is shown as given, which lets raw exception messages be
        /// displayed.
        /// </summary>
        private void ShowErrorMessage(string message, bool localize)
        {
            if (localize)
            {
                message = Localization.GetString(message, this.LocalResourceFile);

            }
            pnlMessage.Controls.Add(
                Skin.GetModuleMessageControl(string.Empty, message, ModuleMessage.ModuleMessageType.RedError));
        }

        private void ShowErrorMessage(string message)
        {
            ShowErrorMessage(message, true);
        }

        /// <summary>
        /// Takes text that is already localised; it is not looked up again.
        /// </summary>
        private void ShowWarningMessage(string message)
        {
            pnlMessage.Controls.Add(
             Skin.GetModuleMessageControl(string.Empty, message, ModuleMessage.ModuleMessageType.YellowWarning));
        }


        /// <summary>
        /// Runs the selected definition immediately. The linked query's SQL text is executed, all
        /// of its rows are read into a DataTable, the table is shown in the grid, and then the
        /// table and the definition are passed to the action.
        /// </summary>
        private void btnExecuteActionQuery_Click(object sender, EventArgs e)
        {
            //On execute every computing and settings are executed
            try
            {
                if (lbxActionsQueries.SelectedItem != null)
                {
                    Business.QueryManagerActionsQueriesInfo _aqInfo = _aqCtl.GetItem(Int32.Parse(lbxActionsQueries.SelectedValue));
                    if (_aqInfo != null)
                    {

                        //Select Query
                        ZalneLix.QueryManager.Business.QueryManagerController _qCtl = new ZalneLix.QueryManager.Business.QueryManagerController();
                        ZalneLix.QueryManager.Business.QueryManagerInfo _qInfo = _qCtl.GetItem(_aqInfo.QueryId);

                        try
                        {
                            // DataTable.Load reads the whole reader into memory, so the grid and
                            // the action receive the same rows.
                            IDataReader dr = _qCtl.ExecuteQuery(_qInfo.Query);
                            System.Data.DataTable dt = new System.Data.DataTable();
                            dt.Load(dr);

                            // With no rows the grid is not bound and an error box appears, but
                            // execution continues and the action still runs on the empty table.
                            if (dt.Rows.Count > 0)
                            {
                                dlsResults.DataSource = dt;
                                dlsResults.DataBind();

                                if (dt.Rows.Count == 0)
                                {
                                    dlsResults.Visible = false;
                                    ShowWarningMessage(Localization.GetString("NoItemsFound", LocalResourceFile));

                                }

                            }
                            else
                            {
                                ShowErrorMessage("ErrorNoDataReturned");
                            }
                            Business.QueryManagerActionsController _aCtl = new Business.QueryManagerActionsController();
                            Business.QueryManagerActionsInfo aInfo = _aCtl.GetItem(_aqInfo.ActionId);
                            if (aInfo != null)
                            {
                                // The factory picks the implementation from the action's symbol
                                // string, and that instance processes the query results.
                                IQMAAction qmActionInstance = QMAActionsFactory.GetAction(aInfo.Symbol);
                                qmActionInstance.DoAction(dt, _aqInfo);
                            }
                            else
                            {
                                // Thrown into the catch below, so its message ends up in an error
                                // box.
                                throw new ApplicationException(this.ToString() + ": Action with ActionId provided not found in database (" + "ZalneLix_QM_Actions table)");
                            }
                        }
                        catch (Exception exc)
                        {
                            // Failures in the query, the action lookup or the action itself are
                            // shown with their raw message rather than a resource key, and the
                            // method stops.
                            ShowErrorMessage(exc.Message, false);
                            return;
                        }


                    }
                    else
                    {
                        // A definition deleted since the list was bound ends up here.
                        ShowErrorMessage("ErrorUnknownErrorDuringRefreshing");
                        return;
                    }

                }
                else
                {
                    ShowErrorMessage("ErrorNoDefinedActionSelected");
                }

            }
            catch (Exception exc)
            {
                //Module failed to load
                Exceptions.ProcessModuleLoadException(this, exc);
            }

        }

        /// <summary>
        /// Copies the selected definition under a name that is not used yet, inserts it as a new
        /// record, and adds a disabled copy of its schedule entry that points at the new id.
        /// </summary>
        private void btnCopyActionQuery_Click(object sender, EventArgs e)
        {
            if (lbxActionsQueries.SelectedItem != null)
            {
                Business.QueryManagerActionsQueriesInfo _aqInfo = _aqCtl.GetItem(Int32.Parse(lbxActionsQueries.SelectedValue));                
                if (_aqInfo != null)
                {           
                    //As current method for finding duplicate is comparing exact text, we need to find next available copy no.
                    int _intCopyNo = 0;
                    string _strLocName;
                    int _maxLength = 50;
                    string _strCopyPostfix = String.Empty;
                    Business.QueryManagerActionsQueriesInfo _existingInfo;
                    // Tries the suffixes " 1", " 2" and so on until GetItemByName finds no record
                    // with that name in this portal. The name is capped at 50 characters by
                    // cutting the original so that the suffix still fits. Example: a 49-character
                    // name plus " 1" (2 characters) would make 51, so the first 48 characters are
                    // kept and " 1" is appended, giving 50.
                    do { 
                        _intCopyNo++;
                        _strCopyPostfix = ' ' + _intCopyNo.ToString();
                        if (_strCopyPostfix.Length + _aqInfo.Name.Length > _maxLength)
                        {
                            _strLocName = _aqInfo.Name.Substring(0, _maxLength - _strCopyPostfix.Length) + _strCopyPostfix;                
                        }
                        else
                        {
                            _strLocName = _aqInfo.Name + _strCopyPostfix;
                        }
                        //Existing record would be returned only if duplicate exists
                        _existingInfo = _aqCtl.GetItemByName(PortalId, _strLocName);                    
                    } while (_existingInfo != null);

                    //Here we require that _strLocName doesn't match any stored query name.
                    _aqInfo.Name = _strLocName;

                    //add scheduler for this action
                    int _originalSchedulesQueryId = _aqInfo.ActionQueryId;
                    // Resetting the id to the null sentinel before Add makes it insert a new row.
                    // The returned id replaces it, and the original id, saved just above, is used
                    // to find the old schedule.
                    _aqInfo.ActionQueryId = Null.NullInteger;                    
                    _aqInfo.ActionQueryId = _aqCtl.Add(_aqInfo);
                    //Add new schedule
                    ASControl _ascCtl = new ASControl();
                    QMASchedulerClient _schedulerClient = new QMASchedulerClient();
                    ASInfo aItem = _ascCtl.GetItemByObject(_originalSchedulesQueryId.ToString(), _schedulerClient.GetType().FullName);
                    if (aItem != null)
                    {
                        // The fetched schedule entry is redirected to the new id and switched off
                        // before it is added, so the copy starts disabled.
                        aItem.ObjectParams = _aqInfo.ActionQueryId.ToString();
                        aItem.Enabled = false;
                        _ascCtl.Add(aItem);
                    }

                    string _url = EditUrl("ViewActions");
                    Response.Redirect(_url, true); 
                }


            }
            else
            {
                ShowErrorMessage("ErrorNoDefinedActionSelected");
            }

        }

        private void lbtnViewQueries_Click(object sender, EventArgs e)
        {
            // Navigates back to the module's default view.
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), true);

        }
    }
}
