/*
 * Edits the settings of the e-mail action: the To, Cc, Bcc and From addresses, the subject and the
 * body. GetActionParams writes the action symbol "EMAIL", format version "1" and the six text box
 * values into a MooXmlStringList and returns its text. InitializeEditor reads the same keys back
 * from a stored action-query record. For a new action query it prefills the From box with the
 * signed-in user's e-mail. The editor host makes this control visible and initializes it before it
 * reads the parameters when saving.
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
    ///	This is the Email Action Editor
    /// </summary>
    public class EmailEditor : PortalModuleBase, IQMAActionEditor
    {
        protected TextBox txtToAddress;
        protected TextBox txtCcAddress;
        protected TextBox txtBccAddress;
        protected TextBox txtFromAddress;
        protected TextBox txtSubject;
        protected TextBox txtEmailBody;
        protected Panel pnlMessage;

        #region IQMAActionEditor Members

        /// <summary>
        /// Values are stored exactly as typed, without trimming or address checks, so an empty box
        /// gives an empty value.
        /// </summary>
        public string GetActionParams()
        {
            MooXmlStringList l = new MooXmlStringList();
            l.AddParam("ZalneLix.QMActions.ActionSymbol", "EMAIL");
            l.AddParam("ZalneLix.QMActions.ActionVersion", "1");
            l.AddParam("ToAddress", this.txtToAddress.Text);
            l.AddParam("CcAddress", this.txtCcAddress.Text);
            l.AddParam("BccAddress", this.txtBccAddress.Text);
            l.AddParam("FromAddress", this.txtFromAddress.Text);
            l.AddParam("Subject", this.txtSubject.Text);
            l.AddParam("EmailBody", this.txtEmailBody.Text);
            return l.GetText();
        }

        /// <summary>
        /// Null.NullInteger marks a new action query, and any other id loads the stored record. An
        /// empty stored parameter string leaves every box unchanged.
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
                        // A different symbol means the stored text was saved by another action's
                        // editor, so no box is filled and an error is shown.
                        if (s != "EMAIL")
                        {
                            ShowErrorMessage("ErrorInternalModuleIntegrationError");
                            return;
                        }
                        // The boxes are filled one after another. If reading a value throws, the
                        // boxes already set keep their new text and the rest keep their old text
                        // while the error is shown.
                        txtFromAddress.Text = l.GetParamValue("FromAddress");
                        txtToAddress.Text = l.GetParamValue("ToAddress");
                        txtCcAddress.Text = l.GetParamValue("CcAddress");
                        txtBccAddress.Text = l.GetParamValue("BccAddress");
                        txtSubject.Text = l.GetParamValue("Subject");
                        txtEmailBody.Text = l.GetParamValue("EmailBody");
                    }
                    catch
                    {
                        ShowErrorMessage("ErrorReadingActionParameters");
                    }
                }
            }
            else
            {

                // Only an empty From box is filled. An address the user has already typed
                // therefore survives a re-initialization, for example when the action drop-down on
                // the edit page changes.
                if (this.txtFromAddress.Text == string.Empty)
                {
                    txtFromAddress.Text = this.UserInfo.Email;
                }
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
            // Takes a resource key, looks it up in the local resource file and adds the text to
            // pnlMessage as a red message.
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
