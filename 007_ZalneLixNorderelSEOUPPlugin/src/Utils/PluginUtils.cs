using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using ZalneLix.Norderel.SEOUP.Plugin.Data;

namespace ZalneLix.Norderel.SEOUP.Plugin.Utils
{
    /// <summary>
    /// Builds the friendly addresses of the shop's product and category links and keeps the plugin's rules in step
    /// with them. A product link (TabId and ProductID, and the CategoryID it is shown in, if any) becomes
    /// "[/page]/[category path/]product name" plus the page extension; a category link (TabId and CategoryID, and its
    /// page index, sort field and search text, if any) becomes "[/page]/category path[-index][-sort][-search]". The
    /// page's name leads where the URL structure setting is 1; the category path holds every level where the levels
    /// setting is on. The language segment of the SEO URL Provider's portal settings goes in front. Each address is
    /// stored as a rule with the link's query string (its parameters in one spelling, with the language) as its
    /// rewrite: an address that the rewrite had before is kept as a 301 to the new one.
    /// </summary>
    public static class PluginUtils
    {
        private const int _c_UrlStructureWithPageName = 1;

        /// <summary>The parameters that a rule stands for (lower case); any other one stays in the query string.</summary>
        private static readonly string[] _ruleParams = new string[] { "tabid", "productid", "categoryid", "catpageindex", "sortfield", "txtsearch", "language" };

        /// <summary>
        /// Turns a shop link ("Default.aspx?TabId=5&amp;ProductID=7", the path form ".../TabId/5/ProductID/7/Default.aspx",
        /// with or without scheme and alias) into the portal alias and friendly address of its tab, and stores its rule.
        /// Returns false for other links and for products or categories that the shop does not have.
        /// </summary>
        public static bool ParseFreeUrlEx(string urlToParse, out string parsedUrl, string pageExtension, string replaceChar, bool encodeNationalChars)
        {
            parsedUrl = "";
            List<string> otherParams = new List<string>();
            Dictionary<string, string> linkParams = getLinkParams(urlToParse, otherParams);
            int tabId = getId(linkParams, "tabid");
            int productId = getId(linkParams, "productid");
            int categoryId = getId(linkParams, "categoryid");
            TabInfo tab = tabId == -1 ? null : CacheUtils.GetTab(tabId);
            if (tab == null || (productId == -1 && categoryId == -1))
            {
                return false;
            }
            string locale = linkParams.ContainsKey("language") ? linkParams["language"] : Thread.CurrentThread.CurrentCulture.Name;
            int urlStructure = CacheUtils.GetUrlStructureType();

            // The rule's rewrite: the link's own parameters in one spelling (CategoryLinks puts them in order).
            string urlRewrite = "Default.aspx?TabId=" + tabId + (categoryId != -1 ? "&CategoryID=" + categoryId : "") + (productId != -1 ? "&ProductID=" + productId : "");
            List<string> suffixes = new List<string>();
            foreach (string name in new string[] { "catpageindex", "sortfield", "txtsearch" })
            {
                if (!linkParams.ContainsKey(name) || (name == "catpageindex" && linkParams[name] == "1"))
                {
                    // The category's first page is the category itself.
                    continue;
                }
                if (productId != -1 || (name == "sortfield" && !Convert.ToBoolean(CacheUtils.GetModuleSettings(Consts._c_ZALNELIX_NORDEREL_SORTFIELD_REPLACE_ON_OFF, false.ToString()))))
                {
                    otherParams.Add(name + "=" + linkParams[name]);
                    continue;
                }
                urlRewrite += "&" + name + "=" + linkParams[name];
                suffixes.Add(HttpUtility.UrlDecode(linkParams[name]));
            }
            CategoryLinks link = new CategoryLinks();
            link.UrlRewrite = urlRewrite + "&language=" + locale;

            string itemName = productId != -1 ? CacheUtils.GetProductName(productId) : getCategoryName(categoryId);
            if (itemName == "")
            {
                // A product or category that the shop no longer has: its rules go.
                DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesDelete_ByUrlRewrite(link.UrlRewrite);
                return false;
            }
            string path = "";
            if (urlStructure == _c_UrlStructureWithPageName)
            {
                path = "/" + cleanName(getTabName(tab, locale), replaceChar, encodeNationalChars, tabId);
            }
            if (categoryId != -1)
            {
                path += getCategoryPath(categoryId, replaceChar, encodeNationalChars);
            }
            if (productId != -1)
            {
                path += "/" + cleanName(itemName, replaceChar, encodeNationalChars, productId);
            }
            foreach (string suffix in suffixes)
            {
                path += replaceChar + cleanName(suffix, replaceChar, encodeNationalChars, categoryId);
            }

            string languageSegment = "";
            if (CacheUtils.ReturnAddLangParamForPortal(tab.PortalID))
            {
                string languageFormat = CacheUtils.ReturnFormatOfLanguageStringInURL(tab.PortalID);
                languageSegment = returnLangParam(languageFormat == "" ? Consts._c_DefaultFormatOfLanguageStringInURL : languageFormat, locale);
            }
            link.Url = makeUrl(languageSegment, path, pageExtension);
            if (DataProvider.Instance().ZalneLix_Norderel_FreeUrlRules_UrlExists(link.Url, link.UrlRewrite))
            {
                // Another product or category has that address: the id keeps this one apart.
                link.Url = makeUrl(languageSegment, path + replaceChar + (productId != -1 ? productId : categoryId), pageExtension);
            }

            ZalneLix_Norderel_FreeUrlRulesController rules = new ZalneLix_Norderel_FreeUrlRulesController();
            ZalneLix_Norderel_FreeUrlRulesInfo rule = rules.GetItemByUrlRewrite(link.UrlRewrite);
            if (rule == null || rule.Url != link.Url)
            {
                ZalneLix_Norderel_FreeUrlRulesInfo newRule = new ZalneLix_Norderel_FreeUrlRulesInfo();
                newRule.Url = link.Url;
                newRule.UrlRewrite = link.UrlRewrite;
                newRule.TabId = tabId;
                if (rules.Add(newRule, urlStructure, productId, categoryId, locale) == -1)
                {
                    return false;
                }
            }
            parsedUrl = CacheUtils.ReturnPortalAliasByTabId(tabId) + link.Url + (otherParams.Count == 0 ? "" : "?" + string.Join("&", otherParams.ToArray()));
            return true;
        }

