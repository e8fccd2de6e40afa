using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;

namespace ZalneLix.SEO.URLProvider.Utils.Combine
{
    /// <summary>
    /// Handler registered by CombineWebConfigController for *.js, *.css, *.gif, *.png and *.jpg.
    /// - A style sheet or script is sent minified when the combineAndMinify section says so; the
    ///   combined address that HeadAdapter writes (~/ZalneLixCombined.css?files=a.css,b.css&amp;v=..)
    ///   sends all the listed files of that type in one answer. Relative url(...) in style sheets
    ///   are made absolute, so they still work from the combined address, and image URLs in them
    ///   are lowercased or get a version id when the section says so.
    /// - An image is sent as it is; a lowercased URL still finds a file whose name has capitals.
    /// An address with a version id (v=...) may be cached by the browser for a year; any other
    /// answer carries Last-Modified and is answered 304 when unchanged.
    /// </summary>
    public class CombineHttpHandler : IHttpHandler
    {
        #region Constants

        internal const string CombinedFileName = "ZalneLixCombined";
        internal const string FilesParameter = "files";
        internal const string VersionParameter = "v";
        private const string _cachePrefix = "ZalneLix_SEOUP_Combine_";

        private static readonly Regex _cssUrlRegex = new Regex(@"url\(\s*(?<q>[""']?)(?<url>[^)""']+)\k<q>\s*\)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex _cssCommentRegex = new Regex(@"/\*.*?\*/", RegexOptions.Singleline | RegexOptions.Compiled);

        #endregion

        #region IHttpHandler

        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            string extension = Path.GetExtension(context.Request.FilePath).ToLowerInvariant();
            if (extension == ".css" || extension == ".js")
            {
                processText(context, extension);
            }
            else
            {
                processImage(context, extension);
            }
        }

        #endregion

        #region Style sheets and scripts

        private static void processText(HttpContext context, string extension)
        {
            HttpRequest request = context.Request;
            HttpResponse response = context.Response;

            ConfigSection config = ConfigSection.Current;
            bool active = config != null && config.IsActive(context);
            bool minify = active && (extension == ".css" ? config.MinifyCSS : config.MinifyJavaScript);
            bool lowercaseImages = active && config.MakeImageUrlsLowercase;
            bool versionImages = active && config.InsertVersionIdInImageUrls;

            List<string> virtualPaths = new List<string>();
            bool combined = request.QueryString[FilesParameter] != null
                            && Path.GetFileNameWithoutExtension(request.FilePath).Equals(CombinedFileName, StringComparison.OrdinalIgnoreCase);
            if (combined)
            {
                foreach (string virtualPath in request.QueryString[FilesParameter].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    virtualPaths.Add(virtualPath.Trim());
                }
            }
            else
            {
                virtualPaths.Add(request.FilePath);
            }

            // only files of the requested type inside the site are sent
            List<string> files = new List<string>();
            List<string> filesVirtual = new List<string>();
            foreach (string virtualPath in virtualPaths)
            {
                if (!virtualPath.StartsWith("/") || virtualPath.Contains("..")
                    || !virtualPath.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string physicalPath = ReturnPhysicalFile(context, virtualPath);
                if (physicalPath != null)
                {
                    files.Add(physicalPath);
                    filesVirtual.Add(virtualPath);
                }
            }
            if (files.Count == 0)
            {
                response.StatusCode = 404;
                response.StatusDescription = "Not Found";
                return;
            }

            DateTime lastModified = returnLastModified(files);
            if (isNotModified(request, lastModified))
            {
                response.StatusCode = 304;
                response.StatusDescription = "Not Modified";
                return;
            }

            string cacheKey = _cachePrefix + extension + "|" + minify + "|" + lowercaseImages + "|" + versionImages + "|" + string.Join(",", filesVirtual.ToArray());
            string content = (string)HttpRuntime.Cache[cacheKey];
            if (content == null)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < files.Count; i++)
                {
                    string text = File.ReadAllText(files[i]);
                    if (extension == ".css")
                    {
                        text = processCss(context, text, filesVirtual[i], lowercaseImages, versionImages);
                        if (minify)
                        {
                            text = MinifyCss(text);
                        }
                    }
                    else if (minify)
                    {
                        text = MinifyJavaScript(text);
                    }
                    if (i > 0)
                    {
                        // a script that lacks its last semicolon must not run into the next one
                        sb.Append(extension == ".js" ? "\n;\n" : "\n");
                    }
                    sb.Append(text);
                }
                content = sb.ToString();
                HttpRuntime.Cache.Insert(cacheKey, content, new CacheDependency(files.ToArray()));
            }

