// Stand-in for DNN's application class (the web root's Global.asax inherits it): at start it has every IDnnStartup
// of the bin folder's assemblies register its services, and maps the Web API routes (ServicesRoutingManager), as DNN does.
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
            foreach (IDnnStartup startup in NewInstancesOf<IDnnStartup>())
            {
                startup.ConfigureServices(services);
            }
            DependencyProvider = services.BuildServiceProvider();
            DotNetNuke.Web.Api.Internal.ServicesRoutingManager.RegisterRoutes();
        }

        /// <summary>A new instance of each class of the site's assemblies that is a T.</summary>
        internal static System.Collections.Generic.List<T> NewInstancesOf<T>()
        {
            System.Collections.Generic.List<T> instances = new System.Collections.Generic.List<T>();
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
                    if (type != null && typeof(T).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract)
                    {
                        instances.Add((T)Activator.CreateInstance(type));
                    }
                }
            }
            return instances;
        }
    }
}
