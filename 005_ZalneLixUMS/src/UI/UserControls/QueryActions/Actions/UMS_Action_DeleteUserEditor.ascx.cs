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
    /// ASCX - editor pre akciu mazania pouzivatela.
    /// </summary>
    public class UMS_Action_DeleteUserEditor : PortalModuleBase, IQMAActionEditor
    {
        protected CheckBox _cbNotifyUser;
        protected CheckBox _cbDeleteAdmin;
        protected Panel _pnlMessage;

        /// <summary>
        /// Navrati definiciu akcie vo formate pre konfiguraciu akcie.
        /// </summary>
        /// <returns></returns>
        public string GetActionParams()
        {
            // Values are bool.ToString results, "True" or "False", and InitializeEditor compares
            // against the same strings.
            var param = new MooXmlStringList();
            param.AddParam("ZalneLix.QMActions.ActionSymbol", "DELETEUSER");
            param.AddParam("ZalneLix.QMActions.ActionVersion", "1");
            param.AddParam("Notify", _cbNotifyUser.Checked.ToString());
            param.AddParam("DeleteAdmin", _cbDeleteAdmin.Checked.ToString());
             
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
                // readFromConfig is not consulted; any ID other than Null.NullInteger loads the
                // stored params.
                var cntrl = new QueryActionsController();
                QueryActionInfo actionInfo = cntrl.GetItem(actionQueryId);

                // Empty params leave both checkboxes as they are.
                if (actionInfo.ActionParams.Length > 0)          // length is not NULL is checked automatically
                {
                    var xmlData = new MooXmlStringList();
                    try
                    {
                        xmlData.SetText(actionInfo.ActionParams);
                        string symbol = xmlData.GetParamValue("ZalneLix.QMActions.ActionSymbol");
                        // Only "DELETEUSER" is accepted. An empty symbol is rejected too, unlike
                        // in the roles editor.
                        if (symbol != "DELETEUSER")            // Action Params exists but not for me - its probably some another action editor wants mine params (its integration bug) - warning
                        {
                            showErrorMessage("ErrorInternalModuleIntegrationError");
                            return;
                        }

                        // Any value other than "True" unticks the box.
                        _cbNotifyUser.Checked = xmlData.GetParamValue("Notify") == true.ToString();
                        _cbDeleteAdmin.Checked = xmlData.GetParamValue("DeleteAdmin") == true.ToString();
                    }
                    catch
                    {
                        showErrorMessage("ErrorReadingActionParameters");
                        return;
                    }
                }
            }
            else
            {
                // A new action starts with both options off.
                _cbNotifyUser.Checked = false;
                _cbDeleteAdmin.Checked = false;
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
