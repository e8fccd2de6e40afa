/*
 * Builds the XML sitemap for a DotNetNuke portal and provides helper routines for the module's
 * settings controls. SaveFullSiteMap hands off to SaveFullSiteMapEx. That method may return a
 * cached sitemap index file. Otherwise it resolves the portal alias, walks the portal's tabs and
 * filters them by deletion, visibility, link, role and date rules. It turns each remaining tab
 * into a URL through GetTabUrl, the friendly URL provider and ResolveUrl2, then appends the output
 * of each optional per-module generator. The other helpers fill drop-down lists, resolve aliases,
 * file ids and file names, and read web.config. All members are static and keep no fields;
 * SaveFullSiteMapEx changes the current thread's culture.
 */
#region Using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Xml;

using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Url.FriendlyUrl;
using DotNetNuke.UI.UserControls;


using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Data;
using ZalneLix.SEO.SiteMap.Utils.Vendors;

#endregion

namespace ZalneLix.SEO.SiteMap.Utils
{
    /// <summary>
    /// Has no fields, so every member is a standalone static helper with no shared state.
    /// </summary>
    public class Utils
    {
        #region Public Static Methods
        /// <summary>
        /// Replace Path with correct Portal Path
        /// </summary>
        /// <param name="p1">after Main Path</param>
        /// <param name="p2">Full Path</param>
        /// <returns>correct Path</returns>
        public static string ReplaceAppPath(string p1, string p2)
        {
            // Both inputs are split on '/', so "/app/portal/" becomes ["", "app", "portal", ""]
            // and "/portal/img.png" becomes ["", "portal", "img.png"].
            string[] s1 = p1.Split('/');
            string[] s2 = p2.Split('/');

            // Compares the last named segment of p1 with the first segment of p2. p1 needs at
            // least two segments and p2 at least two, or the indexing throws.
            if (s1[s1.Length - 2] == s2[1])
            {
                // In the example above the segments match: the first loop copies "/app/" and the
                // second appends "portal/img.png", giving "/app/portal/img.png", so the shared
                // "portal" appears only once.
                string strLocation = string.Empty;

                // Copies every segment of p1 except the trailing empty one and the shared segment,
                // each followed by '/'.
                for (int i = 0; i < s1.Length - 2; i++)
                {
                    strLocation = strLocation + s1[i] + "/";
                }
                // Appends p2 from its first named segment on, with '/' only between segments, so
                // no trailing slash is added.
                for (int i = 1; i < s2.Length; i++)
                {
                    strLocation += s2[i];
                    if (i < s2.Length - 1)
                    {
                        strLocation += @"/";
                    }
                }

                return strLocation;
            }
            else
            {
                // Without a shared segment p2 loses its first character, so p1 is expected to end
                // in '/' and p2 to begin with '/', e.g. "/app/x/" + "/portal/img.png" gives
                // "/app/x/portal/img.png".
                return p1 + p2.Substring(1);
            }
        }

