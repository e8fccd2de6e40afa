/*
 * Lets a user build a role action by moving portal roles from a source list box into a list of
 * roles to remove and a list of roles to add, and converts those two lists to and from the
 * action's parameter XML. InitializeEditor fills the source list from the portal's roles once per
 * control instance and empties both target lists. When asked to read a stored configuration, it
 * replays each stored role through the same move helper the buttons use. GetActionParams reads the
 * two target lists back out, so the lists are the editor's only state. Problems are shown as
 * localized red messages in the message panel, not thrown.
 */
namespace ZalneLix.UMS.UI.UserControls.QueryActions.Actions
{
    using System;
    using System.Xml;

    using Tools = ZalneLix.UMS.Tools;

    using ZalneLix.UMS.BLL;

    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Security.Roles;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.UI.Skins.Controls;

    using Prinorex.MooTools;
    using System.Web.UI.WebControls;

    /// <summary>
    /// ASCX - editor pre roly akcie.
    /// </summary>
    public class UMS_Action_RolesEditor : PortalModuleBase, Tools.Actions.IQMAActionEditor
    {
        protected ListBox _listBox2;
        /// <summary>
        /// Roles the action removes; GetActionParams writes each item here with the value "False".
        /// </summary>
        protected ListBox _lbxDeleteRole;
        /// <summary>
        /// Source list of the portal's roles, bound with role name as text and role ID as value;
        /// items move out of it into the two target lists and back.
        /// </summary>
        protected ListBox _lbxRoles;
        /// <summary>
        /// Roles the action adds; each item here is written with the value "True".
        /// </summary>
        protected ListBox _lbxAddRole;
        protected Panel _pnlMessage;
        protected ImageButton _imbAddToRemove;
        protected ImageButton _imgDeleteFromRemove;
        protected ImageButton _imbAddToSet;
        protected ImageButton _imbDeleteFromSet;

        /// <summary>
        /// Pomocne premenne.
        /// </summary>
        private bool _isControlInitialized;
        
        /// <summary>
        /// Navrati definiciu akcie vo formate pre konfiguraciu akcie.
        /// </summary>
        /// <returns></returns>
        public string GetActionParams()
        {
            // Symbol and version are written first; InitializeEditor checks the symbol and skips
            // both entries when it replays roles.
            MooXmlStringList param = new MooXmlStringList();
            param.AddParam("ZalneLix.QMActions.ActionSymbol", "ROLES");
            param.AddParam("ZalneLix.QMActions.ActionVersion", "1");

            // Each role becomes one parameter named by its display text, not its role ID, so
            // reading back depends on FindByText finding the same name; e.g. a role Editors in the
            // remove list is stored as Editors = "False".
            foreach (ListItem li in _lbxDeleteRole.Items)
            {
                param.AddParam(li.Text, false.ToString());
            }
            foreach (ListItem li in _lbxAddRole.Items)
            {
                param.AddParam(li.Text, true.ToString());
            }

            return param.GetText();
        }

        /// <summary>
        /// Inicializuje listbox s rolami.
        /// </summary>
        private void initializeRoles()
        {
            // Binds the source list to the current portal's roles. Because _isControlInitialized
            // is an instance field, this runs once per control instance, not once per page
            // lifetime.
            var roleController = new RoleController();
            
                var roles = roleController.GetRoles(PortalId);

                _lbxRoles.DataSource = roles;
                _lbxRoles.DataTextField = "RoleName";
                _lbxRoles.DataValueField = "RoleId";
                _lbxRoles.DataBind();
            
            _isControlInitialized = true;
        }

