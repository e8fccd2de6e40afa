/*
 * Runs one DNN site for a collection of test classes and checks the URL provider through real HTTP
 * requests. UrlProviderSite is created once by xUnit for the collection. It starts the host,
 * builds a cookie-keeping HttpClient that does not follow redirects, copies the test pages into
 * the web root and looks up the two modules on portal 1. Its helpers send requests, run code
 * inside the web application with RunInWebApp, and run SQL. UrlProviderTests covers links,
 * redirects, 404 handling, response filters, global settings and keep-alive, clearing caches after
 * writing configuration files and restoring what it changed in finally blocks.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Entities.Modules;
using Microsoft.ApplicationBlocks.Data;
using Xunit;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils.Robots;
using ZalneLix.SEO.URLProvider.Utils.Tabs;
using ZalneLix.Tests;

namespace ZalneLix.SEO.URLProvider.Tests
{
    /// <summary>
    /// Ties the fixture to both test classes by name, so they share one site, and xUnit runs the
    /// tests of one collection one after another.
    /// </summary>
    [CollectionDefinition("UrlProviderSite")]
    public class UrlProviderSiteCollection : ICollectionFixture<UrlProviderSite>
    {
    }

    /// <summary>The host's site with the part, shared by the part's test classes (one database, one port).</summary>
    public class UrlProviderSite : HostSite
    {
        /// <summary>
        /// AllowAutoRedirect is off so tests see 301 and 302 responses and their Location; the
        /// cookie container keeps cookies across requests and form posts.
        /// </summary>
        public readonly HttpClient Client;
        /// <summary>
        /// Looked up on portal 1 by definition name; its page and module ids address the settings
        /// screens and the 404 page.
        /// </summary>
        public readonly ModuleInfo NotFoundModule;
        public readonly ModuleInfo SiteMapModule;

        public UrlProviderSite()
        {
            // On the alias's port; the licence server that the part's AssemblyInfo names answers on the app.config's LicenseServerPort.
            Serve();
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
            Client.BaseAddress = BaseUri;
            Client.Timeout = TimeSpan.FromMinutes(2);
            // Asks for en-US so localised pages and 404 text use the en-US entries the tests write
            // and check.
            Client.DefaultRequestHeaders.Add("Accept-Language", "en-US,en;q=0.9");
            Directory.CreateDirectory(Path.Combine(WebRoot, "DesktopModules/Tests"));
            // Pages is resolved against the current directory, and each file overwrites any copy
            // left by an earlier run.
            foreach (string page in Directory.GetFiles("Pages"))
            {
                File.Copy(page, Path.Combine(WebRoot, "DesktopModules/Tests", Path.GetFileName(page)), true);
            }
            NotFoundModule = new ModuleController().GetModuleByDefinition(1, "ZalneLix SEO URLProvider");
            SiteMapModule = new ModuleController().GetModuleByDefinition(1, "ZalneLix SEO Site Map");
            // The 404 module's first view records its page in the portal's settings.
            Assert.Equal(HttpStatusCode.OK, Get("Default.aspx?tabid=" + NotFoundModule.TabID).StatusCode);
            // Emptied after that first view so tests start from the settings on disk rather than
            // from cached values.
            ClearCaches();
        }

        public HttpResponseMessage Get(string url)
        {
            return Client.GetAsync(url).Result;
        }

        public string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The part's caches of settings and pages emptied, as its settings screens empty them.</summary>
        public void ClearCaches()
        {
            // Runs inside the web application, whose HttpRuntime.Cache holds the part's cached
            // pages and noindex list; the delegate returns an object, null here.
            RunInWebApp(delegate
            {
                TabUtils.RemoveCacheModuleItems();
                HttpRuntime.Cache.Remove(Consts._c_ZALNELIX_SEOEUP_tabNoindex_Cache);
                return null;
            });
        }

        public string ConfigFile(string name)
        {
            return Path.Combine(WebRoot, "DesktopModules/ZalneLix.SEO.URLProvider/Config", name);
        }

        /// <summary>Changes web.config, as the part's screens do, so that the application starts again with its settings read anew.</summary>
        public void RestartApplication()
        {
            string webConfig = Path.Combine(WebRoot, "web.config");
            // Appending a space changes web.config, so ASP.NET restarts the application; every
            // call leaves the file one character longer.
            File.WriteAllText(webConfig, File.ReadAllText(webConfig) + " ");
        }

        public int Execute(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteNonQuery(DotNetNuke.Data.DataProvider.Instance().ConnectionString, CommandType.Text, sql, parameters);
        }
    }

    /// <summary>
    /// The part as the host's site runs it: DNN's friendly-URL provider and rewrite module retyped to the part's by its
    /// manifest, on the port of its licence address. The licence server refuses, so pages carry the evaluation notice.
    /// </summary>
    [Collection("UrlProviderSite")]
    public class UrlProviderTests
    {
        private readonly UrlProviderSite _site;

        public UrlProviderTests(UrlProviderSite site)
        {
            _site = site;
        }

        private string SiteMapUrl
        {
            // Absolute, because the provider's links and redirect locations carry the scheme and
            // the site's authority.
            get { return "http://" + _site.BaseUri.Authority + "/ZalneLix-SEO-Site-Map.aspx"; }
        }

        private void AssertRedirect(string url, string location)
        {
            // The client does not follow redirects, so the 301 itself and its Location header can
            // be checked.
            HttpResponseMessage response = _site.Get(url);
            Assert.Equal(HttpStatusCode.MovedPermanently, response.StatusCode);
            Assert.Equal(location, response.Headers.Location.ToString());
        }

        [Fact]
        public void PagesLinkThroughTheProviderAndItsAddressesLeadBack()
        {
            // Links.aspx is one of the copied test pages; it prints the page's friendly link and,
            // with id "control", a link to the module's Edit control.
            string links = _site.Body(_site.Get("DesktopModules/Tests/Links.aspx?page=" + _site.SiteMapModule.TabID + "&mid=" + _site.SiteMapModule.ModuleID));
            Assert.Contains("href=\"" + SiteMapUrl + "\"", links);
            string control = Regex.Match(links, "id=\"control\" href=\"([^\"]+)\"").Groups[1].Value;
            // A control link keeps the key and module id in the path, in the
            // tabid/.../ctl/.../mid/.../Default.aspx form.
            Assert.Equal("http://" + _site.BaseUri.Authority + "/ZalneLixSEOSiteMap/tabid/" + _site.SiteMapModule.TabID + "/ctl/Edit/mid/" + _site.SiteMapModule.ModuleID + "/Default.aspx", control);

            HttpResponseMessage page = _site.Get(SiteMapUrl);
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            Assert.Contains("<h2>ZalneLix SEO Site Map</h2>", _site.Body(page));
            // The module's control, shown by the host's page for the key and module the address carries.
            Assert.Contains("_cboType", _site.Body(_site.Get(control)));
        }

        [Fact]
        public void AnotherCaseOfARuleAddressRedirectsToIt()
        {
            // A request in another letter case is answered with a 301 to the address in its stored
            // casing.
            AssertRedirect("zalnelix-seo-site-map.aspx", SiteMapUrl);
        }

        /// <summary>Two 301 rules to the site map's page, as the rules screen adds them: a whole address and the start of addresses.</summary>
        private static object AddManualRules()
        {
            // Static and looking the module up again because it runs inside the web application
            // through RunInWebApp; the value returned from the second Add is used by the caller as
            // that rule's RedirectId.
            int tabId = new ModuleController().GetModuleByDefinition(1, "ZalneLix SEO Site Map").TabID;
            RedirectRulesController rules = new RedirectRulesController();
            rules.Add(new RedirectRulesInfo { PortalId = 1, TabId = tabId, HttpStatus = 301, Active = true, Url = "/old-site-map.aspx", Manual = true, Locale = "en-US" }, false, "en-US");
            return rules.Add(new RedirectRulesInfo { PortalId = 1, TabId = tabId, HttpStatus = 301, Active = true, Url = "/old-section/", Manual = true, Locale = "en-US" }, false, "en-US");
        }

        [Fact]
        public void ManualAndPartialRulesRedirectToTheirPage()
        {
            int partial = (int)_site.RunInWebApp(AddManualRules);

            AssertRedirect("old-site-map.aspx", SiteMapUrl);
            // Stored as a plain address, the partial rule matches only itself, so a deeper path is
            // a 404 until IsRegex is set and the rule matches any address that starts with it.
            Assert.Equal(HttpStatusCode.NotFound, _site.Get("old-section/any-page.aspx").StatusCode);
            _site.Execute("UPDATE ZalneLix_SEOUP_RedirectRules SET IsRegex = 1 WHERE RedirectId = @id", new SqlParameter("@id", partial));
            AssertRedirect("old-section/any-page.aspx", SiteMapUrl);
        }

        [Fact]
        public void UnknownPagesGetThe404PageButExcludedFilesDoNot()
        {
            // As right after the install: the portal's alias is its domain, and no page is recorded as the 404 page yet.
            File.Delete(_site.ConfigFile("portal_settings_1.xml"));
            // Without this the cached portal settings would still name the 404 page.
            _site.ClearCaches();
            HttpResponseMessage page = _site.Get("no-such-page.aspx");
            Assert.Equal(HttpStatusCode.NotFound, page.StatusCode);
            Assert.Contains("Sorry, the page you requested was not found.", _site.Body(page));

            // A missing static file keeps the 404 status but does not get the 404 page's text.
            HttpResponseMessage file = _site.Get("no-such-style.css");
            Assert.Equal(HttpStatusCode.NotFound, file.StatusCode);
            Assert.DoesNotContain("Sorry, the page you requested was not found.", _site.Body(file));
        }

        [Fact]
        public void LoginAndRegisterAddressesAreRewrittenToDnnsControls()
        {
            // Rewritten to Default.aspx?portalid=1&ctl=login / Register: the host's page answers (no 404 page).
            Assert.Equal(HttpStatusCode.OK, _site.Get("Login.aspx").StatusCode);
            // Register.aspx is rewritten the same way as Login.aspx and must also answer 200.
            Assert.Equal(HttpStatusCode.OK, _site.Get("Register.aspx").StatusCode);
        }

        [Fact]
        public void ResponseFiltersRewriteThePage()
        {
            // The message is HTML-encoded inside the XML; its link already carries &amp;, so once
            // decoded the href reads as it would in markup.
            File.WriteAllText(_site.ConfigFile("404text.xml"), "<Text404><Portals><Portal ID=\"1\"><Messages><Message code=\"en-US\">" +
                HttpUtility.HtmlEncode("Try <a id=\"lc\" href=\"/LinkClick.aspx?link=" + _site.SiteMapModule.TabID + "&amp;tabid=1&amp;mid=1\">the site map</a> <img src=\"/Portals/1/logo.png\" />") +
                "</Message></Messages></Portal></Portals></Text404>");
            File.WriteAllText(_site.ConfigFile("cdn_settings_1.xml"), "<ContentDeliveryNetworkConfig><PortalId>1</PortalId><EnableCDN>true</EnableCDN></ContentDeliveryNetworkConfig>");
            _site.RunInWebApp(delegate
            {
                // Maps /Portals/1/ to the CDN prefix and marks the 404 module's page noindex; both
                // live in the web application's data layer.
                new ZalneLix_SEOUP_CDNRulesController().Add(new ZalneLix_SEOUP_CDNRulesInfo { PortalId = 1, LookFor = "/Portals/1/", SendTo = "http://cdn.zalnelix.test/p1/" });
                new TabsNoIndexController().Add(new TabsNoIndexInfo { TabID = new ModuleController().GetModuleByDefinition(1, "ZalneLix SEO URLProvider").TabID, PortalId = 1, IsNoindex = true });
                return null;
            });
            _site.ClearCaches();
            try
            {
                // The 404 module's page by its friendly address: the LinkClick link must become
                // the friendly address, the image the CDN address, a robots meta be added, and the
                // evaluation notice shown.
                string page = _site.Body(_site.Get("ZalneLix-SEO-URLProvider.aspx"));
                Assert.Contains("<a id=\"lc\" href=\"/ZalneLix-SEO-Site-Map.aspx\">", page);
                Assert.Contains("<img src=\"http://cdn.zalnelix.test/p1/logo.png\"", page);
                Assert.Contains("<meta name=\"robots\" content=\"NOINDEX, FOLLOW\" />", page);
                Assert.Contains("The evaluation period of ZalneLix SEO URL Provider has expired.", page);
            }
            finally
            {
                File.Delete(_site.ConfigFile("404text.xml"));
                File.Delete(_site.ConfigFile("cdn_settings_1.xml"));
                // Removes every noindex row, not only the one added, then clears the cached list.
                _site.Execute("DELETE FROM ZalneLix_SEOUP_TabsNoIndex");
                _site.ClearCaches();
            }
        }

        [Fact]
        public void GlobalSettingsLowercaseAddressesAndTurnOnPlugRulesAndRobots()
        {
            // Turns on lowercase addresses, plug rules and robots.txt replacement for all portals.
            File.WriteAllText(_site.ConfigFile("global_settings.xml"), "<GlobalConfiguration><CapitalsURLToSmallLetters>true</CapitalsURLToSmallLetters>" +
                "<EnablePlugRules>true</EnablePlugRules><ReplaceRobotstxtFile>true</ReplaceRobotstxtFile></GlobalConfiguration>");
            // robots_1.txt is the portal's own file; the request for robots.txt must return it
            // instead of the site-wide robots.txt.
            File.WriteAllText(Path.Combine(_site.WebRoot, "robots_1.txt"), "User-agent: *\nDisallow: /portal-one/\n");
            File.WriteAllText(Path.Combine(_site.WebRoot, "robots.txt"), "User-agent: *\nDisallow:\n");
            _site.RunInWebApp(delegate
            {
                return new ZalneLix_SEOUP_PlugRulesController().Add(new ZalneLix_SEOUP_PlugRulesInfo { Url = "/shop/item-7", UrlRewrite = "/ZalneLix-SEO-Site-Map.aspx" });
            });
            // The site map's view reads web.config's handlers through the configuration API; switching the provider off
            // and on saves web.config through it and puts the robots.txt handler in.
            Assert.Equal(HttpStatusCode.OK, _site.Get("ZalneLix-SEO-Site-Map.aspx").StatusCode);
            string globals = "Default.aspx?tabid=" + _site.NotFoundModule.TabID + "&mid=" + _site.NotFoundModule.ModuleID + "&ctl=Edit&tab=tabGlobals";
            // Disabling then enabling the provider saves web.config through the configuration API;
            // each post reloads the screen because the save restarts the application.
            foreach (string button in new string[] { "Disable URL provider", "Enable URL provider" })
            {
                WebForm.PostBack(_site.Client, globals, _site.Body(_site.Get(globals)), "", "ctr" + _site.NotFoundModule.ModuleID + "$Globals$_cmdEnableDisableProvider", button);
            }
            // Redirect rules for portal 1 are generated again now that the lowercase setting is in
            // place; the finally block generates them once more after the settings file is
            // removed.
            _site.RunInWebApp(delegate { TabUtils.GenerateRedirectRulesForPortal(1, true, true); return null; });
            try
            {
                // The mixed-case address now redirects with 301 to its lowercase form, and the
                // lowercase form answers 200.
                AssertRedirect("ZalneLix-SEO-Site-Map.aspx", SiteMapUrl.ToLower());
                Assert.Equal(HttpStatusCode.OK, _site.Get("zalnelix-seo-site-map.aspx").StatusCode);
                HttpResponseMessage plugged = _site.Get("shop/item-7");
                // A plug rule answers with 302 Found rather than a permanent redirect.
                Assert.Equal(HttpStatusCode.Found, plugged.StatusCode);
                // Plug rules are kept in lower case.
                Assert.Equal(SiteMapUrl.ToLower(), plugged.Headers.Location.ToString());
                Assert.Equal("User-agent: *\nDisallow: /portal-one/\n", _site.Body(_site.Get("robots.txt")));
            }
            finally
            {
                File.Delete(_site.ConfigFile("global_settings.xml"));
                _site.Execute("DELETE FROM ZalneLix_SEOUP_PlugRules");
                _site.RunInWebApp(delegate
                {
                    // Takes the robots.txt handler back out of web.config.
                    new RobotsWebConfigController().RemoveConfig();
                    return null;
                });
                _site.RunInWebApp(delegate { TabUtils.GenerateRedirectRulesForPortal(1, false, true); return null; });
            }
        }

        [Fact]
        public void NotFoundModuleShowsItsTextAndSwitchesThePartOffAndOn()
        {
            string url = "Default.aspx?tabid=" + _site.NotFoundModule.TabID;
            string page = _site.Body(_site.Get(url));
            Assert.Contains("Sorry, the page you requested was not found.", page);
            // The fixture's first view of this page recorded it as the portal's 404 page.
            Assert.Contains("<ModuleTabID>" + _site.NotFoundModule.TabID + "</ModuleTabID>", File.ReadAllText(_site.ConfigFile("portal_settings_1.xml")));
            // The on/off button is not rendered for a user who is not a superuser.
            Assert.DoesNotContain("_btnDisableEnableSEOUP", page);

            // Made a superuser so the button appears; reset in finally so the assert above holds
            // for later runs.
            _site.Execute("UPDATE Users SET IsSuperUser = 1 WHERE Username = 'admin'");
            try
            {
                string webConfig = Path.Combine(_site.WebRoot, "web.config");
                page = _site.Body(_site.Get(url));
                WebForm.PostBack(_site.Client, url, page, "", "ctr" + _site.NotFoundModule.ModuleID + "$_btnDisableEnableSEOUP", "Disable");
                // Disabling puts DNN's own friendly-URL provider type back in web.config, and the
                // friendly address of the site map no longer resolves.
                Assert.Contains("type=\"DotNetNuke.Services.Url.FriendlyUrl.DNNFriendlyUrlProvider, DotNetNuke.HttpModules\"", File.ReadAllText(webConfig));
                Assert.Equal(HttpStatusCode.NotFound, _site.Get("ZalneLix-SEO-Site-Map.aspx").StatusCode);

                page = _site.Body(_site.Get(url));
                WebForm.PostBack(_site.Client, url, page, "", "ctr" + _site.NotFoundModule.ModuleID + "$_btnDisableEnableSEOUP", "Enable");
                // Enabling writes the part's provider type again and the site map's address
                // answers 200.
                Assert.Contains("type=\"ZalneLix.SEO.URLProvider.DNNFriendlyUrlProvider, ZalneLix.SEO.URLProvider\"", File.ReadAllText(webConfig));
                Assert.Equal(HttpStatusCode.OK, _site.Get("ZalneLix-SEO-Site-Map.aspx").StatusCode);
            }
            finally
            {
                _site.Execute("UPDATE Users SET IsSuperUser = 0 WHERE Username = 'admin'");
            }
        }

        [Fact]
        public void ProviderEntryWithoutItsOptionalSettingsServesThePages()
        {
            string webConfig = Path.Combine(_site.WebRoot, "web.config");
            string saved = File.ReadAllText(webConfig);
            string entry = " includePageName=\"true\" regexMatch=\"[^a-zA-Z0-9 _-]\"";
            // Checked first so that the Replace below surely removes the attributes and the test
            // cannot pass without removing them.
            Assert.Contains(entry, saved);
            // The friendly-URL provider's entry with no includePageName, regexMatch or fileExtension: their defaults hold.
            File.WriteAllText(webConfig, saved.Replace(entry, ""));
            try
            {
                Assert.Equal(HttpStatusCode.OK, _site.Get("ZalneLix-SEO-Site-Map.aspx").StatusCode);
            }
            finally
            {
                // Rewriting web.config also restarts the application with the full provider entry.
                File.WriteAllText(webConfig, saved);
            }
        }

        [Fact]
        public void ChangedPageGetsItsNewAddressAndTheOldOneRedirects()
        {
            // A bare Tabs row on portal 1; its name with a space is served as Price-List.aspx.
            _site.Execute("INSERT INTO Tabs (PortalID, TabName, TabPath) VALUES (1, 'Price List', '//PriceList')");
            HttpResponseMessage added = _site.Get("Price-List.aspx");
            Assert.Equal(HttpStatusCode.OK, added.StatusCode);

            // After renaming, the new address answers and the old one redirects with 301 to it.
            _site.Execute("UPDATE Tabs SET TabName = 'Prices', TabPath = '//Prices' WHERE TabName = 'Price List'");
            Assert.Equal(HttpStatusCode.OK, _site.Get("Prices.aspx").StatusCode);
            AssertRedirect("Price-List.aspx", "http://" + _site.BaseUri.Authority + "/Prices.aspx");
        }

        [Fact]
        public void KeepAlivePingsThePortalsAddressEachTimeItsEntryEnds()
        {
            string pings = Path.Combine(_site.WebRoot, "DesktopModules/Tests/pings.txt");
            // Deleted first so the loop counts only requests made during this test.
            File.Delete(pings);
            string settings = _site.ConfigFile("portal_settings_1.xml");
            string saved = File.ReadAllText(settings);
            // Keep-alive is switched on and pointed at the test page; the URL is stored without a
            // scheme and pinged over http, as the assert on the third line shows.
            File.WriteAllText(settings, saved.Replace("<KeepAliveEnabled>false</KeepAliveEnabled>", "<KeepAliveEnabled>true</KeepAliveEnabled>")
                .Replace("<KeepAliveUrl />", "<KeepAliveUrl>" + _site.BaseUri.Authority + "/DesktopModules/Tests/Ping.aspx</KeepAliveUrl>"));
            // Minutes below one, which the Globals screen takes, make it a minute.
            File.WriteAllText(_site.ConfigFile("global_settings.xml"), "<GlobalConfiguration><KeepAliveRequestMinutes>-2</KeepAliveRequestMinutes></GlobalConfiguration>");
            try
            {
                // Removed, the entry pings and comes back for a minute; then it ends by itself, twice, and the site stays up.
                _site.RunInWebApp(delegate { HttpRuntime.Cache.Remove(Consts._c_KEEPALIVE_CACHE); return null; });
                // Waits up to three minutes for three pings, checking once a second; on timeout
                // the assert fails with the file's content, or "no ping" when the file never
                // appeared.
                DateTime end = DateTime.Now.AddMinutes(3);
                while (!File.Exists(pings) || File.ReadAllLines(pings).Length < 3)
                {
                    Assert.True(DateTime.Now < end, File.Exists(pings) ? File.ReadAllText(pings) : "no ping");
                    System.Threading.Thread.Sleep(1000);
                }
                // The third line shows the entry ended and pinged again twice after the first
                // ping.
                Assert.Equal("http://" + _site.BaseUri.Authority + "/DesktopModules/Tests/Ping.aspx", File.ReadAllLines(pings)[2]);
                Assert.Equal(HttpStatusCode.OK, _site.Get("Default.aspx").StatusCode);
            }
            finally
            {
                // Restores the portal settings with keep-alive off and removes the one-minute
                // override.
                File.WriteAllText(settings, saved);
                File.Delete(_site.ConfigFile("global_settings.xml"));
            }
        }
    }
}
