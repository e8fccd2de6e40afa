/*
 * Expands "~"-prefixed application-relative URLs against the application path, and rewrites the
 * current request to a target URL after splitting off its query string. The two-argument
 * RewriteUrl passes to the four-argument one and discards the query-less URL and mapped file path
 * it hands back through ref.
 */
using System;
using System.Web;

namespace ZalneLix.SEO.URLProvider.Utils.Urls
{
    public class UrlRewriter
    {
        internal static string ResolveUrl(string appPath, string url)
        {
            if (url.Length == 0)
            {
                return url;
            }
            if (url.StartsWith("~") == false)
            {
                return url;
            }
            if (url.Length == 1)
            {
                return appPath;
            }
            // For "~/" or "~\" both characters are dropped: appPath "/app" turns "~/a.aspx" into
            // "/app/a.aspx", while root appPath "/" gives "/a.aspx".
            if (url[1] == '/' | url[1] == '\\')
            {
                if (appPath.Length > 1)
                {
                    return appPath + "/" + url.Substring(2);
                }
                return "/" + url.Substring(2);
            }
            if (appPath.Length > 1)
            {
                return appPath + "/" + url.Substring(1);
            }
            return appPath + url.Substring(1);
        }

        internal static void RewriteUrl(HttpContext context, string sendToUrl)
        {
            string str = "";
            string fullFilePath = "";
            RewriteUrl(context, sendToUrl, ref str, ref fullFilePath);
        }
        

        internal static void RewriteUrl(HttpContext context, string sendToUrl, ref string sendToUrlLessQString, ref string filePath)
        {
            string queryString = String.Empty;

            sendToUrlLessQString = sendToUrl;

            // A "?" at index 0 is not split off, so such a URL keeps it in the path.
            if (sendToUrl.IndexOf("?") > 0)
            {
                sendToUrlLessQString = sendToUrl.Substring(0, sendToUrl.IndexOf("?"));
                queryString = sendToUrl.Substring(sendToUrl.IndexOf("?") + 1);
            }


            filePath = String.Empty;
            filePath = context.Server.MapPath(sendToUrlLessQString);

            // Path info is empty and the query string excludes the "?".
            context.RewritePath(sendToUrlLessQString, String.Empty, queryString);

        }
    }
}
