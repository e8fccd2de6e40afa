// Stand-in for DNN's RoleController: users' roles (the Roles and UserRoles tables).
using System.Collections;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Users
{
    public class UserRoleInfo : DotNetNuke.Security.Roles.RoleInfo
    {
        public int UserRoleID { get; set; }
        public int UserID { get; set; }

        public System.DateTime ExpiryDate { get; set; }

        public System.DateTime EffectiveDate { get; set; }

        public bool IsTrialUsed { get; set; }
    }
}

namespace DotNetNuke.Security.Roles
{
    using DotNetNuke.Entities.Users;

    public interface IRoleController
    {
        System.Collections.Generic.IList<RoleInfo> GetRoles(int portalId);

        System.Collections.Generic.IList<RoleInfo> GetRoles(int portalId, System.Func<RoleInfo, bool> predicate);
    }

    public class RoleController : DotNetNuke.Framework.ServiceLocator<IRoleController, RoleController>, IRoleController
    {
        /// <summary>The user's membership of the portal's role, or null.</summary>
        public UserRoleInfo GetUserRole(int portalId, int userId, int roleId)
        {
            // This query reads only the ids, the portal and the role name, so the returned
            // membership keeps ExpiryDate and EffectiveDate at DateTime.MinValue and IsTrialUsed
            // at false; DNN's GetUserRole fills these in.
            ArrayList roles = CBO.FillCollection(HostData.Query("SELECT ur.UserRoleID, ur.UserID, ur.RoleID, r.PortalID, r.RoleName " +
                "FROM {databaseOwner}{objectQualifier}UserRoles ur JOIN {databaseOwner}{objectQualifier}Roles r ON r.RoleID = ur.RoleID " +
                "WHERE r.PortalID = @p0 AND ur.UserID = @p1 AND ur.RoleID = @p2", portalId, userId, roleId).CreateDataReader(), typeof(UserRoleInfo));
            return roles.Count == 0 ? null : (UserRoleInfo)roles[0];
        }

        public System.Collections.Generic.IList<RoleInfo> GetRoles(int portalId)
        {
            // Every call in this stub reads the Roles table through the provider; DNN serves a
            // portal's roles from its data cache.
            return RoleProvider.Instance().GetRoles(portalId);
        }

        public System.Collections.Generic.IList<RoleInfo> GetRoles(int portalId, System.Func<RoleInfo, bool> predicate)
        {
            return System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(GetRoles(portalId), predicate));
        }

        public RoleInfo GetRole(int portalId, System.Func<RoleInfo, bool> predicate)
        {
            return System.Linq.Enumerable.FirstOrDefault(GetRoles(portalId), predicate);
        }

        public RoleInfo GetRoleById(int portalId, int roleId)
        {
            return GetRole(portalId, r => r.RoleID == roleId);
        }

        public RoleInfo GetRoleByName(int portalId, string roleName)
        {
            return GetRole(portalId, r => string.Equals(r.RoleName, roleName, System.StringComparison.OrdinalIgnoreCase));
        }

        public ArrayList GetPortalRoles(int portalId)
        {
            return new ArrayList((ICollection)GetRoles(portalId));
        }

        public ArrayList GetRolesByGroup(int portalId, int roleGroupId)
        {
            return new ArrayList((ICollection)GetRoles(portalId, r => r.RoleGroupID == roleGroupId));
        }

        public int AddRole(RoleInfo role)
        {
            return RoleProvider.Instance().CreateRole(role);
        }

        public void UpdateRole(RoleInfo role)
        {
            RoleProvider.Instance().UpdateRole(role);
        }

        public void DeleteRole(RoleInfo role)
        {
            RoleProvider.Instance().DeleteRole(role);
        }

        /// <summary>The user's roles in the portal (UserRoleInfo items).</summary>
        public ArrayList GetUserRoles(int portalId, int userId)
        {
            UserInfo user = new UserInfo();
            user.UserID = userId;
            user.PortalID = portalId;
            return new ArrayList((ICollection)RoleProvider.Instance().GetUserRoles(user));
        }

        public string[] GetRolesByUser(int userId, int portalId)
        {
            ArrayList names = new ArrayList();
            foreach (UserRoleInfo userRole in GetUserRoles(portalId, userId))
            {
                names.Add(userRole.RoleName);
            }
            return (string[])names.ToArray(typeof(string));
        }

