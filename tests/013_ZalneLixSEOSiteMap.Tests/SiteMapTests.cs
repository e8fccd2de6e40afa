using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Scheduling;
using Microsoft.ApplicationBlocks.Data;
using Xunit;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.Tests;

namespace ZalneLix.SEO.SiteMap.Tests
{
    /// <summary>
    /// The site map module in the host, on the port its licence address names: the host's licence server refuses, so
    /// the view and the XML handler show their licence refusal, and the tests of what they guard begin behind it.
    /// </summary>
    public class SiteMapTests : IClassFixture<SiteMapTests.SiteMapSite>
    {
        public class SiteMapSite : HostSite
        {
            public readonly HttpClient Client;
            public readonly ModuleInfo Module;
            public readonly int ChildTabId;
            public readonly int HiddenTabId;

            public SiteMapSite()
            {
                // The alias's port; the licence server that the part's AssemblyInfo names answers on the app.config's LicenseServerPort.
                Client = Serve(8080);
                File.Copy("SiteMapBehindLicence.aspx", Path.Combine(WebRoot, "SiteMapBehindLicence.aspx"), true);
                Module = new ModuleController().GetModuleByDefinition(1, "ZalneLix SEO Site Map");
                ChildTabId = AddPage("Child One", true);
                HiddenTabId = AddPage("Hidden Child", false);
            }

            /// <summary>A page under the site map's page that all users may view.</summary>
            private int AddPage(string name, bool visible)
            {
                string connection = DataProvider.Instance().ConnectionString;
                SqlHelper.ExecuteNonQuery(connection, CommandType.Text,
                    "INSERT INTO Tabs (PortalID, TabName, ParentId, Level, TabPath, IsVisible) VALUES (1, @name, @parent, 1, @path, @visible)",
                    new SqlParameter("@name", name), new SqlParameter("@parent", Module.TabID), new SqlParameter("@path", "//" + name), new SqlParameter("@visible", visible));
                int tabId = Convert.ToInt32(SqlHelper.ExecuteScalar(connection, CommandType.Text, "SELECT MAX(TabID) FROM Tabs"));
                SqlHelper.ExecuteNonQuery(connection, CommandType.Text, "INSERT INTO TabPermission (TabID, RoleID, PermissionKey) VALUES (@tab, -1, 'VIEW')",
                    new SqlParameter("@tab", tabId));
                return tabId;
            }

            public string Get(string url)
            {
                return Get(Client, url);
            }
        }

        private readonly SiteMapSite _site;

        public SiteMapTests(SiteMapSite site)
        {
            _site = site;
        }

        private string ViewUrl(string control)
        {
            return HostSite.ControlUrl(_site.Module, control);
        }

        private string Field(string name)
        {
            return HostSite.FieldName(_site.Module, name);
        }

        [Fact]
        public void ViewIsRefusedByTheLicenceServerAndShowsThePageTreeBehindIt()
        {
            string view = _site.Get(ViewUrl(null));
            Assert.Contains("license is expired", view);
            Assert.DoesNotContain("Child One", view);

            string tree = _site.Get("SiteMapBehindLicence.aspx?tabid=" + _site.Module.TabID);
            Assert.Matches("<li class=\"RootNode\"><a href=\"http://127.0.0.1:8080/Default.aspx\\?tabid=" + _site.Module.TabID + "\">ZalneLix SEO Site Map</a><ul>\\s*<li class=\"LeafNode\"><a href=\"http://127.0.0.1:8080/Default.aspx\\?tabid=" + _site.ChildTabId + "\">Child One</a>", tree);
            Assert.DoesNotContain("Hidden Child", tree);
        }

        [Fact]
        public void CompactListIsAnUnorderedList()
        {
            new ModuleController().UpdateTabModuleSetting(_site.Module.TabModuleID, "type", "-6");
            try
            {
                string list = _site.Get("SiteMapBehindLicence.aspx?tabid=" + _site.Module.TabID);
                Assert.Matches("<ul[^>]*>\\s*<li[^>]*>\\s*<a[^>]*href=\"http://127.0.0.1:8080/Default.aspx\\?tabid=" + _site.ChildTabId + "\"[^>]*>Child One</a>", list);
            }
            finally
            {
                new ModuleController().UpdateTabModuleSetting(_site.Module.TabModuleID, "type", "");
            }
        }

