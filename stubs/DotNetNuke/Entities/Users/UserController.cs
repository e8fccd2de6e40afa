// Stand-in for DNN's UserController: the signed-in user of the current request.
using System.Web;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Users
{
    public interface IUserController
    {
        UserInfo GetCurrentUserInfo();

        UserInfo GetUser(int portalId, int userId);

        UserInfo GetUserById(int portalId, int userId);

        string GetUserProfilePictureUrl(int userId, int width, int height);
    }

    public class UserController : ServiceLocator<IUserController, UserController>, IUserController
    {
        public static UserInfo GetCurrentUserInfo()
        {
            UserInfo user = HttpContext.Current == null ? null : (UserInfo)HttpContext.Current.Items["UserInfo"];
            return user ?? new UserInfo();
        }

        /// <summary>The portal's user settings (the portal settings, by name).</summary>
        public static System.Collections.Hashtable GetUserSettings(int portalId)
        {
            System.Collections.Hashtable settings = new System.Collections.Hashtable();
            foreach (System.Data.DataRow row in DotNetNuke.Data.HostData.Query("SELECT SettingName, SettingValue FROM {databaseOwner}{objectQualifier}PortalSettings WHERE PortalID = @p0", portalId).Rows)
            {
                settings[row["SettingName"]] = row["SettingValue"];
            }
            return settings;
        }

        UserInfo IUserController.GetCurrentUserInfo()
        {
            return GetCurrentUserInfo();
        }

        private const string UserQuery = "SELECT u.*, up.PortalId FROM {databaseOwner}{objectQualifier}Users u " +
            "LEFT JOIN {databaseOwner}{objectQualifier}UserPortals up ON up.UserId = u.UserID AND up.PortalId = @p0 ";

        /// <summary>The user of the portal (or a super user), or null.</summary>
        public static UserInfo GetUserById(int portalId, int userId)
        {
            System.Collections.Generic.List<UserInfo> users = ReadUsers("WHERE u.UserID = @p1 AND (up.PortalId IS NOT NULL OR u.IsSuperUser = 1)", portalId, userId);
            return users.Count == 0 ? null : users[0];
        }

        /// <summary>The user of the current portal with the user name, or null.</summary>
        public static UserInfo GetUserByName(string username)
        {
            DotNetNuke.Entities.Portals.PortalSettings portal = DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings();
            return GetUserByName(portal == null ? -1 : portal.PortalId, username);
        }

        public static UserInfo GetUserByName(int portalId, string username)
        {
            System.Collections.Generic.List<UserInfo> users = ReadUsers("WHERE u.Username = @p1 AND (up.PortalId IS NOT NULL OR u.IsSuperUser = 1)", portalId, username);
            return users.Count == 0 ? null : users[0];
        }

        /// <summary>The portal's users.</summary>
        public static System.Collections.ArrayList GetUsers(int portalId)
        {
            return new System.Collections.ArrayList(ReadUsers("WHERE up.PortalId IS NOT NULL", portalId));
        }

        public UserInfo GetUser(int portalId, int userId)
        {
            return GetUserById(portalId, userId);
        }

        UserInfo IUserController.GetUserById(int portalId, int userId)
        {
            return GetUserById(portalId, userId);
        }

        /// <summary>The address of the user's profile picture (the Photo property's file).</summary>
        public string GetUserProfilePictureUrl(int userId, int width, int height)
        {
            DotNetNuke.Entities.Portals.PortalSettings portal = DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings();
            UserInfo user = GetUserById(portal == null ? -1 : portal.PortalId, userId);
            return user == null ? null : user.Profile.PhotoURL;
        }

        /// <summary>Saves the user (names, e-mail, display name and membership state) through the configured membership provider.</summary>
        public static void UpdateUser(int portalId, UserInfo user)
        {
            user.PortalID = portalId;
            DotNetNuke.Security.Membership.MembershipProvider.Instance().UpdateUser(user);
        }

        /// <summary>Gives the user a new password-reset token, valid for a day.</summary>
        public static void ResetPasswordToken(UserInfo user)
        {
            user.PasswordResetToken = System.Guid.NewGuid();
            user.PasswordResetExpiration = System.DateTime.Now.AddDays(1);
            DotNetNuke.Data.HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET PasswordResetToken = @p0, PasswordResetExpiration = @p1 WHERE UserID = @p2",
                user.PasswordResetToken.ToString(), user.PasswordResetExpiration, user.UserID);
        }

        /// <summary>Sets the user's password where the token is the user's unexpired reset token (the token is then spent).</summary>
        public static bool ChangePasswordByToken(int portalid, string username, string newPassword, string resetToken)
        {
            UserInfo user = GetUserByName(portalid, username);
            if (user == null || user.PasswordResetToken.ToString() != resetToken || user.PasswordResetExpiration < System.DateTime.Now)
            {
                return false;
            }
            DotNetNuke.Data.HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET Password = @p0, LastPasswordChangeDate = NOW(), PasswordResetToken = NULL, PasswordResetExpiration = NULL WHERE UserID = @p1",
                newPassword, user.UserID);
            return true;
        }

        public static void ChangeUsername(int userId, string newUsername)
        {
            DotNetNuke.Data.HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET Username = @p0 WHERE UserID = @p1", newUsername, userId);
        }

        private static System.Collections.Generic.List<UserInfo> ReadUsers(string where, params object[] values)
        {
            System.Collections.Generic.List<UserInfo> users = new System.Collections.Generic.List<UserInfo>();
            foreach (System.Data.DataRow row in DotNetNuke.Data.HostData.Query(UserQuery + where, values).Rows)
            {
                UserInfo user = new UserInfo();
                user.UserID = (int)row["UserID"];
                user.PortalID = (int)values[0];
                user.Username = user.Membership.Username = (string)row["Username"];
                user.DisplayName = (string)row["DisplayName"];
                user.Email = user.Membership.Email = (string)row["Email"];
                user.IsSuperUser = System.Convert.ToBoolean(row["IsSuperUser"]);
                user.FirstName = row["FirstName"] as string;
                user.LastName = row["LastName"] as string;
                user.CreatedOnDate = row["CreatedOnDate"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["CreatedOnDate"];
                user.LastModifiedOnDate = row["LastModifiedOnDate"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["LastModifiedOnDate"];
                user.IsDeleted = System.Convert.ToBoolean(row["IsDeleted"]);
                user.PasswordResetToken = row["PasswordResetToken"] == System.DBNull.Value ? System.Guid.Empty : new System.Guid((string)row["PasswordResetToken"]);
                user.PasswordResetExpiration = row["PasswordResetExpiration"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["PasswordResetExpiration"];
                user.Membership.Approved = System.Convert.ToBoolean(row["Approved"]);
                user.Membership.IsDeleted = user.IsDeleted;
                user.Membership.Password = row["Password"] as string;
                user.Membership.LastLoginDate = row["LastLoginDate"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["LastLoginDate"];
                user.Membership.LastPasswordChangeDate = row["LastPasswordChangeDate"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["LastPasswordChangeDate"];
                user.Membership.LockedOut = System.Convert.ToBoolean(row["LockedOut"]);
                user.Membership.UpdatePassword = System.Convert.ToBoolean(row["UpdatePassword"]);
                user.Membership.CreatedDate = user.CreatedOnDate;
                user.Roles = new DotNetNuke.Security.Roles.RoleController().GetRolesByUser(user.UserID, user.PortalID);
                users.Add(user);
            }
            return users;
        }

        /// <summary>
        /// Adds the user to its portal (and to the portal's Registered Users role) with its profile, as DNN's membership
        /// provider does; refuses an empty or taken name and a password shorter than the provider's minimum.
        /// </summary>
        public static DotNetNuke.Security.Membership.UserCreateStatus CreateUser(ref UserInfo objUser)
        {
            if (string.IsNullOrEmpty(objUser.Username))
            {
                return DotNetNuke.Security.Membership.UserCreateStatus.InvalidUserName;
            }
            if (DotNetNuke.Data.HostData.Query("SELECT UserID FROM {databaseOwner}{objectQualifier}Users WHERE Username = @p0", objUser.Username).Rows.Count > 0)
            {
                return DotNetNuke.Security.Membership.UserCreateStatus.DuplicateUserName;
            }
            if (objUser.Membership.Password == null || objUser.Membership.Password.Length < DotNetNuke.Security.Membership.MembershipProviderConfig.MinPasswordLength)
            {
                return DotNetNuke.Security.Membership.UserCreateStatus.InvalidPassword;
            }
            DotNetNuke.Data.HostData.Execute("INSERT INTO {databaseOwner}{objectQualifier}Users (Username, DisplayName, Email, IsSuperUser, FirstName, LastName, Password, Approved) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", objUser.Username, objUser.DisplayName ?? objUser.Username, objUser.Email ?? string.Empty, objUser.IsSuperUser,
                objUser.FirstName, objUser.LastName, objUser.Membership.Password, objUser.Membership.Approved);
            objUser.UserID = (int)DotNetNuke.Data.HostData.Query("SELECT UserID FROM {databaseOwner}{objectQualifier}Users WHERE Username = @p0", objUser.Username).Rows[0][0];
            DotNetNuke.Data.HostData.Execute("INSERT INTO {databaseOwner}{objectQualifier}UserPortals (UserId, PortalId) VALUES (@p0, @p1)", objUser.UserID, objUser.PortalID);
            DotNetNuke.Data.HostData.Execute("INSERT INTO {databaseOwner}{objectQualifier}UserRoles (UserID, RoleID) SELECT @p0, RoleID FROM {databaseOwner}{objectQualifier}Roles " +
                "WHERE PortalID = @p1 AND RoleName = 'Registered Users'", objUser.UserID, objUser.PortalID);
            objUser.Profile.Save(objUser.UserID);
            return DotNetNuke.Security.Membership.UserCreateStatus.Success;
        }

        /// <summary>The text of the outcome (its key in the shared resources, else its name).</summary>
        public static string GetUserCreateStatus(DotNetNuke.Security.Membership.UserCreateStatus UserRegistrationStatus)
        {
            string text = DotNetNuke.Services.Localization.Localization.GetString(UserRegistrationStatus.ToString());
            return text ?? UserRegistrationStatus.ToString();
        }

        /// <summary>Marks the user deleted (DNN's soft delete: RestoreUser brings it back, RemoveUser removes it); a super
        /// user only when deleteAdmin. Notify mails the user that the account was removed.</summary>
        public static bool DeleteUser(ref UserInfo objUser, bool notify, bool deleteAdmin)
        {
            if (objUser.IsSuperUser && !deleteAdmin)
            {
                return false;
            }
            DotNetNuke.Data.HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET IsDeleted = 1 WHERE UserID = @p0", objUser.UserID);
            objUser.IsDeleted = true;
            if (notify)
            {
                DotNetNuke.Services.Mail.Mail.SendMail(DotNetNuke.Entities.Host.Host.HostEmail, objUser.Email, "", "Your account was removed",
                    "Your account " + objUser.Username + " was removed.", "", "TEXT", "", "", "", "");
            }
            return true;
        }

        /// <summary>Fills the user's membership state from the store.</summary>
        public static void GetUserMembership(UserInfo user)
        {
            UserInfo stored = GetUserById(user.PortalID, user.UserID);
            if (stored != null)
            {
                user.Membership = stored.Membership;
            }
        }

        public static bool RestoreUser(ref UserInfo user)
        {
            return DotNetNuke.Security.Membership.MembershipProvider.Instance().RestoreUser(user);
        }

        public static bool RemoveUser(UserInfo user)
        {
            return DotNetNuke.Security.Membership.MembershipProvider.Instance().RemoveUser(user);
        }

        public static bool UnLockUser(UserInfo user)
        {
            return DotNetNuke.Security.Membership.MembershipProvider.Instance().UnLockUser(user);
        }

        public static string GetPassword(ref UserInfo user, string passwordAnswer)
        {
            return DotNetNuke.Security.Membership.MembershipProvider.Instance().GetPassword(user, passwordAnswer);
        }

        public static string ResetPassword(UserInfo user, string passwordAnswer)
        {
            return DotNetNuke.Security.Membership.MembershipProvider.Instance().ResetPassword(user, passwordAnswer);
        }

        public static bool ChangePassword(UserInfo user, string oldPassword, string newPassword)
        {
            return DotNetNuke.Security.Membership.MembershipProvider.Instance().ChangePassword(user, oldPassword, newPassword);
        }

        /// <summary>Gives the user a new password-reset token valid for the minutes; the user has to set a new password.</summary>
        public static void ResetPasswordToken(UserInfo user, int minutesValid)
        {
            ResetPasswordToken(user);
            user.PasswordResetExpiration = System.DateTime.Now.AddMinutes(minutesValid);
            DotNetNuke.Data.HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET PasswordResetExpiration = @p0, UpdatePassword = 1 WHERE UserID = @p1", user.PasswordResetExpiration, user.UserID);
            user.Membership.UpdatePassword = true;
        }

        /// <summary>The user of the portal (or a super user) with the e-mail address, or null.</summary>
        public static UserInfo GetUserByEmail(int portalId, string emailAddress)
        {
            System.Data.DataTable found = DotNetNuke.Data.HostData.Query("SELECT u.UserID FROM {databaseOwner}{objectQualifier}Users u WHERE u.Email = @p0 AND (u.IsSuperUser = 1 OR " +
                "EXISTS (SELECT 1 FROM {databaseOwner}{objectQualifier}UserPortals up WHERE up.UserId = u.UserID AND up.PortalId = @p1))", emailAddress, portalId);
            return found.Rows.Count == 0 ? null : GetUserById(portalId, (int)found.Rows[0][0]);
        }

        /// <summary>A random password of twelve letters and digits.</summary>
        public static string GeneratePassword()
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";
            byte[] random = new byte[12];
            using (System.Security.Cryptography.RandomNumberGenerator generator = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                generator.GetBytes(random);
            }
            System.Text.StringBuilder password = new System.Text.StringBuilder();
            foreach (byte b in random)
            {
                password.Append(chars[b % chars.Length]);
            }
            return password.ToString();
        }

        /// <summary>Signs the user in for the rest of the request (the host's sign-in stand-in names the user of later requests) and notes its sign-in.</summary>
        public static void UserLogin(int portalId, UserInfo user, string portalName, string ip, bool createPersistentCookie)
        {
            DotNetNuke.Data.HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET LastLoginDate = NOW(), LastActivityDate = NOW() WHERE UserID = @p0", user.UserID);
            HttpContext.Current.Items["UserInfo"] = user;
            HttpContext.Current.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(user.Username, "DNN"), user.Roles);
        }
    }
}
