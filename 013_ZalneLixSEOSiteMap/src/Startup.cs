using System;
using DotNetNuke.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace ZalneLix.SEO.SiteMap
{
    public class Startup : IDnnStartup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddScoped<IServiceProvider, ServiceProvider>();
            // The container is built here, so registrations added after this call are not in
            // DependencyProvider.
            DependencyProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Stays null until ConfigureServices runs.
        /// </summary>
        public static IServiceProvider DependencyProvider { get; private set; }
    }
}
