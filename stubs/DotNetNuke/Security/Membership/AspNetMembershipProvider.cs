// Stand-in for DNN's own membership provider (AspNetMembershipProvider): users of the Users table, their portal
// rows (UserPortals: deleted) and their membership state (approved, password, lock, last login); super users belong to every portal.
using System;
using System.Collections;
using System.Data;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security.Membership
{
    public class AspNetMembershipProvider : MembershipProvider
    {
        private const string _select = "SELECT u.UserID, @p0 AS PortalId, u.Username, u.DisplayName, u.Email, u.IsSuperUser, u.FirstName, u.LastName, " +
            "u.Password, u.PasswordQuestion, u.PasswordAnswer, u.LockedOut, u.UpdatePassword, u.CreatedOnDate, u.LastLoginDate, u.Approved, IFNULL(up.IsDeleted, 0) AS IsDeleted " +
            "FROM {databaseOwner}{objectQualifier}Users u LEFT JOIN {databaseOwner}{objectQualifier}UserPortals up ON up.UserId = u.UserID AND up.PortalId = @p0 " +
            "WHERE (up.UserId IS NOT NULL OR u.IsSuperUser = 1) ";

        public override UserInfo GetUser(int portalId, int userId)
        {
            ArrayList users = Read("AND u.UserID = @p1", portalId, userId);
            return users.Count == 0 ? null : (UserInfo)users[0];
        }

        public override UserInfo GetUserByUserName(int portalId, string username)
        {
            ArrayList users = Read("AND u.Username = @p1", portalId, username);
            return users.Count == 0 ? null : (UserInfo)users[0];
        }

        public override ArrayList GetUsers(int portalId)
        {
            return Read("AND up.UserId IS NOT NULL ORDER BY u.Username", portalId);
        }

        public override void UpdateUser(UserInfo user)
        {
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET Username = @p1, DisplayName = @p2, Email = @p3, FirstName = @p4, LastName = @p5, " +
                "LockedOut = @p6, UpdatePassword = @p7, Approved = @p8, LastModifiedOnDate = NOW() WHERE UserID = @p0", user.UserID, user.Username, user.DisplayName, user.Email,
                user.FirstName, user.LastName, user.Membership.LockedOut, user.Membership.UpdatePassword, user.Membership.Approved);
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}UserPortals SET IsDeleted = @p2 WHERE UserId = @p0 AND PortalId = @p1", user.UserID, user.PortalID, user.IsDeleted);
        }

        /// <summary>Marks the user deleted in its portal (soft delete).</summary>
        public override bool DeleteUser(UserInfo user)
        {
            user.IsDeleted = true;
            user.Membership.IsDeleted = true;
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}UserPortals SET IsDeleted = 1 WHERE UserId = @p0 AND PortalId = @p1", user.UserID, user.PortalID);
            return true;
        }

        public override bool RestoreUser(UserInfo user)
        {
            user.IsDeleted = false;
            user.Membership.IsDeleted = false;
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}UserPortals SET IsDeleted = 0 WHERE UserId = @p0 AND PortalId = @p1", user.UserID, user.PortalID);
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
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Users SET Password = @p1 WHERE UserID = @p0", user.UserID, newPassword);
            user.Membership.Password = newPassword;
            return true;
        }

        public override string GetPassword(UserInfo user, string passwordAnswer)
        {
            DataTable row = HostData.Query("SELECT Password FROM {databaseOwner}{objectQualifier}Users WHERE UserID = @p0", user.UserID);
            return row.Rows.Count == 0 ? string.Empty : Convert.ToString(row.Rows[0][0]);
        }

        /// <summary>Sets a new random password and returns it.</summary>
        public override string ResetPassword(UserInfo user, string passwordAnswer)
        {
            string password = System.Web.Security.Membership.GeneratePassword(8, 1);
            ChangePassword(user, null, password);
            return password;
        }

        private static ArrayList Read(string where, params object[] values)
        {
            ArrayList users = new ArrayList();
            foreach (DataRow row in HostData.Query(_select + where, values).Rows)
            {
                UserInfo user = new UserInfo();
                user.UserID = Convert.ToInt32(row["UserID"]);
                user.PortalID = Convert.ToInt32(row["PortalId"]);
                user.Username = Convert.ToString(row["Username"]);
                user.DisplayName = Convert.ToString(row["DisplayName"]);
                user.Email = Convert.ToString(row["Email"]);
                user.IsSuperUser = Convert.ToBoolean(row["IsSuperUser"]);
                user.FirstName = Convert.ToString(row["FirstName"]);
                user.LastName = Convert.ToString(row["LastName"]);
                user.IsDeleted = Convert.ToBoolean(row["IsDeleted"]);
                user.Membership.Password = Convert.ToString(row["Password"]);
                user.Membership.PasswordQuestion = Convert.ToString(row["PasswordQuestion"]);
                user.Membership.PasswordAnswer = Convert.ToString(row["PasswordAnswer"]);
                user.Membership.LockedOut = Convert.ToBoolean(row["LockedOut"]);
                user.Membership.UpdatePassword = Convert.ToBoolean(row["UpdatePassword"]);
                user.Membership.Approved = Convert.ToBoolean(row["Approved"]);
                user.Membership.Username = user.Username;
                user.Membership.Email = user.Email;
                user.Membership.IsDeleted = user.IsDeleted;
                user.Membership.CreatedDate = row["CreatedOnDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["CreatedOnDate"]);
                user.Membership.LastLoginDate = row["LastLoginDate"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(row["LastLoginDate"]);
                users.Add(user);
            }
            return users;
        }
    }
}
