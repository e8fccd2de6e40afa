/*
 * Supplies the editor for a query action that has no user-editable settings. GetActionParams
 * always returns the same two parameters, an action symbol and a version, serialized through
 * MooXmlStringList. InitializeEditor and the first-load branch of Page_Load do nothing, so there
 * is no state to load from or write back to controls.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Common;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using Microsoft.ApplicationBlocks.Data;
using Prinorex.MooTools;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.Tools;
using ZalneLix.Fusion.LS.Client;
using ZalneLix.UMS.Tools.Actions;

namespace ZalneLix.UMS.UI.UserControls.QueryActions.Actions
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// Editor for the action that forces users to update their password.
    /// </summary>
    /// -----------------------------------------------------------------------------
    public class UMS_Action_ForceUpdatePassword : PortalModuleBase, IQMAActionEditor
    {
        /// <summary>
        /// Reads no control or field, so every call returns identical text whatever the page state.
        /// </summary>
        public string GetActionParams()
        {
            MooXmlStringList xmlDoc = new MooXmlStringList();

            // The symbol and version are fixed literals, so any consumer matching on them must use
            // exactly "FORCEUPDATEPASS" and "1".
            xmlDoc.AddParam("ZalneLix.QMActions.ActionSymbol", "FORCEUPDATEPASS");
            xmlDoc.AddParam("ZalneLix.QMActions.ActionVersion", "1");

            return xmlDoc.GetText();
        }

        /// <summary>
        /// Both arguments are ignored because the editor has no fields to fill from a stored
        /// action.
        /// </summary>
        public void InitializeEditor(int ActionQueryId, bool readFromConfig)
        {
        }

        #region Event Handlers

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Page_Load runs when the control is loaded
        /// </summary>
        /// -----------------------------------------------------------------------------
        private void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
            }
        }
        #endregion

        #region "Web Form Designer Generated Code"

        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        /// <summary>
        /// OnInit wires Page_Load through InitializeComponent, which runs before the Load event
        /// fires later in the page lifecycle.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            base.OnInit(e);
            InitializeComponent();
        }

        #endregion

    }
}
