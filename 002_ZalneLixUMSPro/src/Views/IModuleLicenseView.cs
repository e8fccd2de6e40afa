/*
 * MVP view contract for the module license screen, raising save and load events.
 */
using System;
using ZalneLix.UMS_Pro.Models;
using DotNetNuke.Web.Mvp;

namespace ZalneLix.UMS_Pro.Views
{
    public interface IModuleLicenseView : IModuleView<ModuleLicenseModel>
    {
        event Action SaveModuleSettings;
        event Action LoadModuleSettings;
    }
}
