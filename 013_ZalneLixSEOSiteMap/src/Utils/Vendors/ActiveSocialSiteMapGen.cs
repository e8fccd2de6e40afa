/*
 * Builds sitemap <url> entries for the profile pages of users and groups that have vanity names in
 * one portal, and returns them as a single string of XML fragments. GetSiteMapActive first reads
 * the page extension from an optional per-portal settings file. It then looks for an optional
 * plugin assembly whose SEOPlugin type can rewrite each URL. User rows are processed before group
 * rows, and any row whose tab is missing or fails Utils.CheckTabRoles is skipped. Any exception
 * discards everything built so far: it is logged and an empty string is returned.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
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
    internal class ActiveSocialSiteMapGen
    {
        /// <summary>
        /// Path of the per-portal settings XML under the application root; for portal 3 it ends in
        /// "portal_settings_3.xml". The caller checks File.Exists before reading it.
        /// </summary>
        static string returnPortalSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }

        /// <summary>
        /// The passed object only supplies the type for XmlSerializer. The result is the newly
        /// deserialized instance, so callers must keep the return value rather than their original
        /// object.
        /// </summary>
        static object deserialize(string file, object o)
        {
            var serializer = new XmlSerializer(o.GetType());
            var reader = File.OpenText(file);

            o = serializer.Deserialize(reader);

            reader.Close();

            return o;
        }

        public static string GetSiteMapActive(int portalId, string hostName, string portalAliasId, string frequency,
            string priority)
        {
            try
            {
                var settingsFile = returnPortalSettingsFileName(portalId);
                // Stays ".aspx" unless the settings file exists, and is handed to the plugin as
                // its third argument.
                var extension = ".aspx";
                if (File.Exists(settingsFile))
                {
                    var settings = new PortalConfiguration();
                    settings = (PortalConfiguration)deserialize(settingsFile, settings);
                    extension = settings.PageExtension;
                }

                var sb = new StringBuilder();
                var plugin = Globals.ApplicationMapPath + "\\bin\\ZalneLix.ActiveSocial.SEOUP.Plugin.dll";
                Assembly assemblySeoPlugin;
                Type seoType = null;
                var mi = default(MethodInfo);
                if (File.Exists(plugin))
                {
                    assemblySeoPlugin = Assembly.LoadFrom(plugin);
                    var typesSeoPlugin = assemblySeoPlugin.GetTypes();
                    // Picks the first type whose short name is exactly "SEOPlugin"
                    // (case-sensitive, namespace ignored); with no such type or no assembly,
                    // seoType stays null and URLs are emitted unrewritten. GetTypes can throw when
                    // a type fails to load, which ends in the outer catch.
                    foreach (Type t in typesSeoPlugin)
                    {
                        if (t.Name.Equals("SEOPlugin"))
                            seoType = t;
                        if (seoType != null)
                            break;
                    }
                }
                var tabController = new TabController();
                var drVanityNames = DataProvider.Instance().ZalneLix_SiteMap_GetActiveSocialUserVanityNames(portalId);
                var dtVanityNames = Globals.ConvertDataReaderToDataTable(drVanityNames);
                foreach (DataRow dr in dtVanityNames.Rows)
                {

                    // A null tab (one that no longer exists) is skipped by the check below.
                    var objTabs = tabController.GetTab(Convert.ToInt32(dr["TabId"]), portalId, false);

                    if (objTabs != null && Utils.CheckTabRoles(objTabs.TabPermissions))
                    {
                        string ret;
                        try
                        {
                            ret = Globals.NavigateURL(Convert.ToInt32(dr["TabId"]), "",
                                new[] { "asuid=" + dr["UserId"] });
                        }
                        catch
                        {
                            ret = hostName + string.Format("Default.aspx?tabid={0}&asuid={1}",
                                Convert.ToInt32(dr["TabID"]),
                                dr["UserId"]);
                        }

                        if (seoType != null)
                        {
                            mi = seoType.GetMethod("ParseUrl42x");
                            // A fresh plugin instance is created for every row, so the type needs
                            // a public parameterless constructor. A missing ParseUrl42x or a
                            // non-bool result throws into the outer catch.
                            var seoInstance = Activator.CreateInstance(seoType);
                            var newUrl = "";
                            // When the second parameter is by-ref or out, MethodInfo.Invoke writes
                            // its new value back into this array, which is why param[1] is read
                            // after a true result instead of newUrl.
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
                        // Escape turns &, <, >, quotes and apostrophes into entities, so
                        // "?tabid=56&asuid=7" is written as "?tabid=56&amp;asuid=7" and the
                        // fragment stays well-formed XML.
                        sb.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(ret)));
                        // lastmod is always today's local date, not the profile's change date;
                        // "0#" pads to two digits, so month 3 and day 5 give "-03-05".
                        sb.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                        sb.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                        sb.AppendLine(string.Format("<priority>{0}</priority>", priority));
                        sb.AppendLine("</url>");
                    }
                }
                // Group rows repeat the user logic with "asg=<GroupId>" in place of "asuid=", and
                // their entries follow all user entries.
                var drGroupVanityNames = DataProvider.Instance().ZalneLix_SiteMap_GetActiveSocialGroupVanityNames(portalId);
                var dtGroupVanityNames = Globals.ConvertDataReaderToDataTable(drGroupVanityNames);
                foreach (DataRow dr in dtGroupVanityNames.Rows)
                {

                    var objTabs = tabController.GetTab(Convert.ToInt32(dr["TabId"]), portalId, false);

                    if (objTabs != null && Utils.CheckTabRoles(objTabs.TabPermissions))
                    {
                        string ret;
                        try
                        {
                            ret = Globals.NavigateURL(Convert.ToInt32(dr["TabId"]), "",
                                new[] { "asg=" + dr["GroupId"] });
                        }
                        catch
                        {
                            ret = hostName + string.Format("Default.aspx?tabid={0}&asg={1}",
                                Convert.ToInt32(dr["TabID"]),
                                dr["GroupId"]);
                        }

                        if (seoType != null)
                        {
                            mi = seoType.GetMethod("ParseUrl42x");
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
                        sb.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(ret)));
                        sb.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                        sb.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                        sb.AppendLine(string.Format("<priority>{0}</priority>", priority));
                        sb.AppendLine("</url>");
                    }
                }
                // Only the <url> elements are returned; no root element or XML declaration is
                // added here.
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
