/*
 * Edits the module's settings: which module supplies the data, a category name, the template for
 * each view, map options and display switches. On first load Page_Load fills every drop-down, then
 * raises LoadModuleSettings and data-binds; on postback BindModel copies every control into the
 * model. Saving stops on failed validation, raises SaveModuleSettings and redirects. GetModules
 * lists the module instances of this module's desktop module and marks the current one.
 */
namespace ZalneLix.UDM_Pro.Views
{
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Users;
    using ZalneLix.UDM_Pro.Components;
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using DotNetNuke.Framework;
    using DotNetNuke.Framework.JavaScriptLibraries;
    using DotNetNuke.Security;
    using WebFormsMvp;
    using DotNetNuke.Web.Mvp;
    using Presenters;
    using DotNetNuke.Entities.Tabs;
    using ZalneLix.UDM_Pro.Models;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using ZalneLix.UDM_Pro.Domain;
    using ZalneLix.UDM_Pro.Tools;

    [PresenterBinding(typeof(ModuleSettingsPresenter))]
    public class ModuleSettingsView : ModuleView<ModuleSettingsModel>, IModuleSettingsView
    {
        /// <summary>
        /// Controls declared by the markup; BindModel reads each of them on postback.
        /// </summary>
        protected DropDownList _ddlDataModule;
        protected TextBox _txtCategoryName;
        protected DropDownList _ddlMainTemplate;
        protected DropDownList _ddlSearchTemplate;
        protected DropDownList _ddlEditTemplate;
        protected DropDownList _ddlMapTemplate;
        protected DropDownList _ddlDataTemplate;
        protected DropDownList _ddlDetailTemplate;
        protected DropDownList _ddlGalleryTemplate;
        protected DropDownList _ddlFilesTemplate;
        protected DropDownList _ddlCategoryListTemplate;
        protected TextBox _txtGoogleApi;
        protected TextBox _txtMapsInitial;
        protected TextBox _txtLat;
        protected TextBox _txtLng;
        protected CheckBox _chkGoogleMaps;
        protected CheckBox _chkShowSearch;
        protected CheckBox _chkShowCategoryList;
        protected CheckBox _chkShowEditBtn;
        protected CheckBox _chkShowDetailBtn;
        protected CheckBox _chkShowGalleryBtn;
        protected CheckBox _chkPeople;
        protected CheckBox _chkCompany;

