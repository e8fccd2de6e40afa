/*
 * Exercises the CB plugin on a running site, both over HTTP and directly in its database. The
 * tests check that article links become addresses built from their titles, that each address gets
 * a rewrite rule and serves its article, and that the settings control saves the lowercase option
 * and deletes the rules. The fixture seeds two articles for portal 1 and enables the plugin once
 * for all tests.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Modules;
using Xunit;
using ZalneLix.Tests;

namespace ZalneLix.CB.SEOUP.Plugin.Tests
{
    /// <summary>
    /// The plugin on the host's site with the SEO URL Provider (part 003): enabled by the administrator on the provider's
    /// Plugins screen, on the articles of the stand-in articles module, whose page lists them.
    /// </summary>
    public class CBPluginTests : IClassFixture<CBPluginTests.PluginSite>
    {
        public class PluginSite : ZalneLix.Tests.PluginSite
        {
            public readonly int ArticlesTabId;

            public PluginSite()
            {
                ArticlesTabId = new ModuleController().GetModuleByDefinition(1, "CB Articles").TabID;
                // Article 1's title holds markup; its address drops the tags
                // ("how-to-start-a-shop"), while its page shows the tags HTML-encoded.
                Execute("INSERT INTO CB_Articles (ArticleID, PortalID, Title) VALUES (1, 1, 'How to <b>Start</b> a Shop'), (2, 1, 'Ten Tips for Sellers')");
                EnablePlugin("CB", "ZalneLix.CB.SEOUP.Plugin.dll");
            }

            /// <summary>The articles module's page: its links to the articles, through the provider's filters.</summary>
            public string ArticlesPage()
            {
                return Body(Get("Default.aspx?tabid=" + ArticlesTabId));
            }
        }

        private readonly PluginSite _site;

        public CBPluginTests(PluginSite site)
        {
            _site = site;
        }

        [Fact]
        public void ArticleLinksBecomeFriendlyAddressesWithTheirRules()
        {
            string page = _site.ArticlesPage();

            Assert.Contains("href=\"" + _site.Address("/ten-tips-for-sellers.aspx") + "\">Ten Tips for Sellers</a>", page);
            // The rule rewrites the friendly path to Default.aspx with the articles tab and
            // ArticleID 2.
            Assert.Equal("/Default.aspx?TabId=" + _site.ArticlesTabId + "&ArticleID=2", _site.Scalar("SELECT UrlRewrite FROM ZalneLix_CB_FreeUrlRules WHERE Url = '/ten-tips-for-sellers.aspx'"));
        }

        [Fact]
        public void FriendlyAddressesLeadToTheirArticles()
        {
            _site.ArticlesPage();

            // The articles page was requested first, so this address already has its rule.
            HttpResponseMessage article = _site.Get("how-to-start-a-shop.aspx");

            Assert.Equal(HttpStatusCode.OK, article.StatusCode);
            Assert.Contains("<h3 class=\"shown\">How to &lt;b&gt;Start&lt;/b&gt; a Shop</h3>", _site.Body(article));
        }

        [Fact]
        public void SettingsControlSavesTheLowercaseSettingAndDeletesTheRules()
        {
            string screen = _site.Body(_site.Get(PluginSite.PluginsScreen));
            string page = WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, screen,
                Regex.Match(screen, "<td>CB</td>.*?__doPostBack\\(&#39;([^&]+_lnkEditPlugin)&#39;", RegexOptions.Singleline).Groups[1].Value);
            string prefix = Regex.Match(page, "__doPostBack\\(&#39;([^&]+\\$)_lnkUpdate&#39;").Groups[1].Value;
            Assert.Contains("_lnkUpdate&#39;,&#39;&#39;)\">Save settings</a>", page);
            try
            {
                // The checkbox is given no value, and the saved setting is expected to be "False".
                page = WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, page, prefix + "_lnkUpdate", prefix + "_chbCapitalsURLToSmallLetters", null);
                Assert.Equal("False", _site.Scalar("SELECT SettingValue FROM ModuleSettings WHERE ModuleID = " + PluginSite.UrlProviderModule.ModuleID + " AND SettingName = 'ZALNELIX_CB_CONVERT_UPPER_TO_LOWER'"));
                // With lowercasing off, the address keeps the title's capitals:
                // "Ten-Tips-for-Sellers".
                Assert.Contains("href=\"" + _site.Address("/Ten-Tips-for-Sellers.aspx") + "\"", _site.ArticlesPage());

                WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, page, "", prefix + "_btnDeleteRules", "Delete");
                Assert.Equal(0, Convert.ToInt32(_site.Scalar("SELECT COUNT(*) FROM ZalneLix_CB_FreeUrlRules")));
            }
            finally
            {
                // Only the setting is removed here, so later tests see lowercase addresses again.
                _site.Execute("DELETE FROM ModuleSettings WHERE SettingName = 'ZALNELIX_CB_CONVERT_UPPER_TO_LOWER'");
            }
        }
    }
}
