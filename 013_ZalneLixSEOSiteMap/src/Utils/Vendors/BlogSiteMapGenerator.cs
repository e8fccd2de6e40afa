/*
 * Builds the sitemap url entries for posts of the DotNetNuke Blog module in a portal, reaching
 * that module and an optional SEO plugin through reflection. After reading the page extension from
 * the per-portal settings file, it creates the module's EntryController and lists the portal's
 * entries with ListAllEntriesByPortal. It then takes each entry's PermaLink. With friendly urls
 * on, that link is cut back to a path and passed through Utils.GetFriendlyQueryString, the plugin
 * may then convert it, and one url element is appended per entry. Everything after the settings
 * read sits in a try whose catch swallows every exception, so a failure returns the entries built
 * so far, possibly none.
 */
using System;
using System.Collections;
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
    /// Has only static members and keeps no state between calls.
    /// </summary>
    class BlogSiteMapGenerator
    {


        public static string GetSiteMapEntries(int portalId, string hostName, string portalAliasId, string frequency, string priority)
        {
            StringBuilder s = new StringBuilder();

            

                // The settings file is read before the try, so a malformed file makes
                // XmlSerializer throw straight to the caller.
                string filename = returnPortalSettingsFileName(portalId);
                string ext = ".aspx";
                if (File.Exists(filename))
                {
                    PortalConfiguration p = new PortalConfiguration();
                    p = (PortalConfiguration)deserialize(filename, p);
                    ext = p.PageExtension;
                }
                
            try
            {
                ArrayList articlesPublishedDesc = new ArrayList();

                // Creates the type by assembly and type name and unwraps the ObjectHandle; a
                // missing Blog assembly throws into the catch and the method returns an empty
                // string.
                object oBlogEntriesController = Activator.CreateInstance("DotNetNuke.Modules.Blog", "DotNetNuke.Modules.Blog.Business.EntryController").Unwrap();

                if (oBlogEntriesController != null)
                {
                    Type oBlogEntriesControllerType = oBlogEntriesController.GetType();

                    //Create instance of EntryController
                    object oBlogEntriesControllerInstance = oBlogEntriesControllerType.InvokeMember(null, BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance, null,
                                                                new System.Type[] { typeof(System.Collections.ArrayList) }, null);

                    if (oBlogEntriesControllerInstance != null)
                    {
                        //portalId, includedeleted, includecategories
                        articlesPublishedDesc = (System.Collections.ArrayList)oBlogEntriesControllerType.InvokeMember("ListAllEntriesByPortal", BindingFlags.InvokeMethod, null, oBlogEntriesControllerInstance, new object[] { portalId, false,false  });

                    }
                }

                Assembly assembly;
                Type t = null;
                // The plugin is optional; when its DLL is absent or has no SEOPlugin type, t stays
                // null and the links are used unconverted.
                string appPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\bin\\ZalneLix.Blog.SEOUP.Plugin.dll";
                if (File.Exists(appPath))
                {
                    assembly = Assembly.LoadFrom(appPath);
                    Type[] types = assembly.GetTypes();

                    foreach (Type type in types)
                    {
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

                // A null entry leaves permaLink and result null, and that null result still flows
                // on to the later steps.
                foreach (object objBlogPost in articlesPublishedDesc)
                {
                    string permaLink = null;
                    if (objBlogPost != null)
                    {
                        // An entry type without PermaLink makes permaLinkPropInfo null; GetValue
                        // then throws into the catch, which ends the loop with the entries built
                        // so far.
                        PropertyInfo permaLinkPropInfo = objBlogPost.GetType().GetProperty("PermaLink");
                        permaLink = (string)permaLinkPropInfo.GetValue(objBlogPost, null);
                    }
                    string result = permaLink;

                    if (Host.UseFriendlyUrls)
                    {
                        string portalAlias = "http://" + Utils.GetPortalAlias(portalId, portalAliasId);
                        if (result != null)
                        {
                            // The comparison ignores case; a link on another host keeps its full
                            // text.
                            if (result.StartsWith(portalAlias, StringComparison.OrdinalIgnoreCase))
                            {
                                result = result.Substring(portalAlias.Length);
                            }
                            result = result.TrimStart('/');
                            result = Utils.GetFriendlyQueryString(null, "/" + result, "Default.aspx");
                            // Replace removes every case-sensitive /Default.aspx occurrence, not
                            // only a trailing one.
                            result = result.Replace("/Default.aspx", "");
                        }
                    }

                    if (t != null)
                    {
                        MethodInfo p = t.GetMethod("ParseUrl42x");

                        Object obj = Activator.CreateInstance(t);

                        string parsedUrl = "";

                        Object[] args = { result, parsedUrl, ext, "-", true };
                        // On success the plugin's converted address is read from args[1]; a false
                        // return keeps result unchanged.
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
                    // lastmod is the generation day, not the post's date; 0# pads month 3 to 03.
                    s.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#") ));
                    s.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                    s.AppendLine(string.Format("<priority>{0}</priority>", priority));
                    s.AppendLine("</url>");
                }
            }
            catch (Exception)
            {

            }


            return s.ToString();
        }



        /// <summary>
        /// Same settings path as the other vendor generators: for portal 3 it ends in
        /// Config\portal_settings_3.xml.
        /// </summary>
        private static string returnPortalSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }
        /// <summary>
        /// The passed object only supplies the type to deserialize into; a new instance is
        /// returned.
        /// </summary>
        private static object deserialize(string file, object o)
        {
            XmlSerializer deserializer = new XmlSerializer(o.GetType());
            StreamReader reader = File.OpenText(file);
            o = deserializer.Deserialize(reader);
            reader.Close();
            return o;
        }
    }
}
