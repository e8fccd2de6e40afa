// Stand-in for DNN's abstractions (DotNetNuke.Abstractions): the services DNN registers for dependency injection
// that the parts ask for (navigation, the application's folder, portal aliases), and the portal contract.
using DotNetNuke.Common;

namespace DotNetNuke.Abstractions
{
    public interface INavigationManager
    {
        string NavigateURL();

        string NavigateURL(int tabID);
    }

    /// <summary>DNN's navigation manager: Globals' addresses.</summary>
    public class NavigationManager : INavigationManager
    {
        public string NavigateURL()
        {
            return Globals.NavigateURL();
        }

        public string NavigateURL(int tabID)
        {
            return Globals.NavigateURL(tabID);
        }
    }
}

namespace DotNetNuke.Abstractions.Application
{
    public interface IApplicationStatusInfo
    {
        string ApplicationMapPath { get; }
    }

    public class ApplicationStatusInfo : IApplicationStatusInfo
    {
        public string ApplicationMapPath
        {
            get { return Globals.ApplicationMapPath; }
        }
    }
}

namespace DotNetNuke.Abstractions.Portals
{
    public interface IPortalAliasService
    {
    }

    public interface IPortalInfo
    {
        int PortalId { get; }
    }
}
