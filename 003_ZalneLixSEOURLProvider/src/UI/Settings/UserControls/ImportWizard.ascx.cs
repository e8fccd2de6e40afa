/*
 * Drives a four-step Excel import of redirect rules and keeps all progress in an
 * ImportExcelWizardController held in session under SEOUPImportExcelWizardController. Step one
 * picks a worksheet. Step two picks the columns holding the search URL and the redirect URL and
 * builds a table of prepared rules. Step three lets the user edit or delete those rules in a grid
 * and then writes them, and step four reports the count. The Next and Prev handlers change the
 * step flags, write the controller back to session and call prepareControls, which shows the panel
 * matching the flags.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils.Import;
using ZalneLix.SEO.URLProvider.Utils;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.Framework;



namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    using System.Web.UI.WebControls;
    using ZalneLix.UDM.ComponentArt.Web.UI.N2;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Services.Localization;

    /// <summary>
    /// User control for excel import wizard
    /// </summary>
    public partial class ImportWizard : UserModuleBase
    {
        /// <summary>
        /// Wizard controller
        /// </summary>
        private ImportExcelWizardController _wizard
        {
            // Reads the controller from session. When none is stored, a fresh controller is
            // returned but not stored, so changes made to it persist only once it is assigned back
            // to the session entry, as every handler does after changing flags.
            get
            {
                object wizardController = Session["SEOUPImportExcelWizardController"];
                if (wizardController != null)
                    return (ImportExcelWizardController) wizardController;
                else
                    return new ImportExcelWizardController();
            }
            set { Session["SEOUPImportExcelWizardController"] = value; }
        }

        /// <summary>
        /// These are the column names of the prepared-rules table built in step two and shown in
        /// the grid. RULE_ID is that table's auto-increment primary key.
        /// </summary>
        const String c_Column_SEARCH_URL_TAB = "SEARCH_URL_TAB";
        const String c_Column_REDIRECT_URL_TAB = "REDIRECT_URL_TAB";
        const String c_Column_TAB = "TAB";

        const String c_Column_RULE_ID = "RULE_ID";

        #region Web Form Designer

        /// <summary>
        /// Method used for initializing components
        /// </summary>
        /// <param name="e">Input param</param>
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Initialize components
        /// </summary>
        private void InitializeComponent()
        {
            Load += new EventHandler(Page_Load);
            _lnkNext.Click +=new EventHandler(_lnkNext_Click);
            _lnkPrev.Click +=new EventHandler(_lnkPrev_Click);

            _gridRules.AppKey = Config.Consts.C_APP_KEY;
            _gridRules.NeedRebind += new Grid.NeedRebindEventHandler(this.GridRulesOnNeedRebind);
            _gridRules.NeedDataSource += new Grid.NeedDataSourceEventHandler(this.GridRulesOnNeedDataSource);
            _gridRules.PageIndexChanged += new Grid.PageIndexChangedEventHandler(this.GridRulesOnPageChanged);
            _gridRules.SortCommand += new Grid.SortCommandEventHandler(this.GridRulesOnSort);
            _gridRules.UpdateCommand += new Grid.GridItemEventHandler(GridRulesUpdateCommand);
            _gridRules.DeleteCommand += new Grid.GridItemEventHandler(GridRulesDeleteCommand);
            _gridRules.InsertCommand += new Grid.GridItemEventHandler(GridRulesInsertCommand);
            _gridRules.ItemContentCreated += new Grid.ItemContentCreatedEventHandler(_gridRules_ItemContentCreated);
        }

        /// <summary>
        /// Runs for each grid item's content. When the content holds a _ddlTabs list, as the tab
        /// editing template does, the list is filled with the wizard portal's tabs.
        /// </summary>
        private void _gridRules_ItemContentCreated(object sender, GridItemContentCreatedEventArgs e)
        {
            DropDownList ddl = (DropDownList)e.Content.FindControl("_ddlTabs");
            if (ddl != null)
            {
                bindTabs(ddl, _wizard.PortalID);
            }
        }

        /// <summary>
        /// Replaces the list items with the portal's tabs in sort order for the current portal
        /// culture, including a leading entry labelled with the localized None_Specified text. Item
        /// text is the indented tab name and item value is the tab ID.
        /// </summary>
        private void bindTabs(DropDownList ddl, int pPortalId)
        {
            ddl.Items.Clear();
            var tabs = TabController.GetPortalTabs(TabController.GetTabsBySortOrder(pPortalId, DotNetNuke.Common.Globals.GetPortalSettings().CultureCode, true), Null.NullInteger, true, "<" + Localization.GetString("None_Specified") + ">", true, false, false, false, false);

            ddl.DataTextField = "IndentedTabName";
            ddl.DataValueField = "TabId";
            ddl.DataSource = tabs;
            ddl.DataBind();
        }

        /// <summary>
        /// Previous button click - correct somenthig
        /// </summary>
        /// <param name="sender">Input object</param>
        /// <param name="e">Input param</param>
        private void _lnkPrev_Click(object sender, EventArgs e)
        {
            // Prev on the first step abandons the wizard: the session state is cleared and the
            // user is sent back to the edit view, which ends the response.
            if (!_wizard.IsStep1Confirmed)
            {
                this.Session["SEOUPImportExcelWizardController"] = null;
                Response.Redirect(this.EditUrl("Edit"), true);
                return;
            }
            // The three checks step back exactly one step. For example, with steps 1 and 2
            // confirmed but not 3, only the second check matches and step 2 is unconfirmed. The
            // first check fails because step 2 is confirmed, and the third fails because step 3 is
            // not.
            if ((_wizard.IsStep1Confirmed) && (!_wizard.IsStep2Confirmed))
            {
                _wizard.IsStep1Confirmed = false;
            }
            if ((_wizard.IsStep2Confirmed) && (!_wizard.IsStep3Confirmed))
            {
                _wizard.IsStep2Confirmed = false;
            }
            if (_wizard.IsStep3Confirmed)
            {
                _wizard.IsStep3Confirmed = false;
            }

            Session["SEOUPImportExcelWizardController"] = _wizard;
            prepareControls();
        }

        /// <summary>
        /// Next step
        /// </summary>
        /// <param name="sender">Input object</param>
        /// <param name="e">Input parameter</param>
        private void _lnkNext_Click(object sender, EventArgs e)
        {
            // Next advances from the first unconfirmed step. Each branch validates its input,
            // stores its result in the controller, sets the step flag, writes the controller to
            // session and re-renders through prepareControls.
            if (!_wizard.IsStep1Confirmed)
            {
                if (string.IsNullOrEmpty(_ddlWorksheets.SelectedValue))
                {
                    _lblWarning.Text = Localization.GetString("MissingWorksheet", this.LocalResourceFile);
                    return;
                }
                // Picks the worksheet whose TableName equals the chosen item, since bindWorksheets
                // adds items by table name.
                foreach (DataTable worksheet in _wizard.Step1.ExcelWorksheets)
                {
                    if (_ddlWorksheets.SelectedValue == worksheet.TableName)
                    {
                        _wizard.Step1.SelectedExcelWorksheet = worksheet;
                        break;
                    }
                }

                if (_wizard.Step1.SelectedExcelWorksheet == null)
                {
                    _lblWarning.Text = Localization.GetString("MissingSelectedWorksheet", this.LocalResourceFile);
                    return;
                }

                _wizard.IsStep1Confirmed = true;
                Session["SEOUPImportExcelWizardController"] = _wizard;
                prepareControls();
            }
            else if (!_wizard.IsStep2Confirmed)
            {
                // The empty check also rejects the leading NotSelected entry, which bindFields
                // adds with an empty value.
                if (string.IsNullOrEmpty(_ddlSearchTab.SelectedValue) | string.IsNullOrEmpty(_ddlRedirectUrl.SelectedValue))
                {
                    _lblWarning.Text = Localization.GetString("MissingSelectedFields", this.LocalResourceFile);
                    return;
                }
                _wizard.Step2.FieldSearchTab = _ddlSearchTab.SelectedValue;
                _wizard.Step2.FieldRedirectUrl = _ddlRedirectUrl.SelectedValue;

                // Builds the prepared-rules table with one row per worksheet row, holding the
                // search URL, the redirect URL and the value returned by the URL check. RULE_ID
                // gets 1, 2, 3 and so on, which gives the grid handlers a key for Rows.Find.
                DataTable dt = new DataTable();
                dt.Columns.Add(new DataColumn(c_Column_SEARCH_URL_TAB, typeof(string)));
                dt.Columns.Add(new DataColumn(c_Column_REDIRECT_URL_TAB, typeof(string)));
                dt.Columns.Add(new DataColumn(c_Column_TAB, typeof(int)));

                var identityColumn = dt.Columns.Add(c_Column_RULE_ID, typeof(int));
                dt.PrimaryKey = new DataColumn[] { dt.Columns[c_Column_RULE_ID] }; 
                identityColumn.AutoIncrement = true;
                identityColumn.AutoIncrementSeed = 1;
                identityColumn.AutoIncrementStep = 1;
                                
                foreach (DataRow dr in _wizard.Step1.SelectedExcelWorksheet.Rows)
                {
                    // Both column values are reduced to paths by replaceDomain before the check,
                    // so the stored rule URLs have no scheme or host.
                    string searchUrl = dr[_wizard.Step2.FieldSearchTab].ToString();
                    searchUrl = replaceDomain(searchUrl);
                    string redirectUrlTab = replaceDomain(dr[_wizard.Step2.FieldRedirectUrl].ToString());
                    // The returned value goes into the TAB column. Rows where it is -1 are skipped
                    // at step three unless the grid's update command changes that value.
                    var idOut = DataProvider.Instance().ZalneLix_SEOUP_Import_CheckUrl(_wizard.PortalID, searchUrl);
                    var row = dt.NewRow();
                    row[c_Column_SEARCH_URL_TAB] = searchUrl;
                    row[c_Column_REDIRECT_URL_TAB] = redirectUrlTab;
                    row[c_Column_TAB] = idOut;
                    dt.Rows.Add(row);
                }

                // AcceptChanges marks every row as unchanged, so the table is stored for step
                // three with no pending row states.
                dt.AcceptChanges();
                _wizard.Step3.PreparedRulesToInsert = dt;

                _wizard.IsStep2Confirmed = true;
                Session["SEOUPImportExcelWizardController"] = _wizard;
                prepareControls();
            }
            else if (!_wizard.IsStep3Confirmed)
            {
                var ruleCtrl = new RedirectRulesController();
                PortalConfiguration portalConfig = new PortalConfiguration();
                PortalDefaultConfiguration defaultConfig = new PortalDefaultConfiguration();
                // Language settings come from the portal's serialized settings file when that file
                // exists. Otherwise portalConfig is set to null and the default configuration
                // supplies both values.
                string portalSettingsFile = UtilsConfig.ReturnPortalSettingsFileName(Config.Consts._c_MODULE_NAME, _wizard.PortalID);
                if (File.Exists(portalSettingsFile))
                    portalConfig = (PortalConfiguration)UtilsConfig.Deserialize(portalSettingsFile, portalConfig);
                else
                    portalConfig = null;

                bool langParam = (portalConfig == null ? defaultConfig.EnableLanguageParameterInUrls : portalConfig.EnableLanguageParameterInUrls);
                string langParamString = (portalConfig == null ? defaultConfig.FormatOfLanguageStringInURL : portalConfig.FormatOfLanguageStringInURL);

                DataTable dtInsert = _wizard.Step3.PreparedRulesToInsert;
                foreach (DataRow dr in dtInsert.Rows)
                {
                    // Only rows whose TAB value is not -1 are written, and each such row yields
                    // one active manual 301 rule per portal locale. For example, 4 rows with one
                    // at -1 and 2 locales give 6 rules, all counted in NumberOfImportedRules.
                    if (Convert.ToInt32(dr[c_Column_TAB]) != -1)
                    {
                        var loc = Localization.GetLocales(_wizard.PortalID);
                        foreach (var l in loc)
                        {

                            RedirectRulesInfo item = new RedirectRulesInfo()
                            {
                                PortalId = _wizard.PortalID,
                                TabId = Convert.ToInt32(dr[c_Column_TAB]),
                                HttpStatus = 301,
                                Active = true,
                                Url = dr[c_Column_REDIRECT_URL_TAB].ToString(),
                                Auto = false,
                                Manual = true,    
                                IsDeleted = false,
                                Hidden = false,
                                Disabled = false,
                                Locale = l.Key
                            };
                            ruleCtrl.Add(item, false, UtilsConfig.ReturnLangParam(langParamString, l.Key));
                            _wizard.Step4.NumberOfImportedRules += 1;
                        }
                    }
                }

                _wizard.IsStep3Confirmed = true;
                Session["SEOUPImportExcelWizardController"] = _wizard;
                prepareControls();
            }
            else if (!_wizard.IsStep4Confirmed)
            {
                // Finishing clears the wizard from session and redirects to the edit view, which
                // ends the response.
                Session["SEOUPImportExcelWizardController"] = null;
                Response.Redirect(this.EditUrl("Edit"), true);
            }
        }

        private string replaceDomain(string inputValue)
        {
            bool toHTTP = inputValue.Contains("http:");
            bool toHTTPS = inputValue.Contains("https:");
            if (toHTTP | toHTTPS)
            {
                string prefix = toHTTP == false ? "https:" : "http:";
                prefix = prefix + "//";
                inputValue = inputValue.Replace(prefix, "");
                int firstSlash = inputValue.IndexOf("/");
                if (firstSlash != -1)
                    inputValue = inputValue.Substring(firstSlash);
            }
            return inputValue;
        }
        #endregion

        #region Private Functions

        private void loadFromResources()
        {

        }
        #endregion

        #region "Page Load"
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request sets up state; postbacks rely on the controller already in
            // session.
            if (!Page.IsPostBack)
            {
                //Add Ajax script manager for WebMethods
                if (DotNetNuke.Framework.AJAX.IsInstalled())
                {
                    // Registers ImportService with the page's script manager so client script can
                    // call GetPortalTabs.
                    DotNetNuke.Framework.AJAX.RegisterScriptManager();
                    ScriptManager oScriptManager = ScriptManager.GetCurrent(this.Page);
                    ServiceReference serviceReference = new ServiceReference("~/DesktopModules/ZalneLix.SEO.URLProvider/UI/Settings/UserControls/ImportService.asmx");
                    if (oScriptManager != null)
                        oScriptManager.Services.Add(serviceReference);
                }

                // The referrer is kept in ViewState and copied into the controller's ReturnUrl.
                if (Request.UrlReferrer != null)
                    ViewState["UrlReferrer"] = Request.UrlReferrer.ToString();

                if (ViewState["UrlReferrer"] != null)
                    _wizard.ReturnUrl = ViewState["UrlReferrer"].ToString();
                Session["SEOUPImportExcelWizardController"] = _wizard;
                // ImportService.GetPortalTabs reads this entry to know which portal's tabs to
                // list.
                Session["ImportExcelPortalId"] = _wizard.PortalID;
                prepareControls();
            }

            // Page_Load runs before the click handlers on every request, so a warning lasts only
            // for the request that sets it. The buttons' image and label children are added anew
            // on each request.
            _lblWarning.Text = "";

            prepareNextButton(false);
            preparePrevButton();
        }
        #endregion
        
        /// <summary>
        /// Appends an arrow image and a localized label to the Next link. With isLabelConfirm, the
        /// existing children are cleared first so that the Confirm label replaces the Next label
        /// added earlier in Page_Load.
        /// </summary>
        private void prepareNextButton(bool isLabelConfirm)
        {
            if (isLabelConfirm)
                _lnkNext.Controls.Clear();

            Image imgNext = new Image();
            imgNext.ImageUrl = "~/images/rt.gif";
            _lnkNext.Controls.Add(imgNext);
            Label lblNext = new Label();
            lblNext.Text = Localization.GetString(isLabelConfirm ? "Confirm" : "Next", this.LocalResourceFile);
            _lnkNext.Controls.Add(lblNext);
        }
        
        private void preparePrevButton()
        {
            Image imgPrev = new Image();
            imgPrev.ImageUrl = "~/images/lt.gif";
            _lnkPrev.Controls.Add(imgPrev);
            Label lblPrev = new Label();
            lblPrev.Text = Localization.GetString("Prev", this.LocalResourceFile);
            _lnkPrev.Controls.Add(lblPrev);
        }

        /// <summary>
        /// Hides every panel, then shows the one matching the flags. Step 1 shows while it is
        /// unconfirmed, step 2 when only step 1 is confirmed, step 3 when steps 1 and 2 are, and
        /// step 4 when all three are.
        /// </summary>
        private void prepareControls()
        {
            _pnlStep1.Visible = false;
            _pnlStep2.Visible = false;
            _pnlStep3.Visible = false;
            _pnlStep4.Visible = false;
            // step 1
            if (!_wizard.IsStep1Confirmed)
            {
                // Rebinding clears the list, so the earlier selection is restored by table name.
                bindWorksheets();
                if (_wizard.Step1.SelectedExcelWorksheet != null)
                    UtilsConfig.DDLSelectItem(_ddlWorksheets, _wizard.Step1.SelectedExcelWorksheet.TableName);

                _pnlStep1.Visible = true;
            }

            // step 2
            if (_wizard.IsStep1Confirmed & !_wizard.IsStep2Confirmed)
            {
                bindFields(_ddlRedirectUrl);
                bindFields(_ddlSearchTab);

                if (!string.IsNullOrEmpty(_wizard.Step2.FieldSearchTab))
                    UtilsConfig.DDLSelectItem(_ddlSearchTab, _wizard.Step2.FieldSearchTab);

                if (!string.IsNullOrEmpty(_wizard.Step2.FieldRedirectUrl))
                    UtilsConfig.DDLSelectItem(_ddlRedirectUrl, _wizard.Step2.FieldRedirectUrl);

                _pnlStep2.Visible = true;
            }

            // step 3
            if (_wizard.IsStep1Confirmed & _wizard.IsStep2Confirmed & !_wizard.IsStep3Confirmed)
            {
                bindRulesGrid();
                _gridRules.DataBind();

                _pnlStep3.Visible = true;
            }

            // step 4
            if (_wizard.IsStep1Confirmed & _wizard.IsStep2Confirmed & _wizard.IsStep3Confirmed)
            {
                // The finish text gets the number of rules written and the number of prepared
                // rows. These differ when rows were skipped at -1 or when a row produced one rule
                // per locale.
                _lblImportFinishedInfo.Text = string.Format(Localization.GetString("_lblImportFinishedInfo.Text", this.LocalResourceFile), _wizard.Step4.NumberOfImportedRules, _wizard.Step3.PreparedRulesToInsert.Rows.Count);
                _pnlStep4.Visible = true;
                // On the last step Prev is hidden and Next shows Confirm, which leads to the
                // branch that clears the session.
                prepareNextButton(true);
                _lnkPrev.Visible = false;
            }
        }

        private void bindWorksheets()
        {
            _ddlWorksheets.Items.Clear();
            // With no worksheets loaded, the list stays empty and Next shows the MissingWorksheet
            // warning.
            if (_wizard.Step1.ExcelWorksheets == null)
                return;

            foreach (DataTable worksheet in _wizard.Step1.ExcelWorksheets)
            {
                _ddlWorksheets.Items.Add(new ListItem(worksheet.TableName));
            }
        }

        /// <summary>
        /// Lists the selected worksheet's column names, then puts the NotSelected entry with an
        /// empty value at the top.
        /// </summary>
        private void bindFields(DropDownList ddl)
        {
            ddl.Items.Clear();
            if (_wizard.Step1.SelectedExcelWorksheet == null)
                return;

            foreach (DataColumn column in _wizard.Step1.SelectedExcelWorksheet.Columns)
            {
                ddl.Items.Add(new ListItem(column.ColumnName));
            }
            ddl.Items.Insert(0, new ListItem(Localization.GetString("NotSelected", this.LocalResourceFile), string.Empty));
        }

        /// <summary>
        /// Insert only rebinds the grid; no row is added to the prepared table.
        /// </summary>
        protected void GridRulesInsertCommand(object sender, GridItemEventArgs e)
        {
            bindRulesGrid();
            _gridRules.DataBind();
        }

        /// <summary>
        /// Finds the prepared row by the edited item's RULE_ID and overwrites its TAB with the
        /// value read from the item's TAB column. The table is stored back in the controller and in
        /// session before the grid is rebound.
        /// </summary>
        protected void GridRulesUpdateCommand(object sender, GridItemEventArgs e)
        {
            var dt = _wizard.Step3.PreparedRulesToInsert;
            var ruleID = int.Parse(e.Item[c_Column_RULE_ID].ToString());
            var newPortalId = int.Parse(e.Item[c_Column_TAB].ToString());

            var foundRow = dt.Rows.Find(ruleID);
            if (foundRow != null)
            {
                foundRow[c_Column_TAB] = newPortalId;
            }
            dt.AcceptChanges();
            _wizard.Step3.PreparedRulesToInsert = dt;

            Session["SEOUPImportExcelWizardController"] = _wizard;

            bindRulesGrid();
            _gridRules.DataBind();
        }

        /// <summary>
        /// Removes the prepared row with the item's RULE_ID, if it exists. A removed row is neither
        /// written at step three nor counted in the finish text's row total.
        /// </summary>
        protected void GridRulesDeleteCommand(object sender, GridItemEventArgs e)
        {
            var dt = _wizard.Step3.PreparedRulesToInsert;
            var ruleID = int.Parse(e.Item[c_Column_RULE_ID].ToString());

            var foundRow = dt.Rows.Find(ruleID);
            if (foundRow != null)
                dt.Rows.Remove(foundRow);
            dt.AcceptChanges();
            _wizard.Step3.PreparedRulesToInsert = dt;

            Session["SEOUPImportExcelWizardController"] = _wizard;

            bindRulesGrid();
            _gridRules.DataBind();
        }

        /// <summary>
        /// Sets only the data source; callers that need the grid refreshed call DataBind after it.
        /// </summary>
        private void bindRulesGrid()
        {
            _gridRules.DataSource = _wizard.Step3.PreparedRulesToInsert;
        }
        public void GridRulesOnNeedRebind(object sender, EventArgs oArgs)
        {
            _gridRules.DataBind();

        }
        public void GridRulesOnNeedDataSource(object sender, EventArgs oArgs)
        {
            bindRulesGrid();
        }
        /// <summary>
        /// Changes only the page index; the rows still come from the prepared table through
        /// GridRulesOnNeedDataSource.
        /// </summary>
        public void GridRulesOnPageChanged(object sender, GridPageIndexChangedEventArgs oArgs)
        {
            _gridRules.CurrentPageIndex = oArgs.NewIndex;
        }
        public void GridRulesOnSort(object sender, GridSortCommandEventArgs oArgs)
        {
            _gridRules.Sort = oArgs.SortExpression;
        }

        /// <summary>
        /// Makes sure every portal alias has matching domain redirect info
        /// </summary>
        private static void checkNewPortalAliases()
        {
            // Records are looked up by alias ID. An alias whose text changed keeps its existing
            // record, and only the record's domain text is refreshed.
            PortalAliasController pac = new PortalAliasController();
            PortalController pc = new PortalController();
            var drc = new DomainRedirectController();

            //Get all portals
            var portals = UtilsConfig.GetPortals();
            foreach (PortalInfo portalInfo in portals)
            {
                //Get all aliases for portal
                var aliases = pac.GetPortalAliasByPortalID(portalInfo.PortalID);
                //Iterate over all aliases
                foreach (DictionaryEntry d in aliases)
                {
                    //Get alias info
                    var pai = pac.GetPortalAlias(d.Key.ToString(), portalInfo.PortalID);
                    //Attempt to retrieve DomainRedirect info based on alias
                    var domainRedirectInfo = drc.GetByDNNPortalAliasID(pai.PortalAliasID);
                    //If no info found we need to add domain redirect info for this alias
                    if (domainRedirectInfo == null)
                    {
                        // New records get the portal ID, alias ID, alias text and a 301 status.
                        domainRedirectInfo = new DomainRedirectInfo()
                        {
                            PortalId = pai.PortalID,
                            DNNPortalAliasID = pai.PortalAliasID,
                            DomainAlias = pai.HTTPAlias,
                            HttpStatus = 301
                        };
                        drc.Add(domainRedirectInfo);
                    }
                    else
                    {
                        // Existing records keep their status, and DomainAlias is rewritten only
                        // when it differs from the alias text.
                        if (pai.HTTPAlias != domainRedirectInfo.DomainAlias)
                        {
                            domainRedirectInfo.DomainAlias = pai.HTTPAlias;
                            drc.Update(domainRedirectInfo);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Removes this control's own file name, its ID plus .ascx, from the app-relative path. It
        /// then maps the remaining folder to a physical path and converts it back with
        /// UtilsConfig.GetVirtualPath.
        /// </summary>
        protected string GetFullControlPath()
        {
            return UtilsConfig.GetVirtualPath(Server.MapPath(AppRelativeVirtualPath.Replace(ID + ".ascx", "")));
        }
    }
}
