// Stand-in for DNN's Web API base (DotNetNuke.Web.Api): the controller base with the request's portal, user and
// module, the authorize attributes, and the route-mapper contract a module implements (ServicesRoutingManager reads it).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Routing;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Web.Api
{
    public abstract class DnnApiController : ApiController
    {
        private ModuleInfo _activeModule;

        /// <summary>The portal of the request (its alias).</summary>
        public PortalSettings PortalSettings
        {
            get { return PortalController.GetCurrentPortalSettings(); }
        }

        /// <summary>The signed-in user of the request.</summary>
        public UserInfo UserInfo
        {
            get { return UserController.GetCurrentUserInfo(); }
        }

        /// <summary>The module that the request names by its ModuleId and TabId headers (as DNN's services framework sends them), or null.</summary>
        public ModuleInfo ActiveModule
        {
            get
            {
                if (_activeModule == null)
                {
                    int moduleId = HeaderValue("ModuleId");
                    int tabId = HeaderValue("TabId");
                    if (moduleId > -1)
                    {
                        _activeModule = new ModuleController().GetModule(moduleId, tabId, false);
                    }
                }
                return _activeModule;
            }
        }

        private int HeaderValue(string name)
        {
            IEnumerable<string> values;
            int value;
            if (Request != null && Request.Headers.TryGetValues(name, out values) && int.TryParse(values.FirstOrDefault(), out value))
            {
                return value;
            }
            return -1;
        }
    }

    /// <summary>Lets signed-in users in (those of the roles named, where StaticRoles names any), as DNN's does.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class DnnAuthorizeAttribute : AuthorizeAttribute
    {
        public string StaticRoles { get; set; }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            if (user.UserID < 0)
            {
                return false;
            }
            if (string.IsNullOrEmpty(StaticRoles))
            {
                return true;
            }
            foreach (string role in StaticRoles.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (user.IsInRole(role.Trim()))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Lets in those with the access level to the module that the request names by its ModuleId and TabId headers
    /// (the active module), as DNN's does; a request that names no module is refused unless anonymous access is asked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class DnnModuleAuthorizeAttribute : AuthorizeAttribute
    {
        public DotNetNuke.Security.SecurityAccessLevel AccessLevel { get; set; }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            DnnApiController controller = actionContext.ControllerContext.Controller as DnnApiController;
            ModuleInfo module = controller == null ? null : controller.ActiveModule;
            return AccessLevel == DotNetNuke.Security.SecurityAccessLevel.Anonymous
                || (module != null && DotNetNuke.Security.Permissions.ModulePermissionController.HasModuleAccess(AccessLevel, null, module));
        }
    }

    public interface IServiceRouteMapper
    {
        void RegisterRoutes(IMapRoute mapRouteManager);
    }

    public interface IMapRoute
    {
        IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, object defaults, object constraints, string[] namespaces);

        IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, object defaults, string[] namespaces);

        IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces);
    }
}
