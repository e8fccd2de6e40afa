/*
 * Builds the <url> entries of an XML sitemap for the articles of one portal and returns them as
 * one string, without a surrounding <urlset>. GetSiteMapCBArticles first reads the page extension
 * from a per-portal settings file when that file exists. It then looks for an optional SEOPlugin
 * type in a bin DLL and walks the portal's articles from the data provider. For each article it
 * resolves the tab, builds a friendly URL from the tab, the article id and a slug of the title,
 * and makes it absolute. When the plugin exists, its ParseUrl42x may rewrite the URL before it is
 * written.
 */
using System;
using System.Text;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Data;
using System.Web;
using System.IO;
using System.Xml.Serialization;
using System.Data;
using DotNetNuke.Entities.Tabs;
using System.Reflection;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Portals;

namespace ZalneLix.SEO.SiteMap.Utils.Vendors
{
    /// <summary>
    /// Holds only static methods and no fields, so every call reads the settings file and calls
    /// Assembly.LoadFrom again.
    /// </summary>
    class CBSiteMapGenerator
    {
        /// <summary>
        /// Path of the per-portal settings file under the application root; for portal 3 it ends in
        /// Config\portal_settings_3.xml. The caller checks that it exists before reading it.
        /// </summary>
        private static string returnPortalSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }
        /// <summary>
        /// Deserializes the file into a new object of o's runtime type; o only selects that type,
        /// and the caller must cast the returned instance.
        /// </summary>
        private static object deserialize(string file, object o)
        {
            System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(o.GetType());       
            StreamReader reader = File.OpenText(file);
            o = deserializer.Deserialize(reader);
            reader.Close();

            return o;
        }
        /// <summary>
        /// Page name for the friendly URL: title "  Hello, World! " with ".aspx" is trimmed, loses
        /// the comma and '!', becomes "Hello World", then "Hello-World.aspx".
        /// </summary>
        private static string formatTitle(string pTitle, string pageExtension)
        {
            return onlyAlphaNumericChars(pTitle) + pageExtension;
        }
        /// <summary>
        /// Trims, then keeps only ASCII letters, digits and spaces one character at a time, so
        /// accented letters vanish; each kept space becomes a hyphen, so "a  b" gives "a--b". A
        /// title of only symbols yields an empty slug.
        /// </summary>
        private static string onlyAlphaNumericChars(string origString)
        {
            int i;
            string result = string.Empty;
            string testChar;

            origString = origString.Trim();
            int origLength = origString.Length;

            for (i = 0; i < origLength; i++)
            {
                testChar = origString[i].ToString();

                if (isAlphaNumeric(testChar) == true)
                {
                    result = result + testChar;
                }
            }

            return result.Replace(" ","-");
        }
        /// <summary>
        /// Takes one character as a string and returns true when it contains nothing outside a-z,
        /// A-Z, 0-9 and space; a new Regex is built on every call.
        /// </summary>
        private static bool isAlphaNumeric(string strToCheck)
        {
            Regex objAlphaNumericPattern = new Regex("[^a-zA-Z0-9 ]");
            return !objAlphaNumericPattern.IsMatch(strToCheck);
        }
        /// <summary>
        /// Returns one &lt;url&gt; block per article whose tab is found; frequency and priority are
        /// copied verbatim into every entry.
        /// </summary>
        public static string GetSiteMapCBArticles(int portalId,string hostName,string portalAliasId,string frequency,string priority)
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
            string articleUrl;


            Assembly assemblySeoPlugin;
            Type seoType = null;