        /// <summary>
        /// Raised without a null check, so a handler must be attached before Page_Load or the save
        /// click runs.
        /// </summary>
        public event Action SaveModuleSettings;
        public event Action LoadModuleSettings;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // The lists are filled before the settings are bound to them: page templates (.ppl) and
                // site detail templates (.spl), as the API's template actions parse them.
                GetModules(_ddlDataModule);
                bindSearchTemplates(_ddlMainTemplate);
                bindSearchTemplates(_ddlSearchTemplate);
                bindSearchTemplates(_ddlEditTemplate);
                bindSearchTemplates(_ddlMapTemplate);
                bindDetailTemplates(_ddlDataTemplate);
                bindDetailTemplates(_ddlDetailTemplate);
                bindDetailTemplates(_ddlGalleryTemplate);
                bindDetailTemplates(_ddlFilesTemplate);
                bindDetailTemplates(_ddlCategoryListTemplate);
                // Raised only on first load; a postback keeps the posted selections and only
                // copies them into the model.
                this.LoadModuleSettings();
                this.DataBind();
            }
            else
            {
                this.BindModel();
            }
        }

        protected void OnSaveButtonClick(object sender, EventArgs eventArgs)
        {
            // Failed validators leave the page as posted, with nothing saved.
            if (!Page.IsValid)
            {
                return;
            }

            this.SaveModuleSettings();

            // Response.Redirect with one argument ends the response, so nothing after it runs and
            // the saved settings are shown on a fresh request.
            Response.Redirect(Globals.NavigateURL());
        }

        protected void OnReturnButtonClick(object sender, EventArgs eventArgs)
        {
            Response.Redirect(Globals.NavigateURL());
        }

        private void bindDetailTemplates(DropDownList ddl)
        {
            // Clearing first lets the list be refilled without duplicates; the placeholder goes in
            // at index 0 after the names, with an empty value, so templates a and b give Please
            // select, a, b, and leaving the placeholder posts an empty string.
            ddl.Items.Clear();
            foreach (string template in SiteDetailTemplate.GetSiteDetailTemplates()) { ddl.Items.Add(template); };
            ddl.Items.Insert(0, new ListItem("Please select", ""));
        }

        private void bindSearchTemplates(DropDownList ddl)
        {
            // Same layout as bindDetailTemplates, filled from the page template names instead.
            ddl.Items.Clear();
            foreach (string template in PageTemplate.GetPageTemplates()) { ddl.Items.Add(template); };
            ddl.Items.Insert(0, new ListItem("Please select", ""));
        }

        /// <summary>
        /// Reads the posted inputs into the model that the presenter saves; switches as "True" or "False".
        /// </summary>
        protected void BindModel()
        {
            Model.DataModuleId = _ddlDataModule.SelectedValue;
            Model.CategoryName = _txtCategoryName.Text;
            Model.MainTemplateName = _ddlMainTemplate.SelectedValue;
            Model.SearchTemplateName = _ddlSearchTemplate.SelectedValue;
            Model.EditTemplateName = _ddlEditTemplate.SelectedValue;
            Model.MapTemplateName = _ddlMapTemplate.SelectedValue;
            Model.DataTemplateName = _ddlDataTemplate.SelectedValue;
            Model.DetailTemplateName = _ddlDetailTemplate.SelectedValue;
            Model.GalleryTemplateName = _ddlGalleryTemplate.SelectedValue;
            Model.FilesTemplateName = _ddlFilesTemplate.SelectedValue;
            Model.CategoryListTemplateName = _ddlCategoryListTemplate.SelectedValue;
            Model.GoogleApi = _txtGoogleApi.Text;
            Model.MapsInitial = _txtMapsInitial.Text;
            Model.lat = _txtLat.Text;
            Model.lng = _txtLng.Text;
            Model.ChkGoogleMaps = _chkGoogleMaps.Checked.ToString();
            Model.ChkShowSearch = _chkShowSearch.Checked.ToString();
            Model.ChkShowCategoryList = _chkShowCategoryList.Checked.ToString();
            Model.ChkShowEditBtn = _chkShowEditBtn.Checked.ToString();
            Model.ChkShowDetailBtn = _chkShowDetailBtn.Checked.ToString();
            Model.ChkShowGalleryBtn = _chkShowGalleryBtn.Checked.ToString();
            Model.ChkPeople = _chkPeople.Checked.ToString();
            Model.ChkCompany = _chkCompany.Checked.ToString();
        }

        /// <summary>
        /// Fills ddl with module titles as text and module ids as values, led by an empty-valued
        /// placeholder.
        /// </summary>
        protected void GetModules(DropDownList ddl)
        {
            List<ModuleDict> modules = new List<ModuleDict>();
            int id = 0;
            var modController = new DotNetNuke.Entities.Modules.ModuleController();
            // Takes the DesktopModuleID of the first instance in the portal with this definition
            // name; if there is none, id stays 0 and 0 is passed on.
            var modArray = modController.GetModulesByDefinition(DotNetNuke.Common.Globals.GetPortalSettings().PortalId, "ZalneLix.UDM_Pro");
            foreach (DotNetNuke.Entities.Modules.ModuleInfo mod in modArray)
            {
                id = mod.DesktopModuleID;
                break;
            }
            modules = Tools.Utils.GetAllModuleIdsWithTitle(id);
            // Items are cleared only when present, so a refill does not duplicate them.
            if (ddl.Items.Count > 0) { ddl.Items.Clear(); }
            foreach (ModuleDict mod in modules)
            {
                // The current instance's title is changed in the ModuleDict itself: a module with
                // id 412 titled Contacts becomes the item Contacts - This Module with value 412.
                if (ModuleContext.ModuleId == mod.ModuleId)
                {
                    mod.ModuleTitle += " - This Module";
                }
                ddl.Items.Add(new ListItem(mod.ModuleTitle, mod.ModuleId.ToString()));
            }
            ddl.Items.Insert(0, new ListItem("Please select", ""));
        }
    }
}
