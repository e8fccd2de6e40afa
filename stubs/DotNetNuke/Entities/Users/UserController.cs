// Stand-in for DNN's UserController: the signed-in user of the current request.
using System.Collections;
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

        /// <summary>The portal's user (or a super user) of the id with its role names, or null.</summary>
        public static UserInfo GetUserById(int portalId, int userId)
        {
            ArrayList users = ReadUsers(portalId, "u.UserID = @p1", userId);
            return users.Count == 0 ? null : (UserInfo)users[0];
        }

        public UserInfo GetUser(int portalId, int userId)
        {
            return GetUserById(portalId, userId);
        }

        /// <summary>The portal's users, by id.</summary>
        public static ArrayList GetUsers(int portalId)
        {
            return ReadUsers(portalId, "1 = 1", null);
        }

        private static ArrayList ReadUsers(int portalId, string where, object value)
        {
            ArrayList users = new ArrayList();
            foreach (System.Data.DataRow row in DotNetNuke.Data.HostData.Query("SELECT u.UserID, u.Username, u.DisplayName, u.Email, u.IsSuperUser FROM {databaseOwner}{objectQualifier}Users u " +
                "WHERE " + where + " AND (u.IsSuperUser = 1 OR EXISTS (SELECT 1 FROM {databaseOwner}{objectQualifier}UserPortals up WHERE up.UserId = u.UserID AND up.PortalId = @p0)) ORDER BY u.UserID",
                portalId, value).Rows)
            {
                UserInfo user = new UserInfo();
                user.UserID = (int)row["UserID"];
                user.PortalID = portalId;
                user.Username = (string)row["Username"];
                user.DisplayName = (string)row["DisplayName"];
                user.Email = (string)row["Email"];
                user.IsSuperUser = System.Convert.ToBoolean(row["IsSuperUser"]);
                user.Roles = new DotNetNuke.Security.Roles.RoleController().GetRolesByUser(user.UserID, portalId);
                users.Add(user);
            }
            return users;
        }
    }
}
