/*
 * Rewrites the rendered page head so that several style sheet or script tags of the same site each
 * load through one combined request. Render captures the head as text. returnItems finds the
 * combinable tags in order, addGroups turns runs or sets of them into edits keyed by position, and
 * processHead splices those edits back into the text. It can then add an image preload script and
 * collapse whitespace between tags. Group tags and the image lists of style sheets are kept in the
 * runtime cache with file dependencies, so changing a source file drops its entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.Adapters;

using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;

namespace ZalneLix.SEO.URLProvider.Utils.Combine
{
    /// <summary>
    /// Control adapter for the page head (App_Browsers/HeadAdapter.browser, written by
    /// CombineAppBrowserController). While combining is active, the head's style sheet links and
    /// script tags of this site are replaced by links to the combined files that
    /// CombineHttpHandler sends: one per run of consecutive tags (PerGroup) or one per type for
    /// the whole head (All); style sheets are only combined with the same media. The combined
    /// address carries the files' latest write time as version. Other tags, inline scripts and
    /// conditional comments stay where they are. When asked to, the images of the head's style
    /// sheets are preloaded and the whitespace between tags is removed.
    /// </summary>
    public class HeadAdapter : ControlAdapter
    {
        #region Fields

        /// <summary>
        /// Prefix of every runtime cache key this adapter writes, keeping its group tags and image
        /// lists apart from other cache entries.
        /// </summary>
        private const string _cachePrefix = "ZalneLix_SEOUP_CombineHead_";

        /// <summary>
        /// Matches comments, link tags and whole script elements with their bodies, in document
        /// order; Singleline lets a body span lines and the lazy parts stop at the first closing
        /// marker. A comment is tried first, so tags inside a comment are consumed with it and
        /// never combined.
        /// </summary>
        private static readonly Regex _tagRegex = new Regex(@"<!--.*?-->|<link\b[^>]*>|<script\b[^>]*>.*?</script\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// Reads name=value pairs whose value is double-quoted, single-quoted or bare; all three
        /// forms fill the same value group, and attributes without a value are not captured.
        /// </summary>
        private static readonly Regex _attributeRegex = new Regex(@"(?<name>[\w-]+)\s*=\s*(?:""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>[^\s""'>]+))", RegexOptions.Compiled);
        /// <summary>
        /// Separates a script element's body so that a tag with both src and inline code can be
        /// rejected.
        /// </summary>
        private static readonly Regex _scriptBodyRegex = new Regex(@"^<script\b[^>]*>(?<body>.*?)</script\s*>$", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// Whitespace between a closing and an opening angle bracket, including line breaks, e.g.
        /// "/&gt;\n  &lt;script" becomes "/&gt;&lt;script".
        /// </summary>
        private static readonly Regex _whitespaceRegex = new Regex(@">\s+<", RegexOptions.Compiled);

        #endregion

        #region Head item

        /// <summary>
        /// A style sheet link or script tag of the head that can be combined.
        /// </summary>
        private class HeadItem
        {
            /// <summary>
            /// Start and length of the tag in the rendered head; processHead replaces exactly this
            /// span.
            /// </summary>
            public int Index;
            public int Length;
            /// <summary>
            /// ".css" or ".js"; addGroups never mixes the two in one group.
            /// </summary>
            public string Extension;
            /// <summary>
            /// Trimmed media attribute, or empty when absent; used as a grouping key.
            /// </summary>
            public string Media;
            /// <summary>
            /// Site path placed in the combined address; PhysicalPath is the file on disk, used for
            /// the version and the cache dependencies.
            /// </summary>
            public string VirtualPath;
            public string PhysicalPath;
            /// <summary>
            /// The original tag text; concatenated over a group, it forms part of the cache key.
            /// </summary>
            public string Html;
            /// <summary>
            /// True when only whitespace separates this tag from the previous combinable tag of
            /// either type; PerGroup mode needs it to continue a run.
            /// </summary>
            public bool FollowsPrevious;
        }

        #endregion

        #region Render

        protected override void Render(HtmlTextWriter writer)
        {
            // Without a request context, a configuration or an active setting, the head renders
            // normally and nothing below runs.
            HttpContext context = HttpContext.Current;
            ConfigSection config = ConfigSection.Current;
            if (context == null || config == null || !config.IsActive(context))
            {
                base.Render(writer);
                return;
            }

            // The head is rendered into a string first so it can be rewritten as text before
            // anything reaches the real writer.
            StringBuilder sb = new StringBuilder();
            using (StringWriter stringWriter = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                HtmlTextWriter headWriter = new HtmlTextWriter(stringWriter);
                base.Render(headWriter);
                headWriter.Flush();
            }

            string head = sb.ToString();
            try
            {
                // If processing throws, head still holds the unprocessed markup.
                head = processHead(context, config, head);
            }
            catch (Exception ex)
            {
                // the head is sent as the page made it
                Exceptions.LogException(ex);
            }
            writer.Write(head);
        }

        #endregion

        #region Processing

        private static string processHead(HttpContext context, ConfigSection config, string head)
        {
            // Items are read from the original head because every Index refers to positions in
            // that string.
            List<HeadItem> items = returnItems(context, head);

            // replacements by position: the first tag of a group gets the combined tag, the
            // others are removed
            SortedDictionary<int, KeyValuePair<int, string>> edits = new SortedDictionary<int, KeyValuePair<int, string>>();
            // Style sheets and scripts write into the same map; their tags never overlap, so each
            // key is one tag's start, and the sorted order is what the splice loop below relies
            // on.
            addGroups(context, config, items, ".css", config.CombineCSSFiles, edits);
            addGroups(context, config, items, ".js", config.CombineJavaScriptFiles, edits);

            StringBuilder sb = new StringBuilder();
            int position = 0;
            // Copies the text up to each edit, then the replacement, then skips the replaced
            // length. E.g. head "A<t1> <t2>" with t1 (index 1, length 4) becoming the group tag
            // and t2 (index 6, length 4) becoming empty gives "A" + tag + " ".
            foreach (KeyValuePair<int, KeyValuePair<int, string>> edit in edits)
            {
                sb.Append(head, position, edit.Key - position);
                sb.Append(edit.Value.Value);
                position = edit.Key + edit.Value.Key;
            }
            sb.Append(head, position, head.Length - position);
            string result = sb.ToString();

            // The preload list uses every style sheet item found, combined or not.
            if (config.PreloadAllImages)
            {
                result = insertPreloadScript(context, items, result);
            }
            if (config.RemoveWhitespace)
            {
                // Runs last, so it also tightens the tags inserted above.
                result = _whitespaceRegex.Replace(result, "><");
            }
            return result;
        }

        /// <summary>
        /// The head's style sheets and scripts of this site, in order. Anything else found between
        /// two of them (a tag, text, an inline script, a comment) separates them.
        /// </summary>
        private static List<HeadItem> returnItems(HttpContext context, string head)
        {
            List<HeadItem> items = new List<HeadItem>();
            // -1 means no combinable tag precedes, so the next item cannot follow a previous one.
            int previousEnd = -1;
            foreach (Match tag in _tagRegex.Matches(head))
            {
                HeadItem item = returnItem(context, tag.Value);
                if (item == null)
                {
                    // A comment, an inline script, another site's file or a non-stylesheet link
                    // breaks the run.
                    previousEnd = -1;
                    continue;
                }
                item.Index = tag.Index;
                item.Length = tag.Length;
                item.Html = tag.Value;
                // Only the gap between the previous item's end and this tag counts: two links
                // separated by a line break follow each other, while a meta tag between them
                // leaves non-blank text and breaks the run.
                item.FollowsPrevious = previousEnd != -1 && head.Substring(previousEnd, tag.Index - previousEnd).Trim().Length == 0;
                items.Add(item);
                previousEnd = tag.Index + tag.Length;
            }
            return items;
        }

        private static HeadItem returnItem(HttpContext context, string tag)
        {
            // Comments, conditional ones included, are never combined.
            if (tag.StartsWith("<!--"))
            {
                return null;
            }
            // Attributes are read from the opening tag only, so text inside a script body cannot
            // be taken for an attribute.
            Dictionary<string, string> attributes = returnAttributes(tag.Substring(0, tag.IndexOf('>') + 1));

            string url;
            string extension;
            string media = string.Empty;
            if (tag.StartsWith("<link", StringComparison.OrdinalIgnoreCase))
            {
                // Only links whose rel is exactly "stylesheet" and that have an href qualify;
                // "alternate stylesheet" or icon links are left alone.
                if (!attributes.ContainsKey("rel") || attributes["rel"].Trim().ToLowerInvariant() != "stylesheet" || !attributes.ContainsKey("href"))
                {
                    return null;
                }
                url = attributes["href"];
                extension = ".css";
                if (attributes.ContainsKey("media"))
                {
                    media = attributes["media"].Trim();
                }
            }
            else
            {
                Match script = _scriptBodyRegex.Match(tag);
                // A script qualifies only with a src and an empty or whitespace-only body.
                if (!attributes.ContainsKey("src") || !script.Success || script.Groups["body"].Value.Trim().Length > 0)
                {
                    return null;
                }
                url = attributes["src"];
                extension = ".js";
            }

            // Attribute values are HTML-decoded before the path checks, so &amp; becomes &.
            string virtualPath = returnLocalPath(context, HttpUtility.HtmlDecode(url), extension);
            if (virtualPath == null)
            {
                return null;
            }
            // An item is skipped when CombineHttpHandler returns no physical file for its path.
            string physicalPath = CombineHttpHandler.ReturnPhysicalFile(context, virtualPath);
            if (physicalPath == null)
            {
                return null;
            }

            HeadItem item = new HeadItem();
            item.Extension = extension;
            item.Media = media;
            item.VirtualPath = virtualPath;
            item.PhysicalPath = physicalPath;
            return item;
        }

        private static Dictionary<string, string> returnAttributes(string tag)
        {
            // Attribute names compare case-insensitively and the first occurrence of a repeated
            // name wins.
            Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match attribute in _attributeRegex.Matches(tag))
            {
                string name = attribute.Groups["name"].Value;
                if (!attributes.ContainsKey(name))
                {
                    attributes.Add(name, attribute.Groups["value"].Value);
                }
            }
            return attributes;
        }

        /// <summary>
        /// The site path of a file of this site with the given type, or null (other hosts,
        /// handlers, relative addresses).
        /// </summary>
        private static string returnLocalPath(HttpContext context, string url, string extension)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            string path;
            Uri absoluteUri;
            // Protocol-relative addresses are not combined.
            if (url.StartsWith("//"))
            {
                return null;
            }
            // A root-relative address is used as the path directly; relative ones such as
            // "css/a.css" reach the final else and are skipped.
            if (url.StartsWith("/"))
            {
                path = url;
            }
            else if (Uri.TryCreate(url, UriKind.Absolute, out absoluteUri))
            {
                // Absolute addresses qualify only for http or https on the request's own host; the
                // port is not compared.
                if ((absoluteUri.Scheme != Uri.UriSchemeHttp && absoluteUri.Scheme != Uri.UriSchemeHttps)
                    || string.Compare(absoluteUri.Host, context.Request.Url.Host, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return null;
                }
                path = absoluteUri.AbsolutePath;
            }
            else
            {
                return null;
            }

            // Query and fragment are dropped, e.g. "/skin/a.css?v=3" becomes "/skin/a.css", so the
            // extension check sees the file name.
            int queryIndex = path.IndexOfAny(new char[] { '?', '#' });
            if (queryIndex != -1)
            {
                path = path.Substring(0, queryIndex);
            }
            path = HttpUtility.UrlDecode(path);
            // Commas are refused because the combined address joins paths with commas; ".." is
            // refused too.
            if (!path.EndsWith(extension, StringComparison.OrdinalIgnoreCase) || path.Contains("..") || path.Contains(","))
            {
                return null;
            }
            // the combined file itself is not combined again
            if (Path.GetFileNameWithoutExtension(path).Equals(CombineHttpHandler.CombinedFileName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return path;
        }

        /// <summary>
        /// Groups the items of one type as the mode asks (None, PerGroup, All) and records the
        /// replacements of the groups with more than one file.
        /// </summary>
        private static void addGroups(HttpContext context, ConfigSection config, List<HeadItem> items, string extension, string mode, SortedDictionary<int, KeyValuePair<int, string>> edits)
        {
            // Any other mode value, null included, leaves this type's tags untouched.
            if (mode != "PerGroup" && mode != "All")
            {
                return;
            }

            List<List<HeadItem>> groups = new List<List<HeadItem>>();
            // In All mode there is one group per media value, compared case-insensitively, in
            // order of first appearance: a.css (screen), b.css (print), c.css (screen) give [a, c]
            // and [b].
            Dictionary<string, List<HeadItem>> groupsByMedia = new Dictionary<string, List<HeadItem>>(StringComparer.OrdinalIgnoreCase);
            List<HeadItem> current = null;
            HeadItem previous = null;
            foreach (HeadItem item in items)
            {
                // An item of the other type still becomes previous, so in PerGroup mode a script
                // between two style sheets ends the style sheet run.
                if (item.Extension != extension)
                {
                    previous = item;
                    continue;
                }
                if (mode == "All")
                {
                    if (!groupsByMedia.TryGetValue(item.Media, out current))
                    {
                        current = new List<HeadItem>();
                        groupsByMedia.Add(item.Media, current);
                        groups.Add(current);
                    }
                    current.Add(item);
                }
                else
                {
                    // PerGroup continues the current group only when the item directly before is
                    // of the same type, only whitespace lies between them and the media matches.
                    bool continues = current != null && previous != null && previous.Extension == extension
                                     && item.FollowsPrevious && string.Compare(previous.Media, item.Media, StringComparison.OrdinalIgnoreCase) == 0;
                    if (!continues)
                    {
                        current = new List<HeadItem>();
                        groups.Add(current);
                    }
                    current.Add(item);
                }
                previous = item;
            }

            foreach (List<HeadItem> group in groups)
            {
                // A single file gains nothing from combining, so its tag stays.
                if (group.Count < 2)
                {
                    continue;
                }
                // The first tag's span receives the combined tag, so the group loads where it
                // began; the later tags' spans are emptied.
                edits[group[0].Index] = new KeyValuePair<int, string>(group[0].Length, returnGroupTag(context, config, group));
                for (int i = 1; i < group.Count; i++)
                {
                    edits[group[i].Index] = new KeyValuePair<int, string>(group[i].Length, string.Empty);
                }
            }
        }

        /// <summary>
        /// The tag that loads the group's files in one request. With head caching on, the tag
        /// is kept (until one of the files changes) for the site, folder, page or URL.
        /// </summary>
        private static string returnGroupTag(HttpContext context, ConfigSection config, List<HeadItem> group)
        {
            // The concatenated original tags, together with the scope, identify the group in the
            // cache key.
            StringBuilder original = new StringBuilder();
            foreach (HeadItem item in group)
            {
                original.Append(item.Html);
            }

            string scope = returnCacheScope(context, config.HeadCaching);
            string cacheKey = null;
            if (scope != null)
            {
                cacheKey = _cachePrefix + scope + "|" + original;
                // A cached tag is reused without reading file times; the dependency set when it
                // was inserted removes it once a file changes.
                string cached = (string)HttpRuntime.Cache[cacheKey];
                if (cached != null)
                {
                    return cached;
                }
            }

            List<string> virtualPaths = new List<string>();
            List<string> physicalPaths = new List<string>();
            long version = 0;
            foreach (HeadItem item in group)
            {
                virtualPaths.Add(item.VirtualPath);
                physicalPaths.Add(item.PhysicalPath);
                // The version is the newest write time among the files, in ticks, so changing any
                // file changes the address.
                long written = File.GetLastWriteTimeUtc(item.PhysicalPath).Ticks;
                if (written > version)
                {
                    version = written;
                }
            }

            // The paths are joined with commas before encoding, e.g. /a.js and /b.js become
            // %2fa.js%2c%2fb.js in the files parameter.
            string url = Globals.ApplicationPath + "/" + CombineHttpHandler.CombinedFileName + group[0].Extension
                         + "?" + CombineHttpHandler.FilesParameter + "=" + HttpUtility.UrlEncode(string.Join(",", virtualPaths.ToArray()))
                         + "&" + CombineHttpHandler.VersionParameter + "=" + version.ToString(CultureInfo.InvariantCulture);
            // The whole address is attribute-encoded, so the & between parameters is written as
            // &amp; in the tag.
            url = HttpUtility.HtmlAttributeEncode(url);

            string tag;
            if (group[0].Extension == ".css")
            {
                // Media comes from the first item; both grouping modes ensure every item shares
                // it, ignoring case.
                tag = "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + url + "\""
                      + (group[0].Media.Length > 0 ? " media=\"" + HttpUtility.HtmlAttributeEncode(group[0].Media) + "\"" : string.Empty)
                      + " />";
            }
            else
            {
                tag = "<script type=\"text/javascript\" src=\"" + url + "\"></script>";
            }

            if (cacheKey != null)
            {
                // The dependency on every physical file removes the entry when any of them
                // changes.
                HttpRuntime.Cache.Insert(cacheKey, tag, new CacheDependency(physicalPaths.ToArray()));
            }
            return tag;
        }

        /// <summary>
        /// The part of the request the head cache is shared by, or null for no caching.
        /// </summary>
        private static string returnCacheScope(HttpContext context, string headCaching)
        {
            Uri url = context.Request.Url;
            // Each scope starts with the host. For /docs/page.aspx?id=1, PerFolder keys on host +
            // "/docs/", PerPage on host + "/docs/page.aspx", and PerUrl also adds the query
            // through RawUrl; other values disable caching.
            switch (headCaching)
            {
                case "PerSite":
                    return url.Host;
                case "PerFolder":
                    return url.Host + VirtualPathUtility.GetDirectory(url.AbsolutePath);
                case "PerPage":
                    return url.Host + url.AbsolutePath;
                case "PerUrl":
                    return url.Host + context.Request.RawUrl;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Adds before the end of the head a script that loads, once the page is loaded, every
        /// image the head's style sheets use, so they are in the browser's cache.
        /// </summary>
        private static string insertPreloadScript(HttpContext context, List<HeadItem> items, string head)
        {
            List<string> imageUrls = new List<string>();
            foreach (HeadItem item in items)
            {
                if (item.Extension != ".css")
                {
                    continue;
                }
                // Image lists are cached per style sheet path and dropped when that file changes.
                string cacheKey = _cachePrefix + "Images|" + item.VirtualPath;
                List<string> cssImages = HttpRuntime.Cache[cacheKey] as List<string>;
                if (cssImages == null)
                {
                    cssImages = CombineHttpHandler.ReturnCssImageUrls(File.ReadAllText(item.PhysicalPath), item.VirtualPath);
                    HttpRuntime.Cache.Insert(cacheKey, cssImages, new CacheDependency(item.PhysicalPath));
                }
                foreach (string imageUrl in cssImages)
                {
                    // An image used by several style sheets is listed once, in order of first
                    // appearance.
                    if (!imageUrls.Contains(imageUrl))
                    {
                        imageUrls.Add(imageUrl);
                    }
                }
            }
            if (imageUrls.Count == 0)
            {
                return head;
            }

            StringBuilder script = new StringBuilder();
            script.Append("<script type=\"text/javascript\">(function(){var u=[");
            for (int i = 0; i < imageUrls.Count; i++)
            {
                if (i > 0)
                {
                    script.Append(",");
                }
                // Each address is written as a quoted, escaped JavaScript string.
                script.Append(HttpUtility.JavaScriptStringEncode(imageUrls[i], true));
            }
            script.Append("];function p(){for(var i=0;i<u.length;i++){var m=new Image();m.src=u[i];}}");
            // Images start loading only after the window load event, through addEventListener or,
            // failing that, attachEvent.
            script.Append("if(window.addEventListener){window.addEventListener('load',p,false);}else if(window.attachEvent){window.attachEvent('onload',p);}})();</script>");

            // The script goes before the last closing head tag, or at the end when none is found.
            int end = head.LastIndexOf("</head", StringComparison.OrdinalIgnoreCase);
            if (end == -1)
            {
                return head + script;
            }
            return head.Insert(end, script.ToString());
        }

        #endregion
    }
}
