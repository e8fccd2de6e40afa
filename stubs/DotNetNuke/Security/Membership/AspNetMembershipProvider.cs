// Stand-in for DNN's own membership provider (AspNetMembershipProvider): users of the Users table (names, membership
// state: approved, locked, deleted, password) and their portals (UserPortals), read as UserController reads them; a
// saved user's profile is saved with it.
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security.Membership
{
    public class AspNetMembershipProvider : MembershipProvider
    {
        public override UserInfo GetUser(int portalId, int userId)
        {
            return UserController.GetUserById(portalId, userId);
        }

        public override void UpdateUser(UserInfo user)
        {
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET FirstName = @p1, LastName = @p2, Email = @p3, DisplayName = @p4, LockedOut = @p5, " +
                "UpdatePassword = @p6, Approved = @p7, IsDeleted = @p8, LastModifiedOnDate = NOW() WHERE UserID = @p0", user.UserID, user.FirstName, user.LastName, user.Email,
                user.DisplayName, user.Membership.LockedOut, user.Membership.UpdatePassword, user.Membership.Approved, user.IsDeleted);
            // The user's profile is saved with the user, through the configured profile provider.
            DotNetNuke.Entities.Profile.ProfileController.UpdateUserProfile(user);
        }

        /// <summary>Takes back a deletion.</summary>
        public override bool RestoreUser(UserInfo user)
        {
            user.IsDeleted = false;
            user.Membership.IsDeleted = false;
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET IsDeleted = 0 WHERE UserID = @p0", user.UserID);
            return true;
        }

        /// <summary>Removes the user from its portal, and the user when no portal is left.</summary>
        public override bool RemoveUser(UserInfo user)
        {
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserPortals WHERE UserId = @p0 AND PortalId = @p1", user.UserID, user.PortalID);
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserRoles WHERE UserID = @p0 AND RoleID IN (SELECT RoleID FROM {databaseOwner}{objectQualifier}Roles WHERE PortalID = @p1)", user.UserID, user.PortalID);
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}Users WHERE UserID = @p0 AND NOT EXISTS (SELECT 1 FROM {databaseOwner}{objectQualifier}UserPortals WHERE UserId = @p0)", user.UserID);
            return true;
        }

        public override bool UnLockUser(UserInfo user)
        {
            user.Membership.LockedOut = false;
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET LockedOut = 0 WHERE UserID = @p0", user.UserID);
            return true;
        }

        public override bool ChangePassword(UserInfo user, string oldPassword, string newPassword)
        {
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET Password = @p1, LastPasswordChangeDate = NOW() WHERE UserID = @p0", user.UserID, newPassword);
            user.Membership.Password = newPassword;
            return true;
        }

        public override string GetPassword(UserInfo user, string passwordAnswer)
        {
            UserInfo stored = GetUser(user.PortalID, user.UserID);
            return stored == null ? string.Empty : stored.Membership.Password ?? string.Empty;
        }

        /// <summary>Sets a new random password and returns it.</summary>
        public override string ResetPassword(UserInfo user, string passwordAnswer)
        {
            string password = System.Web.Security.Membership.GeneratePassword(8, 1);
            ChangePassword(user, null, password);
            return password;
        }
    }
}
