/*
 * Builds sitemap <url> entries for a portal's news articles by pairing every article row with
 * every tab listed in the portal's news settings files. The page extension and the optional
 * SEOPlugin lookup work as in the sibling generators. The tab list comes from OpenInTab nodes in
 * the XML files of a per-portal settings directory, and it is collected into a tab-to-module
 * dictionary before any article rows are read. If that directory does not exist, nothing is
 * queried and an empty string is returned; any exception is logged and also yields an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Data;
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.SEO.SiteMap.Utils.Vendors
{
    internal class EasyNewsSiteMapGen
    {
        static string returnPortalSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }

        static object deserialize(string file, object o)
        {
            var serializer = new XmlSerializer(o.GetType());
            var reader = File.OpenText(file);

            o = serializer.Deserialize(reader);

            reader.Close();

            return o;
        }

        /// <summary>
        /// Appends ".aspx" to the cleaned title, so "Hello, World 2!" becomes "Hello-World-2.aspx".
        /// </summary>
        private static string formatTitle(string pTitle)
        {
            return onlyAlphaNumericChars(pTitle) + ".aspx";
        }

        /// <summary>
        /// Trims the input, keeps only ASCII letters, digits and spaces one character at a time,
        /// then turns each remaining space into a hyphen. Runs of spaces give runs of hyphens ("a
        /// b" becomes "a--b"), and an all-symbol title gives "".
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
        /// The pattern matches any character outside a-z, A-Z, 0-9 and space, so a one-character
        /// string passes only when nothing matches. Accented letters fail, and an empty string
        /// passes.
        /// </summary>
        private static bool isAlphaNumeric(string strToCheck)
        {
            var objAlphaPattern = new Regex("[^a-zA-Z0-9 ]");
            return !objAlphaPattern.IsMatch(strToCheck);
        }
        public static string GetSiteMapActive(int portalId, string hostName, string portalAliasId, string frequency, string priority)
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

                var plugin = Globals.ApplicationMapPath + "\\bin\\ZalneLix.EasyNews.SEOUP.Plugin.dll";
                Assembly assemblySeoPlugin;
                Type seoType = null;
                var mi = default(MethodInfo);
                if (File.Exists(plugin))
                {
                    
                    assemblySeoPlugin = Assembly.LoadFrom(plugin);
                    var typesSeoPlugin = assemblySeoPlugin.GetTypes();
                    foreach (Type t in typesSeoPlugin)
                    {
                        if (t.Name.Equals("SEOPlugin"))
                            seoType = t;
                        if (seoType != null)
                            break;
                    }
                }
                string path = Globals.ApplicationMapPath +"\\DesktopModules\\EasyDNNnews\\Settings\\" + portalId + "\\";
                if (Directory.Exists(path))
                {
                    var dict = new Dictionary<string, string>();
                    var files = Directory.GetFiles(path, "*.xml");
                    foreach (string file in files)
                    {
                        var doc = new XmlDocument();
                        // With a null resolver, loading does not fetch external DTDs or entities
                        // referenced by a settings file.
                        doc.XmlResolver = null;
                        doc.Load(file);

                        var tabNodes = doc.SelectNodes("/MyNewsSettings/OpenInTab");
                        foreach (XmlNode node in tabNodes)
                        {
                            // Node text is split on ':'; the first part is the tab id and the
                            // second the module id used as ArtMID, so "56:412" maps tab "56" to
                            // "412". Text without a colon is ignored, and for a tab listed in
                            // several files the first file read wins.
                            string[] xx = node.InnerText.Split(':');
                            if (xx.Length > 1 && !dict.ContainsKey(xx[0]))
                                dict.Add(xx[0], xx[1]);
                        }
                    }
                    var tabController = new TabController();
                var dr = DataProvider.Instance().ZalneLix_SiteMap_EasyDNNNewEntries(portalId);
                var dt = Globals.ConvertDataReaderToDataTable(dr);
                    string ret;
                foreach (DataRow dr2 in dt.Rows)
                {
                    // Each article is emitted once per configured tab, so 10 articles and 2 tabs
                    // give up to 20 entries. A tab that is missing or fails the role check is
                    // skipped for every article.
                    foreach (KeyValuePair<string, string> kp in dict)
                    {
                        // Convert.ToInt32 throws on a non-numeric key, which ends the whole run in
                        // the outer catch.
                        var tabId = Convert.ToInt32(kp.Key);
                        var objTabs = tabController.GetTab(tabId, portalId, false);
                        if (objTabs != null && Utils.CheckTabRoles(objTabs.TabPermissions))
                        {

                            try
                            {
                                // FriendlyUrl receives the raw title plus ".aspx" as the page
                                // name. The fallback concatenates hostName with the Default.aspx
                                // query, so hostName needs its trailing slash.
                                ret = Globals.FriendlyUrl(objTabs, string.Format("~/Default.aspx?TabId={0}&ArtMID={1}&ArticleID={2}", tabId,kp.Value, dr2["ArticleID"]), dr2["Title"] + ".aspx");
                            }
                            catch (Exception)
                            {
                                ret = hostName + string.Format("Default.aspx?TabId={0}&ArtMID={1}&ArticleID={2}", tabId,kp.Value, dr2["ArticleID"]);
                            }

                            if (seoType != null)
                            {
                                mi = seoType.GetMethod("ParseUrl42x");
                                var seoInstance = Activator.CreateInstance(seoType);
                                var newUrl = "";
                                // When the second parameter is by-ref or out, Invoke writes the
                                // rewritten URL back into param[1], which is read only on a true
                                // result; a fresh plugin instance per entry requires a public
                                // parameterless constructor.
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
                            // Escape turns "&ArtMID=412&ArticleID=9" into
                            // "&amp;ArtMID=412&amp;ArticleID=9", keeping the fragment well-formed.
                            sb.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(ret)));
                            // lastmod is today's local date padded by "0#", so month 3 and day 5
                            // give "-03-05".
                            sb.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.Year + "-" + DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                            sb.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                            sb.AppendLine(string.Format("<priority>{0}</priority>", priority));
                            sb.AppendLine("</url>");
                        }
                    }
                }
                }
                
                // Empty when the directory, the OpenInTab entries or the article rows yield
                // nothing.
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
