/*
 * Switches one DNN provider section of the site's web.config between this module's provider and
 * DNN's default provider. SaveConfig opens the file read/write, loads it into an XmlDocument,
 * dispatches on providerName, then truncates and rewrites the same stream. Each enableDisable
 * helper finds the matching child of /configuration/dotnetnuke and sets its defaultProvider. It
 * then rewrites name, type and providerPath on the first providers/add element under it. An
 * unrecognised providerName leaves the document unchanged, but the file is still rewritten.
 */
using System.IO;
using System.Xml;
using ZalneLix.UMS_Pro.Tools;

namespace ZalneLix.UMS_Pro.Components.Audit
{
    public class WebConfigController
    {
        /// <summary>
        /// isEnabled true selects the UMSPro provider and false selects DNN's. For example,
        /// ("UMSProRoleProvider", false) sets the roles defaultProvider and the add element's name
        /// to DNNRoleProvider.
        /// </summary>
        public void SaveConfig(bool isEnabled, string providerName)
        {
            string config = Utils.ApplicationMapPath + "\\web.config";
            XmlDocument xmlConfigDocument = new XmlDocument();
            // FileShare.ReadWrite lets other processes keep the file open for reading or writing
            // while it is loaded and rewritten.
            FileStream objFileStream = new FileStream(config, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
            xmlConfigDocument.Load(objFileStream);

            switch (providerName)
            {
                case "UMSProProfileProvider":
                    enableDisableProfilesProvider(xmlConfigDocument, isEnabled);
                    break;
                case "UMSProRoleProvider":
                    enableDisableRoleProvider(xmlConfigDocument, isEnabled);
                    break;
                case "UMSProMembershipProvider":
                    enableDisableMembersProvider(xmlConfigDocument, isEnabled);
                    break;
            }

            // Rewinding and truncating to zero length before saving ensures a shorter document
            // leaves no tail of the old content in the file.
            objFileStream.Seek(0, SeekOrigin.Begin);
            objFileStream.SetLength(0L);
            xmlConfigDocument.Save(objFileStream);
            objFileStream.Close();
            objFileStream.Dispose();
        }

        /// <summary>
        /// Creates the attribute if it is missing and appends it to the node, then sets its value;
        /// an existing value is overwritten.
        /// </summary>
        private static void setAttribute(string name, string value, XmlNode node, XmlDocument configFile)
        {
            var objAttr = node.Attributes[name];

            if (objAttr == null)
            {
                 objAttr = configFile.CreateAttribute(name);
                node.Attributes.Append(objAttr);
            }

            objAttr.Value = value;
        }

        /// <summary>
        /// Removes the named attribute when present and does nothing otherwise.
        /// </summary>
        private void removeAttribute(string name, XmlNode node)
        {
            var objAttr = node.Attributes[name];

            if (objAttr != null)
            {
                node.Attributes.Remove(objAttr);
            }
        }

        /// <summary>
        /// Touches only the "members" child. SelectSingleNode returns the first match, so only the
        /// first providers/add entry is rewritten.
        /// </summary>
        private void enableDisableMembersProvider(XmlDocument configFile, bool isEnabled)
        {
            if (configFile.DocumentElement != null)
            {
                foreach (XmlNode node in configFile.DocumentElement.SelectSingleNode("//configuration/dotnetnuke").ChildNodes)
                {
                    if (node.Name == "members")
                    {
                        setAttribute("defaultProvider", isEnabled ? "UMSProMembershipProvider" : "AspNetMembershipProvider", node, configFile);

                        // The name, type and providerPath below must stay in step with
                        // defaultProvider so the default names an existing add entry.
                        XmlNode providers = configFile.DocumentElement.SelectSingleNode("//configuration/dotnetnuke/members/providers/add");

                        if (providers != null)
                        {
                            setAttribute("name", isEnabled ? "UMSProMembershipProvider" : "AspNetMembershipProvider", providers, configFile);
                            setAttribute("type", isEnabled ? "ZalneLix.UMS_Pro.Components.Audit.UMSProMembershipProvider, ZalneLix.UMS_Pro" : "DotNetNuke.Security.Membership.AspNetMembershipProvider, DotNetNuke",providers, configFile);

                            setAttribute("providerPath", isEnabled ? "~\\Providers\\MembershipProviders\\UMSProMembershipProvider\\" : "~\\Providers\\MembershipProviders\\AspNetMembershipProvider\\", providers, configFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the "roles" child the same way as the members section, using the DNNRoleProvider
        /// defaults when disabling.
        /// </summary>
        private void enableDisableRoleProvider(XmlDocument configFile, bool isEnabled)
        {
            if (configFile.DocumentElement != null)
            {
                foreach (XmlNode node in configFile.DocumentElement.SelectSingleNode("//configuration/dotnetnuke").ChildNodes)
                {
                    if (node.Name == "roles")
                    {
                        setAttribute("defaultProvider", isEnabled ? "UMSProRoleProvider" : "DNNRoleProvider", node, configFile);

                        XmlNode providers = configFile.DocumentElement.SelectSingleNode("//configuration/dotnetnuke/roles/providers/add");

                        if (providers != null)
                        {
                            setAttribute("name", isEnabled ? "UMSProRoleProvider" : "DNNRoleProvider", providers, configFile);
                            setAttribute("type", isEnabled ? "ZalneLix.UMS_Pro.Components.Audit.UMSProRoleProvider, ZalneLix.UMS_Pro" : "DotNetNuke.Security.Roles.DNNRoleProvider, DotNetNuke", providers, configFile);
                            // For the disabled case, providerPath points at the
                            // DNNMembershipProvider folder rather than a role-provider folder.
                            setAttribute("providerPath",isEnabled ? "~\\Providers\\MembershipProviders\\UMSProRoleProvider\\" : "~\\Providers\\MembershipProviders\\DNNMembershipProvider\\", providers, configFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the "profiles" child the same way as the members section, using the
        /// DNNProfileProvider defaults when disabling.
        /// </summary>
        private void enableDisableProfilesProvider(XmlDocument configFile, bool isEnabled)
        {
            if (configFile.DocumentElement != null)
            {
                foreach (XmlNode node in configFile.DocumentElement.SelectSingleNode("//configuration/dotnetnuke").ChildNodes)
                {
                    if (node.Name == "profiles")
                    {
                        setAttribute("defaultProvider", isEnabled ? "UMSProProfileProvider" : "DNNProfileProvider", node, configFile);

                        XmlNode providers = configFile.DocumentElement.SelectSingleNode("//configuration/dotnetnuke/profiles/providers/add");

                        if (providers != null)
                        {
                            setAttribute("name", isEnabled ? "UMSProProfileProvider" : "DNNProfileProvider", providers, configFile);
                            setAttribute("type", isEnabled ? "ZalneLix.UMS_Pro.Components.Audit.UMSProProfileProvider, ZalneLix.UMS_Pro" : "DotNetNuke.Security.Profile.DNNProfileProvider, DotNetNuke", providers, configFile);
                            setAttribute("providerPath", isEnabled ? "~\\Providers\\MembershipProviders\\UMSProProfileProvider\\" : "~\\Providers\\MembershipProviders\\DNNProfileProvider\\", providers, configFile);
                        }
                    }
                }
            }
        }
    }
}
