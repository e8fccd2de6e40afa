/*
 * Rewrites the site's web.config in place so that the IIS caching profiles, custom response
 * headers and client cache settings under system.webServer match a set of flags. SaveConfig loads
 * the file through one read-write stream and first removes the caching, httpProtocol and
 * staticContent sections. It then rebuilds only the parts whose flags are true and writes the
 * document back over the same stream. Because whole sections are removed first, entries from
 * earlier saves or added by hand are dropped, and a false flag leaves its entry absent. The add
 * helpers create an entry only when no matching one is already present.
 */
using System.IO;
using System.Xml;
using DotNetNuke.Common;


namespace ZalneLix.SEO.URLProvider.Utils.Combine
{
    public class OSWebConfigController 
    {
        public void SaveConfig( bool pJsProfile, bool pCssProfile, bool pHtmProfile, bool pHtmlProfile, bool pIcoProfile, bool pGifProfile, bool pJpgProfile, bool pPngProfile, bool pETagHeader, bool pVaryHeader, bool pClientCache)
        {
            // The config path is the application root folder joined with "web.config" using a
            // Windows path separator.
            string ConfigFullPath = Globals.ApplicationMapPath + "\\web.config";

            XmlDocument configFile = new XmlDocument();
            // One stream is used for both reading and writing, so the document is loaded from and
            // saved to the same open file.
            FileStream configFs = new FileStream(ConfigFullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            configFile.Load(configFs);
            // Removal must come before the change methods, because those methods only ever add
            // entries. Without it, an entry whose flag is now false would survive from an earlier
            // save.
            removeOSConfig(configFile);
            changeCachingProfiles(configFile, pJsProfile, pCssProfile, pHtmProfile, pHtmlProfile, pIcoProfile, pGifProfile, pJpgProfile, pPngProfile);
            changeCustomHeaders(configFile, pETagHeader, pVaryHeader);
            changeStaticContent(configFile, pClientCache);
            // Rewinding and then truncating to zero length before saving means a shorter new
            // document leaves none of the old file's trailing bytes behind.
            configFs.Seek(0, SeekOrigin.Begin);
            configFs.SetLength(0);
            configFile.Save(configFs);
            configFs.Close();
            configFs.Dispose();
            configFile = null;
        }


        /// <summary>
        /// Returns at once when all eight flags are false, so after SaveConfig there is no caching
        /// section at all. Otherwise it creates caching/profiles under system.webServer when
        /// caching is missing. Nothing is added when system.webServer itself is absent.
        /// </summary>
        private void changeCachingProfiles(XmlDocument configFile, bool pJsProfile, bool pCssProfile, bool pHtmProfile, bool pHtmlProfile, bool pIcoProfile, bool pGifProfile, bool pJpgProfile, bool pPngProfile)
        {
            if (!pJsProfile & !pCssProfile & !pHtmProfile & !pHtmlProfile & !pIcoProfile & !pGifProfile & !pJpgProfile & !pPngProfile)
                return;

            // If a caching element exists but has no profiles child, it is not repaired, the
            // lookup below returns null and no profile is added.
            XmlNode caching = configFile.SelectSingleNode("//configuration/system.webServer/caching");
            if (caching == null)
            {
                XmlNode webServer = configFile.SelectSingleNode("//configuration/system.webServer");
                if (webServer != null)
                {
                    caching = configFile.CreateElement("caching");
                    webServer.AppendChild(caching);
                    XmlElement nodeToAppend = configFile.CreateElement("profiles");
                    caching.AppendChild(nodeToAppend);
                }
            }

            // The profiles node is looked up again rather than reusing the element created above,
            // so a freshly created section and an existing one go through the same path.
            XmlNode profiles = configFile.SelectSingleNode("//configuration/system.webServer/caching/profiles");
            if (profiles != null)
            {
                addCachingProfilesExtension(pJsProfile, configFile, profiles, ".js");
                addCachingProfilesExtension(pCssProfile, configFile, profiles, ".css");
                addCachingProfilesExtension(pHtmProfile, configFile, profiles, ".htm");
                addCachingProfilesExtension(pHtmlProfile, configFile, profiles, ".html");
                addCachingProfilesExtension(pIcoProfile, configFile, profiles, ".ico");
                addCachingProfilesExtension(pGifProfile, configFile, profiles, ".gif");
                addCachingProfilesExtension(pJpgProfile, configFile, profiles, ".jpg");
                addCachingProfilesExtension(pPngProfile, configFile, profiles, ".png");
            }
        }

        /// <summary>
        /// Adds one profile for an extension when its flag is true and no add element with that
        /// exact extension text exists yet. For example, ".js" produces an add element with
        /// extension=".js", policy="CacheUntilChange" and kernelCachePolicy="CacheUntilChange".
        /// </summary>
        private void addCachingProfilesExtension(bool add, XmlDocument configFile, XmlNode profiles, string pExtension)
        {
            if (!add)
                return;
            XmlNode profileAdd = profiles.SelectSingleNode("add[@extension='" + pExtension + "']");
            if (profileAdd == null)
            {
                profileAdd = configFile.CreateElement("add");
                profiles.AppendChild(profileAdd);
                setAttribute("extension", pExtension, profileAdd, configFile);
                setAttribute("policy", "CacheUntilChange", profileAdd, configFile);
                setAttribute("kernelCachePolicy", "CacheUntilChange", profileAdd, configFile);
            }
        }

        /// <summary>
        /// Builds httpProtocol/customHeaders the same way caching profiles are built. It returns
        /// early when neither header flag is set and adds nothing when system.webServer is missing.
        /// </summary>
        private void changeCustomHeaders(XmlDocument configFile, bool pETagHeader, bool pVaryHeader)
        {
            if (!pVaryHeader & !pETagHeader)
                return;

            XmlNode httpProtocol = configFile.SelectSingleNode("//configuration/system.webServer/httpProtocol");
            if (httpProtocol == null)
            {
                XmlNode webServer = configFile.SelectSingleNode("//configuration/system.webServer");
                if (webServer != null)
                {
                    httpProtocol = configFile.CreateElement("httpProtocol");
                    webServer.AppendChild(httpProtocol);
                    XmlElement nodeToAppend = configFile.CreateElement("customHeaders");
                    httpProtocol.AppendChild(nodeToAppend);
                }
            }

            XmlNode headers = configFile.SelectSingleNode("//configuration/system.webServer/httpProtocol/customHeaders");
            if (headers != null)
            {
                // The ETag header value written here is two double-quote characters. Vary is set
                // to Accept-Encoding.
                addcustomHeader(pETagHeader, configFile, headers, "ETag", "\"\"");
                addcustomHeader(pVaryHeader, configFile, headers, "Vary", "Accept-Encoding");
            }
        }

        /// <summary>
        /// Adds a name/value header entry only when the flag is true and no add element with that
        /// name is present, so repeated calls never create duplicates.
        /// </summary>
        private void addcustomHeader(bool add, XmlDocument configFile, XmlNode headers, string pHeaderName, string pHeaderValue)
        {
            if (!add)
                return;
            XmlNode header = headers.SelectSingleNode("add[@name='" + pHeaderName + "']");
            if (header == null)
            {
                header = configFile.CreateElement("add");
                headers.AppendChild(header);
                setAttribute("name", pHeaderName, header, configFile);
                setAttribute("value", pHeaderValue, header, configFile);
            }
        }

        /// <summary>
        /// The clientCache element is created only together with a new staticContent element. If
        /// staticContent already exists, it is left as it is and no clientCache is added.
        /// </summary>
        private void changeStaticContent(XmlDocument configFile, bool pClientCache)
        {
            if (!pClientCache)
                return;

            XmlNode staticContent = configFile.SelectSingleNode("//configuration/system.webServer/staticContent");
            if (staticContent == null)
            {
                XmlNode webServer = configFile.SelectSingleNode("//configuration/system.webServer");
                if (webServer != null)
                {
                    staticContent = configFile.CreateElement("staticContent");
                    webServer.AppendChild(staticContent);
                    XmlNode clientCache = configFile.CreateElement("clientCache");
                    staticContent.AppendChild(clientCache);
                    setAttribute("cacheControlMode", "UseMaxAge", clientCache, configFile);
                    // "14.00:00:00" is in TimeSpan text form (days.hours:minutes:seconds), which
                    // gives a maximum age of 14 days.
                    setAttribute("cacheControlMaxAge", "14.00:00:00", clientCache, configFile);
                }
            }

        }


        /// <summary>
        /// All three lookups are under system.webServer, so when that element is missing they
        /// return null and RemoveChild is never reached with a null webServer.
        /// </summary>
        private void removeOSConfig(XmlDocument configFile)
        {
            XmlNode webServer = configFile.SelectSingleNode("//configuration/system.webServer");

            XmlNode staticContent = configFile.SelectSingleNode("//configuration/system.webServer/staticContent");
            if (staticContent != null)
                webServer.RemoveChild(staticContent);

            XmlNode httpProtocol = configFile.SelectSingleNode("//configuration/system.webServer/httpProtocol");
            if (httpProtocol != null)
                webServer.RemoveChild(httpProtocol);

            XmlNode caching = configFile.SelectSingleNode("//configuration/system.webServer/caching");
            if (caching != null)
                webServer.RemoveChild(caching);
        }



        /// <summary>
        /// Reuses the node's existing attribute of that name or creates and appends a new one. In
        /// both cases the value is overwritten, so calling it twice leaves one attribute holding
        /// the last value.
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
        /// <summary>
        /// Removes the named attribute when it is present and does nothing when it is absent.
        /// </summary>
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
