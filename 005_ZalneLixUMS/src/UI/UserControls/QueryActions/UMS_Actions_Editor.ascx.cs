/*
 * Hosts a set of action editor controls and keeps exactly one visible, the one matching a query
 * action's type. SetEditor chooses the editor for a new action, and InitializeEditor chooses it
 * from the stored QueryActionInfo. Both hide every editor first, show the chosen one and
 * initialise it. GetActionParams later reads the parameters from whichever editor is still
 * visible, so it relies on one of those two calls having run first.
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common.Utilities;
using ZalneLix.UMS.UI.UserControls.QueryActions.Actions;
using ZalneLix.UMS.BLL;
using ZalneLix.UMS.Tools.Actions;
using DotNetNuke.UI.Skins;

namespace ZalneLix.UMS.UI.UserControls.QueryActions
{
	public class UMS_QMAEditors : DotNetNuke.Entities.Modules.PortalModuleBase
	{

		#region Controls

		protected Panel _pnlMessage;
		protected UMS_Action_EmailEditor ctlEmailEditor;
		protected UMS_Action_NoActionEditor ctlNoActionEditor;
		protected UMS_Action_DeleteUserEditor ctlDeleteUserEditor;
		protected UMS_Action_RolesEditor ctlRolesEditor;
		protected UMS_Action_ForceUpdatePassword ctlForceUpdatePassword;

		#endregion

		#region Public Methods

		/// <summary>
		/// Delegates to the visible editor, so it throws the localized "ErrorNoControlVisible"
		/// exception when no editor is showing.
		/// </summary>
		public string GetActionParams()
		{
			IQMAActionEditor editor = GetVisibleEditor();
			return editor.GetActionParams();
		}

		/// <summary>
		/// Checks the editors in a fixed order and returns the first visible one; because the
		/// setters hide all editors first, at most one should match.
		/// </summary>
		private IQMAActionEditor GetVisibleEditor()
		{
			if (ctlEmailEditor.Visible)
				return ctlEmailEditor;
			if (ctlDeleteUserEditor.Visible)
				return ctlDeleteUserEditor;
			if (ctlRolesEditor.Visible)
				return ctlRolesEditor;
			if (ctlNoActionEditor.Visible)
				return ctlNoActionEditor;
			if (ctlForceUpdatePassword.Visible)
				return ctlForceUpdatePassword;
			throw new Exception(Localization.GetString("ErrorNoControlVisible", LocalResourceFile));
		}

		/// <summary>
		/// Maps each QueryActions value to its editor; an unmapped value shows an error message and
		/// returns null, which both callers treat as "show nothing".
		/// </summary>
		private IQMAActionEditor GetSelectedEditor(Tools.Consts.QueryActions action)
		{
			switch (action)
			{
				case Tools.Consts.QueryActions.SendEmail:
					return ctlEmailEditor;
				case Tools.Consts.QueryActions.DeleteUsers:
					return ctlDeleteUserEditor;
				case Tools.Consts.QueryActions.RolesSwitching:
					return ctlRolesEditor;
				case Tools.Consts.QueryActions.NoAction:
					return ctlNoActionEditor;
				case Tools.Consts.QueryActions.ForceUpdatePassword:
					return ctlForceUpdatePassword;

				default:
					showErrorMessage("ErrorUnknowActionSymbol");
					return null;
			}
		}

		private void hideAllActionEditors()
		{
			ctlNoActionEditor.Visible = false;
			ctlEmailEditor.Visible = false;
			ctlDeleteUserEditor.Visible = false;
			ctlRolesEditor.Visible = false;
			ctlForceUpdatePassword.Visible = false;
		}

		/// <summary>
		/// For a new action, the editor gets Null.NullInteger as its id and false to mark that no
		/// stored action is loaded.
		/// </summary>
		public void SetEditor(Tools.Consts.QueryActions action)
		{
			// Hiding first guarantees that GetVisibleEditor finds only the editor chosen here.
			hideAllActionEditors();
			IQMAActionEditor editor = GetSelectedEditor(action);
			if (editor == null) return;
			editor.Visible = true;
			editor.InitializeEditor(Null.NullInteger, false);
		}

		/// <summary>
		/// Loads the stored action and casts its numeric ActionId to the enum to pick the editor;
		/// an unknown id leaves all editors hidden and shows an error.
		/// </summary>
		public void InitializeEditor(int actionQueryId)
		{
			hideAllActionEditors();
			QueryActionsController qaCtrl = new QueryActionsController();
			QueryActionInfo qaInfo = qaCtrl.GetItem(actionQueryId);
			if (qaInfo == null)
			{
				showErrorMessage("ErrorDefinedActionNotFound");
				return;
			}
			IQMAActionEditor editor = GetSelectedEditor((Tools.Consts.QueryActions)qaInfo.ActionId);
			if (editor == null) return;
			editor.Visible = true;
			// Passes the real id and true, so the editor loads its existing settings.
			editor.InitializeEditor(actionQueryId, true);
		}

		#endregion

		#region Event Handlers

		private void Page_Load(object sender, EventArgs e)
		{
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Adds a red module message to the message panel; repeated calls add more messages rather
		/// than replacing the earlier one.
		/// </summary>
		private void showErrorMessage(string message)
		{
			_pnlMessage.Controls.Add(Skin.GetModuleMessageControl("", message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError));
		}

		#endregion

		#region Web Form Designer generated code

		/// <summary>
		/// Raises OnInit event
		/// </summary>
		/// <param name="e">Event Args</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			initializeComponent();
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void initializeComponent()
		{
			Load += new EventHandler(Page_Load);
		}

		#endregion

	}
}
