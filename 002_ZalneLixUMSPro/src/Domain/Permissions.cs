/*
 * Carries permission data between the web layer and the permission store. PermissionsRequest holds
 * a portal, role ids and action fields, and PermissionsResponse returns actions, roles,
 * permissions and portals together with an OK flag.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Domain
{
    public class PermissionsRequest
    {
        public int PortalId { get; set; }
        public List<int> RoleIds { get; set; }
        public int ActionId { get; set; }
        public int ActionType { get; set; }
        public string ActionName { get; set; }
        public bool IsActive { get; set; }
        public bool Included { get; set; }
        public bool Excluded { get; set; }
        public List<int> AvailablePortal { get; set; }
        public bool SavePortal { get; set; }
    }

    public class PermissionsResponse
    {
        public bool OK { get; set; }
        public int PortalId { get; set; }
        public List<ActionsPermissions> ActionsPermission { get; set; }
        public List<UMSRoleInfo> RolesList { get; set; }
        public List<PermissionsInfo> PermissionsList { get; set; }
        /// <summary>
        /// This is a non-generic ArrayList, so its items come out typed as object.
        /// </summary>
        public System.Collections.ArrayList PortalsList { get; set; }
    }
}
