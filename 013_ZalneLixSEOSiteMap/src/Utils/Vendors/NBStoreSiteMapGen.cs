/*
 * Builds sitemap <url> entries for a portal's store categories and products, all pointing at one
 * product-details tab. The tab comes from the first row of a settings query; with no row, an empty
 * string is returned before categories or products are read. Category entries come first, then
 * product entries. URLs are always built by concatenating hostName with a Default.aspx query, and
 * the optional SEOPlugin may rewrite them. This method has no catch, so any exception reaches the
 * caller instead of producing an empty string.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Data;
using DotNetNuke.Entities.Tabs;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Common;

namespace ZalneLix.SEO.SiteMap.Utils.Vendors
{
    internal class NBStoreSiteMapGen
    {
        static string returnPortalSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + portalId + ".xml";
        }

        /// <summary>
        /// The passed object only supplies the serializer's type; the returned instance is the one
        /// read from the file.
        /// </summary>
        static object deserialize(string file, object o)
        {
            var serializer = new XmlSerializer(o.GetType());
            var reader = File.OpenText(file);

            o = serializer.Deserialize(reader);

            reader.Close();
            return o;
        }
        public static string GetSiteMapActive(int portalId, string hostName, string portalAliasId, string frequency, string priority, bool includeOnlyActiveProducts)
        {
            var settingsFile = returnPortalSettingsFileName(portalId);
            var extension = ".aspx";
            // The extension stays ".aspx" unless the settings file exists; it is passed to the
            // plugin as its third argument.
            if (File.Exists(settingsFile))
            {
                var settings = new PortalConfiguration();
                settings = (PortalConfiguration)deserialize(settingsFile, settings);
                extension = settings.PageExtension;
            }

            var sb = new StringBuilder();
            var plugin = Globals.ApplicationMapPath + "\\bin\\ZalneLix.NBStore.SEOUP.Plugin.dll";
            Assembly assemblySeoPlugin;
            Type seoType = null;
            var mi = default(MethodInfo);
            if (File.Exists(plugin))
            {
                assemblySeoPlugin = Assembly.LoadFrom(plugin);
                var typesSeoPlugin = assemblySeoPlugin.GetTypes();
                // Takes the first type whose short name is exactly "SEOPlugin"; a load failure in
                // GetTypes propagates to the caller.
                foreach (Type t in typesSeoPlugin)
                {
                    if (t.Name.Equals("SEOPlugin"))
                        seoType = t;
                    if (seoType != null)
                        break;
                }
            }
            DotNetNuke.Services.Localization.LocaleController.Instance.GetLocales(portalId);
            var dr = DataProvider.Instance().ZalneLix_SiteMap_GetNBStoreProductDetailsTab(portalId);
            var dt = Globals.ConvertDataReaderToDataTable(dr);
            if (dt.Rows.Count == 0)
                return string.Empty;
            // Only the first row's SettingValue is used; a non-numeric value makes Convert.ToInt32
            // throw to the caller.
            var tabID = Convert.ToInt32(dt.Rows[0]["SettingValue"]);
            dr = DataProvider.Instance().ZalneLix_SiteMap_NBStore_GetCategories(portalId);
            dt = Globals.ConvertDataReaderToDataTable(dr);
            foreach (DataRow category in dt.Rows)
            {
                
                var ret = hostName + string.Format("Default.aspx?TabId={0}&CatID={1}",tabID,
                                     category["CategoryID"]);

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
                if (!string.IsNullOrEmpty(ret))
                {
                    sb.AppendLine("<url>");
                    // HtmlEncode turns & into &amp;, so "&CatID=9" is written as "&amp;CatID=9"
                    // and the fragment stays well-formed.
                    sb.AppendLine(string.Format("<loc>{0}</loc>", HttpUtility.HtmlEncode(ret)));
                    // lastmod is today's local date; "0#" pads day 5 to "05".
                    sb.AppendLine(string.Format("<lastmod>{0}</lastmod>",
                        DateTime.Now.Year + "-" +
                        DateTime.Now.Month.ToString("0#") + "-" + DateTime.Now.Day.ToString("0#")));
                    sb.AppendLine(string.Format("<changefreq>{0}</changefreq>", frequency));
                    sb.AppendLine(string.Format("<priority>{0}</priority>", priority));
                    sb.AppendLine("</url>");
                }
            }
            dr = DataProvider.Instance().ZalneLix_SiteMap_NBStore_GetProducts(portalId);
            dt = Globals.ConvertDataReaderToDataTable(dr);
            foreach (DataRow product in dt.Rows)
            {
                // Product URLs carry both the product and its row's category, for example
                // "Default.aspx?TabId=40&ProdID=12&CatID=9".
                var ret = hostName + string.Format("Default.aspx?TabId={0}&ProdID={1}&CatID={2}", tabID,
                                    product["ProductID"], product["CategoryID"]);

                if (seoType != null)
                {
                    mi = seoType.GetMethod("ParseUrl42x");
                    // A new plugin instance is created per product, so the plugin type needs a
                    // public parameterless constructor.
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
                if (!string.IsNullOrEmpty(ret))
                {
                    sb.AppendLine("<url>");
                    sb.AppendLine(string.Format("<loc>{0}</loc>", HttpUtility.HtmlEncode(ret)));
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
    }
}