        /// <summary>
        /// Makes the rules of every product (in each of its categories) and every category of the shop, in each
        /// language of the portal, on the shop's page: of every portal, or of the current one only.
        /// </summary>
        public static void GenerateRulesForAllProducts(bool allPortals)
        {
            PortalSettings currentPortal = PortalController.GetCurrentPortalSettings();
            DataTable categories = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ZalneLix_Norderel_NorderelGetCategories());
            bool encodeNationalChars = Convert.ToBoolean(readConfigValue("global_settings.xml", "EncodeNationalCharacters", false.ToString()));
            foreach (PortalInfo portal in new PortalController().GetPortals())
            {
                if (!allPortals && (currentPortal == null || currentPortal.PortalId != portal.PortalID))
                {
                    continue;
                }
                // As the SEO URL Provider hands them to the plugin for this portal.
                string pageExtension = readConfigValue("portal_settings_" + portal.PortalID + ".xml", "PageExtension", ".aspx");
                string replaceChar = readConfigValue("portal_settings_" + portal.PortalID + ".xml", "ReplaceSpaceWithChar", "-");
                List<string> links = new List<string>();
                DataTable products = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(DataProvider.Instance().ZalneLix_Norderel_NorderelGetAllProducts(portal.PortalID));
                foreach (DataRow product in products.Rows)
                {
                    links.Add("Default.aspx?TabId=" + product["TabID"] + "&ProductID=" + product["ProductID"] + (product["CategoryID"] == DBNull.Value ? "" : "&CategoryID=" + product["CategoryID"]));
                }
                foreach (DataRow category in categories.Rows)
                {
                    if (Convert.ToInt32(category["PortalID"]) == portal.PortalID)
                    {
                        links.Add("Default.aspx?TabId=" + category["TabID"] + "&CategoryID=" + category["CategoryID"]);
                    }
                }
                foreach (string locale in Localization.GetLocales(portal.PortalID).Keys)
                {
                    foreach (string link in links)
                    {
                        string parsedUrl;
                        ParseFreeUrlEx(link + "&language=" + locale, out parsedUrl, pageExtension, replaceChar, encodeNationalChars);
                    }
                }
            }
        }