            string seoPluginDllPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\bin\\ZalneLix.CB.SEOUP.Plugin.dll";
            // Without this DLL seoType stays null, and URLs are written as FriendlyUrl and the
            // host prefix produce them.
            if (File.Exists(seoPluginDllPath))
            {

                assemblySeoPlugin = Assembly.LoadFrom(seoPluginDllPath);
                Type[] typesSeoPlugin = assemblySeoPlugin.GetTypes();

                // Matches the first type whose simple name is SEOPlugin, in any namespace; the
                // break ends the scan once it is found.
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


            IDataReader reader = DataProvider.Instance().ZalneLix_SiteMap_CB_GetArticlesByPortal(portalId);
            // The whole result is loaded into a table before the loop, which makes a further
            // provider call for each article.
            DataTable table = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(reader);
            foreach (DataRow dr in table.Rows)
            {
                int articleId = Convert.ToInt32(dr["ArticleID"]);
                // Stays -1 when the tab lookup returns no row or a null TabID.
                int tabId = -1;
                //GetTabId
                IDataReader readerTabId = DataProvider.Instance().ZalneLix_CB_Admin_FullView_GetTabId(articleId, portalId);
                DataTable tableTabId = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(readerTabId);
                if ((tableTabId.Rows.Count>0))
                {
                    if(tableTabId.Rows[0]["TabID"] != DBNull.Value)
                        tabId = Convert.ToInt32(tableTabId.Rows[0]["TabID"]);
                }

              
                if (DotNetNuke.Entities.Host.Host.UseFriendlyUrls)
                    articleUrl = DotNetNuke.Common.Globals.NavigateURL(tabId, "", new string[] { "ArticleID",articleId.ToString() });
                else
                    articleUrl = DotNetNuke.Common.Globals.NavigateURL(tabId, "", new string[] { "ArticleID=" + articleId });

                string title = dr["Title"].ToString();
                TabController objCtrl = new TabController();
                // With tabId -1, GetTab can return null, and such an article is skipped.
                TabInfo objTab = objCtrl.GetTab(tabId, portalId, false);
                if (objTab == null)
                    continue;
                // FriendlyUrl gets the tab's base URL plus an ArticleID query and the title slug;
                // e.g. article 7 titled "My Post" yields path ...&ArticleID=7 and page name
                // My-Post.aspx.
                string path = DotNetNuke.Common.Globals.ApplicationURL(objTab.TabID);

                path = path + "&ArticleID=" + articleId;
                articleUrl = DotNetNuke.Common.Globals.FriendlyUrl(objTab, path, formatTitle(title, pageExtension));


                // A relative result is made absolute with the host of the current request, so this
                // needs a live HttpContext.Current.
                if (!(articleUrl.ToLower().StartsWith("http://") || articleUrl.ToLower().StartsWith("https://")))
                    articleUrl = "http://" + System.Web.HttpContext.Current.Request.Url.Host + articleUrl;

                if (seoType != null)
                {
                    // optional passing of PageExtension parameter
                    MethodInfo methodParseURL42x = seoType.GetMethod("ParseUrl42x");
                    object seoInstance = Activator.CreateInstance(seoType);
                    string parsedUrl = "";
                    
                    
                   
                    // Slots: source URL, output URL read back after Invoke, page extension,
                    // separator "-" and the flag true.
                    object[] methodParseURL42xParms = new object[5];
                    methodParseURL42xParms[0] = articleUrl;
                    methodParseURL42xParms[1] = parsedUrl;
                    methodParseURL42xParms[2] = pageExtension;
                    methodParseURL42xParms[3] = "-";
                    methodParseURL42xParms[4] = true;
                    bool pluginFound = (bool)methodParseURL42x.Invoke(seoInstance, methodParseURL42xParms);
                    if (pluginFound)
                    {
                        articleUrl = methodParseURL42xParms[1].ToString();
                        if (!articleUrl.Contains("http://"))
                            articleUrl = "http://" + articleUrl;
                    }
                    // optional passing of PageExtension parameter

                }

                siteMapAux.AppendLine("<url>");
                // The URL is escaped for XML, so an "&" in it is written as an entity.
                siteMapAux.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(articleUrl)));
                // Today's local date as year-month-day; month 3 and day 5 are padded to 03 and 05
                // by the "0#" format.
                siteMapAux.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year+"-"+DateTime.Now.Month.ToString("0#")+"-"+DateTime.Now.Day.ToString("0#")));
                siteMapAux.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                siteMapAux.AppendLine(string.Format("<priority>{0}</priority>", priority));
                siteMapAux.AppendLine("</url>");
            }

            // Empty when the portal has no articles or none of them resolves to a tab.
            return siteMapAux.ToString();
        }
    }
}
