/*
 * Registers a scoped service-provider mapping during DNN startup and exposes a provider built from
 * the collection through a static property.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using DotNetNuke.DependencyInjection;

namespace ZalneLix.UMS_Pro
{
    public class Startup : IDnnStartup
    {
        #region IDnnStartup Methods

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddScoped<IServiceProvider, ServiceProvider>();
            // Built at this point, so it holds only the registrations present when this method
            // runs.
            DependencyProvider = services.BuildServiceProvider();
        }

        public static IServiceProvider DependencyProvider { get; private set; }

        #endregion
    }

}
