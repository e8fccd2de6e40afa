/*
 * Builds sitemap <url> entries for a portal's blog posts and returns them as one string of XML
 * fragments. The page extension comes from an optional per-portal settings file, and URLs are
 * rewritten by the first SEOPlugin type in an optional plugin assembly. Each post row supplies a
 * tab, a post id and a slug. Rows whose tab is missing or fails Utils.CheckTabRoles are skipped.
 * Any exception is logged, and an empty string is returned in place of all entries built so far.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Serialization;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Data;
using DotNetNuke.Entities.Tabs;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using DotNetNuke.Common;

namespace ZalneLix.SEO.SiteMap.Utils.Vendors
{
    internal class LiveBlogSiteMapGen
    {
        static string returnPortalSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }

        /// <summary>
        /// Only the type of o is used; callers must keep the returned instance, which XmlSerializer
        /// builds from the file.
        /// </summary>
        static object deserialize(string file, object o)
        {
            var serializer = new XmlSerializer(o.GetType());
            var reader = File.OpenText(file);

            o = serializer.Deserialize(reader);

            reader.Close();

            return o;
        }

        /// <summary>
        /// Appends ".aspx" to the cleaned text, so "My Post!" becomes "My-Post.aspx".
        /// </summary>
        private static string formatTitle(string pTitle)
        {
            return onlyAlphaNumericChars(pTitle) + ".aspx";
        }

        /// <summary>
        /// Keeps ASCII letters, digits and spaces from the trimmed input, then replaces each space
        /// with a hyphen; two inner spaces give two hyphens.
        /// </summary>
        private static string onlyAlphaNumericChars(string origString)
        {
            var newString = string.Empty;
            origString = origString.Trim();
            int length = origString.Length;
            for (int i = 0; i < length; i++)
            {
                var current = origString[i].ToString();
                if (isAlphaNumeric(current))
                {
                    newString = newString + current;
                }
            }
            return newString.Replace(" ", "-");
        }


        /// <summary>
        /// The pattern matches any character outside a-z, A-Z, 0-9 and space, so a single character
        /// passes only when nothing matches.
        /// </summary>
        private static bool isAlphaNumeric(string strToCheck)
        {
            var objAlphaPattern = new Regex("[^a-zA-Z0-9 ]");
            return !objAlphaPattern.IsMatch(strToCheck);
        }
        public static string GetSiteMapActive(int portalId,
            string hostName,
            string portalAliasId,
            string frequency,
            string priority)
        {
            try
            {
                var settingsFile = returnPortalSettingsFileName(portalId);
                var extension = ".aspx";
                if (File.Exists(settingsFile))
                {
                    var settings = new PortalConfiguration();
                    settings = (PortalConfiguration)deserialize(settingsFile, settings);
                    extension = settings.PageExtension;
                }

                var sb = new StringBuilder();

                var plugin = Globals.ApplicationMapPath + "\\bin\\ZalneLix.LiveBlog.SEOUP.Plugin.dll";
                Assembly assemblySeoPlugin;
                Type seoType = null;
                var mi = default(MethodInfo);
                if (File.Exists(plugin))
                {
                    assemblySeoPlugin = Assembly.LoadFrom(plugin);
                    var typesSeoPlugin = assemblySeoPlugin.GetTypes();
                    // The first type named exactly "SEOPlugin" is used; without one, seoType stays
                    // null and URLs are written as built.
                    foreach (Type t in typesSeoPlugin)
                    {
                        if (t.Name.Equals("SEOPlugin"))
                            seoType = t;
                        if (seoType != null)
                            break;
                    }
                }

                var tabController = new TabController();

                var dr = DataProvider.Instance().ZalneLix_SiteMap_GetLiveBlogPosts(portalId);
                var dt = Globals.ConvertDataReaderToDataTable(dr);
                foreach (DataRow post in dt.Rows)
                {

                    // A missing tab makes objTabs null and the entry is skipped by the check
                    // below.
                    var objTabs = tabController.GetTab(Convert.ToInt32(post["TabId"]), portalId, false);

                    if (objTabs != null && Utils.CheckTabRoles(objTabs.TabPermissions))
                    {
                        string ret;
                        try
                        {
                            // The slug plus ".aspx" is passed as the page name, and the tab id is
                            // taken from the loaded tab rather than from the row.
                            ret = Globals.FriendlyUrl(objTabs, "~/Default.aspx?TabId=" + objTabs.TabID +
                                "&PostId=" + Convert.ToInt32(post["PostID"]), post["Slug"] + ".aspx");
                        }
                        catch (Exception)
                        {
                            ret = hostName + string.Format("Default.aspx?tabid={0}&PostId={1}",
                                Convert.ToInt32(post["TabID"]),
                                post["PostID"]);
                        }

                        if (seoType != null)
                        {
                            mi = seoType.GetMethod("ParseUrl42x");
                            // Creating an instance for every post requires a public parameterless
                            // constructor on the plugin type.
                            var seoInstance = Activator.CreateInstance(seoType);
                            var newUrl = "";
                            var param = new object[] { ret, newUrl, extension, "-", true };
                            var result = (Boolean)mi.Invoke(seoInstance, param);
                            if (result)
                            {
                                ret = param[1].ToString();
                                if (!ret.Contains("http://"))
                                    ret = "http://" + ret;
                            }
                        }

                        sb.AppendLine("<url>");
                        // Escape turns & into &amp; and the other XML specials into entities, so
                        // query strings stay valid inside <loc>.
                        sb.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(ret)));
                        // lastmod is today's local date, not the post's; "0#" pads month 3 to
                        // "03".
                        sb.AppendLine(string.Format("<lastmod>{0}</lastmod>",
                            DateTime.Now.Year + "-" +
                            DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                        sb.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                        sb.AppendLine(string.Format("<priority>{0}</priority>", priority));
                        sb.AppendLine("</url>");
                    }
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
                return "";
            }
        }
    }
}
