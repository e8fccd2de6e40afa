/*
 * Builds a settings screen for auditing: it toggles this module's entries in web.config and edits,
 * for each portal, which user fields, role changes and profile properties are audited. It also
 * shows three paged, sortable and filterable grids of audit records. On first load, each portal
 * dropdown is filled, and its change handler is called by hand to load that portal's stored
 * settings. Each update button saves to a settings file whose name ends in the portal id, then
 * reruns the same handler so the form shows what was stored. Grid sort strings and filter pairs
 * are kept in ViewState, so each postback rebuilds the same query. The filterPair and filterBox
 * fields are shared scratch state, reset on every grid bind.
 */
using System;
using System.IO;
using System.Xml;
using System.Web.UI;
using System.Data;
using DotNetNuke.Common;
using DotNetNuke.Security;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.Audit;
using ZalneLix.UMS.DAL;
using Telerik.Web.UI;
using UserInfo = DotNetNuke.Entities.Users.UserInfo;
#region "ZalneLix.UMS.UI.UserControls"

namespace ZalneLix.UMS.UI.UserControls
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    ///   The Settings UserControl implements the UI for UMS Settings
    /// </summary>
    /// -----------------------------------------------------------------------------
    public class UMS_AuditSettings : PortalModuleBase
    {


        #region "Event Handlers"
        /// -----------------------------------------------------------------------------
        /// <summary>
        ///   Page_Load runs when the control is loaded
        /// </summary>
        /// -----------------------------------------------------------------------------
        private void page_Load(object sender, EventArgs e)
        {
            // Any failure during load is passed to the DNN module-load exception handler instead
            // of breaking the whole page.
            try
            {
                // the below cannot be evaluated in the designer
                _cmdEnableAudit.Visible = (UserController.Instance.GetCurrentUserInfo().IsInRole(PortalSettings.AdministratorRoleName) || UserController.Instance.GetCurrentUserInfo().IsSuperUser);
                // The toggle button is visible to administrators of the current portal and to
                // superusers, and it is enabled for exactly the same users.
                _cmdEnableAudit.Enabled = _cmdEnableAudit.Visible;
                // The form panel is shown only to superusers, which is narrower than the rule for
                // the toggle button.
                _pnlFormAudit.Visible = UserController.Instance.GetCurrentUserInfo().IsSuperUser;
                // Binding runs only on the first request; on postbacks, the dropdowns and
                // checkboxes keep their state through ViewState, and the grids rebind through
                // their own events.
                if (!Page.IsPostBack)
                {
                    // The audit portal dropdown must be bound before the three grid binds, because
                    // each grid query converts its selected value to the portal id.
                    bindPortals(_ddlAuditPortal);

                    // Passing false makes each bind call DataBind itself, since no grid
                    // NeedDataSource event drives this first load.
                    bindUsersAudit(false);
                    bindProfilesAudit(false);
                    bindRolesAudit(false);

                    bindPortals(_ddlUsersPortal);
                    // The change handler is called directly so the checkboxes show the stored
                    // settings for the preselected portal without waiting for a user selection.
                    _ddlUsersPortal_SelectedIndexChanged(sender, e);

                    bindPortals(_ddlRolesPortal);
                    _ddlRolesPortal_SelectedIndexChanged(sender, e);

                    bindPortals(_ddlProfilePortal);
                    _ddlProfilePortal_SelectedIndexChanged(sender, e);   
                    
                }
                // This runs on every request, so the caption always reflects the current
                // web.config, including after the toggle click handler changes it.
                setButtonCaption();
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        #endregion

        #region Web Form Designer generated code

        /// <summary>
        /// InitializeComponent attaches every handler, including Load, before the base OnInit runs,
        /// so page_Load and all grid and dropdown events are wired for this request.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///   Required method for Designer support - do not modify
        ///   the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += page_Load;
            _cmdEnableAudit.Click += _cmdEnableAudit_Click;

            dgUsers.PageIndexChanged += dgUsers_PageIndexChanged;
            dgProfiles.PageIndexChanged += dgProfiles_PageIndexChanged;
            dgRoles.PageIndexChanged += dgRoles_PageIndexChanged;

            dgUsers.NeedDataSource += dgUsers_NeedDataSource;
            dgUsers.ItemCommand += dgUsers_ItemCommand;

            dgProfiles.NeedDataSource += dgProfiles_NeedDataSource;
            dgProfiles.ItemCommand += dgProfiles_ItemCommand;

            dgRoles.NeedDataSource += dgRoles_NeedDataSource;
            dgRoles.ItemCommand += dgRoles_ItemCommand;

            _ddlUsersPortal.SelectedIndexChanged += _ddlUsersPortal_SelectedIndexChanged;
            _lnkUpdateUsersAuditSettings.Click += _lnkUpdateUsersAuditSettings_Click;

            _ddlRolesPortal.SelectedIndexChanged += _ddlRolesPortal_SelectedIndexChanged;
            _lnkRoleAuditSettingsUpdate.Click += _lnkRoleAuditSettingsUpdate_Click;

            _ddlProfilePortal.SelectedIndexChanged += _ddlProfilePortal_SelectedIndexChanged;
            _lnkProfileUsersAuditSettings.Click += _lnkProfileUsersAuditSettings_Click;

            _ddlAuditPortal.SelectedIndexChanged += _ddlAuditPortal_SelectedIndexChanged;


        }
        #endregion

        /// <summary>
        /// Changing the audit portal rebinds all three grids against the new portal id, with
        /// explicit DataBind calls.
        /// </summary>
        private void _ddlAuditPortal_SelectedIndexChanged(object sender, EventArgs e)
        {
            bindUsersAudit(false);
            bindProfilesAudit(false);
            bindRolesAudit(false);
            
        }

        #region "Audit Profile"

        /// <summary>
        /// Builds a comma-joined list of the checked property definition ids; for example, checked
        /// items 5 and 9 give "5,9,", with a trailing comma. Nothing is saved when LoadSettings
        /// returns null.
        /// </summary>
        void _lnkProfileUsersAuditSettings_Click(object sender, EventArgs e)
        {

            ProfileAuditSettings foAuditSettings = ProfileAuditSettings.LoadSettings(Consts._c_file_ProfileAuditSettings + _ddlProfilePortal.SelectedValue);
            if (foAuditSettings != null)
            {
                string profileList = string.Empty;
                foreach (ListItem item in _chkProfile.Items)
                {
                    if (item.Selected)
                    {
                        profileList = profileList + item.Value + ",";
                    }
                }
                foAuditSettings.EnableProfileList = profileList;
                // The portal id is written along with the list; a stored value other than -1 later
                // tells the load handler to use the saved list instead of checking everything.
                foAuditSettings.PortalId = Convert.ToInt32(_ddlProfilePortal.SelectedValue);
                foAuditSettings.SaveSettings(Consts._c_file_ProfileAuditSettings + _ddlProfilePortal.SelectedValue);
                // Reloading through the change handler redisplays the list as it was persisted,
                // not as the user left the checkboxes.
                _ddlProfilePortal_SelectedIndexChanged(sender, e);
            }
        }

        /// <summary>
        /// Lists the profile property definitions of the selected portal, checks them all by
        /// default, and then narrows the selection when saved settings exist.
        /// </summary>
        void _ddlProfilePortal_SelectedIndexChanged(object sender, EventArgs e)
        {
            _chkProfile.DataTextField = "PropertyName";
            _chkProfile.DataValueField = "PropertyDefinitionID";
            _chkProfile.DataSource = ProfileController.GetPropertyDefinitionsByPortal(Convert.ToInt32(_ddlProfilePortal.SelectedValue), false, false);
            _chkProfile.DataBind();

            foreach (ListItem lout in _chkProfile.Items)
            {
                lout.Selected = true;
            }

            ProfileAuditSettings foAuditSettings = ProfileAuditSettings.LoadSettings(Consts._c_file_ProfileAuditSettings + _ddlProfilePortal.SelectedValue);
            if (foAuditSettings != null)
            {
                // A PortalId of -1 is treated as "no saved settings", so every property stays
                // checked.
                if (foAuditSettings.PortalId != -1)
                {
                    _chkProfile.ClearSelection();
                    // Splitting "5,9," yields "5", "9" and a final empty element, because of the
                    // trailing comma written on save; each element is passed to the selection
                    // helper.
                    string[] profileList = foAuditSettings.EnableProfileList.Split(',');
                    foreach (string item in profileList)
                    {
                        Utils.chklstSelectItem(_chkProfile, item);
                    }

                }
            }
        }

        #endregion

        #region "Audit Roles"
        /// <summary>
        /// Copies the two role checkboxes into the settings loaded for the selected portal, saves
        /// them under that portal's file name, and reloads the form from storage. Nothing happens
        /// when LoadSettings returns null.
        /// </summary>
        void _lnkRoleAuditSettingsUpdate_Click(object sender, EventArgs e)
        {

            RoleAuditSettings foAuditSettings = RoleAuditSettings.LoadSettings(Consts._c_file_RolesAuditSettings + _ddlRolesPortal.SelectedValue);
            if (foAuditSettings != null)
            {
                foAuditSettings.EnableAddUserRole = _chkEnableAddUserRole.Checked;
                foAuditSettings.EnableDeleteUserRole = _chkEnableDeleteUserRole.Checked;
                foAuditSettings.PortalId = Convert.ToInt32(_ddlRolesPortal.SelectedValue);
                foAuditSettings.SaveSettings(Consts._c_file_RolesAuditSettings + _ddlRolesPortal.SelectedValue);
                _ddlRolesPortal_SelectedIndexChanged(sender, e);
            }
        }

        /// <summary>
        /// Shows the stored role audit flags for the selected portal; when PortalId is -1, both
        /// flags default to checked. When LoadSettings returns null, the checkboxes keep their
        /// previous state.
        /// </summary>
        void _ddlRolesPortal_SelectedIndexChanged(object sender, EventArgs e)
        {
            RoleAuditSettings foAuditSettings = RoleAuditSettings.LoadSettings(Consts._c_file_RolesAuditSettings + _ddlRolesPortal.SelectedValue);
            if (foAuditSettings != null)
            {
                if (foAuditSettings.PortalId != -1)
                {
                    _chkEnableAddUserRole.Checked = foAuditSettings.EnableAddUserRole;
                    _chkEnableDeleteUserRole.Checked = foAuditSettings.EnableDeleteUserRole;
                }
                else
                {
                    _chkEnableAddUserRole.Checked = true;
                    _chkEnableDeleteUserRole.Checked = true;
                }
            }
        }

        #endregion

        #region "Audit User Settings"
        /// <summary>
        /// Saves the four user-field audit flags for the selected portal, the same way as the role
        /// settings, then reloads the form from what was written.
        /// </summary>
        void _lnkUpdateUsersAuditSettings_Click(object sender, EventArgs e)
        {

            UserAuditSettings foAuditSettings = UserAuditSettings.LoadSettings(Consts._c_file_UsersAuditSettings + _ddlUsersPortal.SelectedValue);
            if (foAuditSettings != null)
            {
                foAuditSettings.EnableDisplayName = _chkEnableDisplayName.Checked;
                foAuditSettings.EnableFirstName = _chkEnableFirstName.Checked;
                foAuditSettings.EnableLastName = _chkEnableLastName.Checked;
                foAuditSettings.EnableEmail = _chkEnableEmail.Checked;
                foAuditSettings.PortalId = Convert.ToInt32(_ddlUsersPortal.SelectedValue);
                foAuditSettings.SaveSettings(Consts._c_file_UsersAuditSettings + _ddlUsersPortal.SelectedValue);
                _ddlUsersPortal_SelectedIndexChanged(sender,e);
            }
        }

        /// <summary>
        /// Shows the stored user-field flags for the portal; when the stored PortalId is -1, all
        /// four default to checked. A null result leaves the checkboxes unchanged.
        /// </summary>
        void _ddlUsersPortal_SelectedIndexChanged(object sender, EventArgs e)
        {
           UserAuditSettings foAuditSettings = UserAuditSettings.LoadSettings(Consts._c_file_UsersAuditSettings + _ddlUsersPortal.SelectedValue);
            if (foAuditSettings != null)
            {
                if (foAuditSettings.PortalId != -1)
                {
                    _chkEnableDisplayName.Checked = foAuditSettings.EnableDisplayName;
                    _chkEnableFirstName.Checked = foAuditSettings.EnableFirstName;
                    _chkEnableLastName.Checked = foAuditSettings.EnableLastName;
                    _chkEnableEmail.Checked = foAuditSettings.EnableEmail;
                }
                else
                {
                    _chkEnableDisplayName.Checked = true;
                    _chkEnableFirstName.Checked = true;
                    _chkEnableLastName.Checked = true;
                    _chkEnableEmail.Checked = true;  
                }
            }
        }

        #endregion

        #region "Telerik.Web.UI"
        #region "DataGrid - ItemCommand"

        /// <summary>
        /// On a Filter command, the CommandArgument is a Pair whose Second names the filtered
        /// column and locates its filter TextBox in the filtering row. The pair and the typed text
        /// are kept in ViewState under role-specific keys, where bindRolesAudit reads them.
        /// </summary>
        void dgRoles_ItemCommand(object sender, GridCommandEventArgs e)
        {
            if (e.CommandName == "Filter")
            {
                filterPair = (Pair)e.CommandArgument;
                TextBox filtro = (e.Item as GridFilteringItem)[filterPair.Second.ToString()].Controls[0] as TextBox;
                filterBox = filtro.Text;
                ViewState["filterRolesPair"] = filterPair;
                ViewState["filterBoxRoles"] = filterBox;
            }

        }

        /// <summary>
        /// Same as the role grid, but the pair and text are stored under the profile keys that
        /// bindProfilesAudit reads.
        /// </summary>
        void dgProfiles_ItemCommand(object sender, GridCommandEventArgs e)
        {
            if (e.CommandName == "Filter")
            {
                filterPair = (Pair)e.CommandArgument;
                TextBox filtro = (e.Item as GridFilteringItem)[filterPair.Second.ToString()].Controls[0] as TextBox;
                filterBox = filtro.Text;
                ViewState["filterProfilesPair"] = filterPair;
                ViewState["filterBoxProfiles"] = filterBox;
            }

        }

        /// <summary>
        /// Same as the role grid, but stored under the user keys that bindUsersAudit reads.
        /// </summary>
        void dgUsers_ItemCommand(object sender, GridCommandEventArgs e)
        {
            if (e.CommandName == "Filter")
            {
                TextBox filtro;
                filterPair = (Pair)e.CommandArgument;
                filtro = (e.Item as GridFilteringItem)[filterPair.Second.ToString()].Controls[0] as TextBox;
                filterBox = filtro.Text;
                ViewState["filterUsersPair"] = filterPair;
                ViewState["filterBoxUsers"] = filterBox;
            }

        }

        #endregion
        #region "DataGrid - NeedDataSource"

        /// <summary>
        /// Saves the grid's current sort expression string before binding, so bindRolesAudit passes
        /// it as the ORDER BY. It passes true because the grid binds itself after NeedDataSource.
        /// </summary>
        void dgRoles_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            ViewState["gridSortStringRoles"] = dgRoles.MasterTableView.SortExpressions.GetSortString();
            bindRolesAudit(true);
        }

        /// <summary>
        /// Captures the profile grid's sort string for bindProfilesAudit and leaves the DataBind to
        /// the grid.
        /// </summary>
        void dgProfiles_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            ViewState["gridSortStringProfiles"] = dgProfiles.MasterTableView.SortExpressions.GetSortString();
            bindProfilesAudit(true);
        }

        /// <summary>
        /// Captures the user grid's sort string for bindUsersAudit and leaves the DataBind to the
        /// grid.
        /// </summary>
        void dgUsers_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            ViewState["gridSortStringUsers"] = dgUsers.MasterTableView.SortExpressions.GetSortString();
            bindUsersAudit(true);
        }

        #endregion
        #region "DataGrid - PageIndexChanged"

        /// <summary>
        /// The new page index must be set before binding, because it is passed to the data provider
        /// as the page to fetch.
        /// </summary>
        void dgRoles_PageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            dgRoles.CurrentPageIndex = e.NewPageIndex;
            bindRolesAudit(false);
        }

        void dgProfiles_PageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            dgProfiles.CurrentPageIndex = e.NewPageIndex;
            bindProfilesAudit(false);
        }

        void dgUsers_PageIndexChanged(object sender, GridPageChangedEventArgs e)
        {
            dgUsers.CurrentPageIndex = e.NewPageIndex;
            bindUsersAudit(false);
        }

        #endregion
        #endregion

        #region "Click/Paging/Etc Methods"

        void _cmdEnableAudit_Click(object sender, EventArgs e)
        {
            // Before the configuration is changed, web.config is copied to web.config.resx under
            // the module's Config folder, replacing any earlier copy, so the prior file can be
            // restored.
            string strFullPath = Globals.ApplicationMapPath + "\\web.config";

            string strStorePath = System.Web.HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.UMS\\Config\\";

            //if dir don't exist - create
            if (!Directory.Exists(strStorePath))
            {
                // The folder is created first, because File.Copy throws if the target directory
                // does not exist.
                Directory.CreateDirectory(strStorePath);
            }

            //if web.config resource file exist delete it.
            if (File.Exists(strStorePath + "\\web.config.resx"))
            {
                File.Delete(strStorePath + "\\web.config.resx");
            }

            //copy file web.config into resource file
            File.Copy(strFullPath, strStorePath + "\\web.config.resx", true);

            //Change Web.config
            WebConfigController configCtrl = new WebConfigController();
            bool blnFlag;
            // The current enabled state is read and then inverted, so each click flips the
            // integration on or off.
            blnFlag = Utils.CheckUMSEnabled();
            configCtrl.SaveConfig(!blnFlag);

            setButtonCaption();
        }

        /// <summary>
        /// Sets the button caption from web.config: if a profile provider entry named
        /// UMSProfileProvider exists, the "enabled" text is used; otherwise the "disabled" text.
        /// </summary>
        private void setButtonCaption()
        {
            string strFullPath = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument oXmlDoc = new XmlDocument();
            // A null resolver keeps XmlDocument from fetching any external DTDs or entities
            // referenced by the file.
            oXmlDoc.XmlResolver = null;

            //Shared/Read
            FileStream fs = new FileStream(strFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // FileShare.ReadWrite lets the file be read while another process holds it open for
            // writing; the finally block closes the stream even if Load throws.
            try
            {
                bool blnFlag = false;
                //Load doc
                oXmlDoc.Load(fs);

                XmlNode node;
                node = oXmlDoc.SelectSingleNode("//configuration/dotnetnuke/profiles/providers/add[@name='UMSProfileProvider']");
                if (node != null)
                {
                    blnFlag = true;
                }
                _cmdEnableAudit.Text = blnFlag == true ? Localization.GetString("_cmdEnableAuditEnabled", LocalResourceFile) : Localization.GetString("_cmdEnableAuditDisabled", LocalResourceFile);

            }
            finally
            {
                fs.Close();
                fs.Dispose();
            }
        }



        /// <summary>
        /// Fetches one page of user audit rows for the audit portal. The stored filter and sort are
        /// applied; VirtualItemCount gets the full total so the pager can count every page while
        /// the table holds only the requested page.
        /// </summary>
        private void bindUsersAudit(bool callFromNeedResource)
        {
            int totalCount = 0;
            string filterExpression = dgUsers.MasterTableView.FilterExpression;
            string filter = string.Empty;

            // The shared fields are reset first so a filter left by another grid is never applied
            // here; only this grid's ViewState keys can set them.
            clearFilterVariables();
            if (ViewState["filterUsersPair"] != null)
            {
                filterPair = (Pair)ViewState["filterUsersPair"];
                filterBox = ViewState["filterBoxUsers"].ToString();
            }
            if (filterPair != null)
            {
                // Grid column names are mapped to qualified names before the filter is built; for
                // example, Username with text "ann" becomes ParseDNNGridFilter("uu.Username",
                // function, "ann"). The pair object from ViewState is changed in place, and a
                // second pass leaves "uu.Username" as it is.
                if (filterPair.Second.ToString() == "Username")
                {
                    filterPair.Second = "uu.Username";
                }
                if (filterPair.Second.ToString() == "LastModifiedByUsername")
                {
                    filterPair.Second = "uc.Username";
                }
                filter = Utils.ParseDNNGridFilter(filterPair.Second.ToString(), filterPair.First.ToString(), filterBox);

            }

            // The order defaults to "DATA" until a NeedDataSource event has stored a sort string.
            string orderBy = "DATA";
            if (ViewState["gridSortStringUsers"] != null)
            {
                orderBy = ViewState["gridSortStringUsers"].ToString();
            }

            DataTable ds = DataProvider.Instance().ZalneLix_UMS_Audit_UsersGetAllSearch((dgUsers.PageSize), (dgUsers.CurrentPageIndex), out totalCount, orderBy, "", "", "", filter, Convert.ToInt32(_ddlAuditPortal.SelectedValue));
            dgUsers.DataSource = ds;
            dgUsers.VirtualItemCount = totalCount;
            // When called from NeedDataSource the grid binds itself, so DataBind is called only on
            // other paths.
            if (!callFromNeedResource)
            {
            dgUsers.DataBind();
            }
        }

        /// <summary>
        /// Works like bindUsersAudit, but uses the profile filter and sort keys and the profile
        /// audit search.
        /// </summary>
        private void bindProfilesAudit(bool callFromNeedResource)
        {
            int totalCount = 0;
            string filterExpression = dgProfiles.MasterTableView.FilterExpression;
            string filter = string.Empty;

            clearFilterVariables();
            if (ViewState["filterProfilesPair"] != null)
            {
                filterPair = (Pair)ViewState["filterProfilesPair"];
                filterBox = ViewState["filterBoxProfiles"].ToString();
            }
            if (filterPair != null)
            {
                if (filterPair.Second.ToString() == "Username")
                {
                    filterPair.Second = "uu.Username";
                }
                if (filterPair.Second.ToString() == "LastModifiedByUsername")
                {
                    filterPair.Second = "uc.Username";
                }
                filter = Utils.ParseDNNGridFilter(filterPair.Second.ToString(), filterPair.First.ToString(), filterBox);
            }

            string orderBy = "DATA";
            if (ViewState["gridSortStringProfiles"] != null)
            {
                orderBy = ViewState["gridSortStringProfiles"].ToString();
            }

            DataTable ds = DataProvider.Instance().ZalneLix_UMS_Audit_ProfileAllSearch((dgProfiles.PageSize), (dgProfiles.CurrentPageIndex), out totalCount, orderBy, "", "", "", filter, Convert.ToInt32(_ddlAuditPortal.SelectedValue));
            dgProfiles.DataSource = ds;
            dgProfiles.VirtualItemCount = totalCount;
            if (!callFromNeedResource)
            {
            dgProfiles.DataBind();
            }
        }

        /// <summary>
        /// Works like bindUsersAudit, but uses the role filter and sort keys and the user-role
        /// audit search.
        /// </summary>
        private void bindRolesAudit(bool callFromNeedResource)
        {
            int totalCount = 0;
            string filterExpression = dgRoles.MasterTableView.FilterExpression;
            string filter = string.Empty;

            clearFilterVariables();
            if (ViewState["filterRolesPair"] != null)
            {
                filterPair = (Pair)ViewState["filterRolesPair"];
                filterBox = ViewState["filterBoxRoles"].ToString();
            }
            if (filterPair != null)
            {
                if (filterPair.Second.ToString() == "Username")
                {
                    filterPair.Second = "uu.Username";
                }
                if (filterPair.Second.ToString() == "LastModifiedByUsername")
                {
                    filterPair.Second = "uc.Username";
                }
                filter = Utils.ParseDNNGridFilter(filterPair.Second.ToString(), filterPair.First.ToString(), filterBox);
            }

            string orderBy = "DATA";
            if (ViewState["gridSortStringRoles"] != null)
            {
                orderBy = ViewState["gridSortStringRoles"].ToString();
            }

            DataTable ds = DataProvider.Instance().ZalneLix_UMS_Audit_UserRoleGetAllSearch((dgRoles.PageSize), (dgRoles.CurrentPageIndex), out totalCount, orderBy, "", "", "", filter, Convert.ToInt32(_ddlAuditPortal.SelectedValue));
            dgRoles.DataSource = ds;
            dgRoles.VirtualItemCount = totalCount;
            if (!callFromNeedResource)
            {
            dgRoles.DataBind();
            }
        }


        #endregion
        #region "Private Methods - Utility"
        /// <summary>
        /// Clears the scratch filter fields shared by all three grids; each bind calls this before
        /// reading its own ViewState keys.
        /// </summary>
        private void clearFilterVariables()
        {
            filterPair = null;
            filterBox = null;
        }
        #endregion


        /// <summary>
        /// Superusers get every portal; other users get a one-item list holding only their own
        /// portal. For example, an administrator of portal 3 sees only portal 3. The item for the
        /// module's current portal is then selected.
        /// </summary>
        private void bindPortals(DropDownList ddl)
        {
            ddl.DataTextField = "PortalName";
            ddl.DataValueField = "PortalId";
            var pc = new DotNetNuke.Entities.Portals.PortalController();
            if (UserController.Instance.GetCurrentUserInfo().IsSuperUser)
            {
                ddl.DataSource = pc.GetPortals();
            }
            else
            {
                var al = new System.Collections.ArrayList();
                al.Add(pc.GetPortal(UserController.Instance.GetCurrentUserInfo().PortalID));
                ddl.DataSource = al;
            }
            ddl.DataBind();
            Utils.ddlSelectItem(ddl, PortalId.ToString());
        }


        #region "Variables"

        protected DotNetNuke.Web.UI.WebControls.DnnGrid dgUsers;
        /// <summary>
        /// The filter pair and text are scratch values used by the ItemCommand handlers and the
        /// bind methods; their lasting copies live in ViewState, per grid.
        /// </summary>
        private Pair filterPair;
        private string filterBox;
        protected UserControl lblEnableAudit;
        protected Button _cmdEnableAudit;
        protected Panel _pnlFormAudit;
        protected Label lblUsersAuditSettinesInfo;
        protected UserControl lblUsersPortal;
        protected DropDownList _ddlUsersPortal;
        protected UserControl lblEnableFirstName;
        protected CheckBox _chkEnableFirstName;
        protected UserControl lblEnableLastName;
        protected CheckBox _chkEnableLastName;
        protected UserControl lblEnableDisplayName;
        protected CheckBox _chkEnableDisplayName;
        protected UserControl lblEnableEmail;
        protected CheckBox _chkEnableEmail;
        protected LinkButton _lnkUpdateUsersAuditSettings;
        protected Label lblProfileAuditSettingsInfo;
        protected UserControl lblProfilePortal;
        protected DropDownList _ddlProfilePortal;
        protected CheckBoxList _chkProfile;
        protected LinkButton _lnkProfileUsersAuditSettings;
        protected UserControl lblRolesPortal;
        protected DropDownList _ddlRolesPortal;
        protected UserControl lblEnableAddUserRole;
        protected CheckBox _chkEnableAddUserRole;
        protected UserControl lblEnableDeleteUserRole;
        protected CheckBox _chkEnableDeleteUserRole;
        protected LinkButton _lnkRoleAuditSettingsUpdate;
        protected UserControl lblAuditPortal;
        protected DropDownList _ddlAuditPortal;
        protected DotNetNuke.Web.UI.WebControls.DnnGrid dgProfiles;
        protected DotNetNuke.Web.UI.WebControls.DnnGrid dgRoles;

        #endregion

    }
}
#endregion
