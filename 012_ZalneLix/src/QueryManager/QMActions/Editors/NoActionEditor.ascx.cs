/*
 * Editor for the action that does nothing. It has no inputs, so GetActionParams returns only the
 * symbol "NOACTION" and format version "1" as MooXmlStringList text, and InitializeEditor loads
 * nothing. It has the same members as the other action editors, so the editor host can show,
 * initialize and read it in the same way as any of them.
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
    ///	This is the No Action Action Editor Manager
    /// </summary>
    public class NoActionEditor : PortalModuleBase, IQMAActionEditor
    {
        protected Panel pnlMessage;

        #region IQMAActionEditor Members

        /// <summary>
        /// The symbol is still written so that the stored parameters name the action they were
        /// saved for, which the other editors check when they read their own parameters back.
        /// </summary>
        public string GetActionParams()
        {
            MooXmlStringList l = new MooXmlStringList();
            l.AddParam("ZalneLix.QMActions.ActionSymbol", "NOACTION");
            l.AddParam("ZalneLix.QMActions.ActionVersion", "1");
            return l.GetText();
        }

        /// <summary>
        /// Both arguments are ignored because the stored parameters hold no settings to restore.
        /// </summary>
        public void InitializeEditor(int ActionQueryId, bool readFromConfig)
        {
            return;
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
            // Looks up the resource key in the local resource file and adds the text as a red
            // message.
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