            response.ContentType = extension == ".css" ? "text/css" : "text/javascript";
            response.ContentEncoding = Encoding.UTF8;
            setCaching(request, response, lastModified);
            response.Write(content);
        }

        /// <summary>
        /// Makes the style sheet's relative url(...) absolute (the sheet may be sent from another
        /// address), and lowercases or versions image URLs when asked to.
        /// </summary>
        private static string processCss(HttpContext context, string css, string cssVirtualPath, bool lowercaseImages, bool versionImages)
        {
            return _cssUrlRegex.Replace(css, delegate(Match match)
            {
                string url = match.Groups["url"].Value.Trim();
                string absoluteUrl = returnAbsoluteCssUrl(url, cssVirtualPath);
                if (absoluteUrl == null)
                {
                    return match.Value;
                }

                string path = absoluteUrl;
                string query = string.Empty;
                int queryIndex = absoluteUrl.IndexOfAny(new char[] { '?', '#' });
                if (queryIndex != -1)
                {
                    path = absoluteUrl.Substring(0, queryIndex);
                    query = absoluteUrl.Substring(queryIndex);
                }

                string imageExtension = Path.GetExtension(path).ToLowerInvariant();
                if (lowercaseImages && isServedImage(imageExtension))
                {
                    path = path.ToLowerInvariant();
                }
                if (versionImages && IsImage(imageExtension) && !query.StartsWith("#"))
                {
                    string physicalPath = ReturnPhysicalFile(context, path);
                    if (physicalPath != null)
                    {
                        query = (query == string.Empty ? "?" : query + "&") + VersionParameter + "=" + File.GetLastWriteTimeUtc(physicalPath).Ticks.ToString(CultureInfo.InvariantCulture);
                    }
                }
                return "url(" + match.Groups["q"].Value + path + query + match.Groups["q"].Value + ")";
            });
        }

        /// <summary>
        /// The images a style sheet uses, as absolute paths of the site (for preloading).
        /// </summary>
        internal static List<string> ReturnCssImageUrls(string css, string cssVirtualPath)
        {
            List<string> urls = new List<string>();
            foreach (Match match in _cssUrlRegex.Matches(_cssCommentRegex.Replace(css, string.Empty)))
            {
                string absoluteUrl = returnAbsoluteCssUrl(match.Groups["url"].Value.Trim(), cssVirtualPath);
                if (absoluteUrl == null)
                {
                    continue;
                }
                string path = absoluteUrl.Split('?', '#')[0];
                if (IsImage(Path.GetExtension(path).ToLowerInvariant()) && !urls.Contains(absoluteUrl))
                {
                    urls.Add(absoluteUrl);
                }
            }
            return urls;
        }

        /// <summary>
        /// The url(...) as a path of this site: a relative one resolved against the style
        /// sheet's own address, a site path as it is; null for other hosts, data: URIs and the
        /// like.
        /// </summary>
        private static string returnAbsoluteCssUrl(string url, string cssVirtualPath)
        {
            if (url.Length == 0 || url.StartsWith("//") || url.StartsWith("#") || url.IndexOf(':') != -1)
            {
                return null;
            }
            if (url.StartsWith("/"))
            {
                return url;
            }
            string path = url;
            string query = string.Empty;
            int queryIndex = url.IndexOfAny(new char[] { '?', '#' });
            if (queryIndex != -1)
            {
                path = url.Substring(0, queryIndex);
                query = url.Substring(queryIndex);
            }
            try
            {
                return VirtualPathUtility.Combine(cssVirtualPath, path) + query;
            }
            catch (HttpException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Plain minifying: comments, indentation and blank lines go.
        /// </summary>
        internal static string MinifyCss(string css)
        {
            return removeBlankLines(_cssCommentRegex.Replace(css, string.Empty));
        }

        /// <summary>
        /// Plain minifying that cannot change what a script does: indentation, blank lines,
        /// lines that are only a // comment and block comments that start a line go; line breaks
        /// stay, so automatic semicolons still apply.
        /// </summary>
        internal static string MinifyJavaScript(string script)
        {
            StringBuilder sb = new StringBuilder();
            bool inComment = false;
            using (StringReader reader = new StringReader(script))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (inComment)
                    {
                        int end = line.IndexOf("*/", StringComparison.Ordinal);
                        if (end == -1)
                        {
                            continue;
                        }
                        inComment = false;
                        line = line.Substring(end + 2).Trim();
                    }
                    while (line.StartsWith("/*"))
                    {
                        int end = line.IndexOf("*/", 2, StringComparison.Ordinal);
                        if (end == -1)
                        {
                            inComment = true;
                            line = string.Empty;
                            break;
                        }
                        line = line.Substring(end + 2).Trim();
                    }
                    if (line.Length == 0 || line.StartsWith("//"))
                    {
                        continue;
                    }
                    sb.Append(line).Append('\n');
                }
            }
            return sb.ToString();
        }

