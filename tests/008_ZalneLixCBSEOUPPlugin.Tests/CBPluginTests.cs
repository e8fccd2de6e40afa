using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Modules;
using Microsoft.ApplicationBlocks.Data;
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
        public class PluginSite : HostSite
        {
            /// <summary>Part 003's module, whose settings screen holds the plugins (other parts' pages may come first).</summary>
            public static ModuleInfo UrlProviderModule
            {
                get { return new ModuleController().GetModuleByDefinition(1, "ZalneLix SEO URLProvider"); }
            }

            public static string PluginsScreen
            {
                get { return "Default.aspx?tabid=" + UrlProviderModule.TabID + "&mid=" + UrlProviderModule.ModuleID + "&ctl=Edit&tab=tabPlugins"; }
            }
            public readonly HttpClient Client;
            public readonly int ArticlesTabId;

            public PluginSite()
            {
                Serve();
                Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
                Client.BaseAddress = BaseUri;
                Client.Timeout = TimeSpan.FromMinutes(2);
                Client.DefaultRequestHeaders.Add("Accept-Language", "en-US,en;q=0.9");
                ArticlesTabId = new ModuleController().GetModuleByDefinition(1, "CB Articles").TabID;
                Execute("INSERT INTO CB_Articles (ArticleID, PortalID, Title) VALUES (1, 1, 'How to <b>Start</b> a Shop'), (2, 1, 'Ten Tips for Sellers')");
                // Job 1: the install script registered the plugin; the administrator enables it on the Plugins screen.
                string screen = Body(Get(PluginsScreen));
                WebForm.PostBack(Client, PluginsScreen, screen, Regex.Match(screen, "<td>CB</td>.*?__doPostBack\\(&#39;([^&]+_lnkEnablePlugin)&#39;", RegexOptions.Singleline).Groups[1].Value);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT IsEnabled FROM ZalneLix_SEOUP_Plugins WHERE PluginDLL = 'ZalneLix.CB.SEOUP.Plugin.dll'")));
            }

            public HttpResponseMessage Get(string url)
            {
                return Client.GetAsync(url).Result;
            }

            public string Body(HttpResponseMessage response)
            {
                return response.Content.ReadAsStringAsync().Result;
            }

            /// <summary>The articles module's page: its links to the articles, through the provider's filters.</summary>
            public string ArticlesPage()
            {
                return Body(Get("Default.aspx?tabid=" + ArticlesTabId));
            }

            public string Address(string path)
            {
                return "http://" + BaseUri.Authority + path;
            }

            public object Scalar(string sql)
            {
                return SqlHelper.ExecuteScalar(DotNetNuke.Data.DataProvider.Instance().ConnectionString, CommandType.Text, sql);
            }

            public void Execute(string sql)
            {
                SqlHelper.ExecuteNonQuery(DotNetNuke.Data.DataProvider.Instance().ConnectionString, CommandType.Text, sql);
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
            Assert.Equal("/Default.aspx?TabId=" + _site.ArticlesTabId + "&ArticleID=2", _site.Scalar("SELECT UrlRewrite FROM ZalneLix_CB_FreeUrlRules WHERE Url = '/ten-tips-for-sellers.aspx'"));
        }

        [Fact]
        public void FriendlyAddressesLeadToTheirArticles()
        {
            _site.ArticlesPage();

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
            try
            {
                page = WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, page, prefix + "_lnkUpdate", prefix + "_chbCapitalsURLToSmallLetters", null);
                Assert.Equal("False", _site.Scalar("SELECT SettingValue FROM ModuleSettings WHERE ModuleID = " + PluginSite.UrlProviderModule.ModuleID + " AND SettingName = 'ZALNELIX_CB_CONVERT_UPPER_TO_LOWER'"));
                Assert.Contains("href=\"" + _site.Address("/Ten-Tips-for-Sellers.aspx") + "\"", _site.ArticlesPage());

                WebForm.PostBack(_site.Client, PluginSite.PluginsScreen, page, "", prefix + "_btnDeleteRules", "Delete");
                Assert.Equal(0, Convert.ToInt32(_site.Scalar("SELECT COUNT(*) FROM ZalneLix_CB_FreeUrlRules")));
            }
            finally
            {
                _site.Execute("DELETE FROM ModuleSettings WHERE SettingName = 'ZALNELIX_CB_CONVERT_UPPER_TO_LOWER'");
            }
        }
    }
}
