// Stand-in for DNN's UserController: the signed-in user of the current request.
using System.Collections;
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

        public UserInfo GetUser(int portalId, int userId)
        {
            return GetUserById(portalId, userId);
        }

        /// <summary>The user of the portal with the names of its roles, or null.</summary>
        public static UserInfo GetUserById(int portalId, int userId)
        {
            UserInfo user = DotNetNuke.Security.Membership.MembershipProvider.Instance().GetUser(portalId, userId);
            if (user != null)
            {
                user.Roles = new DotNetNuke.Security.Roles.RoleController().GetRolesByUser(userId, portalId);
            }
            return user;
        }

        public static UserInfo GetUserByName(int portalId, string username)
        {
            UserInfo user = DotNetNuke.Security.Membership.MembershipProvider.Instance().GetUserByUserName(portalId, username);
            if (user != null)
            {
                user.Roles = new DotNetNuke.Security.Roles.RoleController().GetRolesByUser(user.UserID, portalId);
            }
            return user;
        }

        /// <summary>Fills the user's membership state from the store.</summary>
        public static void GetUserMembership(UserInfo user)
        {
            UserInfo stored = DotNetNuke.Security.Membership.MembershipProvider.Instance().GetUser(user.PortalID, user.UserID);
            if (stored != null)
            {
                user.Membership = stored.Membership;
            }
        }

        public static DotNetNuke.Security.Membership.UserCreateStatus CreateUser(ref UserInfo user)
        {
            return DotNetNuke.Security.Membership.MembershipProvider.Instance().CreateUser(ref user);
        }

        public static void UpdateUser(int portalId, UserInfo user)
        {
            user.PortalID = portalId;
            DotNetNuke.Security.Membership.MembershipProvider.Instance().UpdateUser(user);
        }

        public static bool DeleteUser(ref UserInfo user, bool notify, bool deleteAdmin)
        {
            return DotNetNuke.Security.Membership.MembershipProvider.Instance().DeleteUser(user);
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

        /// <summary>Starts a password reset: the user has to set a new password (the token itself, valid for the minutes, is not kept).</summary>
        public static void ResetPasswordToken(UserInfo user, int minutesValid)
        {
            user.Membership.UpdatePassword = true;
            DotNetNuke.Security.Membership.MembershipProvider.Instance().UpdateUser(user);
        }

        public static ArrayList GetUsers(int portalId)
        {
            return DotNetNuke.Security.Membership.MembershipProvider.Instance().GetUsers(portalId);
        }
    }
}
