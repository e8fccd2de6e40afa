/*
 * Switches the site's web.config between the UMS membership, role and profile providers and the
 * stock DotNetNuke ones. SaveConfig opens the file once for reading and writing and loads it into
 * an XmlDocument. It runs the three section editors on that same in-memory document, then
 * truncates the stream and writes the document back over the old content. Each editor finds
 * configuration/dotnetnuke, picks its matching child section, sets defaultProvider, and rewrites
 * name, type and providerPath on that section's first providers/add entry. The editors share only
 * the in-memory document, so their order does not matter, but all three must run before the save.
 */
using System.IO;
using System.Xml;
using DotNetNuke.Common;
namespace ZalneLix.UMS.Audit
{
    public class WebConfigController
    {
        #region Config Save/Enable/Disable

        public void SaveConfig(bool isEnabled)
        {
            // The target is the web.config at the application's physical root, as reported by
            // Globals.ApplicationMapPath.
            string filePath = Globals.ApplicationMapPath + "\\web.config";
            var configFile = new XmlDocument();
            // A single read-write handle is used to load the file and later to overwrite it.
            // FileShare.ReadWrite lets other handles keep the file open while this one is held.
            var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            configFile.Load(fileStream);

            // The three editors change the in-memory document only; nothing reaches disk until the
            // Save below.
            enableDisableMembersProvider(configFile, isEnabled);
            enableDisableRoleProvider(configFile, isEnabled);
            enableDisableProfilesProvider(configFile, isEnabled);

            // Load leaves the stream positioned at the end, so it must be rewound before writing.
            fileStream.Seek(0, SeekOrigin.Begin);
            // Truncating first stops a shorter new document from leaving stale bytes behind. For
            // example, if the old file was 10,000 bytes and the new XML is 9,950, the last 50 old
            // bytes would otherwise remain after the closing tag.
            fileStream.SetLength(0);
            configFile.Save(fileStream);
            fileStream.Close();
            fileStream.Dispose();
        }

        /// <summary>
        /// Gets the named attribute on the node, or creates it through the owning document and
        /// appends it when absent. It then assigns the value, so it both adds and overwrites.
        /// </summary>
        private static void setAttribute(string name, string value, XmlNode node, XmlDocument configFile)
        {
            XmlAttribute nodeAttribute = node.Attributes[name];
            if (nodeAttribute == null)
            {
                nodeAttribute = configFile.CreateAttribute(name);
                node.Attributes.Append(nodeAttribute);
            }

            nodeAttribute.Value = value;
        }

        /// <summary>
        /// Removes the named attribute when present and does nothing when the node lacks it.
        /// </summary>
        private void removeAttribute(string name, XmlNode node)
        {
            XmlAttribute nodeAttribute = node.Attributes[name];
            if (nodeAttribute != null)
            {
                node.Attributes.Remove(nodeAttribute);
            }
        }

