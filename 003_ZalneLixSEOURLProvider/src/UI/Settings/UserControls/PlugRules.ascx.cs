/*
 * Settings control for plug rules: a checkbox kept in the global configuration file, and an Excel
 * upload that starts an import wizard. On load it clears its messages, localizes the buttons, and
 * reads the configuration only on first display. Save reads the stored configuration, changes
 * EnablePlugRules and writes it back. Import checks the posted file, saves it to the import
 * folder, loads its worksheets into an ImportPlugRulesWizardController, keeps that controller in
 * session and redirects to the ImportWizardPR edit page.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Utils.Import;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    public class PlugRules : PortalModuleBase
    {
        protected Label _lblWarning;
        protected Label _lblTotalRulesImport;
        protected Label _lblRulesProcessed;
        protected HtmlInputFile cmdImportExcel;
        protected Button _btnImportExcel;
        protected Label _lblImportExcelWarning;
        protected Label _lblSettingsSaved2;
        protected LinkButton _cmdSave;
        protected CheckBox _chkPlugRulesEnabled;

        #region Event handlers

        override protected void OnInit(EventArgs e)
        {
            //
            // Required for Designer support.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.page_Load);
            this._btnImportExcel.Click += new System.EventHandler(this._btnImportExcel_Click);
            this._cmdSave.Click += new System.EventHandler(this._cmdSave_Click);    

        }
        #endregion

        /// <summary>
        /// A failed save is logged and shown as a red module message, and the saved-settings label
        /// stays empty.
        /// </summary>
        private void _cmdSave_Click(object sender, EventArgs e)
        {
            try
            {
                saveGlobalConfiguration();

                
                _lblSettingsSaved2.Text = Localization.GetString("SettingsSavedOK.Text", LocalResourceFile);

                
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, ex.Message, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError);
            }
        }

        private void _btnImportExcel_Click(object sender, EventArgs e)
        {
            try
            {
                // The non-short-circuit | evaluates both sides, so the right side guards against
                // null on its own. A missing or zero-length upload only sets the warning.
                if (cmdImportExcel.PostedFile == null | ((cmdImportExcel.PostedFile != null) && (cmdImportExcel.PostedFile.ContentLength == 0)))
                {
                    _lblImportExcelWarning.Text = Localization.GetString("ImportExcelNoFile.Text", LocalResourceFile);

                }
                else
                {
                    // ToLower makes the check case-insensitive: "Rules.XLSX" gives ".xlsx" and
                    // passes, while ".xls" is rejected with that extension put into the message.
                    var fileExtension = Path.GetExtension(cmdImportExcel.PostedFile.FileName).ToLower();
                    if (fileExtension != ".xlsx")
                    {
                        _lblImportExcelWarning.Text = string.Format(Localization.GetString("ImportExcelInvalidFileExtension.Text", LocalResourceFile), fileExtension);
                        return;
                    }

                    
                    string importExcelFolder = ImportUtils.ReturnImportFolder();
                    if (!Directory.Exists(importExcelFolder))
                    {
                        Directory.CreateDirectory(importExcelFolder);

                    }
                    // Path.GetFileName keeps only the name part of the client-supplied file name
                    // before it is joined to the import folder.
                    string importExcelFilenameName = importExcelFolder + Path.GetFileName(cmdImportExcel.PostedFile.FileName);
                    cmdImportExcel.PostedFile.SaveAs(importExcelFilenameName);

                    ImportPlugRulesWizardController importController = new ImportPlugRulesWizardController();
                    importController.Step1.ExcelWorksheets = ImportUtils.GetTablesFromXLSX(importExcelFilenameName);

                    // The wizard on the ImportWizardPR page is handed the controller through this
                    // session key, and SEOUPSelectedTab is set before the redirect.
                    Session["SEOUPImportPlugRulesController"] = importController;

                    var sUrl = EditUrl("ImportWizardPR");
                    Session["SEOUPSelectedTab"] = "tabUtils";
                   
                    Response.Redirect(sUrl);

                }


                
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                _lblImportExcelWarning.Text = ex.Message;
            }
        }
        #region Control events






        /// <summary>
        /// Labels are cleared on every request so earlier messages don't linger. The configuration
        /// is read only on first display, so a posted checkbox value isn't overwritten before
        /// _cmdSave_Click reads it.
        /// </summary>
        private void page_Load(object sender, System.EventArgs e)
        {
            _lblWarning.Text = "";
            _lblImportExcelWarning.Text = "";
            _lblSettingsSaved2.Text = "";
            
            localizeControls();
           
            if (!Page.IsPostBack)
            {
                readGlobalConfiguration();
            }
        }
        #endregion 
        #region Helper Methods
        /// <summary>
        /// Localize Controls
        /// </summary>
        private void localizeControls()
        {
            _btnImportExcel.Text = Localization.GetString("_btnImportExcel", LocalResourceFile);

            _cmdSave.Text = Localization.GetString("cmdSave.Text", LocalResourceFile);
        }

        /// <summary>
        /// Builds one empty element per row, named after the table, with each column as an
        /// attribute. Column names with spaces or slashes become _x0020_ or _x002F_ so they are
        /// valid XML names, and are decoded again to index the row. A caller passing its own
        /// columns must therefore pass them in encoded form.
        /// </summary>
        private string buildXmlFromDataTable(string rootName, DataTable dt, string[] columns)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<"+rootName+">");
            string tableName = dt.TableName;

            //if no set of columns was passed, we'll use all the columns
            if (columns == null)
            {
                columns = new string[dt.Columns.Count];

                for (int i = 0; i < columns.Length; i++)
                {
                    columns[i] = dt.Columns[i].ColumnName.Replace(" ", "_x0020_").Replace("/", "_x002F_");
                }
            }

            foreach (DataRow row in dt.Rows)
            {

                //Create new element with table name 
                sb.Append("<" + tableName);

                //loop through column collection 
                for (int i = 0; i < columns.Length; i++)
                {
                    string colValue = row[columns[i].Replace("_x0020_", " ").Replace("_x002F_", "/")].ToString();
                    // Ampersands are escaped first, so the entities added by the later
                    // replacements aren't escaped a second time.
                    colValue = colValue.Replace("&", "&amp;");
                    colValue = colValue.Replace("'", "&apos;");
                    colValue = colValue.Replace("\"", "&quot;");
                    colValue = colValue.Replace("<", "&lt;");
                    colValue = colValue.Replace(">", "&gt;");
                
                    sb.Append(" " + columns[i] + "=\"" + colValue + "\"");
                }

                //close the node 
                sb.Append("/>");

            }
            //Bool values
            sb.Replace("\"true\"", "\"1\"");
            // These replacements act on the whole text, so any attribute whose entire value is
            // true, True, false or False becomes 1 or 0. For example, a column "Is Active" holding
            // True ends up as Is_x0020_Active="1".
            sb.Replace("\"false\"", "\"0\"");
            sb.Replace("\"True\"", "\"1\"");
            sb.Replace("\"False\"", "\"0\"");

            sb.Append("</"+rootName + ">");

            return sb.ToString();
        }

        private string getVirtualPath(string physicalPath)
        {
            if (string.IsNullOrEmpty(physicalPath))
            {
                return (string.Empty);
            }

            string rootFolder = Server.MapPath("~/");
            //replacing Physical path of file with virtual path.  
            physicalPath = physicalPath.Replace(rootFolder, "");
            physicalPath = physicalPath.Replace("\\", "/");
            return ("http://" + PortalSettings.PortalAlias.HTTPAlias + "/" + physicalPath);

        }

        private void readGlobalConfiguration()
        {
            // When no settings file exists, the checkbox shows the default value of a new
            // GlobalConfiguration.
            GlobalConfiguration gConfig = new GlobalConfiguration();

            string fileNameConfig = UtilsConfig.ReturnGlobalSettingsFileName();
            if (File.Exists(fileNameConfig))
            {
                gConfig = (GlobalConfiguration)UtilsConfig.Deserialize(fileNameConfig, gConfig);
            }


            _chkPlugRulesEnabled.Checked = gConfig.EnablePlugRules;

        }

        private void saveGlobalConfiguration()
        {
            // The saved settings are read first, so that only EnablePlugRules changes.
            GlobalConfiguration gConfig = new GlobalConfiguration();
            string fileNameConfig = UtilsConfig.ReturnGlobalSettingsFileName();
            if (File.Exists(fileNameConfig))
            {
                gConfig = (GlobalConfiguration)UtilsConfig.Deserialize(fileNameConfig, gConfig);
            }
            // Only this property comes from the form; every other setting is written back as it
            // was read.
            gConfig.EnablePlugRules = _chkPlugRulesEnabled.Checked;   

            UtilsConfig.Serialize(fileNameConfig, gConfig);
        }

        #endregion
    }
}
