// Stand-in for DNN's friendly-URL provider: the configured one (dotnetnuke/friendlyUrl section), or, where none is
// configured, a plain one that keeps the query-string address.
using System.Web;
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
                _provider = configuration == null
                    ? new PlainFriendlyUrlProvider()
                    : (FriendlyUrlProvider)System.Activator.CreateInstance(DotNetNuke.Framework.Reflection.CreateType(((Provider)configuration.Providers[configuration.DefaultProvider]).Type));
            }
            return _provider;
        }

        public abstract string FriendlyUrl(TabInfo tab, string path);

        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName);

        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName, PortalSettings settings);

        public abstract string FriendlyUrl(TabInfo tab, string path, string pageName, string portalAlias);

        /// <summary>
        /// The address as it is, "~/" resolved against the application and, where the portal's alias is known,
        /// made absolute with it ("http://alias/..."), as DNN gives page addresses.
        /// </summary>
        private class PlainFriendlyUrlProvider : FriendlyUrlProvider
        {
            public override string FriendlyUrl(TabInfo tab, string path)
            {
                return FriendlyUrl(tab, path, "Default.aspx", HttpContext.Current == null ? null : (PortalSettings)HttpContext.Current.Items["PortalSettings"]);
            }

            public override string FriendlyUrl(TabInfo tab, string path, string pageName)
            {
                return FriendlyUrl(tab, path);
            }

            public override string FriendlyUrl(TabInfo tab, string path, string pageName, PortalSettings settings)
            {
                return FriendlyUrl(tab, path, pageName, settings == null || settings.PortalAlias == null ? null : settings.PortalAlias.HTTPAlias);
            }

            public override string FriendlyUrl(TabInfo tab, string path, string pageName, string portalAlias)
            {
                string url = path.StartsWith("~/") ? DotNetNuke.Common.Globals.ApplicationPath + path.Substring(1) : path;
                return string.IsNullOrEmpty(portalAlias) || !url.StartsWith("/") ? url : "http://" + portalAlias + url;
            }
        }
    }
}
