/*
 * Edit page for an action query, which is a named pairing of a stored query with an action,
 * together with its schedule. On first load it fills the query and action drop-downs, shows the
 * matching action editor through QMAEditors and loads any existing schedule into ASEdit. The id
 * being edited comes from the ActionQueryId request parameter, which is read again on every
 * request. On update it validates the name and the selections and saves the action query with the
 * editor's parameter text. It then creates or updates a scheduler entry keyed by the action query
 * id and the QMASchedulerClient class name, and redirects back.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZalneLix.QueryManager.QMActions.Business;
using ZalneLix.QueryManager.Business;
using ZalneLix.QueryManager.QMActions.Components;
using ZalneLix.QueryManager.Tools;
using Prinorex.MooTools;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

namespace ZalneLix.QueryManager.QMActions
{
    /// <summary>
    ///	Edits a defined action on a query and its schedule
    /// </summary>
    public class QueryManagerEdit : PortalModuleBase
    {
        protected LinkButton cmdUpdate;
        protected Panel pnlMessage;
        protected TextBox tbxQueryDescription;
        protected LinkButton cmdCancel;
        protected TextBox tbxActionQueryName;
        protected DropDownList ddlChooseQuery;
        protected DropDownList ddlChooseAction;
        protected ZalneLix.QueryManager.QMActions.Editors.QMAEditors QMAEditors;
        protected ZalneLix.AdvancedScheduler.ASEdit ASEdit;

        /// <summary>
        /// The controllers are created again in every Page_Load, postbacks included, because the
        /// click handlers use them.
        /// </summary>
        QueryManagerActionsQueriesController _aqCtl = null;
        QueryManagerActionsController _aCtl = null;
        QueryManagerController _qCtl = null;

        /// <summary>
        /// Null.NullInteger when the request has no usable ActionQueryId, which the page treats as
        /// creating a new action query.
        /// </summary>
        private int _actionQueryId;

        #region Event Handlers

        private void Page_Load(System.Object sender, System.EventArgs e)
        {
            _qCtl = new QueryManagerController();
            _aqCtl = new QueryManagerActionsQueriesController();
            _aCtl = new QueryManagerActionsController();
            try
            {
                // A missing parameter or non-numeric text makes int.Parse throw, and the catch
                // handles it. For example, "ActionQueryId=12" gives 12, while no parameter or
                // "abc" gives Null.NullInteger.
                _actionQueryId = int.Parse(Request.Params["ActionQueryId"]);
            }
            catch
            {
                _actionQueryId = Null.NullInteger;
            }

            if (Page.IsPostBack == false)
            {
                //Load up combo to choose the Query
                ArrayList arlQueries = _qCtl.GetAll();
                ddlChooseQuery.DataSource = arlQueries;
                ddlChooseQuery.DataTextField = "Name";
                ddlChooseQuery.DataValueField = "QueryId";
                ddlChooseQuery.DataBind();

                //Load up combo to choose the Action
                ArrayList arlAction = _aCtl.GetAll();
                ddlChooseAction.DataSource = arlAction;
                ddlChooseAction.DataTextField = "Name";
                ddlChooseAction.DataValueField = "ActionId";
                ddlChooseAction.DataBind();

                //Set default action to NoAction
                Tools.Utils.ddlSelectItemByText(ddlChooseAction, "No Action");
                // In edit mode the editor is chosen from the stored record's action, not from the
                // drop-down. For a new action query it follows the drop-down, which holds whatever
                // item the preceding Tools.Utils call left selected.
                if (_actionQueryId != Null.NullInteger)
                {
                    QMAEditors.InitializeEditor(_actionQueryId);
                }
                else
                {
                    if (ddlChooseAction.SelectedItem != null)
                    {
                        int actionId = int.Parse(ddlChooseAction.SelectedValue);
                        QMAEditors.SetEditor(actionId);
                    }
                }


                //Schedule
                ASEdit.DoEnabled(false);
                // The schedule is looked up by the action query id as text plus the full type name
                // of QMASchedulerClient, the same key that cmdUpdate_Click saves under. If nothing
                // matches, the schedule editor stays disabled with its defaults.
                if (_actionQueryId != Null.NullInteger)
                {
                    ZalneLix.AdvancedScheduler.ASControl asc = new ZalneLix.AdvancedScheduler.ASControl();
                    QMASchedulerClient qmas = new QMASchedulerClient();
                    ZalneLix.AdvancedScheduler.ASInfo asi = asc.GetItemByObject(_actionQueryId.ToString(), qmas.GetType().FullName);
                    if (asi != null)
                    {
                        ASEdit.SetConfig(asi.StartingParams);
                        ASEdit.DoEnabled(asi.Enabled);
                    }
                }

                //Read the queryAction if in ediit mode
                if (_actionQueryId != Null.NullInteger)
                {
                    QueryManagerActionsQueriesInfo cqa = _aqCtl.GetItem(_actionQueryId);
                    // These assignments run last, so in edit mode they override the "No Action"
                    // default chosen above with the stored query and action.
                    if (cqa != null)
                    {
                        tbxActionQueryName.Text = cqa.Name;
                        ddlChooseAction.SelectedValue = cqa.ActionId.ToString();
                        ddlChooseQuery.SelectedValue = cqa.QueryId.ToString();
                    }
                }
            }
        }


        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            // The second argument ends the response, so no later page processing runs.
            Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), true);
        }

        //Update the Query
        private void cmdUpdate_Click(object sender, System.EventArgs e)
        {
            if (Page.IsValid == true)
            {
                //Verify information before sending off
                string actionQueryName = tbxActionQueryName.Text.Trim();
                // Names are checked after trimming, so an all-space name counts as empty. A
                // 50-character name is accepted and a 51-character name is refused.
                if (actionQueryName.Length == 0)
                {
                    ShowErrorMessage("InvalidActionQueryName");
                    return;
                }
                if (actionQueryName.Length > 50)
                {
                    ShowErrorMessage("ActionQueryNameTooLong");
                    return;
                }

                int queryId;
                if (ddlChooseQuery.SelectedItem != null)
                {
                    queryId = int.Parse(ddlChooseQuery.SelectedValue);
                }
                else
                {
                    ShowErrorMessage("ErrorNoQueryChosen");
                    return;
                }

                int actionId;
                if (ddlChooseAction.SelectedItem != null)
                {
                    actionId = int.Parse(ddlChooseAction.SelectedValue);
                }
                else
                {
                    ShowErrorMessage("ErrorNoActionChosen");
                    return;
                }

                //Validates if QueryAction alredy exists
                QueryManagerActionsQueriesInfo cqaTemp = _aqCtl.GetItemByName(PortalId, actionQueryName);
                // A name already used by a different action query is refused. Finding the same id
                // means this record is being saved under its own name.
                if (cqaTemp != null)
                {
                    if (cqaTemp.ActionQueryId != _actionQueryId)
                    {
                        ShowErrorMessage("ErrorActionQueryWithThisNameAlreadyExists");
                        return;
                    }
                }



                QueryManagerActionsQueriesInfo cqa;

                // When no record has this name, a new object is built with the page's id. That id
                // is Null.NullInteger for a new action query, or the edited id when an existing
                // one is being renamed.
                if (cqaTemp == null) //Insert
                {
                    cqa = new QueryManagerActionsQueriesInfo();
                    cqa.ActionQueryId = _actionQueryId;
                }
                else //Edit
                {
                    cqa = cqaTemp;
                }


                cqa.PortalId = PortalId;
                cqa.Name = actionQueryName;
                cqa.QueryId = queryId;
                cqa.ActionId = actionId;

                // The text comes from whichever action editor is visible, which
                // ddlChooseAction_SelectedIndexChanged keeps matched to the selected action. If no
                // editor is visible, this call throws.
                cqa.ActionParams = QMAEditors.GetActionParams();

                // Whether to insert or update depends on the page's id, not on the name lookup
                // above. After Add, the returned id is kept so the schedule below can be keyed by
                // it.
                if (_actionQueryId != Null.NullInteger)
                {
                    _aqCtl.Update(cqa);
                }
                else //Insert
                {
                    cqa.ActionQueryId = _aqCtl.Add(cqa);
                }


                string sched = ASEdit.GetConfig();
                ZalneLix.AdvancedScheduler.ASControl asc = new ZalneLix.AdvancedScheduler.ASControl();
                QMASchedulerClient qmas = new QMASchedulerClient();
                ZalneLix.AdvancedScheduler.ASInfo asi = asc.GetItemByObject(cqa.ActionQueryId.ToString(), qmas.GetType().FullName);
                // A missing schedule entry is built from the scheduler client's class path, its
                // assembly's short name and the action query id as object parameter. For example,
                // "Some.Assembly, Version=..., Culture=neutral" is cut at the first comma to
                // "Some.Assembly".
                if (asi == null)
                {
                    asi = new ZalneLix.AdvancedScheduler.ASInfo();
                    Type type = qmas.GetType();
                    asi.ObjectClassPath = type.FullName;
                    string assemblyName = type.Assembly.FullName;
                    if (assemblyName.IndexOf(",") >= 0)
                    {
                        assemblyName = assemblyName.Substring(0, assemblyName.IndexOf(","));
                    }
                    asi.ObjectAssemblyName = assemblyName;
                    asi.ObjectParams = cqa.ActionQueryId.ToString();
                }

                // The enabled flag, configuration string and next start are set on every save. The
                // next start is computed from the schedule text relative to the current local
                // time.
                asi.Enabled = ASEdit.IsEnabled();
                asi.StartingParams = sched;
                ZalneLix.AdvancedScheduler.ASConfigController ascc = new ZalneLix.AdvancedScheduler.ASConfigController();
                ascc.SetFromConfigString(sched);
                asi.NextStart = ascc.GetNextStart(DateTime.Now);

                // Whether to add or update depends only on ScheduleId. An entry found above is
                // updated, and for a newly built one the result follows from the ScheduleId it was
                // created with.
                if (asi.ScheduleId == Null.NullInteger)
                {
                    asc.Add(asi);
                }
                else
                {
                    asc.Update(asi);
                }

                Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), true);

            }
            else
            {
                return;
            }
        }

        #endregion

        #region Private Methods

        //Gestion de l'affichage des erreurs
        private void ShowErrorMessage(string message)
        {
            // Callers pass resource keys, and only the localized text is shown.
            message = Localization.GetString(message, this.LocalResourceFile);
            pnlMessage.Controls.Add(Skin.GetModuleMessageControl("", message, ModuleMessage.ModuleMessageType.RedError));
        }

        #endregion

        #region Methods

        private void InitializeComponent()
        {
            this.ddlChooseAction.SelectedIndexChanged += new System.EventHandler(this.ddlChooseAction_SelectedIndexChanged);
            this.cmdUpdate.Click += new EventHandler(cmdUpdate_Click);
            this.cmdCancel.Click += new EventHandler(cmdCancel_Click);
            Load += new EventHandler(Page_Load);

        }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
        }

        /// <summary>
        /// Changing the action calls SetEditor, which resets the newly shown editor to that
        /// action's defaults. Settings typed into the previous editor are not carried over.
        /// </summary>
        private void ddlChooseAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlChooseAction.SelectedItem != null)
            {
                int actionId = int.Parse(ddlChooseAction.SelectedValue);
                QMAEditors.SetEditor(actionId);

            }
            else
            {
            }
        }
    }
}
