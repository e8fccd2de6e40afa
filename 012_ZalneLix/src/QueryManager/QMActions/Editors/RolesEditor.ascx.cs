/*
 * Lets a user choose which portal roles an action should remove from users and which it should
 * add, and serialises that choice as a parameter list. Three list boxes hold the state: the roles
 * still available, the roles to remove and the roles to add. The link and image buttons move the
 * selected items between these lists. InitializeEditor fills the available list once per instance
 * and can rebuild the two target lists from the parameters stored for an action query.
 * GetActionParams writes the target lists back out behind a symbol and version header. Roles are
 * matched and saved by their name text, not by their id.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common.Utilities;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using ZalneLix.QueryManager.QMActions.Components;

namespace ZalneLix.QueryManager.QMActions.Editors
{
    public class RolesEditor : PortalModuleBase, IQMAActionEditor
    {

        #region Controls declarations

        protected ListBox ListBox2;
        protected ListBox lbxDeleteRole;
        protected ListBox lbxRoles;
        protected ListBox lbxAddRole;
        protected Label lblRemoveRoles;
        protected Label lblAvailableRoles;
        protected Label lblSetRoles;
        protected LinkButton lbtnAddToRemove;
        protected LinkButton lbtnDeleteFromRemove;
        protected Panel pnlMessage;
        protected LinkButton lbtnAddToSet;
        protected ImageButton ImageButton1;
        protected ImageButton ImageButton2;
        protected ImageButton ImageButton3;
        protected ImageButton ImageButton4;
        protected LinkButton lbtnDeleteFromSet;

        #endregion

        #region Public methods

        /// <summary>
        /// The symbol and version entries come first, then one entry per role name: "False" for
        /// removal and "True" for addition, the strings that bool.ToString gives. For example,
        /// removing Editors and adding Members gives Editors=False and Members=True. Role ids are
        /// not written.
        /// </summary>
        public string GetActionParams()
        {
            Prinorex.MooTools.MooXmlStringList _apList = new Prinorex.MooTools.MooXmlStringList();
            _apList.AddParam(Consts.C_ActionSymbol_XmlTag, Consts.C_ActionRolesSymbol);
            _apList.AddParam(Consts.C_ActionVersion_XmlTag, Consts.C_ActionRoles_Version);

            foreach (ListItem lst in this.lbxDeleteRole.Items)
            {
                _apList.AddParam(lst.Text, false.ToString());
            }
            foreach (ListItem lst in this.lbxAddRole.Items)
            {
                _apList.AddParam(lst.Text, true.ToString());
            }
            return _apList.GetText();
        }

        /// <summary>
        /// Instance field, so it starts false on each new control instance; it keeps repeated
        /// InitializeEditor calls on the same instance from binding the available list again.
        /// </summary>
        private bool _isControlInitialized = false;

        /// <summary>
        /// Binds every portal role, showing RoleName as the text and keeping RoleId as the value.
        /// </summary>
        private void InitializeRoles()
        {
            RoleController rc = new RoleController();
            ArrayList arr = rc.GetPortalRoles(this.PortalId);
            lbxRoles.DataSource = arr;
            lbxRoles.DataTextField = "RoleName";
            lbxRoles.DataValueField = "RoleId";
            lbxRoles.DataBind();
            _isControlInitialized = true;
        }

        public void InitializeEditor(int ActionQueryId, bool readFromConfig)
        {
            // Both target lists are emptied so the loaded or default state starts from no chosen
            // roles.
            this.lbxDeleteRole.Items.Clear();
            this.lbxAddRole.Items.Clear();
            if (!_isControlInitialized)
            {
                InitializeRoles();
            }    
            if (readFromConfig)
            {
                //Get ActionQueries Business ID Parameter
                if (ActionQueryId != Null.NullInteger)
                {
                    //' Retrieve info about the QMA
                    Business.QueryManagerActionsQueriesController aqCtl = new Business.QueryManagerActionsQueriesController();
                    // The result is used without a null check and outside the try block below, so
                    // an exception here goes to the caller.
                    Business.QueryManagerActionsQueriesInfo aqItem = aqCtl.GetItem(ActionQueryId);
                    // Empty stored parameters leave both target lists empty.
                    if (aqItem.ActionParams.Length > 0)
                    {
                        Prinorex.MooTools.MooXmlStringList _apList = new Prinorex.MooTools.MooXmlStringList();
                        try
                        {
                            _apList.SetText(aqItem.ActionParams);
                            string symbol = _apList.GetParamValue(Consts.C_ActionSymbol_XmlTag);
                            // Both the roles symbol and an empty symbol are accepted; any other
                            // symbol means the parameters belong to another action, so loading
                            // stops with an error.
                            if ((symbol != Consts.C_ActionRolesSymbol) && (symbol != String.Empty))
                            {
                                ShowErrorMessage("ErrorInternalModuleIntegrationError");
                                return;
                            }

                            System.Xml.XmlNode node;
                            // Each XML node is one parameter; the two header entries are skipped
                            // so that only role names remain.
                            foreach (System.Xml.XmlNode node_loopVariable in _apList)
                            {
                                node = node_loopVariable;
                                //Skip 'System' Parameters
                                if ((_apList.GetParamName(node) == Consts.C_ActionSymbol_XmlTag) ||
                                    (_apList.GetParamName(node) == Consts.C_ActionVersion_XmlTag))
                                    continue;

                                // Clearing the selection makes the found role the only selected
                                // item, which MoveRole depends on because it moves SelectedItem.
                                lbxRoles.ClearSelection();
                                ListItem lst = lbxRoles.Items.FindByText(_apList.GetParamName(node));
                                if (lst == null)
                                {
                                    // A stored role name missing from the available list stops
                                    // loading, and roles already moved stay in the target lists.
                                    ShowErrorMessage("ErrorInternalModuleIntegrationError" + _apList.GetParamName(node));
                                    return;
                                }
                                lst.Selected = true;
                                // A value of "False" sends the role to the removal list; any other
                                // value, including "True", sends it to the add list.
                                if (_apList.GetParamValue(node) == false.ToString())
                                {
                                    MoveRole(lbxRoles, lbxDeleteRole);
                                }
                                else
                                {
                                    MoveRole(lbxRoles, lbxAddRole);
                                }
                            }
                        }
                        catch
                        {
                            // Any failure while parsing or moving shows a generic read error, and
                            // roles moved before the failure stay where they are.
                            ShowErrorMessage("ErrorReadingActionParameters");
                        }
                    }
                    
                }
                
            }

        }
 

        #endregion

        #region Event Handlers

        private void Page_Load(System.Object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The argument is a resource key looked up in this control's local resource file. Each
        /// call adds another red box to the panel.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            pnlMessage.Controls.Add(
                Skin.GetModuleMessageControl(string.Empty, Localization.GetString(message, this.LocalResourceFile),
                                             ModuleMessage.ModuleMessageType.RedError));
        }

        #endregion

        #region "Web Form Designer Generated Code"

        // This call is required by the Web Form Designer.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.lbtnDeleteFromRemove.Click += new System.EventHandler(this.lbtnDeleteFromRemove_Click);
            this.ImageButton2.Click += new System.Web.UI.ImageClickEventHandler(this.ImageButton2_Click);
            this.ImageButton1.Click += new System.Web.UI.ImageClickEventHandler(this.ImageButton1_Click);
            this.lbtnAddToRemove.Click += new System.EventHandler(this.lbtnAddToRemove_Click);
            this.lbtnAddToSet.Click += new System.EventHandler(this.lbtnAddToSet_Click);
            this.ImageButton3.Click += new System.Web.UI.ImageClickEventHandler(this.ImageButton3_Click);
            this.ImageButton4.Click += new System.Web.UI.ImageClickEventHandler(this.ImageButton4_Click);
            this.lbtnDeleteFromSet.Click += new System.EventHandler(this.lbtnDeleteFromSet_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }

        #endregion

        #region Optional Interfaces

        /// <summary>
        /// Handlers are wired during Init so they are attached before postback events are raised.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }
        #endregion

        #region Roles moving
        /// <summary>
        /// Moves only the single SelectedItem. The target's selection is cleared first, so the
        /// moved item, which keeps its Selected flag, becomes the only selected entry there.
        /// </summary>
        private void MoveRole(ListBox from, ListBox to)
        {
            if (from.SelectedItem != null)
            {
                ListItem item = from.SelectedItem;
                to.ClearSelection();
                to.Items.Add(item);
                from.Items.Remove(item);
            }
            else
                ShowErrorMessage("ErrorNoRoleSelected");
        }

        /// <summary>
        /// Selected items are gathered into a separate collection before moving, because removing
        /// from from.Items while enumerating it would throw. Unlike MoveRole, this method does not
        /// clear the target's selection. A null SelectedItem means nothing is selected and shows an
        /// error.
        /// </summary>
        private void MoveRoles(ListBox from, ListBox to)
        {
            if (from.SelectedItem != null)
            {
                ListItemCollection items = new ListItemCollection();
                foreach (ListItem item in from.Items)
                {
                    if (item.Selected)
                    {
                        items.Add(item);
                    }
                }
                foreach (ListItem item in items)
                {
                    to.Items.Add(item);
                    from.Items.Remove(item);
                }
            }
            else
                ShowErrorMessage("ErrorNoRoleSelected");
        }

        /// <summary>
        /// Link buttons and image buttons come in pairs that make the same four moves: into the
        /// removal list, back out of it, into the add list and back out of it.
        /// </summary>
        private void lbtnAddToRemove_Click(object sender, System.EventArgs e)
        {
            MoveRoles(lbxRoles, lbxDeleteRole);
        }

        private void lbtnDeleteFromRemove_Click(object sender, System.EventArgs e)
        {
            MoveRoles(lbxDeleteRole, lbxRoles);
        }

        private void lbtnAddToSet_Click(object sender, System.EventArgs e)
        {
            MoveRoles(lbxRoles, lbxAddRole);
        }

        private void lbtnDeleteFromSet_Click(object sender, System.EventArgs e)
        {
            MoveRoles(lbxAddRole, lbxRoles);
        }

        private void ImageButton1_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            MoveRoles(lbxRoles, lbxDeleteRole);
        }

        private void ImageButton2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            MoveRoles(lbxDeleteRole, lbxRoles);
        }

        private void ImageButton3_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            MoveRoles(lbxRoles, lbxAddRole);
        }

        private void ImageButton4_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            MoveRoles(lbxAddRole, lbxRoles);
        }
        #endregion
    
    }
}
