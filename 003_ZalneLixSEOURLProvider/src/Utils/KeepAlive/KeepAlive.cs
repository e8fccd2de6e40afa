/*
 * Sends an HTTP GET to a configured URL for each portal that has keep-alive turned on. Each
 * portal's settings come from its own serialized settings file, and portals without that file or
 * with the option off are skipped. A failed request is retried once after a one-second pause with
 * half the timeout. Every error is swallowed, so the method never throws to its caller.
 */
using System;
using System.IO;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using ZalneLix.SEO.URLProvider.Config;
using System.Net;

namespace ZalneLix.SEO.URLProvider.Utils.KeepAlive
{
    public static class KeepAlive
    {
        public static void DoKeepAlive(string log)
        {
            PortalController pController = new PortalController();
            // An exception outside the per-request handling, such as a settings file that fails to
            // deserialize, lands in the outer empty catch and silently ends the loop for every
            // remaining portal.
            try
            {
                string keepAliveUrl = null;
                foreach (PortalInfo portal in UtilsConfig.GetPortals())
                {
                    PortalConfiguration config = new PortalConfiguration();
                    String PortalSettingsFileName = UtilsConfig.ReturnPortalSettingsFileName(Consts._c_MODULE_NAME, portal.PortalID);
                    if (File.Exists(PortalSettingsFileName))
                    {
                        HttpWebRequest req = null;
                        HttpWebResponse response = null;
                        config = (PortalConfiguration)UtilsConfig.Deserialize(PortalSettingsFileName, config);
                        if (config.KeepAliveEnabled)
                        {
                            keepAliveUrl = config.KeepAliveUrl;
                            if (!keepAliveUrl.ToLower().Contains("http://") && !keepAliveUrl.ToLower().Contains("https://"))
                            {
                                keepAliveUrl = "http://" + keepAliveUrl;
                            }
                            try
                            {
                                req = (HttpWebRequest)WebRequest.Create(new Uri(keepAliveUrl));
                                // The first attempt waits up to 150000 ms (150 s). The retry below
                                // waits 75000 ms (75 s).
                                req.Timeout = 150000;
                                response = (HttpWebResponse)req.GetResponse();
                            }
                            catch
                            {
                                try
                                {
                                    System.Threading.Thread.Sleep(1000);
                                    req = (HttpWebRequest)WebRequest.Create(new Uri(keepAliveUrl));
                                    req.Timeout = 75000;
                                    response = (HttpWebResponse)req.GetResponse();
                                }
                                catch
                                { }
                            }
                            finally
                            {
                                // The finally block runs after the catch has finished, so it
                                // closes the response from whichever attempt succeeded. When both
                                // attempts fail, response is still null and nothing is closed.
                                if (response != null)
                                    response.Close();
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
