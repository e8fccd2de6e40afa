/*
 * Provides the URL hooks of a friendly-URL provider. ParseUrl42x turns an internal address into a
 * friendly one, ParseRewriteUrl42x maps an incoming friendly address back to an internal target,
 * and Enable42x simply reports success. Both parse methods first turn down addresses that look
 * like login, control, edit or resource requests. Exceptions from PluginUtils.ParseFreeUrlEx are
 * appended to a text log under the application's DesktopModules folder and then rethrown.
 */
using System;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;

using ZalneLix.CB.SEOUP.Plugin.Utils;

namespace ZalneLix.CB.SEOUP.Plugin
{
    public class SEOPlugin
    {
        
        /// <summary>
        /// Returns true with the friendly address in parsedUrl when ParseFreeUrlEx produces one;
        /// root, empty and excluded addresses return false with parsedUrl empty.
        /// </summary>
        public bool ParseUrl42x(string urlToParse, out string parsedUrl, string pageExtension, string replaceChar, bool encodeNationalChars)
        {
            if (urlToParse == "/" || urlToParse == "")
            {
                parsedUrl = "";
                return false;
            }
            // Each pattern is a case-insensitive match anywhere in the address, so any path
            // containing "login" or "ctl/", for example, is turned down.
            if (Regex.IsMatch(urlToParse, "login", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse, "ctl/", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse, "ctli/", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse, "returnurl", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse, "CB_ART_CONTENT_EDIT", RegexOptions.IgnoreCase))
            {
                parsedUrl = "";
                return false;
            }
            parsedUrl = "";
            bool returnValue = false;
            try
            {
                returnValue = PluginUtils.ParseFreeUrlEx(urlToParse, out parsedUrl, pageExtension, replaceChar, encodeNationalChars);
            }
            catch (Exception ex)
            {
                // Builds the log path from the application root; the folder is created if it is
                // absent, and the file is created on the first failure and appended to after that.
                string exceptionLogPath = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\" + "exceptionsCBPlugin.txt";
                if (!Directory.Exists((HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\")))
                {
                    Directory.CreateDirectory((HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\"));
                }
                StreamWriter w;
                if (!File.Exists(exceptionLogPath))
                {
                    w = File.CreateText(exceptionLogPath);
                }
                else
                {
                    w = File.AppendText(exceptionLogPath);
                }

                w.WriteLine("[" + String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", DateTime.Now) + "]:  " + ex.Message + "\r\n" + ex.StackTrace);
                w.Close();
                // Rethrows after logging, so the caller still receives the exception.
                throw ex;
            }
            return returnValue;
        }
        
        /// <summary>
        /// Maps an incoming friendly address back to an internal page. It strips the portal alias
        /// from the front and then looks the rest up in the rewrite rules table. Returns true when
        /// a rule was found, and then parsedUrl is "~/" plus the rule's UrlRewrite. A /TabId/ address
        /// that PluginUtils.ParseFreeUrlEx turns into a friendly one also returns true, with that
        /// address, which the provider then redirects to.
        /// </summary>
        public bool ParseRewriteUrl42x(string urlToParse, string sendTo, out string parsedUrl, string pageExtension, string replaceChar, bool encodeNationalChars)
        {
            bool returnValue = false;
            parsedUrl = "";

            // These are regular expressions matched anywhere in the address, so the dot matches
            // any character; a path containing "xjs" or ".json", for example, also returns false.
            if (urlToParse == "/" || Regex.IsMatch(urlToParse, ".axd", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse, ".js", RegexOptions.IgnoreCase))
            {
                return false;
            }
            string urlFriendlyPortion = "";
            // Only addresses whose path before any '?' contains /TabId/ followed by digits go
            // through ParseFreeUrlEx here.
            if (Regex.IsMatch(urlToParse, "^[^?]*/TabId/(\\d+)(.*)$", RegexOptions.IgnoreCase))
            {
                // The exclusion test runs on the address joined with sendTo, and it also turns
                // down "Host", which ParseUrl42x does not.
                if (Regex.IsMatch(urlToParse + sendTo, "login", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse + sendTo, "ctl/", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse + sendTo, "ctli/", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse + sendTo, "returnurl", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse + sendTo, "Host", RegexOptions.IgnoreCase) || Regex.IsMatch(urlToParse + sendTo, "CB_ART_CONTENT_EDIT", RegexOptions.IgnoreCase))
                {
                    parsedUrl = "";
                    return false;
                }
                try
                {
                    returnValue = PluginUtils.ParseFreeUrlEx(urlToParse + sendTo, out parsedUrl, pageExtension, replaceChar, encodeNationalChars);
                    // The result flag is discarded, but parsedUrl keeps ParseFreeUrlEx's output;
                    // if no rule matches below, that non-empty value still makes the method return
                    // true, and a matching rule overwrites it.
                    returnValue = false;
                }
                catch (Exception ex)
                {
                    string exceptionLogPath = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\" + "exceptionsCBPlugin.txt";
                    if (!Directory.Exists((HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\")))
                    {
                        Directory.CreateDirectory((HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\"));
                    }
                    StreamWriter w;
                    if (!File.Exists(exceptionLogPath))
                    {
                        w = File.CreateText(exceptionLogPath);
                    }
                    else
                    {
                        w = File.AppendText(exceptionLogPath);
                    }

                    w.WriteLine("[" + String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}", DateTime.Now) + "]:  " + ex.Message + "\r\n" + ex.StackTrace);
                    w.Close();
                    throw ex;
                }
            }
            // Rebuilds the address one '/'-separated chunk at a time to find the portal alias
            // prefix. Until an alias matches, chunks keep accumulating. After a match, each next
            // chunk is tried: if the longer prefix is also an alias the loop stops, and if not the
            // chunk is removed again. Example: for "site.com/about", where only "site.com" is an
            // alias, urlFriendlyPortion ends as "site.com".
            string[] urlChunks = urlToParse.Split(System.Convert.ToChar("/"));
            DotNetNuke.Entities.Portals.PortalAliasInfo dnnPortalAlias = null;
            if (urlChunks.Length > 0)
            {
                foreach (string urlChunk in urlChunks)
                {

                    if (urlFriendlyPortion == "")
                    {
                        urlFriendlyPortion = urlChunk;
                    }
                    else
                    {
                        urlFriendlyPortion = urlFriendlyPortion + "/" + urlChunk;
                    }

                    // Was a VALID Domain found yet?
                    if (dnnPortalAlias == null)
                    {
                        dnnPortalAlias = DotNetNuke.Entities.Portals.PortalSettings.GetPortalAliasInfo(urlFriendlyPortion);
                    }
                    else
                    {
                        DotNetNuke.Entities.Portals.PortalAliasInfo tmp = DotNetNuke.Entities.Portals.PortalSettings.GetPortalAliasInfo(urlFriendlyPortion);

                        // Yes ... so the urlFriendlyPortion is probably part of the original $url
                        if (tmp != null)
                        {
                            break;
                        }
                        else
                        {
                            // No ...
                            urlFriendlyPortion = urlFriendlyPortion.Replace("/" + urlChunk, "");
                            continue;
                        }
                    }
                } // foreach(...)
            }
            string strUrlPage;
            if (urlFriendlyPortion != "")
            {
                // The alias portion is used as a regex pattern, so every match is removed, not
                // only the leading one; in the example, "site.com/about" becomes "/about".
                strUrlPage = Regex.Replace(urlToParse, urlFriendlyPortion, "");
            }
            else
            {
                strUrlPage = urlToParse;
            }
            // An address that is only the alias plus a slash is the portal root and is not
            // rewritten.
            if (strUrlPage == "/")
            {
                return false;
            }

            ZalneLix.CB.SEOUP.Plugin.Data.ZalneLix_CB_FreeUrlRulesController rules = new ZalneLix.CB.SEOUP.Plugin.Data.ZalneLix_CB_FreeUrlRulesController();

            // Tries the page with sendTo appended first, so a rule stored with its query text wins
            // over a rule for the bare page.
            var rule = rules.GetItemByUrl(strUrlPage + sendTo) ?? rules.GetItemByUrl(strUrlPage);
            if (rule != null)
            {
                parsedUrl = "~/" + rule.UrlRewrite;
            }
            if (parsedUrl != "")
            {
                returnValue = true;
            }
            return returnValue;
        }
        
        /// <summary>
        /// Always returns true and leaves exceptionMsg as it was passed in; the try block holds
        /// nothing that can throw.
        /// </summary>
        public bool Enable42x(string pageExtension, string replaceChar, bool encodeNationalChars, ref string exceptionMsg)
        {
            bool returnValue = false;
            try
            {
                returnValue = true;
            }
            catch (Exception ex)
            {
                exceptionMsg = ex.StackTrace + "\r\n" + ex.Message;
                return returnValue;
            }
            return true;
        }
  }
}
