/*
 * Runs a four-step wizard that imports URL rules from a chosen Excel worksheet. The wizard state
 * lives in a session-held ImportPlugRulesWizardController with one confirmation flag per step.
 * Next validates the current step, sets its flag and stores the state; Prev clears the most recent
 * flag. prepareControls then shows only the panel that matches the flags. Step 1 picks a
 * worksheet, step 2 picks two of its columns and builds an in-memory rules table, step 3 shows
 * that table in a grid and then writes each row through ZalneLix_SEOUP_PlugRulesController, and
 * step 4 reports the count.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;
using ZalneLix.SEO.URLProvider.Config;
using System.Web.UI.HtmlControls;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Common;
using DotNetNuke.UI.Utilities;
using ZalneLix.SEO.URLProvider.Data;
using DotNetNuke.Entities.Host;
using System.IO;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Framework;
using ZalneLix.SEO.URLProvider.Utils.Import;


namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    public class ImportWizardPR : DotNetNuke.Entities.Modules.UserModuleBase
    {

        /// <summary>
        /// Column names of the in-memory rules table that step 2 builds, the grid edits and step 3
        /// reads; the grid's column keys must match these strings.
        /// </summary>
        private const string c_Column_SEARCH_URL_TAB = "SEARCH_URL_TAB";
        private const string c_Column_REDIRECT_URL_TAB = "REDIRECT_URL_TAB";
        private const string c_Column_TAB = "TAB";
        private const string c_Column_RULE_ID = "RULE_ID";

        protected Label _lblWarning;
        protected Panel _pnlStep1;
        protected Label lblStep1Info;
        protected UserControl lblWorksheets;
        protected DropDownList _ddlWorksheets;
        protected Panel _pnlStep2;
        protected Label lblStep2Info;
        protected UserControl lblRedirectUrl;
        protected DropDownList _ddlRedirectUrl;
        protected UserControl lblSearchTab;
        protected DropDownList _ddlSearchTab;
        protected Panel _pnlStep3;
        protected Label lblStep3Info;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid _gridRules;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.ClientTemplate EditTemplate;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.ClientTemplate EditCommandTemplate;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.ClientTemplate InsertCommandTemplate;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.ClientTemplate LoadingFeedbackTemplate;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.GridServerTemplate TabEditTemplate;
        protected Panel _pnlStep4;
        protected Label _lblImportFinishedInfo;
        protected LinkButton _lnkPrev;
        protected LinkButton _lnkNext;

        /// <summary>
        /// Each read with an empty session slot returns a fresh controller, so changes made to it
        /// survive only after the object is assigned back to the session, which every step handler
        /// does.
        /// </summary>
        private ImportPlugRulesWizardController _wizard
        {
            get
            {
                object obj = Session["SEOUPImportPlugRulesController"];
                if (obj != null)
                {
                    return (ImportPlugRulesWizardController)obj;
                }
                else
                {
                    return new ImportPlugRulesWizardController();
                }
            }
            set
            {
                Session["SEOUPImportPlugRulesController"] = value;
            }
        }


        #region Private Methods
        /// <summary>
        /// Handlers are wired before base.OnInit so the Load handler and the grid events are
        /// attached before the page raises them.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Initialize Component
        /// </summary>
        private void InitializeComponent()
        {
            Load += new EventHandler(Page_Load);
            _lnkNext.Click += new System.EventHandler(_lnkNext_Click);
            _lnkPrev.Click += new EventHandler(_lnkPrev_Click);
            _gridRules.AppKey = Consts.C_APP_KEY;
            _gridRules.NeedRebind += new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.NeedRebindEventHandler(GridRulesOnNeedRebind);
            _gridRules.NeedDataSource += new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.NeedDataSourceEventHandler(GridRulesOnNeedDataSource);
            _gridRules.PageIndexChanged += new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.PageIndexChangedEventHandler(GridRulesOnPageChanged);
            _gridRules.SortCommand += new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.SortCommandEventHandler(GridRulesOnSort);
            _gridRules.UpdateCommand += new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.GridItemEventHandler(GridRulesUpdateCommand);
            _gridRules.DeleteCommand += new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.GridItemEventHandler(GridRulesDeleteCommand);
            _gridRules.InsertCommand += new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.GridItemEventHandler(GridRulesInsertCommand);
            _gridRules.ItemContentCreated += new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.ItemContentCreatedEventHandler(_gridRules_ItemContentCreated);
        }

        void _gridRules_ItemContentCreated(object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.GridItemContentCreatedEventArgs e)
        {
        }

        /// <summary>
        /// Fills a dropdown with the portal's tabs in sort order for the current portal culture,
        /// with a localized "None_Specified" entry wrapped in angle brackets; the text shows
        /// IndentedTabName and the value carries TabId.
        /// </summary>
        private void bindTabs(DropDownList ddl, int pPortalId)
        {
            ddl.Items.Clear();
            List<TabInfo> objTabs = TabController.GetPortalTabs(TabController.GetTabsBySortOrder(pPortalId, DotNetNuke.Common.Globals.GetPortalSettings().CultureCode, true), Null.NullInteger, true, "<" + Localization.GetString("None_Specified") + ">", true, false, false, false, false);
            ddl.DataTextField = "IndentedTabName";
            ddl.DataValueField = "TabId";
            ddl.DataSource = objTabs;
            ddl.DataBind();
        }

        /// <summary>
        /// Moves the wizard back by exactly one step, or leaves the wizard when it is still on step
        /// 1.
        /// </summary>
        private void _lnkPrev_Click(object sender, EventArgs e)
        {
            // On step 1 the session state is dropped, so a later visit starts with a new
            // controller.
            if (_wizard.IsStep1Confirmed == false)
            {
                Session["SEOUPImportPlugRulesController"] = null;
                Response.Redirect(EditUrl("Edit"), true);
                return;
            }

            // The checks run in sequence on the same session object. At step 3 (flags 1 and 2 set)
            // only the second check matches, and it clears flag 2; the first check does not match
            // because flag 2 is still set. At step 4 (flags 1 to 3 set) only the last check
            // matches.
            if (_wizard.IsStep1Confirmed & !_wizard.IsStep2Confirmed)
            {
                _wizard.IsStep1Confirmed = false;
            }

            if (_wizard.IsStep2Confirmed & !_wizard.IsStep3Confirmed)
            {
                _wizard.IsStep2Confirmed = false;
            }


            if (_wizard.IsStep3Confirmed)
            {
                _wizard.IsStep3Confirmed = false;
            }

            // Stores the changed flags before prepareControls, which reads them through _wizard.
            Session["SEOUPImportPlugRulesController"] = _wizard;
            prepareControls();
        }

        /// <summary>
        /// Button Next - "Wizard"
        /// </summary>
        private void _lnkNext_Click(object sender, System.EventArgs e)
        {
            // Each branch handles the first unconfirmed step, so one click advances at most one
            // step.
            if (_wizard.IsStep1Confirmed == false)
            {
                if (string.IsNullOrEmpty(_ddlWorksheets.SelectedValue))
                {
                    _lblWarning.Text = Localization.GetString("MissingWorksheet", this.LocalResourceFile);
                    return;
                }
                // Matches the dropdown text against the worksheet table names; the first table
                // with that name wins.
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
                Session["SEOUPImportPlugRulesController"] = _wizard;
                prepareControls();
            }
            else if (_wizard.IsStep2Confirmed == false)
            {
                // The "NotSelected" item that bindFields inserts has an empty value, so leaving
                // either dropdown on it stops the step. The non-short-circuit | still evaluates
                // both sides.
                if (string.IsNullOrEmpty(_ddlSearchTab.SelectedValue) | string.IsNullOrEmpty(_ddlRedirectUrl.SelectedValue))
                {
                    _lblWarning.Text = Localization.GetString("MissingSelectedFields", this.LocalResourceFile);
                    return;
                }
                _wizard.Step2.FieldSearchTab = _ddlRedirectUrl.SelectedValue;
                _wizard.Step2.FieldRedirectUrl = _ddlSearchTab.SelectedValue;


                //Construct DataTable with rules
                DataTable rulesToConfirm = new DataTable();
                // TAB stays empty here and is filled only by a grid update; RULE_ID is the key the
                // grid sends back.
                rulesToConfirm.Columns.Add(new DataColumn(c_Column_SEARCH_URL_TAB, typeof(string)));
                rulesToConfirm.Columns.Add(new DataColumn(c_Column_REDIRECT_URL_TAB, typeof(string)));
                rulesToConfirm.Columns.Add(new DataColumn(c_Column_TAB, typeof(string)));
                DataColumn dcID = rulesToConfirm.Columns.Add(c_Column_RULE_ID, typeof(System.Int32));
                // The primary key enables Rows.Find in GridRulesUpdateCommand. Seed 1 and step 1
                // number the added rows 1, 2, 3 and so on in worksheet order.
                rulesToConfirm.PrimaryKey = new DataColumn[] { rulesToConfirm.Columns[c_Column_RULE_ID] }; dcID.AutoIncrement = true;
                dcID.AutoIncrementSeed = 1;
                dcID.AutoIncrementStep = 1;
                // Each worksheet row yields one rule, even when its cells are empty; a DBNull cell
                // becomes an empty string through ToString.
                foreach (DataRow row in _wizard.Step1.SelectedExcelWorksheet.Rows)
                {
                    string searchTab;
                    string redirectUrl;

                    searchTab = row[_wizard.Step2.FieldSearchTab].ToString();
                    searchTab = replaceDomain(searchTab);

                    redirectUrl = replaceDomain(row[_wizard.Step2.FieldRedirectUrl].ToString());

                    var newRow = rulesToConfirm.NewRow();
                    newRow[c_Column_SEARCH_URL_TAB] = searchTab;
                    newRow[c_Column_REDIRECT_URL_TAB] = redirectUrl;
                    rulesToConfirm.Rows.Add(newRow);
                }
                // Accepting the changes marks every row unchanged, so the table stored in the
                // session carries no pending row states.
                rulesToConfirm.AcceptChanges();
                _wizard.Step3.PreparedRulesToInsert = rulesToConfirm;

                _wizard.IsStep2Confirmed = true;
                Session["SEOUPImportPlugRulesController"] = _wizard;
                prepareControls();
            }
            else if (_wizard.IsStep3Confirmed == false)
            {
                //Import records in step3
                ZalneLix_SEOUP_PlugRulesController plugRulesController = new ZalneLix_SEOUP_PlugRulesController();
                // Only the two URL columns are copied into each rule; the TAB column chosen in the
                // grid is not part of the saved rule. The counter rises once per Add call, so an
                // exception stops the loop with the rules before it already added.
                DataTable tabUrlsFromExcel = _wizard.Step3.PreparedRulesToInsert;
                foreach (DataRow rule in tabUrlsFromExcel.Rows)
                {
                    ZalneLix_SEOUP_PlugRulesInfo tempRule = new ZalneLix_SEOUP_PlugRulesInfo();
                    tempRule.Url = rule[c_Column_SEARCH_URL_TAB].ToString();
                    tempRule.UrlRewrite = rule[c_Column_REDIRECT_URL_TAB].ToString();
                    plugRulesController.Add(tempRule);
                    _wizard.Step4.NumberOfImportedRules++;
                }
                _wizard.IsStep3Confirmed = true;
                Session["SEOUPImportPlugRulesController"] = _wizard;
                prepareControls();
            }
            else if (_wizard.IsStep4Confirmed == false)
            {
                // The Confirm click on the finished step drops the wizard state and returns to the
                // edit view.
                Session["SEOUPImportPlugRulesController"] = null;
                Response.Redirect(EditUrl("Edit"), true);
            }
        }

        private string replaceDomain(string inputValue)
        {
            bool hasHttp = inputValue.Contains("http:");
            bool hasHttps = inputValue.Contains("https:");
            if ((hasHttp | hasHttps))
            {
                string test;
                // When both schemes occur, "http:" is the one removed; "https:" does not contain
                // "http:", so the two tests are distinct.
                if (!hasHttp)
                {
                    test = "https:";
                }
                else
                {
                    test = "http:";
                }
                string checkValue =  test + "//";
                // Replace removes every occurrence of the prefix, not only the first.
                inputValue = inputValue.Replace(checkValue, "");
                int pos = inputValue.IndexOf("/");
                if (pos != -1)
                {
                    inputValue = inputValue.Substring(pos);
                }
            }
            return inputValue;
        }


        private void loadFromResources()
        {
        }


        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="System.EventArgs"/> instance containing the event data.
        /// </param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The script service, referrer and first panel are set up once; later postbacks rely
            // on the session state and the view state.
            if (!Page.IsPostBack)
            {
                if (AJAX.IsInstalled())
                {
                    AJAX.RegisterScriptManager();
                    ServiceReference reference = new ServiceReference();
                    reference.Path = "~/DesktopModules/ZalneLix.SEO.URLProvider/UI/Settings/UserControls/ImportService.asmx";
                    ScriptManager scriptManager = ScriptManager.GetCurrent(Page);
                    if (scriptManager != null)
                    {
                        scriptManager.Services.Add(reference);
                    }
                }

                // The referrer is kept in view state because postbacks to this page report the
                // page itself as referrer.
                if (Request.UrlReferrer != null)
                {
                    base.ViewState["UrlReferrer"] = Request.UrlReferrer.ToString();
                }
                if (base.ViewState["UrlReferrer"] != null)
                {
                    _wizard.ReturnUrl = base.ViewState["UrlReferrer"].ToString();
                }
                Session["SEOUPImportPlugRulesController"] = _wizard;
                prepareControls();
            }

            // The button contents are controls added at run time, which view state does not
            // restore, so they are rebuilt on every request.
            _lblWarning.Text = "";
            prepareNextButton(isLabelConfirm: false);
            preparePrevButton();
        }

        /// <summary>
        /// Adds an arrow image and a localized "Next" or "Confirm" label to the Next link. Only the
        /// Confirm variant clears the link first, replacing the contents that Page_Load added
        /// earlier in the same request.
        /// </summary>
        private void prepareNextButton(bool isLabelConfirm)
        {
            if (isLabelConfirm)
            {
                _lnkNext.Controls.Clear();
            }

            Image imgNext = new Image();
            imgNext.ImageUrl = "~/images/rt.gif";
            _lnkNext.Controls.Add(imgNext);
            Label lblNext = new Label();
            string resourceKey;
            if (!isLabelConfirm)
                resourceKey = "Next";
            else
                resourceKey = "Confirm";
            lblNext.Text = Localization.GetString(resourceKey, this.LocalResourceFile);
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
        /// Hides all four panels, then shows the one whose step is the first unconfirmed one and
        /// fills its controls. Only one of the four flag combinations can match at a time.
        /// </summary>
        private void prepareControls()
        {
            _pnlStep1.Visible = false;
            _pnlStep2.Visible = false;
            _pnlStep3.Visible = false;
            _pnlStep4.Visible = false;

            if (_wizard.IsStep1Confirmed == false)
            {
                bindWorksheets();
                if (_wizard.Step1.SelectedExcelWorksheet != null)
                {
                    UtilsConfig.DDLSelectItem(_ddlWorksheets, _wizard.Step1.SelectedExcelWorksheet.TableName);
                }
                _pnlStep1.Visible = true;
            }

            if (_wizard.IsStep1Confirmed & !_wizard.IsStep2Confirmed)
            {
                bindFields(_ddlRedirectUrl);
                bindFields(_ddlSearchTab);
                // Step 2 takes FieldSearchTab from _ddlRedirectUrl and FieldRedirectUrl from _ddlSearchTab.
                if (!string.IsNullOrEmpty(_wizard.Step2.FieldSearchTab))
                {
                    UtilsConfig.DDLSelectItem(_ddlRedirectUrl, _wizard.Step2.FieldSearchTab);
                }
                if (!string.IsNullOrEmpty(_wizard.Step2.FieldRedirectUrl))
                {
                    UtilsConfig.DDLSelectItem(_ddlSearchTab, _wizard.Step2.FieldRedirectUrl);
                }

                _pnlStep2.Visible = true;
            }

            // Step 3 binds the prepared rules table to the grid.
            if ((_wizard.IsStep1Confirmed & _wizard.IsStep2Confirmed) & !_wizard.IsStep3Confirmed)
            {
                bindRulesGrid();
                _gridRules.DataBind();
                _pnlStep3.Visible = true;
            }

            if ((_wizard.IsStep1Confirmed & _wizard.IsStep2Confirmed) & _wizard.IsStep3Confirmed)
            {
                // The localized format receives the imported count as argument 0 and the prepared
                // row count as argument 1.
                _lblImportFinishedInfo.Text = string.Format(Localization.GetString("_lblImportFinishedInfo.Text", this.LocalResourceFile), _wizard.Step4.NumberOfImportedRules, _wizard.Step3.PreparedRulesToInsert.Rows.Count);
                _pnlStep4.Visible = true;
                prepareNextButton(isLabelConfirm: true);
                // Hiding Prev on the last step leaves Confirm as the only way out.
                _lnkPrev.Visible = false;
            }
        }

        /// <summary>
        /// Lists the worksheet table names; with no loaded worksheets the dropdown stays empty.
        /// </summary>
        private void bindWorksheets()
        {
            _ddlWorksheets.Items.Clear();
            if (_wizard.Step1.ExcelWorksheets == null)
            {
                return;
            }
            foreach (DataTable worksheet in _wizard.Step1.ExcelWorksheets)
            {
                _ddlWorksheets.Items.Add(new ListItem(worksheet.TableName));
            }
        }


        /// <summary>
        /// Lists the selected worksheet's column names, then puts the empty-valued "NotSelected"
        /// item first so step 2 can detect a missing choice.
        /// </summary>
        private void bindFields(DropDownList ddl)
        {
            ddl.Items.Clear();
            if (_wizard.Step1.SelectedExcelWorksheet == null)
            {
                return;
            }
            foreach (DataColumn column in _wizard.Step1.SelectedExcelWorksheet.Columns)
            {
                ddl.Items.Add(new ListItem(column.ColumnName));
            }
            ddl.Items.Insert(0, new ListItem(Localization.GetString("NotSelected", this.LocalResourceFile), string.Empty));
        }

        /// <summary>
        /// Insert and delete only rebind the grid to the session table; the table itself is not
        /// changed.
        /// </summary>
        protected void GridRulesInsertCommand(object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.GridItemEventArgs e)
        {
            bindRulesGrid();
            _gridRules.DataBind();
        }

        /// <summary>
        /// Writes the tab chosen in the grid into the matching prepared rule, stores the table back
        /// in the session and rebinds.
        /// </summary>
        protected void GridRulesUpdateCommand(object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.GridItemEventArgs e)
        {
            DataTable checkedRules = _wizard.Step3.PreparedRulesToInsert;
            // int.Parse throws when the item's RULE_ID or TAB value is empty or not numeric.
            int ruleID = int.Parse(e.Item[c_Column_RULE_ID].ToString());
            int tabEID = int.Parse(e.Item[c_Column_TAB].ToString());
            // Find uses the RULE_ID primary key; an id with no row leaves the table unchanged.
            DataRow checkedRule = checkedRules.Rows.Find(ruleID);
            if (checkedRule != null)
            {
                checkedRule[c_Column_TAB] = tabEID;
            }
            checkedRules.AcceptChanges();
            _wizard.Step3.PreparedRulesToInsert = checkedRules;
            Session["SEOUPImportPlugRulesController"] = _wizard;
            bindRulesGrid();
            _gridRules.DataBind();
        }

        protected void GridRulesDeleteCommand(object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.GridItemEventArgs e)
        {
            bindRulesGrid();
            _gridRules.DataBind();
        }

        /// <summary>
        /// Sets only the data source; callers call DataBind when they need the grid rendered.
        /// </summary>
        private void bindRulesGrid()
        {
            _gridRules.DataSource = _wizard.Step3.PreparedRulesToInsert;
        }

        /// <summary>
        /// Event Handler for NeedRebind event.
        /// </summary>
        /// <param name="sender">
        /// Sender who raised event.
        /// </param>
        /// <param name="oArgs">
        /// Event argument.
        /// </param>
        public void GridRulesOnNeedRebind(object sender, EventArgs oArgs)
        {
            //Generic NeedRebind Event - use as needed.
            _gridRules.DataBind();
        }

        /// <summary>
        /// Event Handler for NeedDataSource event.
        /// </summary>
        /// <param name="sender">
        /// Sender who raised event.
        /// </param>
        /// <param name="oArgs">
        /// Event argument.
        /// </param>
        public void GridRulesOnNeedDataSource(object sender, EventArgs oArgs)
        {
            //Generic NeedDataSource Event - use as needed.
            bindRulesGrid();
        }

        /// <summary>
        /// Event Handler for PageIndexChanged event.
        /// </summary>
        /// <param name="sender">
        /// Sender who raised event.
        /// </param>
        /// <param name="oArgs">
        /// Event argument.
        /// </param>
        public void GridRulesOnPageChanged(Object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.GridPageIndexChangedEventArgs oArgs)
        {
            //Sets the Grid's CurrentPageIndex property to the NewIndex property.
            _gridRules.CurrentPageIndex = oArgs.NewIndex;
        }

        /// <summary>
        /// Event Handler for SortCommand event.
        /// </summary>
        /// <param name="sender">
        /// Sender who raised event.
        /// </param>
        /// <param name="oArgs">
        /// Event argument.
        /// </param>
        public void GridRulesOnSort(object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.GridSortCommandEventArgs oArgs)
        {
            _gridRules.Sort = oArgs.SortExpression;
        }

        /// <summary>
        /// Keeps one domain redirect record per portal alias in every portal. An alias without a
        /// record gets a new one with HTTP status 301, and a record whose stored domain differs
        /// from the alias's current HTTP alias is updated to match.
        /// </summary>
        private static void checkNewPortalAliases()
        {
            PortalAliasController objPortalAlias = new PortalAliasController();
            PortalController objPortals = new PortalController();
            DomainRedirectController objController = new DomainRedirectController();
            foreach (PortalInfo objPortal in objPortals.GetPortals())
            {
                PortalAliasCollection objAliases = objPortalAlias.GetPortalAliasByPortalID(objPortal.PortalID);
                foreach (System.Collections.DictionaryEntry objEntry in objAliases)
                {
                    PortalAliasInfo objAlias = objPortalAlias.GetPortalAlias(objEntry.Key.ToString(), objPortal.PortalID);
                    DomainRedirectInfo item = objController.GetByDNNPortalAliasID(objAlias.PortalAliasID);
                    if (item == null)
                    {
                        DomainRedirectInfo newItem = new DomainRedirectInfo();
                        newItem.PortalId = objAlias.PortalID;
                        newItem.DNNPortalAliasID = objAlias.PortalAliasID;
                        newItem.DomainAlias = objAlias.HTTPAlias;
                        newItem.HttpStatus = 301;
                        item = newItem;
                        objController.Add(item);
                    }
                    else if (objAlias.HTTPAlias != item.DomainAlias)
                    {
                        // Only the domain text is updated; the stored status and the other fields
                        // stay as they were.
                        item.DomainAlias = objAlias.HTTPAlias;
                        objController.Update(item);
                    }
                }

            }
        }

        /// <summary>
        /// Removes the control ID plus ".ascx" from the app-relative path to get the control's
        /// folder, maps it to a physical path and converts that back to a virtual path. For
        /// example, ".../UserControls/X.ascx" with ID "X" becomes ".../UserControls/".
        /// </summary>
        protected string GetFullControlPath()
        {
            return UtilsConfig.GetVirtualPath(Server.MapPath(this.AppRelativeVirtualPath.Replace(this.ID + ".ascx", "")));
        }

        #endregion
    }
}
