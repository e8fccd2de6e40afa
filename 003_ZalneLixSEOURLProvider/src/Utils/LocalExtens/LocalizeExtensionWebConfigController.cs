/*
 * Switches web.config between this provider's localization HTTP module and menu navigation
 * providers and the stock DotNetNuke ones, and reports whether the switch is on. SaveConfig loads
 * the file through a read/write stream and edits three areas in memory: the IIS 7 modules list,
 * the classic httpModules list and the navigation provider entries. It then truncates that same
 * stream and writes the whole document back. IsLocalizeExtenEnabled only reads the file, and uses
 * the DNNMenu provider's type attribute as its marker.
 */
using System.IO;
using System.Xml;
using DotNetNuke.Common;

namespace ZalneLix.SEO.URLProvider.Utils.LocalExtens
{
    public class LocalizeExtensionWebConfigController
    {
        /// <summary>
        /// isDNNProvider false adds or updates the module entries and points the menu providers at
        /// this assembly; true removes the module entries and restores the stock provider types. A
        /// section missing from the file is skipped and never created.
        /// </summary>
        public void SaveConfig(bool isDNNProvider)
        {
            string configPath = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument configFile = new XmlDocument();
            // With no resolver, the document is parsed without fetching any external DTDs or
            // entities.
            configFile.XmlResolver = null;
            // FileShare.ReadWrite lets other processes keep the file open in the meantime; this
            // same stream is rewound and reused for the save at the end.
            FileStream fileStream = new FileStream(configPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            configFile.Load(fileStream);

            //IIS 7 webServer
            XmlNode modules = configFile.SelectSingleNode("//configuration/system.webServer/modules");
            if (modules != null)
            {
                // The lookup by name means repeated saves update the existing entry rather than
                // appending a duplicate.
                XmlNode ln1Mod = modules.SelectSingleNode(string.Format("add[@name='{0}']", "SEOLocalizationExtensions"));
                if (!isDNNProvider)
                {
                    if (ln1Mod == null)
                    {
                        ln1Mod = configFile.CreateElement("add");
                        modules.AppendChild(ln1Mod);
                    }

                    // setAttribute overwrites existing values, so an entry left from an earlier
                    // save gets the current type string.
                    setAttribute("name", "SEOLocalizationExtensions", ln1Mod, configFile);
                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.LocalExtens.LocalizeExtensionModule, ZalneLix.SEO.URLProvider", ln1Mod, configFile);
                    // managedHandler limits the module, in IIS integrated mode, to requests served
                    // by managed handlers.
                    setAttribute("preCondition", "managedHandler", ln1Mod, configFile);
                }
                else
                {
                    if (ln1Mod != null)
                    {
                        modules.RemoveChild(ln1Mod);
                    }
                }
            }

            //IIS 6 webServer
            XmlNode httpModules = configFile.SelectSingleNode("//configuration/system.web/httpModules");
            if (httpModules != null)
            {
                XmlNode ln2Mod = httpModules.SelectSingleNode(string.Format("add[@name='{0}']", "SEOLocalizationExtensions"));
                if (!isDNNProvider)
                {
                    if (ln2Mod == null)
                    {
                        ln2Mod = configFile.CreateElement("add");
                        httpModules.AppendChild(ln2Mod);
                    }

                    setAttribute("name", "SEOLocalizationExtensions", ln2Mod, configFile);
                    setAttribute("type", "ZalneLix.SEO.URLProvider.Utils.LocalExtens.LocalizeExtensionModule, ZalneLix.SEO.URLProvider", ln2Mod, configFile);
                }
                else
                {
                    if (ln2Mod != null)
                    {
                        httpModules.RemoveChild(ln2Mod);
                    }
                }
            }

            // Only provider entries that already exist are retargeted; an absent DNNMenu or
            // Solpart entry is not added.
            XmlNode navigationProviders = configFile.SelectSingleNode("//dotnetnuke/navigationControl/providers");
            if (navigationProviders != null)
            {
                XmlNode dnnmenu = navigationProviders.SelectSingleNode(string.Format("add[@name='{0}']", "DNNMenuNavigationProvider"));
                if (dnnmenu != null)
                {
                    string typeAttr = (!isDNNProvider) 
                        ? "ZalneLix.SEO.URLProvider.Utils.LocalExtens.DNNMenuNavigationProvider, ZalneLix.SEO.URLProvider" 
                        : "DotNetNuke.NavigationControl.DNNMenuNavigationProvider, DotNetNuke.DNNMenuNavigationProvider";
                    setAttribute("type", typeAttr, dnnmenu, configFile);
                }

                XmlNode solpartmenu = navigationProviders.SelectSingleNode(string.Format("add[@name='{0}']", "SolpartMenuNavigationProvider"));
                if (solpartmenu != null)
                {
                    string valueAttr = (!isDNNProvider) ? "ZalneLix.SEO.URLProvider.Utils.LocalExtens.SolpartMenuNavigationProvider, ZalneLix.SEO.URLProvider" : "DotNetNuke.NavigationControl.SolpartMenuNavigationProvider, DotNetNuke.SolpartMenuNavigationProvider";
                    setAttribute("type", valueAttr, solpartmenu, configFile);
                }
            }

            // Rewinding and truncating before saving keeps a shorter document from leaving the
            // tail of the old content in the file.
            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.SetLength(0);
            configFile.Save(fileStream);
            fileStream.Close();
            fileStream.Dispose();
            configFile = null;
        }

        /// <summary>
        /// Creates the attribute when the node lacks it, then assigns the value in either case.
        /// </summary>
        private static void setAttribute(string name, string value, XmlNode node, XmlDocument configFile)
        {
            XmlAttribute att = node.Attributes[name];
            if (att == null)
            {
                att = configFile.CreateAttribute(name);
                node.Attributes.Append(att);
            }
            att.Value = value;
        }

        /// <summary>
        /// Returns true only when the DNNMenu provider's type matches this assembly's type string;
        /// the module entries and the Solpart provider are not checked, and a missing section or
        /// entry yields false.
        /// </summary>
        public bool IsLocalizeExtenEnabled()
        {
            string configPath = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument configFile = new XmlDocument();
            configFile.XmlResolver = null;
            FileStream fs = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                bool isLocalizeExtensionEnabled = false;
                configFile.Load(fs);
                XmlNode navigationProviders = configFile.SelectSingleNode("//dotnetnuke/navigationControl/providers");
                if (navigationProviders != null)
                {
                    XmlNode dnnmenu = navigationProviders.SelectSingleNode(string.Format("add[@name='{0}']", "DNNMenuNavigationProvider"));
                    if (dnnmenu != null)
                    {
                        foreach (XmlAttribute att in dnnmenu.Attributes)
                        {
                            // The comparison is exact and case-sensitive, so a type string that
                            // differs in spacing or casing reads as disabled.
                            if (att.Name=="type" && att.Value=="ZalneLix.SEO.URLProvider.Utils.LocalExtens.DNNMenuNavigationProvider, ZalneLix.SEO.URLProvider")
                            {
                                isLocalizeExtensionEnabled=true;
                                break;
                                
                            }
                        }
                    }
                }
                return isLocalizeExtensionEnabled;

            }
            finally
            {
                // Runs even when Load throws on malformed XML, so the read handle is released
                // either way.
                fs.Close();
                fs.Dispose();
                configFile = null;
            }
        }
    }
}
