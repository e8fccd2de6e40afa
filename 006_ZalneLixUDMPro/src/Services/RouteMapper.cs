/*
 * Registers one Web API route, {controller}/{action}, that resolves controllers from the Services
 * namespace only.
 */
using DotNetNuke.Web.Api;

namespace ZalneLix.UDM_Pro.Services
{ 
	public class RouteMapper : IServiceRouteMapper
	{
		public void RegisterRoutes(IMapRoute mapRouteManager)
		{
			mapRouteManager.MapHttpRoute("ZalneLix.UDM_Pro", "default", "{controller}/{action}", new[] { "ZalneLix.UDM_Pro.Services" });
		}
	}
}
