/*
 * Edits the module's settings: photo size, profile viewing permission, which MyPix images to show,
 * thumbnail size, role check boxes, and the display template. Role check boxes, template field
 * tokens and event hooks are built in code on every request, while saved values are loaded into
 * the controls only on the first request. A tab strip and a multipage are kept in step by index:
 * Home, Templates, Edit Template, Roles and Help, from 0 to 4. Templates are XML .tpl files in the
 * module's templates folder, listed in _lbxTemplates, loaded through LoadMyTemplate and written by
 * saveTemplate. Update stores each value as a tab module setting and redirects back to the page.
 */
#region Usings

using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;

using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.UserControls;

using ZalneLix.UserDirectoryManager.Utilities;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using DotNetNuke.UI.Skins;
using System.Web.UI.HtmlControls;
using System.Xml;
using DotNetNuke.Common.Utilities;




#endregion

namespace ZalneLix.UserDirectoryManager
{
    public class UDM_DetailViewSettings : BasePage
    {
        #region "Controls"
        protected TextBox _txbThumbWidth;
        protected TextBox _txbThumbHeight;
        protected LinkButton _lnkUpdate;
        #endregion

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
            this._mpMain.AppKey = "YOUR_COMPONENT_APP_KEY";
            this._tbstrMain.AppKey = "YOUR_COMPONENT_APP_KEY";
        }

        #region "Private Methods"
        /// <summary>
        /// The five indices must match the tab order in the markup, the same order the
        /// SelectedIndex values below rely on. Fewer than five tabs would throw.
        /// </summary>
        private void localizeTabStrip()
        {
            this._tbstrMain.Tabs[0].Text = DotNetNuke.Services.Localization.Localization.GetString("tabHome", this.LocalResourceFile);
            this._tbstrMain.Tabs[1].Text = DotNetNuke.Services.Localization.Localization.GetString("tabTemplates", this.LocalResourceFile);
            this._tbstrMain.Tabs[2].Text = DotNetNuke.Services.Localization.Localization.GetString("tabEditTemplate", this.LocalResourceFile);
            this._tbstrMain.Tabs[3].Text = DotNetNuke.Services.Localization.Localization.GetString("tabRoles", this.LocalResourceFile);
            this._tbstrMain.Tabs[4].Text = DotNetNuke.Services.Localization.Localization.GetString("tabHelp", this.LocalResourceFile);
        }

        #endregion

        private void InitializeComponent()
        { 
            this.Load += new System.EventHandler(Page_Load);
            this._tbstrMain.ItemSelected += new TabStrip.ItemSelectedEventHandler(this.tbstrMain_ItemSelected);
        }

        /// <summary>
        /// Runs only on the first request. The texts then persist through view state, and the radio
        /// list item indexes must match the markup order.
        /// </summary>
        private void loadFromResources()
        {
            _lnkCancel.Text = DotNetNuke.Services.Localization.Localization.GetString("Cancel.Text", this.LocalResourceFile);
            _lnkUpdate.Text = DotNetNuke.Services.Localization.Localization.GetString("Update.Text", this.LocalResourceFile);
            _rblPhotoSize.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("Oryginal.Text", this.LocalResourceFile);
            _rblPhotoSize.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("Thumbnail.Text", this.LocalResourceFile);
            _rblViewPerm.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("Yes.Text", this.LocalResourceFile);
            _rblViewPerm.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("No.Text", this.LocalResourceFile);
            _rblMyPixImg.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("MyPixThumb-first.Text", this.LocalResourceFile);
            _rblMyPixImg.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("MyPixThumb-all.Text", this.LocalResourceFile);
            _rblMyPixImg.Items[2].Text = DotNetNuke.Services.Localization.Localization.GetString("MyPixFull-first.Text", this.LocalResourceFile);
            _rblMyPixImg.Items[3].Text = DotNetNuke.Services.Localization.Localization.GetString("MyPixFull-all.Text", this.LocalResourceFile);
        }

