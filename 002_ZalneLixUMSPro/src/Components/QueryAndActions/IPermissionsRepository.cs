/*
 * Internal repository contract for PermissionsInfo that adds lookups by portal and role ids,
 * optionally narrowed by action type, plus the list of action permission names.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IPermissionsRepository : IEntityRepository<PermissionsInfo>
    {
        List<PermissionsInfo> GetPermissions(int portalId, int actionType, List<int> roleIds);
        List<PermissionsInfo> GetAllPermissions(int portalId, List<int> roleIds);
        List<PermissionsInfo> GetActionsPermissionNames();
    }
}
