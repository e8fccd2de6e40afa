/*
 * Loads permission rows for a portal and a set of role ids, each joined to its action row in
 * ActionsPermissions. Variants narrow the rows further by action type or by action name, and one
 * call reads the action list on its own. Every call opens its own DataContext and maps the
 * selected columns onto PermissionsInfo.
 */
using ZalneLix.UMS_Pro.Components.QueryAndActions;
using ZalneLix.UMS_Pro.Entities;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZalneLix.UMS_Pro.Components
{
    public class PermissionsRepository : EntityRepository<PermissionsInfo>, IPermissionsRepository
    {
        public List<PermissionsInfo> GetPermissions(int portalId, int actionType, List<int> roleIds)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // The inner join drops any permission whose ActionId has no row in
                // ActionsPermissions. roleIds is bound as the in-list, so rows for every listed
                // role come back in one result.
                return ctx.ExecuteQuery<PermissionsInfo>(CommandType.Text,
                    "select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Permissions p" +
                @"
                inner join {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ActionsPermissions ap on p.ActionId = ap.ActionId" +
                @"
                where p.PortalId = @0 and p.ActionType = @1 and p.RoleId in (@2)", portalId, actionType, roleIds).ToList();
            }
        }

        public List<PermissionsInfo> GetAllPermissions(int portalId, List<int> roleIds)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // Uses the same join and role filter as GetPermissions but without the action type
                // condition, so every action's permissions for these roles come back.
                return ctx.ExecuteQuery<PermissionsInfo>(CommandType.Text,
                    "select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Permissions p" +
                @"
                inner join {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ActionsPermissions ap on p.ActionId = ap.ActionId" +
                @"
                where p.PortalId = @0  and p.RoleId in (@1)", portalId, roleIds).ToList();
            }
        }

        public List<PermissionsInfo> GetPermissionByActionNameForUser(int portalId, string actionName, List<int> roleIds)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // Filters on ap.ActionName from the joined action table instead of on the
                // permission row's action type.
                return ctx.ExecuteQuery<PermissionsInfo>(CommandType.Text,
                    "select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Permissions p" +
                @"
                inner join {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ActionsPermissions ap on p.ActionId = ap.ActionId" +
                @"
                where p.PortalId = @0 and ap.ActionName = @1 and p.RoleId in (@2)", portalId, actionName, roleIds).ToList();
            }
        }

        public List<PermissionsInfo> GetActionsPermissionNames()
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // This query has no filter and no join. Every action row is mapped onto
                // PermissionsInfo, so properties without a matching column keep their default
                // values.
                return ctx.ExecuteQuery<PermissionsInfo>(CommandType.Text,
                    "select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ActionsPermissions").ToList();
            }
        }
    }
}
