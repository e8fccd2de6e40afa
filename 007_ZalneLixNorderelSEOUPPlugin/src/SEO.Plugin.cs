using System;
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;
using System.Web;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Common.Utilities;
using DotNetNuke.HttpModules.Config;
using System.Text.RegularExpressions;
using ZalneLix.Norderel.SEOUP.Plugin.Utils;

namespace ZalneLix.Norderel.SEOUP.Plugin
{
    #region Version specific calling methods
    /// <summary>
    /// Entry points called by the friendly-URL HttpModule; the 42x methods return true only when
    /// this plugin supplies the rewritten or redirect URL.
    /// </summary>
    public class SEOPlugin
    {
        #region FU075 interface methods
        /// <summary>
        /// ParseUrl() method is mandatory. It parses the given url according 
        /// to the url rewrite expression used by the custom HttpModule.
        /// </summary>
        /// <param name="urlToParse">Given url</param>
        /// <param name="parsedUrl">Parsed url</param>
        /// <param name="pageExtension">Page extension</param>
        /// <param name="replaceChar">Char to replace spaces</param>
        /// <param name="encodeNationalChars">Replace special chars long strings with only alphanumeric ones</param>
        /// <returns>Success status</returns>
        public bool ParseUrl42x(string urlToParse, out string parsedUrl, string pageExtension, string replaceChar, bool encodeNationalChars)
        {

            try
            {
                // The site root and an empty path are never friendly catalog URLs, so the module
                // handles them itself.
                if (urlToParse == "/" || urlToParse == "")
                {
                    parsedUrl = "";
                    return false;
                }

                // Advanced search URLs skip the filter check and always go on to rule parsing.
                if (!Regex.IsMatch(urlToParse, Consts._c_AdvancedSearch_ControlName, RegexOptions.IgnoreCase))
                {
                    // URLs matching the configured exclusion filters are left to the platform; an
                    // edit-control path ("ctl/") also clears the module cache so edits show at
                    // once.
                    if (Regex.IsMatch(urlToParse, Utils.CacheUtils.GetModuleSettings(Consts._c_ZALNELIX_NORDEREL_RegexFilters, Consts._c_ZALNELIX_NORDEREL_DefaultRegexFilters), RegexOptions.IgnoreCase))
                    {
                        parsedUrl = "";
                        if (Regex.IsMatch(urlToParse, "ctl/", RegexOptions.IgnoreCase))
                        {
                            Utils.CacheUtils.RemoveCacheModuleItems();
                        }
                        return false;
                    }

                }



                return Utils.PluginUtils.ParseFreeUrlEx(urlToParse, out parsedUrl, pageExtension, replaceChar, encodeNationalChars);

            }
            catch (Exception ex)
            {
                ExceptionLogController exC = new ExceptionLogController();
                exC.AddLog(ex);

                // Rethrown as a plain Exception, so callers get only the message; the stack trace
                // is kept only in the event log.
                throw new Exception(ex.Message);


            }

        }
        /// <summary>
        /// ParseRewriteUrl() is not mandatory. 
        /// If it is missing, HttpModule will be build the PortalAlias property with 
        /// the main PortalAlias of the portal. It can be used for custom PortalAlias handling.
        /// </summary>
        /// <param name="urlToParse">Given url</param>
        /// <param name="sendTo">Send to</param>
        /// <param name="parsedUrl">Parsed url</param>
        /// <param name="pageExtension">Page extension</param>
        /// <param name="replaceChar">Char to replace spaces</param>
        /// <param name="encodeNationalChars">Replace special chars long strings with only alphanumeric ones</param>
        /// <returns>Success status</returns>
        public bool ParseRewriteUrl42x(string urlToParse, string sendTo, out string parsedUrl, string pageExtension, string replaceChar, bool encodeNationalChars)
        {
            bool success = false;
            string[] urlParts;
            string rurl;
            PortalAliasInfo portalAlias, longestAlias;
            int portalId;
            string fixUrl;
            Data.ZalneLix_Norderel_FreeUrlRulesController CatRules;
            Data.ZalneLix_Norderel_FreeUrlRulesInfo CatRule;
            parsedUrl = "";

            try
            {
                // Root, script-resource (.axd) and script (.js) requests never go through rule
                // lookup.
                if (urlToParse == "/" || Regex.IsMatch(urlToParse, Regex.Escape(".axd"), RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse, Regex.Escape(".js"), RegexOptions.IgnoreCase))
                {

                    return false;
                }


                //**********
                //we want to see only the friendly urls like:
                ///catalog/Action-games_110.aspx
                //because on page Default.aspx which contain catalog information
                //we have multiple expressions in which ?tabid is mentioned
                //are two.

                rurl = "";
                // For classic /TabId/ URLs the result of ParseFreeUrlEx is discarded and success
                // stays false either way; only parsedUrl may change, and the code below still
                // runs.
                if (System.Text.RegularExpressions.Regex.IsMatch(urlToParse, "^[^?]*/TabId/(\\d+)(.*)$", RegexOptions.IgnoreCase))
                {
                    if (System.Text.RegularExpressions.Regex.IsMatch(urlToParse, Utils.CacheUtils.GetModuleSettings(Consts._c_ZALNELIX_NORDEREL_RegexFilters, Consts._c_ZALNELIX_NORDEREL_DefaultRegexFilters), RegexOptions.IgnoreCase))
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(urlToParse, "ctl/", RegexOptions.IgnoreCase))
                        {
                            CacheUtils.RemoveCacheModuleItems();
                        }
                        parsedUrl = "";
                        return false;
                    }

                    if (Utils.PluginUtils.ParseFreeUrlEx(urlToParse + sendTo, out parsedUrl, pageExtension, replaceChar, encodeNationalChars))
                    {
                        success = false;// go to typical Free Url
                    }
                    else
                    {
                        success = false; //go to Typical DNN Url Processing
                    }
                }
                //let the other expressions pass the rest of this part...