        /// <summary>
        /// Inicializuje editor na zaklade definicie akcie prilozenej k ID akcie.
        /// </summary>
        public void InitializeEditor(int actionQueryId, bool readFromConfig)
        {
            // remove all
            _lbxDeleteRole.Items.Clear();
            // Both target lists are emptied first so a repeated call does not append duplicates to
            // items already there.
            _lbxAddRole.Items.Clear();

            // Roles are bound only on the first call for this instance; later calls keep the
            // source list as it is.
            if (!_isControlInitialized)
            {
                initializeRoles();
            }

            // no action query ID - its new configuration
            if (readFromConfig && actionQueryId != Null.NullInteger)
            {
                var cntrl = new QueryActionsController();
                QueryActionInfo actionInfo = cntrl.GetItem(actionQueryId);

                if (actionInfo.ActionParams.Length > 0)          // length is not NULL is checked automatically
                {
                    var xmlData = new MooXmlStringList();
                    try
                    {
                        xmlData.SetText(actionInfo.ActionParams);
                        string symbol = xmlData.GetParamValue("ZalneLix.QMActions.ActionSymbol");
                        // An empty symbol is accepted as well as ROLES; any other symbol means the
                        // stored parameters belong to another action, so the editor stops with an
                        // error and the target lists stay empty.
                        if (symbol != "ROLES" && symbol != String.Empty)            // Action Params exists but not for me - its probably some another action editor wants mine params (its integration bug) - warning
                        {
                            showErrorMessage("ErrorInternalModuleIntegrationError");
                            return;
                        }
                        // Header entries are skipped; every other node is one role, and its value
                        // decides which target list it goes to.
                        foreach (XmlNode param in xmlData)
                        {
                            if (xmlData.GetParamName(param) != "ZalneLix.QMActions.ActionSymbol" && xmlData.GetParamName(param) != "ZalneLix.QMActions.ActionVersion")
                            {
                                // Selection is cleared before selecting the found role so that
                                // moveRole, which takes the list's selected item, moves exactly
                                // this role.
                                _lbxRoles.ClearSelection();
                                ListItem roleToSelect = _lbxRoles.Items.FindByText(xmlData.GetParamName(param));
                                if(roleToSelect == null)
                                {
                                    // The missing role's name is appended to the resource key and
                                    // processing stops; roles moved by earlier nodes stay in their
                                    // target lists.
                                    showErrorMessage("ErrorInternalModuleIntegrationError" + xmlData.GetParamName(param));
                                    return;
                                }

                                roleToSelect.Selected = true;

                                // Delete = "False", Add = "True"
                                if (xmlData.GetParamValue(param) == false.ToString())
                                    moveRole(_lbxRoles, _lbxDeleteRole);
                                else
                                    moveRole(_lbxRoles, _lbxAddRole);
                            }
                        }
                    }
                    catch
                    {
                        // Any exception while parsing or reading the XML shows a generic read
                        // error; roles moved before the failure are kept.
                        showErrorMessage("ErrorReadingActionParameters");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Inicializuje controlu.
        /// </summary>
        private void initializeComponent()
        {
            // Button handlers are attached in OnInit so they are in place before postback events
            // are raised.
            _imgDeleteFromRemove.Click += _imgDeleteFromRemove_Click;
            _imbAddToRemove.Click += _imbAddToRemove_Click;
            _imbAddToSet.Click += _imbAddToSet_Click;
            _imbDeleteFromSet.Click += _imbDeleteFromSet_Click;
            Load += Page_Load;
        }

        /// <summary>
        /// Overrides OnInit method.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            initializeComponent();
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
        /// Hanler event-u AddToRemove click.
        /// </summary>
        private void _imbAddToRemove_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            // Moves every selected source role to the remove list; the three handlers below use
            // the same helper with the other list pairs.
            moveRoles(_lbxRoles, _lbxDeleteRole);
        }
        /// <summary>
        /// Hanler event-u DeleteFromRemove click.
        /// </summary>
        private void _imgDeleteFromRemove_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            moveRoles(_lbxDeleteRole, _lbxRoles);
        }
        /// <summary>
        /// Hanler event-u AddToSet click.
        /// </summary>
        private void _imbAddToSet_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            moveRoles(_lbxRoles, _lbxAddRole);
        }
        /// <summary>
        /// Hanler event-u DeleteFromSet click.
        /// </summary>
        private void _imbDeleteFromSet_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            moveRoles(_lbxAddRole, _lbxRoles);
        }
        /// <summary>
        /// Zobrazi chybovu hlasku.
        /// </summary>
        private void showErrorMessage(string message)
        {           
            // Each call adds another localized red message to the panel, so several errors in one
            // request stack up; the key is looked up in this control's local resource file.
            _pnlMessage.Controls.Add(DotNetNuke.UI.Skins.Skin.GetModuleMessageControl("",Localization.GetString(message, LocalResourceFile),ModuleMessage.ModuleMessageType.RedError));
            return;
        }
        /// <summary>
        /// Presunie vybrany prvok z jednej listboxu do druheho.
        /// </summary>
        private void moveRole(ListControl from, ListControl to)
        {
            // Moves only the one selected item; this suits replaying stored roles, where the
            // selection was set to exactly one item.
            if (from.SelectedItem != null)
            {
                ListItem li = from.SelectedItem;
                // The target's selection is cleared so the moved item, which is still selected,
                // becomes the only selected item there.
                to.ClearSelection();
                to.Items.Add(li);
                from.Items.Remove(li);
            }
            else
            {
                showErrorMessage("ErrorNoRoleSelected");
                return; 
            }
        }

        /// <summary>
        /// Presunie vsetky vybrane roly z jedneho listboxu do druheho.
        /// </summary>
        private void moveRoles(ListControl from, ListControl to)
        {
            if (from.SelectedItem != null)
            {
                // Selected items are first copied into a separate collection because removing from
                // from.Items while enumerating it would throw; e.g. with roles A, B, C and A and C
                // selected, A and C are collected and then moved, leaving B.
                ListItemCollection c = new ListItemCollection();
                foreach (ListItem li in from.Items)
                {
                    if (li.Selected)
                        c.Add(li);
                }

                foreach (ListItem li in c)
                {
                    // Unlike moveRole, the target's selection is not cleared, so moved items stay
                    // selected alongside anything already selected there.
                    to.Items.Add(li);
                    from.Items.Remove(li);
                }
            }
            else
            {
                // Shown when nothing in the source list is selected; no items are moved.
                showErrorMessage("ErrorNoRoleSelected");
                return;
            }
        }
    }
}
