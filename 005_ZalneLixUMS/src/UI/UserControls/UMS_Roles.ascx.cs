/*
 * Lets users browse roles and role groups in a tree, edit one selected node in a side panel, and
 * copy or regroup roles by dragging them between portal and group nodes. Page_Load wires up the
 * optional AJAX service, enables drag-and-drop and builds the action menu from the user's
 * permissions on every request; the dropdowns are filled only on the first request. Choosing a
 * menu item loads the selected node into the role or group panel and stores its portal and item
 * IDs in hidden fields. The save handler reads those fields back, and whichever panel is visible
 * decides what it updates. Node IDs are underscore-separated strings whose second and third parts
 * are the portal ID and item ID, and getIDFromNodeID parses them everywhere.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities;
using ZalneLix.UMS;
using ZalneLix.UMS.DAL;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using DotNetNuke.Entities.Host;
using ZalneLix.UMS.Tools;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.Framework;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.UI.Utilities;
using Menu = ZalneLix.UDM.ComponentArt.Web.UI.N2.Menu;
using TreeView = ZalneLix.UDM.ComponentArt.Web.UI.N2.TreeView;
using MenuItem = ZalneLix.UDM.ComponentArt.Web.UI.N2.MenuItem;
using MenuItemEventArgs = ZalneLix.UDM.ComponentArt.Web.UI.N2.MenuItemEventArgs;
using TreeViewNodeMovedEventArgs = ZalneLix.UDM.ComponentArt.Web.UI.N2.TreeViewNodeMovedEventArgs;

namespace ZalneLix.UMS.UI.UserControls
{
    public class UMS_Roles : PortalModuleBase
    {
        #region Globals

        /// <summary>
        /// One RoleController is shared by every handler here for role reads and writes; role-group
        /// calls go through RoleController's static members instead.
        /// </summary>
        private readonly RoleController _rleCtrl = new RoleController();
        protected Menu _treMenu;

        protected TreeView _treRoles;
        protected System.Web.UI.HtmlControls.HtmlTableCell _tdEdit;
        /// <summary>
        /// _pnlRoleEdit and _pnlGroupEdit are shown one at a time, and their visibility on postback
        /// selects the branch _lnkSave_Click takes.
        /// </summary>
        protected Panel _pnlRoleEdit;
        /// <summary>
        /// _hfItemPortalID and _hfItemID carry the selected node's portal and item IDs from
        /// _treMenu_ItemSelected to the later save postback, where the tree selection is not read
        /// again.
        /// </summary>
        protected HiddenField _hfItemPortalID;
        protected HiddenField _hfItemID;
        protected TextBox _txbRoleName;
        protected TextBox _txbRoleDesc;
        protected CheckBox _chkPublicRole;
        protected CheckBox _chkAutoAssign;
        protected Label _lblProcessorWarning;
        protected TextBox _txtServiceFee;
        protected TextBox _txtBillingPeriod;
        protected DropDownList _cboBillingFrequency;
        protected TextBox _txtTrialFee;
        protected TextBox _txtTrialPeriod;
        protected DropDownList _cboTrialFrequency;
        protected TextBox _txtRSVPCode;
        protected TextBox _txtRSVPLink;
        protected DotNetNuke.UI.UserControls.UrlControl _ctlIcon;
        /// <summary>
        /// These four fee rows are hidden together when the current portal has no payment processor
        /// user.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlTableRow _trServiceFee;
        protected System.Web.UI.HtmlControls.HtmlTableRow _trBillingPeriod;
        protected System.Web.UI.HtmlControls.HtmlTableRow _trTrialFee;
        protected System.Web.UI.HtmlControls.HtmlTableRow _trTrialPeriod;

        protected Panel _pnlGroupEdit;
        protected TextBox _txbGroupName;
        protected TextBox _txbGroupDesc;
        protected LinkButton _lnkSave;
        protected LinkButton _lnkCancelEdit;
        protected DropDownList _ddlSecurityMode;


        #endregion

        #region Event Handlers

        private void Page_Load(object sender, EventArgs e)
        {
            // Registers the script manager and a service reference to UMS_RolesService.asmx beside
            // this control only when the platform reports AJAX as installed; otherwise no service
            // reference is added.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();

                ScriptManager sm = ScriptManager.GetCurrent(Page);
                ServiceReference serviceRef = new ServiceReference();
                serviceRef.Path = ControlPath + "UMS_RolesService.asmx";
                sm.Services.Add(serviceRef);
            }

            _treMenu.AppKey = "YOUR_COMPONENTART_APP_KEY";
            _treRoles.AppKey = "YOUR_COMPONENTART_APP_KEY";

            // Permissions are loaded per portal and then queried per action for the current user,
            // and superusers pass every check below.
            Permission permission = new Permission();
            permission = permission.LoadPermission(PortalId);

            // Dragging nodes, which makes _treRoles_NodeMoved copy or regroup roles, is allowed
            // only with RolesMoving permission or for superusers.
            _treRoles.DragAndDropEnabled = permission.GetPermission(Consts.Actions.RolesMoving, UserId, PortalId) || UserInfo.IsSuperUser;

            // The menu is rebuilt on every request, postbacks included, so it always follows the
            // current permissions.
            bindMenu(permission);

            // Dropdown items persist in view state, so they are bound only on the first load;
            // rebinding on postback would reset the user's selection to "N".
            if (!Page.IsPostBack)
            {
                setUI();
            }
        }

        private void setUI()
        {
            // Both frequency dropdowns share one Frequency list, and each preselects the "N"
            // entry, which the save handler treats as no billing or no trial. FindByValue returns
            // null when the list has no "N" entry, so that entry has to exist.
            ListController ctl = new ListController();
            var items = ctl.GetListEntryInfoItems("Frequency", "");

            _cboBillingFrequency.DataSource = items;
            _cboBillingFrequency.DataBind();
            _cboBillingFrequency.Items.FindByValue("N").Selected = true;

            _cboTrialFrequency.DataSource = items;
            _cboTrialFrequency.DataBind();
            _cboTrialFrequency.Items.FindByValue("N").Selected = true;

            // Restricts the icon picker to the platform's image file types.
            _ctlIcon.FileFilter = Globals.glbImageFileTypes;
        }

        #region Web Form Designer generated code

        /// <summary>
        /// InitializeComponent runs before base.OnInit, so Page_Load and the click handlers are
        /// attached before the Load and postback events fire.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += new EventHandler(Page_Load);
            _treMenu.ItemSelected += _treMenu_ItemSelected;
            _lnkSave.Click += _lnkSave_Click;
            _lnkCancelEdit.Click += _lnkCancelEdit_Click;
        }

        #endregion

        /// <summary>
        /// Loads the tree's selected node into the matching edit panel whatever menu item was
        /// chosen, because e is never read. With no node selected, nothing changes.
        /// </summary>
        protected void _treMenu_ItemSelected(object sender, MenuItemEventArgs e)
        {
            if (_treRoles.SelectedNode == null)
            {
                return;
            }

            // Both panels are hidden and the fee, trial, description and RSVP link fields are
            // blanked first. Controls keep view-state values from the node edited before, so a
            // role without fees would otherwise show stale ones.
            _pnlRoleEdit.Visible = false;
            _pnlGroupEdit.Visible = false;
            _tdEdit.Visible = true;

            _txtServiceFee.Text = string.Empty;
            _txtBillingPeriod.Text = string.Empty;
            _cboBillingFrequency.ClearSelection();
            _txtTrialFee.Text = string.Empty;
            _txtTrialPeriod.Text = string.Empty;
            _cboTrialFrequency.ClearSelection();
            _txbRoleDesc.Text = string.Empty;
            _txtRSVPLink.Text = string.Empty;
            
            // Node IDs look like "role_3_17": splitting on '_' gives ["role", "3", "17"], so index
            // 1 is portal ID 3 and index 2 is item ID 17.
            int itemID = getIDFromNodeID(_treRoles.SelectedNode.ID, 2);
            int itemPortalID = getIDFromNodeID(_treRoles.SelectedNode.ID, 1);

            _hfItemID.Value = itemID.ToString();
            _hfItemPortalID.Value = itemPortalID.ToString();

            // Role nodes are recognised by "role_" and group nodes by "group_". Any other node,
            // such as a portal, shows the edit cell with neither panel in it.
            if (_treRoles.SelectedNode.ID.Contains("role_"))
            {
                _pnlRoleEdit.Visible = true;
                // Security-mode items are added before one is selected, because the role's mode is
                // matched by its enum name against the item texts.
                bindSecurityModes();

                RoleInfo role = _rleCtrl.GetRoleById(itemPortalID, itemID);

                _txbRoleName.Text = role.RoleName;
                _txbRoleDesc.Text = role.Description;
                Utils.ddlSelectItemByText(_ddlSecurityMode, role.SecurityMode.ToString());
                // Fee fields are filled only when the fee is non-zero at two decimals. For
                // example, 0.004 formats as "0.00" and is shown as no fee, while 1234.5 shows as
                // "1,234.50" under an English-style culture.
                if (role.ServiceFee.ToString("#,##0.00") != "0.00")
                {
                    _txtServiceFee.Text = role.ServiceFee.ToString("#,##0.00");
                    _txtBillingPeriod.Text = role.BillingPeriod.ToString();
                    // The stored frequency is selected only when the list contains it, so an
                    // unknown code leaves the dropdown cleared.
                    if (_cboBillingFrequency.Items.FindByValue(role.BillingFrequency) != null)
                    {
                        _cboBillingFrequency.Items.FindByValue(role.BillingFrequency).Selected = true;
                    }
                }

                // Trial values are shown whenever the trial frequency is not "N", whatever the
                // service fee is.
                if ((!(role.TrialFrequency == "N")))
                {
                    _txtTrialFee.Text = role.TrialFee.ToString("#,##0.00");
                    _txtTrialPeriod.Text = role.TrialPeriod.ToString();
                    if (_cboTrialFrequency.Items.FindByValue(role.TrialFrequency) != null)
                    {
                        _cboTrialFrequency.Items.FindByValue(role.TrialFrequency).Selected = true;
                    }
                }

                _chkPublicRole.Checked = role.IsPublic;
                _chkAutoAssign.Checked = role.AutoAssignment;
                _ctlIcon.Url = role.IconFile;
                _txtRSVPCode.Text = role.RSVPCode;

                // For example, RSVP code ABC gives the request's domain with an http prefix
                // followed by /Default.aspx?rsvp=ABC.
                if ((_txtRSVPCode.Text != string.Empty))
                {
                    _txtRSVPLink.Text = Globals.AddHTTP(Globals.GetDomainName(Request)) + "/Default.aspx?rsvp=" + _txtRSVPCode.Text;
                }

                // Fee rows depend on the processor of the current portal, not of the edited role's
                // portal. With no portal record or an empty ProcessorUserId, the warning shows and
                // all four fee rows hide.
                var portalController = new PortalController();
                var portalInfo = portalController.GetPortal(PortalSettings.PortalId);
                bool isProcessorNull = ReferenceEquals(portalInfo, null) || string.IsNullOrEmpty(portalInfo.ProcessorUserId);
                _lblProcessorWarning.Visible = isProcessorNull;
                _trServiceFee.Visible = !isProcessorNull;
                _trTrialFee.Visible = !isProcessorNull;
                _trTrialPeriod.Visible = !isProcessorNull;
                _trBillingPeriod.Visible = !isProcessorNull;
            }
            else if (_treRoles.SelectedNode.ID.Contains("group_"))
            {
                _pnlGroupEdit.Visible = true;
                // Group editing covers only the name and the description.
                RoleGroupInfo rg = RoleController.GetRoleGroup(itemPortalID, itemID);
                _txbGroupName.Text = rg.RoleGroupName;
                _txbGroupDesc.Text = rg.Description;
            }
        }

        /// <summary>
        /// On save, the values 0, 1 and 2 are cast back to SecurityMode, and the texts must equal
        /// the enum names for _treMenu_ItemSelected to preselect the role's mode. Items are cleared
        /// first, so repeated selections don't duplicate them.
        /// </summary>
        private void bindSecurityModes()
        {
            _ddlSecurityMode.Items.Clear();
            _ddlSecurityMode.Items.Add(new ListItem("SecurityRole", "0"));
            _ddlSecurityMode.Items.Add(new ListItem("SocialGroup", "1"));
            _ddlSecurityMode.Items.Add(new ListItem("Both", "2"));
        }

        /// <summary>
        /// Saving needs RolesEditing permission or superuser status, checked on the server at save
        /// time. Without either, the click is ignored and the editor stays open.
        /// </summary>
        protected void _lnkSave_Click(object sender, EventArgs e)
        {
            Permission permission = new Permission();
            permission = permission.LoadPermission(PortalId);
            if (!(permission.GetPermission(Consts.Actions.RolesEditing, UserId, PortalId) || UserInfo.IsSuperUser))
            {
                return;
            }

            // The IDs come from the hidden fields set when the node was selected; int.Parse throws
            // a FormatException on an empty field.
            int itemID = int.Parse(_hfItemID.Value);
            int itemPortalID = int.Parse(_hfItemPortalID.Value);

            if (_pnlRoleEdit.Visible)
            {
                // The defaults mean no billing: fee 0, period 1, frequency "N". Real values are
                // taken only when a fee, a period and a non-"N" frequency are all given.
                // float.Parse and int.Parse throw on non-numeric text.
                float serviceFee = 0;
                int billingPeriod = 1;
                string billingFrequency = "N";
                if ((_txtServiceFee.Text != string.Empty) & (_txtBillingPeriod.Text != string.Empty) & (_cboBillingFrequency.SelectedItem.Value != "N"))
                {
                    serviceFee = float.Parse(_txtServiceFee.Text);
                    billingPeriod = int.Parse(_txtBillingPeriod.Text);
                    billingFrequency = _cboBillingFrequency.SelectedItem.Value;
                }
                float trialFee = 0;
                int trialPeriod = 1;
                string trialFrequency = "N";

                // A trial is saved only together with a non-zero service fee. For example, an
                // empty fee with a filled-in trial and a non-"N" trial frequency saves trial 0,
                // period 1 and frequency "N".
                if (serviceFee != 0 & (_txtTrialFee.Text != string.Empty) & (_txtTrialPeriod.Text != string.Empty) & (_cboTrialFrequency.SelectedItem.Value != "N"))
                {
                    trialFee = float.Parse(_txtTrialFee.Text);
                    trialPeriod = int.Parse(_txtTrialPeriod.Text);
                    trialFrequency = _cboTrialFrequency.SelectedItem.Value;
                }

                // The role is reloaded and only the editable fields are overwritten, so its other
                // stored properties are kept. RoleName is not assigned, so role.RoleName still
                // holds the stored name for the comparison below.
                RoleInfo role = _rleCtrl.GetRoleById(itemPortalID, itemID);
                role.Description = _txbRoleDesc.Text;
                role.ServiceFee = serviceFee;
                role.BillingPeriod = billingPeriod;
                role.BillingFrequency = billingFrequency;
                role.TrialFee = trialFee;
                role.TrialPeriod = trialPeriod;
                role.TrialFrequency = trialFrequency;
                role.IsPublic = _chkPublicRole.Checked;
                role.AutoAssignment = _chkAutoAssign.Checked;
                role.RSVPCode = _txtRSVPCode.Text;
                role.IconFile = _ctlIcon.Url;
                role.SecurityMode = (SecurityMode) Convert.ToInt32(_ddlSecurityMode.SelectedValue);
                _rleCtrl.UpdateRole(role);

                // A changed name is written by a separate data-provider call keyed only by the
                // role ID, after UpdateRole has run.
                if (role.RoleName != _txbRoleName.Text)
                {
                    DataProvider.Instance().UpdateRoleName(itemID, _txbRoleName.Text);
                }

                // Removes the cached "GetRoles" entry so that later role lists read the updated
                // data.
                DotNetNuke.Common.Utilities.DataCache.RemoveCache("GetRoles");
            }
            else if (_pnlGroupEdit.Visible)
            {
                RoleGroupInfo rg = RoleController.GetRoleGroup(itemPortalID, itemID);
                rg.RoleGroupName = _txbGroupName.Text;
                rg.Description = _txbGroupDesc.Text;
                RoleController.UpdateRoleGroup(rg);
            }

            // Closes the editor and rebinds the tree from scratch so that changed nodes reappear
            // with current data.
            _tdEdit.Visible = false;
            _pnlRoleEdit.Visible = false;
            _pnlGroupEdit.Visible = false;

            _treRoles.Nodes.Clear();
            _treRoles.DataBind();
        }

        /// <summary>
        /// Only hides the editor; the field contents stay and are overwritten on the next
        /// selection.
        /// </summary>
        protected void _lnkCancelEdit_Click(object sender, EventArgs e)
        {
            _tdEdit.Visible = false;
            _pnlRoleEdit.Visible = false;
            _pnlGroupEdit.Visible = false;
        }

        private void bindMenu(Permission perm)
        {
            // Cleared first because this runs on every load and would otherwise add duplicate
            // items to any that were kept.
            _treMenu.Items.Clear();

            // Each item is built every time but added only when the matching permission holds.
            var addNew = new MenuItem
            {
                ID = "AddNew", 
                Text = Localization.GetString("MenuAddNew.Text", LocalResourceFile), 
                Look =
                {
                    LeftIconUrl = "~/images/file.gif"
                }
            };

            var addNewRole = new MenuItem
            {
                ID = "AddNewRole", 
                Text = Localization.GetString("MenuAddNewRole", LocalResourceFile),
                Look =
                {
                    LeftIconUrl = "~/images/icon_hostusers_16px.gif"
                }
            };

            var addNewGroup = new MenuItem
            {
                ID = "AddNewGroup", 
                Text = Localization.GetString("MenuAddNewGroup", LocalResourceFile),
                Look =
                {
                    LeftIconUrl = "~/images/icon_users_16px.gif"
                }
            };

            // The Add New parent, with its role and group children, appears only with RolesAdding
            // permission or for superusers.
            bool hasPermission = perm.GetPermission(Consts.Actions.RolesAdding, UserId, PortalId);
            if (hasPermission || UserInfo.IsSuperUser)
            {
                addNew.Items.Add(addNewRole);
                addNew.Items.Add(addNewGroup);

                _treMenu.Items.Add(addNew);
            }

            var duplicate = new MenuItem
            {
                Text = Localization.GetString("MenuDuplicate.Text", LocalResourceFile), 
                ID = "Duplicate",
                Look =
                {
                    LeftIconUrl = "~/images/icon_tabs_16px.gif"
                }
            };

            if (perm.GetPermission(Consts.Actions.RolesDuplicating, UserId, PortalId) || UserInfo.IsSuperUser)
            {
                _treMenu.Items.Add(duplicate);
            }

            // Rename posts back when selected, which raises _treMenu_ItemSelected and opens the
            // editor; none of the other items sets AutoPostBackOnSelect.
            var rename = new MenuItem
            {
                Text = Localization.GetString("MenuRename.Text", LocalResourceFile), 
                ID = "Rename",
                Look =
                {
                    LeftIconUrl = "~/images/action_settings.gif"
                },
                AutoPostBackOnSelect = true
            };

            if (perm.GetPermission(Consts.Actions.RolesEditing, UserId, PortalId) || UserInfo.IsSuperUser)
            {
                _treMenu.Items.Add(rename);
            }

            var delete = new MenuItem
            {
                Text = Localization.GetString("MenuDelete.Text", LocalResourceFile), 
                ID = "Delete",
                Look =
                {
                    LeftIconUrl = "~/images/delete.gif"
                }
            };

            // Choosing Delete first shows a browser confirm with the localized ConfirmDelete text,
            // and the click handler returns the user's answer.
            delete.Attributes.Add("onClick", "javascript:return confirm('" + Localization.GetString("ConfirmDelete.Text", LocalResourceFile) + "');");
            if (perm.GetPermission(Consts.Actions.RolesDeleting, UserId, PortalId) || UserInfo.IsSuperUser)
            {
                _treMenu.Items.Add(delete);
            }
        }

        /// <summary>
        /// Dispatches a drop by the moved node's ID, and the new parent's ID then decides what the
        /// move means. "role" is tested first, so an ID containing both words goes to
        /// handleMovedRole.
        /// </summary>
        protected void _treRoles_NodeMoved(object sender, TreeViewNodeMovedEventArgs e)
        {
            if (e.Node.ID.Contains("role"))
            {
                handleMovedRole(e.Node.ID, e.Node.ParentNode.ID);
            }
            else if (e.Node.ID.Contains("group"))
            {
                handleMovedGroup(e.Node.ID, e.Node.ParentNode.ID);
            }
        }

        /// <summary>
        /// Dropping a group onto a portal node copies it there. A new group is added under the
        /// target portal, and each of its roles whose name is not yet used there is added to that
        /// group as a new role. The source group and roles stay where they are, and drops onto any
        /// other node do nothing.
        /// </summary>
        private void handleMovedGroup(string srcNodeID, string prtNodeID)
        {
            int itemID = getIDFromNodeID(srcNodeID, 2);
            int itemPortalID = getIDFromNodeID(srcNodeID, 1);

            RoleGroupInfo rle = RoleController.GetRoleGroup(itemPortalID, itemID);
            // Roles are fetched before the group's PortalID changes, so the list comes from the
            // source portal.
            ArrayList roles = _rleCtrl.GetRolesByGroup(rle.PortalID, rle.RoleGroupID);

            if (prtNodeID.Contains("portal"))
            {
                int prtID = getIDFromNodeID(prtNodeID, 1);
                // A group with the same name already in the target portal stops the whole copy,
                // its roles included.
                if (checkRoleGroupExist(rle.RoleGroupName, prtID))
                {
                    return;
                }

                rle.PortalID = prtID;
                // AddRoleGroup returns the new group's ID, which is stored back so that the copied
                // roles point at the new group.
                rle.RoleGroupID = RoleController.AddRoleGroup(rle);
                foreach (RoleInfo r in roles)
                {
                    if (!checkRoleExist(r.RoleName, rle.PortalID))
                    {
                        // Each role is reloaded and given NullInteger as its RoleID so that
                        // AddRole adds it as a new role.
                        RoleInfo rl = _rleCtrl.GetRoleById(r.PortalID, r.RoleID);
                        rl.PortalID = rle.PortalID;
                        rl.RoleGroupID = rle.RoleGroupID;
                        rl.RoleID = DotNetNuke.Common.Utilities.Null.NullInteger;
                        _rleCtrl.AddRole(rl);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a role drop according to its new parent. Dropped onto its own portal, the role
        /// leaves its group. Dropped onto another portal, or onto a group in another portal, it is
        /// copied there. Dropped onto another group in its own portal, it moves into that group.
        /// </summary>
        private void handleMovedRole(string srcNodeID, string prtNodeID)
        {
            int itemID = getIDFromNodeID(srcNodeID, 2);
            int itemPortalID = getIDFromNodeID(srcNodeID, 1);

            RoleInfo rle = _rleCtrl.GetRoleById(itemPortalID, itemID);

            if (prtNodeID.Contains("portal"))
            {
                int prtID = getIDFromNodeID(prtNodeID, 1);
                // Checks if role moved back to its portal
                if (itemPortalID == prtID)
                {
                    // Checks if role doesn't have group
                    if (rle.RoleGroupID != DotNetNuke.Common.Utilities.Null.NullInteger)
                    {
                        rle.RoleGroupID = DotNetNuke.Common.Utilities.Null.NullInteger;
                        _rleCtrl.UpdateRole(rle);
                    }
                }
                else
                {
                    // Checks if role with such name exists in target portal
                    if (checkRoleExist(rle.RoleName, prtID))
                    {
                        return;
                    }

                    // Duplicates role for target portal
                    rle.PortalID = prtID;
                    // The copy starts with no group and with NullInteger as its RoleID so that
                    // AddRole creates it, while the source role remains in its portal.
                    rle.RoleGroupID = DotNetNuke.Common.Utilities.Null.NullInteger;
                    rle.RoleID = DotNetNuke.Common.Utilities.Null.NullInteger;
                    _rleCtrl.AddRole(rle);
                }
            }
            else if (prtNodeID.Contains("group"))
            {
                // Group node IDs carry the group's portal at index 1 and the group ID at index 2;
                // for example, "group_0_4" gives portal 0 and group 4.
                int prtID = getIDFromNodeID(prtNodeID, 2);
                int prtPortalID = getIDFromNodeID(prtNodeID, 1);
                // Checks if group is the same
                if (rle.RoleGroupID == prtID)
                {
                    return;
                }
                else if (rle.PortalID != prtPortalID)
                {
                    // Duplicates role for another portal
                    rle.PortalID = prtPortalID;
                    rle.RoleGroupID = prtID;
                    rle.RoleID = DotNetNuke.Common.Utilities.Null.NullInteger;
                    _rleCtrl.AddRole(rle);
                }
                else
                {
                    // Sets group for role
                    rle.RoleGroupID = prtID;
                    _rleCtrl.UpdateRole(rle);
                }
            }
        }
        
        /// <summary>
        /// A role exists when GetRoleByName returns a non-null role for that portal.
        /// </summary>
        private bool checkRoleExist(string roleName, int portalID)
        {
            RoleInfo role = _rleCtrl.GetRoleByName(portalID, roleName);
            return role != null;
        }

        /// <summary>
        /// Looks up a group by ID in the given portal, and a null result means it does not exist.
        /// </summary>
        private static bool checkRoleGroupExist(int groupID, int portalID)
        {
            RoleGroupInfo role = RoleController.GetRoleGroup(portalID, groupID);
            return role != null;
        }

        /// <summary>
        /// Scans the portal's groups in order and matches names with case-sensitive string
        /// equality, returning on the first match. A portal with no groups gives false.
        /// </summary>
        private static bool checkRoleGroupExist(string name, int portalID)
        {
            ArrayList roles = RoleController.GetRoleGroups(portalID);
            foreach (RoleGroupInfo r in roles)
            {
                if (r.RoleGroupName == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits on '_' and parses the part at index. int.Parse throws a FormatException for a
        /// non-numeric part, and an ID with too few parts raises an IndexOutOfRangeException.
        /// </summary>
        private static int getIDFromNodeID(string nodeID, int index)
        {
            string[] ids = nodeID.Split('_');
            return int.Parse(ids[index]);
        }
        #endregion
    }
}