        private static string Setting(int tabModuleId, string name)
        {
            return (string)new ModuleController().GetTabModule(tabModuleId).TabModuleSettings[name];
        }

        [Fact]
        public void SettingsAreSavedAndTheHandlerAndTheTaskAreAdded()
        {
            string url = ViewUrl("Edit");
            string page = _site.Get(url);
            WebForm.PostBack(_site.Client, url, page, Field("_lnkUpdate2"), Field("_rblUseTitleName"), "True", Field("_ddlFrequency"), "monthly");
            Assert.Equal("True", Setting(_site.Module.TabModuleID, "UseTabTitles"));
            // The cached sitemap is made from the settings just saved.
            Assert.Contains("<changefreq>monthly</changefreq>", File.ReadAllText(Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.SEO.Site-Map/Cache/sitemap_1.xml")));

            page = _site.Get(url);
            WebForm.PostBack(_site.Client, url, page, "", Field("_cmdEnableWebService"), "Enable");
            Assert.Contains("ZalneLixGoogleSiteMap.axd", File.ReadAllText(Path.Combine(_site.WebRoot, "web.config")));
            // The handler answers, and the licence server's refusal leaves its answer empty.
            HttpResponseMessage sitemap = _site.Client.GetAsync("ZalneLixGoogleSiteMap.axd").Result;
            Assert.True(sitemap.IsSuccessStatusCode, sitemap.Content.ReadAsStringAsync().Result);
            Assert.Equal("text/xml", sitemap.Content.Headers.ContentType.MediaType);
            Assert.Equal(string.Empty, sitemap.Content.ReadAsStringAsync().Result);

            page = _site.Get(url);
            WebForm.PostBack(_site.Client, url, page, Field("cmdAddImportToSchedule"), Field("txtTimeLapseI"), "1", Field("ddlTimeLapseMeasurementI"), "d");
            ScheduleItem task = SchedulingProvider.Instance().GetSchedule("ZalneLix.SEO.SiteMap.Utils.SchedulerCreateSitemap,ZalneLix.SEO.SiteMap", null);
            Assert.Equal(1, task.TimeLapse);
            Assert.Equal("d", task.TimeLapseMeasurement);
            Assert.True(task.Enabled);
        }

        private static object SiteMapXml()
        {
            ModuleInfo module = new ModuleController().GetModuleByDefinition(1, "ZalneLix SEO Site Map");
            // The module's settings as its controller (internal to the part) loads them.
            SiteMapSettingsInfo settings = (SiteMapSettingsInfo)typeof(SiteMapSettingsInfo).Assembly.GetType("ZalneLix.SEO.SiteMap.Config.SiteMapSettingsController")
                .GetMethod("LoadTabModuleSettings").Invoke(null, new object[] { module.TabModuleID });
            return Utils.Utils.SaveFullSiteMap(1, settings, null, false, false, false, false, false, false, false, false, false,
                HttpContext.Current.Request, true, false, false, false, false, false, false);
        }

        [Fact]
        public void SiteMapXmlBehindTheLicenceListsThePagesAllUsersMayView()
        {
            string xml = (string)_site.RunInWebApp(SiteMapXml);

            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            Assert.Contains("<urlset xmlns=\"http://www.google.com/schemas/sitemap/0.84\">", xml);
            Assert.Contains("<loc>http://127.0.0.1:8080/Default.aspx?tabid=" + _site.ChildTabId + "</loc>", xml);
            Assert.DoesNotContain("tabid=" + _site.HiddenTabId + "<", xml);
        }

        [Fact]
        public void SiteMapXmlWithAPageInALanguageIsWellFormed()
        {
            string connection = DataProvider.Instance().ConnectionString;
            SqlHelper.ExecuteNonQuery(connection, CommandType.Text,
                "INSERT INTO Tabs (PortalID, TabName, ParentId, Level, TabPath, CultureCode) VALUES (1, 'Seite', @parent, 1, '//Seite', 'de-DE')",
                new SqlParameter("@parent", _site.Module.TabID));
            int tabId = Convert.ToInt32(SqlHelper.ExecuteScalar(connection, CommandType.Text, "SELECT MAX(TabID) FROM Tabs"));
            SqlHelper.ExecuteNonQuery(connection, CommandType.Text, "INSERT INTO TabPermission (TabID, RoleID, PermissionKey) VALUES (@tab, -1, 'VIEW')",
                new SqlParameter("@tab", tabId));
            try
            {
                // Its address carries the language after an "&".
                System.Xml.Linq.XDocument xml = System.Xml.Linq.XDocument.Parse((string)_site.RunInWebApp(SiteMapXml));
                Assert.Contains(xml.Descendants("{http://www.google.com/schemas/sitemap/0.84}loc"),
                    loc => loc.Value == "http://127.0.0.1:8080/Default.aspx?tabid=" + tabId + "&language=de-DE");
            }
            finally
            {
                SqlHelper.ExecuteNonQuery(connection, CommandType.Text, "DELETE FROM TabPermission WHERE TabID = @tab; DELETE FROM Tabs WHERE TabID = @tab",
                    new SqlParameter("@tab", tabId));
            }
        }

        [Fact]
        public void ScheduledTaskWritesTheSiteMapFile()
        {
            // With the entries of the articles module and of the shop on: an article and a product, at their plugins' addresses.
            string connection = DataProvider.Instance().ConnectionString;
            SqlHelper.ExecuteNonQuery(connection, CommandType.Text, "INSERT INTO CB_Articles (PortalID, Title) VALUES (1, 'Garden Tips'); " +
                "INSERT INTO CAT_Categories (CategoryID, CategoryName) VALUES (5, 'Knives'); INSERT INTO CAT_Products (ProductID, PortalID, ProductName) VALUES (7, 1, 'Chef Knife'); " +
                "INSERT INTO CAT_ProductCategories (ProductID, CategoryID) VALUES (7, 5)");
            new ModuleController().UpdateTabModuleSetting(_site.Module.TabModuleID, "CBEntries", "True");
            new ModuleController().UpdateTabModuleSetting(_site.Module.TabModuleID, "NorderelEntries", "True");

            Assert.True(_site.RunTask("ZalneLix.SEO.SiteMap.Utils.SchedulerCreateSitemap"));

            string index = File.ReadAllText(Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.SEO.Site-Map/Cache/sitemapindex_1.xml"));
            Assert.Contains("<loc>http://127.0.0.1:8080/Default.aspx?tabid=" + _site.ChildTabId + "</loc>", index);
            Assert.Contains("<loc>http://127.0.0.1:8080/garden-tips.aspx</loc>", index);
            Assert.Contains("<loc>http://127.0.0.1:8080/lang/en-us/knives/chef-knife.aspx</loc>", index);
        }

        /// <summary>As the sitemap handler does behind its licence check with UseCache on: the cache entry is added and the files made.</summary>
        private static object AddSiteMapToCache()
        {
            new Utils.Cache.SitemapCache().AddSitemapToCache();
            return null;
        }

        [Fact]
        public void CachedSiteMapIsMadeAnewWhenItsEntryEnds()
        {
            string index = Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.SEO.Site-Map/Cache/sitemapindex_1.xml");
            _site.RunInWebApp(AddSiteMapToCache);
            File.Delete(index);
            // Its six hours end now: the timer that ends the entry is made due.
            _site.RunInWebApp(delegate
            {
                ((Timer)typeof(Utils.Cache.SitemapCache).GetField("_expiry", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Change(0, Timeout.Infinite);
                return null;
            });
            DateTime end = DateTime.Now.AddMinutes(1);
            while (!File.Exists(index) || !File.ReadAllText(index).Contains("tabid=" + _site.ChildTabId + "<"))
            {
                Assert.True(DateTime.Now < end);
                Thread.Sleep(500);
            }
            Assert.NotNull(_site.RunInWebApp(delegate { return HttpRuntime.Cache["SitemapCache"]; }));
        }

        [Fact]
        public void ListTemplateEditorWritesTheTemplateItsStylesheetAndScript()
        {
            string url = ViewUrl("ManageUnorderedTemplates");
            string page = _site.Get(url);
            string[] next = { Field("_imbNext.x"), "1", Field("_imbNext.y"), "1" };
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txbCss"), ".jump { color: red; }" }).ToArray());
            page = WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txtMainStyleClass"), "jump", Field("_txtMainULId"), "jumpList" }).ToArray());
            page = WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txtJavascript"), "var jump = 1;" }).ToArray());
            WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txbTemplateName"), "jump" }).ToArray());

            string templates = Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.SEO.Site-Map/templates");
            Assert.Contains("<RootDivClass>jump</RootDivClass>", File.ReadAllText(Path.Combine(templates, "jump.upl")));
            Assert.Contains("<RootULId>jumpList</RootULId>", File.ReadAllText(Path.Combine(templates, "jump.upl")));
            Assert.Equal(".jump { color: red; }", File.ReadAllText(Path.Combine(templates, "jump_stylesheet.css")).Trim());
            Assert.Equal("var jump = 1;", File.ReadAllText(Path.Combine(templates, "jump_javascript.js")).Trim());
        }

        [Fact]
        public void ListTemplateEditorKeepsTheClassesOfTheTemplateItEdits()
        {
            string url = ViewUrl("ManageUnorderedTemplates");
            string[] next = { Field("_imbNext.x"), "1", Field("_imbNext.y"), "1" };
            string page = _site.Get(url);
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txtMainStyleClass"), "kept", Field("_txtMainULId"), "keptList" }).ToArray());
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txbTemplateName"), "kept" }).ToArray());

            // The template is chosen again and saved with its steps as they show it.
            page = _site.Get(url);
            page = WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_lbxTemplates"), "kept.upl" }).ToArray());
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txbTemplateName"), "kept" }).ToArray());

            string template = File.ReadAllText(Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.SEO.Site-Map/templates/kept.upl"));
            Assert.Contains("<RootDivClass>kept</RootDivClass>", template);
            Assert.Contains("<RootULId>keptList</RootULId>", template);
        }

        [Fact]
        public void SiteMapTemplateEditorWritesTheTemplateAndItsStylesheet()
        {
            string url = ViewUrl("ManageTemplates");
            string page = _site.Get(url);
            string[] next = { Field("_imbNext.x"), "1", Field("_imbNext.y"), "1" };
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_ddlLayoutType"), "Directory" }).ToArray());
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txbCss"), ".box { margin: 0; }" }).ToArray());
            WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txbTemplateName"), "boxes" }).ToArray());

            string templates = Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.SEO.Site-Map/templates");
            Assert.Contains("<layout>Directory</layout>", File.ReadAllText(Path.Combine(templates, "boxes.tpl")));
            Assert.Equal(".box { margin: 0; }", File.ReadAllText(Path.Combine(templates, "boxes_stylesheet.css")));
        }

        [Fact]
        public void SiteMapTemplateEditorKeepsTheStylesheetWhenGoingBackToTheLayout()
        {
            string url = ViewUrl("ManageTemplates");
            string page = _site.Get(url);
            string[] next = { Field("_imbNext.x"), "1", Field("_imbNext.y"), "1" };
            string[] back = { Field("_imbBack.x"), "1", Field("_imbBack.y"), "1" };
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txbCss"), ".back { margin: 0; }" }).ToArray());
            // Back to the layout step and on again.
            page = WebForm.PostBack(_site.Client, url, page, "", back);
            page = WebForm.PostBack(_site.Client, url, page, "", back);
            page = WebForm.PostBack(_site.Client, url, page, "", back);
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            page = WebForm.PostBack(_site.Client, url, page, "", next);
            WebForm.PostBack(_site.Client, url, page, "", next.Concat(new[] { Field("_txbTemplateName"), "back" }).ToArray());

            Assert.Equal(".back { margin: 0; }", File.ReadAllText(Path.Combine(_site.WebRoot, "DesktopModules/ZalneLix.SEO.Site-Map/templates/back_stylesheet.css")).Trim());
        }

        [Fact]
        public void LicenceScreenShowsTheRefusal()
        {
            string url = ViewUrl("UILicence");
            string page = _site.Get(url);
            Assert.Contains("Evaluation has expired for domain", page);

            // The key is asked of the licence server (https), which does not know it.
            page = WebForm.PostBack(_site.Client, url, page, "", Field("_txtLicenseKey"), "KEY-1", Field("_btnCheck"), "Check");
            Assert.Contains("Please register your license at:", page);
            Assert.Equal(0, (int)_site.RunInWebApp(RegisteredDomains));
        }

        private static object RegisteredDomains()
        {
            return new ZalneLix.SEO.SiteMap.Data.ZalneLix_SiteMap_LicenseDomainsController().GetAll().Count;
        }

        private static object DependencyProviderIsBuilt()
        {
            return Startup.DependencyProvider != null;
        }

        [Fact]
        public void StartupRegistersItsServicesWhenTheApplicationStarts()
        {
            _site.Get(ViewUrl(null));
            Assert.True((bool)_site.RunInWebApp(DependencyProviderIsBuilt));
        }
    }
}
