using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Microsoft.ApplicationBlocks.Data;
using Xunit;
using ZalneLix.SEO.URLProvider.Utils.Combine;
using ZalneLix.Tests;

namespace ZalneLix.SEO.URLProvider.Tests
{
    /// <summary>
    /// The settings screens of combining, performance, localization, keywords and the licence, as the admin uses them
    /// in the module's settings (key Edit) on the host's site.
    /// </summary>
    [Collection("UrlProviderSite")]
    public class SettingsPerformanceTests
    {
        private readonly UrlProviderSite _site;

        public SettingsPerformanceTests(UrlProviderSite site)
        {
            _site = site;
        }

        private string WebConfig
        {
            get { return Path.Combine(_site.WebRoot, "web.config"); }
        }

        private string ConnectionString
        {
            get { return DotNetNuke.Data.DataProvider.Instance().ConnectionString; }
        }

        /// <summary>The settings screen of the tab strip's tab, and the page as it opens.</summary>
        private string Screen(string tab, out string page)
        {
            string url = "Default.aspx?tabid=" + _site.NotFoundModule.TabID + "&mid=" + _site.NotFoundModule.ModuleID + "&ctl=Edit&tab=" + tab;
            page = _site.Body(_site.Get(url));
            return url;
        }

        /// <summary>The form name of a control of a settings control.</summary>
        private string Field(string control, string id)
        {
            return "ctr" + _site.NotFoundModule.ModuleID + "$" + control + "$" + id;
        }

        [Fact]
        public void CombineAndMinifyCombinesAPagesStyleSheetsThroughItsHandlerAndSavesTemplates()
        {
            string tests = Path.Combine(_site.WebRoot, "DesktopModules/Tests");
            File.WriteAllText(Path.Combine(tests, "one.css"), "/* one */\nbody { color: red; }\n");
            File.WriteAllText(Path.Combine(tests, "two.css"), "p {\n    margin: 0;\n}\n");
            File.WriteAllText(Path.Combine(tests, "Head.aspx"), "<%@ Page Language=\"C#\" %><html><head runat=\"server\"><title>Head</title>" +
                "<link rel=\"stylesheet\" href=\"/DesktopModules/Tests/one.css\" /><link rel=\"stylesheet\" href=\"/DesktopModules/Tests/two.css\" /></head><body></body></html>");
            string saved = File.ReadAllText(WebConfig);
            string browser = Path.Combine(_site.WebRoot, "App_Browsers/HeadAdapter.browser");
            try
            {
                string page;
                string url = Screen("tabCombine", out page);
                page = WebForm.PostBack(_site.Client, url, page, "", Field("SEOCombineAndMinify", "_cmdEnableCombine"), "Enable combining",
                    Field("SEOCombineAndMinify", "_ddlActive"), "Always");
                Assert.Contains("value=\"Disable combining\"", page);
                Assert.Contains("<combineAndMinify active=\"Always\"", File.ReadAllText(WebConfig));
                Assert.True(File.Exists(browser));

                // With a user agent, as browsers send it: the browser definitions (the head adapter's) match by it.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, "DesktopModules/Tests/Head.aspx");
                request.Headers.UserAgent.ParseAdd("Mozilla/5.0");
                string head = _site.Body(_site.Client.SendAsync(request).Result);
                Match link = Regex.Match(head, "<link rel=\"stylesheet\" type=\"text/css\" href=\"(/ZalneLixCombined\\.css\\?[^\"]+)\" />");
                Assert.True(link.Success, head);
                Assert.DoesNotContain("one.css\"", head);
                string css = _site.Body(_site.Get(WebUtility.HtmlDecode(link.Groups[1].Value)));
                Assert.Contains("body { color: red; }", css);
                Assert.Contains("margin: 0;", css);
                Assert.DoesNotContain("/* one */", css);

                // Two new templates, then the selected one saved again.
                url = Screen("tabCombine", out page);
                page = WebForm.PostBack(_site.Client, url, page, Field("SEOCombineAndMinify", "_lnkSave"), Field("SEOCombineAndMinify", "_txtTemplateName"), "Fast",
                    Field("SEOCombineAndMinify", "_ddlMinifyCss"), "false");
                page = WebForm.PostBack(_site.Client, url, page, Field("SEOCombineAndMinify", "_lnkSave"), Field("SEOCombineAndMinify", "_txtTemplateName"), "Slow");
                page = WebForm.PostBack(_site.Client, url, page, Field("SEOCombineAndMinify", "_lnkSave"), Field("SEOCombineAndMinify", "_ddlHeadCaching"), "PerPage");
                Assert.Contains("The template was saved.", page);
                Assert.Contains("selected=\"selected\" value=\"Slow.tpl\"", page);
                Assert.Contains("<MinifyCss>false</MinifyCss>", File.ReadAllText(_site.ConfigFile("CombineConfig/Fast.tpl")));
                Assert.Contains("<HeadCaching>None</HeadCaching>", File.ReadAllText(_site.ConfigFile("CombineConfig/Fast.tpl")));
                Assert.Contains("<HeadCaching>PerPage</HeadCaching>", File.ReadAllText(_site.ConfigFile("CombineConfig/Slow.tpl")));
            }
            finally
            {
                File.Delete(browser);
                File.WriteAllText(WebConfig, saved);
                if (Directory.Exists(_site.ConfigFile("CombineConfig")))
                {
                    Directory.Delete(_site.ConfigFile("CombineConfig"), true);
                }
            }
        }

