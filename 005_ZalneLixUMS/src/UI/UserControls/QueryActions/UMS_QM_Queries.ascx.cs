/*
 * Manages saved SQL-style queries: it lists them, adds, edits, deletes and runs them. A list view
 * and an edit panel take turns being visible through changeView. The hidden field carries the id
 * of the query being edited between postbacks. An empty hidden field means the next save creates a
 * new query, and a filled one means it updates that query. All storage and execution go through
 * one QueryController, and execution results are bound straight into the data grid.
 */
using System;
using System.Data;
using System.Web.UI.WebControls;
using ZalneLix.UMS.BLL;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Utilities;
using DotNetNuke.UI.Skins;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.UI.UserControls.QueryActions
{
	public abstract class UMS_Queries : DotNetNuke.Entities.Modules.PortalModuleBase
	{

		#region Controls

		protected ListBox _lbxQueries;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdAddQuery;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdEditQuery;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdDeleteQuery;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdExecuteQuery;
		protected Panel _pnlQueryView;
		protected Panel _pnlQueryEdit;
		protected TextBox _txbQueryName;
		protected TextBox _txbQueryText;
		protected TextBox _txbQueryDescription;
		protected LinkButton _lnkUpdate;
		protected LinkButton _lnkCancel;
		protected HiddenField _hfQueryID;
		protected Panel _pnlMessage;
		protected DataGrid _dgResults;

		#endregion

		#region Private Variables

		private readonly QueryController _qCtrl = new QueryController();
		#endregion

		#region Web Form Designer generated code

		/// <summary>
		/// Raises OnInit event
		/// </summary>
		/// <param name="e">Event Args</param>
		protected override void OnInit(EventArgs e)
		{
			// Wires the load and button handlers before the base initialisation runs.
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
			_cmdAddQuery.Click += _cmdAddQuery_Click;
			_cmdDeleteQuery.Click += _cmdDeleteQuery_Click;
	        _cmdEditQuery.Click += _cmdEditQuery_Click;
			_cmdExecuteQuery.Click += _cmdExecuteQuery_Click;
			_lnkUpdate.Click += _lnkUpdate_Click;
			_lnkCancel.Click += _lnkCancel_Click;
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
			// The delete confirmation and the list binding run only on first load, since the list
			// box keeps its items across postbacks.
			if (IsPostBack == false)
			{
				ClientAPI.AddButtonConfirm(_cmdDeleteQuery, Localization.GetString("DeleteItem"));
				bindQueries();
			}
		}

		protected void _cmdExecuteQuery_Click(object sender, EventArgs e)
		{
			if (_lbxQueries.SelectedItem != null)
			{
				// Clears the grid first, so a failed execution leaves no results from an earlier
				// query on screen.
				_dgResults.DataSource = null;
				_dgResults.DataBind();
				QueryInfo item = _qCtrl.GetItem(int.Parse(_lbxQueries.SelectedValue));
				if (item != null)
				{
					try
					{
						// The returned reader is bound directly as the grid's data source; any
						// execution error is caught and its message is shown to the user.
						IDataReader dr = _qCtrl.ExecuteQuery(item.Query);
						_dgResults.DataSource = dr;
						_dgResults.DataBind();
					}
					catch (Exception ex)
					{
						showErrorMessage(ex.Message);
					}
				}
                else showErrorMessage( Localization.GetString("ErrorUnknownErrorDuringRefreshing", LocalResourceFile));
            }
			else showErrorMessage(Localization.GetString("ErrorNoQuerySelected", LocalResourceFile));
		}

		protected void _cmdEditQuery_Click(object sender, EventArgs e)
		{
			if (_lbxQueries.SelectedItem != null)
			{
				// Stores the selected id so that _lnkUpdate_Click treats the next save as an
				// update of this query.
				_hfQueryID.Value = _lbxQueries.SelectedValue;
                QueryInfo item = _qCtrl.GetItem(int.Parse(_lbxQueries.SelectedValue));
				_txbQueryText.Text = item.Query;
				_txbQueryDescription.Text = item.Description;
				_txbQueryName.Text = item.Name;
				changeView(true);
			}
			else showErrorMessage(Localization.GetString("ErrorNoQuerySelected", LocalResourceFile));
		}

		protected void _cmdDeleteQuery_Click(object sender, EventArgs e)
		{
			if (_lbxQueries.SelectedItem != null)
			{
				_qCtrl.Delete(int.Parse(_lbxQueries.SelectedValue));
				bindQueries();
			}
			else showErrorMessage(Localization.GetString("ErrorNoQuerySelected", LocalResourceFile));
		}

		protected void _cmdAddQuery_Click(object sender, EventArgs e)
		{
			clearEditor();
			changeView(true);
		}

		private void bindQueries()
		{
			_lbxQueries.DataSource = _qCtrl.GetAll();
			_lbxQueries.DataBind();
		}

		protected void _lnkCancel_Click(object sender, EventArgs e)
		{
			changeView(false);
		}

		protected void _lnkUpdate_Click(object sender, EventArgs e)
		{
			string queryName = _txbQueryName.Text.Trim();
			string queryDescription = _txbQueryDescription.Text.Trim();
			int queryId = -1;
			// queryId stays -1 when the field is empty, and -1 is the marker for "add new" further
			// down.
			if (!string.IsNullOrEmpty(_hfQueryID.Value)) int.TryParse(_hfQueryID.Value, out queryId);
			// After trimming, the name must be 1 to 50 characters long and the description at most
			// 2000.
			if (queryName.Length == 0)
			{
				showErrorMessage (Localization.GetString("InvalidQueryName", LocalResourceFile));
				return;
			}
			if (queryName.Length > 50)
			{
				showErrorMessage(Localization.GetString("QueryNameTooLong", LocalResourceFile));
				return;
			}
			if (queryDescription.Length > 2000)
			{
				showErrorMessage(Localization.GetString("QueryDescriptionTooLong", LocalResourceFile));
				return;
			}
			// A name lookup that returns a different query's id is a duplicate. For example,
			// renaming query 7 to a name held by query 3 is rejected, while saving query 7 under
			// its own name returns query 7 itself, which is then reused.
			QueryInfo item = _qCtrl.GetItemByName(queryName);
			if (item != null && item.QueryId != queryId)
			{
				showErrorMessage(Localization.GetString("QueryWithThisNameAlreadyExists", LocalResourceFile));
				return;
			}
			// When no query has this name, a new object is built with the current id. That id is
			// -1 for an add, or the edited id when the query was renamed.
			if (item == null) item = new QueryInfo {QueryId = queryId};
			item.Name = queryName;
			item.Query = _txbQueryText.Text;
			item.Description = _txbQueryDescription.Text;
			if (queryId != -1) _qCtrl.Update(item);
			else _qCtrl.Add(item);
			bindQueries();
			// Returning to the list view also clears the hidden id.
			changeView(false);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Clears only the text boxes; the hidden id is expected to be empty already, because
		/// changeView(false) clears it when the edit panel closes.
		/// </summary>
		private void clearEditor()
		{
			_txbQueryDescription.Text = string.Empty;
			_txbQueryName.Text = string.Empty;
			_txbQueryText.Text = string.Empty;
		}

		private void changeView(bool edit)
		{
			_pnlQueryEdit.Visible = edit;
			_pnlQueryView.Visible = !edit;
			// Leaving edit mode forgets the id, so a later Add is not saved as an update of the
			// last edited query.
			if (!edit) _hfQueryID.Value = string.Empty;
		}

		private void showErrorMessage(string message)
		{
			_pnlMessage.Controls.Add(Skin.GetModuleMessageControl("", message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
		}

		#endregion

	}
}
