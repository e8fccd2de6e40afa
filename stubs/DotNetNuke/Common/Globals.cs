// Stand-in for DNN's Globals: the application's paths, page addresses (through the friendly-URL provider, as DNN
// builds them) and small helpers.
using System;
using System.Data;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Url.FriendlyUrl;

namespace DotNetNuke.Common
{
    public class Globals
    {
        /// <summary>The application's virtual path without a trailing slash ("" at the site root).</summary>
        public static string ApplicationPath
        {
            get
            {
                string path = HttpRuntime.AppDomainAppVirtualPath ?? "/";
                return path == "/" ? string.Empty : path;
            }
        }

        /// <summary>The application's folder without a trailing separator.</summary>
        public static string ApplicationMapPath
        {
            get { return (HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory).TrimEnd('\\', '/'); }
        }

        public static string ApplicationURL(int tabID)
        {
            return "~/Default.aspx?tabid=" + tabID;
        }

        /// <summary>The request's host (and port) with the application's path.</summary>
        public static string GetDomainName(HttpRequest request)
        {
            return request.Url.Authority + ApplicationPath;
        }

        public static string GetPortalDomainName(string strPortalAlias, HttpRequest request, bool blnAddHTTP)
        {
            return (blnAddHTTP ? request.Url.Scheme + "://" : string.Empty) + strPortalAlias;
        }

        public static DataTable ConvertDataReaderToDataTable(IDataReader reader)
        {
            DataTable table = new DataTable();
            table.Load(reader);
            return table;
        }

        private static PortalSettings CurrentPortal()
        {
            return HttpContext.Current == null ? null : (PortalSettings)HttpContext.Current.Items["PortalSettings"];
        }

        public static string NavigateURL()
        {
            PortalSettings settings = CurrentPortal();
            return NavigateURL(settings.ActiveTab.TabID, string.Empty);
        }

        public static string NavigateURL(int tabID)
        {
            return NavigateURL(tabID, string.Empty);
        }

        public static string NavigateURL(string controlKey, params string[] additionalParameters)
        {
            PortalSettings settings = CurrentPortal();
            return NavigateURL(settings.ActiveTab.TabID, controlKey, additionalParameters);
        }

        public static string NavigateURL(int tabID, string controlKey, params string[] additionalParameters)
        {
            return NavigateURL(tabID, false, CurrentPortal(), controlKey, null, additionalParameters);
        }

        /// <summary>~/Default.aspx?tabid=..&amp;ctl=..&amp;(parameters)&amp;language=.., made friendly by the provider.</summary>
        public static string NavigateURL(int tabID, bool isSuperTab, PortalSettings settings, string controlKey, string language, params string[] additionalParameters)
        {
            string url = ApplicationURL(tabID);
            if (!string.IsNullOrEmpty(controlKey))
            {
                url += "&ctl=" + controlKey;
            }
            if (additionalParameters != null)
            {
                foreach (string parameter in additionalParameters)
                {
                    if (!string.IsNullOrEmpty(parameter))
                    {
                        url += "&" + parameter;
                    }
                }
            }
            if (!string.IsNullOrEmpty(language))
            {
                url += "&language=" + language;
            }
            TabInfo tab = new TabController().GetTab(tabID, settings == null ? -1 : settings.PortalId, false);
            return FriendlyUrl(tab, url, settings);
        }

        public static string FriendlyUrl(TabInfo tab, string path)
        {
            return FriendlyUrlProvider.Instance().FriendlyUrl(tab, path);
        }

        public static string FriendlyUrl(TabInfo tab, string path, string pageName)
        {
            return FriendlyUrlProvider.Instance().FriendlyUrl(tab, path, pageName);
        }

        public static string FriendlyUrl(TabInfo tab, string path, PortalSettings settings)
        {
            return FriendlyUrlProvider.Instance().FriendlyUrl(tab, path, "Default.aspx", settings);
        }
    }
}
