// Stand-in for DNN's localization: strings from the resource files (.resx) beside the controls, in the system
// locale; and the portal's locales (the system locale only).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using System.Xml;

namespace DotNetNuke.Services.Localization
{
    public class Localization
    {
        private static readonly Hashtable _files = Hashtable.Synchronized(new Hashtable());

        public static string SystemLocale
        {
            get { return "en-US"; }
        }

        /// <summary>A string of the shared resources (App_GlobalResources/SharedResources.resx).</summary>
        public static string GetString(string name)
        {
            return GetString(name, "~/App_GlobalResources/SharedResources.resx");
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
                string file = HostingEnvironment.MapPath(virtualPath);
                if (file != null && File.Exists(file))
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
    }

    public class Locale
    {
        public string Code { get; set; }

        public string Text { get; set; }
    }

    public class LocaleController
    {
        private static readonly LocaleController _instance = new LocaleController();

        public static LocaleController Instance
        {
            get { return _instance; }
        }

        /// <summary>The portal's locales by code: the system locale.</summary>
        public Dictionary<string, Locale> GetLocales(int portalID)
        {
            Dictionary<string, Locale> locales = new Dictionary<string, Locale>();
            Locale locale = new Locale();
            locale.Code = Localization.SystemLocale;
            locale.Text = "English (United States)";
            locales.Add(locale.Code, locale);
            return locales;
        }
    }
}
