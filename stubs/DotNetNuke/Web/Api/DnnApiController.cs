// Stand-in for DNN's Web API pieces (DotNetNuke.Web.Api): the controller base with the request's portal and user,
// the route mapper interfaces (routes under /API/<module folder>/...) and DnnAuthorize (a signed-in user).
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Web.Api
{
    public abstract class DnnApiController : ApiController
    {
        public PortalSettings PortalSettings
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }

        public UserInfo UserInfo
        {
            get { return UserController.GetCurrentUserInfo(); }
        }
    }

    public interface IMapRoute
    {
        IList<System.Web.Routing.Route> MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces);
    }

    public interface IServiceRouteMapper
    {
        void RegisterRoutes(IMapRoute mapRouteManager);
    }

    public class DnnAuthorizeAttribute : AuthorizeAttribute
    {
        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            return UserController.GetCurrentUserInfo().UserID > 0;
        }
    }
}
