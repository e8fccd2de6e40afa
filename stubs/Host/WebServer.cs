using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;

namespace ZalneLix.Host
{
    /// <summary>
    /// serve: lays out the web root as DNN's installer would (web.config, bin/, Default.aspx, each part's files
    /// where its manifest puts them) and serves it on 127.0.0.1 through System.Web hosted in this process.
    /// </summary>
    public class WebServer
    {
        private readonly string _webRoot;
        private WebHost _host;
        private WebHost _licenseHost;
        private DateTime _hostConfigTime;
        private HttpListener _listener;
        private int _licensePort;

        public WebServer(string webRoot)
        {
            // The licence server's own address: https on the port that the settings name (none where they name none).
            int.TryParse(ConfigurationManager.AppSettings["LicenseServerPort"], out _licensePort);
            // Mono unloads the application the moment its files change, cutting short the request that changed web.config
            // (a part's settings screen). Its file watching is off: the host sees web.config change itself (Host()) and
            // starts the application anew for the next request, once the request that changed it has ended, as IIS does.
            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "disabled");
            _webRoot = webRoot;
        }

        public static void LayOut(string root, string webRoot)
        {
            string programFolder = AppDomain.CurrentDomain.BaseDirectory;
            string bin = Path.Combine(webRoot, "bin");
            Directory.CreateDirectory(bin);
            foreach (string file in Directory.GetFiles(programFolder))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension == ".dll" || extension == ".exe")
                {
                    File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
                }
            }
            File.Copy(Path.Combine(programFolder, "Default.aspx"), Path.Combine(webRoot, "Default.aspx"), true);
            File.Copy(Path.Combine(programFolder, "Global.asax"), Path.Combine(webRoot, "Global.asax"), true);
            File.Copy(Path.Combine(programFolder, "SiteUrls.config"), Path.Combine(webRoot, "SiteUrls.config"), true);
            // DNN's own images that the parts name (~/images/...): blank placeholders.
            Directory.CreateDirectory(Path.Combine(webRoot, "images"));
            File.Copy(Path.Combine(programFolder, "images/calendar.png"), Path.Combine(webRoot, "images/calendar.png"), true);
            Directory.CreateDirectory(Path.Combine(webRoot, "Portals/_default/Cache"));
            // DNN's global and shared resources (its system messages and shared texts), where the DNN stand-in reads them.
            Directory.CreateDirectory(Path.Combine(webRoot, "App_Data/GlobalResources"));
            foreach (string resources in Directory.GetFiles(Path.Combine(root, "stubs/DotNetNuke/App_Data/GlobalResources"), "*.resx"))
            {
                File.Copy(resources, Path.Combine(webRoot, "App_Data/GlobalResources", Path.GetFileName(resources)), true);
            }
            // DNN's site has its browser definitions' folder, where parts write theirs (control adapters).
            Directory.CreateDirectory(Path.Combine(webRoot, "App_Browsers"));
            // The licence servers' stand-in, at the addresses the licence clients' settings name: an application of its own
            // (a server apart from the site, so the site's modules do not run on its requests), served under /LicenseServer/ over https
            // on an address of its own (LicenseServerPort).
            string licenseRoot = LicenseRoot(webRoot);
            Directory.CreateDirectory(Path.Combine(licenseRoot, "LicenseServer"));
            Directory.CreateDirectory(Path.Combine(licenseRoot, "bin"));
            foreach (string service in Directory.GetFiles(Path.Combine(root, "stubs/LicenseServer"), "*.asmx"))
            {
                File.Copy(service, Path.Combine(licenseRoot, "LicenseServer", Path.GetFileName(service)), true);
            }
            foreach (string assembly in new string[] { "LicenseServer.dll", "Host.exe" })
            {
                File.Copy(Path.Combine(programFolder, assembly), Path.Combine(licenseRoot, "bin", assembly), true);
            }
            File.WriteAllText(Path.Combine(licenseRoot, "web.config"), "<configuration><system.web><customErrors mode=\"Off\" />" +
                "<httpModules><add name=\"RequestEnd\" type=\"ZalneLix.Host.RequestEndModule, Host\" /></httpModules></system.web></configuration>");
            List<Manifest> manifests = Installer.ReadManifests(root);
            foreach (Manifest manifest in manifests)
            {
                foreach (KeyValuePair<string, string> file in manifest.Files())
                {
                    string target = Path.Combine(webRoot, file.Value);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file.Key, target, true);
                }
            }
            WriteWebConfig(webRoot, manifests);
        }

        private static string LicenseRoot(string webRoot)
        {
            return webRoot.TrimEnd('/', '\\') + ".LicenseServer";
        }

        /// <summary>
        /// The web root's web.config: the host's own settings (connection, data provider, appSettings) and DNN's modules,
        /// merged with the parts' manifests' web.config changes, as DNN's installer merges them.
        /// </summary>
        private static void WriteWebConfig(string webRoot, List<Manifest> manifests)
        {
            XmlDocument config = new XmlDocument();
            config.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            XmlElement systemWeb = config.CreateElement("system.web");
            systemWeb.InnerXml = "<compilation debug=\"true\" /><customErrors mode=\"Off\" /><authentication mode=\"None\" />" +
                "<globalization culture=\"en-US\" uiCulture=\"en\" requestEncoding=\"UTF-8\" responseEncoding=\"UTF-8\" />" +
                "<httpRuntime requestValidationMode=\"2.0\" maxRequestLength=\"8192\" /><pages validateRequest=\"false\" />" +
                "<httpHandlers />" +
                "<httpModules><add name=\"RequestEnd\" type=\"ZalneLix.Host.RequestEndModule, Host\" />" +
                "<add name=\"UrlRewrite\" type=\"DotNetNuke.HttpModules.UrlRewriteModule, DotNetNuke.HttpModules\" />" +
                "<add name=\"DNNMembership\" type=\"DotNetNuke.HttpModules.Membership.MembershipModule, DotNetNuke.HttpModules\" /></httpModules>";
            config.DocumentElement.AppendChild(systemWeb);
            XmlElement systemWebServer = config.CreateElement("system.webServer");
            systemWebServer.InnerXml = "<handlers /><modules runAllManagedModulesForAllRequests=\"true\" />";
            config.DocumentElement.AppendChild(systemWebServer);
            // DNN's ClientDependency settings (the host makes no composite files; the section is only kept) and its menu
            // navigation providers, as DNN's web.config has them.
            AppendXml(config, "/configuration/configSections", "<section name=\"clientDependency\" type=\"System.Configuration.IgnoreSection, System.Configuration\" />");
            AppendXml(config, "/configuration", "<clientDependency><fileRegistration defaultProvider=\"LoaderControlProvider\"><providers>" +
                "<add name=\"DnnBodyProvider\" enableCompositeFiles=\"false\" /><add name=\"DnnPageHeaderProvider\" enableCompositeFiles=\"false\" />" +
                "<add name=\"DnnFormBottomProvider\" enableCompositeFiles=\"false\" /><add name=\"PageHeaderProvider\" enableCompositeFiles=\"false\" />" +
                "<add name=\"LazyLoadProvider\" enableCompositeFiles=\"false\" /><add name=\"LoaderControlProvider\" enableCompositeFiles=\"false\" />" +
                "</providers></fileRegistration><compositeFiles><fileProcessingProviders>" +
                "<add name=\"CompositeFileProcessor\" enableCssMinify=\"false\" enableJsMinify=\"true\" persistFiles=\"true\" />" +
                "</fileProcessingProviders></compositeFiles></clientDependency>");
            if (AppendXml(config, "/configuration/configSections/sectionGroup[@name='dotnetnuke']", "<section name=\"navigationControl\" type=\"DotNetNuke.Framework.Providers.ProviderConfigurationHandler, DotNetNuke\" />"))
            {
                AppendXml(config, "/configuration/dotnetnuke", "<navigationControl defaultProvider=\"SolpartMenuNavigationProvider\"><providers><clear />" +
                    "<add name=\"SolpartMenuNavigationProvider\" type=\"DotNetNuke.NavigationControl.SolpartMenuNavigationProvider, DotNetNuke.SolpartMenuNavigationProvider\" />" +
                    "<add name=\"DNNMenuNavigationProvider\" type=\"DotNetNuke.NavigationControl.DNNMenuNavigationProvider, DotNetNuke.DNNMenuNavigationProvider\" />" +
                    "</providers></navigationControl>");
            }
            // DNN's membership, role and profile providers, as DNN's web.config names them (a part may switch them).
            foreach (string[] provider in new string[][] {
                new string[] { "members", "AspNetMembershipProvider", "DotNetNuke.Security.Membership.AspNetMembershipProvider, DotNetNuke" },
                new string[] { "roles", "DNNRoleProvider", "DotNetNuke.Security.Roles.DNNRoleProvider, DotNetNuke" },
                new string[] { "profiles", "DNNProfileProvider", "DotNetNuke.Security.Profile.DNNProfileProvider, DotNetNuke" } })
            {
                if (AppendXml(config, "/configuration/configSections/sectionGroup[@name='dotnetnuke']", "<section name=\"" + provider[0] + "\" type=\"DotNetNuke.Framework.Providers.ProviderConfigurationHandler, DotNetNuke\" />"))
                {
                    AppendXml(config, "/configuration/dotnetnuke", "<" + provider[0] + " defaultProvider=\"" + provider[1] + "\"><providers><clear /><add name=\"" + provider[1] +
                        "\" type=\"" + provider[2] + "\" providerPath=\"~\\Providers\\MembershipProviders\\" + provider[1] + "\\\" /></providers></" + provider[0] + ">");
                }
            }
            // DNN's mail goes to a pickup folder of the web root (App_Data/Mail), one .eml file a message.
            Directory.CreateDirectory(Path.Combine(webRoot, "App_Data/Mail"));
            AppendXml(config, "/configuration", "<system.net><mailSettings><smtp deliveryMethod=\"SpecifiedPickupDirectory\"><specifiedPickupDirectory pickupDirectoryLocation=\"" +
                Path.Combine(webRoot, "App_Data/Mail") + "\" /></smtp></mailSettings></system.net>");
            foreach (Manifest manifest in manifests)
            {
                manifest.MergeConfig(config);
            }
            config.Save(Path.Combine(webRoot, "web.config"));
        }

        /// <summary>Appends the XML to the config's node at the path, where it has one.</summary>
        private static bool AppendXml(XmlDocument config, string path, string xml)
        {
            XmlNode parent = config.SelectSingleNode(path);
            if (parent == null)
            {
                return false;
            }
            XmlDocumentFragment fragment = config.CreateDocumentFragment();
            fragment.InnerXml = xml;
            parent.AppendChild(fragment);
            return true;
        }

        /// <summary>Hosts the web root and serves it on 127.0.0.1:port (and the licence server on its port) until Stop.</summary>
        public void Start(int port)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            if (_licensePort > 0)
            {
                MakeCertificate(_licensePort);
                _listener.Prefixes.Add("https://127.0.0.1:" + _licensePort + "/");
            }
            try
            {
                _listener.Start();
            }
            catch
            {
                // Neither port is kept when one is taken.
                _listener.Close();
                throw;
            }
            _hostConfigTime = File.GetLastWriteTimeUtc(Path.Combine(_webRoot, "web.config"));
            _host = CreateHost();
            Thread accept = new Thread(Accept);
            accept.IsBackground = true;
            accept.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        /// <summary>
        /// The certificate of the licence server's address (CN=127.0.0.1, self-signed), where Mono's HttpListener takes it
        /// for the port (~/.config/.mono/httplistener/port.cer and .pvk), made by Mono's makecert where it is missing.
        /// </summary>
        public static string CertificateFile(int port)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono/httplistener/" + port + ".cer");
        }

        private static void MakeCertificate(int port)
        {
            string certificate = CertificateFile(port);
            if (!File.Exists(certificate))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(certificate));
                System.Diagnostics.Process makecert = System.Diagnostics.Process.Start("makecert", "-r -n CN=127.0.0.1 -sv \"" +
                    Path.ChangeExtension(certificate, ".pvk") + "\" \"" + certificate + "\"");
                makecert.WaitForExit();
            }
        }

        /// <summary>Runs work inside the web application (hosted, with its config and a request), as its pages' code runs.</summary>
        public object Run(Func<object> work)
        {
            WebHost host = Host();
            try
            {
                return host.Run(work);
            }
            catch (Exception exc)
            {
                // Work that the application's restart cut short runs again in the new application.
                if (!(exc is AppDomainUnloadedException) && !IsGone(host))
                {
                    throw;
                }
                return Host(host).Run(work);
            }
        }

        /// <summary>Runs a scheduled task once in the hosted web root (hosting it first where it is not served).</summary>
        public bool RunTask(string typeName)
        {
            WebHost host = Host();
            try
            {
                return host.RunTask(typeName);
            }
            catch (Exception exc)
            {
                if (!(exc is AppDomainUnloadedException) && !IsGone(host))
                {
                    throw;
                }
                return Host(host).RunTask(typeName);
            }
        }

        /// <summary>The application's host, hosted anew when the application has restarted (as IIS starts it again).</summary>
        private WebHost Host()
        {
            return Host(null);
        }

        /// <summary>The application's host, hosted anew where it is the one given as gone.</summary>
        private WebHost Host(WebHost gone)
        {
            lock (this)
            {
                // web.config changed since the application started: it starts anew, as IIS starts it (Mono does not always
                // restart it a second time).
                DateTime configTime = File.GetLastWriteTimeUtc(Path.Combine(_webRoot, "web.config"));
                if (_host == null || _host == gone || IsGone(_host) || configTime != _hostConfigTime)
                {
                    WebHost replaced = _host;
                    _hostConfigTime = configTime;
                    _host = CreateHost();
                    // The application that the new one replaces ends, as ASP.NET ends it, once its requests have ended.
                    if (replaced != null && !IsGone(replaced))
                    {
                        replaced.Unload();
                    }
                }
                return _host;
            }
        }

        private static bool IsGone(WebHost host)
        {
            try
            {
                return host.ShuttingDown;
            }
            catch (AppDomainUnloadedException)
            {
                return true;
            }
            catch (System.Runtime.Remoting.RemotingException)
            {
                return true;
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    ThreadPool.QueueUserWorkItem(Serve, _listener.GetContext());
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (HttpListenerException)
            {
            }
        }

        private WebHost CreateHost()
        {
            return (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", _webRoot);
        }

        private void Serve(object state)
        {
            HttpListenerContext context = (HttpListenerContext)state;
            try
            {
                RequestData request = new RequestData(context.Request);
                ResponseData response;
                if (context.Request.LocalEndPoint.Port == _licensePort)
                {
                    lock (_listener)
                    {
                        _licenseHost = _licenseHost ?? (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", LicenseRoot(_webRoot));
                    }
                    _licenseHost.Process(request).WriteTo(context.Response);
                    return;
                }
                WebHost host = Host();
                try
                {
                    response = host.Process(request);
                }
                catch (AppDomainUnloadedException)
                {
                    // The application restarted (web.config or bin changed) while the request was in it: a page is asked
                    // for again in the new application; a post, which may have changed what made it restart, is not run
                    // twice: the browser is sent to get the page anew.
                    if (context.Request.HttpMethod != "POST")
                    {
                        response = Host(host).Process(request);
                    }
                    else
                    {
                        context.Response.StatusCode = 303;
                        context.Response.RedirectLocation = context.Request.Url.ToString();
                        return;
                    }
                }
                response.WriteTo(context.Response);
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
                try
                {
                    context.Response.StatusCode = 500;
                }
                catch (Exception)
                {
                    // The answer has gone already (Mono answers a POST without a body 411 itself and closes it).
                }
            }
            finally
            {
                context.Response.Close();
            }
        }
    }

    /// <summary>Lives in the web application's domain and runs each request through HttpRuntime.</summary>
    public class WebHost : MarshalByRefObject
    {
        private static int _requests;

        public WebHost()
        {
            System.Web.Configuration.HttpCapabilitiesBase.BrowserCapabilitiesProvider = new BrowserCapabilitiesProvider();
            // The application trusts the licence server's certificate (the host's own, self-signed) besides those that
            // validate; no other.
            int licensePort;
            string certificateFile = int.TryParse(System.Web.Configuration.WebConfigurationManager.AppSettings["LicenseServerPort"], out licensePort)
                ? WebServer.CertificateFile(licensePort) : null;
            if (certificateFile != null && File.Exists(certificateFile))
            {
                string trusted = Convert.ToBase64String(File.ReadAllBytes(certificateFile));
                ServicePointManager.ServerCertificateValidationCallback = delegate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                    System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
                {
                    return errors == System.Net.Security.SslPolicyErrors.None || (certificate != null && Convert.ToBase64String(certificate.GetRawCertData()) == trusted);
                };
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Ends the application (its Application_End, timers and threads) once the requests in it have ended, waiting no
        /// longer than ASP.NET's shutdownTimeout (90 seconds).
        /// </summary>
        public void Unload()
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                for (int i = 0; i < 900 && _requests > 0; i++)
                {
                    Thread.Sleep(100);
                }
                HttpRuntime.UnloadAppDomain();
            });
        }

        /// <summary>Whether the application is restarting (its files changed).</summary>
        public bool ShuttingDown
        {
            get { return HostingEnvironment.ShutdownReason != ApplicationShutdownReason.None; }
        }

        /// <summary>
        /// Runs a scheduled task once in the application. A task that fakes a request names it after the portal's
        /// alias, which Mono refuses as a page when it has a port; so the task runs with a request of the site as
        /// its context.
        /// </summary>
        public bool RunTask(string typeName)
        {
            return (bool)InRequest(delegate { return TaskRunner.Run(typeName); });
        }

        public object Run(Func<object> work)
        {
            return InRequest(work);
        }

        private static object InRequest(Func<object> work)
        {
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", "", new StringWriter()));
            string appPath = HttpRuntime.AppDomainAppPath;
            Interlocked.Increment(ref _requests);
            try
            {
                return work();
            }
            finally
            {
                Interlocked.Decrement(ref _requests);
                HttpContext.Current = null;
                // A task may clear the domain's application path (part 005's scheduled jobs do, making a request of their
                // own): ASP.NET keeps the path it started with, Mono reads it anew each time, so the host puts it back.
                if (AppDomain.CurrentDomain.GetData(".appPath") == null)
                {
                    AppDomain.CurrentDomain.SetData(".appPath", appPath);
                }
            }
        }

        public ResponseData Process(RequestData request)
        {
            WorkerRequest worker = new WorkerRequest(request, HttpRuntime.AppDomainAppVirtualPath, HttpRuntime.AppDomainAppPath);
            Interlocked.Increment(ref _requests);
            try
            {
                HttpRuntime.ProcessRequest(worker);
                worker.Done.WaitOne();
                // The response may be sent before the pipeline ends (Response.End, Redirect): the request's session is
                // released only at its end, so the next request of the session waits for it.
                worker.PipelineDone.WaitOne(TimeSpan.FromSeconds(30));
                return worker.Response;
            }
            finally
            {
                Interlocked.Decrement(ref _requests);
            }
        }
    }

    /// <summary>
    /// The browser's capabilities as the site's App_Browsers files make them, their control adapters included, as
    /// ASP.NET gives them (Mono's own provider copies the capabilities only and drops the adapters).
    /// </summary>
    public class BrowserCapabilitiesProvider : System.Web.Configuration.HttpCapabilitiesProvider
    {
        public override HttpBrowserCapabilities GetBrowserCapabilities(HttpRequest request)
        {
            return (HttpBrowserCapabilities)System.Web.Configuration.HttpCapabilitiesBase.GetConfigCapabilities(null, request);
        }
    }

    /// <summary>Tells the host's worker request that the request's pipeline has ended (its EndRequest ran), and gives async handlers' ends their context.</summary>
    public class RequestEndModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.EndRequest += delegate
            {
                WorkerRequest worker = ((IServiceProvider)application.Context).GetService(typeof(HttpWorkerRequest)) as WorkerRequest;
                if (worker != null)
                {
                    worker.PipelineDone.Set();
                }
            };
            // An async handler (IHttpAsyncHandler) that completes on a thread of its own resumes Mono's pipeline on that
            // thread without the request's context, which ASP.NET gives it back: the host does, before the other modules run.
            application.PostRequestHandlerExecute += delegate
            {
                HttpContext.Current = application.Context;
            };
        }

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class RequestData
    {
        public string Verb;
        public string RawUrl;
        public string Path;
        public string Query;
        public string Protocol;
        public string[][] Headers;
        public byte[] Body;
        public string RemoteAddress;
        public int RemotePort;
        public string LocalAddress;
        public int LocalPort;

        public RequestData(HttpListenerRequest request)
        {
            Verb = request.HttpMethod;
            RawUrl = request.RawUrl;
            int question = RawUrl.IndexOf('?');
            Path = HttpUtility.UrlDecode(question < 0 ? RawUrl : RawUrl.Substring(0, question));
            Query = question < 0 ? "" : RawUrl.Substring(question + 1);
            Protocol = "HTTP/" + request.ProtocolVersion;
            Headers = new string[request.Headers.Count][];
            for (int i = 0; i < request.Headers.Count; i++)
            {
                Headers[i] = new string[] { request.Headers.GetKey(i), request.Headers.Get(i) };
            }
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            Body = body.ToArray();
            RemoteAddress = request.RemoteEndPoint.Address.ToString();
            RemotePort = request.RemoteEndPoint.Port;
            LocalAddress = request.LocalEndPoint.Address.ToString();
            LocalPort = request.LocalEndPoint.Port;
        }
    }

    [Serializable]
    public class ResponseData
    {
        public int Status = 200;
        public string StatusDescription = "OK";
        public List<string[]> Headers = new List<string[]>();
        public byte[] Body = new byte[0];

        public void WriteTo(HttpListenerResponse response)
        {
            response.StatusCode = Status;
            response.StatusDescription = StatusDescription;
            foreach (string[] header in Headers)
            {
                string name = header[0].ToLowerInvariant();
                if (name == "content-type")
                {
                    response.ContentType = header[1];
                }
                else if (name == "location")
                {
                    response.RedirectLocation = header[1];
                }
                else if (name != "content-length" && name != "transfer-encoding" && name != "connection" && name != "keep-alive")
                {
                    response.Headers.Add(header[0], header[1]);
                }
            }
            response.ContentLength64 = Body.Length;
            response.OutputStream.Write(Body, 0, Body.Length);
        }
    }

    /// <summary>One request as System.Web sees it; the response is gathered and handed back whole.</summary>
    public class WorkerRequest : HttpWorkerRequest
    {
        private readonly RequestData _request;
        private readonly string _appVirtualPath;
        private readonly string _appPhysicalPath;
        private readonly string _filePath;
        private readonly string _pathInfo;
        private readonly MemoryStream _body = new MemoryStream();
        private bool _closed;
        public readonly ResponseData Response = new ResponseData();
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public readonly ManualResetEvent PipelineDone = new ManualResetEvent(false);

        public WorkerRequest(RequestData request, string appVirtualPath, string appPhysicalPath)
        {
            _request = request;
            _appVirtualPath = appVirtualPath;
            _appPhysicalPath = appPhysicalPath;
            // A folder's address is its default document, as IIS serves DNN's site at its root with Default.aspx.
            if (request.Path.EndsWith("/") && File.Exists(MapPath(request.Path + "Default.aspx")))
            {
                request.Path += "Default.aspx";
            }
            // The file path ends at the first segment that is a file; what follows it is path info (x.asmx/Method).
            _filePath = request.Path;
            _pathInfo = "";
            int start = 1;
            while (start < request.Path.Length)
            {
                int slash = request.Path.IndexOf('/', start);
                if (slash < 0)
                {
                    break;
                }
                string candidate = request.Path.Substring(0, slash);
                if (File.Exists(MapPath(candidate)))
                {
                    _filePath = candidate;
                    _pathInfo = request.Path.Substring(slash);
                    break;
                }
                start = slash + 1;
            }
        }

        public override string GetUriPath() { return _request.Path; }
        public override string GetQueryString() { return _request.Query; }
        public override string GetRawUrl() { return _request.RawUrl; }
        public override string GetHttpVerbName() { return _request.Verb; }
        public override string GetHttpVersion() { return _request.Protocol; }
        public override string GetRemoteAddress() { return _request.RemoteAddress; }
        public override int GetRemotePort() { return _request.RemotePort; }
        public override string GetLocalAddress() { return _request.LocalAddress; }
        public override int GetLocalPort() { return _request.LocalPort; }
        public override string GetServerName() { return _request.LocalAddress; }
        public override string GetAppPath() { return _appVirtualPath; }
        public override string GetAppPathTranslated() { return _appPhysicalPath; }
        public override string GetFilePath() { return _filePath; }
        public override string GetFilePathTranslated() { return MapPath(_filePath); }
        public override string GetPathInfo() { return _pathInfo; }
        public override byte[] GetPreloadedEntityBody() { return _request.Body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
        public override int GetTotalEntityBodyLength() { return _request.Body.Length; }

        public override string MapPath(string virtualPath)
        {
            string relative = virtualPath.StartsWith(_appVirtualPath) ? virtualPath.Substring(_appVirtualPath.Length) : virtualPath;
            return Path.Combine(_appPhysicalPath, relative.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }

        public override string GetKnownRequestHeader(int index)
        {
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            foreach (string[] header in _request.Headers)
            {
                if (string.Equals(header[0], name, StringComparison.OrdinalIgnoreCase))
                {
                    return header[1];
                }
            }
            return null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            List<string[]> unknown = new List<string[]>();
            foreach (string[] header in _request.Headers)
            {
                if (GetKnownRequestHeaderIndex(header[0]) < 0)
                {
                    unknown.Add(header);
                }
            }
            return unknown.ToArray();
        }

        public override string GetServerVariable(string name)
        {
            // As IIS 7.5 answers: the parts' settings screens show their IIS 7 options (system.webServer) by it.
            return name == "SERVER_SOFTWARE" ? "Microsoft-IIS/7.5" : null;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            Response.Status = statusCode;
            Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            Response.Headers.Add(new string[] { name, value });
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            if (!_closed)
            {
                _body.Write(data, 0, length);
            }
        }

        /// <summary>Response.Close, as IIS closes the connection: the client gets what was sent before, nothing after.</summary>
        public override void CloseConnection()
        {
            _closed = true;
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                if (length < 0)
                {
                    length = file.Length - offset;
                }
                byte[] data = new byte[length];
                file.Position = offset;
                int read = 0;
                while (read < length)
                {
                    read += file.Read(data, read, (int)length - read);
                }
                _body.Write(data, 0, data.Length);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            throw new NotSupportedException();
        }

        public override void FlushResponse(bool finalFlush)
        {
        }

        public override void EndOfRequest()
        {
            Response.Body = _body.ToArray();
            Done.Set();
        }
    }
}
