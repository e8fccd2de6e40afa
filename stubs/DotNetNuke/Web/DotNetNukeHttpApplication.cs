// Stand-in for DNN's application class (the web root's Global.asax inherits it): at start it has every IDnnStartup
// of the bin folder's assemblies register its services, as DNN does.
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
            // DNN's own services, registered before the modules' start-ups as DNN does.
            services.AddSingleton<DotNetNuke.Abstractions.INavigationManager, DotNetNuke.Abstractions.NavigationManager>();
            services.AddSingleton<DotNetNuke.Abstractions.Application.IApplicationStatusInfo, DotNetNuke.Abstractions.Application.ApplicationStatusInfo>();
            services.AddSingleton<DotNetNuke.Abstractions.Portals.IPortalAliasService, DotNetNuke.Entities.Portals.PortalAliasController>();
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
                }
            }
            DependencyProvider = services.BuildServiceProvider();
            DotNetNuke.Web.Api.Internal.ServicesRoutingManager.RegisterRoutes();
        }
    }
}
