/*
 * Builds sitemap <url> entries for a portal's blog entries and returns them as one string of XML
 * fragments. It reads the page extension from an optional per-portal settings file and finds an
 * optional SEOPlugin type to rewrite URLs. Each entry row supplies a tab, an entry id and a title.
 * Rows whose tab is missing or fails Utils.CheckTabRoles are dropped. Any exception is logged, and
 * an empty string replaces everything built so far.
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
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using DotNetNuke.Common;

namespace ZalneLix.SEO.SiteMap.Utils.Vendors
{
    internal class SunBlogSiteMapGen
    {
        static string returnPortalSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }

        /// <summary>
        /// XmlSerializer is created for the runtime type of o; the returned, freshly read instance
        /// is the result.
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
        /// Appends ".aspx" to the cleaned title, so "Hello, World" becomes "Hello-World.aspx".
        /// </summary>
        private static string formatTitle(string pTitle)
        {
            return onlyAlphaNumericChars(pTitle) + ".aspx";
        }

        /// <summary>
        /// Trims, keeps ASCII letters, digits and spaces, then maps each space to a hyphen; a title
        /// of only symbols yields "".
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
        /// The pattern matches any character outside a-z, A-Z, 0-9 and space; a single character
        /// passes only when unmatched.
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

                var plugin = Globals.ApplicationMapPath + "\\bin\\ZalneLix.SunBlog.SEOUP.Plugin.dll";
                Assembly assemblySeoPlugin;
                Type seoType = null;
                var mi = default(MethodInfo);
                if (File.Exists(plugin))
                {
                    assemblySeoPlugin = Assembly.LoadFrom(plugin);
                    var typesSeoPlugin = assemblySeoPlugin.GetTypes();
                    // The first type named exactly "SEOPlugin", compared case-sensitively without
                    // namespace, is used. Without it, URLs are left as built.
                    foreach (Type t in typesSeoPlugin)
                    {
                        if (t.Name.Equals("SEOPlugin"))
                            seoType = t;
                        if (seoType != null)
                            break;
                    }
                }

                var tabController = new TabController();
                
                var dr = DataProvider.Instance().ZalneLix_SiteMap_GetSunBlogEntries(portalId);
                var dt = Globals.ConvertDataReaderToDataTable(dr);
                foreach (DataRow entry in dt.Rows)
                {
                    
                    // A missing tab makes objTabs null and the entry is skipped by the check
                    // below.
                    var objTabs =tabController.GetTab(Convert.ToInt32(entry["TabId"]), portalId, false);

                    if (objTabs != null && Utils.CheckTabRoles(objTabs.TabPermissions))
                    {
                        string ret;
                        try
                        {
                            // The raw title plus ".aspx" is the page name; the tab id comes from
                            // the loaded tab, and EntryID is converted to int first.
                            ret = Globals.FriendlyUrl(objTabs, string.Format("~/Default.aspx?TabId={0}&EntryID={1}",objTabs.TabID,
                                Convert.ToInt32(entry["EntryID"])), entry["Title"] + ".aspx");
                        }
                        catch (Exception)
                        {
                            // The row lookup is case-insensitive, so "TabID" finds the "TabId"
                            // column. hostName must end with a slash: tab 56 and entry 9 give
                            // "Default.aspx?tabid=56&EntryID=9" after it.
                            ret = hostName + string.Format("Default.aspx?tabid={0}&EntryID={1}",
                                Convert.ToInt32(entry["TabID"]),
                                entry["EntryID"]);
                        }

                        if (seoType != null)
                        {
                            mi = seoType.GetMethod("ParseUrl42x");
                            // A fresh instance per entry requires a public parameterless
                            // constructor; a missing ParseUrl42x or a non-bool result throws into
                            // the catch.
                            var seoInstance = Activator.CreateInstance(seoType);
                            var newUrl = "";
                            var param = new object[] { ret, newUrl, extension, "-", true };
                            // When the second parameter is by-ref or out, Invoke writes the
                            // rewritten URL back into param[1], which replaces ret only on a true
                            // result.
                            var result = (Boolean)mi.Invoke(seoInstance, param);
                            if (result)
                            {
                                ret = param[1].ToString();
                                if (!ret.Contains("http://"))
                                    ret = "http://" + ret;
                            }
                        }

                        sb.AppendLine("<url>");
                        // Escape converts &, <, >, quotes and apostrophes to entities so the <loc>
                        // text stays valid XML.
                        sb.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(ret)));
                        // lastmod is the current local date, padded by "0#", so month 3 gives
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
                // Returning "" drops every entry already appended, not just the failing one.
                return "";
            }
        }
    }
}
