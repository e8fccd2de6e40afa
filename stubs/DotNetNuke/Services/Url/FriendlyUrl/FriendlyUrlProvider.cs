// Stand-in for DNN's friendly-URL provider: the configured one (dotnetnuke/friendlyUrl section), or, where none is
// configured, DNN's own (in DotNetNuke.HttpModules), which here keeps the query-string address.
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework.Providers;

namespace DotNetNuke.Services.Url.FriendlyUrl
{
    public abstract class FriendlyUrlProvider
    {
        private static FriendlyUrlProvider _provider;

        public static FriendlyUrlProvider Instance()
        {
            if (_provider == null)
            {
                ProviderConfiguration configuration = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
                string type = configuration == null
                    ? "DotNetNuke.Services.Url.FriendlyUrl.DNNFriendlyUrlProvider, DotNetNuke.HttpModules"
                    : ((Provider)configuration.Providers[configuration.DefaultProvider]).Type;
                _provider = (FriendlyUrlProvider)System.Activator.CreateInstance(DotNetNuke.Framework.Reflection.CreateType(type));
            }
            return _provider;
        }

        public abstract string FriendlyUrl(TabInfo tab, string path);

        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName);

        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName, PortalSettings settings);

        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName, string portalAlias);
    }
}
