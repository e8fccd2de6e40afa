// Stand-in for DNN's SkinObjectBase: a control a skin puts on the page, with the portal of the request.
using System.Web.UI;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.UI.Skins
{
    public class SkinObjectBase : UserControl
    {
        public PortalSettings PortalSettings
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }
    }
}
