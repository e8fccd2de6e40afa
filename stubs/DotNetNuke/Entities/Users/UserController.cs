// Stand-in for DNN's UserController: the signed-in user of the current request.
using System.Web;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Users
{
    public interface IUserController
    {
        UserInfo GetCurrentUserInfo();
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

        /// <summary>The portal's user, or null.</summary>
        public static UserInfo GetUserById(int portalId, int userId)
        {
            System.Collections.ArrayList users = DotNetNuke.Common.Utilities.CBO.FillCollection(DotNetNuke.Data.HostData.Query("SELECT u.UserID, up.PortalId AS PortalID, u.Username, u.DisplayName, u.Email, u.IsSuperUser " +
                "FROM {databaseOwner}{objectQualifier}Users u JOIN {databaseOwner}{objectQualifier}UserPortals up ON up.UserId = u.UserID " +
                "WHERE up.PortalId = @p0 AND u.UserID = @p1", portalId, userId).CreateDataReader(), typeof(UserInfo));
            return users.Count == 0 ? null : (UserInfo)users[0];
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
    }
}
