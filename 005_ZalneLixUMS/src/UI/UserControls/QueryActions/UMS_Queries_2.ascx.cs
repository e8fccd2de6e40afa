/*
 * Lets a portal editor keep saved pairs of a query and an action, run them and schedule them. A
 * front panel lists the portal's query actions with add, edit, copy, delete and execute buttons.
 * Add and edit switch to an edit panel, and the update link saves its name box, query and action
 * lists, action parameter editor and scheduler editor together. The hidden id field carries the
 * record being edited across the postback; empty means a new record. A record's schedule is found
 * by the record id as text plus the full type name of the scheduled-action class, and edit, delete
 * and update all use that same key.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ZalneLix.UMS.BLL;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.UI.UserControls.QueryActions
{
	/// <summary>
	/// Declared abstract. ASP.NET fills the protected control fields from the markup controls with
	/// the same IDs, and InitializeComponent subscribes to their events, so each one must exist in
	/// the markup.
	/// </summary>
	public abstract class UMS_Actions : DotNetNuke.Entities.Modules.PortalModuleBase
	{
    #region Controls

		protected Panel _pnlMessage;
		protected Panel _pnlFront;
		protected Panel _pnlEdit;
		protected ListBox _lbxActionsQueries;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdAddActionQuery;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdEditActionQuery;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdCopyActionQuery;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdDeleteActionQuery;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdExecuteActionQuery;
		protected DataGrid _dgResults;
		protected TextBox _txbActionQueryName;
		protected DropDownList _ddlChooseQuery;
		protected DropDownList _ddlChooseAction;
		protected LinkButton _lnkUpdate;
		protected LinkButton _lnkCancel;
		/// <summary>
		/// Holds the id of the record open in the edit panel as text. It is empty while adding, and
		/// _lnkUpdate_Click turns empty into -1.
		/// </summary>
		protected HiddenField _hfQAID;
		protected Label _lblActionHelp;
		/// <summary>
		/// Shows the parameter editor for the chosen action. Edit sets it up by record id and a
		/// change of action sets it up by action type; save reads its parameters back.
		/// </summary>
		protected UMS_QMAEditors _ctlActionEditors;
		/// <summary>
		/// Edits one schedule as a configuration string. Save copies its enabled flag and its
		/// config into the scheduler record.
		/// </summary>
		protected UMS_ASEdit ctlASEdit;

		#endregion

    #region Web Form Designer generated code

		/// <summary>
		/// Raises OnInit event
		/// </summary>
		/// <param name="e">Event Args</param>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Load += new EventHandler(Page_Load);
			_cmdAddActionQuery.Click += _cmdAddActionQuery_Click;
			_cmdCopyActionQuery.Click += _cmdCopyActionQuery_Click;
			_cmdDeleteActionQuery.Click += _cmdDeleteActionQuery_Click;
			_cmdEditActionQuery.Click += _cmdEditActionQuery_Click;
			_cmdExecuteActionQuery.Click += _cmdExecuteActionQuery_Click; 
			_lnkCancel.Click += _lnkCancel_Click;
			_lnkUpdate.Click += _lnkUpdate_Click;
			_ddlChooseAction.SelectedIndexChanged += _ddlChooseAction_SelectedIndexChanged;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Page initialization event handler.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event args</param>
		private void Page_Load(object sender, EventArgs e)
		{
			if (AJAX.IsInstalled())
			{
				AJAX.RegisterScriptManager();
				ScriptManager.GetCurrent(Page);
			}
			// Only the first request fills the lists. Load runs before click events, so rebinding
			// on a postback would reset the selections the handlers read.
			if (IsPostBack == false)
			{
				setUI();
			}
		}

		/// <summary>
		/// Runs the selected record's query, shows the rows in the grid and passes the whole table
		/// to the record's action. The action is called on the loaded table whether or not it has
		/// rows. Errors while running the query or the action show their message in the message
		/// panel. Errors before that, such as an unparsable selection or a failed lookup, reach the
		/// outer catch and go to the module's exception handling.
		/// </summary>
		protected void _cmdExecuteActionQuery_Click(object sender, EventArgs e)
		{
			try
			{
				if (_lbxActionsQueries.SelectedItem != null)
				{
					QueryActionInfo item = _qaCtrl.GetItem(int.Parse(_lbxActionsQueries.SelectedValue));
					if (item != null)
					{
                        QueryController qCtrl = new QueryController();
						QueryInfo qInfo = qCtrl.GetItem(item.QueryId);
						try
						{
							IDataReader dr = qCtrl.ExecuteQuery(qInfo.Query);
							DataTable dt = new DataTable();
							dt.Load(dr);
                            if (dt.Rows.Count > 0)
                            {
                                _dgResults.DataSource = dt;
                                _dgResults.DataBind();
                            }
						        else showErrorMessage("ErrorNoDataReturned");
							// ActionId holds the enum's integer value, as setUI writes it and
							// _lnkUpdate_Click saves it, so the cast maps it back to the action
							// type the factory expects.
							ZalneLix.UMS.Tools.Actions.IQMAAction action = Tools.Actions.QMAActionsFactory.GetAction((Tools.Consts.QueryActions)item.ActionId);
							action.DoAction(dt, item);
						}
						catch (Exception ex)
						{
							showErrorMessage(ex.Message);
						}
					}
					else showErrorMessage("ErrorUnknownErrorDuringRefreshing");
				}
				else showErrorMessage("ErrorNoDefinedActionSelected");
			}
			catch (Exception exc) //Module failed to load
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		/// <summary>
		/// Fills the edit panel from the selected record, including its schedule, and then shows
		/// the panel.
		/// </summary>
		protected void _cmdEditActionQuery_Click(object sender, EventArgs e)
		{
			if (_lbxActionsQueries.SelectedItem != null)
			{
				// The query list is bound before a value is selected in it, so the stored query id
				// can be found among its items.
				bindQueries();
				int QAId = int.Parse(_lbxActionsQueries.SelectedValue);
				QueryActionInfo qaInfo = _qaCtrl.GetItem(QAId);
				if (qaInfo == null) return;
				// Storing the id makes the next save update this record instead of adding a new
				// one.
				_hfQAID.Value = QAId.ToString();
				_txbActionQueryName.Text = qaInfo.Name;
				Utils.SelectDropDownValue(_ddlChooseQuery, qaInfo.QueryId.ToString());
				Utils.SelectDropDownValue(_ddlChooseAction, qaInfo.ActionId.ToString());
				_ctlActionEditors.InitializeEditor(QAId);
				//initialize advanced scheduler
				ctlASEdit.DoEnabled(false);
				ZalneLix.UMS.AdvancedScheduler.ASControl asm = new ZalneLix.UMS.AdvancedScheduler.ASControl();
				ZalneLix.UMS.Tools.AdvancedScheduler.AdvScheduledAction action = new Tools.AdvancedScheduler.AdvScheduledAction();
				// The scheduler editor was disabled just above, so a record without a schedule
				// shows as off. A schedule that is found restores its config and enabled flag.
				ZalneLix.UMS.AdvancedScheduler.ASInfo objAsInfo = asm.GetItemByObject(QAId.ToString(), action.GetType().FullName);
				if (objAsInfo != null)
				{
					ctlASEdit.SetConfig(objAsInfo.StartingParams);
					ctlASEdit.DoEnabled(objAsInfo.Enabled);
				}
				navigate(true);
			}
			else showErrorMessage("ErrorNoDefinedActionSelected");
		}

		/// <summary>
		/// Removes the selected record together with its schedule. The schedule goes first, while
		/// the record id that keys it is still at hand. The list is rebound even when the record
		/// was not found; the confirm prompt attached in setUI runs in the browser before this
		/// postback.
		/// </summary>
		protected void _cmdDeleteActionQuery_Click(object sender, EventArgs e)
		{
			if (_lbxActionsQueries.SelectedItem != null)
			{
				QueryActionInfo item = _qaCtrl.GetItem(int.Parse(_lbxActionsQueries.SelectedValue));
				if (item != null)
				{
					ZalneLix.UMS.AdvancedScheduler.ASControl asm = new ZalneLix.UMS.AdvancedScheduler.ASControl();
					ZalneLix.UMS.Tools.AdvancedScheduler.AdvScheduledAction action = new Tools.AdvancedScheduler.AdvScheduledAction();
					ZalneLix.UMS.AdvancedScheduler.ASInfo objAsInfo = asm.GetItemByObject(item.ActionQueryId.ToString(), action.GetType().FullName);
					if (objAsInfo != null) asm.Delete(objAsInfo.ScheduleId);
					_qaCtrl.Delete(item.ActionQueryId);
				}
				bindQueryActions();
			}
			else showErrorMessage("ErrorNoDefinedActionSelected");
		}

		protected void _cmdCopyActionQuery_Click(object sender, EventArgs e)
		{
			if (_lbxActionsQueries.SelectedItem != null)
			{
				QueryActionInfo item = _qaCtrl.GetItem(int.Parse(_lbxActionsQueries.SelectedValue));
				if (item == null) return;
				//the copy takes the first free name "<name> N" of at most 50 characters; it has no schedule until it is saved
				string baseName = item.Name;
				// Each pass tries the next number, so names go "Report 1", "Report 2", and so on
				// until GetItemByName finds no record in this portal. For a 49-character base and
				// the postfix " 1", 49 + 2 > 50, so the base is cut to 48 characters and the name
				// is exactly 50.
				for (int copyNo = 1; _qaCtrl.GetItemByName(PortalId, item.Name) != null; copyNo++)
				{
					string postfix = " " + copyNo;
					item.Name = (baseName.Length + postfix.Length > 50 ? baseName.Substring(0, 50 - postfix.Length) : baseName) + postfix;
				}
				// The loaded record itself, with only its name changed, goes to Add, so the copy
				// keeps the query, the action and the parameters.
				_qaCtrl.Add(item);
				bindQueryActions();
			}
			else showErrorMessage("ErrorNoDefinedActionSelected");
		}

		/// <summary>
		/// Clears the form first, so the hidden id is empty and the next save adds a new record.
		/// </summary>
		protected void _cmdAddActionQuery_Click(object sender, EventArgs e)
		{
			clearEditFields();
			navigate(true);
		}

		/// <summary>
		/// Lists only the current portal's query actions.
		/// </summary>
		private void bindQueryActions()
		{
			_lbxActionsQueries.DataSource = _qaCtrl.GetAll(PortalId);
			_lbxActionsQueries.DataBind();
		}

		/// <summary>
		/// Validates the form, saves the record and then creates or updates its schedule. The
		/// checks run in this order: scheduler input, empty name, name over 50 characters, missing
		/// query, missing action, name already taken. The first failure shows its message and
		/// returns before anything is written.
		/// </summary>
		protected void _lnkUpdate_Click(object sender, EventArgs e)
		{
			if (!ctlASEdit.IsValid()) return;
			string queryActionName = _txbActionQueryName.Text.Trim();
			int queryActionId = -1;
			if (!string.IsNullOrEmpty(_hfQAID.Value)) queryActionId = int.Parse(_hfQAID.Value);
			if (queryActionName.Length == 0)
			{
				showErrorMessage("InvalidActionQueryName");
				return;
			}
			if (queryActionName.Length > 50)
			{
				showErrorMessage("ActionQueryNameTooLong");
				return;
			}
			int queryId = -1;
			if (_ddlChooseQuery.SelectedItem != null) queryId = int.Parse(_ddlChooseQuery.SelectedValue);
			else
			{
				showErrorMessage("ErrorNoQueryChosen");
				return;
			}
			int actionId = -1;
			if (_ddlChooseAction.SelectedItem != null) actionId = int.Parse(_ddlChooseAction.SelectedValue);
			else
			{
				showErrorMessage("ErrorNoActionChosen");
				return;
			}
			QueryActionInfo item = _qaCtrl.GetItemByName(PortalId, queryActionName);
			// A record with this name blocks the save only when it is a different record. Finding
			// the record being edited lets a save keep its own name.
			if (item != null && item.ActionQueryId != queryActionId)
			{
				showErrorMessage("ErrorActionQueryWithThisNameAlreadyExists");
				return;
			}
			// When no record has this name, a new object is built with the id from the hidden
			// field, so a renamed record is still updated under its own id.
			if (item == null) item = new QueryActionInfo {ActionQueryId = queryActionId};
			item.PortalId = PortalId;
			item.Name = queryActionName;
			item.QueryId = queryId;
			item.ActionId = actionId;
			item.ActionParams = _ctlActionEditors.GetActionParams();
			// -1 marks a new record. Add returns the new id, and the schedule below needs that id
			// as its key.
			if (queryActionId != -1) _qaCtrl.Update(item);
			else item.ActionQueryId = _qaCtrl.Add(item);
			//save changes in scheduler
			string schedulerConfig = ctlASEdit.GetConfig();
			ZalneLix.UMS.AdvancedScheduler.ASControl ctlSchedConfig = new ZalneLix.UMS.AdvancedScheduler.ASControl();
			ZalneLix.UMS.Tools.AdvancedScheduler.AdvScheduledAction action = new Tools.AdvancedScheduler.AdvScheduledAction();
			ZalneLix.UMS.AdvancedScheduler.ASInfo objAsInfo = ctlSchedConfig.GetItemByObject(item.ActionQueryId.ToString(), action.GetType().FullName);
			if (objAsInfo == null)
			{
				objAsInfo = new ZalneLix.UMS.AdvancedScheduler.ASInfo();
				var type = action.GetType();
				objAsInfo.ObjectClassPath = type.FullName;
				string assemblyName = type.Assembly.FullName;
				// Keeps only the simple assembly name: for "Asm, Version=…, Culture=…" it stores
				// "Asm".
				if (assemblyName != null && assemblyName.IndexOf(",") >= 0) assemblyName = assemblyName.Substring(0, assemblyName.IndexOf(","));
				objAsInfo.ObjectAssemblyName = assemblyName;
				// ObjectParams carries the record id, the same id text used to look the schedule
				// up.
				objAsInfo.ObjectParams = item.ActionQueryId.ToString();
			}
			objAsInfo.Enabled = ctlASEdit.IsEnabled();
			objAsInfo.StartingParams = schedulerConfig;
			var tmpCtrl = new ZalneLix.UMS.AdvancedScheduler.ASConfigController();
			tmpCtrl.SetFromConfigString(schedulerConfig);
			// The next run is worked out from the saved configuration, counted from the server's
			// current local time.
			objAsInfo.NextStart = tmpCtrl.GetNextStart(DateTime.Now);
			// A schedule that has never been stored still has Null.NullInteger as its id, so it is
			// added; a loaded schedule is updated.
			if (objAsInfo.ScheduleId == Null.NullInteger) ctlSchedConfig.Add(objAsInfo);
			else ctlSchedConfig.Update(objAsInfo);
			//change query form view
			bindQueryActions();
			navigate(false);
		}

		/// <summary>
		/// Goes back to the list without saving. The edit fields keep their values until the next
		/// add or edit sets them.
		/// </summary>
		protected void _lnkCancel_Click(object sender, EventArgs e)
		{
			navigate(false);
		}

		/// <summary>
		/// Shows the help text for the chosen action, looked up under "ActionHelp_" plus the enum
		/// member name, and swaps in that action's parameter editor.
		/// </summary>
		protected void _ddlChooseAction_SelectedIndexChanged(object sender, EventArgs e)
		{
			string helpText = Enum.GetName(typeof(Tools.Consts.QueryActions), int.Parse(_ddlChooseAction.SelectedValue));
			_lblActionHelp.Text = Localization.GetString("ActionHelp_" + helpText, LocalResourceFile);
			if (_ddlChooseAction.SelectedItem != null)
			{
				Tools.Consts.QueryActions selectedAction = (Tools.Consts.QueryActions)Enum.Parse(typeof(Tools.Consts.QueryActions), _ddlChooseAction.SelectedValue);
				_ctlActionEditors.SetEditor(selectedAction);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Used only to fill the query list. GetAll is called without a portal id.
		/// </summary>
		private readonly QueryController _qCtrl = new QueryController();
		/// <summary>
		/// Reads and writes the query-action records that every handler works on.
		/// </summary>
		private QueryActionsController _qaCtrl = new QueryActionsController();

		private void clearEditFields()
		{
			_txbActionQueryName.Text = string.Empty;
			_hfQAID.Value = string.Empty;
			_ddlChooseAction.SelectedIndex = -1;
			_ddlChooseQuery.SelectedIndex = -1;
			// A DropDownList with items still reports its first item as selected after
			// SelectedIndex is set to -1. So this branch normally sets up the editor for the first
			// action.
			if (_ddlChooseAction.SelectedItem != null)
			{
				int selectedAction = int.Parse(_ddlChooseAction.SelectedValue);
				_ctlActionEditors.SetEditor((Tools.Consts.QueryActions) selectedAction);
			}
            ctlASEdit.DoEnabled(false);
		}

		/// <summary>
		/// Fills the action list from the enum, then the query list, attaches the delete
		/// confirmation and binds the record list. Each action item shows the localized text for
		/// "Action_" plus the member name and carries the member's integer value.
		/// </summary>
		private void setUI()
		{
			//set combobox
			_ddlChooseAction.Items.Clear();
			foreach (string actionName in Enum.GetNames(typeof(Tools.Consts.QueryActions)))
			{
				int actionId = (int) Enum.Parse(typeof (Tools.Consts.QueryActions), actionName);
				_ddlChooseAction.Items.Add(new ListItem(Localization.GetString("Action_" + actionName, LocalResourceFile), actionId.ToString()));
			}
			//get querylistbox
			bindQueries();
			//eventi general
            ClientAPI.AddButtonConfirm(_cmdDeleteActionQuery, Localization.GetString("DeleteItem"));
			//bind delle query action
			bindQueryActions();
		}

		/// <summary>
		/// Exactly one panel is visible: true shows the edit panel and false shows the list.
		/// </summary>
		private void navigate(bool edit)
		{
			_pnlFront.Visible = !edit;
			_pnlEdit.Visible = edit;
		}

		/// <summary>
		/// The argument is a resource key, localized from this control's resource file. Each call
		/// adds one more red message control to the panel.
		/// </summary>
		private void showErrorMessage(string message)
		{
			message = Localization.GetString(message, LocalResourceFile);
			_pnlMessage.Controls.Add(Skin.GetModuleMessageControl("", message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
		}

		private void bindQueries()
		{
			_ddlChooseQuery.DataSource = _qCtrl.GetAll();
			_ddlChooseQuery.DataBind();
		}

		#endregion
	}
}
