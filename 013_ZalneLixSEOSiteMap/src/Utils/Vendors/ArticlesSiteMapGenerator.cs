/*
 * Builds the sitemap url entries for articles of the News Articles module in a portal, reaching
 * that module and an optional SEO plugin only through reflection on DLLs in bin. It first takes
 * the page extension from the per-portal settings file. It creates one ArticleController and asks
 * it for the article list of each non-deleted module from Utils.GetNewsArticlesModulesId. Modules
 * whose tab is missing or fails Utils.CheckTabRoles are skipped. Every item with an ArticleID
 * property becomes a Default.aspx article address; on friendly-url hosts that address is rewritten
 * by Utils.ReplaceAppPath, the plugin may convert it further, and it is appended as one url
 * element. The result carries no header or wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Host;
using System.IO;
using System.Reflection;
using System.Text;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using System.Xml.Serialization;
using ZalneLix.SEO.SiteMap.Config;
using System.Web;

namespace ZalneLix.SEO.SiteMap.Utils.Vendors
{
    /// <summary>
    /// Has only static members; the one shared state is the ShorternStringSM entry in the ASP.NET
    /// cache.
    /// </summary>
    class ArticlesSiteMapGenerator
    {
        /// <summary>
        /// Same settings path as the other vendor generators: for portal 3 it ends in
        /// Config\portal_settings_3.xml.
        /// </summary>
        private static string returnPortalSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }

        /// <summary>
        /// The passed object only supplies the target type; the deserialized new instance is
        /// returned and must be cast by the caller.
        /// </summary>
        private static object deserialize(string file, object o)
        {
            XmlSerializer deserializer = new XmlSerializer(o.GetType());
            StreamReader reader = File.OpenText(file);
            o = deserializer.Deserialize(reader);
            reader.Close();
            return o;
        }

        /// <summary>
        /// Example: title " Hello, World! " with ".aspx" is trimmed and filtered to "Hello World",
        /// then dashed to "Hello-World.aspx".
        /// </summary>
        private static string formatTitle(string pTitle, string pageExtension)
        {
            return (onlyAlphaNumericChars(pTitle) + pageExtension);
        }

        /// <summary>
        /// Keeps only ASCII letters, digits and spaces after trimming, and then turns each
        /// remaining space into a dash, so "a  b" becomes "a--b". A blank title gives an empty
        /// string, and a null title throws at Trim.
        /// </summary>
        private static string onlyAlphaNumericChars(string origString)
        {
            int i;
            string s = string.Empty;

            origString = origString.Trim();
            int iLen = origString.Length;
            for (i = 0; i < iLen; i++)
            {
                string char1 = origString[i].ToString();
                if (isAlphaNumeric(char1))
                {
                    s += char1;
                }
            }

            return s.Replace(" ", "-");
        }
        /// <summary>
        /// The pattern matches any character outside letters, digits and space, so the negation is
        /// true only for text made wholly of those characters; an empty string also returns true.
        /// </summary>
        private static bool isAlphaNumeric(string strToCheck)
        {
            Regex objAlphaNumericPattern = new Regex("[^a-zA-Z0-9 ]");

            return !objAlphaNumericPattern.IsMatch(strToCheck);

        }
        public static string GetSiteMapArticles(int portalId, string hostName, string portalAliasId, string frequency, string priority)
        {
            string result;

            string filename = returnPortalSettingsFileName(portalId);
            string ext = ".aspx";
            if (File.Exists(filename))
            {
                PortalConfiguration p = new PortalConfiguration();
                p = (PortalConfiguration)deserialize(filename, p);
                ext = p.PageExtension;
            }


            StringBuilder s = new StringBuilder();
            //add the articles
            string appPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\bin\\Ventrian.NewsArticles.dll";
            if (File.Exists(appPath))
            {
                Type t = null;
                Assembly assembly = Assembly.LoadFrom(appPath);
                Type[] types = assembly.GetTypes();

                foreach (Type type in types)
                {
                    if (type.Name.Equals("ArticleController"))
                    {
                        t = type;
                    }
                    if (t != null)
                    {
                        break;
                    }
                }

                // Without an ArticleController type no entries are produced; from here on,
                // reflection errors are not caught in this method and reach the caller.
                if (t != null)
                {
                    #region new update
                    // A single controller instance serves every module; it needs a public
                    // parameterless constructor, or Activator throws.
                    Object articleController = Activator.CreateInstance(t);

                    Type tplug = null;

                    // The plugin is optional; when it is absent, tplug stays null and the
                    // addresses are emitted as built.
                    string appPath4Plugin = DotNetNuke.Common.Globals.ApplicationMapPath + "\\bin\\ZalneLix.NewsArticles.SEOUP.Plugin.dll";
                    if (File.Exists(appPath4Plugin))
                    {
                        Assembly plugassembly = Assembly.LoadFrom(appPath4Plugin);
                        Type[] plugtypes = plugassembly.GetTypes();


                        foreach (Type type in plugtypes)
                        {
                            if (type.Name.Equals("SEOPlugin"))
                            {
                                tplug = type;
                            }
                            if (tplug != null)
                            {
                                break;
                            }
                        }
                    }
                    var modules = Utils.GetNewsArticlesModulesId(portalId);

                    TabController tabController = new TabController();

                    foreach (ModuleInfo module in modules)
                    {
                        if (!module.IsDeleted)
                        {
                            // The return is taken with as, so a result that is not IEnumerable
                            // becomes null and the module is skipped.
                            IEnumerable articleList = t.InvokeMember("GetArticleList", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, articleController, new object[] { module.ModuleID }) as IEnumerable;
                            if (articleList != null)
                            {

                                // The tab lookup comes after the article list is fetched; the
                                // whole module is skipped if its tab is missing or its roles check
                                // fails.
                                var tabInfo = tabController.GetTab(module.TabID, portalId, false);
                                if (tabInfo != null && Utils.CheckTabRoles(tabInfo.TabPermissions))
                                {

                                    foreach (var item in articleList)
                                    {
                                        // Items without an ArticleID property are skipped; the
                                        // (int) cast unboxes, so a property of another type throws
                                        // InvalidCastException.
                                        System.Reflection.PropertyInfo propInfo = item.GetType().GetProperty("ArticleID");

                                        if (!(propInfo == null))
                                        {
                                            int id = (int)propInfo.GetValue(item, null);
                                            // For hostName H, tab 12 and article 40 this gives H +
                                            // Default.aspx?tabid=12&articleType=ArticleView&articleid=40.
                                            result = hostName + string.Format("Default.aspx?tabid={0}&articleType=ArticleView&articleid={1}", module.TabID, id);
                                            if (Host.UseFriendlyUrls)
                                            {
                                                result = Utils.ReplaceAppPath(hostName, result);
                                            }
                                            if (tplug != null)
                                            {
                                                MethodInfo p = tplug.GetMethod("ParseUrl42x");
                                                Object obj = Activator.CreateInstance(tplug);
                                                string parsedUrl = "";
                                                Object[] args = { result, parsedUrl, ext, "-", true };
                                                // As in the other generators, the plugin writes its
                                                // converted address into args[1], and a false return
                                                // keeps the address built above.
                                                bool convertted = (bool)p.Invoke(obj, args);
                                                if (convertted)
                                                {
                                                    result = args[1].ToString();
                                                    if (!result.Contains("http://"))
                                                    {
                                                        result = "http://" + result;
                                                    }
                                                }
                                            }
                                            s.AppendLine("<url>");
                                            s.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(result)));
                                            // lastmod is the generation day, padded by 0# so month
                                            // 3 becomes 03.
                                            s.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                                            s.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                                            s.AppendLine(string.Format("<priority>{0}</priority>", priority));



                                            s.AppendLine("</url>");


                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }

            }

            return s.ToString();

        }

        /// <summary>
        /// Looks up a value per tab id in a dictionary kept in the ASP.NET cache under
        /// ShorternStringSM, fetching from the data provider on a miss. It needs a current HTTP
        /// request, because it reads HttpContext.Current.Cache.
        /// </summary>
        private static string getShorternId(int tabId)
        {

            Dictionary<string, string> shorternIds = new Dictionary<string, string>();

            string key = tabId.ToString();

            if (HttpContext.Current.Cache["ShorternStringSM"] != null)
            {
                shorternIds = (Dictionary<string, string>)HttpContext.Current.Cache["ShorternStringSM"];
                // The cached dictionary is changed in place, so later calls in any request see the
                // added key until the cache entry expires.
                if (!shorternIds.ContainsKey(key))
                {
                    var shorternIddb = Data.DataProvider.Instance().ZalneLix_SiteMap_NewsArticles_GetSEOShorternID(tabId);
                    shorternIds.Add(key, shorternIddb);
                }
                else
                {
                    return shorternIds[key];
                }

            }
            else
            {
                var shorternIddb = Data.DataProvider.Instance().ZalneLix_SiteMap_NewsArticles_GetSEOShorternID(tabId);

                shorternIds.Add(key, shorternIddb);
                // The entry expires at an absolute time 60 minutes from now; TimeSpan.Zero means
                // no sliding expiration.
                var dtx = DateTime.Now.AddMinutes(60);
                // Checked again before Add, since another request may have stored the entry
                // meanwhile; Cache.Add keeps an existing entry rather than replacing it.
                if (HttpContext.Current.Cache["ShorternStringSM"] == null)
                    HttpContext.Current.Cache.Add("ShorternStringSM", shorternIds, null, dtx, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
                return shorternIddb;
            }
            return "";
        }

    }
}