        /// <summary>
        /// The handlers are attached on every request, because ASP.NET does not keep event wiring
        /// between requests.
        /// </summary>
        private void initEvents()
        {
            _lnkUpdate.Click += new EventHandler(lnkUpdate_Click);
            _lnkCancel.Click += new EventHandler(lnkCancel_Click);
            _lnkSaveTemplate.Click += new EventHandler(lnkSaveTemplate_Click);
        }
        /// <summary>
        /// buildRoles must run before loadSettings, which sets the check boxes it creates. It must
        /// also run on every postback, so the posted check states can be restored into the rebuilt
        /// controls.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            localizeTabStrip();
            initEvents();
            buildRoles();

            if (Page.IsPostBack == false)
            {
                // Lists the .tpl files of the module's templates folder before loadSettings tries
                // to select the saved template in that list.
                Utils.BindDataFromFolder(_lbxTemplates, Server.MapPath(ResolveUrl("templates")), "tpl", false);
                loadSettings();
                loadFromResources();
            }
            // The field token panel is made of dynamic literals, so it is rebuilt on every
            // request.
            buildTemplateFields();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Saves under the typed name, rebinds the list so a new file shows up, and reloads the
        /// file into the editor. It then selects the file in the list and switches both the tab
        /// strip and the multipage to the Templates view, index 1. An empty name does nothing.
        /// </summary>
        protected void lnkSaveTemplate_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(_txtTemplateName.Text))
                return;
            //Save template
            saveTemplate(_txtTemplateName.Text, _txtTemplate.Text);
            //Rebuild template list
            _lbxTemplates.Items.Clear();
            Utils.BindDataFromFolder(_lbxTemplates, Server.MapPath(ResolveUrl("templates")), "tpl", false);
            //Select new template
            setTemplateData(_txtTemplateName.Text + ".tpl");
            ListItem item = _lbxTemplates.Items.FindByValue(_txtTemplateName.Text + ".tpl");
            if (item != null)
                item.Selected = true;
            this._tbstrMain.SelectedTab = this._tbstrMain.Tabs[1];
            this._mpMain.SelectedIndex = 1;
        }

        /// <summary>
        /// updateSettings reports its own errors, so the redirect still runs after a failed save.
        /// Redirecting with true ends the current response.
        /// </summary>
        protected void lnkUpdate_Click(object sender, EventArgs e)
        {
            updateSettings();
            Response.Redirect(Globals.NavigateURL(), true);
        }

        protected void lnkCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect(Globals.NavigateURL(), true);
        }

        /// <summary>
        /// Empties the editor and moves both controls to Edit Template, index 2.
        /// </summary>
        protected void btnAddTemplate_Click(object sender, EventArgs e)
        {
            clearTemplateArea();
            this._tbstrMain.SelectedTab = this._tbstrMain.Tabs[2];
            this._mpMain.SelectedIndex = 2; 
        }

        protected void btnEditTemplate_Click(object sender, EventArgs e)
        {
            // Without a selected template there is nothing to load, so the click is ignored.
            if (_lbxTemplates.SelectedItem == null)
                return;
            clearTemplateArea();
            setTemplateData(_lbxTemplates.SelectedValue);
            this._tbstrMain.SelectedTab = this._tbstrMain.Tabs[2];
            this._mpMain.SelectedIndex = 2;
        }

        protected void btnDeleteTemplate_Click(object sender, EventArgs e)
        {
            // Deletes the selected file, then rebinds the list from the folder.
            Utils.DeleteTemplate(_lbxTemplates.SelectedValue, Server.MapPath(ResolveUrl("templates")));
            Utils.BindDataFromFolder(_lbxTemplates, Server.MapPath(ResolveUrl("templates")), "tpl", false);
        }

        protected void tbstrMain_ItemSelected(Object sender, TabStripTabEventArgs e)
        {
            // Only the Help tab, index 4, reacts. It registers a startup script that opens the
            // help pages in a new 800 by 800 window.
            if (_tbstrMain.Tabs[4].IsSelected == true)
            {
                string str = "<script language=\"javascript\">";
                str += "var target = '_blank';";
                str += "window.open('http://www.zalnelix.example/help/html/udm/', 'target', 'fullscreen=no,channelmode=no, toolbar=no,menubar=no,location=no,directories=no,height=800,width=800,resizable=yes,scrollbars=yes')";
                str += "</script>";
                Page.RegisterStartupScript("winOpen", str);
            }
        }
        #endregion

        #region "Private Methods"
        /// <summary>
        /// Replaces _chkRolesEnabled and _chkRoles with new instances on every call, and adds a
        /// table of check boxes to the _trChk cell: a header box, then one box per role.
        /// </summary>
        private void buildRoles()
        {
            _chkRolesEnabled = new CheckBox();
            _chkRoles = new ArrayList();
            _chkRolesEnabled.Text = DotNetNuke.Services.Localization.Localization.GetString("Roles.Text", this.LocalResourceFile);
            _chkRolesEnabled.ID = "chkuserrole";
            var ctrl = new RoleController();
            var _colRoles = new RoleController().GetRoles(PortalId);
            var _tblRoleTitle = new Table();
            _trChk.Controls.Add(_tblRoleTitle);
            var _tr = new TableRow();
            _tblRoleTitle.Rows.Add(_tr);
            var _tc = new TableCell{CssClass = "subhead",HorizontalAlign = HorizontalAlign.Left};
            _tr.Cells.Add(_tc);
            _tc.Controls.Add(_chkRolesEnabled);

            for (int i = 0; i < _colRoles.Count; i++)
            {
                var _rol = _colRoles[i];
                // Skips null entries, roles that are assigned automatically, and RoleID 0, so
                // those roles never get a check box or a setting.
                if (_rol == null || _rol.AutoAssignment || _rol.RoleID == 0)
                    continue;
                var _chkBox = new CheckBox();
                _chkRoles.Add(_chkBox);
                var _tr1 = new TableRow();
                _tblRoleTitle.Rows.Add(_tr1);
                var _tc1 = new TableCell{CssClass = "normal"};
                _tr1.Cells.Add(_tc1);
                _tc1.Controls.Add(_chkBox);
                _tc1.HorizontalAlign = HorizontalAlign.Left;
                _chkBox.Text = _rol.RoleName;
                // The ID doubles as the setting key in loadSettings and updateSettings. The role
                // "Editors", for example, is saved under "chk_role_Editors".
                _chkBox.ID = "chk_role_" + _rol.RoleName;
            }
        }

        /// <summary>
        /// Load module settings
        /// </summary>
        private void loadSettings()
        {
            try
            {
                // Only a stored "0" selects item 1 (No). A missing or any other value selects item
                // 0 (Yes).
                if (Settings["ProfileViewingPerm"] != null && Settings["ProfileViewingPerm"].ToString() == "0")
                {
                    _rblViewPerm.Items[1].Selected = true;
                }
                else
                {
                    _rblViewPerm.Items[0].Selected = true;
                }
                // Only "O" selects item 0 (Oryginal). A missing or any other value falls back to
                // the thumbnail item.
                if (Settings["PhotoSize"] != null && Settings["PhotoSize"].ToString() == "O")
                {
                    _rblPhotoSize.Items[0].Selected = true;
                }
                else
                {
                    _rblPhotoSize.Items[1].Selected = true;
                }

                // Selects the saved template in the list when it still exists, and loads its text
                // into the editor either way.
                if (Settings["UDMTemplate"] != null)
                {
                    if (!string.IsNullOrEmpty(Settings["UDMTemplate"].ToString()))
                    {
                        ListItem lItem = _lbxTemplates.Items.FindByValue(Settings["UDMTemplate"].ToString());
                        if (lItem != null)
                            lItem.Selected = true;
                        setTemplateData(Settings["UDMTemplate"].ToString());
                    }
                }
                // The stored value is used directly as an item index, so "2" selects item 2. A
                // missing setting selects item 0, and a non-numeric value throws into the catch
                // below.
                if (Settings["ShowMyPixImages"] == null)
                    _rblMyPixImg.Items[0].Selected = true;
                else if (Settings["ShowMyPixImages"].ToString() != null)
                    _rblMyPixImg.Items[Int32.Parse(Settings["ShowMyPixImages"].ToString())].Selected = true;

                if (!Page.IsPostBack)
                {
                    // Check states are saved as bool.ToString(), which gives "True" or "False", so
                    // comparing with true.ToString() reads them back. A missing key leaves the box
                    // unchecked.
                    if (Settings["chkuserrole"] != null && Settings["chkuserrole"].ToString() == true.ToString())
                        _chkRolesEnabled.Checked = true;
                    else
                        _chkRolesEnabled.Checked = false;
                    foreach (CheckBox _checkBox in _chkRoles)
                    {
                        if (Settings[_checkBox.ID] != null && Settings[_checkBox.ID].ToString() == true.ToString())
                        {
                            _checkBox.Checked = true;
                        }
                        else
                        {
                            _checkBox.Checked = false;
                        }
                    }
                    // Thumbnail sizes are read through Utils.GetSettings rather than straight from
                    // Settings.
                    _txbThumbHeight.Text = Utils.GetSettings("UDM_Thumb_Height", Settings);
                     _txbThumbWidth.Text = Utils.GetSettings("UDM_Thumb_Width", Settings);
                }
            }
            catch (Exception exc)
            {
                // Any failure above is handed to the platform's module load exception handling
                // instead of breaking the page.
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        /// <summary>
        /// Updates module's settings
        /// </summary>
        private void updateSettings()
        {
            try
            {
                var objModules = new ModuleController();
                
                // Each value is written as a per-tab module setting, under the same keys that
                // loadSettings and the detail view read.
                objModules.UpdateTabModuleSetting(TabModuleId, "UDMTemplate", _lbxTemplates.SelectedValue);
                objModules.UpdateTabModuleSetting(TabModuleId, "PhotoSize", _rblPhotoSize.SelectedValue);
                objModules.UpdateTabModuleSetting(TabModuleId, "ProfileViewingPerm", _rblViewPerm.SelectedValue);
                objModules.UpdateTabModuleSetting(TabModuleId, "ShowMyPixImages", _rblMyPixImg.SelectedValue);
                objModules.UpdateTabModuleSetting(TabModuleId, "UDM_Thumb_Height", _txbThumbHeight.Text);
                objModules.UpdateTabModuleSetting(TabModuleId, "UDM_Thumb_Width", _txbThumbWidth.Text);
                
                // One setting per role check box, keyed by its ID, with the value "True" or
                // "False".
                foreach (CheckBox _checkBox in _chkRoles)
                {
                    objModules.UpdateTabModuleSetting(TabModuleId, _checkBox.ID, _checkBox.Checked.ToString());
                }

                objModules.UpdateTabModuleSetting(TabModuleId, "chkuserrole", _chkRolesEnabled.Checked.ToString());
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Adds one token div for each profile field that Utils.BuildFieldTemplate returns. A field
        /// "First Name" gives a div with id "FirstName" and the text "[First Name]". The UserRoles
        /// and vCard tokens are always appended. MyProfile_Icon is appended only when
        /// Utils.GetMyProfileLink("0") returns a non-empty string.
        /// </summary>
        private void buildTemplateFields()
        {
            var li = new ListItemCollection();
            Utils.BuildFieldTemplate(li, PortalId);
            LiteralControl _lit;
            foreach (ListItem item in li)
            {
                _lit = new LiteralControl();

                _lit.Text = "<div class=\"normal\" id=\"" + item.Text.Replace(" ", "") + "\">";
                _lit.Text = _lit.Text + "[" + item.Text + "]";
                _lit.Text += "</div>";
                _pnlFields.Controls.Add(_lit);

            }
            _lit = new LiteralControl();
            _lit.Text = "<div class=\"normal\" id=\"UserRoles\">";
            _lit.Text += "[UserRoles]";
            _lit.Text += "</div>";
            _pnlFields.Controls.Add(_lit);
            _lit = new LiteralControl();
            _lit.Text = "<div class=\"normal\" id=\"vCard\">";
            _lit.Text += "[vCard]";
            _lit.Text += "</div>";
            _pnlFields.Controls.Add(_lit);
            if (Utils.GetMyProfileLink("0") != "")
            {
                _lit = new LiteralControl();
                _lit.Text = "<div class=\"normal\" id=\"MyProfile_Icon\">";
                _lit.Text += "[MyProfile_Icon]";
                _lit.Text += "</div>";
                _pnlFields.Controls.Add(_lit);
            }
        }

        private void clearTemplateArea()
        {
            _txtTemplateName.Text = "";
            _txtTemplate.Text = " ";
        }

        /// <summary>
        /// Wraps the template text in a template/usertemplate XML document and writes it as
        /// name.tpl in the templates folder. Any failure, including a rejected name, is shown to
        /// the user as a red module message instead of being thrown.
        /// </summary>
        private void saveTemplate(string templateName, string userTemplate)
        {
            var saveDoc = new XmlDocument();
            // Create the root element
            XmlElement rootNode = XmlUtils.CreateElement(saveDoc, "template", null);
            saveDoc.AppendChild(rootNode);
            XmlElement userNode = XmlUtils.CreateElement(saveDoc, "usertemplate", userTemplate);
            rootNode.AppendChild(userNode);
            try
            {
                // Both paths are made absolute and the folder ends with one separator. With the
                // folder C:\site\templates\ and the name "a", the file path is
                // C:\site\templates\a.tpl.
                string templateFolder = System.IO.Path.GetFullPath(Server.MapPath(ResolveUrl("templates"))).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
                string templatePath = System.IO.Path.GetFullPath(templateFolder + templateName.Trim() + ".tpl");
                // A name such as "..\x" resolves outside the folder and fails the prefix test, so
                // nothing is written. The comparison ignores case, as file paths on Windows do.
                if (!templatePath.StartsWith(templateFolder, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException("templateName");
                saveDoc.Save(templatePath);
            }
            catch 
            {
                string Msg = DotNetNuke.Services.Localization.Localization.GetString("ErrorOnSaveTemplate", LocalResourceFile);
                DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, Msg, DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError);
            }
            
        }

        /// <summary>
        /// Loads the file into _userTemplate through LoadMyTemplate, shows it in the editor, and
        /// puts the name without its extension into the name box. For "profile.tpl", pos is 7 and
        /// the box gets "profile".
        /// </summary>
        private void setTemplateData(string templateName)
        {
            if (string.IsNullOrEmpty(templateName))
                return;
            LoadMyTemplate(templateName);
            _txtTemplate.Text = _userTemplate;
            int pos = templateName.LastIndexOf('.');
            // A name with no dot, or only a leading dot, leaves the name box unchanged.
            if (pos > 0)
                _txtTemplateName.Text = templateName.Substring(0, pos);
        }
        #endregion

        #region "Control definition"
        /// <summary>
        /// Both fields are recreated by buildRoles on each request. They are shared by loadSettings
        /// and updateSettings, so both depend on buildRoles having run first.
        /// </summary>
        private CheckBox _chkRolesEnabled;
        private ArrayList _chkRoles;
        protected TextBox _txtTemplateName;
        protected LinkButton _lnkSaveTemplate;
        protected TextEditor _txtTemplate;
        protected Panel _pnlFields;
        protected RadioButtonList _rblPhotoSize;
        /// <summary>
        /// _mpMain and _tbstrMain are always switched together, by matching index.
        /// </summary>
        protected MultiPage _mpMain;
        protected TabStrip _tbstrMain;
        protected ListBox _lbxTemplates;
        protected HtmlTableCell _trChk;
        protected HyperLink _hyperLink1;
        protected RadioButtonList _rblViewPerm;
        protected RadioButtonList _rblMyPixImg;
        protected LinkButton _lnkCancel;
        #endregion
    }
}
