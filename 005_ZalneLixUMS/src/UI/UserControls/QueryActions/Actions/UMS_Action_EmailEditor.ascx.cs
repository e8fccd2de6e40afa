namespace ZalneLix.UMS.UI.UserControls.QueryActions.Actions
{
    using System;
    using System.Web.UI.WebControls;

    using ZalneLix.UMS.BLL;
    using ZalneLix.UMS.Tools.Actions;

    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Skins.Controls;

    using Prinorex.MooTools;

    /// <summary>
    /// ASCX - editor pre emailovu akciu.
    /// </summary>
    public class UMS_Action_EmailEditor : PortalModuleBase, IQMAActionEditor
    {
        protected TextBox _txtToAddress;
        protected TextBox _txtCcAddress;
        protected TextBox _txtBccAddress;
        protected TextBox _txtFromAddress;
        protected TextBox _txtSubject;
        protected TextBox _txtEmailBody;
        protected Panel _pnlMessage;

        /// <summary>
        /// Navrati definiciu akcie vo formate pre konfiguraciu akcie.
        /// </summary>
        /// <returns></returns>
        public string GetActionParams()
        {
            // Every field is stored as the raw text box content; nothing here checks the
            // addresses.
            var param = new MooXmlStringList();
            param.AddParam("ZalneLix.QMActions.ActionSymbol", "EMAIL");
            param.AddParam("ZalneLix.QMActions.ActionVersion", "1");
            param.AddParam("ToAddress", _txtToAddress.Text);
            param.AddParam("CcAddress", _txtCcAddress.Text);
            param.AddParam("BccAddress", _txtBccAddress.Text);
            param.AddParam("FromAddress", _txtFromAddress.Text);
            param.AddParam("Subject", _txtSubject.Text);
            param.AddParam("EmailBody", _txtEmailBody.Text);
            
            return param.GetText();
        }

        /// <summary>
        /// Inicializuje editor na zaklade definicie akcie prilozenej k ID akcie.
        /// </summary>
        /// <param name="actionQueryId">Action query ID pre nacitanie akcie z configu.</param>
        /// <param name="readFromConfig">Indikuje, ci sa ma nacitat existujuca konfiguracia. Ak je true, moze ist o existujucu konfiguraciu, ak false ide o novu aktivitu, kde treba nastavit default konfiguraciu.</param>
        public void InitializeEditor(int actionQueryId, bool readFromConfig)
        {
            // no action query ID - its new configuration
            if (actionQueryId != Null.NullInteger)
            {
                // readFromConfig is not consulted; only the ID decides whether stored params are
                // loaded.
                var cntrl = new QueryActionsController();
                QueryActionInfo actionInfo = cntrl.GetItem(actionQueryId);

                // Empty params leave the text boxes unchanged.
                if (actionInfo.ActionParams.Length > 0)          // length is not NULL is checked automatically
                {
                    var xmlData = new MooXmlStringList();
                    try
                    {
                        xmlData.SetText(actionInfo.ActionParams);
                        string symbol = xmlData.GetParamValue("ZalneLix.QMActions.ActionSymbol");
                        // Only "EMAIL" is accepted. Any other or empty symbol aborts before any
                        // field is written.
                        if (symbol != "EMAIL")            // Action Params exists but not for me - its probably some another action editor wants mine params (its integration bug) - warning
                        {
                            showErrorMessage("ErrorInternalModuleIntegrationError");
                            return;
                        }

                        _txtFromAddress.Text = xmlData.GetParamValue("FromAddress");
                        _txtToAddress.Text = xmlData.GetParamValue("ToAddress");
                        _txtCcAddress.Text = xmlData.GetParamValue("CcAddress");
                        _txtBccAddress.Text = xmlData.GetParamValue("BccAddress");
                        _txtSubject.Text = xmlData.GetParamValue("Subject");
                        _txtEmailBody.Text = xmlData.GetParamValue("EmailBody");
                    }
                    catch
                    {
                        showErrorMessage("ErrorReadingActionParameters");
                        return;
                    }
                }
            } else if (_txtFromAddress.Text == string.Empty)
            {
                // A new action defaults the sender to the current user's e-mail, but only when the
                // From box is empty, so a value already entered is kept.
                _txtFromAddress.Text = UserInfo.Email;
            }
        }

        /// <summary>
        /// Event Page_Load.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {

            }
        }

        /// <summary>
        /// Zobrazi chybovu hlasku.
        /// </summary>
        private void showErrorMessage(string message)
        {
            // The message is a resource key looked up in this control's LocalResourceFile.
            _pnlMessage.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl("", Localization.GetString(message, LocalResourceFile), ModuleMessage.ModuleMessageType.RedError));
            return;
        }

        #region Web Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify.
        /// the contents of this method with the code editor.
        /// </summary>
        private void initializeComponent()
        {
            Load += Page_Load;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            initializeComponent();
        }
        #endregion
    }
}
