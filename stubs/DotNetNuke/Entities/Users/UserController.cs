// Stand-in for DNN's UserController: the signed-in user of the current request.
using System.Web;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Users
{
    public interface IUserController
    {
        UserInfo GetCurrentUserInfo();

        UserInfo GetUser(int portalId, int userId);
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

        /// <summary>The portal's user (or a super user) of the name, or null.</summary>
        public static UserInfo GetUserByName(int portalId, string username)
        {
            System.Data.DataTable found = DotNetNuke.Data.HostData.Query("SELECT u.UserID, u.Username, u.DisplayName, u.Email, u.IsSuperUser, u.FirstName, u.LastName, u.Approved " +
                "FROM {databaseOwner}{objectQualifier}Users u WHERE u.Username = @p0 AND (u.IsSuperUser = 1 OR EXISTS (SELECT 1 FROM {databaseOwner}{objectQualifier}UserPortals up " +
                "WHERE up.UserId = u.UserID AND up.PortalId = @p1))", username, portalId);
            if (found.Rows.Count == 0)
            {
                return null;
            }
            System.Data.DataRow row = found.Rows[0];
            UserInfo user = new UserInfo();
            user.UserID = (int)row["UserID"];
            user.PortalID = portalId;
            user.Username = user.Membership.Username = (string)row["Username"];
            user.DisplayName = (string)row["DisplayName"];
            user.Email = user.Membership.Email = (string)row["Email"];
            user.IsSuperUser = System.Convert.ToBoolean(row["IsSuperUser"]);
            user.FirstName = row["FirstName"] as string;
            user.LastName = row["LastName"] as string;
            user.Membership.Approved = System.Convert.ToBoolean(row["Approved"]);
            return user;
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

        /// <summary>The portal's user, or null.</summary>
        public static UserInfo GetUserById(int portalId, int userId)
        {
            System.Collections.ArrayList users = DotNetNuke.Common.Utilities.CBO.FillCollection(DotNetNuke.Data.HostData.Query("SELECT u.UserID, up.PortalId AS PortalID, u.Username, u.DisplayName, u.Email, u.IsSuperUser " +
                "FROM {databaseOwner}{objectQualifier}Users u JOIN {databaseOwner}{objectQualifier}UserPortals up ON up.UserId = u.UserID " +
                "WHERE up.PortalId = @p0 AND u.UserID = @p1", portalId, userId).CreateDataReader(), typeof(UserInfo));
            return users.Count == 0 ? null : Complete((UserInfo)users[0]);
        }

        /// <summary>Deletes the user with its roles and portal; a super user only when deleteAdmin. Notify mails the
        /// user that the account was removed.</summary>
        public static bool DeleteUser(ref UserInfo objUser, bool notify, bool deleteAdmin)
        {
            if (objUser.IsSuperUser && !deleteAdmin)
            {
                return false;
            }
            DotNetNuke.Data.HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserRoles WHERE UserID = @p0; " +
                "DELETE FROM {databaseOwner}{objectQualifier}UserPortals WHERE UserId = @p0; " +
                "DELETE FROM {databaseOwner}{objectQualifier}Users WHERE UserID = @p0", objUser.UserID);
            if (notify)
            {
                DotNetNuke.Services.Mail.Mail.SendMail(DotNetNuke.Entities.Host.Host.HostEmail, objUser.Email, "", "Your account was removed",
                    "Your account " + objUser.Username + " was removed.", "", "TEXT", "", "", "", "");
            }
            return true;
        }

        /// <summary>The portal's user (or a super user) of the id, or null.</summary>
        public UserInfo GetUser(int portalId, int userId)
        {
            System.Data.DataTable found = DotNetNuke.Data.HostData.Query("SELECT Username FROM {databaseOwner}{objectQualifier}Users WHERE UserID = @p0", userId);
            UserInfo user = found.Rows.Count == 0 ? null : GetUserByName(portalId, (string)found.Rows[0][0]);
            return user == null ? null : Complete(user);
        }

        /// <summary>The portal's users, by id.</summary>
        public static System.Collections.ArrayList GetUsers(int portalId)
        {
            System.Collections.ArrayList users = DotNetNuke.Common.Utilities.CBO.FillCollection(DotNetNuke.Data.HostData.Query("SELECT u.UserID, up.PortalId AS PortalID, u.Username, u.DisplayName, u.Email, u.IsSuperUser " +
                "FROM {databaseOwner}{objectQualifier}Users u JOIN {databaseOwner}{objectQualifier}UserPortals up ON up.UserId = u.UserID " +
                "WHERE up.PortalId = @p0 ORDER BY u.UserID", portalId).CreateDataReader(), typeof(UserInfo));
            foreach (UserInfo user in users)
            {
                Complete(user);
            }
            return users;
        }

        /// <summary>Gives a user read from the Users table its role names and membership dates.</summary>
        private static UserInfo Complete(UserInfo user)
        {
            user.Roles = new DotNetNuke.Security.Roles.RoleController().GetRolesByUser(user.UserID, user.PortalID);
            System.Data.DataTable dates = DotNetNuke.Data.HostData.Query("SELECT CreatedOnDate, LastLoginDate FROM {databaseOwner}{objectQualifier}Users WHERE UserID = @p0", user.UserID);
            user.Membership.CreatedDate = (System.DateTime)dates.Rows[0][0];
            user.Membership.LastLoginDate = dates.Rows[0][1] == System.DBNull.Value ? System.DateTime.MinValue : (System.DateTime)dates.Rows[0][1];
            return user;
        }
    }
}
