/*
 * Maps one Web API route under the ZalneLix.UMS folder, so controllers in ZalneLix.UMS.Services
 * are reached by controller and action.
 */
using DotNetNuke.Web.Api;

namespace ZalneLix.UMS.Services
{
    public sealed class RouteMapper : IServiceRouteMapper
    {
        public void RegisterRoutes(IMapRoute mapRouteManager)
        {
            mapRouteManager.MapHttpRoute("ZalneLix.UMS", "default", "{controller}/{action}", new[] { "ZalneLix.UMS.Services" });
        }
    }
}
