/*
 * View contract bound to ModuleContactsModel that raises parameterless events requesting a save or
 * load of module settings.
 */
using DotNetNuke.Web.Mvp;
using ZalneLix.UDM_Pro.Models;
using System;

namespace ZalneLix.UDM_Pro.Views
{
    public interface IModuleContactsView : IModuleView<ModuleContactsModel>
    {
        event Action SaveModuleSettings;
        event Action LoadModuleSettings;
    }
}
