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

        public HostSite()
        {
            Installer.Install(Installer.FindRoot());
        }

        public Uri BaseUri { get; private set; }

        /// <summary>The served web root, where a test puts the pages it brings.</summary>
        public string WebRoot
        {
            get { return _webRoot; }
        }

        /// <summary>Serves on a free port, or on the given one where the settings under test name it.</summary>
        public HttpClient Serve(int port = 0)
        {
            if (_server == null)
            {
                if (port == 0)
                {
                    TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                    probe.Start();
                    port = ((IPEndPoint)probe.LocalEndpoint).Port;
                    probe.Stop();
                }
                _webRoot = Path.Combine(Path.GetTempPath(), "zalnelix-webroot-" + Guid.NewGuid().ToString("N"));
                WebServer.LayOut(Installer.FindRoot(), _webRoot);
                _server = new WebServer(_webRoot);
                _server.Start(port);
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

        public void Dispose()
        {
            if (_server != null)
            {
                _server.Stop();
                try
                {
                    Directory.Delete(_webRoot, true);
                }
                catch (IOException)
                {
                }
            }
            Installer.DropDatabase();
        }
    }
}