        [Fact]
        public void CombineTemplateThatCannotBeWrittenShowsTheErrorInsteadOfSaved()
        {
            // A folder where the template's file would go: writing the template fails.
            Directory.CreateDirectory(_site.ConfigFile("CombineConfig/Busy.tpl"));
            try
            {
                string page;
                string url = Screen("tabCombine", out page);
                page = WebForm.PostBack(_site.Client, url, page, Field("SEOCombineAndMinify", "_lnkSave"), Field("SEOCombineAndMinify", "_txtTemplateName"), "Busy");
                Assert.DoesNotContain("The template was saved.", page);
                Assert.Contains("red-error.gif", page);
            }
            finally
            {
                Directory.Delete(_site.ConfigFile("CombineConfig"), true);
            }
        }

        [Fact]
        public void CombineSettingsSavedAgainReplaceTheEarlierValuesInWebConfig()
        {
            string saved = File.ReadAllText(WebConfig);
            try
            {
                _site.RunInWebApp(delegate
                {
                    new CombineWebConfigController().SaveConfig("Always", "PerGroup", "PerGroup", "None", "false", "false", "true", "true", "false", "false");
                    new CombineWebConfigController().SaveConfig("Never", "All", "PerGroup", "PerPage", "false", "false", "false", "true", "false", "false");
                    return null;
                });
                Assert.Contains("<combineAndMinify active=\"Never\" combineCSSFiles=\"All\" combineJavaScriptFiles=\"PerGroup\" headCaching=\"PerPage\"", File.ReadAllText(WebConfig));
            }
            finally
            {
                File.WriteAllText(WebConfig, saved);
            }
        }

        [Fact]
        public void CorePerformanceSwitchesTheClientDependencyOptionsInWebConfig()
        {
            string saved = File.ReadAllText(WebConfig);
            try
            {
                string page;
                string url = Screen("tabPerformance", out page);
                Assert.Contains("name=\"" + Field("CorePerformance", "_chkPersistFiles") + "\" checked=\"checked\"", page);
                page = WebForm.PostBack(_site.Client, url, page, Field("CorePerformance", "_lnkUpdate"), Field("CorePerformance", "_chkDnnBodyProvider"), "on",
                    Field("CorePerformance", "_chkPersistFiles"), null);
                Assert.Contains("The settings were saved to web.config.", page);
                Assert.Contains("name=\"" + Field("CorePerformance", "_chkDnnBodyProvider") + "\" checked=\"checked\"", page);
                string config = File.ReadAllText(WebConfig);
                Assert.Contains("<add name=\"DnnBodyProvider\" enableCompositeFiles=\"True\" />", config);
                Assert.Contains("<add name=\"LazyLoadProvider\" enableCompositeFiles=\"False\" />", config);
                Assert.Contains("enableJsMinify=\"True\" persistFiles=\"False\"", config);
            }
            finally
            {
                File.WriteAllText(WebConfig, saved);
            }
        }

