// Stand-in for DNN's startup contract: each part's IDnnStartup registers its services when the application
// starts (see DotNetNukeHttpApplication).
using Microsoft.Extensions.DependencyInjection;

namespace DotNetNuke.DependencyInjection
{
    public interface IDnnStartup
    {
        void ConfigureServices(IServiceCollection services);
    }
}
