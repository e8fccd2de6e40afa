/*
 * MVP view contract for the module settings screen, raising save and load events.
 */
using ZalneLix.UMS_Pro.Models;
using DotNetNuke.Web.Mvp;
using System;

namespace ZalneLix.UMS_Pro.Views
{
    public interface IModuleSettingsView : IModuleView<ModuleSettingsModel>
    {
        event Action SaveModuleSettings;
        event Action LoadModuleSettings;
    }
}
