using System;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using DotNetNuke.Entities.Modules;
using Microsoft.ApplicationBlocks.Data;
using Xunit;

namespace ZalneLix.Tests
{
    /// <summary>
    /// The host's site with the SEO URL Provider (part 003), whose Plugins screen enables a URL plugin (parts 007, 008),
    /// served to a client that does not follow redirects.
    /// </summary>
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

        public PluginSite()
        {
            Serve();
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
            Client.BaseAddress = BaseUri;
            Client.Timeout = TimeSpan.FromMinutes(2);
            Client.DefaultRequestHeaders.Add("Accept-Language", "en-US,en;q=0.9");
        }

        /// <summary>
        /// Job 1: the install script registered the plugin (its name in the list, its DLL); the administrator enables it on
        /// the Plugins screen.
        /// </summary>
        protected void EnablePlugin(string name, string dll)
        {
            string screen = Body(Get(PluginsScreen));
            WebForm.PostBack(Client, PluginsScreen, screen, Regex.Match(screen, "<td>" + name + "</td>.*?__doPostBack\\(&#39;([^&]+_lnkEnablePlugin)&#39;", RegexOptions.Singleline).Groups[1].Value);
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT IsEnabled FROM ZalneLix_SEOUP_Plugins WHERE PluginDLL = @dll", new SqlParameter("@dll", dll))));
        }

        public HttpResponseMessage Get(string url)
        {
            return Client.GetAsync(url).Result;
        }

        public string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public string Address(string path)
        {
            return "http://" + BaseUri.Authority + path;
        }

        public object Scalar(string sql, params SqlParameter[] parameters)
        {
            return SqlHelper.ExecuteScalar(DotNetNuke.Data.DataProvider.Instance().ConnectionString, CommandType.Text, sql, parameters);
        }

        public void Execute(string sql, params SqlParameter[] parameters)
        {
            SqlHelper.ExecuteNonQuery(DotNetNuke.Data.DataProvider.Instance().ConnectionString, CommandType.Text, sql, parameters);
        }
    }
}
