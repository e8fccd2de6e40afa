// Stand-in for the DNN host program: does DNN's part for the project's parts and no more.
//   install               creates the database (DNN's tables, each part's manifest scripts) and one portal
//   serve [--port N]      lays out the web root and serves it on 127.0.0.1 (Default.aspx, modules, services)
//   run-task <type>       runs one scheduled task once in the web application, as DNN's scheduler does, and prints
//                         its history notes
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace ZalneLix.Host
{
    public class Program
    {
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            string root = Installer.FindRoot();
            if (command == "install")
            {
                Installer.Install(root);
                Console.WriteLine("Installed: portal " + ConfigurationManager.AppSettings["PortalName"] + ", admin " + ConfigurationManager.AppSettings["AdminUsername"]);
                return 0;
            }
            if (command == "serve")
            {
                int port = int.Parse(args.Length > 2 && args[1] == "--port" ? args[2] : ConfigurationManager.AppSettings["Port"]);
                string webRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "webroot");
                WebServer.LayOut(root, webRoot);
                new WebServer(webRoot).Start(port);
                Console.WriteLine("Serving " + webRoot + " on http://127.0.0.1:" + port + "/");
                Thread.Sleep(Timeout.Infinite);
                return 0;
            }
            if (command == "run-task" && args.Length > 1)
            {
                string webRoot = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "webroot");
                WebServer.LayOut(root, webRoot);
                return new WebServer(webRoot).RunTask(args[1]) ? 0 : 1;
            }
            Console.Error.WriteLine("usage: mono Host.exe install | serve [--port N] | run-task <type>");
            return 2;
        }
    }
}