                urlParts = urlToParse.Split(Convert.ToChar("/"));

                //will be used to store the four different portal aliases that are 
                //available in the whole website.
                //one with the domain+folder+additional folder
                //two with the domain+folder
                //three with the domain+additional folder
                //four with the domain.
                portalAlias = null;
                longestAlias = null;
                portalId = Null.NullInteger;


                //split the url in only two parts - domain and folder if there is one. the other is cut out.
                //because the expression we are using is not precise enough to cover all the cases, here
                //is doneanother check. Parts are build. check what PortalAlias can exist in the system by 
                //removing one more hierarchical level.
                if (urlParts.Length > 0)
                {
                    // Builds the host path one segment at a time. The first segment that yields an
                    // alias becomes portalAlias; after that, the first longer prefix that also
                    // resolves becomes longestAlias and stops the loop, and a failing segment is
                    // removed again so the next one is tried.
                    foreach (string part in urlParts)
                    {
                        if (rurl == "")
                        {
                            rurl = part;
                        }
                        else
                        {
                            rurl = rurl + "/" + part;
                        }

                        if (portalAlias == null)
                        {
                            portalAlias = PortalAliasController.GetPortalAliasInfo(rurl);
                        }
                        else
                        {
                            longestAlias = PortalAliasController.GetPortalAliasInfo(rurl);
                            if (longestAlias != null)
                            {
                                break;
                            }
                            else
                            {
                                // String.Replace removes every occurrence of "/part", not only the
                                // trailing one, so a repeated segment name also shortens the
                                // earlier prefix.
                                rurl = rurl.Replace("/" + part, "");
                            }
                        }

                    }
                }

                // rurl is used as a regular expression here, so characters such as "." in the host
                // match any character.
                fixUrl = rurl != "" ? Regex.Replace(urlToParse, rurl, "") : urlToParse;

                // Nothing left after the alias means a portal home page, which has no catalog
                // rule.
                if (fixUrl == "/")
                {
                    return false;
                }

