/*
 * Imports redirect rules in two steps. An upload button reads the posted file as one string,
 * passes it to a data-provider import routine, writes the resulting DataTable as XML to an .imp
 * file in the import folder, and shows that XML in an editable preview box. It also records "RL"
 * or "TR" in Session["ImportSource"]. A second button parses the preview text, which may have been
 * edited. Depending on that Session marker, it builds a normalized URL for each row from either
 * the RewriteTo or the LookFor column. Each row is saved as a manual, active RedirectRulesInfo
 * through RedirectRulesController.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text;
using System.Xml;

using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils;
using ZalneLix.SEO.URLProvider.Utils.Import;
using ZalneLix.SEO.URLProvider.Utils.Tabs;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    /// <summary>
    /// Import tools control. The preview step and the database step are separate postbacks linked
    /// only by the preview text and Session["ImportSource"].
    /// </summary>
    public class Tools : PortalModuleBase
    {
        /// <summary>
        /// The HtmlInputFile fields supply the uploaded content. The matching FileUpload fields
        /// supply only the file name used for the .imp file.
        /// </summary>
        protected HtmlInputFile cmdImportFile;
        protected HtmlInputFile cmdImportTabRewrite;
        protected FileUpload _fuImportTabRewrite;
        protected Button _btnImportTabRewrite;
        protected Panel _pnlMessage;
        protected TextBox _txtPreImport;
        protected Panel _pnlPreImport;
        protected Button _btnImportTabRewriteIntoDatabase;
        protected FileUpload _fuImportRules;
        protected Button _btnImportRules;

        #region Event Handlers

        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            initializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void initializeComponent()
        {
			this.Load += new System.EventHandler(this.page_Load);
            _btnImportTabRewrite.Click += new EventHandler(btnImportTabRewrite_Click);
            _btnImportTabRewriteIntoDatabase.Click += new EventHandler(btnImportTabRewriteIntoDatabase_Click);
            _btnImportRules.Click += new EventHandler(btnImportRules_Click);
        }
		#endregion

        #region Events
        /// <summary>
        /// Rules import. It works like btnImportTabRewrite_Click but uses the Rewrite import
        /// routine, the "Rules" table name and the "RL" marker.
        /// </summary>
        private void btnImportRules_Click(Object sender, EventArgs e)
        {
            // A blank file input shows the localized error and stops before anything is read.
            if (cmdImportFile.Value.Trim().Length == 0)
            {
                showErrorMessage(Localization.GetString("ImportFileEmpty.Text", this.LocalResourceFile));
                return;
            }

            string _fileName = cmdImportFile.Value;
            string _fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_fileName);

            StreamReader r = new StreamReader(cmdImportFile.PostedFile.InputStream, System.Text.Encoding.UTF8);
            string _line = String.Empty;
            string _data = "";
            // Lines are joined with no separator, so "a" and "b" on two lines become "ab".
            while ((_line = r.ReadLine()) != null)
                _data += _line;

            r.Close();
            
            _data = ImportUtils.ReplaceEntities(_data);

            int i = 0, j = 0;
            // The ".aspx" extension is passed to the import routine as a fixed value, independent
            // of the portal settings.
            System.Data.DataTable _ruleTable = DataProvider.Instance().ZalneLix_SEOUP_Rewrite_Import(_data, ref i, ref j, ".aspx");
            // The table name becomes the row element name in the XML written below.
            _ruleTable.TableName = "Rules";
            DataSet ds = new DataSet();

            string _importFolder = UtilsConfig.ReturnImportFolder();
            if (!Directory.Exists(_importFolder))
                Directory.CreateDirectory(_importFolder);
            // The folder, the uploaded file name and ".imp" are joined directly. For example,
            // "rules.xml" becomes "rules.xml.imp" inside the import folder.
            _importFolder = _importFolder + _fuImportRules.FileName + ".imp";

            ds.Namespace = "Rules";
            ds.Tables.Add(_ruleTable);
            ds.WriteXml(_importFolder);
            ds.Clear();

            // The XML file is read back so the preview shows exactly the text written by WriteXml,
            // joined into one line.
            FileStream fs = new FileStream(_importFolder, FileMode.Open);
            r = new StreamReader(fs, System.Text.Encoding.UTF8);
            _data = String.Empty;
            while ((_line = r.ReadLine()) != null)
                _data += _line;
            fs.Close();

            r.Close();

            _data = ImportUtils.ReplaceEntities(_data);
            _txtPreImport.Text = _data;

            _pnlPreImport.Visible = true;

            // "RL" makes the database step take the LookFor branch, because only "TR" selects the
            // RewriteTo branch.
            Session["ImportSource"] = "RL";
        }
        
        /// <summary>
        /// Parses the preview XML and adds one redirect rule per row of the first table.
        /// </summary>
        private void btnImportTabRewriteIntoDatabase_Click(Object sender, EventArgs e)
        {
            System.Data.DataSet ds = new System.Data.DataSet();

            RedirectRulesController rc = new RedirectRulesController();

            // The current preview text is parsed, so edits made in the box are what get imported.
            byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(_txtPreImport.Text);
            MemoryStream st = new MemoryStream(byteArray);
            try
            {
                // DTD processing is prohibited and no resolver is set, so the XML cannot pull in
                // DTDs or external resources.
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                ds.ReadXml(XmlReader.Create(st, readerSettings));

                // If no upload set the marker in this session, ToString on null throws and the
                // catch shows the message.
                if (Session["ImportSource"].ToString() == "TR")
                    foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        // RewriteTo gets a leading slash when it lacks one, so "home" becomes
                        // "/home".
                        string _value = dr["RewriteTo"].ToString();
                        if (!_value.StartsWith("/"))
                            _value = "/" + _value;

                        Config.PortalConfiguration _portalSettings = new Config.PortalConfiguration();
                        Config.PortalDefaultConfiguration _portalDefaultSettings = new PortalDefaultConfiguration();

                        // Settings are read again for every row, using that row's PortalId. The
                        // fallback order is the portal file, then the portal-default file, then
                        // constructor defaults.
                        string _filePortalSettings = UtilsConfig.ReturnPortalSettingsFileName(Consts._c_MODULE_NAME, Convert.ToInt32(dr["PortalId"]));
                        if (File.Exists(_filePortalSettings))
                            _portalSettings = (Config.PortalConfiguration)UtilsConfig.Deserialize(_filePortalSettings, _portalSettings);
                        else
                            _portalSettings = null;

                        if (_portalSettings == null)
                        {
                            string _filePortalDefaultSettings = UtilsConfig.ReturnPortalDefaultSettingsFileName(Consts._c_MODULE_NAME);
                            if (File.Exists(_filePortalDefaultSettings))
                                _portalDefaultSettings = (PortalDefaultConfiguration)UtilsConfig.Deserialize(_filePortalDefaultSettings, _portalDefaultSettings);
                        }
                        if (_portalSettings != null)
                        {
                            // After illegal characters are replaced, the extension is appended
                            // only if it appears nowhere in the string. For example, "/about"
                            // becomes "/about.aspx", while "/a.aspx/b" is left unchanged.
                            _value = TabUtils.ReplaceIllegalCharacters(false, _value, _portalSettings.ReplaceSpaceWithChar, false);
                            if (_value.IndexOf(_portalSettings.PageExtension) == -1)
                                _value = _value + _portalSettings.PageExtension;
                            // Consts._c_CHAR_TO_REPLACE is replaced with the portal's
                            // ReplaceSpaceWithChar once the extension has been added.
                            _value = _value.Replace(Consts._c_CHAR_TO_REPLACE, _portalSettings.ReplaceSpaceWithChar);
                        }
                        else
                        {
                            _value = TabUtils.ReplaceIllegalCharacters(false, _value, _portalDefaultSettings.ReplaceSpaceWithChar, false);
                            if (_value.IndexOf(_portalDefaultSettings.PageExtension) == -1)
                                _value = _value + _portalDefaultSettings.PageExtension;
                            _value = _value.Replace(Consts._c_CHAR_TO_REPLACE, _portalDefaultSettings.ReplaceSpaceWithChar);
                        }

                        RedirectRulesInfo rr = new RedirectRulesInfo();
                        rr.PortalId = System.Convert.ToInt32(dr["PortalId"]);
                        rr.TabId = System.Convert.ToInt32(dr["TabId"]);
                        // The TR branch keeps each row's own HttpStatus. The LookFor branch always
                        // uses 301.
                        rr.HttpStatus = System.Convert.ToInt32(dr["HttpStatus"]);
                        rr.Active = true;
                        // URLs are stored in lower case.
                        rr.Url = _value.ToLower();
                        rr.Auto = false;
                        rr.Manual = true;
                        rr.IsDeleted = false;
                        rr.Hidden = false;
                        rr.Disabled = false;
                        rc.Add(rr, true, "");
                    }
                else
                    foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                    {
                        // The LookFor branch adds the leading slash and the extension but does no
                        // illegal-character or space replacement.
                        string _looForValue = dr["LookFor"].ToString();
                        if (!_looForValue.StartsWith("/"))
                            _looForValue = "/" + _looForValue;

                        Config.PortalConfiguration _portalSettings = new Config.PortalConfiguration();
                        Config.PortalDefaultConfiguration _portalDefaultSettings = new PortalDefaultConfiguration();

                        string _filePortalSettings = UtilsConfig.ReturnPortalSettingsFileName(Consts._c_MODULE_NAME, Convert.ToInt32(dr["PortalId"]));
                        if (File.Exists(_filePortalSettings))
                            _portalSettings = (Config.PortalConfiguration)UtilsConfig.Deserialize(_filePortalSettings, _portalSettings);
                        else
                            _portalSettings = null;

                        if (_portalSettings == null)
                        {
                            string _filePortalDefaultSettings = UtilsConfig.ReturnPortalDefaultSettingsFileName(Consts._c_MODULE_NAME);
                            if (File.Exists(_filePortalDefaultSettings))
                                _portalDefaultSettings = (PortalDefaultConfiguration)UtilsConfig.Deserialize(_filePortalDefaultSettings, _portalDefaultSettings);
                        }
                        if (_portalSettings != null)
                        {
                            if (_looForValue.IndexOf(_portalSettings.PageExtension) == -1)
                                _looForValue = _looForValue + _portalSettings.PageExtension;
                        }
                        else if (_looForValue.IndexOf(_portalDefaultSettings.PageExtension) == -1)
                            _looForValue = _looForValue + _portalDefaultSettings.PageExtension;

                        RedirectRulesInfo rr = new RedirectRulesInfo();
                        rr.PortalId = System.Convert.ToInt32(dr["PortalId"]);
                        rr.TabId = System.Convert.ToInt32(dr["TabId"]);
                        rr.HttpStatus = 301;
                        rr.Active = true;
                        rr.Url = _looForValue.ToLower();
                        rr.Auto = false;
                        rr.Manual = true;
                        rr.IsDeleted = false;
                        rr.Hidden = false;
                        rr.Disabled = false;
                        rc.Add(rr, true, "");
                    }
            }
            catch (Exception exc)
            {
                // Any failure, such as bad XML, a missing column or a non-numeric id, shows the
                // exception text. Rows already passed to rc.Add before the failure stay added.
                showErrorMessage(exc.Message);
                return;
            }
        }

        /// <summary>
        /// Tab rewrite import. It validates the upload, converts it with the TabRewrite import
        /// routine, writes it as an .imp XML file and shows it for preview with the "TR" marker.
        /// </summary>
        private void btnImportTabRewrite_Click(Object sender, EventArgs e)
        {
            if(cmdImportTabRewrite.Value.Trim().Length == 0)
            {
                showErrorMessage(Localization.GetString("ImportFileEmpty.Text", this.LocalResourceFile));
                return;
            }

            string _fileName = cmdImportTabRewrite.Value;
            string _fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_fileName);

            StreamReader r = new StreamReader(cmdImportTabRewrite.PostedFile.InputStream, System.Text.Encoding.UTF8);
            string _line = String.Empty;
            string _data = "";
            while ((_line = r.ReadLine()) != null)
                _data += _line;

            r.Close();

            _data = ImportUtils.ReplaceEntities(_data);

            int i = 0, j = 0;
            // Unlike the rules import, no page extension is passed here.
            System.Data.DataTable _ruleTable = DataProvider.Instance().ZalneLix_SEOUP_TabRewrite_Import(_data, ref i, ref j);
            _ruleTable.TableName = "Tabrewrite";
            DataSet ds = new DataSet();

            string _importFolder = UtilsConfig.ReturnImportFolder();
            if (!Directory.Exists(_importFolder))
                Directory.CreateDirectory(_importFolder);
            // The .imp name comes from _fuImportTabRewrite.FileName, while the content came from
            // cmdImportTabRewrite.
            _importFolder = _importFolder + _fuImportTabRewrite.FileName + ".imp";

            ds.Namespace = "Rules";
            ds.Tables.Add(_ruleTable);
            ds.WriteXml(_importFolder);
            ds.Clear();

            FileStream fs = new FileStream(_importFolder, FileMode.Open);
            r = new StreamReader(fs, System.Text.Encoding.UTF8);
            _data = String.Empty;
            while ((_line = r.ReadLine()) != null)
                _data += _line;
            fs.Close();

            r.Close();

            _data = ImportUtils.ReplaceEntities(_data);
            _txtPreImport.Text = _data;

            _pnlPreImport.Visible = true;

            // "TR" makes the database step read RewriteTo and HttpStatus from each row.
            Session["ImportSource"] = "TR";
        }
        #endregion
        /// <summary>
        /// Each call appends another red error message to the panel. Nothing clears earlier
        /// messages within the same request.
        /// </summary>
        private void showErrorMessage(string message)
        {
            _pnlMessage.Controls.Add(Skin.GetModuleMessageControl("", message, ModuleMessage.ModuleMessageType.RedError));
        }

        private void page_Load(object sender, EventArgs e)
        {
            // The button captions are localized on every request.
            _btnImportTabRewrite.Text = Localization.GetString("_btnImportTabRewrite.Text", this.LocalResourceFile);
            _btnImportTabRewriteIntoDatabase.Text = Localization.GetString("_btnImportTabRewriteIntoDatabase.Text", this.LocalResourceFile);
            _btnImportRules.Text = Localization.GetString("_btnImportRules.Text", this.LocalResourceFile);
            if (!Page.IsPostBack)
            {
                // The confirm dialog returns false on cancel, which stops the postback. The
                // attribute is added only on first load and is kept across postbacks by view
                // state.
                _btnImportTabRewriteIntoDatabase.Attributes.Add("OnClick", "javascript:return confirm('" + Localization.GetString("btnImportTabRewriteIntoDatabaseConfirmation", this.LocalResourceFile) + "');");
            }
        }
	}
}
