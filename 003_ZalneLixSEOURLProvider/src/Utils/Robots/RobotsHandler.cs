using System;
using System.IO;
using System.Web;

using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;

using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.Utils.Robots
{
    /// <summary>
    /// Handler registered for robots.txt (see RobotsWebConfigController): it answers with the
    /// robots file of the requested portal, ~/robots_&lt;portalId&gt;.txt, as the Robots settings
    /// control saves it. Without such a file the site's own robots.txt is sent, if there is one.
    /// </summary>
    public class RobotsHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            string fileName = null;
            int portalId = returnPortalId(request);
            if (portalId != -1 && File.Exists(ReturnRobotsFileName(portalId)))
            {
                fileName = ReturnRobotsFileName(portalId);
            }
            else if (File.Exists(request.PhysicalPath))
            {
                fileName = request.PhysicalPath;
            }

            if (fileName == null)
            {
                response.StatusCode = 404;
                response.StatusDescription = "Not Found";
                return;
            }

            response.ContentType = "text/plain";
            response.Write(File.ReadAllText(fileName));
        }

        /// <summary>
        /// One file per portal in the application root, e.g. robots_0.txt for portal 0; the same
        /// name the Robots settings control writes.
        /// </summary>
        internal static string ReturnRobotsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "robots_" + portalId + ".txt";
        }

        /// <summary>
        /// The portal set up by the rewrite module for this request, otherwise the portal of the
        /// requested alias; -1 when neither is known.
        /// </summary>
        private static int returnPortalId(HttpRequest request)
        {
            PortalSettings portalSettings = Globals.GetPortalSettings();
            if (portalSettings != null)
            {
                return portalSettings.PortalId;
            }

            string alias = UtilsConfig.ReturnAliasFromUrl(request.Url.AbsoluteUri, request.Url.Scheme, true);
            if (!string.IsNullOrEmpty(alias))
            {
#pragma warning disable 612,618
                PortalAliasInfo portalAlias = PortalAliasController.GetPortalAliasInfo(alias);
#pragma warning restore 612,618
                if (portalAlias != null)
                {
                    return portalAlias.PortalID;
                }
            }
            return -1;
        }
    }
}
