/*
 * Moves this module's display, template, map and button options between the settings view's model
 * and the module's stored settings. The constructor gets the module controller from the service
 * locator and subscribes to the view's load and save events, and only those events run the
 * handlers. Saving writes each model field under a fixed string key for the current module, and
 * loading reads the same keys back. A key renamed in one handler must be renamed in the other, or
 * that value silently fails to reload.
 */
using ZalneLix.UDM_Pro.Data;
using ZalneLix.UDM_Pro.Models;
using ZalneLix.UDM_Pro.Views;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.Mvp;
using WebFormsMvp;

namespace ZalneLix.UDM_Pro.Presenters
{
    public class ModuleSettingsPresenter : ModulePresenter<IModuleSettingsView, ModuleSettingsModel>
    {
        private readonly IModuleController moduleController;

        public ModuleSettingsPresenter(IModuleSettingsView view)
            : base(view)
        {
            // The controller is resolved once for each presenter and is used only by the save
            // handler.
            moduleController = ServiceLocator<IModuleController, ModuleController>.Instance;

            View.LoadModuleSettings += OnLoadModuleSettings;
            View.SaveModuleSettings += OnSaveModuleSettings;
        }
        /// <summary>
        /// The writes go one by one in a fixed order. If the controller fails partway, only the
        /// keys before the failure have been stored.
        /// </summary>
        private void OnSaveModuleSettings()
        {
            // The key "ModuleId" stores the model's DataModuleId, which is a separate value.
            // ModuleContext.ModuleId only chooses which module's settings are written.
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "ModuleId", View.Model.DataModuleId);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "CategoryName", View.Model.CategoryName);
            // The key is "FilterTemplateName", but the model field is SearchTemplateName. The load
            // handler uses the same pairing.
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "FilterTemplateName", View.Model.SearchTemplateName);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "EditTemplateName", View.Model.EditTemplateName);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "DataTemplateName", View.Model.DataTemplateName);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "GalleryTemplateName", View.Model.GalleryTemplateName);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "FilesTemplateName", View.Model.FilesTemplateName);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "CategoryListTemplateName", View.Model.CategoryListTemplateName);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "DetailTemplateName", View.Model.DetailTemplateName);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "MainTemplateName", View.Model.MainTemplateName);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "MapTemplateName", View.Model.MapTemplateName);
            // "GoogleApi" is the same key the contacts presenter writes. For one module, either
            // screen can overwrite the other's value.
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "GoogleApi", View.Model.GoogleApi);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "MapsInitial", View.Model.MapsInitial);
            // The check-box options go into storage exactly as the model holds them. On load they
            // come back as ToString results, so any turning of text into a checked state happens
            // outside this presenter.
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "CheckGoogleMaps", View.Model.ChkGoogleMaps);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "CheckShowSearch", View.Model.ChkShowSearch);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "CheckShowCategoryList", View.Model.ChkShowCategoryList);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "ShowEditBtn", View.Model.ChkShowEditBtn);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "ShowDetailBtn", View.Model.ChkShowDetailBtn);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "ShowGalleryBtn", View.Model.ChkShowGalleryBtn);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "CheckPeople", View.Model.ChkPeople);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "CheckCompany", View.Model.ChkCompany);
            // Latitude and longitude are kept as text under "MapsLat" and "MapsLng". No parsing or
            // range check is done here in either direction.
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "MapsLat", View.Model.lat);
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "MapsLng", View.Model.lng);
        }

        /// <summary>
        /// Each key is tested before it is read, so a module that has never been saved loads
        /// without error. The model fields for any absent keys keep their defaults.
        /// </summary>
        private void OnLoadModuleSettings()
        {
            // "ModuleId" is the stored name for DataModuleId. It is not this module's own id.
            if (ModuleContext.Settings.ContainsKey("ModuleId"))
            {
                View.Model.DataModuleId = ModuleContext.Settings["ModuleId"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("CategoryName"))
            {
                View.Model.CategoryName = ModuleContext.Settings["CategoryName"].ToString();
            }
            // The stored key "FilterTemplateName" fills SearchTemplateName, matching the save
            // handler.
            if (ModuleContext.Settings.ContainsKey("FilterTemplateName"))
            {
                View.Model.SearchTemplateName = ModuleContext.Settings["FilterTemplateName"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("EditTemplateName"))
            {
                View.Model.EditTemplateName = ModuleContext.Settings["EditTemplateName"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("DataTemplateName"))
            {
                View.Model.DataTemplateName = ModuleContext.Settings["DataTemplateName"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("GalleryTemplateName"))
            {
                View.Model.GalleryTemplateName = ModuleContext.Settings["GalleryTemplateName"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("FilesTemplateName"))
            {
                View.Model.FilesTemplateName = ModuleContext.Settings["FilesTemplateName"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("CategoryListTemplateName"))
            {
                View.Model.CategoryListTemplateName = ModuleContext.Settings["CategoryListTemplateName"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("DetailTemplateName"))
            {
                View.Model.DetailTemplateName = ModuleContext.Settings["DetailTemplateName"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("MainTemplateName"))
            {
                View.Model.MainTemplateName = ModuleContext.Settings["MainTemplateName"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("MapTemplateName"))
            {
                View.Model.MapTemplateName = ModuleContext.Settings["MapTemplateName"].ToString();
            }
            // This key is shared with the contacts presenter, so a value saved there shows up here
            // for the same module.
            if (ModuleContext.Settings.ContainsKey("GoogleApi"))
            {
                View.Model.GoogleApi = ModuleContext.Settings["GoogleApi"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("MapsInitial"))
            {
                View.Model.MapsInitial = ModuleContext.Settings["MapsInitial"].ToString();
            }
            // The stored check-box values come back as strings, whatever text was saved, for
            // example "True" or "False".
            if (ModuleContext.Settings.ContainsKey("CheckGoogleMaps"))
            {
                View.Model.ChkGoogleMaps = ModuleContext.Settings["CheckGoogleMaps"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("CheckShowSearch"))
            {
                View.Model.ChkShowSearch = ModuleContext.Settings["CheckShowSearch"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("CheckShowSearch"))
            {
                View.Model.ChkShowSearch = ModuleContext.Settings["CheckShowSearch"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("CheckShowCategoryList"))
            {
                View.Model.ChkShowCategoryList = ModuleContext.Settings["CheckShowCategoryList"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("ShowEditBtn"))
            {
                View.Model.ChkShowEditBtn = ModuleContext.Settings["ShowEditBtn"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("ShowDetailBtn"))
            {
                View.Model.ChkShowDetailBtn = ModuleContext.Settings["ShowDetailBtn"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("ShowGalleryBtn"))
            {
                View.Model.ChkShowGalleryBtn = ModuleContext.Settings["ShowGalleryBtn"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("CheckPeople"))
            {
                View.Model.ChkPeople = ModuleContext.Settings["CheckPeople"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("CheckCompany"))
            {
                View.Model.ChkCompany = ModuleContext.Settings["CheckCompany"].ToString();
            }
            // The map coordinates return as the strings that were saved, unparsed, into the
            // model's lat and lng fields.
            if (ModuleContext.Settings.ContainsKey("MapsLat"))
            {
                View.Model.lat = ModuleContext.Settings["MapsLat"].ToString();
            }
            if (ModuleContext.Settings.ContainsKey("MapsLng"))
            {
                View.Model.lng = ModuleContext.Settings["MapsLng"].ToString();
            }
        }
    }
}
