/*
 * Stores email subject and body templates as XML .tpl files, kept in one folder per template kind
 * and portal, and fills their placeholder tokens for a given user. LoadTemplate and SaveTemplate
 * build the same path (kind folder + "/" + portal id + "/" + name + ".tpl") and resolve it through
 * HttpContext.Current, so they only work inside a web request. LoadAllTemplates lists the template
 * names found in that folder, and ProcessTemplate replaces tokens in any template text it is
 * given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Serialization;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// XmlSerializer writes the two public fields as elements named by their XmlElement attributes.
    /// If a stored file lacks an element, that field keeps its "" initializer.
    /// </summary>
    [Serializable()]
    public class EmailTemplate
    {
        [XmlElement("EmailSubject")]
        public string _emailSubject = "";
        [XmlElement("EmailContent ")]
        public string _emailContent = "";

        /// <summary>
        /// Returns a new template with both fields "" when the file does not exist, so a caller
        /// cannot tell a missing file from an empty one. Example: SendEmail with portal 0 and name
        /// "Welcome" resolves to the Email template folder + "/0/Welcome.tpl".
        /// </summary>
        public static EmailTemplate LoadTemplate(string fileName, int portalID, TemplateType type)
        {
            string TemplateFilePath = System.Web.HttpContext.Current.Server.MapPath(EmailTemplate.GetTemplatesPath(type) + "/" + portalID.ToString() + "/" + fileName + ".tpl");
            if (System.IO.File.Exists(TemplateFilePath) == true)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(EmailTemplate));
                System.IO.Stream OpenFileStream = System.IO.File.OpenRead(TemplateFilePath);
                EmailTemplate template = (EmailTemplate)serializer.Deserialize(OpenFileStream);
                OpenFileStream.Close();
                return template;
            }
            else
            {
                return new EmailTemplate();
            }
        }


        public void SaveTemplate(string fileName, int portalID, TemplateType type)
        {
            // Path.GetFileName drops any directory part of fileName, so "sub\x" is saved as
            // "x.tpl" directly in the portal folder.
            string TemplateFilePath = System.Web.HttpContext.Current.Server.MapPath(EmailTemplate.GetTemplatesPath(type) + "/" + portalID.ToString() + "/" + Path.GetFileName(fileName) + ".tpl");

            // The old file is deleted first and the portal folder is created if missing, so the
            // first save for a portal succeeds and File.Create always writes to a fresh file.
            if (System.IO.File.Exists(TemplateFilePath) == true)
            {
                System.IO.File.Delete(TemplateFilePath);
            }

            if (!Directory.Exists(Path.GetDirectoryName(TemplateFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(TemplateFilePath));
            }

            System.IO.Stream writer = System.IO.File.Create(TemplateFilePath);
            XmlSerializer serializer = new XmlSerializer(typeof(EmailTemplate));
            serializer.Serialize(writer, this);
            writer.Close();
        }

        /// <summary>
        /// Returns the name, without extension, of every file in this kind's portal folder,
        /// whatever that extension is. Returns an empty list when the folder does not exist.
        /// </summary>
        public static List<string> LoadAllTemplates(int portalID, TemplateType type)
        {
            List<string> templates = new List<string>();

            string TemplateFolderPath = System.Web.HttpContext.Current.Server.MapPath(EmailTemplate.GetTemplatesPath(type) + "/" + portalID.ToString() + "/");
            if (!Directory.Exists(TemplateFolderPath))
                return templates;

            List<string> TemplateFilesPath = Directory.GetFiles(TemplateFolderPath).ToList();
            foreach (string templateFilePath in TemplateFilesPath)
            {
                // Splitting on the backslash and then dropping the extension gives "Welcome" for
                // "...\0\Welcome.tpl".
                string templateName = Path.GetFileNameWithoutExtension(templateFilePath.Split('\\').Last());
                templates.Add(templateName);
            }
            return templates;
        }

        /// <summary>
        /// Maps a kind to its folder constant. An enum value outside the four known ones yields "",
        /// so the built path then starts at "/" + portal id.
        /// </summary>
        public static string GetTemplatesPath(TemplateType type)
        {
            string templatePath = string.Empty;
            switch (type)
            {
                case TemplateType.SendEmail: templatePath = Consts._path_Templates_Email; break;
                case TemplateType.SendAccountInfo: templatePath = Consts._path_Templates_AccountInfo; break;
                case TemplateType.ImportEmail: templatePath = Consts._path_Templates_ImportEmail; break;
                case TemplateType.PasswordReset: templatePath = Consts._path_Templates_PasswordReset; break;
            }
            return templatePath;
        }



        /// <summary>
        /// Replaces bracketed tokens in content with portal, user, profile and role data, working
        /// in a fixed order, and returns the result. Replacement is case-sensitive and exact, so
        /// "[portalname]" is left as written. Tokens whose value cannot be read (password,
        /// last-modified date, reset token) become "", but a failure while building the password
        /// reminder URL is rethrown to the caller.
        /// </summary>
        public static string ProcessTemplate(UserInfo user, int portalID, string content)
        {
            var mPortal = new PortalController();
            var mRole = new RoleController();

            // Portal tokens come from portalID, while the profile definitions below are read for
            // user.PortalID; the two arrive as separate inputs.
            var modulePortal = mPortal.GetPortal(portalID);
            content = content.Replace("[PortalName]", modulePortal.PortalName);
            content = content.Replace("[PortalDescription]", modulePortal.Description);
            content = content.Replace("[PortalEmail]", modulePortal.Email);

            content = content.Replace("[UserID]", user.UserID.ToString());
            content = content.Replace("[UserName]", user.Username);
            content = content.Replace("[DisplayName]", user.DisplayName);
            content = content.Replace("[Email]", user.Email);
            try
            {
                // If the password cannot be retrieved, the token is cleared rather than left in
                // the text.
                content = content.Replace("[Password]", UserController.GetPassword(ref user, user.Membership.PasswordAnswer));
            }
            catch (Exception)
            {
                content = content.Replace("[Password]", string.Empty);
            }
            content = content.Replace("[CreateDate]", user.Membership.CreatedDate.ToShortDateString());
            content = content.Replace("[LastLoginDate]", user.Membership.LastLoginDate.ToShortDateString());
            try
            {
                content = content.Replace("[LastModifiedOnDate]", Tools.Utils.GetLastModifiedDate(user.UserID).ToShortDateString());
            }
            catch (Exception)
            {
                content = content.Replace("[LastModifiedOnDate]", string.Empty);
            }

            try
            {
                content = content.Replace("[LastModifiedOnDate]", Tools.Utils.GetLastModifiedDate(user.UserID).ToShortDateString());
            }
            catch (Exception)
            {
                content = content.Replace("[LastModifiedOnDate]", string.Empty);
            }

            // Every profile property defined for the user's portal acts as a token named after it,
            // so "[City]" becomes this user's City value.
            var ColProperties = ProfileController.GetPropertyDefinitionsByPortal(user.PortalID, false, false);
            foreach (ProfilePropertyDefinition property in ColProperties)
            {
                content = content.Replace("[" + property.PropertyName + "]", user.Profile.GetPropertyValue(property.PropertyName));
            }

            // Role tokens are processed only when "[UR" appears. Each role the user holds yields
            // four tokens keyed by the role's exact name; e.g. "[URExpiryDate_Subscribers]"
            // becomes the short date plus short time, or "never" when the date is Null.NullDate.
            // Tokens naming roles the user does not hold stay in the text unchanged.
            if (content.Contains("[UR"))
            {
                var userRoles = mRole.GetUserRoles(user, true);
                foreach (UserRoleInfo userRole in userRoles)
                {
                    RoleInfo role = mRole.GetRoleById(userRole.PortalID, userRole.RoleID);
                    if (role != null)
                    {
                        content = content.Replace("[URName_" + role.RoleName + "]", role.RoleName);
                        content = content.Replace("[URDescription_" + role.RoleName + "]", role.Description);
                        if (userRole.EffectiveDate != Null.NullDate)
                        {
                            content = content.Replace("[UREffectiveDate_" + role.RoleName + "]", $"{userRole.EffectiveDate.ToShortDateString()} {userRole.EffectiveDate.ToShortTimeString()}");
                        }
                        else
                        {
                            content = content.Replace("[UREffectiveDate_" + role.RoleName + "]", "never");
                        }

                        if (userRole.ExpiryDate != Null.NullDate)
                        {
                            content = content.Replace("[URExpiryDate_" + role.RoleName + "]", $"{userRole.ExpiryDate.ToShortDateString()} {userRole.ExpiryDate.ToShortTimeString()}");
                        }
                        else
                        {
                            content = content.Replace("[URExpiryDate_" + role.RoleName + "]", "never");
                        }
                    }


                }
            }

            // The URL starts as the primary portal alias with http added. When the portal has a
            // registration tab (RegisterTabId above Null.NullInteger), that tab's navigate URL is
            // used instead. With no primary alias, the token is left in place.
            if (content.ToLower().Contains("[portal:passwordreminderurl]"))
            {
                try
                {
                    // SingleOrDefault throws if more than one alias is marked primary, and that
                    // exception reaches the caller through the rethrow below.
                    var portalAlias = Tools.Utils.PortalAliasController.GetPortalAliasesByPortalId(portalID).SingleOrDefault(x => x.IsPrimary);
                    if (portalAlias != null)
                    {
                        string sUrl = Globals.AddHTTP(portalAlias.HttpAlias);
                        if (modulePortal.RegisterTabId > Null.NullInteger)
                        {
                            sUrl = Tools.Utils.NavigationManager.NavigateURL(modulePortal.RegisterTabId);
                        }

                        content = content.Replace("[Portal:PASSWORDREMINDERURL]", sUrl);
                    }
                }
                catch (Exception)
                {
                    content = content.Replace("[Portal:PASSWORDREMINDERURL]", string.Empty);
                    throw;
                }
            }
            // If the reset token cannot be read or formatted, its token is replaced with "".
            try
            {
                content = content.Replace("[Membership:PasswordResetToken]"
                    , user.PasswordResetToken.ToString());
            }
            catch (Exception)
            {
                content = content.Replace("[Membership:PasswordResetToken]", string.Empty);
            }

            return content;
        }

        /// <summary>
        /// Numbered from 1; a value picks its folder only through GetTemplatesPath.
        /// </summary>
        public enum TemplateType
        {
            SendEmail = 1,
            SendAccountInfo = 2,
            ImportEmail = 3,
            PasswordReset = 4
        }
    }
}
