using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.ApplicationBlocks.Data;
using Xunit;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.Tests;

namespace ZalneLix.SEO.URLProvider.Tests
{
    /// <summary>
    /// The settings screens of the utilities and plugins tabs as the admin drives them in the host: export, the Excel
    /// import wizards, the plug-rule flag and the plugin list. Each test has its own browser session, since the import
    /// screens keep their wizard and the selected tab in it.
    /// </summary>
    [Collection("UrlProviderSite")]
    public class SettingsImportTests
    {
        private readonly UrlProviderSite _site;
        private readonly HttpClient _client;
        private readonly string _ctr;
        private readonly string _utilities;

        public SettingsImportTests(UrlProviderSite site)
        {
            _site = site;
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            _client.BaseAddress = site.BaseUri;
            _client.DefaultRequestHeaders.Add("Accept-Language", "en-US,en;q=0.9");
            _ctr = "ctr" + site.NotFoundModule.ModuleID + "$";
            _utilities = Screen("Edit") + "&tab=tabUtils";
        }

        private string Screen(string key)
        {
            return "Default.aspx?tabid=" + _site.NotFoundModule.TabID + "&mid=" + _site.NotFoundModule.ModuleID + "&ctl=" + key;
        }

        private string Get(string url)
        {
            return _client.GetStringAsync(url).Result;
        }

        private string Query(string sql)
        {
            return System.Convert.ToString(SqlHelper.ExecuteScalar(DotNetNuke.Data.DataProvider.Instance().ConnectionString, CommandType.Text, sql));
        }