        private static string removeBlankLines(string text)
        {
            StringBuilder sb = new StringBuilder();
            using (StringReader reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length > 0)
                    {
                        sb.Append(line).Append('\n');
                    }
                }
            }
            return sb.ToString();
        }

        #endregion

        #region Images

        private static void processImage(HttpContext context, string extension)
        {
            HttpResponse response = context.Response;
            string physicalPath = ReturnPhysicalFile(context, context.Request.FilePath);
            if (physicalPath == null)
            {
                response.StatusCode = 404;
                response.StatusDescription = "Not Found";
                return;
            }

            DateTime lastModified = returnLastModified(new List<string>(new string[] { physicalPath }));
            if (isNotModified(context.Request, lastModified))
            {
                response.StatusCode = 304;
                response.StatusDescription = "Not Modified";
                return;
            }

            switch (extension)
            {
                case ".gif":
                    response.ContentType = "image/gif";
                    break;
                case ".png":
                    response.ContentType = "image/png";
                    break;
                default:
                    response.ContentType = "image/jpeg";
                    break;
            }
            setCaching(context.Request, response, lastModified);
            response.TransmitFile(physicalPath);
        }

        /// <summary>
        /// The types this handler is registered for, so lowercased URLs are always served here.
        /// </summary>
        private static bool isServedImage(string extension)
        {
            return extension == ".gif" || extension == ".png" || extension == ".jpg";
        }

        internal static bool IsImage(string extension)
        {
            switch (extension)
            {
                case ".gif":
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                case ".ico":
                case ".svg":
                case ".webp":
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region Files and caching

        /// <summary>
        /// The file behind a site path, or null. When the exact name is missing (a lowercased
        /// URL on a case-sensitive file system), each part of the path is looked up ignoring
        /// case.
        /// </summary>
        internal static string ReturnPhysicalFile(HttpContext context, string virtualPath)
        {
            string physicalPath;
            try
            {
                physicalPath = context.Server.MapPath(virtualPath);
            }
            catch (HttpException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
            if (File.Exists(physicalPath))
            {
                return physicalPath;
            }

            string root = HttpRuntime.AppDomainAppPath;
            if (!physicalPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            string current = root;
            string[] parts = physicalPath.Substring(root.Length).Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(current))
                {
                    return null;
                }
                string[] entries = i == parts.Length - 1 ? Directory.GetFiles(current) : Directory.GetDirectories(current);
                string found = null;
                foreach (string entry in entries)
                {
                    if (string.Compare(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        found = entry;
                        break;
                    }
                }
                if (found == null)
                {
                    return null;
                }
                current = found;
            }
            return File.Exists(current) ? current : null;
        }

        /// <summary>
        /// Latest write time of the files, to whole seconds as HTTP dates carry it.
        /// </summary>
        private static DateTime returnLastModified(List<string> files)
        {
            DateTime lastModified = DateTime.MinValue;
            foreach (string file in files)
            {
                DateTime written = File.GetLastWriteTimeUtc(file);
                if (written > lastModified)
                {
                    lastModified = written;
                }
            }
            return new DateTime(lastModified.Ticks - (lastModified.Ticks % TimeSpan.TicksPerSecond), DateTimeKind.Utc);
        }

        private static bool isNotModified(HttpRequest request, DateTime lastModified)
        {
            string ifModifiedSince = request.Headers["If-Modified-Since"];
            DateTime since;
            if (string.IsNullOrEmpty(ifModifiedSince)
                || !DateTime.TryParse(ifModifiedSince, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since))
            {
                return false;
            }
            return lastModified <= since;
        }

        private static void setCaching(HttpRequest request, HttpResponse response, DateTime lastModified)
        {
            response.Cache.SetCacheability(HttpCacheability.Public);
            response.Cache.SetLastModified(lastModified);
            if (request.QueryString[VersionParameter] != null)
            {
                // a new version gets a new address, so this one never changes
                response.Cache.SetExpires(DateTime.UtcNow.AddYears(1));
                response.Cache.SetMaxAge(TimeSpan.FromDays(365));
            }
        }

        #endregion
    }
}
