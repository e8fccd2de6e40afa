/*
 * Exercises the Norderel plugin on a running site, both over HTTP and directly in its database.
 * The tests check that shop links become friendly addresses with stored rules, and that renamed
 * products redirect from their old addresses. They also cover the plugin's settings control, its
 * scheduled rebuild, its cached module settings and its web service. The class fixture seeds
 * categories, products and their links once, enables the plugin, and is shared by every test, so
 * tests that change settings or schedules undo them in finally blocks. Code that must run inside
 * the web application, such as cache calls, is passed as a static method to RunInWebApp, which
 * returns that method's result.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Entities.Modules;
using Xunit;
using ZalneLix.Norderel.SEOUP.Plugin.Utils;
using ZalneLix.Tests;

namespace ZalneLix.Norderel.SEOUP.Plugin.Tests
{
    /// <summary>
    /// The plugin on the host's site with the SEO URL Provider (part 003): enabled by the administrator on the provider's
    /// Plugins screen, on the products and categories of the stand-in shop, whose page lists them.
    /// </summary>
    public class NorderelPluginTests : IClassFixture<NorderelPluginTests.PluginSite>
    {
        public class PluginSite : ZalneLix.Tests.PluginSite
        {
            /// <summary>
            /// Tab of the page that holds the module with definition "NordeRelStore" on portal 1;
            /// StorePage builds its request from it.
            /// </summary>
            public readonly int StoreTabId;

            public PluginSite()
            {
                StoreTabId = new ModuleController().GetModuleByDefinition(1, "NordeRelStore").TabID;
                // Category 2 "Action Games" is a child of category 1 "Games", and only product 1
                // is linked to category 2. Product 1's expected address uses just its own category
                // name ("action-games/space-blaster-3000"), with no "games/" segment for the
                // parent.
                Execute("INSERT INTO CAT_Categories (CategoryID, ParentCategoryID, CategoryName) VALUES (1, NULL, 'Games'), (2, 1, 'Action Games')");
                Execute("INSERT INTO CAT_Products (ProductID, PortalID, ProductName) VALUES (1, 1, 'Space Blaster 3000'), (2, 1, 'Rocket Racer'), (3, 1, 'Chess Set'), (4, 1, 'Puzzle Box')");
                Execute("INSERT INTO CAT_ProductCategories (ProductID, CategoryID) VALUES (1, 2), (2, 1), (3, 1), (4, 1)");
                // The plugin is enabled only after the shop rows exist.
                EnablePlugin("Norderel", "ZalneLix.Norderel.SEOUP.Plugin.dll");
            }

            /// <summary>The shop's page: its links to the products and categories, through the provider's filters.</summary>
            public string StorePage()
            {
                return Body(Get("Default.aspx?tabid=" + StoreTabId));
            }

            /// <summary>The status-200 address of a product's rule.</summary>
            public object ProductAddress(int productId)
            {
                // No status-200 row for the id gives null, which the scheduled rebuild test relies
                // on for a deleted product.
                return Scalar("SELECT Url FROM ZalneLix_Norderel_FreeUrlRules WHERE ProductId = @id AND HttpStatus = 200", new SqlParameter("@id", productId));
            }

            public void RestartApplication()
            {
                // Appending a space changes web.config's contents and write time, and ASP.NET
                // restarts the application, so settings cached in memory are dropped.
                string webConfig = Path.Combine(WebRoot, "web.config");
                File.WriteAllText(webConfig, File.ReadAllText(webConfig) + " ");
            }
        }

        /// <summary>
        /// One fixture instance is shared by every test in the class, so rules and settings left by
        /// one test are seen by the next.
        /// </summary>
        private readonly PluginSite _site;

        public NorderelPluginTests(PluginSite site)
        {
            _site = site;
        }

        [Fact]
        public void ShopLinksBecomeFriendlyAddressesWithTheirRules()
        {
            string page = _site.StorePage();

            // The link text stays the product name, while the address is the lowercased,
            // hyphenated name under its category and language.
            Assert.Contains("href=\"" + _site.Address("/lang/en-us/action-games/space-blaster-3000.aspx") + "\">Space Blaster 3000</a>", page);
            Assert.Contains("href=\"" + _site.Address("/lang/en-us/action-games.aspx") + "\">Action Games</a>", page);
            // The rule stores only the path; the href on the page carries the site's full address.
            Assert.Equal("/lang/en-us/action-games/space-blaster-3000.aspx", _site.ProductAddress(1));
        }

        /// <summary>The shop renames a product: the plugin sees it (at its next look, 30 seconds on) and the old address redirects.</summary>
        private static object ShopChangeSeen()
        {
            // With this entry gone, the next page request picks up the shop's change at once. The
            // method is static and returns null so that RunInWebApp can run it inside the site.
            HttpRuntime.Cache.Remove(Consts._c_ZALNELIX_NORDEREL_RebuildCache_Cache);
            return null;
        }

        [Fact]
        public void FriendlyAddressesLeadToTheirProductsAndOldOnesRedirect()
        {
            // Requesting the shop page first makes sure product 2's rule exists before its
            // friendly address is followed.
            _site.StorePage();
            HttpResponseMessage product = _site.Get("lang/en-us/games/rocket-racer.aspx");
            Assert.Equal(HttpStatusCode.OK, product.StatusCode);
            Assert.Contains("<h3 class=\"shown\">Rocket Racer</h3>", _site.Body(product));

            // The rename goes straight to the shop's table, so only the plugin's own check can
            // notice it.
            _site.Execute("UPDATE CAT_Products SET ProductName = 'Rocket Racer Turbo' WHERE ProductID = 2");
            _site.RunInWebApp(ShopChangeSeen);
            Assert.Contains("href=\"" + _site.Address("/lang/en-us/games/rocket-racer-turbo.aspx") + "\"", _site.StorePage());
            // The old address must now answer 301, with Location set to the renamed product's full
            // address.
            HttpResponseMessage old = _site.Get("lang/en-us/games/rocket-racer.aspx");
            Assert.Equal(HttpStatusCode.MovedPermanently, old.StatusCode);
            Assert.Equal(_site.Address("/lang/en-us/games/rocket-racer-turbo.aspx"), old.Headers.Location.ToString());
        }

        /// <summary>The plugin's settings control, as the Plugins screen loads it for the plugin's row: the page and the prefix of its fields.</summary>
        private string OpenSettings(out string prefix)
        {
            // The regex takes the postback target of the edit link in the Norderel row; &#39; is
            // the encoded apostrophe in the rendered link.
            string screen = _site.Body(_site.Get(PluginSite.PluginsScreen));
            string page = WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, screen,
                Regex.Match(screen, "<td>Norderel</td>.*?__doPostBack\\(&#39;([^&]+_lnkEditPlugin)&#39;", RegexOptions.Singleline).Groups[1].Value);
            // The prefix ends with "$", the separator that comes just before "_lnkUpdate" in the
            // control's postback names.
            prefix = Regex.Match(page, "__doPostBack\\(&#39;([^&]+\\$)_lnkUpdate&#39;").Groups[1].Value;
            // Fails early if the settings control did not load.
            Assert.Contains("_lnkUpdate&#39;,&#39;&#39;)\">Save settings</a>", page);
            return page;
        }

        [Fact]
        public void SettingsControlSavesSettingsDeletesRulesAndSchedulesTheRebuild()
        {
            _site.StorePage();
            string prefix;
            string page = OpenSettings(out prefix);
            try
            {
                // Posts "Save settings" with the URL structure set to "1" and the levels checkbox
                // checked ("on").
                page = WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, page, prefix + "_lnkUpdate",
                    prefix + "_rblUrlStructure", "1", prefix + "_chkLevelOnOff", "on");
                // Settings are stored against the URL provider's module, and the checked box is
                // saved as "True".
                Assert.Equal("1", _site.Scalar("SELECT SettingValue FROM ModuleSettings WHERE ModuleID = " + PluginSite.UrlProviderModule.ModuleID + " AND SettingName = 'ZALNELIX_NORDEREL_URL_STRUCTURE'"));
                Assert.Equal("True", _site.Scalar("SELECT SettingValue FROM ModuleSettings WHERE ModuleID = " + PluginSite.UrlProviderModule.ModuleID + " AND SettingName = 'ZALNELIX_NORDEREL_LEVELS_ON_OFF'"));

                // A button click is posted with an empty event target plus the button's own name
                // and value, as a browser submits it.
                page = WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, page, "", prefix + "_btnDeleteRules", "Delete");
                Assert.Equal(0, Convert.ToInt32(_site.Scalar("SELECT COUNT(*) FROM ZalneLix_Norderel_FreeUrlRules")));

                // The schedule command's name follows the prefix without an underscore; a time
                // lapse of 1 must reach the Schedule row of the SchedulerDelete type.
                WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, page, prefix + "cmdAddImportToSchedule", prefix + "txtTimeLapseI", "1");
                Assert.Equal(1, Convert.ToInt32(_site.Scalar("SELECT TimeLapse FROM Schedule WHERE TypeFullName = 'ZalneLix.Norderel.SEOUP.Plugin.SchedulerDelete,ZalneLix.Norderel.SEOUP.Plugin'")));
            }
            finally
            {
                // Removes what this test saved, then restarts the site so that no cached copy of
                // these settings outlives the rows.
                _site.Execute("DELETE FROM ModuleSettings WHERE SettingName LIKE 'ZALNELIX_NORDEREL_%'");
                _site.Execute("DELETE FROM Schedule");
                _site.RestartApplication();
            }
        }

        [Fact]
        public void SettingsControlRegeneratesTheRulesOfAllProducts()
        {
            // The shop page is not requested here, so any rules found afterwards come only from
            // the regenerate button.
            _site.Execute("DELETE FROM ZalneLix_Norderel_FreeUrlRules");
            string prefix;
            string page = OpenSettings(out prefix);

            WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, page, "", prefix + "_btnDeleteAndRegenerateRules", "Regenerate");

            Assert.Equal("/lang/en-us/games/chess-set.aspx", _site.ProductAddress(3));
            // A category's rule carries ProductId -1.
            Assert.Equal("/lang/en-us/games.aspx", _site.Scalar("SELECT Url FROM ZalneLix_Norderel_FreeUrlRules WHERE ProductId = -1 AND CategoryId = 1 AND HttpStatus = 200"));
        }

        [Fact]
        public void ScheduledRebuildMakesTheRulesAnew()
        {
            // Product 99 has no row in CAT_Products, so a rebuild must drop this rule while
            // creating one for product 4.
            _site.Execute("INSERT INTO ZalneLix_Norderel_FreeUrlRules (Url, UrlRewrite, TabId, ProductId) VALUES ('/lang/en-us/gone.aspx', 'Default.aspx?ProductID=99&TabId=1', 1, 99)");

            Assert.True(_site.RunTask("ZalneLix.Norderel.SEOUP.Plugin.SchedulerDelete"));

            Assert.Null(_site.ProductAddress(99));
            Assert.Equal("/lang/en-us/games/puzzle-box.aspx", _site.ProductAddress(4));
        }

        private static object SortFieldSetting()
        {
            // Gives "False" when no such setting row exists.
            return CacheUtils.GetModuleSettings(Consts._c_ZALNELIX_NORDEREL_SORTFIELD_REPLACE_ON_OFF, false.ToString());
        }

        private static object SortFieldSettingAfterTheCacheIsCleared()
        {
            CacheUtils.RemoveCacheModuleItems();
            return SortFieldSetting();
        }

        [Fact]
        public void ClearedModuleCacheGivesTheChangedSetting()
        {
            // The first read caches the value while the setting row is still absent.
            _site.RunInWebApp(SortFieldSetting);
            _site.Execute("INSERT INTO ModuleSettings (ModuleID, SettingName, SettingValue) VALUES (1, 'ZALNELIX_NORDEREL_SORTFIELD_REPLACE_ON_OFF', 'True')");
            try
            {
                // Only after the module cache is cleared does the new row's "True" come back.
                Assert.Equal("True", _site.RunInWebApp(SortFieldSettingAfterTheCacheIsCleared));
            }
            finally
            {
                _site.Execute("DELETE FROM ModuleSettings WHERE SettingName = 'ZALNELIX_NORDEREL_SORTFIELD_REPLACE_ON_OFF'");
                // Clears the cache again so that the cached "True" does not outlive the deleted
                // row.
                _site.RunInWebApp(SortFieldSettingAfterTheCacheIsCleared);
            }
        }

        private HttpResponseMessage CallService(string method)
        {
            // A SOAP 1.1 request whose body is an empty element named after the method, with the
            // SOAPAction header naming the same method.
            StringContent content = new StringContent("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<" + method + " xmlns=\"http://tempuri.org/\" /></soap:Body></soap:Envelope>", Encoding.UTF8, "text/xml");
            content.Headers.Add("SOAPAction", "\"http://tempuri.org/" + method + "\"");
            return _site.Client.PostAsync("DesktopModules/ZalneLix.SEO.URLProvider/Plugins/Norderel.asmx", content).Result;
        }

        [Fact]
        public void WebServiceDeletesTheRulesAndRestartsTheSiteOnceEnabled()
        {
            _site.StorePage();
            // The web service only acts once this setting is "True".
            _site.Execute("INSERT INTO ModuleSettings (ModuleID, SettingName, SettingValue) VALUES (1, 'ZALNELIX_NORDEREL_ENABLE_WEBSERVICE_ON_OFF', 'True')");
            string webConfig = Path.Combine(_site.WebRoot, "web.config");
            DateTime written = File.GetLastWriteTimeUtc(webConfig);
            try
            {
                Assert.True(CallService("DeletePluginRules").IsSuccessStatusCode);
                Assert.Equal(0, Convert.ToInt32(_site.Scalar("SELECT COUNT(*) FROM ZalneLix_Norderel_FreeUrlRules")));

                // Waits one second so that a rewrite of web.config shows a different write time
                // even where file times are coarse.
                System.Threading.Thread.Sleep(1000);
                Assert.True(CallService("RebuildCache").IsSuccessStatusCode);
                // A changed write time shows that RebuildCache touched web.config, which restarts
                // the site.
                Assert.NotEqual(written, File.GetLastWriteTimeUtc(webConfig));
            }
            finally
            {
                _site.Execute("DELETE FROM ModuleSettings WHERE SettingName = 'ZALNELIX_NORDEREL_ENABLE_WEBSERVICE_ON_OFF'");
            }
        }
    }
}
