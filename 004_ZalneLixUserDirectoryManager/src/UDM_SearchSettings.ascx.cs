/*
 * Settings editor for a DotNetNuke module's search lists. For every directory column it renders
 * three checkboxes that choose whether the column appears in search list 1, 2 or 3, and it also
 * holds per-list active flags, operator checklists, a suggestion toggle and the page that shows
 * results. Page_Load rebuilds the checkbox table on every request, so the dynamic controls and
 * their IDs exist before postback data and click events are processed. Only on the first request
 * does it fill operators, localized texts and saved values. The lists _sf1, _sf2 and _sf3 are
 * shared by table building, loading, the unselect buttons and UpdateSettings, which writes
 * everything back and redirects.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using ZalneLix.UserDirectoryManager.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Modules.Actions;

namespace ZalneLix.UserDirectoryManager
{
    /// <summary>
    /// Abstract code-behind base. The protected controls are bound from the control's markup by
    /// matching field names, while the private ArrayLists are filled anew by buildMainTable on each
    /// request.
    /// </summary>
    public abstract  class UDM_SearchSettings : PortalModuleBase
    {
        #region Web Form Designer generated code
        /// <summary>
        /// Wires Load, tab strip selection and click handlers before base.OnInit, so they are
        /// attached before the Load event of this request fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            InitEvents();
            base.OnInit(e);
        }
        protected LinkButton _lnkUpdate;
        protected LinkButton _lnkCancel;

        protected Table _mainTable;
        /// <summary>
        /// Labels that show each column name, one per table row, in the order of the data source
        /// rows.
        /// </summary>
        private ArrayList _chk;
        /// <summary>
        /// _sf1, _sf2 and _sf3 hold the per-column checkboxes for search lists 1, 2 and 3. Index i
        /// in each list refers to the same data source row, and each checkbox ID doubles as its
        /// setting key.
        /// </summary>
        private ArrayList _sf1;
        private ArrayList _sf2;
        private ArrayList _sf3;
        /// <summary>
        /// Read by loadSettings as TextBoxes whose IDs are setting keys; buildMainTable resets both
        /// to empty lists.
        /// </summary>
        private ArrayList _txt;
        private ArrayList _txtLoc;
        protected DropDownList _ddTabs;
        
        protected LinkButton _unselect3;
        protected LinkButton _unselect2;
        protected LinkButton _unselect1;
        protected CheckBox _chkSearchActive1;
        protected CheckBox _chkSearchActive2;
        protected CheckBox _chkSearchActive3;
        protected RadioButtonList _rblSuggesting;
        protected CheckBoxList _cblOperators1;
        protected CheckBoxList _cblOperators2;
        protected CheckBoxList _cblOperators3;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.TabStrip _tbstrMain;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.MultiPage _mpMain;

        /// <summary>
        /// Sets button, checkbox and radio texts from the local resource file. It runs only on the
        /// first request because these texts then persist in view state. _rblSuggesting must
        /// already have at least two items, the first meaning yes and the second no.
        /// </summary>
        private void LoadFromResource()
        {
            _unselect1.Text = Localization.GetString("unselect.Text", LocalResourceFile);
            _unselect2.Text = Localization.GetString("unselect.Text", LocalResourceFile);
            _unselect3.Text = Localization.GetString("unselect.Text", LocalResourceFile);
            _lnkCancel.Text = Localization.GetString("Cancel.Text", LocalResourceFile);
            _lnkUpdate.Text = Localization.GetString("Update.Text", LocalResourceFile);

            _chkSearchActive1.Text = Localization.GetString("SearchActive.Text", LocalResourceFile);
            _chkSearchActive2.Text = Localization.GetString("SearchActive.Text", LocalResourceFile);
            _chkSearchActive3.Text = Localization.GetString("SearchActive.Text", LocalResourceFile);

            _rblSuggesting.Items[0].Text = Localization.GetString("Yes.Text", LocalResourceFile);
            _rblSuggesting.Items[1].Text = Localization.GetString("No.Text", LocalResourceFile);
        }

        private void InitEvents()
        {
            _lnkUpdate.Click += new EventHandler(this.lnkUpdate_Click);
            _lnkCancel.Click += new EventHandler(this.lnkCancel_Click);
            _unselect1.Click +=new EventHandler(unselect1_Click);
            _unselect2.Click +=new EventHandler(unselect2_Click);
            _unselect3.Click +=new EventHandler(unselect3_Click);
          
        }
        /// <summary>
        /// Besides hooking Load and tab selection, sets the AppKey shared by the tab strip and
        /// multipage from Const._c_CA_APPKEY.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
            this._tbstrMain.ItemSelected += new ZalneLix.UDM.ComponentArt.Web.UI.N2.TabStrip.ItemSelectedEventHandler(this.tbstrMain_ItemSelected);
            this._tbstrMain.AppKey = Utilities.Const._c_CA_APPKEY;
            this._mpMain.AppKey = Utilities.Const._c_CA_APPKEY;
            
        }

        #endregion

        #region OnLoad event
        /// <summary>
        /// Order matters here. The dynamic table is rebuilt before anything else, so its checkboxes
        /// exist with stable IDs when posted values are applied and when UpdateSettings or an
        /// unselect handler reads them later in the same request.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Tab texts are set on every request, not only the first.
            localizeTabStrip();

            InitEvents();
            buildMainTable();
            // Operators, texts and saved values are loaded once. On postbacks the controls keep
            // the user's last state through view state and posted data, so reloading here would
            // overwrite their edits.
            if (!Page.IsPostBack)
            {
                buildOperators();
                LoadFromResource();
                loadSettings();
            }
        }
        #endregion
        #region build Operators check boxes
        /// <summary>
        /// Fills each of the three operator lists with 14 items whose values encode list and
        /// operator number; for example, i = 3 gives Search1Op3, Search2Op3 and Search3Op3. Only
        /// the third list gets localized Operator{i}.Text captions, while the first two have empty
        /// captions. Clearing first keeps the count at 14 if this is called again.
        /// </summary>
        private void buildOperators()
        {
            _cblOperators1.Items.Clear();
            _cblOperators2.Items.Clear();
            _cblOperators3.Items.Clear();
            for (int i = 1; i <= 14; i++)
            {
                _cblOperators1.Items.Add(new ListItem("", "Search1Op" + i));
                _cblOperators2.Items.Add(new ListItem("", "Search2Op" + i));
                _cblOperators3.Items.Add(new ListItem(Utils.GetGlobalResource("Operator" + i + ".Text"), "Search3Op" + i));
            }
            
        }
        #endregion
        #region build main table
        /// <summary>
        /// Creates one table row per row of Utils.BuildDataSource: a label captioned with column 1,
        /// then three centred checkboxes whose IDs append column 0 to chksf1_, chksf2_ and chksf3_
        /// (for example, Email gives chksf1_Email). The IDs must come out identical on every
        /// request so ASP.NET can restore checked states and so loadSettings and UpdateSettings
        /// find the same setting keys.
        /// </summary>
        private void buildMainTable()
        {
            DataTable ds = Utils.BuildDataSource(false, PortalId);
            _chk = new ArrayList();
            _txt = new ArrayList();
            _sf1 = new ArrayList();
            _sf2 = new ArrayList();
            _sf3 = new ArrayList();
            _txtLoc = new ArrayList();

            // An empty data source leaves the table and all three lists empty, so saving then
            // writes no field settings.
            foreach (DataRow dr in ds.Rows)
            {
                TableRow tr = new TableRow();
                TableCell tc = new TableCell();

                TableCell tcs1 = new TableCell();
                TableCell tcs2 = new TableCell();
                TableCell tcs3 = new TableCell();

                tc.CssClass = "Normal";
                tc.Attributes.Add("vertical-align", "top");

                tcs1.Style.Add("text-align", "center");
                tcs2.Style.Add("text-align", "center");
                tcs3.Style.Add("text-align", "center");

                #region checkboxes
                CheckBox chks1 = new CheckBox();
                chks1.ID = "chksf1_" + dr[0].ToString();
                _sf1.Add(chks1);
                tcs1.Controls.Add(chks1);

                CheckBox chks2 = new CheckBox();
                chks2.ID = "chksf2_" + dr[0].ToString();
                _sf2.Add(chks2);
                tcs2.Controls.Add(chks2);

                CheckBox chks3 = new CheckBox();
                chks3.ID = "chksf3_" + dr[0].ToString();
                _sf3.Add(chks3);
                tcs3.Controls.Add(chks3);


                #region title columns
                tr.Cells.Add(tc);
                tr.Cells.Add(tcs1);
                tr.Cells.Add(tcs2);
                tr.Cells.Add(tcs3);

                #endregion
                #endregion
                #region Text Boxes
                #region Title
                Label lblName = new Label();
                _chk.Add(lblName);
                tc.Controls.Add(lblName);
                lblName.Text = dr[1].ToString();
                lblName.ID = "propName" + dr[0].ToString();
                
                #endregion
                #endregion
                _mainTable.Rows.Add(tr);
                _mainTable.Width = Unit.Percentage(100);
                _mainTable.CellPadding = 2;
                _mainTable.CellSpacing = 2;

            }
        }
        #region dr integrate field
        /// <summary>
        /// Appends a row with the raw name in column 0 and its display text in column 1, the layout
        /// that buildMainTable reads by index.
        /// </summary>
        private void AddRow(String val, String localizedVal, DataTable ret)
        {
            DataRow nDR = ret.NewRow();
            nDR[0] = val;
            nDR[1] = localizedVal;
            ret.Rows.Add(nDR);
        }
        #endregion
        #endregion

        #region loadSettings
        /// <summary>
        /// Reads stored tab-module settings into the controls. It is called only on the first
        /// request and after buildOperators, so the operator lists already hold their 14 items when
        /// their saved selection is applied.
        /// </summary>
        private void loadSettings()
        {
            bindTabs();
            // The saved result page is selected only if it still exists in the bound list, because
            // assigning SelectedValue to a value not in Items throws. Otherwise the first page
            // stays selected.
            if (Settings["SearchResultTab"] != null)
            {
                ListItem li = _ddTabs.Items.FindByValue((string)Settings["SearchResultTab"]);
                if (li != null)
                {
                    _ddTabs.SelectedValue = (string)Settings["SearchResultTab"];
                }
            }

            // The same loader and the prefix Search are applied to all three lists; each list's
            // items are told apart by their Search1Op, Search2Op and Search3Op values.
            Utils.LoadOperatorsSettings(Settings, _cblOperators1, "Search");
            Utils.LoadOperatorsSettings(Settings, _cblOperators2, "Search");
            Utils.LoadOperatorsSettings(Settings, _cblOperators3, "Search");

            try
            {
                if (!Page.IsPostBack)
                {
                    #region load small settings


                    #region load search fields
                    loadSearchFieldsSettings(_sf1);
                    loadSearchFieldsSettings(_sf2);
                    loadSearchFieldsSettings(_sf3);
                    #endregion
                    #region load select fields and txts
                    if (_txt != null)
                    {
                        for (int i = 0; i < _txt.Count; i++)
                        {
                            TextBox txt = _txt[i] as TextBox;
                            if (Settings[txt.ID] != null)
                            {
                                txt.Text = Settings[txt.ID] as String;
                            }
                        }
                    }

                    if (_txtLoc != null)
                    {
                        for (int i = 0; i < _txtLoc.Count; i++)
                        {
                            TextBox txt = _txtLoc[i] as TextBox;
                            if (Settings[txt.ID] != null)
                            {
                                txt.Text = Settings[txt.ID] as String;
                            }
                        }
                    }
                    #endregion
                    #endregion

                }


                // Each active flag defaults to checked when it was never saved. A stored value
                // other than True or False (case-insensitive) makes Boolean.Parse throw, which
                // lands in the catch and is reported as a module load error.
                if (Settings["SearchActive1"] != null)
                {
                    _chkSearchActive1.Checked = Boolean.Parse(Settings["SearchActive1"].ToString());
                }
                else
                {
                    _chkSearchActive1.Checked = true;
                }

                // Only the stored text 1 selects the first (Yes) item; a missing value or any
                // other value selects No.
                if (Settings["SuggestingValues"] != null && Settings["SuggestingValues"].ToString() == "1")
                    _rblSuggesting.Items[0].Selected = true;
                else
                    _rblSuggesting.Items[1].Selected = true;

                if (Settings["SearchActive2"] != null)
                {
                    _chkSearchActive2.Checked = Boolean.Parse(Settings["SearchActive2"].ToString());
                }
                else
                {
                    _chkSearchActive2.Checked = true;
                }

                if (Settings["SearchActive3"] != null)
                {
                    _chkSearchActive3.Checked = Boolean.Parse(Settings["SearchActive3"].ToString());
                }
                else
                {
                    _chkSearchActive3.Checked = true;
                }
       
                
            }
            catch (Exception ex)
            {
                //Module failed to load
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }
        /// <summary>
        /// Applies saved search-field flags. A checkbox with no saved key defaults to checked, so a
        /// new column shows up in every list until it is unchecked. A saved value equal to True
        /// checks it, and anything else leaves it as it was, which is unchecked on the first
        /// request.
        /// </summary>
        private void loadSearchFieldsSettings(ArrayList sf)
        {
            if (sf != null)
            {
                for (int i = 0; i < sf.Count; i++)
                {
                    CheckBox chk = sf[i] as CheckBox;
                    if (Settings[chk.ID] != null)
                    {
                        if (Settings[chk.ID].ToString() == true.ToString()) chk.Checked = true;
                    }
                    else
                    {
                        chk.Checked = true;
                    }
                }
            }
        }
        #endregion
        #region update settings
        /// <summary>
        /// Persists every control back to settings and then redirects to the page's normal view. It
        /// runs from the Update click, which fires after Page_Load, so _sf1 to _sf3 already hold
        /// the rebuilt checkboxes with their posted states. Operator lists go through Utils with
        /// ModuleId, while all other values are written per TabModuleId.
        /// </summary>
        public void UpdateSettings()
        {
            try
            {
                ModuleController objModules = new ModuleController();
                Utils.UpdateOperatorsSettings(objModules, ModuleId, _cblOperators1, "Search");
                Utils.UpdateOperatorsSettings(objModules, ModuleId, _cblOperators2, "Search");
                Utils.UpdateOperatorsSettings(objModules, ModuleId, _cblOperators3, "Search");
                #region save search fields
                // Each checkbox ID is its key, and Checked.ToString() stores True or False, the
                // exact text that loadSearchFieldsSettings compares against.
                for (int i = 0; i < _sf1.Count; i++)
                {
                    CheckBox chk = _sf1[i] as CheckBox;
                    objModules.UpdateTabModuleSetting(TabModuleId, chk.ID, chk.Checked.ToString());
                }

                for (int i = 0; i < _sf2.Count; i++)
                {
                    CheckBox chk = _sf2[i] as CheckBox;
                    objModules.UpdateTabModuleSetting(TabModuleId, chk.ID, chk.Checked.ToString());
                }

                for (int i = 0; i < _sf3.Count; i++)
                {
                    CheckBox chk = _sf3[i] as CheckBox;
                    objModules.UpdateTabModuleSetting(TabModuleId, chk.ID, chk.Checked.ToString());
                }

                #endregion

                objModules.UpdateTabModuleSetting(TabModuleId, "SearchResultTab", _ddTabs.SelectedValue);
                objModules.UpdateTabModuleSetting(TabModuleId, "SearchActive1", _chkSearchActive1.Checked.ToString());
                objModules.UpdateTabModuleSetting(TabModuleId, "SearchActive2", _chkSearchActive2.Checked.ToString());
                objModules.UpdateTabModuleSetting(TabModuleId, "SearchActive3", _chkSearchActive3.Checked.ToString());
                // Stores the selected item's value, which loadSettings treats as Yes only when it
                // is 1.
                objModules.UpdateTabModuleSetting(TabModuleId, "SuggestingValues", _rblSuggesting.SelectedValue);
                
                // Passing true ends the response after the redirect, so nothing after this line
                // runs on success.
                Response.Redirect(Globals.NavigateURL(), true);
            }
            catch (Exception iSEx)
            {
                Exceptions.ProcessModuleLoadException(this, iSEx);
            }
        }
        #endregion
        #region event handlers
        private void lnkUpdate_Click(object sender, EventArgs e)
        {
            UpdateSettings();
        }

        /// <summary>
        /// Leaves without writing anything, so any edits on the form are discarded.
        /// </summary>
        private void lnkCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect(Globals.NavigateURL(), true);
        }
        #endregion
        #region build datasource - replacing datareader

        /// <summary>
        /// Builds a two-column table (name, localization). Five fixed user fields come first, then
        /// the portal's profile properties, then one row per question when Utils.IsDRIntegrate()
        /// returns non-zero.
        /// </summary>
        private DataTable buildDataSource()
        {
            DataTable ret = new DataTable();
            DataColumn col = new DataColumn("name", System.Type.GetType("System.String"));
            ret.Columns.Add(col);
            col = new DataColumn("localization", System.Type.GetType("System.String"));
            ret.Columns.Add(col);


            ProfilePropertyDefinitionCollection properties = ProfileController.GetPropertyDefinitionsByPortal(PortalId, false, false);

            AddRow("User Name", Utils.GetColumnLocalized("User Name", PortalId, HttpContext.Current), ret);
            AddRow("Display Name", Utils.GetColumnLocalized("Display Name", PortalId, HttpContext.Current), ret);
            AddRow("Email", Utils.GetColumnLocalized("Email", PortalId, HttpContext.Current), ret);
            AddRow("Create Date", Utils.GetColumnLocalized("Create Date", PortalId, HttpContext.Current), ret);
            AddRow("LastLogin Date", Utils.GetColumnLocalized("LastLogin Date", PortalId, HttpContext.Current), ret);
            foreach (ProfilePropertyDefinition ppd in properties)
            {
                AddRow(ppd.PropertyName, Utils.GetColumnLocalized(ppd.PropertyName, PortalId, HttpContext.Current), ret);
            }
            
            if (Utils.IsDRIntegrate() != 0)
            {
                QuestionController qc = new QuestionController();
                ArrayList questions = qc.GetQuestions();

                foreach (QuestionInfo question in questions)
                {
                    // Question rows put a DR_ prefix before the question text with spaces turned
                    // into underscores, in both columns and unlocalized; for example, the question
                    // Home town becomes DR_Home_town.
                    AddRow("DR_" + question.Question.Replace(" ", "_"), "DR_" + question.Question.Replace(" ", "_"), ret);

                }
            }
            
            return ret;
        }
        #endregion

        private void unselect1_Click(object sender, EventArgs e)
        {
            unselectAll(_sf1);
        }
        /// <summary>
        /// Clears every checkbox in the given list for the current page only; nothing is stored
        /// until Update is clicked. Elements must be CheckBoxes, because the direct cast throws
        /// otherwise.
        /// </summary>
        private void unselectAll(ArrayList chks)
        {
            for (int i = 0; i < chks.Count; i++)
            {
                CheckBox c = (CheckBox)chks[i];
                c.Checked = false;
            }
        }
        private void unselect2_Click(object sender, EventArgs e)
        {
            unselectAll(_sf2);
        }

        private void unselect3_Click(object sender, EventArgs e)
        {
            unselectAll(_sf3);
        }

        /// <summary>
        /// Binds the portal's pages as candidates for the search result page. It runs before
        /// loadSettings applies the saved selection, which needs these items present.
        /// </summary>
        private void bindTabs()
        {
            _ddTabs.DataSource = DotNetNuke.Entities.Tabs.TabController.GetPortalTabs(this.PortalId, this.PortalSettings.AdminTabId, false, true);
            _ddTabs.DataBind();
        }

        #region drpdownlist

        protected void ddDRTab_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
        #endregion

        #region localization

        /// <summary>
        /// Expects the tab strip to have at least five tabs. Indexes 0 to 4 map to the home,
        /// globals, search lists, search operators and help resource keys, and fewer tabs would
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private void localizeTabStrip()
        {
            _tbstrMain.Tabs[0].Text = Localization.GetString("tabHome", this.LocalResourceFile);
            _tbstrMain.Tabs[1].Text = Localization.GetString("tabGlobals", this.LocalResourceFile);
            _tbstrMain.Tabs[2].Text = Localization.GetString("tabSearchLists", this.LocalResourceFile);
            _tbstrMain.Tabs[3].Text = Localization.GetString("tabSearchOperators", this.LocalResourceFile);
            _tbstrMain.Tabs[4].Text = Localization.GetString("tabHelp", this.LocalResourceFile);
            
        }

        #endregion

        /// <summary>
        /// Reacts to any tab selection but acts only when the fifth (help) tab is selected. It
        /// registers a startup script that opens the help page in a new resizable 800 by 800 window
        /// on the next render. The key winOpen means the script is registered at most once per
        /// page.
        /// </summary>
        protected void tbstrMain_ItemSelected(Object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.TabStripTabEventArgs e)
        {
            if (_tbstrMain.Tabs[4].IsSelected)
            {
                string _popUpsScript = "<script language=\"javascript\">";
                _popUpsScript += "var target = '_blank';";
                _popUpsScript += "window.open('http://www.vendor.example/help/html/udm/', 'target', 'fullscreen=no,channelmode=no, toolbar=no,menubar=no,location=no,directories=no,height=800,width=800,resizable=yes,scrollbars=yes')";
                _popUpsScript += "</script>";               
                Page.RegisterStartupScript("winOpen", _popUpsScript);
            }
        }
    }
}
