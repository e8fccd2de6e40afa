/*
 * Serves a portal's sitemap over HTTP. ProcessRequest checks the domain license, finds the portal
 * from its alias, loads that portal's sitemap module settings and builds the whole sitemap as one
 * XML string. If the string has more url entries or more characters than the limits in Constants,
 * the handler strips the wrapper and cuts the lines into chunks that never split an entry. Each
 * chunk goes through saveSiteMapFile, which writes it under the portal home folder and adds its
 * address to a shared index list. The response is then a sitemap index; otherwise the sitemap
 * itself is sent.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;

using System.IO;
using System.Text.RegularExpressions;
using System.Collections;
using DotNetNuke.Entities.Portals;
using ZalneLix.SEO.SiteMap;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Consts;
using ZalneLix.SEO.SiteMap.Utils;
using ZalneLix.SEO.SiteMap.Utils.Licensing;

namespace ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler
{
    public class GoogleSiteMapHandler : IHttpHandler
    {

        #region IHttpHandler Members

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request, so nothing
        /// is shared between requests through this object.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            //check license
            HttpRequest oReq = context.Request;
            HttpResponse oRes = context.Response;

            string domainName = DotNetNuke.Common.Globals.GetDomainName(oReq);

            // An unregistered domain is still served until the evaluation for the request host
            // expires. After that the response is an empty body with an XML content type.
            if (LicenseTools.IsDomainRegistered(domainName) == false)
            {
                if (LicenseTools.IsEvaluationExpired(oReq.Url.Host))
                {
                    oRes.ClearHeaders();
                    oRes.ClearContent();
                    oRes.ContentType = "text/xml";
                    oRes.Write(string.Empty);
                    return;
                }

            }

            // When no alias matches the domain, the else branch writes a plain error text instead
            // of XML.
            PortalAliasInfo portalAlias = PortalAliasController.Instance.GetPortalAlias(domainName);
            if (portalAlias != null)
            {
                PortalSettings ps = PortalController.Instance.GetCurrentPortalSettings();
                // Without current portal settings, a PortalSettings is built from the alias with
                // tab id -1 and stored in the request items. The same ps also supplies the file
                // paths in saveSiteMapFile.
                if (ps == null)
                {
                    ps = new PortalSettings(-1, portalAlias);
                    context.Items.Add("PortalSettings", ps);
                }

                Data.DataProvider dp = ZalneLix.SEO.SiteMap.Data.DataProvider.Instance();
                // The settings come from the sitemap module instance that the data provider finds
                // for this portal, so each portal uses its own flags.
                int tabModuleId = dp.ZalneLix_SiteMap_GetTabModuleId_ByPortal(portalAlias.PortalID);
                SiteMapSettingsInfo settings = SiteMapSettingsController.LoadTabModuleSettings(tabModuleId);
                // Each Convert.ToBoolean flag switches on the entries of one content source, and
                // all of them end up in the single string sMap.
                string sMap = Utils.Utils.SaveFullSiteMap(portalAlias.PortalID,
                                              settings,
                                              null,
                                              Convert.ToBoolean(settings.BlogEntries),
                                              Convert.ToBoolean(settings.ForumEntries),
                                              Convert.ToBoolean(settings.MyProfileEntries),
                                              Convert.ToBoolean(settings.UVgEntries),
                                              Convert.ToBoolean(settings.NewsArticlesEntries),
                                              Convert.ToBoolean(settings.PropertyAgentEntries),
                                              Convert.ToBoolean(settings.ActiveForumsEntries),
                                              Convert.ToBoolean(settings.NorderelEntries),
                                              Convert.ToBoolean(settings.CBEntries),
                                              oReq,
                                              true,
                                              false,
                                              Convert.ToBoolean(settings.ASEntries),
                                              Convert.ToBoolean(settings.LiveBlogEntries),
                                              Convert.ToBoolean(settings.SunBlogEntries),
                                              Convert.ToBoolean(settings.EasyNewsEntries),
                                              Convert.ToBoolean(settings.NBStoreEntries));
                try
                {
                    // Each closing url tag counts as one entry. Splitting starts when either the
                    // entry count or the string length is over its limit.
                    Regex rx = new Regex(@"</url>", RegexOptions.Multiline);
                    MatchCollection matches = rx.Matches(sMap);

                    if (matches.Count > Constants._c_MaxNumberOfUrlsInSitemapFile || sMap.Length > Constants._c_MaxSizeOfSitemapFile)
                    {
                        string RestOfSiteMap = sMap;
                        // These three replacements remove the XML declaration and the urlset tags
                        // so that only the entries remain. The declaration is escaped because ?
                        // and . are regex metacharacters.
                        RestOfSiteMap = Regex.Replace(RestOfSiteMap, Regex.Escape("<?xml version=\"1.0\" encoding=\"utf-8\"?>"), "");
                        RestOfSiteMap = Regex.Replace(RestOfSiteMap, "<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">", "");
                        RestOfSiteMap = Regex.Replace(RestOfSiteMap, "</urlset>", "");

                        // The split accepts both CRLF and LF line endings. Each non-empty line is
                        // later appended back with CRLF.
                        string[] lines = Regex.Split(RestOfSiteMap, "\r?\n");
                        int i = 0;
                        int urlCount = 0;

                        //Store 1 lines worth of string
                        string temp = "";

                        //Store many lines worth of strings
                        StringBuilder sb = new StringBuilder();

                        //File Number
                        int fileNum = 1;

                        //SiteMap Index List
                        ArrayList siteMapIndex = new ArrayList();

                        // Lines collect in temp until one contains a closing url tag, matched
                        // case-insensitively. Only then is the whole entry placed, so loc and
                        // lastmod always land in the same file. Any text after the last closing
                        // tag stays in temp and is never written.
                        foreach (string line in lines)
                        {
                            if (!string.IsNullOrEmpty(line))
                            {
                                //Add the current single line to temp
                                temp += line + "\r\n";
                            }
                            //Check if whole URL has been contained within temp, do this to avoid loc and lastmod being in seperate siteMaps.
                            if (Regex.IsMatch(line, "</url>",
                                RegexOptions.IgnoreCase) & !string.IsNullOrEmpty(line) & line != "\r\n")
                            {
                                //Get the size of the text within temp
                                int nextURLSize = "<?xml version=\"1.0\" encoding=\"utf-8\"?>".Length + "<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">".Length + "</urlset>".Length + sb.ToString().Length + temp.Length + 6;
                                // The estimate adds the wrapper tag lengths, the chunk so far and
                                // the pending entry. When urlCount already equals the limit, or
                                // the sum reaches the size limit, the current chunk is saved and
                                // the pending entry starts the next one.
                                if (nextURLSize < Constants._c_MaxSizeOfSitemapFile && urlCount < Constants._c_MaxNumberOfUrlsInSitemapFile)
                                {
                                    //Append the Temp string to the StringBuilder while under the size and URL limits
                                    sb.Append(temp);
                                    urlCount = urlCount + 1;
                                }
                                else
                                {
                                    saveSiteMapFile(sb, fileNum, ps, portalAlias, settings, siteMapIndex);
                                    //Clear the sb
                                    sb = new StringBuilder();
                                    //Append whatever was left in the temp
                                    sb.Append(temp);
                                    // The count restarts at 1, not 0, because the new chunk
                                    // already holds the entry that did not fit.
                                    urlCount = 1;

                                    //Increment the filenumber
                                    fileNum = fileNum + 1;

                                }
                                //Clear the temp the string
                                temp = "";
                            }

                            i = i + 1;
                        }
                        // The entries after the last split make the last file.
                        if (sb.Length > 0)
                        {
                            // This saves the entries added after the last split. It is skipped
                            // only when the builder is empty.
                            saveSiteMapFile(sb, fileNum, ps, portalAlias, settings, siteMapIndex);
                        }


                        //write sitemap index to page
                        StringBuilder sbSiteMapIndex = new StringBuilder();
                        // The index uses the sitemaps.org 0.9 namespace, while the chunk files
                        // keep the older namespace. Every listed file gets the current UTC time as
                        // its lastmod.
                        sbSiteMapIndex.AppendLine("<sitemapindex xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">");
                        foreach (string file in siteMapIndex)
                        {
                            sbSiteMapIndex.AppendLine("<sitemap>");
                            sbSiteMapIndex.AppendLine(string.Format("<loc>{0}</loc>", file));
                            sbSiteMapIndex.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss+00:00")));
                            sbSiteMapIndex.AppendLine("</sitemap>");
                        }
                        sbSiteMapIndex.AppendLine("</sitemapindex>");

                        // Headers and content are cleared before the index is written, so only the
                        // index is sent.
                        oRes.ClearHeaders();
                        oRes.ClearContent();
                        oRes.ContentType = "text/xml";

                        oRes.Write(sbSiteMapIndex.ToString());

                        // Returning here skips the cache step below, so only the unsplit path can
                        // fill the cache.
                        return;

                    }
                    // Under both limits, the generated sitemap is sent unchanged.
                    oRes.ClearHeaders();
                    oRes.ClearContent();
                    oRes.ContentType = "text/xml";
                    oRes.Write(sMap);



                }
                catch (IOException e)
                {
                    // Only IOException, for example from writing a chunk file, is caught. It is
                    // reported to the console and the method returns without touching the cache.
                    Console.WriteLine("An IO exception has been thrown!");
                    Console.WriteLine(e.ToString());
                    return;
                }

                // The cache is filled only when no SitemapCache entry exists yet and the UseCache
                // setting is true.
                if (HttpContext.Current.Cache["SitemapCache"] == null && Convert.ToBoolean(settings.UseCache))
                {
                    Utils.Cache.SitemapCache oCache = new Utils.Cache.SitemapCache();
                    oCache.AddSitemapToCache();
                }
            }
            else
            {
                //write out an error
                oRes.Write("Error: Unable to get portalID from alias!");
            }

        }


        /// <summary>
        /// Writes one sitemap file of the split into the portal's folder (packed when the settings say so) and adds
        /// its address to the index.
        /// </summary>
        private static void saveSiteMapFile(StringBuilder sb, int fileNum, PortalSettings ps, PortalAliasInfo portalAlias, SiteMapSettingsInfo settings, ArrayList siteMapIndex)
        {
            // Files go to the physical home directory of the portal, which is created first if it
            // is missing.
            string siteMapSaveFile = ps.HomeDirectoryMapPath;
            if (!Directory.Exists(siteMapSaveFile))
            {
                Directory.CreateDirectory(siteMapSaveFile);
            }
            //Create the file name
            siteMapSaveFile = siteMapSaveFile + "sitemap_" + fileNum + ".xml";

            //Set a default file value
            string siteMapFile = "http://" + portalAlias.HTTPAlias + "/Portals/" + ps.PortalId + "/sitemap_" + fileNum + ".xml";

            // Create a file to write to.
            TextWriter tw = new StreamWriter(siteMapSaveFile);

            // The chunk lines already end in CRLF, so the closing urlset tag starts on its own
            // line. StreamWriter replaces any older file with the same number.
            tw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">\r\n" + sb.ToString() + "</urlset>");

            // The writer is closed before compression so the whole file is on disk when
            // CompressFile reads it.
            tw.Close();
            // When packing is on, the plain .xml path goes to CompressFile and the index lists the
            // .xml.gz address. Otherwise the .xml address is listed.
            if (Convert.ToBoolean(settings.PackSitemapFiles))
            {
                Utils.Compress.CompressFile(siteMapSaveFile, "");

                //Change the value of the sitemap added to the sitemap index
                siteMapFile = "http://" + portalAlias.HTTPAlias + "/Portals/" + ps.PortalId + "/sitemap_" + fileNum + ".xml.gz";
                siteMapIndex.Add(siteMapFile);
            }
            else
            {
                siteMapIndex.Add(siteMapFile);
            }
        }

        #endregion
    }

}
