/*
 * Edits the settings of a user-directory search-results module in a DotNetNuke portal: which
 * profile fields the results grid shows, their sizes and column widths, the default sort column,
 * role filters, operators, permission switches and links to another tab and module. Page_Load
 * rebuilds one table row of controls per profile field on every request and keeps them in four
 * parallel lists, one entry per field in the same order. On the first request only, it fills the
 * role lists and calls LoadSettings to copy stored tab-module settings into the controls.
 * UpdateSettings walks the same lists and controls, writes each value back as a tab-module
 * setting, then redirects away from the settings page.
 */
using System;
using System.Collections;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.UI;
using ZalneLix.UserDirectoryManager.Utilities;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Tabs;
using System.Collections.Generic;


namespace ZalneLix.UserDirectoryManager {
    ///<summary>
    /// This class manages the settings for the UDM search results.
    ///</summary>
    public abstract class UDM_SearchResultSettings : PortalModuleBase {
        
        protected System.Web.UI.WebControls.LinkButton lnkUpdate;
        
        protected System.Web.UI.WebControls.LinkButton lnkCancel;
        
        protected System.Web.UI.WebControls.TextBox txtWidth;
        
        protected System.Web.UI.WebControls.RadioButtonList rblOperator;
        
        protected System.Web.UI.WebControls.CheckBoxList chklRoles;
        
        protected System.Web.UI.WebControls.CheckBoxList chklExcludeRoles;
        
        protected System.Web.UI.WebControls.TextBox txtPageSize;
        
        protected System.Web.UI.WebControls.Table mainTable;
        
        protected System.Web.UI.WebControls.RadioButtonList rblSearchOperator;

        /// <summary>
        /// Per-field size text boxes from buildMainTable, indexed in step with _chk, _txtColWidth
        /// and _order.
        /// </summary>
        private ArrayList _txt;

        /// <summary>
        /// Per-field column-width text boxes, one for each field row and in the same order as _chk.
        /// </summary>
        private ArrayList _txtColWidth;
        
        protected System.Web.UI.WebControls.TextBox txtHeight;

        protected System.Web.UI.WebControls.RadioButtonList rblDetailView;

        /// <summary>
        /// Per-field "show in grid" checkboxes; UpdateSettings uses this list's count as the loop
        /// bound for the text-box lists too.
        /// </summary>
        private ArrayList _chk;

        /// <summary>
        /// Per-field default-sort checkboxes; chkOrder_CheckedChanged keeps at most one of them
        /// checked.
        /// </summary>
        private ArrayList _order;

        protected System.Web.UI.WebControls.HyperLink HyperLink1;

        protected System.Web.UI.WebControls.RadioButtonList rblAllowEdit;

        protected System.Web.UI.WebControls.RadioButtonList rblExport;

        protected System.Web.UI.WebControls.RadioButtonList rblViewPerm;

        protected System.Web.UI.WebControls.RadioButtonList rbllblShowDNNFusion;

        protected System.Web.UI.WebControls.RadioButtonList rblIntegrateDR;

        protected System.Web.UI.WebControls.DropDownList ddDRTab;

        protected System.Web.UI.WebControls.DropDownList ddDRModule;
        
        /// <summary>
        /// Its first three tabs get localized captions in LocalizeTabStrip, so the strip must
        /// define at least three tabs.
        /// </summary>
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.TabStrip tbstrMain;
        
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.MultiPage mpMain;

        protected System.Web.UI.WebControls.DropDownList _ddlPagerStyle;

        protected System.Web.UI.WebControls.DropDownList _ddlDetailViewTabs;
        
        // Declare the event handlers.
        override protected void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // Wires the Update and Cancel click handlers before base.OnInit raises Init to the
            // rest of the control.
            InitEvents();
            
            base.OnInit(e);
        }
        
