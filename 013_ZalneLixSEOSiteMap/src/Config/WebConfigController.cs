/*
 * Registers or unregisters the GoogleSiteMapHandler by editing the site's web.config as raw XML.
 * SaveConfig makes sure a single add element with type, verb and path exists under
 * system.web/httpHandlers, and also under system.webServer/handlers with a name. RemoveConfig
 * deletes those elements. Both methods open the file read/write, load it, edit it, then truncate
 * and rewrite the same stream. A section that is absent is left absent, because neither method
 * creates the parent elements.
 */
using System.IO;
using System.Xml;
using DotNetNuke.Common;
using System.Web.Configuration;

namespace ZalneLix.SEO.SiteMap.Config
{
    public class WebConfigController
    {

        public void SaveConfig()
        {
            System.Configuration.Configuration oConfiguration = WebConfigurationManager.OpenWebConfiguration("~");
            string configfile = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities referenced by the
            // file.
            xmlDoc.XmlResolver = null;
            // The same stream is used for reading and for the later write, and FileShare.ReadWrite
            // lets other readers keep the file open meanwhile.
            FileStream fileStream = new FileStream(configfile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            xmlDoc.Load(fileStream);
            XmlNode webHandlerElement = xmlDoc.SelectSingleNode("//configuration/system.web/httpHandlers");
            if (webHandlerElement != null)
            {
                // The existing entry is matched by its type attribute, so calling SaveConfig again
                // updates it in place instead of adding a duplicate.
                XmlNode addNode1 = webHandlerElement.SelectSingleNode("add[@type='ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap']");
                if (addNode1 == null)
                {
                    addNode1 = xmlDoc.CreateElement("add");
                    webHandlerElement.AppendChild(addNode1);
                }
                setAttribute("type", "ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap", addNode1, xmlDoc);
                setAttribute("verb", "*", addNode1, xmlDoc);
                // Requests for ZalneLixGoogleSiteMap.axd with any verb are routed to the handler.
                setAttribute("path", "ZalneLixGoogleSiteMap.axd", addNode1, xmlDoc);
            }
            // The integrated-pipeline section also gets a name attribute, which IIS requires on
            // handlers entries.
            XmlNode webHandlerElementServ = xmlDoc.SelectSingleNode("//configuration/system.webServer/handlers");
            if (webHandlerElementServ != null)
            {
                XmlNode addNode2 = webHandlerElementServ.SelectSingleNode("add[@type='ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap']");
                if (addNode2 == null)
                {
                    addNode2 = xmlDoc.CreateElement("add");
                    webHandlerElementServ.AppendChild(addNode2);
                }
                setAttribute("type", "ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap", addNode2, xmlDoc);
                setAttribute("name", "ZalneLixGoogleSiteMap.Handler", addNode2, xmlDoc);
                setAttribute("verb", "*", addNode2, xmlDoc);
                setAttribute("path", "ZalneLixGoogleSiteMap.axd", addNode2, xmlDoc);
            }
            // Rewinding and truncating before Save is needed because new XML shorter than the old
            // file would otherwise leave trailing old bytes and produce malformed XML.
            fileStream.Seek(0L, SeekOrigin.Begin);
            fileStream.SetLength(0L);
            xmlDoc.Save(fileStream);
            fileStream.Close();
            fileStream.Dispose();
            xmlDoc = null;
        }

        public void RemoveConfig()
        {
            System.Configuration.Configuration oConfiguration = WebConfigurationManager.OpenWebConfiguration("~");
            string configfile = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            FileStream fileStream = new FileStream(configfile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            xmlDoc.Load(fileStream);
            XmlNode webHandlerElement = xmlDoc.SelectSingleNode("//configuration/system.web/httpHandlers");
            if (webHandlerElement != null)
            {
                // SelectSingleNode returns only the first match, so any duplicate entries with the
                // same type remain.
                XmlNode removeNode1 = webHandlerElement.SelectSingleNode("add[@type='ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap']");
                if (removeNode1 != null)
                {
                    webHandlerElement.RemoveChild(removeNode1);
                }
            }
            XmlNode webHandlerElementServ = xmlDoc.SelectSingleNode("//configuration/system.webServer/handlers");
            if (webHandlerElementServ != null)
            {
                XmlNode removeNode2 = webHandlerElementServ.SelectSingleNode("add[@type='ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap']");
                if (removeNode2 != null)
                {
                    webHandlerElementServ.RemoveChild(removeNode2);
                }
            }
            fileStream.Seek(0L, SeekOrigin.Begin);
            fileStream.SetLength(0L);
            xmlDoc.Save(fileStream);
            fileStream.Close();
            fileStream.Dispose();
            xmlDoc = null;
        }

        /// <summary>
        /// Creates the attribute when missing, otherwise overwrites its value, so repeated calls
        /// converge on the given value.
        /// </summary>
        private static void setAttribute(string name, string value, XmlNode node, XmlDocument configFile)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute == null)
            {
                attribute = configFile.CreateAttribute(name);
                node.Attributes.Append(attribute);
            }
            attribute.Value = value;
        }

        private void removeAttribute(string name, XmlNode node)
        {
            XmlAttribute attribute = node.Attributes[name];
            if (attribute != null)
            {
                node.Attributes.Remove(attribute);
            }
        }
    }
}
