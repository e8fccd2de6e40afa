// Stand-in for DNN's own friendly-URL provider (the dotnetnuke/friendlyUrl entry DNNFriendlyUrl).
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;

namespace DotNetNuke.Services.Url.FriendlyUrl
{
    /// <summary>
    /// DNN's own provider, here plain: the address as it is, "~/" resolved against the application and, where the
    /// portal's alias is known, made absolute with it ("http://alias/..."), as DNN gives page addresses.
    /// </summary>
    public class DNNFriendlyUrlProvider : FriendlyUrlProvider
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
