/*
 * Stores an email subject and body as XML files kept per portal and per template type. It also
 * expands bracketed tokens in any text with portal, user, profile and role values. LoadTemplate
 * and SaveTemplate build the same path from GetTemplatesPath, the portal ID and the file name, so
 * a template saved with three arguments is found by loading with the same three. ProcessTemplate
 * does not touch the files: it applies plain, case-sensitive string replacements in a fixed order
 * and leaves tokens with no matching data in the text.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using System.Collections;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Modules;

using ZalneLix.UMS.DAL;

namespace ZalneLix.UMS.Tools
{
    /// <summary>
    /// XmlSerializer writes and reads the two public fields; the implicit parameterless constructor
    /// is what it uses to create instances.
    /// </summary>
    [Serializable()]
    public class EmailTemplate
    {
        /// <summary>
        /// Each value selects the base folder returned by GetTemplatesPath, so each type keeps its
        /// templates apart.
        /// </summary>
        public enum TemplateType
        {
            SendEmail = 1,
            SendAccountInfo = 2,
            ImportEmail = 3,
            PasswordReset = 4
        }

        /// <summary>
        /// Both fields default to empty strings, so a template created because no file exists has
        /// empty subject and content rather than nulls.
        /// </summary>
        [XmlElement("EmailSubject")]
        public string _emailSubject = "";

        [XmlElement("EmailContent ")]
        public string _emailContent = "";

        /// <summary>
        /// Example: SendEmail, portal 3 and file "welcome" map "{email templates
        /// path}/3/welcome.tpl" through MapPath, which needs a current HTTP request. A missing file
        /// gives a new empty template, never null.
        /// </summary>
        public static EmailTemplate LoadTemplate(string fileName, int portalID, TemplateType type)
        {
            string path = HttpContext.Current.Server.MapPath(GetTemplatesPath(type) + "/" + portalID + "/" + fileName + ".tpl");
            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(EmailTemplate));
                Stream stream = File.OpenRead(path);
                EmailTemplate et = (EmailTemplate)(serializer.Deserialize(stream));
                stream.Close();
                return et;
            }
            return new EmailTemplate();
        }

        /// <summary>
        /// Uses the same path rule as LoadTemplate, removes any existing file, creates the portal
        /// folder if needed, then writes this instance as XML.
        /// </summary>
        public void SaveTemplate(string fileName, int portalID, TemplateType type)
        {
            string path = HttpContext.Current.Server.MapPath(GetTemplatesPath(type) + "/" + portalID + "/" + fileName + ".tpl");

            if (File.Exists(path))
            {
                File.Delete(path);
            }
            // The per-portal folder does not exist until the first template for that portal is
            // saved.
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            Stream stream = File.Create(path);
            XmlSerializer serializer = new XmlSerializer(typeof(EmailTemplate));
            serializer.Serialize(stream, this);
            stream.Close();
        }

        /// <summary>
        /// A value outside the four cases leaves the empty string, so the built path then starts
        /// directly with "/{portalID}/".
        /// </summary>
        public static string GetTemplatesPath(TemplateType type)
        {
            string path = String.Empty;
            switch (type)
            {
                case TemplateType.SendEmail:
                    path = Consts._path_Templates_Email;
                    break;
                case TemplateType.SendAccountInfo:
                    path = Consts._path_Templates_AccountInfo;
                    break;
                case TemplateType.ImportEmail:
                    path = Consts._path_Templates_ImportEmail;
                    break;
                case TemplateType.PasswordReset:
                    path = Consts._path_Templates_PasswordReset;
                    break;
                default:
                    break;
            }
            return path;
        }

        /// <summary>
        /// Replaces tokens with string.Replace, so matching is exact and case-sensitive. Example:
        /// with display name "Host", "Hello [Display Name]" becomes "Hello Host".
        /// </summary>
        public static string ProcessTemplate(UserInfo user, int portalID, string content)
        {
            PortalController pc = new PortalController();
            RoleController rc = new RoleController();
            DataProvider pv = DataProvider.Instance();

            // The portal object is read once and supplies all three portal tokens below.
            PortalInfo objPortal = pc.GetPortal(portalID);

            #region "Tokens names"
            //Tokens Names 

            /*
                         
            [PortalName]
            [PortalDescription]
            [PortalEmail]

            [UserID]
            [User Name]
            [Display Name]
            [Email]
            [Password]
            [Create Date]
            [LastLogin Date]
            [LastModifiedOnDate]

            all profile properties names

            [firstname]
            [lastname]
            [unit]
            [city]
            [country]

            all user roles properties
            [URName_{RoleName}]
            [URDescription_{RoleName}]
            [UREffectiveDate_{RoleName}]
            [URExpiryDate_{RoleName}]

            */
            //End Tokens Names 
            #endregion

            #region "Replace Tokens"

            content = content.Replace("[PortalName]", objPortal.PortalName);
            content = content.Replace("[PortalDescription]", objPortal.Description);
            content = content.Replace("[PortalEmail]", objPortal.Email);

            content = content.Replace("[UserID]", user.UserID.ToString());
            content = content.Replace("[User Name]", user.Username);
            content = content.Replace("[Display Name]", user.DisplayName);
            // The email is passed through HtmlUtils.FormatEmail rather than inserted as stored.
            content = content.Replace("[Email]", HtmlUtils.FormatEmail(user.Email));

            // If the password cannot be retrieved and an exception is thrown, the token becomes
            // empty instead of aborting the whole substitution.
            try
            {
                content = content.Replace("[Password]", UserController.GetPassword(ref user, user.Membership.PasswordAnswer));
            }
            catch (Exception)
            {
                content = content.Replace("[Password]", string.Empty);
            }

            // Dates use ToShortDateString, so their format follows the current culture.
            content = content.Replace("[Create Date]", user.Membership.CreatedDate.ToShortDateString());

            content = content.Replace("[LastLogin Date]", user.Membership.LastLoginDate.ToShortDateString());

            // A failed lookup of the last-modified date blanks the token rather than stopping
            // processing.
            try
            {
                content = content.Replace("[LastModifiedOnDate]", pv.GetLastModifiedDate(user.UserID).ToShortDateString());
            }
            catch (Exception)
            {
                content = content.Replace("[LastModifiedOnDate]", string.Empty);
            }

            try
            {
                content = content.Replace("[LastModifiedOnDate]", pv.GetLastModifiedDate(user.UserID).ToShortDateString());
            }
            catch (Exception)
            {
                content = content.Replace("[LastModifiedOnDate]", string.Empty);
            }

            // Each profile property of the user's portal becomes a token of its exact name. For
            // example, a property named City replaces "[City]". These run after the fixed tokens,
            // so a property whose name matches a fixed token finds it already replaced.
            ProfilePropertyDefinitionCollection profileProperties = ProfileController.GetPropertyDefinitionsByPortal(user.PortalID, false, false);
            foreach (ProfilePropertyDefinition property in profileProperties)
            {
                content = content.Replace("[" + property.PropertyName + "]", user.Profile.GetPropertyValue(property.PropertyName));
            }

            // Role data is fetched only when some "[UR" token is present, which avoids the role
            // queries for templates that do not use them.
            if (content.Contains("[UR"))
            {
                ArrayList roleProperties = rc.GetUserRoles(user.PortalID, user.UserID);

                foreach (UserRoleInfo roleProperty in roleProperties)
                {
                    // A role that cannot be found is skipped, so its tokens stay in the text.
                    RoleInfo role = rc.GetRoleById(roleProperty.PortalID, roleProperty.RoleID);

                    if (role != null)
                    {
                        content = content.Replace("[URName_" + role.RoleName + "]", role.RoleName);
                        content = content.Replace("[URDescription_" + role.RoleName + "]", role.Description);

                        // Null.NullDate marks an unset date; such dates print "never", and set
                        // dates print short date and short time joined by a space.
                        if (roleProperty.EffectiveDate != Null.NullDate)
                        {
                            content = content.Replace("[UREffectiveDate_" + role.RoleName + "]", roleProperty.EffectiveDate.ToShortDateString() + " " + roleProperty.EffectiveDate.ToShortTimeString());
                        }
                        else
                        {
                            content = content.Replace("[UREffectiveDate_" + role.RoleName + "]", "never");
                        }

                        if (roleProperty.ExpiryDate != Null.NullDate)
                        {
                            content = content.Replace("[URExpiryDate_" + role.RoleName + "]", roleProperty.ExpiryDate.ToShortDateString() + " " + roleProperty.ExpiryDate.ToShortTimeString());
                        }
                        else
                        {
                            content = content.Replace("[URExpiryDate_" + role.RoleName + "]", "never");
                        }
                    }
                }
            }

            #endregion

            // Any token with no matching data, such as one for a role the user lacks, is returned
            // unchanged.
            return content;
        }
    }
}