        [Fact]
        public void OtherOptionsWriteIisCachingProfilesHeadersAndClientCache()
        {
            string saved = File.ReadAllText(WebConfig);
            try
            {
                string page;
                string url = Screen("tabPerformance", out page);
                page = WebForm.PostBack(_site.Client, url, page, Field("OtherOptions", "_lnkUpdate"), Field("OtherOptions", "_chkJsProfile"), "on",
                    Field("OtherOptions", "_chkETagHeader"), "on", Field("OtherOptions", "_chkClientCache"), "on");
                Assert.Contains("name=\"" + Field("OtherOptions", "_chkETagHeader") + "\" checked=\"checked\"", page);
                string config = File.ReadAllText(WebConfig);
                Assert.Contains("<add extension=\".js\" policy=\"CacheUntilChange\" kernelCachePolicy=\"CacheUntilChange\" />", config);
                Assert.DoesNotContain("<add extension=\".css\"", config);
                Assert.Contains("<add name=\"ETag\" value=\"&quot;&quot;\" />", config);
                Assert.DoesNotContain("<add name=\"Vary\"", config);
                Assert.Contains("<clientCache cacheControlMode=\"UseMaxAge\" cacheControlMaxAge=\"14.00:00:00\" />", config);
            }
            finally
            {
                File.WriteAllText(WebConfig, saved);
            }
        }

        [Fact]
        public void LocalExtensionSavesTheLanguagesPagesAndRegistersItsModuleAndMenus()
        {
            string saved = File.ReadAllText(WebConfig);
            try
            {
                string page;
                string url = Screen("tabLocalization", out page);
                page = WebForm.PostBack(_site.Client, url, page, Field("LocalExtension", "_cmdSave"), Field("LocalExtension", "_ddlHomeTabId"), _site.SiteMapModule.TabID.ToString(),
                    Field("LocalExtension", "_chkLEPortalEnabled"), "on");
                Assert.Contains("The settings were saved.", page);
                string settings = File.ReadAllText(_site.ConfigFile("localextension_settings_1.xml"));
                Assert.Contains("<EnableLocalizeExtension>true</EnableLocalizeExtension>", settings);
                Assert.Contains("<Language>en-US</Language>", settings);
                Assert.Contains("<HomeTabId>" + _site.SiteMapModule.TabID + "</HomeTabId>", settings);
                Assert.Contains("<LoginTabId>-1</LoginTabId>", settings);

                // Saving touched web.config: the screen opens anew in the started application.
                url = Screen("tabLocalization", out page);
                page = WebForm.PostBack(_site.Client, url, page, "", Field("LocalExtension", "_cmdEnableLocalization"), "Enable localized URLs");
                Assert.Contains("value=\"Disable localized URLs\"", page);
                string config = File.ReadAllText(WebConfig);
                Assert.Contains("<add name=\"SEOLocalizationExtensions\" type=\"ZalneLix.SEO.URLProvider.Utils.LocalExtens.LocalizeExtensionModule, ZalneLix.SEO.URLProvider\" />", config);
                Assert.Contains("<add name=\"DNNMenuNavigationProvider\" type=\"ZalneLix.SEO.URLProvider.Utils.LocalExtens.DNNMenuNavigationProvider, ZalneLix.SEO.URLProvider\" />", config);
                Assert.Contains("<add name=\"SolpartMenuNavigationProvider\" type=\"ZalneLix.SEO.URLProvider.Utils.LocalExtens.SolpartMenuNavigationProvider, ZalneLix.SEO.URLProvider\" />", config);
            }
            finally
            {
                File.Delete(_site.ConfigFile("localextension_settings_1.xml"));
                File.WriteAllText(WebConfig, saved);
            }
        }

