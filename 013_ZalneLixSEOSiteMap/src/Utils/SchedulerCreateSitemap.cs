/*
 * Scheduled job that builds an XML sitemap for every portal and writes it to disk. DoWork wraps
 * trueJob, adds log notes and marks the history item as succeeded or errored. For each portal,
 * trueJob gets settings from CreateNewPortalSettings, which also stores them in
 * HttpContext.Current.Items and creates a context when none exists. It then loads the module
 * settings and gets the full sitemap text from Utils.SaveFullSiteMap. A sitemap within the
 * URL-count and size limits in Constants is written whole; a larger one is cut into numbered part
 * files by saveSiteMapPart and listed in a sitemap index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using ZalneLix.Fusion.LS.Client;
using ZalneLix.Fusion.LS.Client.LicService;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Consts;
using ZalneLix.SEO.SiteMap.Data;
using ZalneLix.SEO.SiteMap.Utils.Licensing;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Localization;

namespace ZalneLix.SEO.SiteMap.Utils
{
    #region Specialized SchedulerClient
    public class SchedulerCreateSitemap : SchedulerClient
    {
        public SchedulerCreateSitemap(ScheduleHistoryItem objScheduleHistoryItem)
        {
            ScheduleHistoryItem = objScheduleHistoryItem;
        }

        /// <summary>
        /// Succeeded is set only when trueJob returns. Any exception, including one from a single
        /// portal, stops the run and is logged before Errored records it on the history item.
        /// </summary>
        public override void DoWork()
        {
            try
            {
                Progressing();

                //notification that we have started
                string strMessage = "Performing ZalneLix.SEO.SiteMap scheduled create sitemap";
                ScheduleHistoryItem.AddLogNote(strMessage);

                trueJob();
                //update ScheduleHistory
                ScheduleHistoryItem.Succeeded = true; //REQUIRED

                ScheduleHistoryItem.AddLogNote(
                    "ZalneLix.SEO.SiteMap scheduled create sitemap has been completed successfully");
            }
            catch (Exception exc)
            {
                var elc = new ExceptionLogController();
                elc.AddLog(exc, ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION);

                //update ScheduleHistoryItem with error
                Errored(ref exc); //REQUIRED
            }
        }

        /// <summary>
        /// Portals are handled one after another, and an exception for one portal ends the loop, so
        /// later portals get no sitemap in this run.
        /// </summary>
        private void trueJob()
        {
            //Recibe una lista de Portales y/o Subportales

            var portalController = new PortalController();
            ArrayList portals = portalController.GetPortals();

            foreach (PortalInfo portal in portals)
            {
                // Has to run before the request is read below, because it creates
                // HttpContext.Current when the scheduler thread has none and stores these settings
                // in the context items.
                PortalSettings portalSettings = CreateNewPortalSettings(portal.PortalID);
                if (portalSettings != null)
                {
                    // GetDomainName needs a current request. The value is replaced on the next
                    // line by the portal's own alias, which is then looked up and later used in
                    // the part URLs.
                    string aliasPortal = Globals.GetDomainName(HttpContext.Current.Request);
                    aliasPortal = portalSettings.PortalAlias.HTTPAlias;
                    PortalAliasInfo portalAlias =
                        ServiceLocator<IPortalAliasController, PortalAliasController>.Instance.GetPortalAlias(aliasPortal);
                    // The module settings come from the tab module that the data provider finds
                    // for this portal.
                    var tabModuleId = DataProvider.Instance().ZalneLix_SiteMap_GetTabModuleId_ByPortal(portal.PortalID);
                    var settings = SiteMapSettingsController.LoadTabModuleSettings(tabModuleId);

                    //Get sitemap based on the portal settings, see "SaveFullSiteMap" definition at Utils.cs file
                    string sitemap = Utils.SaveFullSiteMap(
                        portal.PortalID,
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
                        HttpContext.Current.Request,
                        true, true,
                        Convert.ToBoolean(settings.ASEntries),
                        Convert.ToBoolean(settings.LiveBlogEntries),
                        Convert.ToBoolean(settings.SunBlogEntries),
                        Convert.ToBoolean(settings.EasyNewsEntries),
                        Convert.ToBoolean(settings.NBStoreEntries));

                    try
                    {
                        // Both the index and an unsplit sitemap go into the module's Cache folder
                        // under the application root, which is created on first use.
                        var pageDir = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\Cache\\";
                        if (!Directory.Exists(pageDir))
                        {
                            Directory.CreateDirectory(pageDir);
                        }

                        var r = new Regex("</url>", RegexOptions.Multiline);
                        // Counting closing </url> tags gives the number of entries.
                        MatchCollection mc = r.Matches(sitemap);

                        //Add checking file size
                        if ((mc.Count > Constants._c_MaxNumberOfUrlsInSitemapFile | sitemap.Length > Constants._c_MaxSizeOfSitemapFile))
                        {
                            string resultString = sitemap;
                            // The XML declaration and the urlset wrapper are removed so that only
                            // url entries remain; saveSiteMapPart puts the wrapper back around
                            // each part.
                            resultString = Regex.Replace(resultString, Regex.Escape("<?xml version=\"1.0\" encoding=\"utf-8\"?>"),"",RegexOptions.None);
                            resultString = Regex.Replace(resultString, "<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">", "", RegexOptions.None);
                            resultString = Regex.Replace(resultString, "</urlset>", "", RegexOptions.None);

                            // Split at CRLF or LF line endings (the generator's AppendLine writes
                            // LF on Mono).
                            string[] lines = Regex.Split(resultString, "\r?\n");
                            int i = 0;
                            var temp = "";
                            var permanent = new StringBuilder();
                            int k = 1;
                            int urlCount = 0;
                            var partUrls = new ArrayList();
                            var partFiles = new ArrayList();

                            foreach (string line in lines)
                            {
                                if (!string.IsNullOrEmpty(line))
                                {
                                    // Non-empty lines are collected in temp, each ending in CRLF,
                                    // until a line containing </url> closes the entry.
                                    temp = temp + line + "\r\n";
                                }

                                if (Regex.IsMatch(line, "</url>", RegexOptions.IgnoreCase) & !string.IsNullOrEmpty(line) & line != "\r\n")
                                {
                                    // len is the size the current part would have with this entry
                                    // added: the wrapper texts, the entries already kept, the new
                                    // entry, plus 6 for the three CRLF pairs around the wrapper.
                                    int len = "<?xml version=\"1.0\" encoding=\"utf-8\"?>".Length
                                                  + "<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">".Length
                                                  + "</urlset>".Length
                                                  + permanent.ToString().Length
                                                  + temp.Length + 6; //2=\r\n*3veces	

                                    // Both the size limit and the URL count are checked per part.
                                    if (len < Constants._c_MaxSizeOfSitemapFile && urlCount < Constants._c_MaxNumberOfUrlsInSitemapFile)
                                    {
                                        // The entry fits, so it stays in the current part.
                                        permanent.Append(temp);
                                        urlCount = urlCount + 1;
                                    }
                                    else
                                    {
                                        // Example with a URL limit of 3 and seven entries: entries
                                        // 1 to 3 fill part 1; entry 4 writes part 1 and starts
                                        // part 2; entries 5 and 6 bring part 2 to 3; entry 7
                                        // writes part 2 and starts part 3, which the save after
                                        // the loop writes. The parts hold 3, 3 and 1 entries.
                                        saveSiteMapPart(permanent, k, portalSettings, portalAlias, settings, partFiles, partUrls);
                                        permanent = new StringBuilder();
                                        permanent.Append(temp);
                                        // urlCount restarts at 1, not 0, because the entry that
                                        // overflowed is already in the new part.
                                        urlCount = 1;
                                        k = k + 1;
                                    }
                                    temp = "";
                                }
                                i = i + 1;
                            }
                            if (permanent.Length > 0)
                            {
                                saveSiteMapPart(permanent, k, portalSettings, portalAlias, settings, partFiles, partUrls);
                            }

                            //SEO=> Si el files>10MB o urls> 50mil creamos sitemapindex 
                            var sitemapIndex = new StringBuilder();
                            // The index uses the sitemaps.org 0.9 namespace and lists each part's
                            // address with .scd removed, which is the final name the file gets
                            // below; lastmod is the time of this run.
                            sitemapIndex.AppendLine("<sitemapindex xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\">");
                            foreach (string alias in partUrls)
                            {
                                sitemapIndex.AppendLine("<sitemap>");
                                sitemapIndex.AppendLine(string.Format("<loc>{0}</loc>",alias.Replace(".scd","")));
                                sitemapIndex.AppendLine(string.Format("<lastmod>{0}</lastmod>", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss+00:00")));
                                sitemapIndex.AppendLine("</sitemap>");
                            }
                            sitemapIndex.AppendLine("</sitemapindex>");
                            // The index is written to the Cache folder as sitemapindex_ plus the
                            // portal id, while the parts go to the folder chosen in
                            // saveSiteMapPart.
                            var realFileNameSitmemap = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\Cache\\sitemapindex_" + portalSettings.PortalId + ".xml";
                            var swsitemapindex = new StreamWriter(realFileNameSitmemap);
                            swsitemapindex.WriteLine(sitemapIndex.ToString());
                            swsitemapindex.Close();
                            foreach (string name in partFiles)
                            {
                                // Copying with overwrite replaces any file an earlier run left
                                // under the final name, and the .scd file is then removed; for
                                // packed parts, both the plain file and the .gz file are renamed
                                // this way.
                                File.Copy(name, name.Replace(".scd", ""), true);
                                //Delete origin sitemaps
                                File.Delete(name);
                            }
                        }
                        else
                        {
                            //If all ok then finally writing structure
                            var realFileNameSitmemap = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.Site-Map\\Cache\\sitemapindex_" + portalSettings.PortalId + ".xml";
                            realFileNameSitmemap = realFileNameSitmemap.Replace("\\", "\\");
                            // An unsplit sitemap is written under the same sitemapindex_ name as
                            // an index would be, so that file holds either a urlset or a
                            // sitemapindex depending on the sitemap's size.
                            var sw = new StreamWriter(realFileNameSitmemap);
                            sw.WriteLine(sitemap);
                            sw.Close();
                        }
                    }
                    catch (IOException exc)
                    {
                        // IO errors go up to DoWork, which logs them and marks the run as errored.
                        throw exc;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one sitemap part of the split (its name ends in .scd until every part is written), packed when the
        /// settings say so, and notes its file and its address for the index.
        /// </summary>
        private static void saveSiteMapPart(StringBuilder permanent, int k, PortalSettings portalSettings, PortalAliasInfo portalAlias, SiteMapSettingsInfo settings,
            ArrayList partFiles, ArrayList partUrls)
        {
            //reseteamos string
            var realFileName = "";
            // A StorePlaceSitemapFiles value other than PortalRoot or SiteRoot leaves the folder
            // empty, so the file name is relative to the process's current directory and the
            // address added to partUrls is empty.
            if (settings.StorePlaceSitemapFiles == "PortalRoot")
            {
                realFileName = portalSettings.HomeDirectoryMapPath;
                if (!Directory.Exists(realFileName))
                {
                    Directory.CreateDirectory(realFileName);
                }
            }
            else if (settings.StorePlaceSitemapFiles == "SiteRoot")
            {
                realFileName = HttpRuntime.AppDomainAppPath;
            }

            // k numbers the parts from 1; for example, the second part under SiteRoot becomes
            // sitemap_2.xml.scd in the application root.
            realFileName = realFileName + "sitemap_" + k + ".xml.scd";
            partFiles.Add(realFileName);

            var aliasPortalSitmemap = "";
            if (settings.StorePlaceSitemapFiles == "PortalRoot")
            {
                aliasPortalSitmemap = "http://" + portalAlias.HTTPAlias + "/Portals/" + portalSettings.PortalId + "/sitemap_" + k + ".xml.scd";
            }
            else if (settings.StorePlaceSitemapFiles == "SiteRoot")
            {
                aliasPortalSitmemap = "http://" + portalAlias.HTTPAlias + "/sitemap_" + k + ".xml.scd";
            }
            var sw = new StreamWriter(realFileName);
            // A part is written when the next entry overflows it, and the
            // entry then starts the next part; the entries left after the
            // loop make the last part.
            sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">\r\n" + permanent + "</urlset>");
            sw.Close();

            //Check if activate compression sitemap
            if (Convert.ToBoolean(settings.PackSitemapFiles))
            {
                //Compress file
                Compress.CompressFile(realFileName, ".scd");
                // The packed part (.xml.scd.gz.scd) is renamed with the
                // others to sitemap_k.xml.gz, in the same folder.
                partFiles.Add(realFileName + ".gz.scd");
                // Only the packed address is listed in the index, but the plain part is still in
                // partFiles and ends up as sitemap_k.xml next to sitemap_k.xml.gz.
                aliasPortalSitmemap = aliasPortalSitmemap.Replace(".xml.scd", ".xml.gz.scd");
                partUrls.Add(aliasPortalSitmemap);
            }
            else
            {
                partUrls.Add(aliasPortalSitmemap);
            }
        }


        /// <summary>
        /// Builds a PortalSettings for a portal outside a page request by copying fields from
        /// PortalInfo, and makes it the current portal settings of the HTTP context, creating that
        /// context when there is none.
        /// </summary>
        public static PortalSettings CreateNewPortalSettings(int portalId)
        {
            var newPortalSettings = new PortalSettings();
            var portalController = new PortalController();
            var ctrlTabs = new TabController();
            var ctrlPA = new PortalAliasController();
            PortalAliasInfo pa = null;

            //get portalAlias
            var lstPortalAlias = ServiceLocator<IPortalAliasController, PortalAliasController>.Instance.GetPortalAliasesByPortalId(portalId).ToList();
            // The first alias returned is used. With no aliases, pa stays null and so does
            // PortalAlias, so callers that read PortalAlias.HTTPAlias, as trueJob does, need the
            // portal to have at least one alias.
            if (lstPortalAlias != null && lstPortalAlias.Count > 0)
            {
                pa = lstPortalAlias[0];
            }

            //-->New Portal setting info
            PortalInfo portal = portalController.GetPortal(portalId);

            // If the portal is not found, the settings keep their defaults, including PortalId,
            // and are still returned and stored in the context.
            if (portal != null)
            {
                newPortalSettings.PortalAlias = pa;
                newPortalSettings.PortalId = portal.PortalID;
                newPortalSettings.PortalName = portal.PortalName;
                newPortalSettings.LogoFile = portal.LogoFile;
                newPortalSettings.FooterText = portal.FooterText;
                newPortalSettings.ExpiryDate = portal.ExpiryDate;
                newPortalSettings.UserRegistration = portal.UserRegistration;
                newPortalSettings.BannerAdvertising = portal.BannerAdvertising;
                newPortalSettings.Currency = portal.Currency;
                newPortalSettings.AdministratorId = portal.AdministratorId;
                newPortalSettings.Email = portal.Email;
                newPortalSettings.HostFee = portal.HostFee;
                newPortalSettings.HostSpace = portal.HostSpace;
                newPortalSettings.PageQuota = portal.PageQuota;
                newPortalSettings.UserQuota = portal.UserQuota;
                newPortalSettings.AdministratorRoleId = portal.AdministratorRoleId;
                newPortalSettings.AdministratorRoleName = portal.AdministratorRoleName;
                newPortalSettings.RegisteredRoleId = portal.RegisteredRoleId;
                newPortalSettings.RegisteredRoleName = portal.RegisteredRoleName;
                newPortalSettings.Description = portal.Description;
                newPortalSettings.KeyWords = portal.KeyWords;
                newPortalSettings.BackgroundFile = portal.BackgroundFile;
                newPortalSettings.GUID = portal.GUID;
                newPortalSettings.AdminTabId = portal.AdminTabId;
                newPortalSettings.SuperTabId = portal.SuperTabId;
                newPortalSettings.SplashTabId = portal.SplashTabId;
                newPortalSettings.HomeTabId = portal.HomeTabId;
                newPortalSettings.LoginTabId = portal.LoginTabId;
                newPortalSettings.UserTabId = portal.UserTabId;
                newPortalSettings.DefaultLanguage = portal.DefaultLanguage;
                newPortalSettings.HomeDirectory = portal.HomeDirectory;
                newPortalSettings.Pages = portal.Pages;
                newPortalSettings.Users = portal.Users;

                // Null.IsNull tests for the DotNetNuke null value; host space then falls back to 0
                // and the language to the system locale.
                if (Null.IsNull(newPortalSettings.HostSpace))
                {
                    newPortalSettings.HostSpace = 0;
                }
                if (Null.IsNull(newPortalSettings.DefaultLanguage))
                {
                    newPortalSettings.DefaultLanguage = Localization.SystemLocale;
                }
                // The stored HomeDirectory copied above is rewritten as an application-relative
                // path; for example, ApplicationPath "/app" and a stored "Portals/0" give
                // "/app/Portals/0/".
                newPortalSettings.HomeDirectory = Globals.ApplicationPath + "/" + portal.HomeDirectory + "/";                
            }

            TabInfo activeTab = null;
            // Each pass overwrites activeTab, so it ends as a clone of the last tab enumerated, or
            // null when the portal has no tabs.
            foreach (KeyValuePair<int, TabInfo> tab in ctrlTabs.GetTabsByPortal(newPortalSettings.PortalId))
            {
                activeTab = tab.Value.Clone();
            }
            if (newPortalSettings.ActiveTab == null)
            {
                newPortalSettings.ActiveTab = activeTab;
            }

            //if there is no Context, fake one
            if (HttpContext.Current == null)
            {
                //fake a request so link generation wont fail
                string site = newPortalSettings.PortalAlias.HTTPAlias;
                // The alias host is passed as the page of a SimpleWorkerRequest, with an empty
                // query and no output writer, so HttpContext.Current gets a request to build links
                // from; because this runs only when no context exists, later calls on the same
                // thread keep this first context.
                string folder = string.Empty;
                TextWriter output = null;

                var workerRequest = new System.Web.Hosting.SimpleWorkerRequest(site, folder, output);
                HttpContext.Current = new HttpContext(workerRequest);
            }

            // The old entry is removed first because Items.Add throws on a duplicate key, so each
            // call leaves the latest portal's settings as the current ones.
            if (HttpContext.Current.Items["PortalSettings"] != null)
            {
                HttpContext.Current.Items.Remove("PortalSettings");
            }

            HttpContext.Current.Items.Add("PortalSettings", newPortalSettings);

            return newPortalSettings;
        }
    }

    #endregion
}