        /// <summary>
        /// Returns true only when web.config registers a provider named DNNFriendlyUrl whose type
        /// attribute exactly equals the given assembly-qualified string.
        /// </summary>
        public static bool CheckSEO()
        {
            // Reads web.config from the application root on disk rather than through the
            // configuration API.
            string sFileName = Globals.ApplicationMapPath + @"\web.config";
            var doc = new XmlDocument();
            // FileShare.ReadWrite lets the file be opened while another process has it open for
            // writing; the finally block closes the stream even if Load throws.
            var t = new FileStream(sFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            try
            {
                doc.Load(t);
                // A missing friendlyUrl/providers section gives false, not an error.
                XmlNode providers = doc.SelectSingleNode("//configuration/dotnetnuke/friendlyUrl/providers");

                if (providers != null)
                {
                    XmlNode groupNode = providers.SelectSingleNode("add[@name='DNNFriendlyUrl']");

                    if (groupNode != null)
                    {
                        foreach (XmlAttribute attribute in groupNode.Attributes)
                        {
                            // The comparison is ordinal and case-sensitive, so any difference in
                            // spacing or casing in the type string yields false.
                            if (attribute.Name == "type" && attribute.Value == "ZalneLix.SEO.URLProvider.DNNFriendlyUrlProvider, ZalneLix.SEO.URLProvider")
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            finally
            {
                t.Close();
                t.Dispose();
            }
        }

        // Gets the Url for a Tab
        public static string GetUrlFromSEO(int tabId)
        {
            // Asks the data provider for the tab's redirect rules of status 200.
            IDataReader dr = DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesGet_ByTabId_Status200(tabId);
            DataTable dt = Globals.ConvertDataReaderToDataTable(dr);
            // With no matching rule the result is null; otherwise the first row's Url column is
            // returned, whatever the number of rows.
            if (dt.Rows.Count <= 0)
            {
                return null;
            }
            return dt.Rows[0]["Url"].ToString();
        }

        // Get the URL for a the tab even with external URLs
        public static string GetTabUrl(TabInfo tab, string lang)
        {
            // Standard url
            var x = (Globals.ApplicationURL(tab.TabID));

            // An empty lang leaves the standard URL unchanged; any other value is added as a
            // language query parameter, e.g. "en-US" adds "&language=en-US".
            if (lang != "")
            {
                x = x + "&language=" + lang;
            }

            // Friendly url

            if (Host.UseFriendlyUrls)
            {
                var settings = new PortalSettings();

                // Only when the host has friendly URLs switched on is the standard URL rewritten
                // by the provider, with "Default.aspx" as the page name.
                x = GetFriendlyQueryString(tab, x, "Default.aspx");
            }

            return x;
        }

        /// <summary>
        /// Lists tab levels in the drop-down, adding a level only when it is higher than every
        /// level seen so far, so the result depends on the order of desktopTabs. Tabs at levels
        /// 0,1,1,2,1,3 give the entries 0,1,2,3.
        /// </summary>
        public static void BindCboLevel(DropDownList pCombo, TabCollection desktopTabs, bool withZero, int parentTab, bool pTemplate)
        {

            // A null list is ignored silently.
            if (pCombo == null)
                return;
            pCombo.Items.Clear();
            int x = -1;

            ListItem li = null;
            foreach (KeyValuePair<int, TabInfo> tab in desktopTabs)
            {
                TabInfo td = tab.Value;
                // x holds the highest level seen, starting at -1 so that level 0 can qualify
                // first.
                if (td.Level > x)
                {
                    x = td.Level;
                    // Level 0 is offered only when withZero is true; li stays null until a level
                    // is offered, which the check below relies on.
                    if (x == 0 && withZero == true)
                        li = new ListItem(x.ToString(), x.ToString());
                    else if (x != 0)
                        li = new ListItem(x.ToString(), x.ToString());
                    if (li != null)
                    {
                        // With parentTab of 0 or more only levels above it are added, e.g.
                        // parentTab 1 keeps levels 2 and 3. A negative parentTab adds every level
                        // found.
                        if (parentTab > -1 && int.Parse(li.Value) > parentTab)
                            pCombo.Items.Add(li);
                        else if (parentTab < 0)
                            pCombo.Items.Add(li);
                    }
                }
            }

            // In template mode the level directly below the parent is also removed, so parentTab 1
            // leaves only level 3 from the example above.
            if (pTemplate)
            {
                if (parentTab > -1)
                {
                    ListItem li2 = pCombo.Items.FindByText((parentTab + 1).ToString());
                    if (li2 != null)
                        pCombo.Items.Remove(li2);
                }
            }
        }

        // Put in a combo the content of a folder
        public static void BindDataFromFolder(ListControl pCombo, string pFolder, string pExtensions, bool pAddEmptyRow)
        {
            // A null list or folder is ignored. A null extension filter becomes "" because
            // GetFileList calls ToUpper on it, and "" lets every file through.
            if ((pCombo == null) || (pFolder == null))
                return;
            if (pExtensions == null)
                pExtensions = "";
            pCombo.Items.Clear();

            var t = new DirectoryInfo(pFolder);
            // NoneSpecified is false, so no localized placeholder is added; the optional empty row
            // below takes its place.
            ArrayList items = GetFileList(t, pExtensions, false);

            if (pAddEmptyRow == true)
            {
                var li = new ListItem("", "");
                pCombo.Items.Add(li);
            }

            // Each item's text is the path relative to the folder, starting with a separator.
            // Dropping the first character turns "\a.xml" into "a.xml", which serves as both text
            // and value.
            foreach (FileItem item in items)
            {
                // Remove initial "/"
                string text = item.Text.Substring(1);
                var li = new ListItem(text, text);
                pCombo.Items.Add(li);
            }
        }

        // Returns the number of folders and subfolders
        public static void BindCboRootAmount(DropDownList pCombo, TabCollection desktopTabs)
        {
            // Adds a blank row, then one numbered entry per visible top-level tab (ParentId below
            // 1). With three such tabs it offers "", 1, 2, 3. Items are not cleared first, so each
            // call appends.
            if (pCombo == null)
                return;

            // Adds folders and subfolders
            int y = 0;
            var li = new ListItem("", "");
            pCombo.Items.Add(li);
            foreach (KeyValuePair<int, TabInfo> tab in desktopTabs)
            {
                TabInfo td = tab.Value;
                if ((td.IsVisible) && (td.ParentId < 1))
                {
                    y++;
                    li = new ListItem(y.ToString(), y.ToString());
                    pCombo.Items.Add(li);
                }
            }

        }

        // Preset graphic controls
        public static void SetCtlUrls(UrlControl pCtlUrl)
        {
            // Limits the URL control to picking image files with these extensions, hiding tabs,
            // URLs, tracking, logging and new-window options.
            pCtlUrl.FileFilter = "jpg,gif,png";
            pCtlUrl.ShowLog = false;
            pCtlUrl.ShowTabs = false;
            pCtlUrl.UrlType = "F";
            pCtlUrl.ShowNone = false;
            pCtlUrl.ShowTrack = false;
            pCtlUrl.ShowNewWindow = false;
            pCtlUrl.ShowUrls = false;
            pCtlUrl.ShowFiles = true;

            //Adding empty valye
            var cboFiles = (DropDownList)pCtlUrl.FindControl("cboFiles");
            // The child list is found by ID and may not exist yet; when it does, an empty entry is
            // appended so nothing is preselected.
            if (cboFiles != null)
            {
                cboFiles.Items.Add(new ListItem("", ""));
            }
        }

        // Return File ID from DNN Complex Path
        public static string GetFileId(string pUrl)
        {
            // Returns the text between the first and second '=', e.g. "FileID=42" gives "42". No
            // '=' gives "" and null gives null.
            if (pUrl == null)
                return null;
            string[] aux = pUrl.Split('=');
            if (aux.Length > 1)
                return (aux[1]);
            else
                return ("");
        }

        // Put the value in the combo
        public static void SetComboByVal(DropDownList pCombo, string pVal)
        {
            if (pCombo == null)
                return;

            // Selects the item whose value matches exactly. ClearSelection runs first because a
            // DropDownList may have only one selected item.
            ListItem li = pCombo.Items.FindByValue(pVal);
            if (li != null)
            {
                pCombo.ClearSelection();
                li.Selected = true;
            }
            else   // Sav none
            {
                // If no item matches, the item with value "-100" is selected when present; if
                // neither exists the current selection is left as it was.
                li = pCombo.Items.FindByValue("-100");
                if (li != null)
                {
                    pCombo.ClearSelection();
                    li.Selected = true;
                }
            }
        }

        // Return File Name from DNN Path
        public static string GetFileName(string pUrl, int portalId)
        {
            // Same "key=value" form as GetFileId. The value must parse as an integer file id; a
            // parse failure or a file lookup that fails returns "".
            if (String.IsNullOrEmpty(pUrl))
                return "";

            var fm = new FileManager();
            string[] result = pUrl.Split('=');
            if (result.Length < 2)
                return "";
            try
            {
                var file = fm.GetFile(Int32.Parse(result[1]));
                return file.FileName;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// With an empty portalAliasId the first alias of the portal is returned. Otherwise the
        /// alias whose id text matches is returned, e.g. "5" selects the alias with PortalAliasID
        /// 5. No match gives null, and a portal with no aliases gives "".
        /// </summary>
        public static string GetPortalAlias(int portalId, string portalAliasId)
        {


            var portalAliases = new PortalAliasController();
            List<PortalAliasInfo> ci = PortalAliasController.Instance.GetPortalAliasesByPortalId(portalId).ToList();
            PortalAliasInfo pai = null;
            string defAlias = "";
            if (ci.Count > 0)
            {
                for (int i = 0; i < ci.Count; i++)
                {
                    pai = ci[i];
                    if (!string.IsNullOrEmpty(portalAliasId))
                    {
                        if (pai != null)
                        {
                            if (pai.PortalAliasID.ToString() == portalAliasId)
                            {
                                return ci[i].HTTPAlias;
                            }
                        }
                    }
                    else
                    {
                        return ci[i].HTTPAlias;
                    }
                }
                return null;
            }
            else
            {
                return defAlias;
            }
        }


        public static string GetFriendlyQueryString(TabInfo tab, string path, string pageName)
        {
            // Delegates to the configured FriendlyUrlProvider.
            return FriendlyUrlProvider.Instance().FriendlyUrl(tab, path, pageName);
        }
        /// <summary>
        /// Turns "path?name=value&amp;..." into path segments by hand.
        /// </summary>
        public static string GetFriendlyQueryStringOld(TabInfo tab, string path, string pageName)
        {
            string friendlyquerystring = path;

            // Group 1 is everything before the first '?' and group 2 everything after it, e.g.
            // "/Default.aspx?tabid=5" gives "/Default.aspx" and "tabid=5". A URL without '?' skips
            // the loop and only gets the page name appended.
            Match match = Regex.Match(friendlyquerystring, "(.[^\\?]*)\\?(.*)", RegexOptions.IgnoreCase);
            string queryStringRegex = null;
            string queryString = "";
            if ((match != Match.Empty))
            {
                friendlyquerystring = match.Groups[1].Value;
                // "Default.aspx" is removed case-insensitively so that the page name can be added
                // again once, at the end, by addPage.
                friendlyquerystring = Regex.Replace(friendlyquerystring, "Default.aspx", "", RegexOptions.IgnoreCase);
                // Encoded ampersands are decoded before the query is split into pairs.
                string querystring = match.Groups[2].Value.Replace("&amp;", "&");
                //remove "?" sign
                if (querystring.StartsWith("?"))
                {
                    querystring = querystring.TrimStart(Convert.ToChar("?"));
                }

                // Split string in query parameter
                string[] nvpairs = querystring.Split(Convert.ToChar("&"));
                for (int i = 0; i <= nvpairs.Length - 1; i++)
                {
                    string path2 = "";
                    string[] nvpair = nvpairs[i].Split(Convert.ToChar("="));
                    // A '/' is inserted before the name only when the path so far does not already
                    // end with one.
                    if (friendlyquerystring.EndsWith("/"))
                    {
                        path2 += nvpair[0];
                    }
                    else
                    {
                        path2 = path2 + "/" + nvpair[0];
                    }
                    if (nvpair.Length > 1)
                    {
                        if (nvpair[1].Length > 0)
                        {
                            if (!Regex.IsMatch(nvpair[1], queryStringRegex))
                            {
                                if (nvpair[0].ToLower() == "tabid")
                                {
                                    if (IsNumeric(nvpair[1]) && tab != null)
                                    {
                                        int tabid = Convert.ToInt32(nvpair[1]);
                                        if (tab.TabID == tabid && tab.TabPath != null)
                                        {
                                            path2 = tab.TabPath.Replace("//", "/").TrimStart('/') + "/" + path2;
                                        }
                                    }
                                }
                                path2 = path2 + "/" + nvpair[1].Replace(" ", HttpUtility.UrlEncode(Convert.ToChar(32).ToString()));
                            }
                            else
                            {
                                if (queryString.Length == 0)
                                {
                                    queryString = nvpair[0] + "=" + nvpair[1];
                                }
                                else
                                {
                                    queryString = queryString + "&" + nvpair[0] + "=" + nvpair[1];
                                }
                                path2 = "";
                            }
                        }
                        else
                        {
                            // A pair with an empty value gets a URL-encoded space as its segment,
                            // which HttpUtility.UrlEncode writes as "+".
                            path2 = path2 + "/" + HttpUtility.UrlEncode(Convert.ToChar(32).ToString());
                        }
                    }
                    friendlyquerystring += path2;
                }
            }
            if (queryString.Length > 0)
            {
                return addPage(friendlyquerystring, pageName) + "?" + queryString;
            }
            else
            {
                return addPage(friendlyquerystring, pageName);
            }
        }

        /// <summary>
        /// True only if int.Parse accepts the text under the current culture. Decimals, values
        /// outside the Int32 range, null and empty text give false.
        /// </summary>
        public static bool IsNumeric(string s)
        {
            try
            {
                int.Parse(s);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Joins path and page name with exactly one '/': both "/a/" and "/a" give
        /// "/a/Default.aspx".
        /// </summary>
        private static string addPage(string path, string pageName)
        {
            string newpath = path;
            if (newpath.EndsWith("/"))
            {
                newpath += pageName;
            }
            else
            {
                newpath = newpath + "/" + pageName;
            }
            return newpath;
        }

        // Get the list o articles modules
        #region Modules Articles

        public static ArrayList GetForumModulesId(int portalId)
        {
            // Returns whatever the controller gives for this definition name in the portal; the
            // same pattern is used by the next two methods.
            var module = new ModuleController();
            return module.GetModulesByDefinition(portalId, "Forum");
        }

        public static ArrayList GetMyProfileModulesId(int portalId)
        {
            var module = new ModuleController();
            return module.GetModulesByDefinition(portalId, "DNNFusion MyProfile");
        }

        public static ArrayList GetVideoPlayerModulesId(int portalId)
        {
            var module = new ModuleController();
            return module.GetModulesByDefinition(portalId, "UVG_Player");
        }

        /// <summary>
        /// Scans every module in the portal and keeps those whose desktop module friendly name
        /// matches exactly (case-sensitive); the next two methods do the same with other names.
        /// </summary>
        public static ArrayList GetNewsArticlesModulesId(int portalId)
        {
            var module = new ModuleController();
            var articles = new ArrayList();
            var arrModules = new ArrayList(module.GetModules(portalId));
            foreach (ModuleInfo modModule in arrModules)
            {
                if (modModule.DesktopModule.FriendlyName == "News Articles")
                {
                    articles.Add(modModule);
                }
            }
            return articles;
        }

        public static ArrayList GetPropertyAgentModulesId(int portalId)
        {
            var module = new ModuleController();
            var agents = new ArrayList();
            var arrModules = new ArrayList(module.GetModules(portalId));
            foreach (ModuleInfo modModule in arrModules)
            {
                if (modModule.DesktopModule.FriendlyName == "Property Agent")
                {
                    agents.Add(modModule);
                }
            }
            return agents;
        }

        public static ArrayList GetActiveForumsModulesId(int portalId)
        {
            var module = new ModuleController();
            var forums = new ArrayList();
            var arrModules = new ArrayList(module.GetModules(portalId));
            foreach (ModuleInfo modModule in arrModules)
            {
                if (modModule.DesktopModule.FriendlyName == "ActiveForums")
                {
                    forums.Add(modModule);
                }
            }
            return forums;
        }

        #endregion
        #endregion

        #region Debug related functions
        /// <summary>
        /// Calls are removed at compile time unless DEBUG is defined. Frame 1 is the caller, so the
        /// name is built from the calling method's type and name.
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogDbg(string msg)
        {
            var st = new StackTrace(false);
            MethodBase mb = st.GetFrame(1).GetMethod();
            string method = mb.DeclaringType.Name + "." + mb.Name;
        }
        /// <summary>
        /// Unlike the conditional operator, both branch values are evaluated before the call.
        /// </summary>
        public static string Iif(bool cond, string ifTrue, string ifFalse)
        {
            return (cond) ? ifTrue : ifFalse;
        }
        #endregion


        #region Sitemap

        /// <summary>
        /// Passes every argument unchanged, in the same order, to SaveFullSiteMapEx.
        /// </summary>
        public static string SaveFullSiteMap(int portalId, SiteMapSettingsInfo smInfo,
                                             string pathToSave, bool blogEntries, bool forumEntries,
                                             bool myProfileEntries, bool uVGEntries, bool newsArticlesEntries,
                                             bool propertyAgentEntries, bool activeForumsEntries,
                                             bool norderelEntries, bool CBEntries, HttpRequest req, bool returnPhysicalPath, bool callingFromScheduler,
                                             bool activeSocialEntries, bool liveBlogEntries, bool sunBlogEntries, bool easyNewsEntries, bool nbStoreEntries
                                            )
        {
            return SaveFullSiteMapEx(portalId, smInfo,
                                             pathToSave, blogEntries, forumEntries,
                                             myProfileEntries, uVGEntries, newsArticlesEntries,
                                             propertyAgentEntries, activeForumsEntries,
                                             norderelEntries, CBEntries, req, returnPhysicalPath, callingFromScheduler,
                                             activeSocialEntries, liveBlogEntries, sunBlogEntries, easyNewsEntries, nbStoreEntries);
        }


        /// <summary>
        /// Starts every generated document with an XML declaration stating utf-8; the caller
        /// appends the root element.
        /// </summary>
        private static StringBuilder createBaseStringBuilder()
        {
            var sb = new StringBuilder();
            sb.AppendLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            return sb;
        }

        /// <summary>
        /// Returns the sitemap XML as a string. It returns cached content when allowed, or builds
        /// fresh content from tabs plus the selected module generators.
        /// </summary>
        public static string SaveFullSiteMapEx(int portalId, SiteMapSettingsInfo smInfo,
                                               string pathToSave, bool blogEntries, bool forumEntries,
                                               bool myProfileEntries, bool uVGEntries, bool newsArticlesEntries,
                                               bool propertyAgentEntries, bool activeForumsEntries,
                                               bool norderelEntries, bool CBEntries, HttpRequest req, bool returnPhysicalPath, bool callingFromScheduler,
                                               bool activeSocialEntries, bool liveBlogEntries, bool sunBlogEntries, bool easyNewsEntries, bool nbStoreEntries
                                              )
        {
            try
            {

                // A negative portal id returns null before any lookup.
                if (portalId < 0)
                    return null;

				string googleSiteMapString;
				var isRuning = false;
				// Interactive callers look up the schedule item registered for the sitemap
				// scheduler type; isRuning becomes that item's Enabled flag, and stays false if no
				// item exists.
				if (!callingFromScheduler)
				{
					var sch = SchedulingProvider.Instance();
					ScheduleItem siteMapScheduleItem = sch.GetSchedule("ZalneLix.SEO.SiteMap.Utils.SchedulerCreateSitemap,ZalneLix.SEO.SiteMap", Null.NullString);
					if (siteMapScheduleItem != null)
					{
						isRuning = siteMapScheduleItem.Enabled;
					}
				}

				// The cache is read only by non-scheduler calls, and only when the schedule is
				// enabled or UseCache is true. With the schedule disabled and UseCache false,
				// every call rebuilds. Scheduler runs never read the cache.
				if (!callingFromScheduler & (isRuning | Convert.ToBoolean(smInfo.UseCache)))
				{
					string googleSiteMapFileContent = "";
					// Each portal has its own cache file named with its id. If the file is
					// missing, execution falls through to a fresh build.
					string googleSiteMapFile = HttpRuntime.AppDomainAppPath +
						                           "\\DesktopModules\\ZalneLix.SEO.Site-Map\\Cache\\sitemapindex_" +portalId + ".xml";
					if (File.Exists(googleSiteMapFile))
					{
						var googleSiteMapFileWithContentOnly = new StreamReader(googleSiteMapFile);
						using (googleSiteMapFileWithContentOnly)
						{
							googleSiteMapFileContent = googleSiteMapFileWithContentOnly.ReadToEnd();
						}
						return googleSiteMapFileContent;
					}
				}

                if (callingFromScheduler)
                {
                    // Update PortalSettings
                    SchedulerCreateSitemap.CreateNewPortalSettings(portalId);
                }



                StringBuilder sb = createBaseStringBuilder();

                // Opens the root element; every entry below is appended inside it until the
                // closing tag near the end.
                sb.AppendLine(@"<urlset xmlns=""http://www.google.com/schemas/sitemap/0.84"">");

                // Adding Portal Home Page

                string mainUrl = "http://" + GetPortalAlias(portalId, smInfo.PortalAliasId);

                if (mainUrl[mainUrl.Length - 1] != '/')
                    mainUrl += @"/";

                string x = mainUrl.Replace("http://", "");
                string[] aliasParts;
                aliasParts = x.Split(Convert.ToChar("/"));

                string partAlias = "";
                PortalAliasInfo portalAliasInfo = null;

                // Looks up aliases for growing prefixes such as "host", then "host/child". Until
                // one is found every prefix is tried. After a hit, a longer prefix that also
                // matches ends the loop, and a segment that does not match is removed from
                // partAlias again.
                if (aliasParts.Length > 0)
                {
                    foreach (string portalAlias in aliasParts)
                    {

                        if (partAlias == "")
                        {
                            partAlias = portalAlias;
                        }
                        else
                        {
                            partAlias += "/" + portalAlias;
                        }
                        if (portalAliasInfo == null)
                        {
                            portalAliasInfo = PortalAliasController.Instance.GetPortalAlias(partAlias);
                        }
                        else
                        {
                            var pai = PortalAliasController.Instance.GetPortalAlias(partAlias);
                            if (pai != null)
                            {
                                break;
                            }
                            else
                            {
                                partAlias = partAlias.Replace("/" + portalAlias, "");
                            }
                        }
                    }
                }
                // The trailing slash on portalHomeUrl is needed by the prefix test and the join
                // below.
                string portalHomeUrl = mainUrl;

                // Adding Pages
                var tc = new TabController();
                // Checks whether the Friendly Url provider exists

                CheckSEO();


                // Adding Page Tags and priorities

                returnLangParam("xx", smInfo.DefaultLanguage).ToLower();
                // Sets the thread culture to the default language. This affects how later numbers
                // are turned into text on this thread and stays in force after the method returns.
                // An empty or unknown culture name throws here.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(smInfo.DefaultLanguage);

                string strLocation;
                // GetTabsByPortal includes deleted, hidden and host tabs; the nested checks below
                // decide which become entries.
                foreach (KeyValuePair<int, TabInfo> tab in tc.GetTabsByPortal(portalId))
                {
                    returnLangParam("xx", tab.Value.CultureCode).ToLower();
                    // Each tab's URL carries the tab's own culture code as its language parameter.
                    strLocation = GetTabUrl(tab.Value, tab.Value.CultureCode);
                    // URLs starting with "~" are expanded against the home URL; other URLs pass
                    // through unchanged.
                    strLocation = ResolveUrl2(strLocation, portalHomeUrl);
                    // If url not contains http:// and starts with ~/ then need to make full url
                    if (!strLocation.Contains(portalHomeUrl) && strLocation.StartsWith("/") && portalHomeUrl.EndsWith("/"))
                    {
                        strLocation = portalHomeUrl.Substring(0, portalHomeUrl.Length - 1) + strLocation;
                    }
                    if ((strLocation != null))
                    {
                        // Deleted tabs and host-level tabs are never listed.
                        if (!tab.Value.IsDeleted && !tab.Value.IsSuperTab)
                        {
                            // A hidden tab can pass only if ShowHiddenTabs is set.
                            if (tab.Value.IsVisible || (!tab.Value.IsVisible && smInfo.ShowHiddenTabs))
                            {
                                if ((!tab.Value.DisableLink))
                                {
                                    // A hidden tab also needs GoogleIncludeHiddenTabs equal to "1"
                                    // and must not be in the excluded list. Despite its name,
                                    // showGoogleExcludedHiddenTab returns true when the tab is
                                    // listed.
                                    if (tab.Value.IsVisible ||
                                        (smInfo.GoogleIncludeHiddenTabs == "1" &&
                                         !showGoogleExcludedHiddenTab(tab.Value.TabID, smInfo)))
                                    {
                                        // Only tabs that have a permission entry for the all-users
                                        // or unauthenticated-users role are listed.
                                        if (CheckTabRoles(tab.Value.TabPermissions))
                                        {
                                            // An unset end date is treated as open-ended. The
                                            // value is assigned to the tab object itself before
                                            // the date test.
                                            if (tab.Value.EndDate == DateTime.MinValue)
                                            {
                                                tab.Value.EndDate = DateTime.MaxValue;
                                            }
                                            // Both bounds are strict: a tab whose start date is
                                            // still in the future, or whose end date has passed,
                                            // is skipped.
                                            if ((tab.Value.StartDate < DateTime.Now) && (tab.Value.EndDate > DateTime.Now))
                                            {
                                                sb.AppendLine("<url>");
                                                // SecurityElement.Escape replaces &, <, >, quotes
                                                // and apostrophes so that query strings are valid
                                                // XML text.
                                                sb.AppendLine(string.Format("<loc>{0}</loc>", System.Security.SecurityElement.Escape(strLocation)));
                                                // lastmod is the date of generation, not the tab's
                                                // change date. The "0#" format pads to two digits,
                                                // so month 3 becomes "03".
                                                sb.AppendLine(string.Format("<lastmod>{0}</lastmod>",
                                                                            DateTime.Now.Year + "-" +
                                                                            DateTime.Now.Month.ToString("0#") + "-" +
                                                                            DateTime.Now.Day.ToString("0#")));
                                                sb.AppendLine(string.Format("<changefreq>{0}</changefreq>",
                                                                            smInfo.GoogleFrequency));

                                                // If the runtime TabInfo type has a SiteMapPriority
                                                // property, its value is used; otherwise the
                                                // configured default priority applies to every tab.
                                                Type myType = tab.Value.GetType();
                                                PropertyInfo myPropInfo = myType.GetProperty("SiteMapPriority");
                                                if (myPropInfo == null)
                                                {
                                                    sb.AppendLine(string.Format("<priority>{0}</priority>",
                                                                                smInfo.GooglePriority));
                                                }
                                                else
                                                {
                                                    // Under a culture with a decimal comma a priority of
                                                    // one half would be written "0,5"; replacing the
                                                    // comma gives "0.5".
                                                    sb.AppendLine(string.Format("<priority>{0}</priority>",
                                                                                myPropInfo.GetValue(tab.Value, null).ToString().Replace(",", ".")));
                                                }

                                                sb.AppendLine(@"</url>");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
				// Each optional generator runs in its own try block, so one failing source cannot
				// stop the tab entries or the other sources from being returned.
				try
				{
					// Norderel searching
					if (norderelEntries)
					{
						sb.AppendLine(NorderelSiteMapGenerator.GetSiteMapNorderelProducts(portalId, mainUrl,
																						   smInfo.PortalAliasId,
																						   smInfo.GoogleFrequency,
																						   smInfo.GooglePriority,
																						   Convert.ToBoolean(
																							   smInfo.
																								   IncludeOnlyActiveProducts)));
					}
				}
				catch (ReflectionTypeLoadException rtle)
				{
					// Collects each loader exception's message, plus the assembly binding log for
					// missing files. The original exception and a combined one carrying this text
					// are then both logged.
					var errorCatched = new StringBuilder();
					foreach (Exception ex in rtle.LoaderExceptions)
					{
						errorCatched.AppendLine((ex.Message));
						if (ex is FileNotFoundException)
						{
							var fnf = ex as FileNotFoundException;
							if (!string.IsNullOrEmpty(fnf.FusionLog))
							{
								errorCatched.AppendLine(("Fusion Log:"));
								errorCatched.AppendLine((fnf.FusionLog));
							}
						}
						errorCatched.AppendLine();
					}
					string showLogException = errorCatched.ToString();
					Exceptions.LogException(rtle);
					Exceptions.LogException(new Exception(rtle.Message + "\r\n" + showLogException));
				}
				catch (Exception ex)
				{
					Exceptions.LogException(ex);
				}
                // Any failure in this source is caught and discarded without logging; the blocks
                // for forum, profile, video, property, active forums, content, social, live blog,
                // sun blog and easy news sources do the same.
                try
                {
                    // Blog sitemap;
                    if (blogEntries)
                    {
                        // Each generator receives the home URL, alias id, frequency and priority
                        // and returns text that is appended as given.
                        sb.AppendLine(BlogSiteMapGenerator.GetSiteMapEntries(portalId, mainUrl, smInfo.PortalAliasId, smInfo.GoogleFrequency, smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

                try
                {
                    // Forum sitemap
                    if (forumEntries)
                    {
                        sb.AppendLine(ForumSiteMapGenerator.GetSiteMapsThreads(portalId, mainUrl, smInfo.PortalAliasId, smInfo.GoogleFrequency, smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

                // My Profile
                try
                {
                    if (myProfileEntries)
                    {
                        sb.AppendLine(MyProfileSiteMapGenerator.GetSiteMapsMyProfile(portalId, mainUrl, smInfo.PortalAliasId, smInfo.GoogleFrequency, smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

                // UVG
                try
                {
                    if (uVGEntries)
                    {
                        sb.AppendLine(UVgSiteMapGenerator.GetSiteMapsUVG(portalId, mainUrl, smInfo.PortalAliasId, smInfo.GoogleFrequency, smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

				// News Articles
				try
				{
					// Failures in this source, the products source and the store source are logged
					// instead of being discarded.
					if (newsArticlesEntries)
					{
						sb.AppendLine(ArticlesSiteMapGenerator.GetSiteMapArticles(portalId, mainUrl, smInfo.PortalAliasId,
																				   smInfo.GoogleFrequency,
																				   smInfo.GooglePriority));
					}
				}
                catch (Exception ex)
                {
                    Exceptions.LogException(ex);
                }

                // Property Agent
                try
                {
                    if (propertyAgentEntries)
                    {
                        // This generator is called without the portal alias id.
                        sb.AppendLine(PropertyAgentSiteMapGen.GetSiteMapProperty(portalId, mainUrl, smInfo.GoogleFrequency, smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

                // Active Forums
                try
                {
                    if (activeForumsEntries)
                    {
                        sb.AppendLine(ActiveForumsSiteMapGen.GetSiteMapActive(portalId, mainUrl, smInfo.PortalAliasId,
                                                                              smInfo.GoogleFrequency,
                                                                              smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

                // Norderel CB
                try
                {
                    if (CBEntries)
                    {
                        sb.AppendLine(CBSiteMapGenerator.GetSiteMapCBArticles(portalId, mainUrl,
                                                                                 smInfo.PortalAliasId, smInfo.GoogleFrequency,
                                                                                 smInfo.GooglePriority));
                    }
                }
                catch (Exception)
                {

                }

                // Active Social
                try
                {
                    if (activeSocialEntries)
                    {
                        sb.AppendLine(ActiveSocialSiteMapGen.GetSiteMapActive(portalId, mainUrl, smInfo.PortalAliasId,
                                                                                   smInfo.GoogleFrequency,
                                                                                   smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

                // Live Blog
                try
                {
                    if (liveBlogEntries)
                    {
                        sb.AppendLine(LiveBlogSiteMapGen.GetSiteMapActive(portalId, mainUrl, smInfo.PortalAliasId,
                                                                                   smInfo.GoogleFrequency,
                                                                                   smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

                // Sun Blog
                try
                {
                    if (sunBlogEntries)
                    {
                        sb.AppendLine(SunBlogSiteMapGen.GetSiteMapActive(portalId, mainUrl, smInfo.PortalAliasId,
                                                                          smInfo.GoogleFrequency,
                                                                          smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

                // Easy News
                try
                {
                    if (easyNewsEntries)
                    {
                        sb.AppendLine(EasyNewsSiteMapGen.GetSiteMapActive(portalId, mainUrl, smInfo.PortalAliasId, smInfo.GoogleFrequency, smInfo.GooglePriority));
                    }
                }
                catch
                {

                }

                // NB_Store
                try
                {
                    if (nbStoreEntries)
                    {
                        sb.AppendLine(NBStoreSiteMapGen.GetSiteMapActive(portalId, mainUrl, smInfo.PortalAliasId, smInfo.GoogleFrequency, smInfo.GooglePriority, true));
                    }
                }
                catch (Exception ex)
                {
                    Exceptions.LogException(ex);
                }

                // Entries appear in a fixed order: tabs first, then each enabled source in the
                // order above.
                sb.AppendLine("</urlset>");

                // Process string
                string sitemapString;
                try
                {
                    // A failure while building the final string becomes an ApplicationException
                    // carrying its message.
                    googleSiteMapString = sb.ToString();
                }
                catch (Exception ex)
                {
                    sitemapString = "Error on save Google SiteMap, " + ex.Message;
                    throw new ApplicationException(sitemapString);
                }

                // The built XML is returned to the caller.
                return googleSiteMapString;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public static string ResolveUrl2(string url, string mainUrl)
        {
            if (mainUrl.EndsWith("/"))
                mainUrl = mainUrl.Substring(0, mainUrl.Length - 1);

            if (url.Length == 0)
                return url;

            if (url[0] != '~')
                return url;

            if (url.Length == 1)
                return mainUrl;

            if (url.Substring(1, 1) == "/" || url.Substring(1, 1) == "\\")
                return mainUrl + "/" + url.Substring(2);

            return mainUrl + "/" + url.Substring(1);
        }


        /// <summary>
        /// Case-insensitive match on role names. Any entry counts, whatever its permission or
        /// access flag, and an empty collection gives false.
        /// </summary>
        public static bool CheckTabRoles(TabPermissionCollection tabPerm)
        {
            return tabPerm.Cast<TabPermissionInfo>().Any(tabPermInfo => tabPermInfo.RoleName.ToUpper() == "ALL USERS" || tabPermInfo.RoleName.ToUpper() == "UNAUTHENTICATED USERS");
        }

        // Checks whether the tab is in the excluded hidden tabs list
        private static bool showGoogleExcludedHiddenTab(int pTabID, SiteMapSettingsInfo smInfo)
        {
            // The excluded list is expected as ids wrapped in colons, e.g. ":12:34:". Searching
            // for ":3:" therefore does not match 34, and the method returns true when the id is
            // present.
            string excludedGoogleHiddenTabs = smInfo.ExcludedGoogleHiddenTabs;
            return (!(excludedGoogleHiddenTabs.IndexOf(":" + pTabID + ":") == -1));
        }

        /// <summary>
        /// Fills placeholders in langFormat from a culture name. Empty culture text gives ""
        /// whatever the format.
        /// </summary>
        private static string returnLangParam(string langFormat, string culture)
        {
            if (string.IsNullOrEmpty(culture))
            {
                return string.Empty;
            }
            string twoLetter="";
            string scriptCode="";
            string countryCode="";
            // Non-empty parts are assigned in order to the first, second and third fields. A
            // two-part name like "en-US" fills twoLetter with "en" and scriptCode with "US",
            // leaving countryCode empty.
            string[] parts = culture.Split('-');
            int count = 0;
            foreach (string part in parts)
            {
                if (!string.IsNullOrEmpty(part))
                {
                    switch (count)
                    {
                        case 0:
                            twoLetter = part;
                            break;
                        case 1:
                            scriptCode = part;
                            break;
                        case 2:
                            countryCode = part;
                            break;
                    }
                    count++;
                }
            }
            // The format is lowercased before each replacement, but the inserted parts keep their
            // case. "xx-zz" with "en-US" gives "en-US".
            if (langFormat.ToLower().Contains("xx"))
            {
                langFormat = langFormat.ToLower().Replace("xx", twoLetter);
            }
            if (langFormat.ToLower().Contains("zz"))
            {
                langFormat = langFormat.ToLower().Replace("zz", scriptCode);
            }
            if (langFormat.ToLower().Contains("yyyy"))
            {
                // With no third part, "-yyyy" is removed together with its dash, so "xx-yyyy" with
                // "en-US" gives "en".
                langFormat = langFormat.ToLower().Replace(string.IsNullOrEmpty(countryCode)?"-yyyy":"yyyy", countryCode);
            }
            return langFormat;
        }

        // Return the Language Code
        private static string getLanguageCode(TabInfo tab)
        {
            // Splits the tab path on "//". "//Fr//Page" gives "fr", a four-letter first segment
            // "EnUs" gives "en-us", and any other length or an empty path gives null.
            var arrPath = tab.TabPath.Split(new[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
            if (arrPath.Length == 0)
            {
                return null;
            }
            if (arrPath[0].Length == 2)
            {
                return arrPath[0].ToLowerInvariant();
            }
            if (arrPath[0].Length == 4)
            {
                return arrPath[0].Substring(0, 2).ToLowerInvariant() + "-" + arrPath[0].Substring(2, 2).ToLowerInvariant();
            }
            return null;
        }

        /// <summary>
        /// Returns the tab of the module found for the definition name, or Null.NullInteger when
        /// there is none.
        /// </summary>
        public static int ReturnModuleTabId(int pPortalId, string pFriendlyName)
        {
            var mc = new ModuleController();
            ModuleInfo mi = mc.GetModuleByDefinition(pPortalId, pFriendlyName);

            if (mi != null)
                return (mi.TabID);
            else
                return (Null.NullInteger);
        }

        /// <summary>
        /// Superusers always pass. Otherwise the semicolon-separated roles are read left to right,
        /// and the first entry that matches the user decides. A plain entry grants, an entry
        /// starting with "!" denies, and no match gives false.
        /// </summary>
        public static bool IsInRoles(string roles, PortalSettings settings)
        {
            UserInfo ui = UserController.Instance.GetCurrentUserInfo();
            bool displayTab = ui.IsSuperUser;

            if (!displayTab)
            {
                HttpContext context = HttpContext.Current;
                if (roles != null)
                {
                    foreach (string role in roles.Split(';'))
                    {
                        if (!string.IsNullOrEmpty(role))
                        {
                            if (role.StartsWith("!"))
                            {
                                // The portal's administrator skips every deny entry, so only grant
                                // entries can affect them.
                                if ((settings.PortalId == ui.PortalID && settings.AdministratorId == ui.UserID))
                                    continue;
                                // Every "!" is stripped from the entry before comparison.
                                // "Unauthenticated Users" matches only anonymous requests, and
                                // "All Users" matches everyone.
                                string nrole = role.Replace("!", "");

                                if ((!context.Request.IsAuthenticated && nrole == "Unauthenticated Users") ||
                                    (nrole == "All Users" || ui.IsInRole(nrole)))
                                {
                                    displayTab = false;
                                    break;
                                }
                            }
                            else
                            {
                                // For example, with "!Registered Users;All Users", a registered
                                // user is denied at the first entry, while an anonymous visitor
                                // reaches "All Users" and is granted.
                                if ((!context.Request.IsAuthenticated && role == "Unauthenticated Users") ||
                                    (role == "All Users" || ui.IsInRole(role)))
                                {
                                    displayTab = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return displayTab;
        }

        #endregion

        #region Files

        /// <summary>
        /// Extracts a file list from a folder, with the extensions informed
        /// </summary>
        /// <param name="CurrentDirectory"></param>
        /// <param name="strExtensions"></param>
        /// <param name="NoneSpecified"></param>
        /// <returns></returns>
        public static ArrayList GetFileList(DirectoryInfo CurrentDirectory, string strExtensions = "", bool NoneSpecified = true)
        {
            // Lists only the files directly in the folder, not in subfolders. When NoneSpecified
            // is true, a localized placeholder item comes first.
            var arrFile = new ArrayList();

            string strExtension = "";
            if (NoneSpecified)
            {
                arrFile.Add(new FileItem("", "<" + Localization.GetString("None_Specified") + ">"));
            }

            string s = null;
            string[] Files = Directory.GetFiles(CurrentDirectory.FullName);

            int i;
            for (i = 0; i <= Files.Length - 1; i++)
            {
                s = Files[i];
                if (s.IndexOf(".") > -1)
                {
                    // The extension is the text after the last '.' in the full path.
                    strExtension = s.Substring(s.LastIndexOf(".") + 1);
                }
                // The stored path is relative to the folder and begins with the separator that
                // followed the folder name.
                string newPath = s.Substring(CurrentDirectory.FullName.Length);

                // A file is kept when its extension appears anywhere in the extensions text,
                // compared case-insensitively (e.g. "png" is found in "jpg,gif,png"), or when no
                // extensions are given.
                if ((strExtensions.ToUpper().IndexOf(strExtension.ToUpper()) != -1) ||
                    (String.IsNullOrEmpty(strExtensions)))
                    arrFile.Add(new FileItem(newPath, newPath));
            }

            return arrFile;
        }

        #endregion
    }
}
