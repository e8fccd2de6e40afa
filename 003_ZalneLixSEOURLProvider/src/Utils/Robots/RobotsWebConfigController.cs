using System;
using System.IO;
using System.Linq;
using System.Xml;

using DotNetNuke.Common;

using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.Utils.Robots
{
    /// <summary>
    /// Adds and removes the robots.txt handler (RobotsHandler) in the site's web.config, in
    /// system.web/httpHandlers and system.webServer/handlers, by editing the XML directly.
    /// </summary>
    public class RobotsWebConfigController
    {
        private const string _handlerName = "ZalneLixSEOUPRobotsHandler";
        private const string _handlerPath = "robots.txt";

        /// <summary>
        /// Registers the handler for robots.txt; an entry that is already there is updated, so
        /// repeated saves never add a second one.
        /// </summary>
        public void SaveConfig()
        {
            string filePath = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument configFile = new XmlDocument();
            configFile.XmlResolver = null;
            FileStream objFileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                configFile.Load(objFileStream);

                //HttpHandlers
                XmlNode nodeHttpHandlers = configFile.SelectSingleNode("//configuration/system.web/httpHandlers");
                XmlNode nodeSystemWeb = configFile.SelectSingleNode("//configuration/system.web");
                // Mono's configuration API leaves the node out when it saves web.config (as switching
                // the provider does) once the node has been read through it: it is made anew.
                if (nodeHttpHandlers == null && nodeSystemWeb != null)
                {
                    nodeHttpHandlers = nodeSystemWeb.AppendChild(configFile.CreateElement("httpHandlers"));
                }
                if (nodeHttpHandlers != null)
                {
                    XmlNode node = nodeHttpHandlers.SelectSingleNode("add[@type='" + Consts._c_ZALNELIX_ROBOTS_HANDLER + "']");
                    if (node == null)
                    {
                        node = configFile.CreateElement("add");
                        // The first matching entry wins, so robots.txt goes before any wildcard
                        // handler.
                        insertFirst(nodeHttpHandlers, node);
                    }
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", _handlerPath, node, configFile);
                    setAttribute("type", Consts._c_ZALNELIX_ROBOTS_HANDLER, node, configFile);
                }

                //webServer HttpHandlers
                XmlNode nodeWebServerHandlers = configFile.SelectSingleNode("//configuration/system.webServer/handlers");
                if (nodeWebServerHandlers != null)
                {
                    XmlNode node = nodeWebServerHandlers.SelectSingleNode("add[@name='" + _handlerName + "']");
                    if (node == null)
                    {
                        node = configFile.CreateElement("add");
                        insertFirst(nodeWebServerHandlers, node);
                    }
                    setAttribute("name", _handlerName, node, configFile);
                    setAttribute("verb", "*", node, configFile);
                    setAttribute("path", _handlerPath, node, configFile);
                    setAttribute("type", Consts._c_ZALNELIX_ROBOTS_HANDLER, node, configFile);
                }

                // Rewind and truncate, so a shorter document leaves no bytes of the old file.
                objFileStream.Seek(0, SeekOrigin.Begin);
                objFileStream.SetLength(0);
                configFile.Save(objFileStream);
            }
            finally
            {
                objFileStream.Close();
                objFileStream.Dispose();
                configFile = null;
            }
        }

        /// <summary>
        /// Undoes SaveConfig: every entry of the handler is removed from both sections.
        /// </summary>
        public void RemoveConfig()
        {
            string filePath = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument configFile = new XmlDocument();
            configFile.XmlResolver = null;
            FileStream objFileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                configFile.Load(objFileStream);

                //HttpHandlers
                XmlNode nodeHttpHandlers = configFile.SelectSingleNode("//configuration/system.web/httpHandlers");
                if (nodeHttpHandlers != null)
                {
                    XmlNodeList nodes = nodeHttpHandlers.SelectNodes("add[@type='" + Consts._c_ZALNELIX_ROBOTS_HANDLER + "']");
                    foreach (XmlNode node in nodes.Cast<XmlNode>().ToList())
                    {
                        nodeHttpHandlers.RemoveChild(node);
                    }
                }

                //webServer HttpHandlers
                XmlNode nodeWebServerHandlers = configFile.SelectSingleNode("//configuration/system.webServer/handlers");
                if (nodeWebServerHandlers != null)
                {
                    XmlNodeList nodes = nodeWebServerHandlers.SelectNodes("add[@name='" + _handlerName + "' or @type='" + Consts._c_ZALNELIX_ROBOTS_HANDLER + "']");
                    foreach (XmlNode node in nodes.Cast<XmlNode>().ToList())
                    {
                        nodeWebServerHandlers.RemoveChild(node);
                    }
                }

                objFileStream.Seek(0, SeekOrigin.Begin);
                objFileStream.SetLength(0);
                configFile.Save(objFileStream);
            }
            finally
            {
                objFileStream.Close();
                objFileStream.Dispose();
                configFile = null;
            }
        }

        /// <summary>
        /// Puts the entry at the top of the list, but after a clear element, which would
        /// otherwise drop it.
        /// </summary>
        private static void insertFirst(XmlNode parent, XmlNode node)
        {
            XmlNodeList clears = parent.SelectNodes("clear");
            if (clears.Count > 0)
            {
                parent.InsertAfter(node, clears[clears.Count - 1]);
            }
            else
            {
                parent.PrependChild(node);
            }
        }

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
    }
}
