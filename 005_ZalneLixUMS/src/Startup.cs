/*
 * At DNN startup, registers ServiceProvider as the scoped IServiceProvider, builds a provider from
 * the collection and keeps it in DependencyProvider, which is null until then.
 */
using DotNetNuke.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace ZalneLix.UMS
{

    public class Startup : IDnnStartup
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddScoped<IServiceProvider, ServiceProvider>();
            DependencyProvider = services.BuildServiceProvider();
        }
        public static IServiceProvider DependencyProvider { get; private set; }
    }
}
