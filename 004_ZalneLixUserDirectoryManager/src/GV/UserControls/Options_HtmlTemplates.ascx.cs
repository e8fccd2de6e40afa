/*
 * Settings control for the grid's HTML output. It lists the .hlt template files of the module's
 * templates folder, lets the user add, edit, save and delete them, and stores the chosen template
 * with the export and sort options as module settings. On first load it fills the template list,
 * localized labels and profile field list, then selects the saved values. Editing switches between
 * a list panel and an editor panel, and saving writes a small XML file. Both the Use Selected and
 * Update actions write every setting at once.
 */
#region Using Directives

using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using System.Xml;
using System.IO;
using DotNetNuke.UI.UserControls;

using ZalneLix.UserDirectoryManager.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;


#endregion

namespace ZalneLix.UserDirectoryManager.GV.UserControls
{
    public partial class Options_HtmlTemplates : BasePage
    {
        #region  Web Form Designer Generated Code

        /// <summary>
        /// Shown alternately with the editor panel: the list while browsing, the editor while
        /// adding or editing.
        /// </summary>
        protected Panel _pnlTemplatesList;
        protected Panel _pnlTemplatesEditor;
        protected ListBox _lbxHtmlTemplates;
        protected ImageButton _imbAddTemplate;
        protected ImageButton _imbEditTemplate;
        protected ImageButton _imbDeleteTemplate;
        protected TextBox _txbTemplateName;
        protected Panel _pnlFields;
        /// <summary>
        /// Holds the template text being edited; on save it becomes the usertemplate element.
        /// </summary>
        protected TextEditor _txeTemplate;
        protected LinkButton _lnkCancelEdit;
        protected LinkButton _lnkSaveTemplate;
        protected LinkButton _lnkUseSelectedTemplate;
        protected RadioButtonList _rblExportHtml;
        protected RadioButtonList _rblExportUserDataHtml;
        protected DropDownList _ddProfileFields;
        protected RadioButtonList _rblSortDir;


        //This call is required by the ASP.NET Web Form Designer.

        protected override void OnInit(EventArgs e)
        {
            //
            //CODEGEN: This method call is required by the ASP.NET Web Form Designer
            //Do not modify it using the code editor.
            //
            InitializeComponent();
            // InitializeComponent runs first, so Page_Load and the click handlers are attached
            // before the page raises its later events.
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            Load += Page_Load;
            this._imbEditTemplate.Click += _imbEditTemplate_Click;
            this._imbAddTemplate.Click += _imbAddTemplate_Click;
            this._imbDeleteTemplate.Click += _imbDeleteTemplate_Click;
            this._lnkSaveTemplate.Click += _lnkSaveTemplate_Click;
            this._lnkCancelEdit.Click += _lnkCancelEdit_Click;
            this._lnkUseSelectedTemplate.Click += _lnkUseSelectedTemplate_Click;


        }

        #endregion

        /// <summary>
        /// Expects each radio list to define two items, in the order Yes/No and Asc/Desc.
        /// </summary>
        private void LoadFromResources()
        {
            _lnkCancelEdit.Text = Localization.GetString("_lnkCancelEdit.Text", this.LocalResourceFile);
            _lnkSaveTemplate.Text = Localization.GetString("_lnkSaveTemplate.Text", this.LocalResourceFile);
            _lnkUseSelectedTemplate.Text = Localization.GetString("_lnkUseSelectedTemplate.Text", this.LocalResourceFile);
            _rblExportHtml.Items[0].Text = Localization.GetString("Yes.Text", LocalResourceFile);
            _rblExportHtml.Items[1].Text = Localization.GetString("No.Text", LocalResourceFile);
            _rblExportUserDataHtml.Items[0].Text = Localization.GetString("Yes.Text", LocalResourceFile);
            _rblExportUserDataHtml.Items[1].Text = Localization.GetString("No.Text", LocalResourceFile);
            _rblSortDir.Items[0].Text = Localization.GetString("Asc.Text", LocalResourceFile);
            _rblSortDir.Items[1].Text = Localization.GetString("Desc.Text", LocalResourceFile);

  
        }


        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Page_Load runs when the control is loaded.
        /// </summary>
        /// -----------------------------------------------------------------------------
        protected void Page_Load(System.Object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, unlike the block below.
            Utils.BuildTemplateFields(_pnlFields, PortalId); 

            if (IsPostBack == false)
            {
                // The list is bound before loadSettings so that the saved template can be found
                // and selected in it.
                bindTemplatesList();
                LoadFromResources();

                // Bound before loadSettings for the same reason: the saved sort field must be
                // among the items.
                _ddProfileFields.DataSource = Utils.BuildDataSource(true, PortalId);
                _ddProfileFields.DataBind();

                // Load settings
                loadSettings();
            }

        }

        protected void lnkUpdate_Click(object sender, EventArgs e)
        {
            // Saves every setting, as _lnkUseSelectedTemplate_Click does.
            updateSetting();
        }

        protected void _imbEditTemplate_Click(object sender, EventArgs e)
        {
            // Without a selected template nothing happens.
            if (string.IsNullOrEmpty(_lbxHtmlTemplates.SelectedValue)) return;

            LoadMyTemplate(_lbxHtmlTemplates.SelectedValue, "~/DesktopModules/" + ModuleConfiguration.DesktopModule.FolderName + "/templates");
            _txeTemplate.Text = _userTemplate;
            // The name box gets the file name without .hlt; saving appends .hlt again, so an
            // unchanged name overwrites the same file.
            _txbTemplateName.Text = Path.GetFileNameWithoutExtension(_lbxHtmlTemplates.SelectedValue);

            _pnlTemplatesEditor.Visible = true;
            _pnlTemplatesList.Visible = false;
        }

