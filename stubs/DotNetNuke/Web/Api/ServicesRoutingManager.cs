// Stand-in for DNN's services routing: each IServiceRouteMapper of the bin folder's assemblies maps its Web API routes,
// which answer at DNN's two addresses of a module's services, API/<module folder>/<url> and
// DesktopModules/<module folder>/API/<url>.
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Routing;

namespace DotNetNuke.Web.Api
{
    public class ServicesRoutingManager : IMapRoute
    {
        public IList<Route> MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces)
        {
            List<Route> routes = new List<Route>();
            foreach (string prefix in new string[] { "API/" + moduleFolderName + "/", "DesktopModules/" + moduleFolderName + "/API/" })
            {
                routes.Add(RouteTable.Routes.MapHttpRoute(moduleFolderName + "-" + routeName + "-" + routes.Count, prefix + url));
            }
            return routes;
        }

        /// <summary>Has each mapper map its routes.</summary>
        public static void RegisterRoutes(IEnumerable<IServiceRouteMapper> mappers)
        {
            ServicesRoutingManager manager = new ServicesRoutingManager();
            foreach (IServiceRouteMapper mapper in mappers)
            {
                mapper.RegisterRoutes(manager);
            }
            GlobalConfiguration.Configuration.EnsureInitialized();
        }
    }
}
