// Stand-in for DNN's services routing (DotNetNuke.Web.Api.Internal.ServicesRoutingManager): at application start it
// has every IServiceRouteMapper of the site's assemblies map its routes, under DesktopModules/{module folder}/API/,
// each route searching only the namespaces it names; an action with no authorize attribute of its own (nor
// AllowAnonymous) is for super users only, as DNN's default is.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Filters;
using System.Web.Routing;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Web.Api.Internal
{
    public class ServicesRoutingManager : IMapRoute
    {
        private const string NamespacesKey = "namespaces";

        /// <summary>Maps the routes of every IServiceRouteMapper of the site's assemblies, once, at application start.</summary>
        public static void RegisterRoutes()
        {
            HttpConfiguration config = GlobalConfiguration.Configuration;
            config.Services.Replace(typeof(IHttpControllerSelector), new NamespaceControllerSelector(config));
            config.Filters.Add(new RequireHostFilter());
            ServicesRoutingManager manager = new ServicesRoutingManager();
            foreach (IServiceRouteMapper mapper in DotNetNuke.Web.Common.Internal.DotNetNukeHttpApplication.NewInstancesOf<IServiceRouteMapper>())
            {
                mapper.RegisterRoutes(manager);
            }
            config.EnsureInitialized();
        }

        public IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, object defaults, object constraints, string[] namespaces)
        {
            // Only the route with no portal alias prefix is mapped, hence the fixed -0 in its
            // name. DNN also maps one route for each count of path segments in the site's portal
            // aliases, named -1, -2 and so on, and returns them all.
            Route route = RouteTable.Routes.MapHttpRoute(moduleFolderName + "-" + routeName + "-0", "DesktopModules/" + moduleFolderName + "/API/" + url, defaults, constraints);
            route.DataTokens = new RouteValueDictionary();
            route.DataTokens[NamespacesKey] = namespaces;
            return new List<Route> { route };
        }

        public IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, object defaults, string[] namespaces)
        {
            return MapHttpRoute(moduleFolderName, routeName, url, defaults, null, namespaces);
        }

        public IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces)
        {
            return MapHttpRoute(moduleFolderName, routeName, url, null, null, namespaces);
        }

        /// <summary>Finds the route's {controller}Controller in the namespaces its route names.</summary>
        private class NamespaceControllerSelector : IHttpControllerSelector
        {
            private readonly HttpConfiguration _config;

            public NamespaceControllerSelector(HttpConfiguration config)
            {
                _config = config;
            }

            public HttpControllerDescriptor SelectController(HttpRequestMessage request)
            {
                System.Web.Http.Routing.IHttpRouteData routeData = request.GetRouteData();
                object controller;
                object namespaces;
                if (routeData == null || !routeData.Values.TryGetValue("controller", out controller) ||
                    routeData.Route.DataTokens == null || !routeData.Route.DataTokens.TryGetValue(NamespacesKey, out namespaces))
                {
                    throw new HttpResponseException(HttpStatusCode.NotFound);
                }
                string name = controller + DefaultHttpControllerSelector.ControllerSuffix;
                foreach (Type type in ControllerTypes())
                {
                    if (string.Equals(type.Name, name, StringComparison.OrdinalIgnoreCase) && ((string[])namespaces).Contains(type.Namespace))
                    {
                        return new HttpControllerDescriptor(_config, controller.ToString(), type);
                    }
                }
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            public IDictionary<string, HttpControllerDescriptor> GetControllerMapping()
            {
                Dictionary<string, HttpControllerDescriptor> mapping = new Dictionary<string, HttpControllerDescriptor>(StringComparer.OrdinalIgnoreCase);
                foreach (Type type in ControllerTypes())
                {
                    string name = type.Name.Substring(0, type.Name.Length - DefaultHttpControllerSelector.ControllerSuffix.Length);
                    mapping[type.FullName] = new HttpControllerDescriptor(_config, name, type);
                }
                return mapping;
            }

            private ICollection<Type> ControllerTypes()
            {
                return _config.Services.GetHttpControllerTypeResolver().GetControllerTypes(_config.Services.GetAssembliesResolver());
            }
        }

        /// <summary>An action with no authorize attribute and no AllowAnonymous is for super users only.</summary>
        private class RequireHostFilter : AuthorizationFilterAttribute
        {
            public override void OnAuthorization(HttpActionContext actionContext)
            {
                HttpActionDescriptor action = actionContext.ActionDescriptor;
                if (action.GetCustomAttributes<AllowAnonymousAttribute>().Count > 0 || action.ControllerDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Count > 0 ||
                    action.GetCustomAttributes<AuthorizeAttribute>().Count > 0 || action.ControllerDescriptor.GetCustomAttributes<AuthorizeAttribute>().Count > 0)
                {
                    return;
                }
                if (!UserController.GetCurrentUserInfo().IsSuperUser)
                {
                    actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
                }
            }
        }
    }
}
