/*
 * Builds search-friendly paths for article and tab pages and maps incoming article URLs onto them.
 * ParseFreeUrlEx pulls TabId and ArticleID out of either a query string or "/TabId/n/" path
 * segments. It then gets the friendly path and the Default.aspx target from GetArticlePathEx,
 * merges the leftover parameters into that target and saves the pair as a rule through
 * ZalneLix_CB_FreeUrlRulesController. The friendly URL it returns is prefixed with the tab's
 * domain alias. GetCBTabPath builds the same pair for a tab by walking its parents, and both
 * builders share the replaceNotAllowedChars, ReplaceIllegalCharacters and
 * ReplaceNationalCharacters cleaning chain.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using ZalneLix.CB.SEOUP.Plugin.Data;
using DotNetNuke.Common;

namespace ZalneLix.CB.SEOUP.Plugin.Utils
{
    /// <summary>
    /// Holds no state. Database reads go through DataProvider.Instance() and tab lookups through
    /// CacheUtils.
    /// </summary>
    public static class PluginUtils
    {   
        /// <summary>
        /// replaceWith is placed into regex patterns unescaped, so it acts as regex syntax. Example
        /// with replaceWith "-": "--a--b-" is collapsed to "-a-b-", the start is stripped to "a-b-"
        /// and the end to "a-b".
        /// </summary>
        public static string ReplaceIllegalCharacters(bool replaceNonAlpha, string tabName, string replaceWith)
        {
            if (replaceNonAlpha)
            {
                tabName = Regex.Replace(tabName, "[^A-Za-z0-9-+_]", "");
            }
            if (replaceWith != string.Empty)
            {
                // Because replaceWith sits inside a character class, a run made of any of its
                // characters collapses to one copy of the whole string.
                tabName = Regex.Replace(tabName, "[" + replaceWith + "]+", replaceWith);
            }

            // strip replaceWith at start and end
            tabName = Regex.Replace(tabName, "^" + replaceWith, "");
            // A bare "+" before "$" would be a quantifier, so only the trailing-strip pattern uses
            // the escaped form.
            if (replaceWith == "+")
            {
                replaceWith = "\\+";
            }
            // replaced for plus
            tabName = Regex.Replace(tabName, replaceWith + "$", "");

            // replace non alphabetical characters
            tabName = tabName.Replace("²", "");
            tabName = tabName.Replace("¢", "");
            tabName = tabName.Replace("£", "");
            tabName = tabName.Replace("¥", "");
            tabName = tabName.Replace("€", "");
            tabName = tabName.Replace("§", "");
            tabName = tabName.Replace("©", "");
            tabName = tabName.Replace("®", "");
            tabName = tabName.Replace("™", "");
            return tabName;
        }
        /// <summary>
        /// Example for tab "News &amp; Events" with replaceCharacter " " and replaceWith "-":
        /// spaces give "News-&amp;-Events" and "&amp;" gives "News---Events".
        /// ReplaceIllegalCharacters collapses that to "News-Events", and "//News-Events" is
        /// appended. The "//" separator is later reduced to "/" by GetCBTabPath.
        /// </summary>
        private static string appendToTabPath(string path, TabInfo tab, string replaceCharacter, string replaceWith)
        {
            var tabName = Regex.Replace(tab.TabName.Replace("[L]", "").Replace("Log Viewer", "Event Viewer").Replace(replaceCharacter, replaceWith), "([\\!\\:\\;\\'\\`\\%\\\"])", "");
            string cleanTabName = Regex.Replace(tabName, "([\\&\\$\\+\\,\\/\\=\\?\\@\\~\\#\\<\\>\\\\\\.])", replaceWith);
            cleanTabName = ReplaceIllegalCharacters(false, cleanTabName, replaceWith);
            if (replaceWith != string.Empty)
            {
                // Doubled replaceWith is collapsed in the segment and then again across the whole
                // path, since joining can create a new pair at the boundary.
                path = path + "//" + cleanTabName.Replace(replaceWith + replaceWith, replaceWith);
                path = path.Replace(replaceWith + replaceWith, replaceWith);
            }
            else
            {
                path = path + "//" + cleanTabName;
            }            
            return path;
        }   
        /// <summary>
        /// Returns path to Tab
        /// </summary>
        /// <param name="tab"></param>
        /// <returns></returns>
        public static string ReturnTabPathUsingReplaceChar(TabInfo tab, string replaceWith)
        {
            // Recursion climbs ParentId until -1, so the root tab comes first. For "Our Team"
            // under "About" the result is "//About//Our-Team".
            string path = "";
            if (tab.ParentId > -1)
            {
                TabInfo parenttab = CacheUtils.GetTab(tab.ParentId);
                path = ReturnTabPathUsingReplaceChar(parenttab, replaceWith);
            }
            return appendToTabPath(path, tab, " ", replaceWith);
        }
        /// <summary>
        /// Returns portal alias by tabId 
        /// </summary>
        /// <param name="tabId"></param>
        /// <returns></returns>
        public static string  ReturnPortalAliasByTabId(int tabId)
        {
            // Returns the DomainAlias of the first row, or "" when the tab has no row.
            // ParseFreeUrlEx prefixes friendly URLs with this value and removes it from stored
            // rewrite targets.
            string portalAlias = "";
            IDataReader rdr = DataProvider.Instance().ZalneLix_CB_GetDomainAliasByTabID(tabId);
            DataTable tbl = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(rdr);
            if (tbl.Rows.Count > 0)
            {
                portalAlias = tbl.Rows[0]["DomainAlias"].ToString();
            }
            return portalAlias;
        }

        /// <summary>
        /// Runs before FormD decomposition, because decomposition plus mark removal would turn "ä"
        /// into "a" rather than "ae". "ß" has no decomposition at all.
        /// </summary>
        private static string umlautReplace(string input)
        {
            input = Regex.Replace(input, "Ä", "Ae", RegexOptions.None);
            input = Regex.Replace(input, "Ö", "Oe", RegexOptions.None);
            input = Regex.Replace(input, "Ü", "Ue", RegexOptions.None);
            input = Regex.Replace(input, "ä", "ae", RegexOptions.None);
            input = Regex.Replace(input, "ö", "oe", RegexOptions.None);
            input = Regex.Replace(input, "ü", "ue", RegexOptions.None);
            input = Regex.Replace(input, "ß", "ss", RegexOptions.None);
            return input;
        }
        public static string ReplaceNationalCharacters(string tabPath)
        {
            tabPath=umlautReplace(tabPath);
            // FormD splits accented letters into a base letter and combining marks, and the loop
            // drops the NonSpacingMark characters. For example "Café" becomes "Cafe" and "Müller"
            // (via umlautReplace) becomes "Mueller". Characters without a decomposition pass
            // through unchanged.
            var normalizedString = tabPath.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();
            for (int i = 0; i < normalizedString.Length; i++)
            {
                char c = normalizedString[i];
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Returns true with parsedUrl set to alias plus friendly path only for URLs that mention
        /// ArticleID and do not contain "ctl" (both checks ignore case). Every other case returns
        /// false with parsedUrl "".
        /// </summary>
        public static bool ParseFreeUrlEx(string urlToParse, out string parsedUrl, string pageExtension, string replaceChar, bool encodeNationalChars)
        {

            bool isRewrite = false;
            parsedUrl = "";
            string redirectUrl = "";
            string dupArticleId = null;
            string dupTabId = null;

            //try to parse url with articleId parameter
            if (Regex.IsMatch(urlToParse, "ArticleID", RegexOptions.IgnoreCase) & !Regex.IsMatch(urlToParse, "ctl", RegexOptions.IgnoreCase))
            {

                string usefulUrlPart = "";
                PortalAliasInfo objPortalAliasInfo = null;
                string urlWithoutProtocol = urlToParse.Replace("http://", "");
                string[] parts = urlWithoutProtocol.Split(Convert.ToChar("/"));
                if (parts.Length > 0)
                {
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (usefulUrlPart == "")
                        {
                            usefulUrlPart = parts[i];
                        }
                        else
                        {
                            usefulUrlPart = usefulUrlPart + "/" + parts[i];
                        }


                        if (objPortalAliasInfo == null)
                        {
                            objPortalAliasInfo = PortalSettings.GetPortalAliasInfo(usefulUrlPart);
                        }
                        else
                        {
                            PortalAliasInfo objPortalAliasInfoNew = PortalSettings.GetPortalAliasInfo(usefulUrlPart);
                            if (objPortalAliasInfoNew != null)
                            {
                                break;
                            }
                            else
                            {
                                usefulUrlPart = usefulUrlPart.Replace("/" + parts[i], "");
                            }
                        }

                    }
                    if (objPortalAliasInfo == null)
                    {
                        // No prefix matched an alias, so nothing is stripped later in the path
                        // branch.
                        usefulUrlPart = "";
                    }
                }


                string url = urlToParse;


                // A URL is taken as query form when it has "?" and no "/TabId/<digits>" before the
                // "?". For example "site.com/Default.aspx?TabId=5&ArticleID=7&page=2" takes this
                // branch, while "site.com/TabId/5/ArticleID/7/page/2/x.aspx" takes the path
                // branch.
                if (url.Contains("?") && !Regex.IsMatch(urlToParse, "^[^?]*/TabId/(\\d+)(.*)$", RegexOptions.IgnoreCase))
                {

                    url = url.Substring(url.IndexOf('?'), (url.Length - url.IndexOf('?')));
                    url = url.Replace("?", "");
                    // Empty pieces such as those from "&&" are dropped.
                    string[] urlRewriteParams = url.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                    int articleId = -1;
                    int tabId = -1;
                    string urlRewriteParamsS = "";
                    if (urlRewriteParams.Length > 0)
                    {
                        // TabId pairs are pulled out, and every other pair, ArticleID included, is
                        // rebuilt into urlRewriteParamsS in its original case.
                        // "TabId=5&ArticleID=7&page=2" gives tabId 5, articleId 7 and
                        // "?ArticleID=7&page=2".
                        for (int i = 0; i < urlRewriteParams.Length; i++)
                        {
                            if (!urlRewriteParams[i].ToLower().Contains("tabid="))
                            {
                            if (urlRewriteParamsS == "")
                            {
                                urlRewriteParamsS = urlRewriteParamsS + "?" + urlRewriteParams[i];
                            }
                            else
                            {
                                urlRewriteParamsS = urlRewriteParamsS + "&" + urlRewriteParams[i];
                            }
                            }
                            if (urlRewriteParams[i].ToLower().Contains("tabid="))
                            {
                                dupTabId = urlRewriteParams[i].ToLower().Replace("tabid=", string.Empty);
                                if (!String.IsNullOrEmpty(dupTabId))
                                {
                                    int.TryParse(dupTabId, out tabId);
                                    // Only a value that parses to exactly -1 clears the id here.
                                    if (tabId == -1)
                                    {
                                        dupTabId = null;
                                    }
                                }
                            }
                            else if (urlRewriteParams[i].ToLower().Contains("articleid="))
                            {

                                dupArticleId = urlRewriteParams[i].ToLower().Replace("articleid=", string.Empty);
                                if (!String.IsNullOrEmpty(dupArticleId))
                                {
                                    int.TryParse(dupArticleId, out articleId);
                                    if (articleId == -1)
                                    {
                                        dupArticleId = null;
                                    }
                                }
                            }
                            
                        }

                    }

                    var catLink = new CategoryLinks();
                    // A rewrite is attempted only when both ids were seen. Otherwise catLink keeps
                    // its "" fields and the method returns false.
                    if (dupArticleId != null && dupTabId != null)
                    {
                        catLink = GetArticlePathEx(pageExtension, replaceChar, encodeNationalChars, articleId, tabId);
                    }
                    
                    if (catLink.UrlRewrite == "" || catLink.Url == "")
                    {
                        return isRewrite;
                    }
                    // Parameters already in the target are removed. With target
                    // "/Default.aspx?TabId=5&ArticleID=7" and params "?ArticleID=7&page=2", this
                    // leaves "&page=2", so the target becomes
                    // "/Default.aspx?TabId=5&ArticleID=7&page=2".
                    string filteredParams = ReplaceUrlParams(catLink.UrlRewrite, urlRewriteParamsS);
                    redirectUrl = ReturnPortalAliasByTabId(tabId);
                    catLink.UrlRewrite = catLink.UrlRewrite + filteredParams.Replace("?", "&");
                    parsedUrl = redirectUrl + catLink.Url;
 
                    // Only the friendly side is lower-cased. UrlRewrite keeps its case.
                    if (convertToLowerCase())
                    {
                        catLink.Url = catLink.Url.ToLower();
                        parsedUrl = parsedUrl.ToLower();
                    }
                    try
                    {
                        ZalneLix_CB_FreeUrlRulesController _objFreeUrlRulesCtrl = new ZalneLix_CB_FreeUrlRulesController();
                        // The update-or-add logic picks the first stored rule whose target has an
                        // exact "articleid=<id>" piece after an "&". That rule is overwritten
                        // under the same CatRuleId, and otherwise a new rule is added. Stored
                        // targets have the domain alias removed.
                        System.Collections.ArrayList _objFreeUrlRules = _objFreeUrlRulesCtrl.GetByArticleId(articleId.ToString());
                        bool updated = false;
                        int catRuleId = -1;
                        foreach (ZalneLix_CB_FreeUrlRulesInfo rule in _objFreeUrlRules)
                        {
                            if (replaceRule(rule.UrlRewrite, articleId.ToString()))
                            {
                                catRuleId = rule.CatRuleId;
                                ZalneLix_CB_FreeUrlRulesInfo objfriendlyUrl = new ZalneLix_CB_FreeUrlRulesInfo();
                                objfriendlyUrl.TabId = tabId;
                                objfriendlyUrl.Url = catLink.Url;
                                objfriendlyUrl.UrlRewrite = (redirectUrl != "" ? catLink.UrlRewrite.Replace(redirectUrl, "") : catLink.UrlRewrite);
                                objfriendlyUrl.CatRuleId = rule.CatRuleId;
                                _objFreeUrlRulesCtrl.Update(objfriendlyUrl);
                                updated = true;
                                break;
                            }
                        }
                        int id;
                        if (updated)
                        {
                            id = catRuleId;
                        }
                        else
                        {
                            ZalneLix_CB_FreeUrlRulesInfo objfriendlyUrl = new ZalneLix_CB_FreeUrlRulesInfo();
                            objfriendlyUrl.TabId = tabId;
                            objfriendlyUrl.Url = catLink.Url;
                            objfriendlyUrl.UrlRewrite = (redirectUrl != "" ? catLink.UrlRewrite.Replace(redirectUrl, "") : catLink.UrlRewrite);
                            id = _objFreeUrlRulesCtrl.Add(objfriendlyUrl);
                        }

                        // A result of -1 from Add is handled by loading the rule that already owns
                        // this target and returning its Url instead.
                        if (id == -1)
                        {
                            //duplicate, UrlRewrite exists in DB, but with different ArticleId, get item and do redirect
                            ZalneLix_CB_FreeUrlRulesInfo rule = _objFreeUrlRulesCtrl.GetItemByUrlRewrite((redirectUrl != "" ? catLink.UrlRewrite.Replace(redirectUrl, "") : catLink.UrlRewrite));
                            if (rule != null)
                            {
                                parsedUrl = redirectUrl + rule.Url;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Callers receive only an ApplicationException that carries the original
                        // message.
                        throw new ApplicationException(ex.Message);
                    }
                    if (parsedUrl != "")
                    {
                        isRewrite = true;
                    }


                }
                else
                {

                    url= usefulUrlPart != "" ? url.Replace("http://" + usefulUrlPart, "") : url.Replace("http://", "");

                    string[] urlRewriteParams = url.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                    int articleId = -1;
                    int tabId = -1;
                    int tabIdIndex = -1;
                    int skipValueIndex = -1;
                    string urlRewriteParamsS = "";
                    bool tabIdFound = false;
                    if (urlRewriteParams.Length > 0)
                    {
                        // After the TabId segment, each segment is read as a name whose value is
                        // the next segment. Trace for the example: "ArticleID" adds
                        // "?ArticleID=7", "page" adds "&page=2", and "x.aspx" has no next segment
                        // so nothing is added. Segments before TabId are never copied as
                        // parameters.
                        for (int i = 0; i < urlRewriteParams.Length; i++)
                        {
                            if (tabIdFound == false)
                            {
                                tabIdFound = urlRewriteParams[i].ToLower().Contains("tabid");
                            }
                            if (tabIdFound && tabIdIndex == -1)
                            {
                                tabIdIndex = i + 1;
                            }
                            // skipValueIndex skips the value half of each name/value pair just
                            // consumed.
                            if (tabIdFound && !urlRewriteParams[i].ToLower().Contains("tabid") && i > tabIdIndex && i > skipValueIndex)
                            {
                                if (urlRewriteParams[i].ToLower().Contains("?"))
                                {
                                    // When a segment carries "?", the text after the first "?" in
                                    // the whole URL is appended as-is.
                                    string[] pathAndQuery = url.Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
                                    urlRewriteParamsS = urlRewriteParamsS + "&" + pathAndQuery[1];
                                }
                                else if (urlRewriteParamsS == "")
                                {
                                    if (i + 1 < urlRewriteParams.Length)
                                    {
                                        urlRewriteParamsS = urlRewriteParamsS + "?" + urlRewriteParams[i] + "=" + urlRewriteParams[i + 1];
                                    }
                                }
                                else
                                {
                                    if (i + 1 < urlRewriteParams.Length)
                                    {
                                        urlRewriteParamsS = urlRewriteParamsS + "&" + urlRewriteParams[i] + "=" + urlRewriteParams[i + 1];
                                    }
                                }
                                skipValueIndex = i + 1;
                            }
                            if (urlRewriteParams[i].ToLower().Contains("tabid"))
                            {
                                if (i + 1 < urlRewriteParams.Length)
                                {
                                    dupTabId = urlRewriteParams[i + 1];
                                    if (!String.IsNullOrEmpty(dupTabId))
                                    {
                                        int.TryParse(dupTabId, out tabId);
                                        if (tabId == -1)
                                        {
                                            dupTabId = null;
                                        }
                                    }
                                }
                            }
                            else if (urlRewriteParams[i].ToLower().Contains("articleid"))
                            {
                                if (i + 1 < urlRewriteParams.Length)
                                {
                                    dupArticleId = urlRewriteParams[i + 1];
                                    if (!String.IsNullOrEmpty(dupArticleId))
                                    {
                                        int.TryParse(dupArticleId, out articleId);
                                        if (articleId == -1)
                                        {
                                            dupArticleId = null;
                                        }
                                    }
                                }
                            }
      
                        }

                    }
                    var catLink = new CategoryLinks();
                    if (dupArticleId != null && dupTabId != null)
                    {
                        catLink= GetArticlePathEx(pageExtension, replaceChar, encodeNationalChars, articleId, tabId);
                    }
                   
                    if (catLink.UrlRewrite == "" || catLink.Url == "")
                    {
                        return isRewrite;
                    }
                    string filteredParams = ReplaceUrlParams(catLink.UrlRewrite, urlRewriteParamsS);
                    redirectUrl = ReturnPortalAliasByTabId(tabId);
                    catLink.UrlRewrite = catLink.UrlRewrite + filteredParams.Replace("?", "&");
                    parsedUrl = redirectUrl + catLink.Url;
                    //remove catpageindex(it's new param! in URL needed for category module)

                    catLink.UrlRewrite = Regex.Replace(catLink.UrlRewrite, "&catpageindex=1&", "&",RegexOptions.IgnoreCase);
                    if (convertToLowerCase())
                    {
                        catLink.Url = catLink.Url.ToLower();
                        parsedUrl = parsedUrl.ToLower();
                    }
                    try
                    {

                        ZalneLix_CB_FreeUrlRulesController _objFreeUrlRulesCtrl = new ZalneLix_CB_FreeUrlRulesController();
                        System.Collections.ArrayList _objFreeUrlRules = _objFreeUrlRulesCtrl.GetByArticleId(articleId.ToString());
                        bool updated = false;
                        int catRuleId = -1;
                        foreach (ZalneLix_CB_FreeUrlRulesInfo rule in _objFreeUrlRules)
                        {
                            if (replaceRule(rule.UrlRewrite, articleId.ToString()))
                            {
                                catRuleId = rule.CatRuleId;
                                ZalneLix_CB_FreeUrlRulesInfo objfriendlyUrl = new ZalneLix_CB_FreeUrlRulesInfo();
                                objfriendlyUrl.TabId = tabId;
                                objfriendlyUrl.Url = catLink.Url;
                                objfriendlyUrl.UrlRewrite = (redirectUrl != "" ? catLink.UrlRewrite.Replace(redirectUrl, "") : catLink.UrlRewrite);
                                objfriendlyUrl.CatRuleId = rule.CatRuleId;
                                _objFreeUrlRulesCtrl.Update(objfriendlyUrl);
                                updated = true;
                                break;
                            }
                        }
                        int id;
                        if (updated)
                        {
                            id = catRuleId;
                        }
                        else
                        {
                            ZalneLix_CB_FreeUrlRulesInfo objfriendlyUrl = new ZalneLix_CB_FreeUrlRulesInfo();
                            objfriendlyUrl.TabId = tabId;
                            objfriendlyUrl.Url = catLink.Url;
                            objfriendlyUrl.UrlRewrite = (redirectUrl != "" ? catLink.UrlRewrite.Replace(redirectUrl, "") : catLink.UrlRewrite);
                            id = _objFreeUrlRulesCtrl.Add(objfriendlyUrl);
                        }

                        if (id == -1)
                        {
                            //duplicate, UrlRewrite exists in DB, but with different ArticleId, get item and do redirect
                            ZalneLix_CB_FreeUrlRulesInfo rule = _objFreeUrlRulesCtrl.GetItemByUrlRewrite((redirectUrl != "" ? catLink.UrlRewrite.Replace(redirectUrl, "") : catLink.UrlRewrite));
                            if (rule != null)
                            {
                                parsedUrl = redirectUrl + rule.Url;
                            }
                        }
 
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException(ex.Message);
                    }
                    if (parsedUrl != "")
                    {
                        isRewrite = true;
                    }
                }
             
            }
               return isRewrite;
        }
        /// <summary>
        /// Builds the friendly path from the article title, plus the target
        /// "/Default.aspx?TabId=&lt;tab&gt;&amp;ArticleID=&lt;art&gt;". When the title is empty or
        /// null, both fields stay "" and ParseFreeUrlEx treats that as no rewrite.
        /// </summary>
        public static CategoryLinks GetArticlePathEx(string pageExtension, string replaceChar, bool encodeNationalChars, int artID, int tabID)
        {
            var returnCategoryLinks = new CategoryLinks();
            string ar_link = DataProvider.Instance().ZalneLix_CB_GetArticleTitle(artID);

            if (string.IsNullOrEmpty(ar_link))
            {
                return returnCategoryLinks;
            }
            
            //strip html tags
            ar_link = ar_link.StripHtml();
            //Fix double encoded string
            ar_link = ar_link.Replace("&nbsp;", " ");
            //limit the length of the file name
            if (ar_link.Length > 100)
            {
                // Titles longer than 100 characters are cut to their first 99.
                ar_link = ar_link.Substring(0, 99);
            }
        
           
            // Example with replaceChar "-": "Hello, World!" becomes "Hello,-World!".
            // replaceNotAllowedChars drops "!" and turns "," into "-", giving "Hello--World", and
            // ReplaceIllegalCharacters collapses that to "Hello-World". With extension ".aspx" the
            // Url is "/Hello-World.aspx".
            ar_link = ar_link.Replace(" ", replaceChar);
            ar_link = replaceNotAllowedChars(ar_link, replaceChar);
            ar_link = ReplaceIllegalCharacters(false, ar_link, replaceChar);
            // A tab is only present after the cleaning above, and it splits the link into path
            // segments. encodeNationalChars is applied to the finished link, as in GetCBTabPath.
            ar_link = Regex.Replace(ar_link, "\t", "/");

            var cleanUrl = "/" + ar_link + pageExtension;
            if (encodeNationalChars)
            {
                cleanUrl = ReplaceNationalCharacters(cleanUrl);
            }
            var urlRewrite = "/Default.aspx?TabId=" + tabID + "&ArticleID=" + artID;
            returnCategoryLinks = new CategoryLinks() { Url = cleanUrl, UrlRewrite = urlRewrite };
            
            return returnCategoryLinks;
        }
        //strip html tags
        public static string StripHtml(this string target)
        {
            // Entities are decoded before tags are removed, so encoded markup such as "&lt;b&gt;"
            // is also stripped. The decoding uses HttpContext.Current, which is set only while a
            // request is being processed. The lazy "<.*?>" removes each tag on its own and does
            // not match across line breaks.
            if (string.IsNullOrEmpty(target))
            {
                return string.Empty;
            }
            target = System.Web.HttpContext.Current.Server.HtmlDecode(target);
            return Regex.Replace(target, "<.*?>", string.Empty);
        }
        public static CategoryLinks GetCBTabPath(string pageExtension, string replaceChar, bool encodeNationalChars, int tabID, string txtSearch)
        {
            var returnCategoryLinks = new CategoryLinks();
            TabInfo tab = CacheUtils.GetTab(tabID);
            if (tab != null)
            {

                // For "Our Team" under "About" with "-": "//About//Our-Team" becomes
                // "/About/Our-Team", then "About/Our-Team", and the Url is "/About/Our-Team.aspx".
                // Cleaning runs per segment so that replaceNotAllowedChars does not turn the
                // separators into "-".
                string tabName = ReturnTabPathUsingReplaceChar(tab, replaceChar);
                tabName = tabName.Replace("//", "/").TrimStart(Convert.ToChar("/"));
                tabName = string.Join("/", Array.ConvertAll<string, string>(tabName.Split('/'), s => replaceNotAllowedChars(s, replaceChar)));
                tabName = ReplaceIllegalCharacters(false, tabName, replaceChar);
                if (!string.IsNullOrEmpty(txtSearch))
                {
                    txtSearch = ReplaceIllegalCharacters(false, txtSearch, replaceChar);
                    // Search text is cleaned and then joined with a literal "-", whatever
                    // replaceChar is.
                    tabName = tabName + "-" + txtSearch;
                }
                var cleanUrl = "/" + tabName + pageExtension;
                if (encodeNationalChars)
                {
                    cleanUrl = ReplaceNationalCharacters(cleanUrl);
                }
                // An unknown tab id yields "" for both fields.
                var urlRewrite = "/Default.aspx?TabId=" + tabID;
                returnCategoryLinks = new CategoryLinks() {Url = cleanUrl, UrlRewrite = urlRewrite};
            }
            return returnCategoryLinks;
        }
        /// <summary>
        /// Remove duplicated url params
        /// </summary>
        /// <param name="pUrl"></param>
        /// <param name="pUrlParams"></param>
        /// <returns></returns>
        public static string ReplaceUrlParams(string pUrl, string pUrlParams)
        {
            // Each non-empty pair is regex-escaped and, if it appears anywhere in pUrl (ignoring
            // case), removed from the parameter string. The "&name=value" form is removed first,
            // then "?name=value" if the pair still matches. The result may begin with "&" once the
            // leading pair is gone.
            string url = pUrlParams;
            string[] paramsS = pUrlParams.Replace("?", "").Split('&');
            foreach (var param in paramsS)
            {
                if (param != "")
                {
                    string paramPattern = Regex.Escape(param);
                    if (Regex.IsMatch(pUrl, paramPattern, RegexOptions.IgnoreCase))
                    {
                        url = Regex.Replace(url, "&" + paramPattern, "", RegexOptions.IgnoreCase);
                        if (Regex.IsMatch(url, paramPattern, RegexOptions.IgnoreCase))
                        {
                            url = Regex.Replace(url, "\\?" + paramPattern, "", RegexOptions.IgnoreCase);
                        }
                    }
                }
            }
            return url;
        }
        private static string replaceNotAllowedChars(string input, string replaceChar)
        {
            // Backtick, dot, parentheses and asterisk are deleted before the character classes
            // run, so a "." is never turned into replaceChar.
            input = Regex.Replace(input, "`", "");
            input = Regex.Replace(input, "\\.", "");
            input = Regex.Replace(input, "\\(", "");
            input = Regex.Replace(input, "\\)", "");
            input = Regex.Replace(input, "\\*", "");
            // Characters in the first class are deleted. URL delimiters in the second class,
            // including "/", become replaceChar, so GetCBTabPath applies this to each "/"-separated
            // segment of the joined path.
            return
                Regex.Replace(
                    Regex.Replace(
                        input.Replace("[L]", "").Replace("Log Viewer", "Event Viewer").Replace(" ", replaceChar),
                        "([\\´\\!\\:\\;\\'\\`\\%\\\"])",
                        ""), "([\\´\\&\\$\\+\\,\\/\\=\\?\\@\\~\\#\\<\\>\\\\\\.\\\\*])", replaceChar);
        }
        private static bool convertToLowerCase()
        {
            // The key is the one CBPluginEdit writes, passed with "True" as the second argument.
            // Convert.ToBoolean accepts "True" and "False" in any case and throws FormatException
            // on other text.
            return
                Convert.ToBoolean(DataProvider.Instance().ZalneLix_CB_GetModuleSetting(ZalneLix.CB.SEOUP.Plugin.Utils.Consts._c_ZALNELIX_CB_CONVERT_UPPER_TO_LOWER, true.ToString()));
        }
        private static bool replaceRule(string url, string artId)
        {
            // The stored target is split on "&" and each piece is compared in full after
            // lower-casing. For "/Default.aspx?TabId=5&ArticleID=7" and artId "7", "articleid=7"
            // matches, while "ArticleID=71" would not. A pair placed right after "?" never matches
            // because the "?" stays part of its piece.
            bool replace = false;
            string[] paramsS = url.Split('&');
            foreach (var param in paramsS)
            {
                if (param.ToLower().Equals("articleid=" + artId))
                {
                    replace = true;
                    break;
                }
            }
            return replace;
        }
    }

    public class CategoryLinks
    {
        /// <summary>
        /// Both fields start as "" so callers can test for "" instead of null. Url is the friendly
        /// path and UrlRewrite is the Default.aspx target.
        /// </summary>
        public CategoryLinks()
        {
            Url = "";
            UrlRewrite = "";
        }
        public string Url { get; set; }
        public string UrlRewrite { get; set; }
    }
}