        [Fact]
        public void KeywordsListThePagesAndSaveAPagesTitleKeywordsAndPriority()
        {
            DataRow before = SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, "SELECT Title, Description, KeyWords, SiteMapPriority FROM Tabs WHERE TabID = @tabId",
                new SqlParameter("@tabId", _site.SiteMapModule.TabID)).Tables[0].Rows[0];
            try
            {
                // As the grid's script calls the control's methods.
                string page;
                string url = Screen("tabKeywords", out page);
                string tabs = WebForm.PostBack(_site.Client, url, page, "", "ControlMethod", "CytaTec.SEOKeywords.GetPortalTabs", "ControlMethodArgs", "{\"portalId\":1}");
                Assert.Contains("{\"TabId\":" + _site.SiteMapModule.TabID + ",\"Priority\":0.5,\"Name\":\"ZalneLix SEO Site Map\"", tabs);

                string result = WebForm.PostBack(_site.Client, url, page, "", "ControlMethod", "CytaTec.SEOKeywords.SaveGridRow", "ControlMethodArgs",
                    "{\"tabId\":" + _site.SiteMapModule.TabID + ",\"name\":\"ZalneLix SEO Site Map\",\"title\":\"Site map\",\"description\":\"Every page\",\"keywords\":\"map, pages\",\"priority\":0.8}");
                Assert.Equal("{\"d\":true}", result);
                Assert.Equal("ZalneLix SEO Site Map|Site map|Every page|map, pages|0.8", SqlHelper.ExecuteScalar(ConnectionString, CommandType.Text,
                    "SELECT CONCAT_WS('|', TabName, Title, Description, KeyWords, SiteMapPriority) FROM Tabs WHERE TabID = @tabId", new SqlParameter("@tabId", _site.SiteMapModule.TabID)));
            }
            finally
            {
                _site.Execute("UPDATE Tabs SET Title = @title, Description = @description, KeyWords = @keywords, SiteMapPriority = @priority WHERE TabID = @tabId",
                    new SqlParameter("@title", before["Title"]), new SqlParameter("@description", before["Description"]), new SqlParameter("@keywords", before["KeyWords"]),
                    new SqlParameter("@priority", before["SiteMapPriority"]), new SqlParameter("@tabId", _site.SiteMapModule.TabID));
            }
        }

        [Fact]
        public void LicenceShowsTheEvaluationAndTheLicenceServerRegistersNothing()
        {
            string page;
            string url = Screen("tabLicense", out page);
            // Days left or expired, as the licence server's trial answer (or the trial file written at its first check) has it.
            Assert.Contains(" for domain: " + _site.BaseUri.Authority + "</td>", page);

            page = WebForm.PostBack(_site.Client, url, page, "", Field("SEOLicense", "_btnCheck"), "Check", Field("SEOLicense", "_txtLicenseKey"), "ZL-0001",
                Field("SEOLicense", "_chkOffline"), "on", Field("SEOLicense", "_txtLicenseOfflineKey"), "0123456789abcdef0123456789abcdef",
                Field("SEOLicense", "_txtEnterVerifyKey"), "1234");
            Assert.Contains("Your verification code is invalid! Offline license registration process incomplete", page);

            page = WebForm.PostBack(_site.Client, url, page, "", Field("SEOLicense", "_btnCheck"), "Check", Field("SEOLicense", "_txtLicenseKey"), "ZL-0001",
                Field("SEOLicense", "_chkOffline"), null);
            Assert.DoesNotContain("Your licence is registered.", page);
            Assert.DoesNotContain("is registered!", page);
            Assert.Equal(0L, Convert.ToInt64(SqlHelper.ExecuteScalar(ConnectionString, CommandType.Text, "SELECT COUNT(*) FROM ZalneLix_SEOUP_LicenseDomains")));
            Assert.False(File.Exists(_site.ConfigFile("seolic.rgv")));
        }
    }
}
