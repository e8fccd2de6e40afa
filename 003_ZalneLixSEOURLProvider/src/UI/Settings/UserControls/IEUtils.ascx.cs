/*
 * Gives portal administrators three rule tools: export a portal's manual redirect rules to a
 * downloadable XML file, import rules from an uploaded XML file into the database, and upload an
 * .xlsx workbook whose worksheets are handed to an import wizard through session state before
 * redirecting to it. OnInit wires the Load and button handlers, page_Load clears the result panels
 * and warnings on every request, and the three portal dropdowns are filled only on the first load.
 * bindPortals also writes the preselected portal into the "SEOPSPortalID" session entry, the same
 * key the keywords control reads.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils.Import;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    public class IEUtils : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        #region Protected functions
        protected System.Web.UI.WebControls.DropDownList _ddlPortals;
        protected System.Web.UI.WebControls.DropDownList _ddlPortalsImportExcel;
        protected System.Web.UI.WebControls.DropDownList _ddlImportPortals;
        protected System.Web.UI.WebControls.Button _btnExport;
        protected System.Web.UI.WebControls.Panel _pnlExport;
        protected System.Web.UI.WebControls.HyperLink _hlExportedFile;
        protected System.Web.UI.WebControls.Button _btnImportRules;
        protected System.Web.UI.WebControls.Button _btnImportExcel;
        protected System.Web.UI.HtmlControls.HtmlInputFile cmdImportRules;
        protected System.Web.UI.HtmlControls.HtmlInputFile cmdImportExcel;
        protected System.Web.UI.WebControls.Label _lblWarning;
        protected System.Web.UI.WebControls.Label _lblImportExcelWarning;
        protected System.Web.UI.WebControls.Panel _pnlImportInfo;

        /// <summary>
        /// Shown after a rules import as the number of processed rules that were not imported
        /// (total minus imported).
        /// </summary>
        protected System.Web.UI.WebControls.Label _lblRulesProcessed;
        /// <summary>
        /// Shown after a rules import as the total number of rules the data provider reports as
        /// processed.
        /// </summary>
        protected System.Web.UI.WebControls.Label _lblTotalRulesImport;

      #endregion
        #region Private functions
        /// <summary>
        /// Handlers are attached before base.OnInit so the Load subscription exists before the Load
        /// event fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.initializeComponent();
            base.OnInit(e);
        }

        private void initializeComponent()
        {
            this.Load += new System.EventHandler(this.page_Load);
            this._btnExport.Click += new EventHandler(_btnExport_Click);
            this._btnImportRules.Click += new EventHandler(_btnImportRules_Click);
            this._btnImportExcel.Click += new EventHandler(_btnImportExcel_Click);

        }

        /// <summary>
        /// Validates the upload, saves it under the import folder using only the client file name
        /// (GetFileName drops any client directory), reads its worksheets, and passes them with the
        /// chosen portal to the wizard. The extension check is case-insensitive: "Rules.XLSX" gives
        /// ".xlsx" and passes, while ".xls" is rejected with the extension shown in the warning.
        /// </summary>
        void _btnImportExcel_Click(object sender, EventArgs e)
        {
             try
            {
                // Covers both a missing file and an empty file, so later steps can rely on
                // PostedFile being non-null with content.
                if (cmdImportExcel.PostedFile == null || (!(cmdImportExcel.PostedFile == null) && (cmdImportExcel.PostedFile.ContentLength == 0)))
                {

                    _lblImportExcelWarning.Text = Localization.GetString("ImportExcelNoFile.Text", this.LocalResourceFile);
                    return;
                }

                string fileExt = System.IO.Path.GetExtension(cmdImportExcel.PostedFile.FileName).ToLower();
                if (fileExt != ".xlsx")
                {
                    _lblImportExcelWarning.Text = String.Format(Localization.GetString("ImportExcelInvalidFileExtension.Text", this.LocalResourceFile), fileExt);
                    return;
                }

                string strSaveLocation = ImportUtils.ReturnImportFolder();

                if (!System.IO.Directory.Exists(strSaveLocation))
                {
                    System.IO.Directory.CreateDirectory(strSaveLocation);
                }

                string fullSaveLocation = strSaveLocation + System.IO.Path.GetFileName(cmdImportExcel.PostedFile.FileName);

                cmdImportExcel.PostedFile.SaveAs(fullSaveLocation);

                ImportExcelWizardController settings = new ImportExcelWizardController();
                settings.Step1.ExcelWorksheets = ImportUtils.GetTablesFromXLSX(fullSaveLocation); 
                settings.PortalID = Convert.ToInt32(this._ddlPortalsImportExcel.SelectedValue);
                // The wizard state reaches the redirected request only through this session entry.
                Session["SEOUPImportExcelWizardController"] = settings;
                string redirectURL = EditUrl("ImportWizard");
                // Records which settings tab to reopen before control leaves this page.
                Session["SEOUPSelectedTab"] = "tabUtils";
                Response.Redirect(redirectURL);

            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                _lblImportExcelWarning.Text = exc.Message;
            }
        }

        /// <summary>
        /// Imports rules from the uploaded XML file. An empty file input value throws, so the
        /// message ends up in _lblWarning through the catch. Lines are concatenated without
        /// separators, and the final null read adds nothing. After entity replacement, the whole
        /// text goes to the data provider, which fills both counters by reference. For example, 10
        /// processed and 7 imported shows 10 as the total and 3 in _lblRulesProcessed.
        /// </summary>
        void _btnImportRules_Click(object sender, EventArgs e)
        {
            try
            {
                if (cmdImportRules.Value.Trim().Length == 0)
                {
                    throw new ApplicationException("Import file is empty");
                }

                System.IO.StreamReader sr = new System.IO.StreamReader(cmdImportRules.PostedFile.InputStream, System.Text.Encoding.UTF8);
                string line;
                string xmlBody = "";
                do
                {
                    line = sr.ReadLine();
                    xmlBody += line;
                } while (line != null);

                sr.Close();
                xmlBody = ImportUtils.ReplaceEntities(xmlBody);
                int totalProcessed = 0;
                int imported = 0;
                DataProvider.Instance().ZalneLix_SEOUP_ManualRules_Import(xmlBody, ref totalProcessed, ref imported);
                _lblTotalRulesImport.Text = totalProcessed.ToString();
                _lblRulesProcessed.Text = (totalProcessed - imported).ToString();
                _pnlImportInfo.Visible = true;
            }
            catch (Exception exc)
            {
                this._lblWarning.Text = exc.Message;
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
            }

        }

        /// <summary>
        /// Exports the selected portal's manual rules. When the query returns no rows, nothing is
        /// written and the link panel stays hidden, because page_Load has already reset it.
        /// Otherwise each row becomes a "Rule" element under a "Rules" root, and the XML is written
        /// to the export folder. The file is linked through its public URL, with the file name
        /// without extension as the link text.
        /// </summary>
        void _btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                var dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRules_GetManuals(System.Convert.ToInt32(_ddlPortals.SelectedValue));

                DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dr);
                if (dt.Rows.Count > 0)
                {
                    // The table name becomes the element name of every row in
                    // buildXmlFromDataTable.
                    dt.TableName = "Rule";
                    ArrayList columns = new ArrayList();

                    foreach (DataColumn column in dt.Columns)
                        columns.Add(column.ColumnName);

                    string[] columnNames = new string[columns.Count];
                    for (int i = 0; i < columns.Count; i++)
                        columnNames[i] = columns[i].ToString();


                    var XML = buildXmlFromDataTable("Rules", dt, columnNames);
                    string strSaveLocation = UtilsConfig.ReturnExportFolderName();
                    if (!System.IO.Directory.Exists(strSaveLocation))
                    {
                        System.IO.Directory.CreateDirectory(strSaveLocation);
                    }
                    // The file is named "rules_<portal name>_<yyyyMMdd_HHmmss>.xml", so exports
                    // made in different seconds do not share a name.
                    string fileName = strSaveLocation + "rules_" + _ddlPortals.SelectedItem.Text + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xml";

                    string file = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    System.IO.TextWriter xmlOut = new System.IO.StreamWriter(fileName);

                    xmlOut.WriteLine(XML);
                    xmlOut.Close();

                    fileName = getVirtualPath(fileName);
                    _hlExportedFile.NavigateUrl = fileName;
                    _hlExportedFile.Text = file;
                    _pnlExport.Visible = true;
                }
            }
            catch (Exception exc)
            {
                this._lblWarning.Text = exc.Message;
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
            }
        }


        /// <summary>
        /// Runs before the click handlers in the page lifecycle, so the resets here only hide
        /// results left over from earlier requests. Whatever a handler sets in the same postback
        /// still shows.
        /// </summary>
        private void page_Load(object sender, System.EventArgs e)
        {
            _pnlExport.Visible = false;
            _pnlImportInfo.Visible = false;
            _lblWarning.Text = "";
            _lblImportExcelWarning.Text = "";
            localizeControls();
            if (!this.Page.IsPostBack)
            {
                bindPortals(this._ddlPortals);
                bindPortals(this._ddlImportPortals);
                bindPortals(this._ddlPortalsImportExcel);
                // Added only on the first load. WebControl attributes are kept in view state, so
                // the confirmation still shows after postbacks.
                _btnImportRules.Attributes.Add("OnClick", "javascript:return confirm('" + Localization.GetString("btnImportRulesIntoDatabaseConfirmation", this.LocalResourceFile) + "');");
            }
        }

        private void localizeControls()
        {
            this._btnExport.Text = Localization.GetString("_btnExport", this.LocalResourceFile);
            _btnImportRules.Text = Localization.GetString("_btnImportRules", this.LocalResourceFile);
            _btnImportExcel.Text = Localization.GetString("_btnImportExcel", this.LocalResourceFile);
            
        }
        /// <summary>
        /// Superusers see every portal from UtilsConfig.GetPortals. Other users see only the
        /// portals where GetUserRole finds them in the portal's administrator role. If the current
        /// portal is in the list, it is preselected and stored through selectedPortalID. Because
        /// this runs once for each of the three dropdowns, the same value is written to session
        /// three times.
        /// </summary>
        private void bindPortals(DropDownList ddl)
        {

            PortalController pc = new PortalController();
            RoleController rc = new RoleController();
            ArrayList alPortals = UtilsConfig.GetPortals();
            ArrayList editorPortals = new ArrayList();
            if (!this.UserInfo.IsSuperUser)
            {
                foreach (PortalInfo portal in alPortals)
                {
                    DotNetNuke.Entities.Users.UserRoleInfo rInfo = rc.GetUserRole(portal.PortalID, base.UserId, portal.AdministratorRoleId);
                    if (rInfo != null)
                    {
                        editorPortals.Add(portal);
                    }
                }
            }
            else
            {
                editorPortals = alPortals;
            }


            ddl.DataSource = editorPortals;
            ddl.DataTextField = "PortalName";
            ddl.DataValueField = "PortalId";
            ddl.DataBind();
            ListItem item = ddl.Items.FindByValue(this.PortalId.ToString());
            if (item != null)
            {
                item.Selected = true;
                this.selectedPortalID = this.PortalId;
            }
        }
        /// <summary>
        /// A stored session value takes precedence over the dropdown. The dropdown's SelectedValue
        /// is used only when no "SEOPSPortalID" entry exists. The setter replaces any existing
        /// entry with the value as a string.
        /// </summary>
        private int selectedPortalID
        {
            get
            {
                if (Session["SEOPSPortalID"] == null)
                {
                    return int.Parse(_ddlPortals.SelectedValue);
                }
                else
                {

                    return int.Parse(Session["SEOPSPortalID"].ToString());
                }

            }
            set
            {
                if (Session["SEOPSPortalID"] != null)
                {
                    Session.Remove("SEOPSPortalID");
                }
                Session.Add("SEOPSPortalID", value.ToString());
            }
        }


        /// <summary>
        /// Builds the XML as text: each row becomes a self-closing element named after
        /// dt.TableName, with one attribute per column. When columns is null, names are derived
        /// with spaces mapped to "_x0020_" and "/" to "_x002F_", and the reverse mapping recovers
        /// the real column for the row lookup. For example, "Old URL" becomes the attribute
        /// Old_x0020_URL.
        /// </summary>
        private string buildXmlFromDataTable(string rootName, DataTable dt, string[] columns)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<" + rootName + ">");

            string table = dt.TableName;

            if (columns == null)
            {
                columns = new string[dt.Columns.Count];

                for (int j = 0; j < columns.Length; j++)
                {
                    columns[j] = dt.Columns[j].ColumnName.Replace(" ", "_x0020_").Replace("/", "_x002F_");
                }
            }
            foreach (DataRow dr in dt.Rows)
            {
                sb.Append("<" + table);
                for (int j = 0; j < columns.Length; j++)
                {
                    string value = dr[columns[j].ToString().Replace("_x0020_", " ").Replace("_x002F_", "/")].ToString();

                    // replace the entity chars
                    value = value.Replace("&", "&amp;");
                    value = value.Replace("'", "&apos;");
                    value = value.Replace("\"", "&quot;");
                    value = value.Replace("<", "&lt;");
                    value = value.Replace(">", "&gt;");

                    sb.Append(" " + columns[j] + "=\"" + value + "\"");
                }


                sb.Append("/>");
            }

            // replace booleans with 1|0
            sb.Replace("\"true\"", "\"1\"");
            sb.Replace("\"false\"", "\"0\"");
            sb.Replace("\"True\"", "\"1\"");
            sb.Replace("\"False\"", "\"0\"");
            sb.Append("</" + rootName + ">");




            return sb.ToString();

        }


        private string getVirtualPath(string physicalPath)
        {
            if (String.IsNullOrEmpty(physicalPath))
                return "";

            string rootpath = Server.MapPath("~/");

            physicalPath = physicalPath.Replace(rootpath, "");
            physicalPath = physicalPath.Replace(@"\", "/");

            return "http://" + base.PortalSettings.PortalAlias.HTTPAlias + "/" + physicalPath;
        }

        #endregion

    }
}
