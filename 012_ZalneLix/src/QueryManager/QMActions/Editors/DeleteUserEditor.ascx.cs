/*
 * Edits the settings of the delete-user action, which are two check boxes: one to notify the user
 * and one to delete admins. GetActionParams writes the action symbol "DELETEUSER", format version
 * "1" and both box states into a MooXmlStringList and returns its text. InitializeEditor reads
 * that text back from a stored action-query record, or clears both boxes for a new one. The editor
 * host shows this control and initializes it before reading its parameters at save time.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZalneLix.QueryManager.QMActions.Components;
using ZalneLix.QueryManager.QMActions.Business;
using Prinorex.MooTools;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

namespace ZalneLix.QueryManager.QMActions.Editors
{
    /// <summary>
    ///	This is the Delete User Action Editor
    /// </summary>
    public class DeleteUserEditor : PortalModuleBase, IQMAActionEditor
    {
        protected CheckBox cbNotifyUser;
        protected CheckBox cbDeleteAdmin;
        protected Panel pnlMessage;

        #region IQMAActionEditor Members

        /// <summary>
        /// The symbol and version keys let a later reader check which action the text belongs to
        /// before reading the option keys; the box states are stored as bool.ToString(), so "True"
        /// or "False".
        /// </summary>
        public string GetActionParams()
        {
            MooXmlStringList l = new MooXmlStringList();
            l.AddParam("ZalneLix.QMActions.ActionSymbol", "DELETEUSER");
            l.AddParam("ZalneLix.QMActions.ActionVersion", "1");
            l.AddParam("Notify", cbNotifyUser.Checked.ToString());
            l.AddParam("DeleteAdmin", cbDeleteAdmin.Checked.ToString());
            return l.GetText();
        }

        /// <summary>
        /// Null.NullInteger marks a new action query, so both boxes are reset. Any other id loads
        /// that record and restores the boxes from its parameters. An empty stored parameter string
        /// leaves the boxes as they are.
        /// </summary>
        public void InitializeEditor(int ActionQueryId, bool readFromConfig)
        {
            if (ActionQueryId != Null.NullInteger)
            {
                QueryManagerActionsQueriesController aqCtl = new QueryManagerActionsQueriesController();
                QueryManagerActionsQueriesInfo qai = aqCtl.GetItem(ActionQueryId);
                if (qai.ActionParams.Length != 0)
                {
                    MooXmlStringList l = new MooXmlStringList();
                    try
                    {
                        l.SetText(qai.ActionParams);

                        String s = l.GetParamValue("ZalneLix.QMActions.ActionSymbol");
                        // A stored symbol other than "DELETEUSER" means the parameters belong to
                        // another action, so the boxes are not touched.
                        if (s != "DELETEUSER")
                        {
                            ShowErrorMessage("ErrorInternalModuleIntegrationError");
                            return;
                        }
                        // The comparison is against bool.ToString(), which is "True". A stored
                        // "False", a missing key or a lower-case "true" all leave the box
                        // unchecked.
                        cbNotifyUser.Checked = l.GetParamValue("Notify") == true.ToString();
                        cbDeleteAdmin.Checked = l.GetParamValue("DeleteAdmin") == true.ToString();
                    }
                    catch
                    {
                        // Any exception while parsing or reading is shown as a localized error
                        // instead of reaching the page.
                        ShowErrorMessage("ErrorReadingActionParameters");
                    }
                }
            }
            else
            {
                cbNotifyUser.Checked = false;
                cbDeleteAdmin.Checked = false;
            }
        }

        #endregion


        #region Event Handlers

        private void Page_Load(System.Object sender, System.EventArgs e)
        {
            if (Page.IsPostBack == false)
            {
            }
        }

        #endregion

        #region Private Methods

        // Shows a red error message.
        private void ShowErrorMessage(string message)
        {
            // The argument is a resource key, which is looked up in this control's local resource
            // file before it is shown.
            pnlMessage.Controls.Add(Skin.GetModuleMessageControl("", Localization.GetString(message, this.LocalResourceFile), ModuleMessage.ModuleMessageType.RedError));
        }

        #endregion

        #region Methods

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(Page_Load);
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
    }
}
