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

        /// <summary>Saves the user's names, e-mail and display name.</summary>
        public static void UpdateUser(int portalId, UserInfo user)
        {
            DotNetNuke.Data.HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET FirstName = @p0, LastName = @p1, Email = @p2, DisplayName = @p3, LastModifiedOnDate = NOW() WHERE UserID = @p4",
                user.FirstName, user.LastName, user.Email, user.DisplayName, user.UserID);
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
                HashPassword(newPassword), user.UserID);
            return true;
        }

        public static void ChangeUsername(int userId, string newUsername)
        {
            DotNetNuke.Data.HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET Username = @p0 WHERE UserID = @p1", newUsername, userId);
        }

        private static string HashPassword(string password)
        {
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                return System.Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(password)));
            }
        }

        private static System.Collections.Generic.List<UserInfo> ReadUsers(string where, params object[] values)
        {
            System.Collections.Generic.List<UserInfo> users = new System.Collections.Generic.List<UserInfo>();
            foreach (System.Data.DataRow row in DotNetNuke.Data.HostData.Query(UserQuery + where, values).Rows)
            {
                UserInfo user = new UserInfo();
                user.UserID = (int)row["UserID"];
                user.PortalID = (int)values[0];
                user.Username = (string)row["Username"];
                user.DisplayName = (string)row["DisplayName"];
                user.Email = (string)row["Email"];
                user.IsSuperUser = System.Convert.ToBoolean(row["IsSuperUser"]);
                user.FirstName = row["FirstName"] as string;
                user.LastName = row["LastName"] as string;
                user.CreatedOnDate = row["CreatedOnDate"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["CreatedOnDate"];
                user.LastModifiedOnDate = row["LastModifiedOnDate"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["LastModifiedOnDate"];
                user.IsDeleted = System.Convert.ToBoolean(row["IsDeleted"]);
                user.PasswordResetToken = row["PasswordResetToken"] == System.DBNull.Value ? System.Guid.Empty : new System.Guid((string)row["PasswordResetToken"]);
                user.PasswordResetExpiration = row["PasswordResetExpiration"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["PasswordResetExpiration"];
                user.Membership.Approved = System.Convert.ToBoolean(row["Authorised"]);
                user.Membership.IsDeleted = user.IsDeleted;
                user.Membership.Password = row["Password"] as string;
                user.Membership.LastLoginDate = row["LastLoginDate"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["LastLoginDate"];
                user.Membership.LastPasswordChangeDate = row["LastPasswordChangeDate"] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)row["LastPasswordChangeDate"];
                users.Add(user);
            }
            return users;
        }
    }
}
