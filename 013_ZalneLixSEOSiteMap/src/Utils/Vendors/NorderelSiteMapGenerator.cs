/*
 * Builds sitemap <url> entries for a store's products and categories in one portal, returning one
 * string, or "" when the store DLL is missing. The page extension comes from the per-portal
 * settings file, and an optional SEOPlugin type supplies ParseUrl42x for rewriting URLs. The
 * store's AdminUtils type is reached by reflection to build each product URL, using an argument
 * list chosen by the store assembly's version. Products are written once each while their category
 * ids are collected. Categories then come from the provider's stored URLs and from Default.aspx
 * query URLs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Xml.Serialization;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Data;
using System.Reflection;
using System.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using System.Text.RegularExpressions;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Common;
using DotNetNuke;
using DotNetNuke.Entities.Modules;
using System.Linq;
using System.Text;


namespace ZalneLix.SEO.SiteMap.Utils.Vendors
{
    /// <summary>
    /// Static methods only and no fields; every call rereads the settings file and reloads both
    /// assemblies.
    /// </summary>
    class NorderelSiteMapGenerator
    {
       
        /// <summary>
        /// Same settings path as the article generator; portal 0 gives
        /// ...\Config\portal_settings_0.xml.
        /// </summary>
        private static string returnPortalSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }
        /// <summary>
        /// Returns a new instance of o's runtime type read from the XML file; o only selects the
        /// type and its own values are replaced.
        /// </summary>
        private static object deserialize(string file, object o)
        {
            System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(o.GetType());       
            StreamReader reader = File.OpenText(file);
            o = deserializer.Deserialize(reader);
            reader.Close();

            return o;
        }
        public static string GetSiteMapNorderelProducts(int portalId,string hostName,string portalAliasId,string frequency,string priority, bool includeOnlyActiveProducts)
        {            
            
            string configFile = returnPortalSettingsFileName(portalId);
            // Falls back to .aspx when the portal has no settings file.
            string pageExtension = ".aspx";
            if (File.Exists(configFile))
            {
                PortalConfiguration pc = new PortalConfiguration();
                pc = (PortalConfiguration)deserialize(configFile, pc);
                pageExtension = pc.PageExtension;
               
            }
            StringBuilder siteMapAux = new StringBuilder();

            Assembly assemblySeoPlugin;
            Type seoType = null;

            // The plugin is optional; with seoType null, product URLs are written as the store
            // returns them and category handling takes the no-plugin paths.
            string seoPluginDllPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\bin\\ZalneLix.Norderel.SEOUP.Plugin.dll";
            if (File.Exists(seoPluginDllPath))
            {

                assemblySeoPlugin = Assembly.LoadFrom(seoPluginDllPath);
                Type[] typesSeoPlugin = assemblySeoPlugin.GetTypes();

                // Takes the first type whose simple name is SEOPlugin; the break ends the scan
                // once one is found.
                foreach (Type t in typesSeoPlugin)
                {
                    if (t.Name.Equals("SEOPlugin"))
                    {
                        seoType = t;
                    }
                    if (seoType != null)
                        break;
                }

            }

            // The locale count chooses the URL shape below: zero or one locale gives
            // single-language URLs, more gives one entry per locale.
            var locales = DotNetNuke.Services.Localization.LocaleController.Instance.GetLocales(portalId);
           
            string dllPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\bin\\NordeRelStore.dll";            
            // Without the store DLL nothing is generated, and the method returns "".
            if (File.Exists(dllPath))
            {
                Assembly assembly = System.Reflection.Assembly.LoadFrom(dllPath);
                // The store's assembly version picks the ViewProductURL argument list below,
                // because the lists differ in length between branches.
                Version version = assembly.GetName().Version;

                Type norderelType = null;
               
                Type[] types = assembly.GetTypes();

                foreach (Type t in types)
                {                    
                    // Finds the first type named AdminUtils; without it no product or category
                    // entries are produced and the empty builder text is returned.
                    if (t.Name.Equals("AdminUtils"))
                    {
                        norderelType = t;
                    }
                    if (norderelType != null)
                        break;
                }

                // Both strings start with ';' and each id added is followed by ';', so testing for
                // ";id;" cannot match part of another id: with pids ";12;" the test for 1 looks
                // for ";1;" and fails.
                string categoriesStr = ";";
                string pidsStr = ";";
                if (norderelType != null)
                {
                 
                    // DBNull is passed when inactive products are wanted too, 1 when only active
                    // ones are wanted.
                    object activeOnly = DBNull.Value;
                    if (includeOnlyActiveProducts)
                        activeOnly = 1;

                    IDataReader reader = DataProvider.Instance().ZalneLix_SiteMap_NorderelGetAllProducts(portalId, activeOnly);
                    var table = Globals.ConvertDataReaderToDataTable(reader);
                    foreach (DataRow dr in table.Rows)
                    {
                        // A product in several categories gives several rows; every category id is
                        // collected, but only the product's first row builds a URL, using that
                        // row's category.
                        int pid = Convert.ToInt32(dr["ProductID"].ToString());
                        int cid = Convert.ToInt32(dr["CategoryID"]);

                        if (!categoriesStr.Contains(";" + cid + ";"))
                            categoriesStr += cid + ";";

                        if (!pidsStr.Contains(";" + pid + ";"))
                        {
                            pidsStr += pid + ";";

                            string myPlUrl;
                            // Each branch calls the non-public static ViewProductURL with the same
                            // core values: product id, parent tab 0, three false display flags,
                            // "&CategoryID=" plus the category, empty suffix and instance -1. 5.3
                            // passes 8 arguments and 5.9 adds three for 11. 6.0, and 6.1 with
                            // MajorRevision 0 and Build below 4, insert portalId second for 12.
                            // 6.1 with Build 4 or higher and 6.2 to 6.3 pass 14. Later majors
                            // follow below.
                            if (version.Major == 5 & version.Minor == 3)
                                myPlUrl = (string)norderelType.InvokeMember("ViewProductURL", BindingFlags.InvokeMethod
                                        | BindingFlags.Static | BindingFlags.NonPublic, null,
                                        norderelType, new object[] {
						                            pid,		//  ProductID
						                            0,		    // ParentTabID  
						                            false,		// ShowMetaInfo
						                            false,      // ShowSearchBox
                                                    false,      // ShowCategoriesBox
						                            "&CategoryID=" + cid, // VirtualCategoryPath 
						                            "",			// SefUrlSuffix
                                                    -1          // p_instanceId
					                        });
                            else if (version.Major == 5 & version.Minor == 9)
                                myPlUrl = (string)norderelType.InvokeMember("ViewProductURL", BindingFlags.InvokeMethod
                                        | BindingFlags.Static | BindingFlags.NonPublic, null,
                                        norderelType, new object[] {
						                            pid,		//  ProductID
						                            0,		    // ParentTabID  
						                            false,		// ShowMetaInfo
						                            false,      // ShowSearchBox
                                                    false,      // ShowCategoriesBox
						                            "&CategoryID=" + cid, // VirtualCategoryPath 
						                            "",			// SefUrlSuffix
                                                    -1,         // p_instanceId
                                                    false,      // p_IsWishList
                                                    -1,         //DealerManufacturerId
                                                    true        // 5.9 UseFriendlyURLs
					                        });
                            else if ((version.Major == 6 & version.Minor == 0) || (version.Major == 6 & version.Minor == 1 & version.MajorRevision == 0 & version.Build < 4))
                                myPlUrl = (string)norderelType.InvokeMember("ViewProductURL", BindingFlags.InvokeMethod
                                        | BindingFlags.Static | BindingFlags.NonPublic, null,
                                        norderelType, new object[] {
						                            pid,		//  ProductID
                                                    portalId,
						                            0,		    // ParentTabID  
						                            false,		// ShowMetaInfo
						                            false,      // ShowSearchBox
                                                    false,      // ShowCategoriesBox
						                            "&CategoryID=" + cid, // VirtualCategoryPath 
						                            "",			// SefUrlSuffix
                                                    -1,         // p_instanceId
                                                    false,      // p_IsWishList
                                                    -1,         //DealerManufacturerId
                                                    true        // 5.9 UseFriendlyURLs
					                        });
                            else if ((version.Major == 6 & version.Minor == 1 & version.Build >= 4))
                                myPlUrl = (string)norderelType.InvokeMember("ViewProductURL", BindingFlags.InvokeMethod
                                        | BindingFlags.Static | BindingFlags.NonPublic, null,
                                        norderelType, new object[] {
						                            pid,		//  ProductID
                                                    portalId,
						                            0,		    // ParentTabID  
						                            false,		// ShowMetaInfo
						                            false,      // ShowSearchBox
                                                    false,      // ShowCategoriesBox
						                            "&CategoryID=" + cid, // VirtualCategoryPath 
						                            "",			// SefUrlSuffix
                                                    -1,         // p_instanceId
                                                    false,      // p_IsWishList
                                                    -1,         //DealerManufacturerId
                                                    true,        // 5.9 UseFriendlyURLs
                                                    "",
                                                    false
					                        });
                            else if ((version.Major == 6 & version.Minor >= 2 & version.Minor < 4))
                                myPlUrl = (string)norderelType.InvokeMember("ViewProductURL", BindingFlags.InvokeMethod
                                        | BindingFlags.Static | BindingFlags.NonPublic, null,
                                        norderelType, new object[] {
						                                pid,		//  ProductID
                                                        portalId,
						                                0,		    // ParentTabID  
						                                false,		// ShowMetaInfo
						                                false,      // ShowSearchBox
                                                        false,      // ShowCategoriesBox
						                                "&CategoryID=" + cid, // VirtualCategoryPath 
						                                "",			// SefUrlSuffix
                                                        -1,         // p_instanceId
                                                        false,      // p_IsWishList
                                                        -1,         //DealerManufacturerId
                                                        true,        // 5.9 UseFriendlyURLs
                                                        "",
                                                        false
					                            });
                            else if (version.Major == 6 & version.Minor >= 4)
                            {
                                norderelType.GetMethods();

                                // Major 6 from minor 4 on adds a final -1, giving 15 arguments;
                                // InvokeMember picks the overload from these runtime argument
                                // types, so each literal's type must fit the store's signature.
                                myPlUrl = (string)norderelType.InvokeMember("ViewProductURL", BindingFlags.InvokeMethod
                                        | BindingFlags.Static | BindingFlags.NonPublic, null,
                                        norderelType, new object[] {
                                                        pid,		//  ProductID
                                                        portalId,
                                                        0,		    // ParentTabID  
                                                        false,		// ShowMetaInfo
                                                        false,      // ShowSearchBox
                                                        false,      // ShowCategoriesBox
                                                        "&CategoryID=" + cid, // VirtualCategoryPath 
                                                        "",			// SefUrlSuffix
                                                        -1,         // p_instanceId
                                                        false,      // p_IsWishList
                                                        -1,         //DealerManufacturerId
                                                        true,        // 5.9 UseFriendlyURLs
                                                        "",
                                                        false,
                                                        -1
						                        });
                            }
                            else if (version.Major == 7)
                            {
                                norderelType.GetMethods();

                                // Major 7 uses the same 15-argument list. Any other version, such
                                // as a 5.x other than 5.3 and 5.9, falls through to the 9-argument
                                // list.
                                myPlUrl = (string)norderelType.InvokeMember("ViewProductURL", BindingFlags.InvokeMethod
                                        | BindingFlags.Static | BindingFlags.NonPublic, null,
                                        norderelType, new object[] {
                                                        pid,		//  ProductID
                                                        portalId,
                                                        0,		    // ParentTabID  
                                                        false,		// ShowMetaInfo
                                                        false,      // ShowSearchBox
                                                        false,      // ShowCategoriesBox
                                                        "&CategoryID=" + cid, // VirtualCategoryPath 
                                                        "",			// SefUrlSuffix
                                                        -1,         // p_instanceId
                                                        false,      // p_IsWishList
                                                        -1,         //DealerManufacturerId
                                                        true,        // 5.9 UseFriendlyURLs
                                                        "",
                                                        false,
                                                        -1
						                        });
                            }
                            else 
                                myPlUrl = (string)norderelType.InvokeMember("ViewProductURL", BindingFlags.InvokeMethod
                                        | BindingFlags.Static | BindingFlags.NonPublic, null,
                                        norderelType, new object[] {
						                            pid,		//  ProductID
						                            0,		    // ParentTabID  
						                            false,		// ShowMetaInfo
						                            false,      // ShowSearchBox
                                                    false,      // ShowCategoriesBox
						                            "&CategoryID=" + cid, // VirtualCategoryPath 
						                            "",			// SefUrlSuffix
                                                    -1,         // p_instanceId
                                                    false       // p_IsWishList
					                        });

                            // With the plugin, single-locale portals prefer a stored SEO URL for
                            // the product, while multi-locale portals build a language path for
                            // each locale.
                            if (seoType != null)
                            {
                                if (locales.Count <= 1)
                                {
                                    string sefProductUrl = DataProvider.Instance().ZalneLix_SiteMap_NorderelGetProductUrl(pid);

                                    if (!string.IsNullOrEmpty(sefProductUrl))
                                    {
                                        myPlUrl = sefProductUrl;
                                        if (!myPlUrl.Contains("http://"))
                                            myPlUrl = "http://" + myPlUrl;
                                    }
                                    else
                                    {
                                        MethodInfo methodParseURL42x = seoType.GetMethod("ParseUrl42x");
                                        object seoInstance = Activator.CreateInstance(seoType);
                                        string parsedUrl = "";

                                        // ParseUrl42x returns the rewritten URL through slot 1,
                                        // the by-ref parsedUrl argument. So the result must be read
                                        // from the array after Invoke, not from the local string.
                                        object[] methodParseURL42xParms = new object[5];
                                        methodParseURL42xParms[0] = myPlUrl;
                                        methodParseURL42xParms[1] = parsedUrl;
                                        // Slot 2 carries the portal's page extension, slot 3 the
                                        // separator "-" and slot 4 the flag true, the same values
                                        // as every other ParseUrl42x call here.
                                        methodParseURL42xParms[2] = pageExtension;
                                        methodParseURL42xParms[3] = "-";
                                        methodParseURL42xParms[4] = true;

                                        bool pluginFound = (bool)methodParseURL42x.Invoke(seoInstance, methodParseURL42xParms);

                                        if (pluginFound)
                                        {

                                            myPlUrl = methodParseURL42xParms[1].ToString();

                                            if (!myPlUrl.Contains("http://"))
                                                myPlUrl = "http://" + myPlUrl;
                                        }
                                    }

                                    // If the plugin finds no match, the raw store URL is written,
                                    // escaped for the <loc> XML.
                                    if (!string.IsNullOrEmpty(myPlUrl))
                                    {
                                        // Escaping turns '&' into "&amp;", so
                                        // "...TabId=5&CategoryID=2" becomes
                                        // "...TabId=5&amp;CategoryID=2" and the <loc> element
                                        // stays well-formed XML.
                                        myPlUrl = System.Security.SecurityElement.Escape(myPlUrl);

                                        siteMapAux.AppendLine("<url>");
                                        siteMapAux.AppendLine(string.Format("<loc>{0}</loc>", myPlUrl));
                                        // Today's local date as year-month-day; the "0#" format
                                        // pads month 3 and day 5 to 03 and 05.
                                        siteMapAux.AppendLine(string.Format("<lastmod>{0}</lastmod>",
                                          DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" +
                                        DateTime.Now.Day.ToString("0#")));
                                        siteMapAux.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                                        siteMapAux.AppendLine(string.Format("<priority>{0}</priority>", priority));
                                        siteMapAux.AppendLine("</url>");
                                    }


                                }
                                else
                                {
                                    // url keeps the store URL, so each locale starts from the same
                                    // base rather than from the previous locale's rewrite.
                                    var url = myPlUrl;
                                    foreach (var locale in locales)
                                    {
                                        myPlUrl = url;
                                        // removes default from url
                                        myPlUrl = Regex.Replace(myPlUrl, "Default.aspx", "", RegexOptions.IgnoreCase);
                                        var language = "Language/{0}/";
                                        language = string.Format(language, locale.Key);
                                        myPlUrl = myPlUrl + language + "Default.aspx";
                                        // A new plugin instance and argument array are made for
                                        // each locale; slot 1 again returns the rewritten URL.
                                        MethodInfo methodParseURL42x = seoType.GetMethod("ParseUrl42x");
                                        object seoInstance = Activator.CreateInstance(seoType);
                                        string parsedUrl = "";
                                        object[] methodParseURL42xParms;

                                        methodParseURL42xParms = new object[5];
                                        methodParseURL42xParms[0] = myPlUrl;
                                        methodParseURL42xParms[1] = parsedUrl;
                                        methodParseURL42xParms[2] = pageExtension;
                                        methodParseURL42xParms[3] = "-";
                                        methodParseURL42xParms[4] = true;
                                        bool pluginFound = (bool)methodParseURL42x.Invoke(seoInstance, methodParseURL42xParms);

                                        if (pluginFound)
                                        {
                                            myPlUrl = methodParseURL42xParms[1].ToString();

                                            if (!myPlUrl.Contains("http://"))
                                                myPlUrl = "http://" + myPlUrl;
                                        }
                                        // Each locale that yields a URL writes its own <url>
                                        // entry, so one product can appear once per locale.
                                        if (!string.IsNullOrEmpty(myPlUrl))
                                        {
                                            myPlUrl = System.Security.SecurityElement.Escape(myPlUrl);
                                            siteMapAux.AppendLine("<url>");
                                            siteMapAux.AppendLine(string.Format("<loc>{0}</loc>", myPlUrl));
                                            siteMapAux.AppendLine(string.Format("<lastmod>{0}</lastmod>",
                                                                                DateTime.Now.Year + "-" +
                                                                                DateTime.Now.Month.ToString("0#") + "-" +
                                                                                DateTime.Now.Day.ToString("0#")));
                                            siteMapAux.AppendLine(string.Format("<changefreq>{0}</changefreq>",
                                                                                frequency));
                                            siteMapAux.AppendLine(string.Format("<priority>{0}</priority>", priority));
                                            siteMapAux.AppendLine("</url>");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without the plugin, the store URL is escaped and written
                                // directly, with no locale handling.
                                if (!string.IsNullOrEmpty(myPlUrl))
                                {
                                    myPlUrl = System.Security.SecurityElement.Escape(myPlUrl);
                                    siteMapAux.AppendLine("<url>");
                                    siteMapAux.AppendLine(string.Format("<loc>{0}</loc>", myPlUrl));
                                    siteMapAux.AppendLine(string.Format("<lastmod>{0}</lastmod>",
                                      DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" +
                                    DateTime.Now.Day.ToString("0#")));
                                    siteMapAux.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                                    siteMapAux.AppendLine(string.Format("<priority>{0}</priority>", priority));
                                    siteMapAux.AppendLine("</url>");
                                }
                            }
                        }
                    }
                    // Splitting drops the empty pieces from the leading and trailing separators:
                    // ";4;9;" gives "4" and "9".
                    string[] catArray = categoriesStr.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                    PortalController pc = new PortalController();
                    // The portal supplies the home tab id and culture code used by the fallback
                    // category URLs below.
                    PortalInfo pi = pc.GetPortal(portalId);

                    // Keys are category id and locale joined by "::" and lower-cased, such as
                    // "4::en-us"; a key already present here means that category and locale
                    // already have an entry, and the fallback loop skips them.
                    Dictionary<string, string> dicUrlPaths = new Dictionary<string, string>();
                    if (seoType != null)
                    {

                        // With the plugin, every category row from the provider is written once
                        // per category and locale pair using its stored Url, not only categories
                        // that hold listed products.
                        IDataReader readerCategories = DataProvider.Instance().ZalneLix_SiteMap_NorderelGetCategories();
                        var tableCategories = Globals.ConvertDataReaderToDataTable(readerCategories);

                        string hostUrl = hostName;
                        // Drops a trailing slash so that a stored Url beginning with '/' joins
                        // without a double slash: "host/" plus "/shop/c.aspx" gives
                        // "host/shop/c.aspx".
                        if (hostUrl.EndsWith("/"))
                            hostUrl = hostUrl.Substring(0, hostUrl.LastIndexOf("/"));
                      

                        foreach (DataRow drCat in tableCategories.Rows)
                        {
                            string keyCat = drCat["CategoryId"] + "::" + drCat["Locale"];
                            keyCat = keyCat.ToLower();
                            if (!dicUrlPaths.ContainsKey(keyCat))
                            {
                                dicUrlPaths.Add(keyCat, drCat["Url"].ToString());                                
                                string categoryUrl = hostUrl + drCat["Url"];
                                if (!categoryUrl.Contains("http://"))
                                    categoryUrl = "http://" + categoryUrl;

                                siteMapAux.AppendLine("<url>");
                                siteMapAux.AppendLine(string.Format("<loc>{0}</loc>", categoryUrl));
                                siteMapAux.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                                siteMapAux.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                                siteMapAux.AppendLine(string.Format("<priority>{0}</priority>", priority));
                                siteMapAux.AppendLine("</url>");
                            }
                        }
                    }


                    // add urls to categories

                    foreach (var cat in catArray)
                    {
                        // Single-locale portals look up the key built from the portal's own
                        // culture code, matching the lower-cased keys filled above.
                        if (locales.Count <= 1)
                        {
                            string key = cat + "::" + pi.CultureCode;
                            key = key.ToLower();
                            if (!dicUrlPaths.ContainsKey(key))
                            {
                                // Fallback URL is the home tab with the category as a query, for
                                // example "host/Default.aspx?TabId=21&CategoryID=4"; hostName
                                // needs a trailing '/' for this join to form a path.
                                string uc = hostName + string.Format("Default.aspx?TabId={0}&CategoryID={1}", pi.HomeTabId, cat);

                                if (!uc.Contains("http://"))
                                    uc = "http://" + uc;

                                if (!string.IsNullOrEmpty(uc))
                                {

                                    if (seoType != null)
                                    {
                                        // optional passing of PageExtension parameter
                                        MethodInfo methodParseURL42x = seoType.GetMethod("ParseUrl42x");
                                        object seoInstance = Activator.CreateInstance(seoType);
                                        string parsedUrl = "";



                                        object[] methodParseURL42xParms = new object[5];
                                        methodParseURL42xParms[0] = uc;
                                        methodParseURL42xParms[1] = parsedUrl;
                                        methodParseURL42xParms[2] = pageExtension;
                                        methodParseURL42xParms[3] = "-";
                                        methodParseURL42xParms[4] = true;
                                        bool pluginFound = (bool)methodParseURL42x.Invoke(seoInstance, methodParseURL42xParms);
                                        if (pluginFound)
                                        {
                                        }
                                        // optional passing of PageExtension parameter

                                    }
                                    else
                                    {
                                        // Without the plugin, the fallback URL is escaped and
                                        // written here.
                                        uc = System.Security.SecurityElement.Escape(uc);

                                        siteMapAux.AppendLine("<url>");
                                        siteMapAux.AppendLine(string.Format("<loc>{0}</loc>", uc));
                                        siteMapAux.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                                        siteMapAux.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                                        siteMapAux.AppendLine(string.Format("<priority>{0}</priority>", priority));
                                        siteMapAux.AppendLine("</url>");
                                    }
                                    // catArray holds each category id once, since categoriesStr
                                    // was deduplicated, so this Add meets no duplicate key.
                                    dicUrlPaths.Add(cat, uc);
                                }
                            }
                        }
                        else
                        {
                            // Multi-locale portals get one fallback entry for each locale that has
                            // no stored category URL yet.
                            foreach (var loc in locales)
                            {
                                string key = cat + "::" + loc.Key;
                                key = key.ToLower();
                                if (!dicUrlPaths.ContainsKey(key))
                                {
                                    // Adds the locale as a query value, e.g.
                                    // "host/Default.aspx?TabId=21&CategoryID=4&language=fr-FR".
                                    string uc = hostName + string.Format("Default.aspx?TabId={0}&CategoryID={1}&language={2}", pi.HomeTabId, cat, loc.Key);
                                    if (!uc.Contains("http://"))
                                        uc = "http://" + uc;

                                    if (!string.IsNullOrEmpty(uc))
                                    {

                                        if (seoType != null)
                                        {
                                            // optional passing of PageExtension parameter
                                            MethodInfo methodParseURL42x = seoType.GetMethod("ParseUrl42x");
                                            object seoInstance = Activator.CreateInstance(seoType);
                                            string parsedUrl = "";
                                            object[] methodParseURL42xParms;


                                            methodParseURL42xParms = new object[5];
                                            methodParseURL42xParms[0] = uc;
                                            methodParseURL42xParms[1] = parsedUrl;
                                            methodParseURL42xParms[2] = pageExtension;
                                            methodParseURL42xParms[3] = "-";
                                            methodParseURL42xParms[4] = true;
                                            bool pluginFound = (bool)methodParseURL42x.Invoke(seoInstance, methodParseURL42xParms);
                                            if (pluginFound)
                                            {
                                                uc = methodParseURL42xParms[1].ToString();
                                                if (!uc.Contains("http://"))
                                                    uc = "http://" + uc;
                                            }
                                            // optional passing of PageExtension parameter
                                        }
                                        // In this multi-locale path the URL is escaped and written
                                        // whether or not the plugin ran or matched.
                                        uc = System.Security.SecurityElement.Escape(uc);

                                        siteMapAux.AppendLine("<url>");
                                        siteMapAux.AppendLine(string.Format("<loc>{0}</loc>", uc));
                                        siteMapAux.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                                        siteMapAux.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                                        siteMapAux.AppendLine(string.Format("<priority>{0}</priority>", priority));
                                        siteMapAux.AppendLine("</url>");

                                        // Each category and locale pair is reached only once in
                                        // these loops, and the lookups above use lower-cased keys,
                                        // so this Add meets no duplicate key.
                                        dicUrlPaths.Add(cat + "::" + loc.Key, uc);
                                    }

                                }
                            }
                        }
                    }
                }
                // Concatenated product and category entries; empty when no row produced a URL.
                return siteMapAux.ToString();
            }
            // Reached only when the store DLL is not in bin.
            return "";
        }
        
    }
}
