/*
 * View contract bound to ModuleLicenseModel that raises parameterless events requesting a save or
 * load of module settings.
 */
using DotNetNuke.Web.Mvp;
using ZalneLix.UDM_Pro.Models;
using System;

namespace ZalneLix.UDM_Pro.Views
{
    public interface IModuleLicenseView : IModuleView<ModuleLicenseModel>
    {
        event Action SaveModuleSettings;
        event Action LoadModuleSettings;
    }
}