        /// <summary>
        /// Sets the visible captions of the list items; the code assumes each radio list has at
        /// least two items, index 0 meaning Yes or And and index 1 meaning No or Or. Page_Load
        /// calls it only on the first request.
        /// </summary>
        private void LoadFromResource() {

            rblDetailView.Items[0].Text = Localization.GetString("Yes.Text", this.LocalResourceFile);
            rblDetailView.Items[1].Text = Localization.GetString("No.Text", this.LocalResourceFile);
            
            lnkCancel.Text              = Localization.GetString("Cancel.Text", this.LocalResourceFile);
            lnkUpdate.Text              = Localization.GetString("Update.Text", this.LocalResourceFile);

            rblOperator.Items[0].Text = Localization.GetString("And.Text", this.LocalResourceFile);
            rblOperator.Items[1].Text = Localization.GetString("Or.Text", this.LocalResourceFile);

            rblSearchOperator.Items[0].Text = Localization.GetString("And.Text", this.LocalResourceFile);
            rblSearchOperator.Items[1].Text = Localization.GetString("Or.Text", this.LocalResourceFile);

            rblAllowEdit.Items[0].Text = Localization.GetString("Yes.Text", this.LocalResourceFile);
            rblAllowEdit.Items[1].Text = Localization.GetString("No.Text", this.LocalResourceFile);

            rblExport.Items[0].Text = Localization.GetString("Yes.Text", this.LocalResourceFile);
            rblExport.Items[1].Text = Localization.GetString("No.Text", this.LocalResourceFile);

            rblViewPerm.Items[0].Text = Localization.GetString("Yes.Text", this.LocalResourceFile);
            rblViewPerm.Items[1].Text = Localization.GetString("No.Text", this.LocalResourceFile);

        }

        private void InitEvents() {
            this.lnkUpdate.Click += new System.EventHandler(this.lnkUpdate_Click);
            this.lnkCancel.Click += new System.EventHandler(this.lnkCancel_Click);
        }
        
        ///<summary>
        ///	Required method for Designer support - do not modify
        ///	the contents of this method with the code editor.
        ///</summary>
        private void InitializeComponent() {
            this.Load += new System.EventHandler(this.Page_Load);
            this.tbstrMain.AppKey = "YOUR_COMPONENTART_APP_KEY";
            this.mpMain.AppKey = "YOUR_COMPONENTART_APP_KEY";
        }

        #region Event Handlers

        private void Page_Load(object sender, EventArgs e) {

            LocalizeTabStrip();

            InitEvents();

            // Runs on postbacks as well, because dynamically created controls must exist again on
            // every request before ASP.NET can restore their posted values and raise chkOrder's
            // CheckedChanged event.
            buildMainTable();

            if (!IsPostBack) {

                LoadFromResource();

                
                // The same portal roles fill both the include list and the exclude list.
                buildRoles(chklRoles);
                buildRoles(chklExcludeRoles);
                // Runs after buildRoles and buildMainTable, because it selects items in the role
                // lists and sets state on the per-field controls those methods create.
                LoadSettings();
            }
        }

        #region Load Settings

