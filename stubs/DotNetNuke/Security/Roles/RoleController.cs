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
    }
}

namespace DotNetNuke.Security.Roles
{
    using DotNetNuke.Entities.Users;

    public class RoleController : DotNetNuke.Framework.ServiceLocator<IRoleController, RoleController>, IRoleController
    {
        /// <summary>The user's membership of the portal's role, or null.</summary>
        public UserRoleInfo GetUserRole(int portalId, int userId, int roleId)
        {
            ArrayList roles = CBO.FillCollection(HostData.Query("SELECT ur.UserRoleID, ur.UserID, ur.RoleID, r.PortalID, r.RoleName " +
                "FROM {databaseOwner}{objectQualifier}UserRoles ur JOIN {databaseOwner}{objectQualifier}Roles r ON r.RoleID = ur.RoleID " +
                "WHERE r.PortalID = @p0 AND ur.UserID = @p1 AND ur.RoleID = @p2", portalId, userId, roleId).CreateDataReader(), typeof(UserRoleInfo));
            return roles.Count == 0 ? null : (UserRoleInfo)roles[0];
        }

        /// <summary>The portal's roles.</summary>
        public System.Collections.Generic.IList<RoleInfo> GetRoles(int portalId)
        {
            System.Collections.Generic.List<RoleInfo> roles = new System.Collections.Generic.List<RoleInfo>();
            foreach (RoleInfo role in CBO.FillCollection(HostData.Query("SELECT RoleID, PortalID, RoleName FROM {databaseOwner}{objectQualifier}Roles WHERE PortalID = @p0 ORDER BY RoleName", portalId).CreateDataReader(), typeof(RoleInfo)))
            {
                roles.Add(role);
            }
            return roles;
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

        /// <summary>The portal's roles by name (RoleInfo).</summary>
        public ArrayList GetPortalRoles(int PortalId)
        {
            return CBO.FillCollection(HostData.Query("SELECT RoleID, PortalID, RoleName FROM {databaseOwner}{objectQualifier}Roles WHERE PortalID = @p0 ORDER BY RoleName",
                PortalId).CreateDataReader(), typeof(RoleInfo));
        }

        /// <summary>The portal's role of that name, or null.</summary>
        public RoleInfo GetRoleByName(int portalId, string roleName)
        {
            ArrayList roles = CBO.FillCollection(HostData.Query("SELECT RoleID, PortalID, RoleName FROM {databaseOwner}{objectQualifier}Roles WHERE PortalID = @p0 AND RoleName = @p1",
                portalId, roleName).CreateDataReader(), typeof(RoleInfo));
            return roles.Count == 0 ? null : (RoleInfo)roles[0];
        }

        public void DeleteUserRole(int portalId, int userId, int roleId)
        {
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserRoles WHERE UserID = @p0 AND RoleID = @p1", userId, roleId);
        }

        /// <summary>The names of the user's roles on the portal.</summary>
        public string[] GetRolesByUser(int userId, int portalId)
        {
            System.Data.DataTable roles = HostData.Query("SELECT r.RoleName FROM {databaseOwner}{objectQualifier}UserRoles ur JOIN {databaseOwner}{objectQualifier}Roles r ON r.RoleID = ur.RoleID " +
                "WHERE ur.UserID = @p0 AND r.PortalID = @p1 ORDER BY r.RoleName", userId, portalId);
            string[] names = new string[roles.Rows.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = (string)roles.Rows[i][0];
            }
            return names;
        }
    }
}
