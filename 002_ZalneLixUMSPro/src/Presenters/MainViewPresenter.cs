using ZalneLix.UMS_Pro.Models;
using ZalneLix.UMS_Pro.Views;
using DotNetNuke.Web.Mvp;

namespace ZalneLix.UMS_Pro.Presenters
{
    /// <summary>
    /// The main view's model is empty: the page's script reads everything through the services.
    /// </summary>
    public class MainViewPresenter : ModulePresenter<IMainView, MainViewModel>
    {
        public MainViewPresenter(IMainView view)
            : base(view)
        {
        }
    }
}