        /// <summary>
        /// With isEnabled true, points the members section at UMSMembershipProvider; with false,
        /// restores AspNetMembershipProvider. Nothing happens when the document has no root
        /// element.
        /// </summary>
        private void enableDisableMembersProvider(XmlDocument configFile, bool isEnabled)
        {
            if (configFile.DocumentElement != null)
            {
                // The leading // searches the whole document for a configuration element that has
                // a dotnetnuke child, and takes the first match.
                XmlNode dotnetnuke = configFile.DocumentElement.SelectSingleNode("//configuration/dotnetnuke");
                foreach (XmlNode sectionNode in dotnetnuke.ChildNodes)
                {
                    //Enable UMS membership provider
                    if (sectionNode.Name == "members")
                    {
                        // defaultProvider must name the same provider written into the add entry's
                        // name attribute below, or the section would point at an entry that does
                        // not exist.
                        setAttribute("defaultProvider",
                                     isEnabled ? "UMSMembershipProvider" : "AspNetMembershipProvider", sectionNode,
                                     configFile);
                        // This query starts from the document root rather than from sectionNode
                        // and returns only the first add element. Any other provider entries are
                        // left untouched, and the existing entry is rewritten in place instead of
                        // a new one being added.
                        XmlNode providerNode = configFile.DocumentElement.SelectSingleNode(
                            "//configuration/dotnetnuke/members/providers/add");
                        if (providerNode != null)
                        {
                            setAttribute("name", isEnabled ? "UMSMembershipProvider" : "AspNetMembershipProvider",
                                         providerNode, configFile);
                            // The type value is an assembly-qualified name in the form "Type,
                            // Assembly".
                            setAttribute("type",
                                         isEnabled
                                             ? "ZalneLix.UMS.Audit.UMSMembershipProvider, ZalneLix.UMS"
                                             : "DotNetNuke.Security.Membership.AspNetMembershipProvider, DotNetNuke",
                                         providerNode, configFile);
                            setAttribute("providerPath",
                                         isEnabled
                                             ? "~\\Providers\\MembershipProviders\\UMSMembershipProvider\\"
                                             : "~\\Providers\\MembershipProviders\\AspNetMembershipProvider\\",
                                         providerNode, configFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as the members editor, applied to the roles section. It toggles between
        /// UMSRoleProvider and DNNRoleProvider.
        /// </summary>
        private void enableDisableRoleProvider(XmlDocument configFile, bool isEnabled)
        {
            if (configFile.DocumentElement != null)
            {


                XmlNode dotnetnuke = configFile.DocumentElement.SelectSingleNode("//configuration/dotnetnuke");
                foreach (XmlNode sectionNode in dotnetnuke.ChildNodes)
                {
                    //Enable UMS role provider
                    if (sectionNode.Name == "roles")
                    {
                        setAttribute("defaultProvider", isEnabled ? "UMSRoleProvider" : "DNNRoleProvider",
                                     sectionNode, configFile);
                        XmlNode providerNode = configFile.DocumentElement.SelectSingleNode(
                            "//configuration/dotnetnuke/roles/providers/add");
                        if (providerNode != null)
                        {
                            setAttribute("name", isEnabled ? "UMSRoleProvider" : "DNNRoleProvider", providerNode,
                                         configFile);
                            setAttribute("type",
                                         isEnabled
                                             ? "ZalneLix.UMS.Audit.UMSRoleProvider, ZalneLix.UMS"
                                             : "DotNetNuke.Security.Roles.DNNRoleProvider, DotNetNuke",
                                         providerNode, configFile);
                            // In both branches the providerPath sits under the MembershipProviders
                            // folder.
                            setAttribute("providerPath",
                                         isEnabled
                                             ? "~\\Providers\\MembershipProviders\\UMSRoleProvider\\"
                                             : "~\\Providers\\MembershipProviders\\DNNMembershipProvider\\",
                                         providerNode, configFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern applied to the profiles section. It toggles between UMSProfileProvider and
        /// DNNProfileProvider and rewrites only the first profiles/providers/add entry.
        /// </summary>
        private void enableDisableProfilesProvider(XmlDocument configFile, bool isEnabled)
        {
            if (configFile.DocumentElement != null)
            {


                XmlNode dotnetnuke = configFile.DocumentElement.SelectSingleNode("//configuration/dotnetnuke");
                foreach (XmlNode sectionNode in dotnetnuke.ChildNodes)
                {
                    //Enable UMS profile provider
                    if (sectionNode.Name == "profiles")
                    {
                        setAttribute("defaultProvider", isEnabled ? "UMSProfileProvider" : "DNNProfileProvider",
                                     sectionNode, configFile);
                        XmlNode providerNode = configFile.DocumentElement.SelectSingleNode(
                            "//configuration/dotnetnuke/profiles/providers/add");
                        if (providerNode != null)
                        {
                            setAttribute("name", isEnabled ? "UMSProfileProvider" : "DNNProfileProvider", providerNode,
                                         configFile);
                            setAttribute("type",
                                         isEnabled
                                             ? "ZalneLix.UMS.Audit.UMSProfileProvider, ZalneLix.UMS"
                                             : "DotNetNuke.Security.Profile.DNNProfileProvider, DotNetNuke",
                                         providerNode, configFile);
                            setAttribute("providerPath",
                                         isEnabled
                                             ? "~\\Providers\\MembershipProviders\\UMSProfileProvider\\"
                                             : "~\\Providers\\MembershipProviders\\DNNProfileProvider\\",
                                         providerNode, configFile);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
