// Stand-in for DNN's page permissions: the roles that may view a page (the TabPermission table).
using System.Collections;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;

namespace DotNetNuke.Security.Permissions
{
    public class TabPermissionInfo
    {
        public int TabID { get; set; }

        public int RoleID { get; set; }

        /// <summary>The role's name; DNN's pseudo-roles -1 and -3 are "All Users" and "Unauthenticated Users".</summary>
        public string RoleName { get; set; }

        public string PermissionKey { get; set; }
    }

    public class TabPermissionCollection : CollectionBase
    {
        public void Add(TabPermissionInfo permission)
        {
            List.Add(permission);
        }

        /// <summary>The names of the roles that have the permission, each followed by ';'.</summary>
        public string ToString(string key)
        {
            System.Text.StringBuilder roles = new System.Text.StringBuilder();
            foreach (TabPermissionInfo permission in List)
            {
                if (permission.PermissionKey == key)
                {
                    roles.Append(permission.RoleName).Append(';');
                }
            }
            return roles.ToString();
        }
    }

    public class TabPermissionController
    {
        public static TabPermissionCollection GetTabPermissions(int tabId, int portalId)
        {
            TabPermissionCollection permissions = new TabPermissionCollection();
            IDataReader reader = HostData.Query("SELECT tp.TabID, tp.RoleID, tp.PermissionKey, " +
                "CASE tp.RoleID WHEN -1 THEN 'All Users' WHEN -3 THEN 'Unauthenticated Users' ELSE r.RoleName END AS RoleName " +
                "FROM {databaseOwner}{objectQualifier}TabPermission tp LEFT JOIN {databaseOwner}{objectQualifier}Roles r ON r.RoleID = tp.RoleID " +
                "WHERE tp.TabID = @p0", tabId).CreateDataReader();
            foreach (TabPermissionInfo permission in CBO.FillCollection(reader, typeof(TabPermissionInfo)))
            {
                permissions.Add(permission);
            }
            return permissions;
        }
    }
}
