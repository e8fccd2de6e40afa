// Stand-in for DNN's PortalModuleBase: the base of module controls, with the module, page, portal and user
// that the host sets before the control loads.
using System.Web;
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Modules
{
    public class PortalModuleBase : UserControl
    {
        private ModuleInfo _moduleConfiguration = new ModuleInfo();

        public ModuleInfo ModuleConfiguration
        {
            get { return _moduleConfiguration; }
            set { _moduleConfiguration = value; }
        }

        public int ModuleId
        {
            get { return _moduleConfiguration.ModuleID; }
        }

        public int TabId
        {
            get { return _moduleConfiguration.TabID; }
        }

        public int PortalId
        {
            get { return _moduleConfiguration.PortalID; }
        }

        public PortalSettings PortalSettings
        {
            get { return (PortalSettings)HttpContext.Current.Items["PortalSettings"]; }
        }

        public UserInfo UserInfo
        {
            get { return UserController.GetCurrentUserInfo(); }
        }

        public int UserId
        {
            get { return UserInfo.UserID; }
        }
    }
}
