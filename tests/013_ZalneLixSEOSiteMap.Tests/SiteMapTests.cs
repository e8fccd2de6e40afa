using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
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
                // The port of the licence address in the part's AssemblyInfo.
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
                HttpResponseMessage response = Client.GetAsync(url).Result;
                string body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, body);
                return body;
            }
        }

        private readonly SiteMapSite _site;

        public SiteMapTests(SiteMapSite site)
        {
            _site = site;
        }

        private string ViewUrl(string control)
        {
            return "Default.aspx?tabid=" + _site.Module.TabID + (control == null ? "" : "&mid=" + _site.Module.ModuleID + "&ctl=" + control);
        }

        private string Field(string name)
        {
            return "ctr" + _site.Module.ModuleID + "$" + name;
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
    }
}
