/*
 * Keeps one module setting, stored under the key "ModuleLicense", in step with the license view's
 * model. The constructor subscribes to the view's load and save events, and nothing runs until the
 * view raises them. The save handler writes the model field for the current module. The load
 * handler reads it back only when the key exists.
 */
using ZalneLix.UDM_Pro.Data;
using ZalneLix.UDM_Pro.Models;
using ZalneLix.UDM_Pro.Views;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Web.Mvp;
using WebFormsMvp;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.UDM_Pro.Presenters
{
    public class ModuleLicensePresenter : ModulePresenter<IModuleLicenseView, ModuleLicenseModel>
    {
        private readonly IModuleController moduleController;
        public ModuleLicensePresenter(IModuleLicenseView view)
            : base(view)
        {
            moduleController = ServiceLocator<IModuleController, ModuleController>.Instance;


            View.LoadModuleSettings += OnLoadModuleSettings;
            View.SaveModuleSettings += OnSaveModuleSettings;
        }

        private void OnSaveModuleSettings()
        {
            // The key name must match the one read in OnLoadModuleSettings, or a saved value is
            // not found on the next load.
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "ModuleLicense", View.Model.ModuleLicense);
        }

        private void OnLoadModuleSettings()
        {
            // The ContainsKey guard keeps ToString from being called on a missing entry, and a
            // missing entry leaves the model field unchanged.
            if (ModuleContext.Settings.ContainsKey("ModuleLicense"))
            {
                View.Model.ModuleLicense = ModuleContext.Settings["ModuleLicense"].ToString();
            }
        }
    }
}
