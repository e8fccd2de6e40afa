using System;
using System.IO;
using System.Web;

using ZalneLix.SEO.URLProvider.Utils.LinkClick;

namespace ZalneLix.SEO.URLProvider.Utils.Robots
{
    /// <summary>
    /// Response filter for robots.txt requests: when the portal has its own robots file
    /// (~/robots_&lt;portalId&gt;.txt), that file is sent in place of whatever the request
    /// produced. Without the file the response passes unchanged.
    /// </summary>
    public class RobotsReplace : ResponseFilter
    {
        private readonly string _robotsFileName;

        public RobotsReplace(Stream responseStream, int portalId) : base(responseStream)
        {
            string fileName = RobotsHandler.ReturnRobotsFileName(portalId);
            if (File.Exists(fileName))
            {
                _robotsFileName = fileName;
                // The filter is installed after the handler ran but before the headers are sent,
                // so a missing robots.txt (404) becomes the portal's file.
                HttpContext context = HttpContext.Current;
                if (context != null)
                {
                    try
                    {
                        context.Response.StatusCode = 200;
                        context.Response.StatusDescription = "OK";
                        context.Response.ContentType = "text/plain";
                    }
                    catch (HttpException)
                    {
                        // headers already sent: only the body is replaced
                    }
                }
            }
        }

        protected override bool CanTransform(string contentType)
        {
            return _robotsFileName != null;
        }

        protected override string Transform(string content)
        {
            return File.ReadAllText(_robotsFileName);
        }
    }
}
