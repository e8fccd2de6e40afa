/*
 * Works out which module actions a DNN user may perform in a portal, and gives direct SQL access
 * to the action definitions and to the Included/Excluded flags of stored permissions. The three
 * lookup methods share one shape. A superuser gets a built-up list that marks every defined action
 * as included. Any other user is reduced to the distinct ids of approved roles in the requested
 * portal, and those ids go to the shared PermissionsRepository for the real query. The other
 * methods open a DNN data context per call and run raw SQL, with table names built from the
 * {databaseOwner}{objectQualifier} tokens.
 */
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Domain;
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZalneLix.UMS_Pro.Tools
{
    public static class Permissions
    {
        /// <summary>
        /// Created once when the class is first used and shared by every call of every method.
        /// </summary>
        private static readonly PermissionsRepository permRepo = new PermissionsRepository();
        private static readonly UsersRepository usersRepo = new UsersRepository();
        /// <summary>
        /// A superuser gets every defined action with Included set, and actionType is not applied
        /// in that branch; for other users, actionType and their role ids go to the repository
        /// query.
        /// </summary>
        public static List<PermissionsInfo> GetPermissions(int userId, int portalId, int actionType)
        {
            var user = UserController.GetUserById(portalId, userId);
            var rc = new RoleController();
            List<int> roleIds;
            if (user.IsSuperUser)
            {
                var permissionsList = new List<PermissionsInfo>();
                var permissions = permRepo.GetActionsPermissionNames();
                foreach (var perm in permissions)
                {
                    var permission = new PermissionsInfo
                    {
                        ActionName = perm.ActionName,
                        Included = true,
                        ActionType = perm.ActionType
                    };
                    permissionsList.Add(permission);
                }
                return permissionsList;
            }
            else
            {
                // Keeps only roles of this portal whose status is Approved and collapses
                // duplicates; for example, roles 3 (portal 0), 3 again and 5 (portal 1) give [3]
                // for portal 0, and an empty list is passed on as is.
                roleIds = rc.GetUserRoles(user, true).Where(q => q.PortalID == portalId && q.Status == RoleStatus.Approved).Select(q => q.RoleID).Distinct().ToList();
            }
            return permRepo.GetPermissions(portalId, actionType, roleIds);
        }

        public static List<PermissionsInfo> GetAllPermissions(int userId, int portalId)
        {
            var user = UserController.GetUserById(portalId, userId);
            var rc = new RoleController();
            List<int> roleIds;
            if (user.IsSuperUser)
            {
                var permissionsList = new List<PermissionsInfo>();
                var permissions = permRepo.GetActionsPermissionNames();
                // All portal ids returned are joined into one comma string, so portals 0 and 2
                // give "0,2", and that same string is set on every action in the list.
                var portalIds = string.Join(",", usersRepo.GetPortalsByUserId().Select(q => q.PortalId));
                foreach (var perm in permissions)
                {
                    var permission = new PermissionsInfo
                    {
                        ActionName = perm.ActionName,
                        ActionType = perm.ActionType,
                        Included = true,
                        PortalsList = portalIds
                    };
                    permissionsList.Add(permission);
                }
                return permissionsList;
            }
            else
            {
                roleIds = rc.GetUserRoles(user, true).Where(q => q.PortalID == portalId && q.Status == RoleStatus.Approved).Select(q => q.RoleID).Distinct().ToList();
            }
            return permRepo.GetAllPermissions(portalId, roleIds);
        }

        /// <summary>
        /// As in GetPermissions, a superuser receives every action rather than only actionName;
        /// other users get the repository's match for actionName and their role ids.
        /// </summary>
        public static List<PermissionsInfo> GetPermissionByActionName(int userId, int portalId, string actionName)
        {
            var user = UserController.GetUserById(portalId, userId);
            var rc = new RoleController();
            List<int> roleIds;
            if (user.IsSuperUser)
            {
                var permissionsList = new List<PermissionsInfo>();
                var permissions = permRepo.GetActionsPermissionNames();
                foreach (var perm in permissions)
                {
                    var permission = new PermissionsInfo
                    {
                        ActionName = perm.ActionName,
                        ActionType = perm.ActionType,
                        Included = true

                    };
                    permissionsList.Add(permission);
                }
                return permissionsList;
            }
            else
            {
                roleIds = rc.GetUserRoles(user, true).Where(q => q.PortalID == portalId && q.Status == RoleStatus.Approved).Select(q => q.RoleID).Distinct().ToList();
            }
            // The role ids here come from the same portal and Approved filter as in the other two
            // lookups.
            return permRepo.GetPermissionByActionNameForUser(portalId, actionName, roleIds);
        }

        public static List<ActionsPermissions> GetPermissionsActions()
        {
            var actions = new List<ActionsPermissions>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // The inner join leaves out any action whose ActionType has no matching TypeId
                // row, and it adds TypeName to each result.
                actions = ctx.ExecuteQuery<ActionsPermissions>(CommandType.Text, @"select ap.*, at.TypeName from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ActionsPermissions ap
                inner join {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_PermissionType at on ap.ActionType = at.TypeId").ToList();
            }
            return actions;
        }

        public static ActionsPermissions GetPermissionsAction(int actionId)
        {
            var actions = new ActionsPermissions();
            using (IDataContext ctx = DataContext.Instance())
            {
                // ExecuteSingleOrDefault gives null when no row has this ActionId, which replaces
                // the placeholder object created above.
                actions = ctx.ExecuteSingleOrDefault<ActionsPermissions>(CommandType.Text, "select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ActionsPermissions where ActionId = @0", actionId);
            }
            return actions;
        }

        /// <summary>
        /// Clears Included on every permission row for this portal and action, whatever the role,
        /// and leaves Excluded untouched.
        /// </summary>
        public static void ResetIncludedPermissionsByPortalAndAction(int portalId, int actionId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.Text, @"update {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Permissions set Included = 0
                                                    where PortalId = @0 and ActionId = @1 ", portalId, actionId);
            }
        }

        /// <summary>
        /// Clears Excluded on every permission row for this portal and action, and leaves Included
        /// untouched.
        /// </summary>
        public static void ResetExcludedPermissionsByPortalAndAction(int portalId, int actionId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.Text, @"update {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Permissions set Excluded = 0
                                                    where PortalId = @0 and ActionId = @1 ", portalId, actionId);
            }
        }
    }
}
