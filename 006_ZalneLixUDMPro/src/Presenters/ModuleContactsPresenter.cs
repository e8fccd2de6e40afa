/*
 * Keeps one module setting, stored under the key "GoogleApi", in step with the contacts view's
 * model. The constructor wires the view's load and save events to two handlers that copy the value
 * between the model and the stored settings of the current module.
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
    public class ModuleContactsPresenter : ModulePresenter<IModuleContactsView, ModuleContactsModel>
    {
        private readonly IModuleController moduleController;
        public ModuleContactsPresenter(IModuleContactsView view)
            : base(view)
        {
            moduleController = ServiceLocator<IModuleController, ModuleController>.Instance;


            View.LoadModuleSettings += OnLoadModuleSettings;
            View.SaveModuleSettings += OnSaveModuleSettings;
        }

        private void OnSaveModuleSettings()
        {
            // The value is written under the id of the module being shown, so each module instance
            // keeps its own key.
            moduleController.UpdateModuleSetting(ModuleContext.ModuleId, "GoogleApi", View.Model.GoogleApi);
        }

        private void OnLoadModuleSettings()
        {
            // If the key was never saved, the model keeps its existing value.
            if (ModuleContext.Settings.ContainsKey("GoogleApi"))
            {
                View.Model.GoogleApi = ModuleContext.Settings["GoogleApi"].ToString();
            }
        }
    }
}
