/*
 * Edits the application's web.config as raw XML to install or remove the combine-and-minify setup.
 * That setup has three parts: a configSections declaration, a combineAndMinify settings element,
 * and handler entries that send .js, .css, .gif, .png and .jpg requests to CombineHttpHandler
 * under both system.web/httpHandlers and system.webServer/handlers. SaveConfig and RemoveConfig
 * each open the file for reading and writing, load it into an XmlDocument, change the tree in
 * memory, then truncate the same stream and save the whole document back. SaveConfig adds only the
 * nodes that are missing and rewrites the settings attributes on every call, while RemoveConfig
 * deletes those nodes. SaveConfig sets every attribute through setAttribute, which reuses an
 * existing attribute before creating a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using DotNetNuke.Common;
using System.Xml;
using DotNetNuke.Security;
using System.Web.Configuration;


namespace ZalneLix.SEO.URLProvider.Utils.Combine
{
    public class CombineWebConfigController
    {
        /// <summary>
        /// Every argument is written verbatim as an attribute value of the combineAndMinify
        /// element, which is created when absent; on later calls an existing element takes the new
        /// values.
        /// </summary>
        public void SaveConfig(string active, string combineCssFiles, string combineJavaScriptFiles, string headCaching,string preloadAllImages,string makeImageUrlsLowercase,string minifyCss, string minifyJavaScript, string insertVersionIdInImageUrls, string removeWhitespace)
        {
            // The path is built with a backslash separator, so the file is the web.config in the
            // application root given by DotNetNuke's Globals.ApplicationMapPath.
            String filePath = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument configFile = new XmlDocument();
            FileStream objFileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            // Loading leaves the stream open and positioned at its end; the later Seek and
            // SetLength depend on this same open stream.
            configFile.Load(objFileStream);

            //ConfigSections
            XmlNode nodeConfigSections = configFile.SelectSingleNode("//configuration/configSections");
            // Without a configSections element no declaration is added, but the combineAndMinify
            // element below is still written.
            if (nodeConfigSections != null)
            {
                // The match is by name only, so an existing declaration keeps whatever type it
                // already has.
                XmlNode nodeCombineAndMinify = nodeConfigSections.SelectSingleNode("section[@name='combineAndMinify']");
                if (nodeCombineAndMinify == null)
                {
                    nodeCombineAndMinify = configFile.CreateElement("section");
                    nodeConfigSections.AppendChild(nodeCombineAndMinify);

                    setAttribute("name", "combineAndMinify", nodeCombineAndMinify, configFile);
                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.ConfigSection", nodeCombineAndMinify, configFile);
                }
            }

            //some combine and minify specific configurations
            XmlNode nodeConfiguration = configFile.SelectSingleNode("//configuration");
            // The "//configuration" path takes the first configuration element anywhere in the
            // file, which in a normal web.config is the root.
            if (nodeConfiguration != null)
            {
                // Only a direct child of configuration is looked for, so a combineAndMinify
                // element nested deeper would not be found and a second one would be appended.
                XmlNode nodeCombineAndMinifyConfiguration = nodeConfiguration.SelectSingleNode("combineAndMinify");
                // Created only when absent; the attributes below are set on the new or existing
                // element alike.
                if (nodeCombineAndMinifyConfiguration == null)
                {
                    nodeCombineAndMinifyConfiguration = configFile.CreateElement("combineAndMinify");
                    nodeConfiguration.AppendChild(nodeCombineAndMinifyConfiguration);
                }

                // XML attribute names are case-sensitive, and several differ in case from their
                // parameters (combineCSSFiles, minifyCSS), so renaming any of them changes which
                // attribute is written.
                setAttribute("active", active, nodeCombineAndMinifyConfiguration, configFile);
                setAttribute("combineCSSFiles", combineCssFiles, nodeCombineAndMinifyConfiguration, configFile);
                setAttribute("combineJavaScriptFiles", combineJavaScriptFiles, nodeCombineAndMinifyConfiguration, configFile);
                setAttribute("headCaching", headCaching, nodeCombineAndMinifyConfiguration, configFile);
                setAttribute("preloadAllImages", preloadAllImages, nodeCombineAndMinifyConfiguration, configFile);
                setAttribute("makeImageUrlsLowercase", makeImageUrlsLowercase, nodeCombineAndMinifyConfiguration, configFile);
                setAttribute("minifyCSS", minifyCss, nodeCombineAndMinifyConfiguration, configFile);
                setAttribute("minifyJavaScript", minifyJavaScript, nodeCombineAndMinifyConfiguration, configFile);
                setAttribute("insertVersionIdInImageUrls", insertVersionIdInImageUrls, nodeCombineAndMinifyConfiguration, configFile);
                setAttribute("removeWhitespace", removeWhitespace, nodeCombineAndMinifyConfiguration, configFile);
            }

            //HttpHandlers
            XmlNode nodeHttpHandlers = configFile.SelectSingleNode("//configuration/system.web/httpHandlers");

            // In this classic section, one existing add element with the handler type is taken to
            // mean all five are present, so none are added when any one matches.
            if (nodeHttpHandlers != null)
            {
                var node = nodeHttpHandlers.SelectSingleNode("add[@type='ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider']");
                if (node == null)
                {
                    // Five add elements are appended in the order js, css, gif, png, jpg; they
                    // share one handler type and use verb "*" so every HTTP method is routed.
                    node = configFile.CreateElement("add");
                    nodeHttpHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.js", node, configFile);

                    node = configFile.CreateElement("add");
                    nodeHttpHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.css", node, configFile);

                    node = configFile.CreateElement("add");
                    nodeHttpHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.gif", node, configFile);

                    node = configFile.CreateElement("add");
                    nodeHttpHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.png", node, configFile);

                    node = configFile.CreateElement("add");
                    nodeHttpHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.jpg", node, configFile);
                }
            }

            //webServer HttpHandlers
            XmlNode nodeWebServerHandlers = configFile.SelectSingleNode("//configuration/system.webServer/handlers");
            // Unlike the httpHandlers block above, each of the five entries here is looked up by
            // its own name, so a partly present set is completed with just the missing entries.
            if (nodeWebServerHandlers != null)
            {
                // An entry that already has this name is left as it is, even if its type or path
                // differs.
                var node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPJavaScriptHandler']");
                if (node == null)
                {
                    node = configFile.CreateElement("add");
                    nodeWebServerHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("name", "ZalneLixSEOUPJavaScriptHandler", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.js", node, configFile);
                }

                node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPCssHandler']");
                if (node == null)
                {
                    node = configFile.CreateElement("add");
                    nodeWebServerHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("name", "ZalneLixSEOUPCssHandler", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.css", node, configFile);
                }

                node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPGif']");
                if (node == null)
                {
                    node = configFile.CreateElement("add");
                    nodeWebServerHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("name", "ZalneLixSEOUPGif", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.gif", node, configFile);
                }

                node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPPng']");
                if (node == null)
                {
                    node = configFile.CreateElement("add");
                    nodeWebServerHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("name", "ZalneLixSEOUPPng", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.png", node, configFile);
                }

                node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPJpeg']");
                if (node == null)
                {
                    node = configFile.CreateElement("add");
                    nodeWebServerHandlers.AppendChild(node);

                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider", node, configFile);
                    setAttribute("name", "ZalneLixSEOUPJpeg", node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", "*.jpg", node, configFile);
                }
            }

            // Rewinding and cutting the length to zero before saving means a shorter document
            // leaves no bytes of the old content at the end of the file.
            objFileStream.Seek(0, SeekOrigin.Begin);
            objFileStream.SetLength(0);
            configFile.Save(objFileStream);
            objFileStream.Close();
            objFileStream.Dispose();

            configFile = null;
        }

        /// <summary>
        /// Removes the nodes that SaveConfig adds, skipping each one that is not found, so a call
        /// on a file without them only rewrites it.
        /// </summary>
        public void RemoveConfig()
        {
            //OpenWebConfiguration to force reload 
            WebConfigurationManager.OpenWebConfiguration("~");

            String filePath = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument configFile = new XmlDocument();
            FileStream objFileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            configFile.Load(objFileStream);

            //ConfigSections
            XmlNode nodeConfigSections = configFile.SelectSingleNode("//configuration/configSections");
            if (nodeConfigSections != null)
            {
                // Only the first section with this name is removed; any duplicates stay.
                XmlNode nodeCombineAndMinify = nodeConfigSections.SelectSingleNode("section[@name='combineAndMinify']");
                if (nodeCombineAndMinify != null)
                {
                    nodeConfigSections.RemoveChild(nodeCombineAndMinify);
                }
            }

            //some combine and minify specific configurations
            XmlNode nodeConfiguration = configFile.SelectSingleNode("//configuration");
            if (nodeConfiguration != null)
            {
                XmlNode nodeCombineAndMinifyConfiguration = nodeConfiguration.SelectSingleNode("combineAndMinify");
                if (nodeCombineAndMinifyConfiguration != null)
                {
                    nodeConfiguration.RemoveChild(nodeCombineAndMinifyConfiguration);
                }
            }

            //HttpHandlers
            XmlNode nodeHttpHandlers = configFile.SelectSingleNode("//configuration/system.web/httpHandlers");
            if (nodeHttpHandlers != null)
            {
                // Unlike the named lookups, every add element carrying the handler type is
                // matched, which covers all five extensions in a single query.
                var httpHandlers = nodeHttpHandlers.SelectNodes("add[@type='ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider']");
                // The matches are copied into a list first, so removing children during the loop
                // cannot disturb the enumeration of the XPath result.
                foreach (XmlNode node in httpHandlers.Cast<XmlNode>().ToList())
                {
                    nodeHttpHandlers.RemoveChild(node);
                }
            }

            //webServer HttpHandlers
            XmlNode nodeWebServerHandlers = configFile.SelectSingleNode("//configuration/system.webServer/handlers");
            if (nodeWebServerHandlers != null)
            {
                // Each name removes only the first matching entry.
                var node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPJavaScriptHandler']");
                if (node != null)
                {
                    nodeWebServerHandlers.RemoveChild(node);
                }

                node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPCssHandler']");
                if (node != null)
                {
                    nodeWebServerHandlers.RemoveChild(node);
                }

                node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPGif']");
                if (node != null)
                {
                    nodeWebServerHandlers.RemoveChild(node);
                }

                node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPPng']");
                if (node != null)
                {
                    nodeWebServerHandlers.RemoveChild(node);
                }

                node = nodeWebServerHandlers.SelectSingleNode("add[@name='ZalneLixSEOUPJpeg']");
                if (node != null)
                {
                    nodeWebServerHandlers.RemoveChild(node);
                }
            }

            // Truncation before saving matters most here, because removing nodes makes the
            // document shorter than the file on disk.
            objFileStream.Seek(0, SeekOrigin.Begin);
            objFileStream.SetLength(0);
            configFile.Save(objFileStream);
            objFileStream.Close();
            objFileStream.Dispose();

            configFile = null;
        }

        /// <summary>
        /// Changes the value of an existing attribute in place, keeping its position; otherwise it
        /// creates the attribute and appends it after the others.
        /// </summary>
        private static void setAttribute(string name, string value, XmlNode node, XmlDocument configFile)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr == null)
            {
                attr = configFile.CreateAttribute(name);
                node.Attributes.Append(attr);
            }
            attr.Value = value;
        }

        private void removeAttribute(string name, XmlNode node)
        {
            XmlAttribute attr = node.Attributes[name];
            if (attr != null)
            {
                node.Attributes.Remove(attr);
            }
        }
    }
}