        /// <summary>A workbook of one sheet, "Rules", with the rows given (the first one names the columns).</summary>
        private static byte[] Workbook(params string[][] rows)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Create(stream, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
                {
                    WorkbookPart workbook = document.AddWorkbookPart();
                    WorksheetPart worksheet = workbook.AddNewPart<WorksheetPart>();
                    SheetData data = new SheetData();
                    foreach (string[] row in rows)
                    {
                        Row line = new Row();
                        foreach (string value in row)
                        {
                            line.Append(new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(value)) });
                        }
                        data.Append(line);
                    }
                    worksheet.Worksheet = new Worksheet(data);
                    workbook.Workbook = new Workbook(new Sheets(new Sheet { Id = workbook.GetIdOfPart(worksheet), SheetId = 1, Name = "Rules" }));
                }
                return stream.ToArray();
            }
        }

        private static HttpContent Part(string name, HttpContent content, string fileName)
        {
            content.Headers.Add("Content-Disposition", "form-data; name=\"" + name + "\"" + (fileName == null ? "" : "; filename=\"" + fileName + "\""));
            return content;
        }

        /// <summary>Posts the page back with a file in its input and the button pressed, as the browser sends it (multipart); follows the redirect.</summary>
        private string Upload(string url, string page, string button, string input, string fileName, byte[] file)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> field in WebForm.Fields(page))
            {
                form.Add(Part(field.Key, new StringContent(field.Value), null));
            }
            form.Add(Part(button, new StringContent("Import"), null));
            form.Add(Part(input, new ByteArrayContent(file), fileName));
            HttpResponseMessage response = _client.PostAsync(url, form).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Next in a wizard, with the lists set as typed.</summary>
        private string Next(string wizard, string page, params string[] nameValues)
        {
            return WebForm.PostBack(_client, wizard, page, _ctr + "_lnkNext", nameValues);
        }

        [Fact]
        public void ExportWritesThePortalsManualRulesToAFileToDownload()
        {
            _site.Execute("INSERT INTO ZalneLix_SEOUP_RedirectRules (PortalId, TabId, HttpStatus, Url, Manual, Locale) VALUES (1, @tab, 301, '/exported-rule.aspx', 1, 'en-US')",
                new SqlParameter("@tab", _site.SiteMapModule.TabID));
            string file = null;
            try
            {
                string page = WebForm.PostBack(_client, _utilities, Get(_utilities), "", _ctr + "IEUtils$_btnExport", "Export");
                string link = Regex.Match(page, "id=\"ctr\\d+_IEUtils__hlExportedFile\" href=\"([^\"]+)\">rules_ZalneLix_\\d{8}_\\d{6}</a>").Groups[1].Value;
                file = Path.Combine(_site.WebRoot, new System.Uri(link).AbsolutePath.TrimStart('/'));
                Assert.Contains("<Rule PortalId=\"1\" TabId=\"" + _site.SiteMapModule.TabID + "\" HttpStatus=\"301\" Active=\"1\" Url=\"/exported-rule.aspx\"", Get(link));
            }
            finally
            {
                _site.Execute("DELETE FROM ZalneLix_SEOUP_RedirectRules WHERE Url = '/exported-rule.aspx'");
                if (file != null)
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void ExcelImportWizardMakesRedirectRulesToThePagesOfTheNewAddresses()
        {
            byte[] workbook = Workbook(new[] { "New", "Old" }, new[] { "http://www.example.com/ZalneLix-SEO-Site-Map.aspx", "/wizard-old-map.aspx" },
                new[] { "/no-such-page.aspx", "/wizard-old-nothing.aspx" });
            try
            {
                string page = Upload(_utilities, Get(_utilities), _ctr + "IEUtils$_btnImportExcel", _ctr + "IEUtils$cmdImportExcel", "rules.xlsx", workbook);
                Assert.Contains("<option value=\"Rules\">Rules</option>", page);
                // The wizard's pages for its page lists, from the web service with the portal the wizard put in the session.
                HttpResponseMessage tabs = _client.PostAsync("DesktopModules/ZalneLix.SEO.URLProvider/UI/Settings/UserControls/ImportService.asmx/GetPortalTabs",
                    new StringContent("{}", System.Text.Encoding.UTF8, "application/json")).Result;
                Assert.Contains("{\"key\":" + _site.SiteMapModule.TabID + ",\"value\":\"ZalneLix SEO Site Map\"}", tabs.Content.ReadAsStringAsync().Result);

                string wizard = Screen("ImportWizard");
                page = Next(wizard, page, _ctr + "_ddlWorksheets", "Rules");
                page = Next(wizard, page, _ctr + "_ddlSearchTab", "New", _ctr + "_ddlRedirectUrl", "Old");
                Assert.Contains("<option selected=\"selected\" value=\"" + _site.SiteMapModule.TabID + "\">ZalneLix SEO Site Map</option>", page);
                page = Next(wizard, page);
                Assert.Contains("1 redirect rules imported from 2 rows.", page);
                Assert.Equal(_site.SiteMapModule.TabID + " 301 /wizard-old-map.aspx", Query("SELECT GROUP_CONCAT(CONCAT(TabId, ' ', HttpStatus, ' ', Url)) FROM ZalneLix_SEOUP_RedirectRules WHERE Url LIKE '/wizard-%' AND Manual = 1"));
                // Finish: back to the utilities.
                Assert.Contains("IEUtils$_btnImportExcel", Next(wizard, page));
            }
            finally
            {
                _site.Execute("DELETE FROM ZalneLix_SEOUP_RedirectRules WHERE Url LIKE '/wizard-%'");
            }
        }

        [Fact]
        public void ExcelImportWizardLeavesOutARuleDeletedInItsLastStep()
        {
            byte[] workbook = Workbook(new[] { "New", "Old" }, new[] { "/ZalneLix-SEO-Site-Map.aspx", "/wizard-old-map.aspx" },
                new[] { "/ZalneLix-SEO-Site-Map.aspx", "/wizard-older-map.aspx" });
            string aliases = Query("SELECT COUNT(*) FROM PortalAlias");
            try
            {
                string page = Upload(_utilities, Get(_utilities), _ctr + "IEUtils$_btnImportExcel", _ctr + "IEUtils$cmdImportExcel", "rules.xlsx", workbook);
                string wizard = Screen("ImportWizard");
                page = Next(wizard, page, _ctr + "_ddlWorksheets", "Rules");
                page = Next(wizard, page, _ctr + "_ddlSearchTab", "New", _ctr + "_ddlRedirectUrl", "Old");
                // The grid's delete of the first prepared rule, as its script sends it.
                string row = System.Uri.EscapeDataString("<r><c>1</c><c>/ZalneLix-SEO-Site-Map.aspx</c><c>/wizard-old-map.aspx</c><c>" + _site.SiteMapModule.TabID + "</c></r>");
                page = WebForm.PostBack(_client, wizard, page, "", "ctr" + _site.NotFoundModule.ModuleID + "__gridRules_EventList", "DELETE 0 " + row + ";");
                Assert.DoesNotContain("/wizard-old-map.aspx", page);
                page = Next(wizard, page);
                Assert.Contains("1 redirect rules imported from 1 rows.", page);
                Assert.Equal("/wizard-older-map.aspx", Query("SELECT GROUP_CONCAT(Url) FROM ZalneLix_SEOUP_RedirectRules WHERE Url LIKE '/wizard-%'"));
                Assert.Equal(aliases, Query("SELECT COUNT(*) FROM PortalAlias"));
            }
            finally
            {
                _site.Execute("DELETE FROM ZalneLix_SEOUP_RedirectRules WHERE Url LIKE '/wizard-%'");
            }
        }

        [Fact]
        public void PlugRulesFlagIsSavedWithTheOtherGlobalSettings()
        {
            File.WriteAllText(_site.ConfigFile("global_settings.xml"), "<GlobalConfiguration><CapitalsURLToSmallLetters>true</CapitalsURLToSmallLetters></GlobalConfiguration>");
            try
            {
                string page = WebForm.PostBack(_client, _utilities, Get(_utilities), _ctr + "PlugRules$_cmdSave", _ctr + "PlugRules$_chkPlugRulesEnabled", "on");
                Assert.Contains("Settings saved.", page);
                string settings = File.ReadAllText(_site.ConfigFile("global_settings.xml"));
                Assert.Contains("<EnablePlugRules>true</EnablePlugRules>", settings);
                Assert.Contains("<CapitalsURLToSmallLetters>true</CapitalsURLToSmallLetters>", settings);
            }
            finally
            {
                File.Delete(_site.ConfigFile("global_settings.xml"));
            }
        }

        [Fact]
        public void PlugRulesWizardImportsTheExcelRows()
        {
            byte[] workbook = Workbook(new[] { "From", "To" }, new[] { "http://shop.example.com/wizard-item-1", "/ZalneLix-SEO-Site-Map.aspx" }, new[] { "/wizard-item-2", "/ZalneLix-Trial-Licensing.aspx" });
            try
            {
                string page = Upload(_utilities, Get(_utilities), _ctr + "PlugRules$_btnImportExcel", _ctr + "PlugRules$cmdImportExcel", "plug.xlsx", workbook);
                string wizard = Screen("ImportWizardPR");
                page = Next(wizard, page, _ctr + "_ddlWorksheets", "Rules");
                page = Next(wizard, page, _ctr + "_ddlRedirectUrl", "From", _ctr + "_ddlSearchTab", "To");
                // Back to the columns, which show as chosen, and on again.
                page = WebForm.PostBack(_client, wizard, page, _ctr + "_lnkPrev");
                page = Next(wizard, Next(wizard, page));
                Assert.Contains("2 plug rules imported from 2 rows.", page);
                Assert.Equal("/wizard-item-1 /ZalneLix-SEO-Site-Map.aspx, /wizard-item-2 /ZalneLix-Trial-Licensing.aspx",
                    Query("SELECT GROUP_CONCAT(CONCAT(Url, ' ', UrlRewrite) ORDER BY PlgRuleId SEPARATOR ', ') FROM ZalneLix_SEOUP_PlugRules WHERE Url LIKE '/wizard-%'"));
            }
            finally
            {
                _site.Execute("DELETE FROM ZalneLix_SEOUP_PlugRules WHERE Url LIKE '/wizard-%'");
            }
        }

        [Fact]
        public void PluginIsDisabledAndWithoutItsLibraryNotEnabledAgain()
        {
            _site.Execute("INSERT INTO ZalneLix_SEOUP_Plugins (PluginName, PluginDLL, PluginDesc, IsEnabled) VALUES ('Norderel', 'ZalneLix.SEO.NorderelPlugin.dll', 'Norderel addresses', 1)");
            string plugins = Screen("Edit") + "&tab=tabPlugins";
            try
            {
                string page = Get(plugins);
                Assert.Contains("<td>Norderel</td><td>Norderel addresses</td>", page);
                string row = Regex.Match(page, "__doPostBack\\(&#39;(ctr\\d+\\$Plugins\\$_grdPlugins\\$ctl\\d+\\$)_lnkDisablePlugin&#39;").Groups[1].Value;
                page = WebForm.PostBack(_client, plugins, page, row + "_lnkDisablePlugin");
                Assert.Equal("0", Query("SELECT IsEnabled + 0 FROM ZalneLix_SEOUP_Plugins WHERE PluginName = 'Norderel'"));

                // bin has no ZalneLix.SEO.NorderelPlugin.dll (parts 007/008 are not built): Enable leaves it off, silently.
                page = WebForm.PostBack(_client, plugins, page, row + "_lnkEnablePlugin");
                Assert.Equal("0", Query("SELECT IsEnabled + 0 FROM ZalneLix_SEOUP_Plugins WHERE PluginName = 'Norderel'"));
                Assert.Contains("__doPostBack(&#39;" + row + "_lnkEnablePlugin&#39;", page);
            }
            finally
            {
                _site.Execute("DELETE FROM ZalneLix_SEOUP_Plugins WHERE PluginName = 'Norderel'");
                _site.RunInWebApp(delegate { HttpRuntime.Cache.Remove(Consts._c_PLUGINS_DICTIONARY_CACHE); return null; });
            }
        }

        [Fact]
        public void PluginConfigurationAddedAgainReplacesTheOneOfItsAssembly()
        {
            PluginCollection plugins = new PluginCollection();
            plugins.Add(new PluginConfiguration { PluginName = "Norderel", PluginAssemblyName = "ZalneLix.SEO.NorderelPlugin.dll" });
            plugins.Add(new PluginConfiguration { PluginName = "CB", PluginAssemblyName = "ZalneLix.SEO.CBPlugin.dll" });
            plugins.Add(new PluginConfiguration { PluginName = "Norderel", PluginAssemblyName = "ZalneLix.SEO.NorderelPlugin.dll", PluginEnabled = false });
            Assert.Equal(2, plugins.Count);
            Assert.Equal("CB", plugins[0].PluginName);
            Assert.False(plugins[1].PluginEnabled);
        }
    }
}