        /// <summary>Puts the user in the role, or sets the dates of the user's membership of it.</summary>
        public void AddUserRole(int portalId, int userId, int roleId, System.DateTime effectiveDate, System.DateTime expiryDate)
        {
            UserInfo user = new UserInfo();
            user.UserID = userId;
            user.PortalID = portalId;
            UserRoleInfo userRole = GetUserRole(portalId, userId, roleId);
            if (userRole == null)
            {
                userRole = new UserRoleInfo();
                userRole.UserID = userId;
                userRole.RoleID = roleId;
                userRole.PortalID = portalId;
                userRole.EffectiveDate = effectiveDate;
                userRole.ExpiryDate = expiryDate;
                RoleProvider.Instance().AddUserToRole(portalId, user, userRole);
            }
            else
            {
                userRole.EffectiveDate = effectiveDate;
                userRole.ExpiryDate = expiryDate;
                RoleProvider.Instance().UpdateUserRole(userRole);
            }
        }

        public bool DeleteUserRole(int portalId, int userId, int roleId)
        {
            UserRoleInfo userRole = GetUserRole(portalId, userId, roleId);
            if (userRole == null)
            {
                return false;
            }
            UserInfo user = new UserInfo();
            user.UserID = userId;
            user.PortalID = portalId;
            RoleProvider.Instance().RemoveUserFromRole(portalId, user, userRole);
            return true;
        }

        public static int AddRoleGroup(RoleGroupInfo roleGroup)
        {
            roleGroup.RoleGroupID = System.Convert.ToInt32(HostData.Query("INSERT INTO {databaseOwner}{objectQualifier}RoleGroups (PortalID, RoleGroupName, Description) VALUES (@p0, @p1, @p2); SELECT LAST_INSERT_ID()",
                roleGroup.PortalID, roleGroup.RoleGroupName, roleGroup.Description).Rows[0][0]);
            return roleGroup.RoleGroupID;
        }

        public static void UpdateRoleGroup(RoleGroupInfo roleGroup)
        {
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}RoleGroups SET RoleGroupName = @p1, Description = @p2 WHERE RoleGroupID = @p0", roleGroup.RoleGroupID, roleGroup.RoleGroupName, roleGroup.Description);
        }

        /// <summary>Deletes the group; its roles are left without a group.</summary>
        public static void DeleteRoleGroup(int portalId, int roleGroupId)
        {
            HostData.Execute("UPDATE {databaseOwner}{objectQualifier}Roles SET RoleGroupID = NULL WHERE RoleGroupID = @p0; DELETE FROM {databaseOwner}{objectQualifier}RoleGroups WHERE RoleGroupID = @p0 AND PortalID = @p1", roleGroupId, portalId);
        }

        public static RoleGroupInfo GetRoleGroup(int portalId, int roleGroupId)
        {
            ArrayList groups = CBO.FillCollection(HostData.Query("SELECT RoleGroupID, PortalID, RoleGroupName, Description FROM {databaseOwner}{objectQualifier}RoleGroups WHERE PortalID = @p0 AND RoleGroupID = @p1",
                portalId, roleGroupId).CreateDataReader(), typeof(RoleGroupInfo));
            return groups.Count == 0 ? null : (RoleGroupInfo)groups[0];
        }

        public static ArrayList GetRoleGroups(int portalId)
        {
            return CBO.FillCollection(HostData.Query("SELECT RoleGroupID, PortalID, RoleGroupName, Description FROM {databaseOwner}{objectQualifier}RoleGroups WHERE PortalID = @p0 ORDER BY RoleGroupName",
                portalId).CreateDataReader(), typeof(RoleGroupInfo));
        }

        /// <summary>Makes the user a member of the role (once); the expiry date is not kept.</summary>
        public void AddUserRole(int PortalID, int UserId, int RoleId, System.DateTime ExpiryDate)
        {
            if (GetUserRole(PortalID, UserId, RoleId) == null)
            {
                HostData.Execute("INSERT INTO {databaseOwner}{objectQualifier}UserRoles (UserID, RoleID) SELECT @p0, RoleID FROM {databaseOwner}{objectQualifier}Roles " +
                    "WHERE RoleID = @p1 AND PortalID = @p2", UserId, RoleId, PortalID);
            }
        }

        /// <summary>The user's roles in every portal, with their state and dates (the role provider's).</summary>
        public System.Collections.Generic.IList<UserRoleInfo> GetUserRoles(UserInfo user, bool includePrivate)
        {
            // In this stub includePrivate is ignored, so every role the provider returns comes
            // back; in DNN, false leaves out the roles that are not public.
            return RoleProvider.Instance().GetUserRoles(user);
        }
    }
}