        /// <summary>
        /// The link's parameters, from its query string and from DNN's path form (names and values in turn after
        /// "TabId"): the rule's ones by lower-case name (the first of each), the others as they are.
        /// </summary>
        private static Dictionary<string, string> getLinkParams(string url, List<string> otherParams)
        {
            Dictionary<string, string> linkParams = new Dictionary<string, string>();
            int question = url.IndexOf('?');
            string[] segments = (question == -1 ? url : url.Substring(0, question)).Split('/');
            bool inParams = false;
            for (int i = 0; i + 1 < segments.Length; i++)
            {
                inParams = inParams || segments[i].Equals("tabid", StringComparison.OrdinalIgnoreCase);
                if (inParams)
                {
                    if (segments[i].Contains("."))
                    {
                        break;
                    }
                    addLinkParam(segments[i], segments[i + 1], linkParams, otherParams);
                    i++;
                }
            }
            if (question != -1)
            {
                foreach (string pair in url.Substring(question + 1).Split('&'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                    {
                        addLinkParam(pair.Substring(0, equals), pair.Substring(equals + 1), linkParams, otherParams);
                    }
                    else if (pair != "")
                    {
                        otherParams.Add(pair);
                    }
                }
            }
            return linkParams;
        }

        private static void addLinkParam(string name, string value, Dictionary<string, string> linkParams, List<string> otherParams)
        {
            string key = name.ToLower();
            if (Array.IndexOf(_ruleParams, key) == -1)
            {
                otherParams.Add(name + "=" + value);
            }
            else if (!linkParams.ContainsKey(key))
            {
                linkParams.Add(key, value);
            }
        }

        /// <summary>The parameter as a positive id, or -1.</summary>
        private static int getId(Dictionary<string, string> linkParams, string name)
        {
            int id;
            if (!linkParams.ContainsKey(name) || !int.TryParse(linkParams[name], out id) || id < 0)
            {
                return -1;
            }
            return id;
        }

        private static string getTabName(TabInfo tab, string locale)
        {
            if (CacheUtils.GetModuleSettings(Consts._c_ZALNELIX_NORDEREL_LocalizationSelector, Consts._c_LocalizationSelector_None) == Consts._c_LocalizationSelector_Apollo)
            {
                string localizedName = CacheUtils.GetApolloResource(tab.TabID + "::" + locale);
                if (localizedName != "")
                {
                    return localizedName;
                }
            }
            return tab.TabName;
        }

        private static string getCategoryName(int categoryId)
        {
            NorderelCategory category = CacheUtils.GetCategoryName(categoryId);
            return category == null || category.CategoryName == null ? "" : category.CategoryName;
        }

        /// <summary>"/name" of the category, or "/name/name/..." of its levels from the top where the levels setting is on; "" for an unknown category.</summary>
        private static string getCategoryPath(int categoryId, string replaceChar, bool encodeNationalChars)
        {
            string name = getCategoryName(categoryId);
            if (name == "")
            {
                return "";
            }
            string path = "";
            if (Convert.ToBoolean(CacheUtils.GetModuleSettings(Consts._c_ZALNELIX_NORDEREL_LEVELS_ON_OFF, false.ToString())))
            {
                foreach (string levelId in Regex.Split(CacheUtils.GetCategoryName(categoryId).CategoryIds ?? "", "\\D+"))
                {
                    if (levelId != "" && getCategoryName(int.Parse(levelId)) != "")
                    {
                        path += "/" + cleanName(getCategoryName(int.Parse(levelId)), replaceChar, encodeNationalChars, int.Parse(levelId));
                    }
                }
            }
            return path == "" ? "/" + cleanName(name, replaceChar, encodeNationalChars, categoryId) : path;
        }

        /// <summary>A name as one address segment: what is not a letter or digit becomes the replace character; the id where nothing is left.</summary>
        private static string cleanName(string name, string replaceChar, bool encodeNationalChars, int id)
        {
            if (encodeNationalChars)
            {
                name = replaceNationalCharacters(name);
            }
            name = Regex.Replace(name, "[^\\p{L}\\p{Nd}]+", replaceChar);
            if (replaceChar != "")
            {
                name = name.Trim(replaceChar.ToCharArray());
            }
            return name == "" ? id.ToString() : name;
        }

        /// <summary>Umlauts spelled out, other letters without their marks ("é" gives "e").</summary>
        private static string replaceNationalCharacters(string name)
        {
            name = name.Replace("Ä", "Ae").Replace("Ö", "Oe").Replace("Ü", "Ue").Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("ß", "ss");
            StringBuilder plain = new StringBuilder();
            foreach (char c in name.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    plain.Append(c);
                }
            }
            return plain.ToString();
        }

        /// <summary>The language segment of the format for the culture, in lower case: "/lang/xx-zz-YYYY/" with "en-US" gives "/lang/en-us/".</summary>
        private static string returnLangParam(string languageFormat, string locale)
        {
            string[] parts = locale.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
            string segment = languageFormat.ToLower().Replace("xx", parts.Length > 0 ? parts[0] : "").Replace("zz", parts.Length > 1 ? parts[1] : "");
            segment = parts.Length > 2 ? segment.Replace("yyyy", parts[2]) : segment.Replace("-yyyy", "").Replace("yyyy", "");
            return segment.ToLower();
        }

        private static string makeUrl(string languageSegment, string path, string pageExtension)
        {
            string url = (languageSegment + path + pageExtension).Replace("//", "/");
            if (Convert.ToBoolean(CacheUtils.GetModuleSettings(Consts._c_ZALNELIX_NORDEREL_CONVERT_UPPER_TO_LOWER, true.ToString())))
            {
                url = url.ToLower();
            }
            return url;
        }

        /// <summary>A setting from one of the SEO URL Provider's files in its Config folder, or the default.</summary>
        private static string readConfigValue(string fileName, string settingName, string defaultValue)
        {
            string file = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\" + fileName;
            if (File.Exists(file))
            {
                XmlDocument settings = new XmlDocument();
                settings.Load(file);
                XmlNode setting = settings.DocumentElement.SelectSingleNode(settingName);
                if (setting != null)
                {
                    return setting.InnerText;
                }
            }
            return defaultValue;
        }
    }
}