                //if there are listed PortalAlias in the list, get the PortalID with which we will open the database
                if (portalAlias == null && longestAlias == null)
                {
                    return false;
                }

                if (portalAlias != null)
                {
                    portalId = portalAlias.PortalID;
                }

                // The longer alias wins, so a child portal in a subfolder takes priority over its
                // parent domain.
                if (longestAlias != null)
                {
                    portalId = longestAlias.PortalID;
                }

                // now we are getting the data from the database from the different Plugin tables.
                // here are also applied different rules so that we can define the 
                // urlRewrite string with append string, what will be handled by the httpmodule

                CatRules = new Data.ZalneLix_Norderel_FreeUrlRulesController();


                // First tries an exact match including the appended sendTo string, then falls back
                // to the path alone.
                CatRule = CatRules.GetItemByUrl(fixUrl + sendTo, portalId);
                if (CatRule == null)
                {
                    CatRule = CatRules.GetItemByUrl(fixUrl, portalId);
                }

                if (CatRule != null)
                {
                    // The stored rewrite is URL-encoded and made app-relative for the HttpModule.
                    parsedUrl = "~/" + HttpUtility.UrlEncode(CatRule.UrlRewrite);

                }
                if (parsedUrl != "")
                {
                    success = true;
                }

                return success;


            }
            catch (Exception ex)
            {
                ExceptionLogController exC = new ExceptionLogController();
                exC.AddLog(ex);

                throw new Exception(ex.Message);


            }

        }

        /// <summary>
        /// ParseRewriteUrl() is not mandatory. 
        /// If it is missing, HttpModule will be build the PortalAlias property with 
        /// the main PortalAlias of the portal. It can be used for custom PortalAlias handling.
        /// </summary>
        /// <param name="urlToParse">Given url</param>
        /// <param name="sendTo">Send to</param>
        /// <param name="parsedUrl">Parsed url</param>
        /// <param name="pageExtension">Page extension</param>
        /// <param name="replaceChar">Char to replace spaces</param>
        /// <param name="encodeNationalChars">Replace special chars long strings with only alphanumeric ones</param>
        /// <returns>Success status</returns>
        public bool ParseRewriteUrlEx42x(string urlToParse, string sendTo, out string parsedUrl, string pageExtension, string replaceChar, bool encodeNationalChars, out int httpStatus)
        {

            bool success = false;
            string[] urlParts;
            string rurl;
            PortalAliasInfo portalAlias, longestAlias;
            int portalId;
            string fixUrl;
            Data.ZalneLix_Norderel_FreeUrlRulesController CatRules;
            Data.ZalneLix_Norderel_FreeUrlRulesInfo CatRule;
            parsedUrl = "";
            // Defaults to 200 so every early return reports a plain rewrite.
            httpStatus = 200;
            try
            {
                if (urlToParse == "/" || Regex.IsMatch(urlToParse, Regex.Escape(".axd"), RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse, Regex.Escape(".js"), RegexOptions.IgnoreCase))
                {

                    return false;
                }


                //**********
                //we want to see only the friendly urls like:
                ///catalog/Action-games_110.aspx
                //because on page Default.aspx which contain catalog information
                //we have multiple expressions in which ?tabid is mentioned
                //are two.

                rurl = "";
                if (System.Text.RegularExpressions.Regex.IsMatch(urlToParse, "^[^?]*/TabId/(\\d+)(.*)$", RegexOptions.IgnoreCase))
                {

                    if (System.Text.RegularExpressions.Regex.IsMatch(urlToParse, CacheUtils.GetModuleSettings(Consts._c_ZALNELIX_NORDEREL_RegexFilters, Consts._c_ZALNELIX_NORDEREL_DefaultRegexFilters), RegexOptions.IgnoreCase))
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(urlToParse, "ctl/", RegexOptions.IgnoreCase))
                        {
                            CacheUtils.RemoveCacheModuleItems();
                        }
                        parsedUrl = "";
                        return false;
                    }

                    if (Utils.PluginUtils.ParseFreeUrlEx(urlToParse + sendTo, out parsedUrl, pageExtension, replaceChar, encodeNationalChars))
                    {
                        success = false;// go to typical Free Url
                    }
                    else
                    {
                        success = false; //go to Typical DNN Url Processing
                    }
                }
                //let the other expressions pass the rest of this part...


                urlParts = urlToParse.Split(Convert.ToChar("/"));

                //will be used to store the four different portal aliases that are 
                //available in the whole website.
                //one with the domain+folder+additional folder
                //two with the domain+folder
                //three with the domain+additional folder
                //four with the domain.
                portalAlias = null;
                longestAlias = null;
                portalId = Null.NullInteger;


                //split the url in only two parts - domain and folder if there is one. the other is cut out.
                //because the expression we are using is not precise enough to cover all the cases, here
                //is doneanother check. Parts are build. check what PortalAlias can exist in the system by 
                //removing one more hierarchical level.
                if (urlParts.Length > 0)
                {
                    foreach (string part in urlParts)
                    {
                        if (rurl == "")
                        {
                            rurl = part;
                        }
                        else
                        {
                            rurl = rurl + "/" + part;
                        }

                        if (portalAlias == null)
                        {
                            portalAlias = PortalAliasController.GetPortalAliasInfo(rurl);
                        }
                        else
                        {
                            longestAlias = PortalAliasController.GetPortalAliasInfo(rurl);
                            if (longestAlias != null)
                            {
                                break;
                            }
                            else
                            {
                                // Unlike ParseRewriteUrl42x, the scan stops at the first failing
                                // longer prefix instead of trying the remaining segments.
                                rurl = rurl.Replace("/" + part, "");
                                break;
                            }
                        }

                    }
                }

                fixUrl = rurl != "" ? Regex.Replace(urlToParse, rurl, "") : urlToParse;

                if (fixUrl == "/")
                {
                    return false;
                }

                //if there are listed PortalAlias in the list, get the PortalID with which we will open the database
                if (portalAlias == null && longestAlias == null)
                {
                    return false;
                }

                if (portalAlias != null)
                {
                    portalId = portalAlias.PortalID;
                }

                if (longestAlias != null)
                {
                    portalId = longestAlias.PortalID;
                }

                // now we are getting the data from the database from the different Plugin tables.
                // here are also applied different rules so that we can define the 
                // urlRewrite string with append string, what will be handled by the httpmodule

                CatRules = new Data.ZalneLix_Norderel_FreeUrlRulesController();


                CatRule = CatRules.GetItemByUrl(fixUrl + sendTo, portalId);
                if (CatRule == null)
                {
                    CatRule = CatRules.GetItemByUrl(fixUrl, portalId);
                }

                if (CatRule != null)
                {
                    parsedUrl = "~/" + HttpUtility.UrlEncode(CatRule.UrlRewrite);
                    httpStatus = CatRule.HttpStatus;
                    var defaultRewrite = true;
                    // Category rules carrying a page index or a text search never redirect; they
                    // are always served with status 200.
                    if (CatRule.ProductId == -1)
                    {
                        defaultRewrite = CatRule.UrlRewrite.IndexOf("&catpageindex") == -1 && !CatRule.UrlRewrite.ToLower().Contains("txtsearch")  ;
                    }                    
                    httpStatus = defaultRewrite ? httpStatus : 200; 

                    // For a 301 the rule is followed to the rule for the same target that is
                    // served with 200, and its Url becomes the redirect target.
                    if (httpStatus == 301 && defaultRewrite)
                    {
                        //try to resolve an existing redirect chain
                        CatRule = CatRules.GetItem200ByCatRuleId(CatRule.CatRuleId);
                        if (CatRule != null)
                        {
                            parsedUrl = CatRule.Url;
                            // Keeps any folder part of the matched alias by removing the request
                            // host (and port) from rurl, so "example.com/shop" plus "/x.aspx" gives
                            // "/shop/x.aspx".
                            parsedUrl = rurl.Replace(HttpContext.Current.Request.Url.Authority, "") + parsedUrl;
                        }
                        else
                        {
                            // No 200 rule to redirect to, so success stays false and the
                            // HttpModule handles the request.
                            parsedUrl = "";
                        }
                    }
                }
                if (parsedUrl != "")
                {
                    success = true;
                }

                return success;


            }
            catch (Exception ex)
            {
                ExceptionLogController exC = new ExceptionLogController();
                exC.AddLog(ex);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Enable() method is not mandatory. It is used 
        /// for custom changes to DNN and IIS settings to 
        /// support the url rewrite expressions used by the 
        /// HttpModule.
        /// In the Friendly URL Provide Settings Control can be enabled.
        /// </summary>
        /// <param name="PageExtension">Page extension</param>
        /// <param name="ReplaceChar">Char to replace spaces</param>
        /// <param name="encodeNationalChars">Replace special chars long strings with only alphanumeric ones</param>
        /// <param name="exceptionMsg">Exception string in case of failure</param>
        /// <returns>Success status</returns>
        public bool Enable42x(string PageExtension, string ReplaceChar, bool encodeNationalChars, ref string exceptionMsg)
        {
            bool success = false;

            try
            {
                // Needs no DNN or IIS changes, so enabling always reports success.
                success = true;
            }
            catch (Exception ex)
            {
                exceptionMsg = ex.StackTrace + Environment.NewLine + ex.Message;

                return success;

            }

            return success;
        }

        private string getFriendlyQueryString(string path)
        {
            // Tries rewriter rules in configuration order and uses only the first whose LookFor
            // matches the whole path.
            RewriterRuleCollection rules = RewriterConfiguration.GetConfig().Rules;
            string strOutgoingUrl = "";

            //walk the rules...
            for (int i = 0; i <= rules.Count - 1; i++)
            {
                //build the look for expression
                string lookFor = "^" + rules[i].LookFor + "$";
                //build the regex to match the url
                Regex re = new Regex(lookFor, RegexOptions.IgnoreCase);
                //check for a match
                if (re.IsMatch(path))
                {
                    //get the match
                    System.Text.RegularExpressions.Match match = re.Match(path);
                    //grab the whole querystring after the rewrite (example: tabid=2&productid32)
                    string qryStr = match.Groups[2].Value;
                    //make sure there is something in it before proceeding.
                    //We don't want to throw a null value into the mix.
                    if (qryStr.Trim().Length > 0)
                    {
                        qryStr = qryStr.Replace(@"\", "/");
                        string[] queryParts = qryStr.Split('/');
                        string strSeperator, queryKey, queryValue;
                        // Starts at index 1 because the path starts with "/", so index 0 is empty.
                        // Segments are read as key/value pairs, so "/tabid/2/productid/32" builds
                        // "?tabid=2&productid=32".
                        for (int j = 1; j <= queryParts.Length - 1; j++)
                        {
                            if (queryParts[j].ToLower().IndexOf(".aspx") == -1)
                            {
                                queryKey = queryParts[j].Trim();
                                // A key already in the query string is skipped, so a repeated key
                                // keeps its first value.
                                if (queryKey.Length > 0 && strOutgoingUrl.ToLower().IndexOf("?" + queryKey.ToLower() + "=") == -1 & strOutgoingUrl.ToLower().IndexOf("&" + queryKey.ToLower() + "=") == -1)
                                {
                                    strSeperator = strOutgoingUrl.IndexOf("?") != -1 ? "&" : "?";
                                    strOutgoingUrl = strOutgoingUrl + strSeperator + queryKey;
                                    queryValue = "";
                                    if (j < queryParts.Length - 1)
                                    {
                                        j++;
                                        if (queryParts[j].Trim() != "")
                                        {
                                            queryValue = queryParts[j].Trim();
                                        }
                                    }
                                    if (queryValue.Length > 0)
                                    {
                                        strOutgoingUrl = strOutgoingUrl + "=" + queryValue;
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
            }
            // The built query string is discarded; this method always returns an empty string.
            return "";



        }
        #endregion
    }
    #endregion

}
