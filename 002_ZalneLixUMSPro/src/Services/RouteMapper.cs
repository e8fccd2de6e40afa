/*
 * Registers the module's Web API route so requests reach controllers of the Services namespace.
 */
using DotNetNuke.Web.Api;

namespace ZalneLix.UMS_Pro.Services
{
    /// <summary>
    /// The module's Web API: DesktopModules/ZalneLix.UMS_Pro/API/{controller}/{action}.
    /// </summary>
    public sealed class RouteMapper : IServiceRouteMapper
    {
        public void RegisterRoutes(IMapRoute mapRouteManager)
        {
            // The namespace array limits controller lookup to this namespace; "default" is the
            // route's name.
            mapRouteManager.MapHttpRoute("ZalneLix.UMS_Pro", "default", "{controller}/{action}", new[] { "ZalneLix.UMS_Pro.Services" });
        }
    }
}
