/*
 * Static configuration helpers. One method checks whether the sitemap handler is registered in
 * web.config, and others derive a portal alias from a request URL, build the license file paths
 * under the module's Config folder, and save or load objects as XML files. ReturnProperAlias
 * combines two lookups: it takes the alias parsed from the URL and replaces it with the tab's
 * domain alias when a numeric tabid query value has a match. That tab-to-alias map comes from
 * DataProvider.GetDomainAliasByTabs and is held in the ASP.NET cache for up to an hour.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml.Serialization;
using ZalneLix.SEO.SiteMap.Data;
using System.Web;
using System.Data;
using System.IO;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using System.Web.Configuration;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;

namespace ZalneLix.SEO.SiteMap.Config
{
    public static class UtilsConfig
    {

        /// <summary>
        /// Opens the root web.config and returns true only when some httpHandlers entry has exactly
        /// the GoogleSiteMapHandler type string. It returns false when no entry matches or the
        /// configuration cannot be opened. Only the system.web section is read, not
        /// system.webServer/handlers.
        /// </summary>
        public static bool CheckMelveTecWebServiceEnabled()
        {
            bool TheReturn = false;

            System.Configuration.Configuration oConfiguration = WebConfigurationManager.OpenWebConfiguration("~");
            if (oConfiguration != null)
            {
                HttpHandlersSection webHandlerSection = (HttpHandlersSection)oConfiguration.GetSection("system.web/httpHandlers");
                // The empty section is attached only to the in-memory configuration and Save is
                // never called, so web.config is not changed and the loop below finds no handlers.
                if (webHandlerSection == null)
                {
                    webHandlerSection = new HttpHandlersSection();
                    ConfigurationSectionGroup systemWebSection = oConfiguration.GetSectionGroup("system.web");
                    if (systemWebSection == null)
                    {
                        oConfiguration.SectionGroups.Add("system.web", new ConfigurationSectionGroup());
                    }
                    systemWebSection.Sections.Add("httpHandlers", webHandlerSection);
                }
                foreach (HttpHandlerAction webHandler in webHandlerSection.Handlers)
                {
                    // Plain string equality, so an entry whose type differs in case, spacing or
                    // assembly qualifiers does not count as registered.
                    if (webHandler.Type == "ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap")
                    {
                        TheReturn = true;
                        break;
                    }
                }
            }

            return TheReturn;
        }

        public static string ReturnAliasFromUrl(string inputUrl, string pScheme, bool replaceScheme)
        {
            string TheReturn = "";

            string[] parts = inputUrl.Split(Convert.ToChar("/"));
            PortalAliasInfo prevAlias = null;
            PortalAliasInfo checkAlias = null;

            if (parts.Length > 0)
            {
                foreach (string part in parts)
                {
                    if (!part.Contains("http") & !string.IsNullOrEmpty(part))
                    {
                        if (TheReturn == "")
                        {
                            TheReturn = part;
                        }
                        else
                        {
                            TheReturn = TheReturn + "/" + part;
                        }

                        // prevAlias stays null while the shorter paths are not aliases, so
                        // segments keep being appended here until one lookup succeeds; only the
                        // segment after that triggers the check-and-stop branch.
                        if (prevAlias == null)
                        {
                            prevAlias = ServiceLocator<DotNetNuke.Entities.Portals.IPortalAliasController, DotNetNuke.Entities.Portals.PortalAliasController>.Instance.GetPortalAlias(TheReturn);
                        }
                        else
                        {
                            checkAlias = ServiceLocator<DotNetNuke.Entities.Portals.IPortalAliasController, DotNetNuke.Entities.Portals.PortalAliasController>.Instance.GetPortalAlias(TheReturn);

                            if (checkAlias != null)
                            {
                                break;
                            }
                            else
                            {
                                TheReturn = TheReturn.Replace("/" + part, "");
                                break;
                            }
                        }

                    }
                }
            }

            if (replaceScheme)
            {
                TheReturn = TheReturn.Replace(pScheme + "://", "");
            }
            return TheReturn;
        }

        /// <summary>
        /// Absolute Windows-style path under the application root; the .txt variant and the folder
        /// path below point into the same Config folder.
        /// </summary>
        public static string ReturnLicenseKeyFileName()
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\Config\\sitemaplic.rgv";
        }

        public static string ReturnLicenseKeyFileNameTXT()
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\Config\\sitemaplic.txt";
        }

        public static string ReturnLicenseFolderName()
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\Config\\";
        }

        /// <summary>
        /// persist the object to the XML file
        /// </summary>
        public static void Serialize(string file, object o)
        {
            // The serializer is built from the runtime type of o, so that type becomes the XML
            // root. File.CreateText replaces an existing file.
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            StreamWriter sw = System.IO.File.CreateText(file);
            serializer.Serialize(sw, o);
            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Load the object from the XML file
        /// </summary>
        public static object Deserialize(string file, object o)
        {
            // o only supplies the type. The result is a new instance that the caller must cast,
            // and File.OpenText throws if the file does not exist.
            XmlSerializer serializer = new XmlSerializer(o.GetType());
            StreamReader sr = System.IO.File.OpenText(file);
            o = serializer.Deserialize(sr);
            sr.Close();
            return o;
        }

        /// <summary>
        /// Maps a tab id to its domain alias through a cached TabID-to-DomainAlias dictionary and
        /// returns "" when the tab has no row. On a cache hit without the key, the entry is dropped
        /// and the whole table is reloaded, so each lookup of an unmapped tab costs a database
        /// query.
        /// </summary>
        public static string ReturnPortalAliasByTabId(int tabId)
        {
            Dictionary<string, string> TabsAlias = new Dictionary<string, string>();
            string key = tabId.ToString();
            IDataReader aliasReader;
            DataTable aliasTable;
            if (HttpContext.Current.Cache["ZALNELIX_SiteMap_TabsPortalAlias_Cache"] != null)
            {
                TabsAlias = (Dictionary<string, string>)HttpContext.Current.Cache["ZALNELIX_SiteMap_TabsPortalAlias_Cache"];
                if (TabsAlias.ContainsKey(key))
                {
                    return TabsAlias[key];
                }
                else
                {
                    TabsAlias = new Dictionary<string, string>();
                    HttpContext.Current.Cache.Remove("ZALNELIX_SiteMap_TabsPortalAlias_Cache");
                    aliasReader = DataProvider.Instance().ZalneLix_SiteMap_GetDomainAliasByTabs();
                    aliasTable = Globals.ConvertDataReaderToDataTable(aliasReader);
                    foreach (DataRow drow in aliasTable.Rows)
                    {
                        // When several rows share a TabID, the first row's alias wins.
                        if (!TabsAlias.ContainsKey(drow["TabID"].ToString()))
                        {
                            TabsAlias.Add(drow["TabID"].ToString(), drow["DomainAlias"].ToString());
                        }
                    }
                    // Absolute one-hour expiry with no sliding window (TimeSpan.Zero), at high
                    // priority.
                    DateTime expiry = DateTime.Now.AddMinutes(60);
                    // Cache.Add does not overwrite an existing entry, so if another request cached
                    // a dictionary first, the local one serves only this call.
                    if (HttpContext.Current.Cache["ZALNELIX_SiteMap_TabsPortalAlias_Cache"] == null)
                    {
                        HttpContext.Current.Cache.Add("ZALNELIX_SiteMap_TabsPortalAlias_Cache", TabsAlias, null, expiry, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
                    }
                    if (TabsAlias.ContainsKey(key))
                    {
                        return TabsAlias[key];
                    }
                }

            }
            else
            {
                aliasReader = DataProvider.Instance().ZalneLix_SiteMap_GetDomainAliasByTabs();
                aliasTable = Globals.ConvertDataReaderToDataTable(aliasReader);
                foreach (DataRow drow in aliasTable.Rows)
                {
                    if (!TabsAlias.ContainsKey(drow["TabID"].ToString()))
                    {
                        TabsAlias.Add(drow["TabID"].ToString(), drow["DomainAlias"].ToString());
                    }
                }
                DateTime expiry = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache["ZALNELIX_SiteMap_TabsPortalAlias_Cache"] == null)
                {
                    HttpContext.Current.Cache.Add("ZALNELIX_SiteMap_TabsPortalAlias_Cache", TabsAlias, null, expiry, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
                }
                if (TabsAlias.ContainsKey(key))
                {
                    return TabsAlias[key];
                }
            }
            return "";
        }

        /// <summary>
        /// Example: for a request to example.com/page.aspx?tabid=55, the result is the URL-derived
        /// alias "example.com" unless tab 55 has a cached domain alias. In that case the lowercased
        /// tab alias is returned instead.
        /// </summary>
        public static string ReturnProperAlias(HttpRequest request)
        {
            string thePortalAlias = request.Url.AbsoluteUri;
            int tabId = -1;
            // A missing or non-numeric tabid becomes DNN's Null.NullInteger (-1), which the test
            // below treats as no tab.
            if (!Int32.TryParse(request.QueryString["tabid"], out tabId))
            {
                tabId = Null.NullInteger;
            }
            string alias = UtilsConfig.ReturnAliasFromUrl(thePortalAlias, request.Url.Scheme, true);
            if (tabId != -1)
            {
                // Only the tab alias is lowercased; the URL-derived alias keeps the request's
                // casing.
                string aliasByTabModule = ReturnPortalAliasByTabId(tabId).ToLower();
                if (!string.IsNullOrEmpty(aliasByTabModule))
                {
                    alias = aliasByTabModule;
                }
            }
            return alias;
        }

    }
}
