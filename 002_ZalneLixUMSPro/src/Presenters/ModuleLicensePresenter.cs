using ZalneLix.UMS_Pro.Models;
using ZalneLix.UMS_Pro.Views;
using DotNetNuke.Web.Mvp;

namespace ZalneLix.UMS_Pro.Presenters
{
    /// <summary>
    /// Answers the view's load and save events; ModuleLicenseModel holds no values, so there is nothing to read or
    /// write.
    /// </summary>
    public class ModuleLicensePresenter : ModulePresenter<IModuleLicenseView, ModuleLicenseModel>
    {
        public ModuleLicensePresenter(IModuleLicenseView view)
            : base(view)
        {
            View.LoadModuleSettings += delegate { };
            View.SaveModuleSettings += delegate { };
        }
    }
}
