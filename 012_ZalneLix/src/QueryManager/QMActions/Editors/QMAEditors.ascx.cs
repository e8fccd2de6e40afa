/*
 * Hosts the roles, e-mail, no-action and delete-user editors and shows at most one of them: the
 * one that matches the chosen action. SetEditor and InitializeEditor hide every editor, resolve
 * the action's symbol from the database, then show and initialize the matching editor.
 * GetActionParams later asks whichever editor is visible for its parameter text. The page must
 * therefore have a visible editor before it calls GetActionParams, which it gets from SetEditor or
 * InitializeEditor.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using ZalneLix.QueryManager.QMActions.Components;
using ZalneLix.QueryManager.QMActions.Business;


namespace ZalneLix.QueryManager.QMActions.Editors
{
    /// <summary>
    ///	This is the Root manager for Action Editors
    /// </summary>
    public class QMAEditors : PortalModuleBase
    {
        protected Panel pnlMessage;
        protected RolesEditor QMARolesEditor;
        protected EmailEditor QMAEmailEditor;
        protected NoActionEditor QMANoActionEditor;
        protected DeleteUserEditor QMADeleteUserEditor;

        #region IQMAActionEditor Members

        /// <summary>
        /// If no editor is visible, GetVisibleEditor throws. That happens after SetEditor or
        /// InitializeEditor could not resolve an action.
        /// </summary>
        public string GetActionParams()
        {
            IQMAActionEditor c = GetVisibleEditor();
            return c.GetActionParams();
        }

        /// <summary>
        /// Editors are tested in a fixed order with roles first, so if more than one were visible
        /// the earliest one wins. If none is visible, an exception with localized text is thrown.
        /// </summary>
        private IQMAActionEditor GetVisibleEditor()
        {
            if (this.QMARolesEditor.Visible == true)
            {
                return this.QMARolesEditor;
            }
            else if (this.QMAEmailEditor.Visible == true)
            {
                return this.QMAEmailEditor;
            }
            else if (this.QMANoActionEditor.Visible == true)
            {
                return this.QMANoActionEditor;
            }
            else if (this.QMADeleteUserEditor.Visible == true)
            {
                return this.QMADeleteUserEditor;
            }
            else
            {
                throw (new Exception(Localization.GetString("ErrorNoControlVisible", this.LocalResourceFile)));
            }
        }

        /// <summary>
        /// Maps an action symbol to its editor. An unknown symbol shows an error and returns null,
        /// and both callers check for null before using the result.
        /// </summary>
        private IQMAActionEditor GetSelectedEditor(string actionSymbol)
        {
            switch (actionSymbol)
            {
                case "ROLES":
                    return this.QMARolesEditor;
                case "EMAIL":
                    return this.QMAEmailEditor;
                case "NOACTION":
                    return this.QMANoActionEditor;
                case "DELETEUSER":
                    return this.QMADeleteUserEditor;
            }
            ShowErrorMessage("ErrorUnknowActionSymbol");
            return null;
        }

        /// <summary>
        /// Both SetEditor and InitializeEditor call this first, so the editor shown before never
        /// stays visible beside the new one.
        /// </summary>
        private void HideAllActionEditors()
        {
            this.QMARolesEditor.Visible = false;
            this.QMAEmailEditor.Visible = false;
            this.QMANoActionEditor.Visible = false;
            this.QMADeleteUserEditor.Visible = false;
        }

        /// <summary>
        /// Used when an action is picked for an action query. The editor is initialized with
        /// Null.NullInteger, so it shows its defaults rather than stored settings. An unknown
        /// action id leaves every editor hidden.
        /// </summary>
        public void SetEditor(int actionId)
        {
            HideAllActionEditors();
            IQMAActionEditor editor;
            QueryManagerActionsController aCtl = new QueryManagerActionsController();
            QueryManagerActionsInfo a = aCtl.GetItem(actionId);
            if (a == null)
            {
                ShowErrorMessage("ErrorActionNotFound");
            }
            else
            {
                editor = GetSelectedEditor(a.Symbol);
                if (editor != null)
                {
                    editor.Visible = true;
                    editor.InitializeEditor(Null.NullInteger, false);
                }
            }
        }

        /// <summary>
        /// Used when an existing action query is edited. The record supplies the action id, the
        /// action supplies the symbol, and the chosen editor loads the stored parameters. If either
        /// lookup returns null, an error is shown and every editor stays hidden.
        /// </summary>
        public void InitializeEditor(int actionQueryId)
        {
            HideAllActionEditors();
            QueryManagerActionsQueriesController cqaCtl = new QueryManagerActionsQueriesController();
            QueryManagerActionsQueriesInfo cqa = cqaCtl.GetItem(actionQueryId);
            if (cqa == null)
            {
                ShowErrorMessage("ErrorDefinedActionNotFound");
            }
            else
            {
                QueryManagerActionsController aCtl = new QueryManagerActionsController();
                QueryManagerActionsInfo a = aCtl.GetItem(cqa.ActionId);
                if (a == null)
                {
                    ShowErrorMessage("ErrorActionNotFound");
                }
                else
                {
                    IQMAActionEditor editor = GetSelectedEditor(a.Symbol);
                    if (editor != null)
                    {
                        editor.Visible = true;
                        editor.InitializeEditor(actionQueryId, true);
                    }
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

        //Gestion de l'affichage des erreurs
        private void ShowErrorMessage(string message)
        {
            // Unlike the editors' version, this shows the text exactly as passed, with no resource
            // lookup, so callers here end up showing the key itself.
            pnlMessage.Controls.Add(Skin.GetModuleMessageControl("", message, ModuleMessage.ModuleMessageType.RedError));
        }

        #endregion

        #region Methods

        private void InitializeComponent()
        {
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
    }
}
