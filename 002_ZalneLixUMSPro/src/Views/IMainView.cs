using ZalneLix.UMS_Pro.Models;
using DotNetNuke.Web.Mvp;

namespace ZalneLix.UMS_Pro.Views
{
    /// <summary>
    /// Main admin view: the signed-in user and whether the module runs as a trial.
    /// </summary>
    public interface IMainView : IModuleView<MainViewModel>
    {
        int UserId { get; }
        bool TrialInfo { get; }
    }
}
