/*
 * Builds the sitemap url entries for Active Forums topics in one portal. It reads the page
 * extension from a per-portal XML settings file when that file exists. It may load a type named
 * SEOPlugin from a DLL in bin. It then walks the topic rows from the data provider and keeps those
 * whose tab exists and passes Utils.CheckTabRoles. Each address is built with NavigateURL, or with
 * a Default.aspx fallback, and the plugin may rewrite it before one url element is appended per
 * topic. The returned text holds only url elements, with no XML header and no urlset wrapper, so
 * the caller has to wrap it.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using System.Text;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Tabs;
using ZalneLix.SEO.SiteMap.Config;


namespace ZalneLix.SEO.SiteMap.Utils.Vendors
{
    /// <summary>
    /// Has only static members and keeps no state between calls.
    /// </summary>
    class ActiveForumsSiteMapGen
    {
        
         private static string returnPortalSettingsFileName(int portalId)
        {
            // Per-portal settings path under the application root; for portal 3 it ends in
            // Config\portal_settings_3.xml.
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }
        /// <summary>
        /// The passed object only supplies the target type for XmlSerializer; the caller receives a
        /// new instance and must cast it.
        /// </summary>
        private static object deserialize(string file, object o)
        {
            XmlSerializer deserializer = new XmlSerializer(o.GetType());
            StreamReader reader = File.OpenText(file);
            o = deserializer.Deserialize(reader);
            reader.Close();
            return o;
        }

        public static string GetSiteMapActive(int portalId, string hostName, string portalAliasId, string frequency, string priority)
        {

            string filename = returnPortalSettingsFileName(portalId);
            // Page extension handed to the plugin; it stays .aspx when the portal has no settings
            // file.
            string ext = ".aspx";
            if (File.Exists(filename))
            {
                PortalConfiguration p = new PortalConfiguration();
                p = (PortalConfiguration)deserialize(filename, p);
                ext = p.PageExtension;
            }


            StringBuilder s = new StringBuilder();
            Assembly assembly;
            // t stays null when the plugin DLL is absent or holds no type named SEOPlugin, and
            // addresses are then written without conversion.
            Type t = null;
            string appPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\bin\\ZalneLix.ActiveForum.SEOUP.Plugin.dll";
            if (File.Exists(appPath))
            {
                assembly = Assembly.LoadFrom(appPath);
                Type[] types = assembly.GetTypes();

                foreach (Type type in types)
                {
                    // Matches the simple type name only, so the first SEOPlugin found in any
                    // namespace is taken.
                    if (type.Name.Equals("SEOPlugin"))
                    {
                        t = type;
                    }
                    if (t != null)
                    {
                        break;
                    }
                }
            }
            string result;

            TabController tabController = new TabController();
            // The reader is copied into a DataTable, and the using block disposes the reader once
            // the loop and return have run.
            using (IDataReader dr = Data.DataProvider.Instance().ZalneLix_SiteMap_GetActiveForumsTopics(portalId))
            {
                DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dr);
                foreach (DataRow rowData in dt.Rows)
                {
                    var tabInfo = tabController.GetTab(Convert.ToInt32(rowData["TabID"]), portalId, false);
                    // GetTab can return null for a TabID with no tab; such a topic is skipped.
                    if (tabInfo != null && Utils.CheckTabRoles(tabInfo.TabPermissions))
                    {
                        try
                        {
                            // If NavigateURL throws, the catch builds a plain address instead. For
                            // hostName H, TabID 5, ForumId 2 and TopicId 9 it gives H +
                            // Default.aspx?tabid=5&afv=topic&aff=2&aft=9.
                            result = DotNetNuke.Common.Globals.NavigateURL(Convert.ToInt32(rowData["TabID"]), "", "aff=" + rowData["ForumId"], "afv=topic", "aft=" + rowData["TopicId"]);
                        }
                        catch
                        {
                            result = hostName + string.Format("Default.aspx?tabid={0}&afv=topic&aff={1}&aft={2}", Convert.ToInt32(rowData["TabID"]), rowData["ForumId"], rowData["TopicId"]);
                        }
                        if (t != null)
                        {
                            MethodInfo p = t.GetMethod("ParseUrl42x");
                            Object obj = Activator.CreateInstance(t);
                            string parsedUrl = "";
                            // Invoke writes out and ref values back into this array, so the
                            // converted address is read from args[1], not from parsedUrl.
                            Object[] args = { result, parsedUrl, ext, "-", true };
                            // A false return leaves result as built above; the plugin method is
                            // looked up and a new plugin instance made for every topic.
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
                        // Escape turns & and < into entities, so query strings such as &afv=topic
                        // stay valid XML.
                        s.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(result)));
                        // lastmod is the day of generation, not the topic's change date; the 0#
                        // format pads month 3 to 03 and day 7 to 07.
                        s.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                        s.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                        s.AppendLine(string.Format("<priority>{0}</priority>", priority));

                        s.AppendLine("</url>");
                    }
                }


                // Returns an empty string when no topic passes the tab checks.
                return s.ToString();
            }
        }
    }
}