        protected void _imbAddTemplate_Click(object sender, EventArgs e)
        {
            // An empty name and text start a new template.
            _txbTemplateName.Text = string.Empty;
            _txeTemplate.Text = string.Empty;

            _pnlTemplatesEditor.Visible = true;
            _pnlTemplatesList.Visible = false;
        }

        protected void _imbDeleteTemplate_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_lbxHtmlTemplates.SelectedValue)) return;
            // The list is rebound afterwards so the deleted entry disappears.
            Utils.DeleteTemplate(_lbxHtmlTemplates.SelectedValue,
                Server.MapPath(ResolveUrl("~/DesktopModules/" + ModuleConfiguration.DesktopModule.FolderName + "/templates")));
            bindTemplatesList();
        }

        private void bindTemplatesList()
        {
            // Item values serve elsewhere as file names with extension, e.g. the default
            // "default.hlt" looked up in loadSettings.
            Utils.BindDataFromFolder(_lbxHtmlTemplates, 
                Server.MapPath(ResolveUrl("~/DesktopModules/" + ModuleConfiguration.DesktopModule.FolderName + "/templates")), 
                "hlt", 
                false);
        }

        protected void _lnkUseSelectedTemplate_Click(object sender, EventArgs e)
        {
            updateSetting();
        }

        protected void _lnkSaveTemplate_Click(object sender, EventArgs e)
        {
            // The saved document is a template root with one usertemplate child holding the editor
            // text.
            var doc = new XmlDocument();
            var root = XmlUtils.CreateElement(doc, "template", null);
            doc.AppendChild(root);
            root.AppendChild(XmlUtils.CreateElement(doc, "usertemplate", _txeTemplate.Text));

            try
            {
                // Path.GetFileName keeps only the last segment of the typed name, so "sub\x" saves
                // as x.hlt directly in the templates folder.
                doc.Save(Server.MapPath(ResolveUrl("~/DesktopModules/" + ModuleConfiguration.DesktopModule.FolderName + "/templates")) +
                            "\\" + Path.GetFileName(_txbTemplateName.Text.Trim()) + ".hlt");
            }
            catch
            {
                // Any save failure shows a localized error and keeps the editor open with its
                // text.
                var message = Localization.GetString("ErrorOnSaveTemplate", this.LocalResourceFile);
                Skin.AddModuleMessage(this, message, ModuleMessage.ModuleMessageType.RedError);
                return;
            }

            // After a successful save the list panel returns and is rebound, so a new template
            // appears.
            _pnlTemplatesEditor.Visible = false;
            _pnlTemplatesList.Visible = true;

            bindTemplatesList();
        }

        protected void _lnkCancelEdit_Click(object sender, EventArgs e)
        {
            _pnlTemplatesEditor.Visible = false;
            _pnlTemplatesList.Visible = true;
        }

        private void loadSettings()
        {
            var objModules = new ModuleController();
            var moduleSettings = objModules.GetModuleSettings(ModuleConfiguration.ModuleID);

            // Falls back to default.hlt; the selection is set only when that file is in the list.
            var template = Utils.GetSettings("UDMGVHtmlTemplate", "default.hlt", moduleSettings).ToString();
            if (_lbxHtmlTemplates.Items.FindByValue(template) != null) 
                _lbxHtmlTemplates.SelectedValue = template;

            // Setting SelectedValue to a value that no radio item has throws, so the stored values
            // must match the items' values.
            _rblExportHtml.SelectedValue = Utils.GetSettings(Const._sett_Grid_HTML_Export, moduleSettings);
            _rblExportUserDataHtml.SelectedValue = Utils.GetSettings(Const._sett_Grid_HTML_UserExport, moduleSettings);
            // Sort direction defaults to asc and the sort field to userid when nothing is saved
            // yet.
            _rblSortDir.SelectedValue = Utils.GetSettings("UDMGVHtmlSortDir", "asc", moduleSettings).ToString();
            Utils.SelectControlValue(_ddProfileFields, Utils.GetSettings("UDMGVHtmlSortField", "userid", moduleSettings).ToString());

        }

        private void updateSetting()
        {
            var objModules = new ModuleController();
            // Writes under the same keys loadSettings reads; with no template selected, an empty
            // value is stored.
            objModules.UpdateModuleSetting(
                ModuleConfiguration.ModuleID, 
                "UDMGVHtmlTemplate", 
                _lbxHtmlTemplates.SelectedValue);

            objModules.UpdateModuleSetting(
                ModuleConfiguration.ModuleID, 
                Const._sett_Grid_HTML_Export, 
                _rblExportHtml.SelectedValue);

            objModules.UpdateModuleSetting(
                ModuleConfiguration.ModuleID, 
                Const._sett_Grid_HTML_UserExport, 
                _rblExportUserDataHtml.SelectedValue);

            objModules.UpdateModuleSetting(
                ModuleConfiguration.ModuleID,
                "UDMGVHtmlSortDir",
                _rblSortDir.SelectedValue);

            objModules.UpdateModuleSetting(
                ModuleConfiguration.ModuleID,
                "UDMGVHtmlSortField",
                _ddProfileFields.SelectedValue);
        }

    }
}
