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
        public enum PerformanceSettings
        {
            NoCaching = 0,
            LightCaching = 1,
            ModerateCaching = 3,
            HeavyCaching = 6
        }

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

        /// <summary>The request's host with the application's path; its port too unless asked to parse it out where ports are not used.</summary>
        public static string GetDomainName(HttpRequest request, bool parsePortNumber)
        {
            return (parsePortNumber && !UsePortNumber() ? request.Url.Host : request.Url.Authority) + ApplicationPath;
        }

        /// <summary>Whether portal aliases carry the port (appSetting UsePortNumber; yes when unset).</summary>
        public static bool UsePortNumber()
        {
            return !"false".Equals(System.Configuration.ConfigurationManager.AppSettings["UsePortNumber"], StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The address with http:// where it has no scheme.</summary>
        public static string AddHTTP(string strURL)
        {
            if (!string.IsNullOrEmpty(strURL) && strURL.IndexOf("://", StringComparison.Ordinal) == -1 && !strURL.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                strURL = (HttpContext.Current != null && HttpContext.Current.Request.IsSecureConnection ? "https://" : "http://") + strURL;
            }
            return strURL;
        }

        /// <summary>The alias address with the port of the original address, where the alias has none.</summary>
        public static string AddPort(string httpAlias, string originalUrl)
        {
            Uri alias = new Uri(httpAlias);
            Uri original = new Uri(originalUrl);
            if (alias.IsDefaultPort && !original.IsDefaultPort && alias.Host == original.Host)
            {
                return alias.Scheme + "://" + alias.Host + ":" + original.Port + alias.PathAndQuery.TrimEnd('/');
            }
            return httpAlias;
        }

        /// <summary>The address with ~ made the application's path.</summary>
        public static string ResolveUrl(string url)
        {
            return url.StartsWith("~") ? ApplicationPath + url.Substring(1) : url;
        }

        /// <summary>The host settings (the HostSettings table) by name.</summary>
        public static System.Collections.Hashtable HostSettings
        {
            get
            {
                System.Collections.Hashtable settings = new System.Collections.Hashtable();
                foreach (DataRow row in DotNetNuke.Data.HostData.Query("SELECT SettingName, SettingValue FROM {databaseOwner}{objectQualifier}HostSettings").Rows)
                {
                    settings[row["SettingName"]] = row["SettingValue"];
                }
                return settings;
            }
        }

        /// <summary>The folder's files whose extension is in the comma list (all where it is empty), as name items.</summary>
        public static System.Collections.ArrayList GetFileList(System.IO.DirectoryInfo currentDirectory, string strExtensions, bool noneSpecified)
        {
            System.Collections.ArrayList files = new System.Collections.ArrayList();
            if (noneSpecified)
            {
                files.Add(new FileItem("", "<None Specified>"));
            }
            string extensions = "," + strExtensions.ToLowerInvariant().Replace(".", "").Replace(" ", "") + ",";
            foreach (System.IO.FileInfo file in currentDirectory.GetFiles())
            {
                if (strExtensions == "" || extensions.Contains("," + file.Extension.TrimStart('.').ToLowerInvariant() + ","))
                {
                    files.Add(new FileItem(file.Name, file.Name));
                }
            }
            return files;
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

        /// <summary>The request's portal, or, where there is none yet, the host's portal.</summary>
        public static PortalSettings GetPortalSettings()
        {
            PortalSettings settings = CurrentPortal();
            if (settings == null && DotNetNuke.Entities.Host.Host.HostPortalID > -1)
            {
                settings = new PortalSettings(DotNetNuke.Entities.Host.Host.HostPortalID);
            }
            return settings;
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

        public const string glbImageFileTypes = "jpg,jpeg,jpe,gif,bmp,png,svg,ico";

        public static string FriendlyUrl(TabInfo tab, string path, string pageName, PortalSettings settings)
        {
            return FriendlyUrlProvider.Instance().FriendlyUrl(tab, path, pageName, settings);
        }

        /// <summary>The portal's sign-in page (its login page, or the current page's Login control), returning to the address.</summary>
        public static string LoginURL(string returnUrl, bool overrideSetting)
        {
            PortalSettings portal = GetPortalSettings();
            string returnParameter = string.IsNullOrEmpty(returnUrl) ? "" : "returnurl=" + HttpUtility.UrlEncode(returnUrl);
            if (portal != null && portal.LoginTabId != -1 && !overrideSetting)
            {
                return NavigateURL(portal.LoginTabId, "", returnParameter);
            }
            return NavigateURL(portal == null || portal.ActiveTab == null ? -1 : portal.ActiveTab.TabID, "Login", returnParameter);
        }

        public enum PortalRegistrationType
        {
            NoRegistration = 0,
            PrivateRegistration = 1,
            PublicRegistration = 2,
            VerifiedRegistration = 3
        }

        /// <summary>The membership application name of the request (DNN 4), as SetApplicationName left it.</summary>
        public static string GetApplicationName(int portalID)
        {
            return (string)HttpContext.Current.Items["ApplicationName"];
        }

        public static void SetApplicationName(string applicationName)
        {
            HttpContext.Current.Items["ApplicationName"] = applicationName;
        }
    }
}