        /// <summary>
        /// Copies stored settings into the controls. Most Yes/No switches store "1" or "0" and
        /// select item 0 or item 1 to match; any other or missing value falls back to a default for
        /// that switch.
        /// </summary>
        private void LoadSettings() {

            //Load DNNFusion list stuff
            bindTabs();
            // The tab list must be bound and its stored tab selected before bindModules runs,
            // because bindModules reads ddDRTab.SelectedItem to decide which tab's modules to
            // list.
            Utils.SelectControlValue(ddDRTab, Utils.GetSettings(Const._sett_DR_Integrate_TabID, Settings));
            bindModules();

            /////////////////////////////////////////////////
            //Export Permissions
            /////////////////////////////////////////////////
            if (Settings["AllowExport"] != null && Settings["AllowExport"].ToString() == "1")
            {
                // Export is off unless the stored value is exactly "1"; a missing setting selects
                // No.
                rblExport.Items[0].Selected = true;
            }
            else
            {
                rblExport.Items[1].Selected = true;
            }

            /////////////////////////////////////////////////
            //Edit Permissions
            /////////////////////////////////////////////////
            if (Settings["AllowEdit"] != null && Settings["AllowEdit"].ToString() == "1")
            {
                rblAllowEdit.Items[0].Selected = true;
            }
            else
            {
                rblAllowEdit.Items[1].Selected = true;
            }

            /////////////////////////////////////////////////
            //DNNFusion Permissions
            /////////////////////////////////////////////////
            if (Settings["DNNFusionLinks"] != null && Settings["DNNFusionLinks"].ToString() == "1")
            {
                rbllblShowDNNFusion.Items[0].Selected = true;
            }
            else
            {
                rbllblShowDNNFusion.Items[1].Selected = true;
            }

            /////////////////////////////////////////////////
            //Provider Integration
            /////////////////////////////////////////////////
            if (Settings["DRIntegrate"] != null && Settings["DRIntegrate"].ToString() == "1")
            {
                rblIntegrateDR.Items[0].Selected = true;
            }
            else
            {
                rblIntegrateDR.Items[1].Selected = true;
            }

            
            /////////////////////////////////////////////////
            //View Permissions Check
            /////////////////////////////////////////////////
            if (Settings["ProfileViewingPerm"] != null && Settings["ProfileViewingPerm"].ToString() == "0")
            {
                // Unlike the switches above, this one defaults to Yes: only a stored "0" selects
                // No, and a missing or other value selects item 0.
                rblViewPerm.Items[1].Selected = true;
            }
            else
            {
                rblViewPerm.Items[0].Selected = true;
            }

            /////////////////////////////////////////////////
            //Detail View Command Bar
            /////////////////////////////////////////////////
            if (Settings["detailview"] != null && Settings["detailview"].ToString() == "0")
            {
                // Same inverted default as the view-permission switch: the command bar is on
                // unless "0" is stored.
                rblDetailView.Items[1].Selected = true;
            }
            else
            {
                rblDetailView.Items[0].Selected = true;
            }

            /////////////////////////////////////////////////
            //Available Fields Operator
            /////////////////////////////////////////////////
            if (Settings["operator"] != null && Settings["operator"].ToString() == "AND")
            {
                // Only a stored "AND" selects AND; a missing or other value selects OR. The search
                // operator below follows the same rule.
                rblOperator.Items.FindByValue("AND").Selected = true;
            }
            else
            {
                rblOperator.Items.FindByValue("OR").Selected = true;
            }

            /////////////////////////////////////////////////
            //Query Operator
            /////////////////////////////////////////////////
            if (Settings["searchoperator"] != null && Settings["searchoperator"].ToString() == "AND")
            {
                rblSearchOperator.Items.FindByValue("AND").Selected = true;
            }
            else
            {
                rblSearchOperator.Items.FindByValue("OR").Selected = true;
            }

            /////////////////////////////////////////////////
            //Set selected module for profile display
            /////////////////////////////////////////////////
            if (Settings["DRIntegrateMod"] != null)
            {
                // Selects the stored module only when the freshly bound module list contains it,
                // because setting SelectedValue to a value that is not in the list throws.
                ListItem s = ddDRModule.Items.FindByValue(Settings["DRIntegrateMod"] as string);
                if (s != null)
                    ddDRModule.SelectedValue = Settings["DRIntegrateMod"] as string;
            }

            /////////////////////////////////////////////////
            //Available Roles for displaying UDM listing
            /////////////////////////////////////////////////
            foreach (ListItem r in chklRoles.Items)
            {
                // A role is ticked if either "role_" plus its ID or "role_" plus its name holds
                // "True", which is how bool.ToString writes true. For role ID 3 named Editors, the
                // keys role_3 and role_Editors are both checked.
                if (Settings["role_" + r.Value] != null && Settings["role_" + r.Value].ToString() == true.ToString() ||
                    Settings["role_" + r.Text] != null && Settings["role_" + r.Text].ToString() == true.ToString())
                    r.Selected = true;
                else
                    r.Selected = false;
            }


            // Same dual-key lookup as the include list, using the "excluderole_" prefix.
            foreach (ListItem r in chklExcludeRoles.Items)
            {
                if (Settings["excluderole_" + r.Value] != null && Settings["excluderole_" + r.Value].ToString() == true.ToString() ||
                    Settings["excluderole_" + r.Text] != null && Settings["excluderole_" + r.Text].ToString() == true.ToString())
                    r.Selected = true;
                else
                    r.Selected = false;
            }

            //Defualt width and height for Detail popup window
            txtWidth.Text = Settings["width"] != null ? (string)Settings["width"] : "700";
            // Without stored values, the detail pop-up gets 700 by 300.
            txtHeight.Text = Settings["height"] != null ? (string)Settings["height"] : "300";
            txtPageSize.Text = Utils.GetSettings(Const._sett_Grid_PageSize, Settings);
            // Pager style and page size go through Utils.GetSettings, unlike the width and height
            // read from Settings directly.
            Utils.SelectControlValue(_ddlPagerStyle, Utils.GetSettings("UDM_Pager_Style", Settings));

            try {
                // This check repeats the caller's own test, since Page_Load already calls this
                // method only on the first request.
                if (!Page.IsPostBack) {

                    //Default order column
                    if (_order != null) {
                        for (int i = 0; i < _order.Count; i++) {
                            CheckBox chk = _order[i] as CheckBox;
                            if (Settings["order"] != null) {
                                // For a stored order of "5", only the checkbox with ID chkOrder_5
                                // is ticked, and the loop stops at that first match.
                                if ("chkOrder_" + Settings["order"].ToString() == chk.ID) {
                                    chk.Checked = true;
                                    break;
                                }
                            }
                        }


                    }
                    //Fields availables for display
                    if (_chk != null) {
                        for (int i = 0; i < _chk.Count; i++) {
                            CheckBox chk = _chk[i] as CheckBox;
                            // Fields are only ever ticked here, never cleared; the checkboxes are
                            // newly created on each request and start unchecked.
                            if (Settings[chk.ID] != null) {
                                if (Settings[chk.ID].ToString() == true.ToString())
                                    chk.Checked = true;
                            }
                        }
                    }
                    //Size for each column
                    if (_txt != null) {
                        for (int i = 0; i < _txt.Count; i++) {
                            TextBox txt = _txt[i] as TextBox;
                            if (Settings[txt.ID] != null) {
                                // Size and column-width boxes take the stored string as it is;
                                // missing keys leave the empty text set in buildMainTable.
                                txt.Text = Settings[txt.ID] as string;
                            }
                        }
                    }

                    //Columns width
                    if (_txtColWidth != null) {
                        for (int i = 0; i < _txtColWidth.Count; i++) {
                            TextBox txt = _txtColWidth[i] as TextBox;
                            if (Settings[txt.ID] != null) {
                                txt.Text = Settings[txt.ID] as string;
                            }
                        }
                    }
                }


                // Selects the stored detail-view tab, which bindTabs has already bound at the
                // start of this method.
                Utils.SelectControlValue(_ddlDetailViewTabs, Utils.GetSettings(Const._sett_DetailView_TabID, Settings));
            } catch (Exception exc) {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        #endregion

        #region Update Settings

        /// <summary>
        /// Writes every control's value as a tab-module setting on this TabModuleId, then
        /// redirects. An exception at any step goes to the DotNetNuke module exception handler, and
        /// writes made before the failure stay in place.
        /// </summary>
        public void UpdateSettings() {
            try {
                ModuleController objModules = new ModuleController();
                //Loop for mark what column is designed as default "order settings"
                for (int i = 0; i < _order.Count; i++) {
                    CheckBox chk = _order[i] as CheckBox;
                    if (chk.Checked) {
                        objModules.UpdateTabModuleSetting(TabModuleId, "order", chk.ID.Replace("chkOrder_", ""));
                        break;
                    }
                }
                //Loop for update every field for availability for display
                for (int i = 0; i < _chk.Count; i++) {
                    CheckBox chk = _chk[i] as CheckBox;
                    // Stores "True" or "False" under the checkbox ID, such as chk5, which
                    // LoadSettings later compares with true.ToString().
                    objModules.UpdateTabModuleSetting(TabModuleId, chk.ID, chk.Checked.ToString());
                }
                //Update fields
                for (int i = 0; i < _chk.Count; i++) {
                    TextBox txt = _txt[i] as TextBox;
                    try {
                        // Sizes are stored in normalized integer form: "080" is saved as "80", and
                        // anything Int32.Parse rejects, such as "abc" or an empty box, is saved as
                        // an empty string.
                        Int32 intSize = Int32.Parse(txt.Text);
                        objModules.UpdateTabModuleSetting(TabModuleId, txt.ID, intSize.ToString());
                    } catch {
                        objModules.UpdateTabModuleSetting(TabModuleId, txt.ID, "");
                    }
                }
                //Update columns width
                for (int i = 0; i < _chk.Count; i++) {
                    TextBox txt = _txtColWidth[i] as TextBox;
                    // Column widths are saved without checks, exactly as typed.
                    objModules.UpdateTabModuleSetting(TabModuleId, txt.ID, txt.Text);
                }

                //Detail window width and height
                if (txtWidth.Text != "") {
                    objModules.UpdateTabModuleSetting(TabModuleId, "width", txtWidth.Text);
                }

                if (txtHeight.Text != "") {
                    objModules.UpdateTabModuleSetting(TabModuleId, "height", txtHeight.Text);
                }

                if (txtPageSize.Text != "") {
                    objModules.UpdateTabModuleSetting(TabModuleId, "pagesize", txtPageSize.Text);
                }

                // The radio and drop-down values below are saved as their SelectedValue strings,
                // which LoadSettings reads back, for example "1" or "0", "AND" or "OR".
                objModules.UpdateTabModuleSetting(TabModuleId, "UDM_Pager_Style", _ddlPagerStyle.SelectedValue);

                //AllowEdit 
                objModules.UpdateTabModuleSetting(TabModuleId, "AllowEdit", rblAllowEdit.SelectedValue);

                //DNNFusion Settings
                objModules.UpdateTabModuleSetting(TabModuleId, "DNNFusionLinks", rbllblShowDNNFusion.SelectedValue);

                //DR Integration
                objModules.UpdateTabModuleSetting(TabModuleId, "DRIntegrate", rblIntegrateDR.SelectedValue);

                //DR Tab
                objModules.UpdateTabModuleSetting(TabModuleId, Const._sett_DR_Integrate_TabID, ddDRTab.SelectedValue);

                //DR Module
                objModules.UpdateTabModuleSetting(TabModuleId, "DRIntegrateMod", ddDRModule.SelectedValue);

                objModules.UpdateTabModuleSetting(TabModuleId, "AllowExport", rblExport.SelectedValue);

                //Detail View
                objModules.UpdateTabModuleSetting(TabModuleId, "detailview", rblDetailView.SelectedValue);

                //Operator
                objModules.UpdateTabModuleSetting(TabModuleId, "operator", rblOperator.SelectedValue);

                //Search Operator
                objModules.UpdateTabModuleSetting(TabModuleId, "searchoperator", rblSearchOperator.SelectedValue);

                //Permission
                objModules.UpdateTabModuleSetting(TabModuleId, Const._sett_Profile_View_Perm, rblViewPerm.SelectedValue);

                // The ID-keyed entry is always written; the name-keyed entry is updated only when
                // one already exists. This keeps both keys that LoadSettings checks in step, since
                // a stale name-keyed "True" would tick the role again.
                foreach (ListItem r in chklRoles.Items) {
                    objModules.UpdateTabModuleSetting(TabModuleId, "role_" + r.Value, r.Selected.ToString());
                    if (Settings["role_" + r.Text] != null)
                        objModules.UpdateTabModuleSetting(TabModuleId, "role_" + r.Text, r.Selected.ToString());
                }

                foreach (ListItem r in chklExcludeRoles.Items) {
                    objModules.UpdateTabModuleSetting(TabModuleId, "excluderole_" + r.Value, r.Selected.ToString());
                    if (Settings["excluderole_" + r.Text] != null)
                        objModules.UpdateTabModuleSetting(TabModuleId, "excluderole_" + r.Text, r.Selected.ToString());
                }

                // Stores the chosen detail-view tab under the constant key that LoadSettings
                // reads.
                objModules.UpdateTabModuleSetting(TabModuleId, Const._sett_DetailView_TabID, _ddlDetailViewTabs.SelectedValue);

                // Passing true ends the current response after the redirect to the page's normal
                // view, so nothing after this line runs.
                Response.Redirect(Globals.NavigateURL(), true);
            } catch (Exception exc) {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        #endregion

        private void lnkUpdate_Click(object sender, EventArgs e) {
            UpdateSettings();
        }


        private void lnkCancel_Click(object sender, EventArgs e) {
            // Leaves without saving; values changed in the form are discarded.
            Response.Redirect(Globals.NavigateURL(), true);
        }
        #endregion

        /// <summary>
        /// Both drop-downs are filled from the same portal tab query, made twice, once for each.
        /// </summary>
        private void bindTabs() {
            //DR DROPDOWN
            ddDRTab.DataSource = TabController.GetPortalTabs(PortalId, PortalSettings.AdminTabId, false, true);
            
            _ddlDetailViewTabs.DataSource = TabController.GetPortalTabs(PortalId, PortalSettings.AdminTabId, false, true); ;

            _ddlDetailViewTabs.DataBind();
            ddDRTab.DataBind();
        }

        /// <summary>
        /// Refills the module list for the newly chosen tab.
        /// </summary>
        protected void ddDRTab_SelectedIndexChanged(object sender, EventArgs e) {

            bindModules();
        }

        /// <summary>
        /// Lists the modules on the chosen tab that the current user may edit and that are not
        /// deleted. If the drop-down shows "-1", it falls back to the stored tab ID; if that is
        /// also -1, the list is bound empty.
        /// </summary>
        private void bindModules() {
            //DR MODULES DROPDOWN
            ModuleController mc = new ModuleController();
            Dictionary<int, ModuleInfo> modules = new Dictionary<int, ModuleInfo>();

            ArrayList modulesAsl = new ArrayList();

            // int.Parse throws if the stored tab setting is not a number.
            int DRTab = int.Parse(Utils.GetSettings(Const._sett_DR_Integrate_TabID, Settings));

            if (ddDRTab.SelectedItem.Value != "-1") {
                modules = mc.GetTabModules(int.Parse(ddDRTab.SelectedItem.Value));
            } else {
                if (DRTab != -1) {
                    modules = mc.GetTabModules(DRTab);
                }
            }

            foreach (KeyValuePair<int, ModuleInfo> kvp in modules) {
                ModuleInfo tm = kvp.Value;
                // A module is kept only when the current user is in one of the roles holding EDIT
                // permission on it.
                if (PortalSecurity.IsInRoles(tm.ModulePermissions.ToString("EDIT")) && !tm.IsDeleted)
                    modulesAsl.Add(tm);
            }

            ddDRModule.DataSource = modulesAsl;
            ddDRModule.DataBind();
        }

        /// <summary>
        /// Caption order must match tab order: grid, globals, search lists.
        /// </summary>
        private void LocalizeTabStrip() {
            tbstrMain.Tabs[0].Text = Localization.GetString("tabGrid", LocalResourceFile);
            tbstrMain.Tabs[1].Text = Localization.GetString("tabGlobals", LocalResourceFile);
            tbstrMain.Tabs[2].Text = Localization.GetString("tabSearchLists", LocalResourceFile);
        }

        /// <summary>
        /// Adds each portal role as a list item with the role name as text and the role ID as
        /// value. A role is skipped when an item with the same name is already in the list, so
        /// repeat calls add nothing twice.
        /// </summary>
        private void buildRoles(CheckBoxList lst) {
            RoleController roleController = new RoleController();
            IList<RoleInfo> roles = roleController.GetRoles(PortalId);
            for (int i = 0; i < roles.Count; i++) {
                RoleInfo role = roles[i];
                if (role != null)
                    if (lst.Items.FindByText(role.RoleName) == null) lst.Items.Add(new ListItem(role.RoleName, role.RoleID.ToString()));
            }
        }
        

        /// <summary>
        /// Makes the sort checkboxes behave like radio buttons: when one changes, every other box
        /// is cleared. This includes the case where the sender was just unchecked, leaving no
        /// default sort.
        /// </summary>
        private void chkOrder_CheckedChanged(object sender, EventArgs e) {
            for (int i = 0; i < _order.Count; i++) {
                CheckBox chk = (CheckBox)_order[i];
                if (chk.ID != ((CheckBox)sender).ID)
                    chk.Checked = false;
            }
        }

        /// <summary>
        /// Builds one table row per profile field from Utils.BuildDataSource, with column 0 giving
        /// the key used in control IDs and column 1 the visible label. It starts all four lists
        /// afresh each time, so the lists and the table stay in the same order.
        /// </summary>
        private void buildMainTable() {
            DataTable fields = Utils.BuildDataSource(false, this.PortalId);

            _chk = new ArrayList();
            _txt = new ArrayList();
            _txtColWidth = new ArrayList();

            _order = new ArrayList();

            foreach (DataRow row in fields.Rows) {
                TableRow tr = new TableRow();
                TableCell tcField = new TableCell();
                TableCell tcSize = new TableCell();
                TableCell tcColWidth = new TableCell();
                TableCell tcOrderBy = new TableCell();

                tcField.Attributes.Add("vertical-align", "top");

                tcSize.Attributes.Add("vertical-align", "top");
                tcSize.Style.Add("text-align", "center");

                tcColWidth.Style.Add("text-align", "center");
                
                tcOrderBy.Style.Add("text-align", "center");

                CheckBox chk = new CheckBox();
                _chk.Add(chk);
                tcField.Controls.Add(chk);
                chk.Text = row[1].ToString();
                // For a field row with key 5 and label Email, the controls get the IDs chk5, txt5,
                // txtColWidth5 and chkOrder_5, and these IDs are also the setting keys.
                chk.ID = "chk" + row[0];

                TextBox txt = new TextBox();
                txt.Width = new Unit(50, UnitType.Pixel);
                _txt.Add(txt);
                txt.Text = "";
                txt.ID = "txt" + row[0];
                tcSize.Controls.Add(txt);
                
                TextBox txtColWidth = new TextBox();
                txtColWidth.Width = new Unit(50, UnitType.Pixel);
                _txtColWidth.Add(txtColWidth);
                txtColWidth.Text = "";
                txtColWidth.ID = "txtColWidth" + row[0];
                tcColWidth.Controls.Add(txtColWidth);
                
                CheckBox chkOrder = new CheckBox();
                chkOrder.ID = "chkOrder_" + row[0];
                // Each tick posts back at once, so chkOrder_CheckedChanged can clear the other
                // sort boxes before the form is saved.
                chkOrder.AutoPostBack = true;
                chkOrder.CheckedChanged += new EventHandler(chkOrder_CheckedChanged);
                _order.Add(chkOrder);
                tcOrderBy.Controls.Add(chkOrder);

                tr.Cells.Add(tcField);
                tr.Cells.Add(tcSize);
                tr.Cells.Add(tcColWidth);
                tr.Cells.Add(tcOrderBy);
                mainTable.Rows.Add(tr);
                // The table layout values are set on every loop pass but are always the same: full
                // width, padding 2 and spacing 2.
                mainTable.Width = new Unit(100, UnitType.Percentage);
                mainTable.CellPadding = 2;
                mainTable.CellSpacing = 2;
            }
        }
    }
}
