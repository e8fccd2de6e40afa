using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using ZalneLix.Host;

namespace ZalneLix.Tests
{
    /// <summary>
    /// The host for a test project: installs the database named in the project's app.config (dropped on Dispose) and,
    /// when asked, serves the web root from a free port on 127.0.0.1, as `Host.exe install` and `serve` do.
    /// </summary>
    public class HostSite : IDisposable
    {
        private WebServer _server;
        private string _webRoot;

        private readonly string _portalAlias;

        public HostSite()
        {
            Installer.Install(Installer.FindRoot());
            // Read now: once System.Web's configuration takes over in this process, the app.config is not read.
            _portalAlias = System.Configuration.ConfigurationManager.AppSettings["PortalAlias"];
        }

        public Uri BaseUri { get; private set; }

        /// <summary>The served web root, where a test puts the pages it brings.</summary>
        public string WebRoot
        {
            get { return _webRoot; }
        }

        /// <summary>Serves on the port of the portal's alias (the app.config's PortalAlias, "127.0.0.1:port").</summary>
        public HttpClient Serve()
        {
            return Serve(new Uri("http://" + _portalAlias).Port);
        }

        public HttpClient Serve(int port)
        {
            if (_server == null)
            {
                _webRoot = Path.Combine(Path.GetTempPath(), "zalnelix-webroot-" + Guid.NewGuid().ToString("N"));
                WebServer.LayOut(Installer.FindRoot(), _webRoot);
                _server = new WebServer(_webRoot);
                // A fixed port (the one a product's licence address names) may be taken by another test
                // project's host for a while: wait for it.
                DateTime giveUp = DateTime.Now.AddMinutes(30);
                while (true)
                {
                    try
                    {
                        _server.Start(port);
                        break;
                    }
                    catch (Exception exc)
                    {
                        if (!(exc is HttpListenerException || exc is SocketException))
                        {
                            throw;
                        }
                        if (DateTime.Now > giveUp)
                        {
                            throw;
                        }
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                BaseUri = new Uri("http://127.0.0.1:" + port + "/");
            }
            HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            client.BaseAddress = BaseUri;
            client.Timeout = TimeSpan.FromMinutes(2);
            return client;
        }

        /// <summary>Runs work inside the served web application, as its pages' code runs.</summary>
        public object RunInWebApp(Func<object> work)
        {
            return _server.Run(work);
        }

        /// <summary>Runs a scheduled task once in the web application, as `Host.exe run-task` does.</summary>
        public bool RunTask(string typeName)
        {
            return _server.RunTask(typeName);
        }

        /// <summary>The page at the address, read through the client; an error status fails the test, with the page.</summary>
        public static string Get(HttpClient client, string url)
        {
            HttpResponseMessage response = client.GetAsync(url).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Xunit.Assert.True(response.IsSuccessStatusCode, body);
            return body;
        }

        /// <summary>The address of the module's page, or of one of its controls (DNN's ctl key).</summary>
        public static string ControlUrl(DotNetNuke.Entities.Modules.ModuleInfo module, string control)
        {
            return "Default.aspx?tabid=" + module.TabID + (control == null ? "" : "&mid=" + module.ModuleID + "&ctl=" + control);
        }

        /// <summary>The posted name of a field of the module's control.</summary>
        public static string FieldName(DotNetNuke.Entities.Modules.ModuleInfo module, string name)
        {
            return "ctr" + module.ModuleID + "$" + name;
        }

        public void Dispose()
        {
            if (_server != null)
            {
                _server.Stop();
                try
                {
                    Directory.Delete(_webRoot, true);
                    Directory.Delete(_webRoot + ".LicenseServer", true);
                }
                catch (IOException)
                {
                }
            }
            Installer.DropDatabase();
        }
    }
}
