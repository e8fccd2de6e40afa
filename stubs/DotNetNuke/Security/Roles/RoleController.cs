// Stand-in for DNN's RoleController: users' roles (the Roles and UserRoles tables).
using System.Collections;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Users
{
    public class UserRoleInfo
    {
        public int UserRoleID { get; set; }
        public int UserID { get; set; }
        public int RoleID { get; set; }
        public int PortalID { get; set; }
        public string RoleName { get; set; }
    }
}

namespace DotNetNuke.Security.Roles
{
    using DotNetNuke.Entities.Users;

    public class RoleController
    {
        /// <summary>The user's membership of the portal's role, or null.</summary>
        public UserRoleInfo GetUserRole(int portalId, int userId, int roleId)
        {
            ArrayList roles = CBO.FillCollection(HostData.Query("SELECT ur.UserRoleID, ur.UserID, ur.RoleID, r.PortalID, r.RoleName " +
                "FROM {databaseOwner}{objectQualifier}UserRoles ur JOIN {databaseOwner}{objectQualifier}Roles r ON r.RoleID = ur.RoleID " +
                "WHERE r.PortalID = @p0 AND ur.UserID = @p1 AND ur.RoleID = @p2", portalId, userId, roleId).CreateDataReader(), typeof(UserRoleInfo));
            return roles.Count == 0 ? null : (UserRoleInfo)roles[0];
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

        /// <summary>The portal's roles by name.</summary>
        public System.Collections.Generic.IList<RoleInfo> GetRoles(int portalId)
        {
            System.Collections.Generic.List<RoleInfo> roles = new System.Collections.Generic.List<RoleInfo>();
            foreach (RoleInfo role in CBO.FillCollection(HostData.Query("SELECT RoleID, PortalID, RoleName FROM {databaseOwner}{objectQualifier}Roles WHERE PortalID = @p0 ORDER BY RoleName",
                portalId).CreateDataReader(), typeof(RoleInfo)))
            {
                roles.Add(role);
            }
            return roles;
        }
    }
}
