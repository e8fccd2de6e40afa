using DotNetNuke.Web.Mvp;
using ZalneLix.UDM_Pro.Models;

namespace ZalneLix.UDM_Pro.Views
{
    /// <summary>
    /// The directory view; its presenter copies the module's settings onto the model.
    /// </summary>
    public interface IUserProfileView : IModuleView<UserProfileModel>
    {
    }

    public interface ITEView : IModuleView<TEViewModel>
    {
    }
}
