/*
 * The tests drive the module's settings screens over HTTP through a shared site fixture, then
 * check the effect in the database, in config files, in web.config or in the pages the site
 * serves. A screen is opened with a GET and posted back with form values, or one of its CallBack
 * controls is fired with a GET. The small helpers build the screen address from the 404 module's
 * tab and module ids, prefix control names, and run SQL that takes a single @id parameter. Each
 * test changes state that the whole xUnit collection shares, so its finally block undoes that
 * change by deleting files or rows, resetting columns, clearing caches or restarting the
 * application.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.ApplicationBlocks.Data;
using Xunit;
using ZalneLix.SEO.URLProvider.Utils.Tabs;
using ZalneLix.Tests;

namespace ZalneLix.SEO.URLProvider.Tests
{
    /// <summary>
    /// The module's settings screens (control key Edit, a tab strip over them) opened in the host and posted back as
    /// the portal's admin does.
    /// </summary>
    [Collection("UrlProviderSite")]
    public class SettingsPagesTests
    {
        /// <summary>
        /// The fixture that all requests and SQL go through. Tests in the collection share it and
        /// do not run in parallel, so anything a test leaves behind is seen by the next test.
        /// </summary>
        private readonly UrlProviderSite _site;

        /// <summary>
        /// xUnit supplies the collection fixture named in the Collection attribute.
        /// </summary>
        public SettingsPagesTests(UrlProviderSite site)
        {
            _site = site;
        }

        /// <summary>
        /// Builds the relative address of one screen. For example, tab 56, module 412 and
        /// "tabPages" give "Default.aspx?tabid=56&amp;mid=412&amp;ctl=Edit&amp;tab=tabPages". The
        /// tab value picks which screen of the strip is shown.
        /// </summary>
        private string Screen(string tab)
        {
            return "Default.aspx?tabid=" + _site.NotFoundModule.TabID + "&mid=" + _site.NotFoundModule.ModuleID + "&ctl=Edit&tab=" + tab;
        }

        /// <summary>The name prefix of a screen's controls in the posted form.</summary>
        private string Control(string screen)
        {
            // For example, module 412 and "Globals" give "ctr412$Globals$", so adding
            // "_txtCacheTimeout" names the field "ctr412$Globals$_txtCacheTimeout".
            return "ctr" + _site.NotFoundModule.ModuleID + "$" + screen + "$";
        }

        private string Open(string tab)
        {
            HttpResponseMessage response = _site.Get(Screen(tab));
            // A screen that does not answer 200 fails the test here, before any post is built from
            // its HTML.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return _site.Body(response);
        }

        /// <summary>
        /// The page argument is the HTML from Open or from an earlier post, and the postback is
        /// built from it. The eventTarget is either the control raising the event or empty, in
        /// which case a button's own name and value pair does it. The nameValues alternate name and
        /// value. Tests pass null as the value of a check box they leave unticked.
        /// </summary>
        private string Post(string tab, string page, string eventTarget, params string[] nameValues)
        {
            return WebForm.PostBack(_site.Client, Screen(tab), page, eventTarget, nameValues);
        }

        /// <summary>A callback of a screen's CallBack control, as its script sends it.</summary>
        private string Callback(string tab, string callBack, string parameter)
        {
            // For example, module 412 and "Pages__pagesCallback" give
            // "Cart_ctr412_Pages__pagesCallback_Callback". The request then adds that id with
            // "=yes" and the id with "_Param=" followed by the escaped parameter.
            string id = "Cart_ctr" + _site.NotFoundModule.ModuleID + "_" + callBack + "_Callback";
            return _site.Body(_site.Get(Screen(tab) + "&" + id + "=yes&" + id + "_Param=" + Uri.EscapeDataString(parameter)));
        }

        private object Query(string sql, int id)
        {
            // Runs the SQL against the site's own connection string, with @id as its only
            // parameter, and returns the scalar result uncast.
            return SqlHelper.ExecuteScalar(DotNetNuke.Data.DataProvider.Instance().ConnectionString, CommandType.Text, sql, new SqlParameter("@id", id));
        }

        private long Scalar(string sql, int id)
        {
            // The COUNT or MAX result is widened to long, so Assert.Equal(0, …) compares it with
            // an int literal as long. Ids are cast back to int by the callers.
            return Convert.ToInt64(Query(sql, id));
        }

        private void Execute(string sql, int id)
        {
            // Only @id is bound here. Statements with other parameters call _site.Execute
            // directly.
            _site.Execute(sql, new SqlParameter("@id", id));
        }

        private int SiteMapTab
        {
            // The page holding the site map module. Most tests change that page's rules and put
            // them back afterwards.
            get { return _site.SiteMapModule.TabID; }
        }

        /// <summary>The Pages screen with the site map's page chosen in its tree.</summary>
        private string OpenSiteMapPage()
        {
            // Posts the Pages screen with its tree as event target and the tab id as
            // __EVENTARGUMENT, as a node click does. The returned HTML has the site map page
            // selected, and later posts on that page start from it.
            return Post("tabPages", Open("tabPages"), Control("Pages") + "_tvTabs", "__EVENTARGUMENT", SiteMapTab.ToString());
        }

        /// <summary>
        /// It is static and returns object so that RunInWebApp can run it inside the web
        /// application. Portal 1 is the portal that all the SQL in these tests uses.
        /// </summary>
        private static object RegenerateRules()
        {
            TabUtils.GenerateRedirectRulesForPortal(1, false, true);
            return null;
        }

        [Fact]
        public void GlobalsSaveWritesTheSettingsKeepsPlugRulesAndSwitchesTheRebuildTrigger()
        {
            string settings = _site.ConfigFile("global_settings.xml");
            // The file starts with only EnablePlugRules, so a save that rewrote the file from the
            // screen alone would lose that setting.
            File.WriteAllText(settings, "<GlobalConfiguration><EnablePlugRules>true</EnablePlugRules></GlobalConfiguration>");
            string c = Control("Globals");
            try
            {
                // Saves a cache timeout of 45, ticks the option that lowers capitals in addresses,
                // and unticks the automatic cache rebuild by posting null.
                Post("tabGlobals", Open("tabGlobals"), c + "_cmdSave", c + "_txtCacheTimeout", "45", c + "_chbCapitalsURLToSmallLetters", "on", c + "_chkAutoCacheRebuild", null);
                string saved = File.ReadAllText(settings);
                Assert.Contains("<CacheTimeout>45</CacheTimeout>", saved);
                Assert.Contains("<CapitalsURLToSmallLetters>true</CapitalsURLToSmallLetters>", saved);
                // The expressions come back as the screen showed them.
                Assert.Contains("<DoNotRewrite>/portals/|/desktopmodules/|", saved);
                Assert.Contains("<EnablePlugRules>true</EnablePlugRules>", saved);
                // Unticking the automatic rebuild switches TabsTriggerEnabled off in the settings
                // row with SettingId 1. Adding 0 turns the bit column into an integer that can be
                // converted to long.
                Assert.Equal(0, Scalar("SELECT TabsTriggerEnabled + 0 FROM ZalneLix_SEOUP_Settings WHERE SettingId = @id", 1));
            }
            finally
            {
                // Puts the trigger back on and restarts the application so that it rereads
                // settings without the test's file.
                File.Delete(settings);
                _site.Execute("UPDATE ZalneLix_SEOUP_Settings SET TabsTriggerEnabled = 1");
                _site.RestartApplication();
            }
        }

        [Fact]
        public void GlobalsRebuildCacheShowsAChangedPageAddress()
        {
            // This page lists the addresses the provider builds. Matching the address followed by
            // a quote finds it as a whole attribute value.
            string links = "DesktopModules/Tests/Links.aspx?page=" + SiteMapTab + "&mid=" + _site.SiteMapModule.ModuleID;
            // The page's status-200 rule holds its current address, which is kept so the finally
            // block can restore it.
            string url = (string)Query("SELECT Url FROM ZalneLix_SEOUP_RedirectRules WHERE TabId = @id AND HttpStatus = 200", SiteMapTab);
            Assert.Contains(url + "\"", _site.Body(_site.Get(links)));
            // The change goes straight into the table, past the module, so only a cache rebuild
            // can bring it into the served addresses.
            Execute("UPDATE ZalneLix_SEOUP_RedirectRules SET Url = '/site-map.aspx' WHERE TabId = @id AND HttpStatus = 200", SiteMapTab);
            try
            {
                // The pages' addresses are cached.
                Assert.Contains(url + "\"", _site.Body(_site.Get(links)));
                string c = Control("Globals");
                // With an empty event target, the button's own name and value pair fires the
                // rebuild.
                Post("tabGlobals", Open("tabGlobals"), "", c + "_cmdRebuildCache", "Rebuild cache");
                Assert.Contains("/site-map.aspx\"", _site.Body(_site.Get(links)));
            }
            finally
            {
                _site.Execute("UPDATE ZalneLix_SEOUP_RedirectRules SET Url = @url WHERE TabId = @id AND HttpStatus = 200", new SqlParameter("@url", url), new SqlParameter("@id", SiteMapTab));
                // Clears the cached addresses so later tests see the restored one.
                _site.ClearCaches();
            }
        }

        [Fact]
        public void GlobalsDeleteAutomaticRulesKeepsTheManualOnes()
        {
            // A manual 301 rule, which the delete of automatic rules must leave in place.
            Execute("INSERT INTO ZalneLix_SEOUP_RedirectRules (PortalId, TabId, HttpStatus, Url, Manual, Locale) VALUES (1, @id, 301, '/old-map.aspx', 1, 'en-US')", SiteMapTab);
            try
            {
                string c = Control("Globals");
                // Picks Automatic in the radio list and clicks the delete button in the same post.
                Post("tabGlobals", Open("tabGlobals"), "", c + "_rblDeleteRules", "Automatic", c + "_cmdDeleteRules", "Delete rules");
                // The value 1 is bound to @id here and compared with Auto, so no rule flagged as
                // automatic may remain.
                Assert.Equal(0, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_RedirectRules WHERE Auto = @id", 1));
                Assert.Equal(1, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_RedirectRules WHERE Url = '/old-map.aspx' AND TabId = @id", SiteMapTab));
            }
            finally
            {
                _site.Execute("DELETE FROM ZalneLix_SEOUP_RedirectRules WHERE Url = '/old-map.aspx'");
                // Rebuilds the portal's automatic rules inside the web application, since the test
                // deleted them.
                _site.RunInWebApp(RegenerateRules);
            }
        }

        [Fact]
        public void GlobalsSwitchesTheProviderAndRunAllManagedModulesInWebConfig()
        {
            string webConfig = Path.Combine(_site.WebRoot, "web.config");
            // The exact text is kept so the finally block can write web.config back unchanged.
            string original = File.ReadAllText(webConfig);
            string c = Control("Globals");
            try
            {
                // The button caption flips after each click. After disabling, the button offers
                // Enable and web.config names the stock DNN provider type.
                string page = Post("tabGlobals", Open("tabGlobals"), "", c + "_cmdEnableDisableProvider", "Disable URL provider");
                Assert.Contains("value=\"Enable URL provider\"", page);
                Assert.Contains("type=\"DotNetNuke.Services.Url.FriendlyUrl.DNNFriendlyUrlProvider, DotNetNuke.HttpModules\"", File.ReadAllText(webConfig));
                page = Post("tabGlobals", Open("tabGlobals"), "", c + "_cmdEnableDisableProvider", "Enable URL provider");
                Assert.Contains("value=\"Disable URL provider\"", page);
                Assert.Contains("type=\"ZalneLix.SEO.URLProvider.DNNFriendlyUrlProvider, ZalneLix.SEO.URLProvider\"", File.ReadAllText(webConfig));

                // The same caption flip for runAllManagedModulesForAllRequests, checked in the
                // attribute written to web.config.
                page = Post("tabGlobals", Open("tabGlobals"), "", c + "_btnRunAllManagedModulesForAllRequests", "Turn off runAllManagedModulesForAllRequests");
                Assert.Contains("value=\"Turn on runAllManagedModulesForAllRequests\"", page);
                Assert.Contains("runAllManagedModulesForAllRequests=\"false\"", File.ReadAllText(webConfig));
                Post("tabGlobals", Open("tabGlobals"), "", c + "_btnRunAllManagedModulesForAllRequests", "Turn on runAllManagedModulesForAllRequests");
                Assert.Contains("runAllManagedModulesForAllRequests=\"true\"", File.ReadAllText(webConfig));
            }
            finally
            {
                File.WriteAllText(webConfig, original);
            }
        }

        [Fact]
        public void GlobalsCreatesThe404PageInTheOtherPortals()
        {
            // A bare second portal is added straight to the table. With @id set to 0, the query
            // below returns the highest portal id, which is the new portal.
            _site.Execute("INSERT INTO Portals (PortalName, HomeDirectory) VALUES ('Second', 'Portals/2')");
            int portal = (int)Scalar("SELECT MAX(PortalID) FROM Portals WHERE PortalID > @id", 0);
            try
            {
                string c = Control("Globals");
                Post("tabGlobals", Open("tabGlobals"), "", c + "_cmdCreate404Pages", "Create 404 pages in all portals");
                // A page named as the 404 module's page, showing the module.
                Assert.Equal(1, Scalar("SELECT COUNT(*) FROM Tabs t JOIN TabModules m ON m.TabID = t.TabID JOIN Tabs n ON n.TabID = @id " +
                    "JOIN TabModules nm ON nm.TabID = n.TabID AND nm.ModuleID = m.ModuleID WHERE t.PortalID <> n.PortalID AND t.TabName = n.TabName", _site.NotFoundModule.TabID));
            }
            finally
            {
                // Rows that refer to the new portal's pages are removed first, then its rules,
                // then the pages, and last the portal row itself.
                Execute("DELETE m FROM TabModules m JOIN Tabs t ON t.TabID = m.TabID WHERE t.PortalID = @id", portal);
                Execute("DELETE r FROM ZalneLix_SEOUP_TabsToRebuild r JOIN Tabs t ON t.TabID = r.TabId WHERE t.PortalID = @id", portal);
                Execute("DELETE FROM ZalneLix_SEOUP_RedirectRules WHERE PortalId = @id", portal);
                Execute("DELETE FROM Tabs WHERE PortalID = @id", portal);
                Execute("DELETE FROM Portals WHERE PortalID = @id", portal);
            }
        }

        [Fact]
        public void PagesUpdatesAndDeletesARuleAndRegeneratesTheSubPages()
        {
            string path = (string)Query("SELECT TabPath FROM Tabs WHERE TabID = @id", SiteMapTab);
            // Adds an Archive child page under the site map page. Its TabPath is the parent's path
            // followed by "//Archive".
            _site.Execute("INSERT INTO Tabs (PortalID, TabName, ParentId, Level, TabPath) VALUES (1, 'Archive', @id, 1, @path)", new SqlParameter("@id", SiteMapTab), new SqlParameter("@path", path + "//Archive"));
            int archive = (int)Scalar("SELECT MAX(TabID) FROM Tabs WHERE ParentId = @id", SiteMapTab);
            // Not through the rebuild of changed pages: the rules screen makes the sub-page's rule.
            _site.Execute("DELETE FROM ZalneLix_SEOUP_TabsToRebuild");
            // A manual 301 rule that the grid will edit and then delete.
            Execute("INSERT INTO ZalneLix_SEOUP_RedirectRules (PortalId, TabId, HttpStatus, Url, Manual, Locale) VALUES (1, @id, 301, '/old-map.aspx', 1, 'en-US')", SiteMapTab);
            int rule = (int)Scalar("SELECT MAX(RedirectId) FROM ZalneLix_SEOUP_RedirectRules WHERE TabId = @id", SiteMapTab);
            // Hidden field of the rules grid. Each event is posted as "UPDATE 0 row;" or "DELETE 0
            // row;", where row is an escaped XML record of cells.
            string events = "ctr" + _site.NotFoundModule.ModuleID + "_Pages__grdRedirectRules_EventList";
            try
            {
                // The cells are the rule id, the new address, the locale, the status 301, True,
                // the sub-address "/maps/" and three False values.
                string row = Uri.EscapeDataString("<r><c>" + rule + "</c><c>/older-map.aspx</c><c>en-US</c><c>301</c><c>True</c><c>/maps/</c><c>False</c><c>False</c><c>False</c></r>");
                string page = Post("tabPages", OpenSiteMapPage(), "", events, "UPDATE 0 " + row + ";");
                Assert.Contains("<td>/older-map.aspx</td>", page);
                // The update stores the new address on the rule and adds a sub-rule with "/maps/".
                Assert.Equal(1, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_RedirectRules r JOIN ZalneLix_SEOUP_SubRedirectRules s ON s.RedirectId = r.RedirectId " +
                    "WHERE r.RedirectId = @id AND r.Url = '/older-map.aspx' AND s.Url = '/maps/'", rule));
                // The Archive page's status-200 rule comes from the update, because the queue of
                // pages to rebuild was emptied before the test.
                Assert.Equal(1, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_RedirectRules WHERE TabId = @id AND HttpStatus = 200", archive));

                // The DELETE is posted from the page the update returned.
                Post("tabPages", page, "", events, "DELETE 0 " + row + ";");
                Assert.Equal(0, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_RedirectRules WHERE RedirectId = @id", rule));
                Assert.Equal(0, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_SubRedirectRules WHERE RedirectId = @id", rule));
            }
            finally
            {
                Execute("DELETE FROM ZalneLix_SEOUP_SubRedirectRules WHERE RedirectId = @id", rule);
                Execute("DELETE FROM ZalneLix_SEOUP_RedirectRules WHERE RedirectId = @id", rule);
                // The Archive page's rule and then the page itself are removed by the page's id.
                Execute("DELETE FROM ZalneLix_SEOUP_RedirectRules WHERE TabId = @id", archive);
                Execute("DELETE FROM Tabs WHERE TabID = @id", archive);
                _site.ClearCaches();
            }
        }

        [Fact]
        public void PagesMakesARuleThePagesAddressWhenItHasNoneYet()
        {
            // The page's status-200 rules set aside for the test (as 302), so the page has no address rule.
            Execute("UPDATE ZalneLix_SEOUP_RedirectRules SET HttpStatus = 302 WHERE TabId = @id AND HttpStatus = 200", SiteMapTab);
            // A 301 rule that the grid turns into the page's address rule.
            Execute("INSERT INTO ZalneLix_SEOUP_RedirectRules (PortalId, TabId, HttpStatus, Url, Manual, Locale) VALUES (1, @id, 301, '/new-map.aspx', 1, 'en-US')", SiteMapTab);
            int rule = (int)Scalar("SELECT MAX(RedirectId) FROM ZalneLix_SEOUP_RedirectRules WHERE TabId = @id", SiteMapTab);
            string events = "ctr" + _site.NotFoundModule.ModuleID + "_Pages__grdRedirectRules_EventList";
            try
            {
                // Status 200 with an empty sub-address. Since the page has no other status-200
                // rule, the rule must keep 200.
                string row = Uri.EscapeDataString("<r><c>" + rule + "</c><c>/new-map.aspx</c><c>en-US</c><c>200</c><c>True</c><c></c><c>False</c><c>False</c><c>False</c></r>");
                Post("tabPages", OpenSiteMapPage(), "", events, "UPDATE 0 " + row + ";");
                Assert.Equal(1, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_RedirectRules WHERE RedirectId = @id AND HttpStatus = 200", rule));
            }
            finally
            {
                Execute("DELETE FROM ZalneLix_SEOUP_SubRedirectRules WHERE RedirectId = @id", rule);
                Execute("DELETE FROM ZalneLix_SEOUP_RedirectRules WHERE RedirectId = @id", rule);
                // Puts the page's address rules back from 302 to 200.
                Execute("UPDATE ZalneLix_SEOUP_RedirectRules SET HttpStatus = 200 WHERE TabId = @id AND HttpStatus = 302", SiteMapTab);
                _site.ClearCaches();
            }
        }

        [Fact]
        public void PagesAddsAPartialRuleThatRedirectsTheAddressesBelowIt()
        {
            // The callback carries no page id, so the site map page is chosen first with a
            // postback.
            OpenSiteMapPage();
            try
            {
                // The parameter is an INSERT command followed by control suffixes with their
                // values, each pair ending in ';'. It asks for an active, partial 301 rule on
                // "/old-maps/".
                string answer = Callback("tabPages", "Pages__pagesCallback", "INSERT|_ddlLocaleen-US;|_txtUrl/old-maps/;|_ddlRuleHttpStatus301;|_chkActivetrue;|_chkPartlyUrltrue;");
                Assert.Contains("<td>/old-maps/</td>", answer);
                // Any address below the partial rule's prefix answers 301, with the site map page
                // as its Location.
                HttpResponseMessage response = _site.Get("old-maps/any-page.aspx");
                Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
                Assert.Equal("http://" + _site.BaseUri.Authority + "/ZalneLix-SEO-Site-Map.aspx", response.Headers.Location.ToString());
            }
            finally
            {
                _site.Execute("DELETE FROM ZalneLix_SEOUP_RedirectRules WHERE Url = '/old-maps/'");
            }
        }

        [Fact]
        public void PagesExcludesAPageFromRewriting()
        {
            string c = Control("Pages");
            try
            {
                // Ticking the exclusion leaves none of the page's rules active. Unticking it,
                // posted from the returned page, leaves none inactive.
                string page = Post("tabPages", OpenSiteMapPage(), c + "_cmdSave", c + "_chbExcludePageRewrite", "on");
                Assert.Equal(0, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_RedirectRules WHERE TabId = @id AND Active = 1", SiteMapTab));
                Post("tabPages", page, c + "_cmdSave", c + "_chbExcludePageRewrite", null);
                Assert.Equal(0, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_RedirectRules WHERE TabId = @id AND Active = 0", SiteMapTab));
            }
            finally
            {
                Execute("UPDATE ZalneLix_SEOUP_RedirectRules SET Active = 1 WHERE TabId = @id", SiteMapTab);
            }
        }

        [Fact]
        public void NoIndexTickMarksThePageNoindex()
        {
            Open("tabNoIndex");
            try
            {
                // The parameter "TREENODE_ID" followed by the tab id toggles that page's noindex
                // flag. The reply shows its box ticked.
                string answer = Callback("tabNoIndex", "PagesNoIndex__pagesCallbackNI", "TREENODE_ID" + SiteMapTab);
                Assert.Contains("Process completed successfully", answer);
                Assert.Contains("value=\"" + SiteMapTab + "\" checked=\"checked\"", answer);
                Assert.Equal(1, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_TabsNoIndex WHERE TabID = @id AND IsNoindex = 1", SiteMapTab));
                // The site map page now renders the robots meta tag.
                Assert.Contains("<meta name=\"robots\" content=\"NOINDEX, FOLLOW\" />", _site.Body(_site.Get("ZalneLix-SEO-Site-Map.aspx")));

                // The same callback a second time removes the page's noindex row.
                Callback("tabNoIndex", "PagesNoIndex__pagesCallbackNI", "TREENODE_ID" + SiteMapTab);
                Assert.Equal(0, Scalar("SELECT COUNT(*) FROM ZalneLix_SEOUP_TabsNoIndex WHERE TabID = @id", SiteMapTab));
            }
            finally
            {
                // Removes every noindex row and clears caches so served pages drop the meta tag.
                _site.Execute("DELETE FROM ZalneLix_SEOUP_TabsNoIndex");
                _site.ClearCaches();
            }
        }

        [Fact]
        public void Page404SavesTheTextThatThe404PageShows()
        {
            string c = Control("Page404");
            try
            {
                // The saved HTML goes into 404text.xml, and an unknown address answers 404 with
                // that HTML in its body.
                Post("tab404", Open("tab404"), c + "_cmdSave", c + "_txe404Text", "<p>Nothing here; try the site map.</p>");
                Assert.Contains("Nothing here; try the site map.", File.ReadAllText(_site.ConfigFile("404text.xml")));
                HttpResponseMessage response = _site.Get("no-such-page.aspx");
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Contains("<p>Nothing here; try the site map.</p>", _site.Body(response));
            }
            finally
            {
                File.Delete(_site.ConfigFile("404text.xml"));
            }
        }

        [Fact]
        public void RobotsGeneratesAndSavesThePortalsFile()
        {
            string robots = Path.Combine(_site.WebRoot, "robots_1.txt");
            string c = Control("Robots");
            try
            {
                // All folders ticked but bin.
                string page = Post("tabRobots", Open("tabRobots"), "", c + "_btnGenerate", "Generate", c + "_chkExcludeFolders$5", null);
                // The generated text is read back from the text box in the returned page.
                string generated = WebForm.Fields(page)[c + "_txtGenerated"];
                Assert.Contains("User-agent: *", generated);
                Assert.Contains("Disallow: /admin/", generated);
                Assert.DoesNotContain("Disallow: /bin/", generated);

                // Saving from that page posts the generated text, so the file matches it apart
                // from surrounding whitespace.
                Post("tabRobots", page, "", c + "_btnSave", "Save");
                Assert.Equal(generated.Trim(), File.ReadAllText(robots).Trim());
            }
            finally
            {
                File.Delete(robots);
            }
        }

        [Fact]
        public void ViewStateIsKeptByTheChosenProviderAndComesBackOnPostback()
        {
            string settings = _site.ConfigFile("viewstate_settings_1.xml");
            string c = Control("ViewState");
            try
            {
                // Turns the view state cache on and picks the Xml provider.
                string page = Post("tabViewState", Open("tabViewState"), c + "_cmdSave", c + "_chbEnableViewState", "on", c + "_rblViewStateProvider", "Xml");
                Assert.Contains("Settings saved.", page);
                Assert.Contains("<ViewStateProvider>Xml</ViewStateProvider>", File.ReadAllText(settings));

                // Saving restarted the application; its rewrite module takes the portal from the request before, so the
                // first page keeps its view state in the page.
                Open("tabViewState");
                page = Open("tabViewState");
                // The __VIEWSTATE value is a key naming a file in the portal's XMLCache_1 folder.
                // The key is also the assertion message.
                string key = Regex.Match(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value;
                Assert.True(File.Exists(Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.SEO.URLProvider/XMLCache_1", key + ".xml")), key);

                // The portal list is bound on the first load only: the postback saves with the view state it gets back.
                Assert.Contains("Settings saved.", Post("tabViewState", page, c + "_cmdSave", c + "_chbEnableViewState", null));
                // The unticked box is saved as false.
                Assert.Contains("<EnableViewStateCache>false</EnableViewStateCache>", File.ReadAllText(settings));
            }
            finally
            {
                File.Delete(settings);
                // Restarts so the application stops using the deleted view state settings.
                _site.RestartApplication();
            }
        }
    }
}
