// Stand-in for DNN's application class (the web root's Global.asax inherits it): at start it has every IDnnStartup
// of the bin folder's assemblies register its services, and every IServiceRouteMapper map its Web API routes, as DNN does.
using System;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using DotNetNuke.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace DotNetNuke.Web.Common.Internal
{
    public class DotNetNukeHttpApplication : HttpApplication
    {
        internal static IServiceProvider DependencyProvider { get; private set; }

        protected void Application_Start(object sender, EventArgs e)
        {
            IServiceCollection services = new ServiceCollection();
            System.Collections.Generic.List<DotNetNuke.Web.Api.IServiceRouteMapper> routeMappers = new System.Collections.Generic.List<DotNetNuke.Web.Api.IServiceRouteMapper>();
            foreach (Assembly assembly in BuildManager.GetReferencedAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException exc)
                {
                    types = exc.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && typeof(IDnnStartup).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                    {
                        ((IDnnStartup)Activator.CreateInstance(type)).ConfigureServices(services);
                    }
                    if (type != null && typeof(DotNetNuke.Web.Api.IServiceRouteMapper).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                    {
                        routeMappers.Add((DotNetNuke.Web.Api.IServiceRouteMapper)Activator.CreateInstance(type));
                    }
                }
            }
            DependencyProvider = services.BuildServiceProvider();
            DotNetNuke.Web.Api.ServicesRoutingManager.RegisterRoutes(routeMappers);
        }
    }
}
