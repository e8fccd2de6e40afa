// Stand-in for DNN's localization: strings from the resource files (.resx) beside the controls, in the system
// locale; and the portal's locales (the system locale only).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using System.Xml;

namespace DotNetNuke.Services.Localization
{
    public partial class Localization
    {
        private static readonly Hashtable _files = Hashtable.Synchronized(new Hashtable());

        public static string SystemLocale
        {
            get { return "en-US"; }
        }

        public static string ApplicationResourceDirectory
        {
            get { return "~/App_GlobalResources"; }
        }

        /// <summary>The host's locales (DNN 5 API): the system locale.</summary>
        public static LocaleCollection GetSupportedLocales()
        {
            LocaleCollection locales = new LocaleCollection();
            foreach (KeyValuePair<string, Locale> locale in GetLocales(-1))
            {
                locales.Add(locale.Key, locale.Value);
            }
            return locales;
        }

        /// <summary>The portal's locales by code (DNN 5/6 API): the system locale.</summary>
        public static Dictionary<string, Locale> GetLocales(int portalID)
        {
            return LocaleController.Instance.GetLocales(portalID);
        }

        /// <summary>The page's language: the query's or cookie's "language" where the portal has it, else the portal's default.</summary>
        public static System.Globalization.CultureInfo GetPageLocale(DotNetNuke.Entities.Portals.PortalSettings portalSettings)
        {
            Dictionary<string, Locale> locales = GetLocales(portalSettings.PortalId);
            System.Web.HttpRequest request = System.Web.HttpContext.Current.Request;
            string code = request.QueryString["language"];
            if ((code == null || !locales.ContainsKey(code)) && request.Cookies["language"] != null)
            {
                code = request.Cookies["language"].Value;
            }
            if (code == null || !locales.ContainsKey(code))
            {
                code = portalSettings.DefaultLanguage;
            }
            return new System.Globalization.CultureInfo(code);
        }

        /// <summary>Makes the language the user's: the "language" cookie and the request's cultures.</summary>
        public static void SetLanguage(string value)
        {
            System.Web.HttpResponse response = System.Web.HttpContext.Current.Response;
            response.Cookies.Set(new System.Web.HttpCookie("language", value));
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(value);
        }

        /// <summary>A string of the shared resources.</summary>
        public static string GetString(string name)
        {
            return GetString(name, SharedResourceFile);
        }

        /// <summary>
        /// The value of the key in the resource file (".resx" added where the name lacks it); a key without a
        /// '.' is read as key.Text, as DNN reads it. Null when the file or the key is missing.
        /// </summary>
        public static string GetString(string name, string resourceFileRoot)
        {
            if (name == null || resourceFileRoot == null)
            {
                return null;
            }
            if (name.IndexOf('.') < 0)
            {
                name += ".Text";
            }
            Hashtable strings = Load(resourceFileRoot.EndsWith(".resx") ? resourceFileRoot : resourceFileRoot + ".resx");
            return (string)strings[name];
        }

        private static Hashtable Load(string virtualPath)
        {
            Hashtable strings = (Hashtable)_files[virtualPath];
            if (strings == null)
            {
                strings = new Hashtable();
                // Mono maps a path only within a request: a worker thread's texts (a background import's mail) are read
                // from the application's folder.
                string file = HostingEnvironment.MapPath(virtualPath) ?? Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, virtualPath.TrimStart('~', '/'));
                if (File.Exists(file))
                {
                    XmlDocument resx = new XmlDocument();
                    resx.Load(file);
                    foreach (XmlElement data in resx.SelectNodes("/root/data"))
                    {
                        XmlNode value = data.SelectSingleNode("value");
                        strings[data.GetAttribute("name")] = value == null ? string.Empty : value.InnerText;
                    }
                }
                _files[virtualPath] = strings;
            }
            return strings;
        }

        /// <summary>The time zone of a legacy offset in minutes (the first zone with that base offset; UTC when none).</summary>
        public static System.TimeZoneInfo ConvertLegacyTimeZoneOffsetToTimeZoneInfo(int timeZoneOffsetInMinutes)
        {
            foreach (System.TimeZoneInfo zone in System.TimeZoneInfo.GetSystemTimeZones())
            {
                if (zone.BaseUtcOffset.TotalMinutes == timeZoneOffsetInMinutes)
                {
                    return zone;
                }
            }
            return System.TimeZoneInfo.Utc;
        }

        /// <summary>
        /// DNN's shared and global resource files. They are kept apart from App_GlobalResources: Mono's build of that
        /// folder's .resx files stops the application's start on the host.
        /// </summary>
        public static string SharedResourceFile
        {
            get { return "~/App_Data/GlobalResources/SharedResources.resx"; }
        }

        public static string GlobalResourceFile
        {
            get { return "~/App_Data/GlobalResources/GlobalResources.resx"; }
        }

        /// <summary>
        /// A system message of the global resources (its key where the host has none), with the user's and the
        /// portal's tokens replaced.
        /// </summary>
        public static string GetSystemMessage(DotNetNuke.Entities.Portals.PortalSettings objPortal, string MessageName, DotNetNuke.Entities.Users.UserInfo objUser)
        {
            string message = GetString(MessageName, GlobalResourceFile) ?? MessageName;
            return message.Replace("[Portal:PortalName]", objPortal.PortalName).Replace("[Portal:Email]", objPortal.Email)
                .Replace("[User:Username]", objUser.Username).Replace("[User:DisplayName]", objUser.DisplayName).Replace("[User:Email]", objUser.Email)
                .Replace("[Membership:Password]", objUser.Membership.Password);
        }
    }

    public class Locale
    {
        public string Code { get; set; }

        public string Text { get; set; }

        public string Fallback { get; set; }
    }

    /// <summary>Locales by code (DNN 5 API); enumerating it gives the codes.</summary>
    public class LocaleCollection : System.Collections.Specialized.NameObjectCollectionBase
    {
        public Locale this[string key]
        {
            get { return (Locale)BaseGet(key); }
        }

        public void Add(string key, Locale value)
        {
            BaseAdd(key, value);
        }
    }

    public interface ILocaleController
    {
        Dictionary<string, Locale> GetLocales(int portalID);

        Locale GetLocale(string code);
    }

    public class LocaleController : ILocaleController
    {
        private static readonly LocaleController _instance = new LocaleController();

        public static LocaleController Instance
        {
            get { return _instance; }
        }

        /// <summary>The locale with the code among the host's locales, or null.</summary>
        public Locale GetLocale(string code)
        {
            Dictionary<string, Locale> locales = GetLocales(-1);
            return locales.ContainsKey(code) ? locales[code] : null;
        }

        /// <summary>The portal's locales by code: the system locale.</summary>
        public Dictionary<string, Locale> GetLocales(int portalID)
        {
            Dictionary<string, Locale> locales = new Dictionary<string, Locale>();
            Locale locale = new Locale();
            locale.Code = Localization.SystemLocale;
            locale.Text = "English (United States)";
            locale.Fallback = Localization.SystemLocale;
            locales.Add(locale.Code, locale);
            return locales;
        }
    }
}
