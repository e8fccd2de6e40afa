// Stand-in for DNN's module permission checks: here a module has the permissions of its page (TabPermission), and
// super users and the portal's administrators may do all on a module, as in DNN.
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security.Permissions
{
    public class ModulePermissionController
    {
        public static bool HasModuleAccess(SecurityAccessLevel accessLevel, string permissionKey, ModuleInfo module)
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            PortalInfo portal = new PortalController().GetPortal(module.PortalID);
            bool isAdmin = user.IsSuperUser || (user.UserID != -1 && portal != null && user.IsInRole(portal.AdministratorRoleName));
            switch (accessLevel)
            {
                case SecurityAccessLevel.Anonymous:
                    return true;
                case SecurityAccessLevel.View:
                    return isAdmin || PortalSecurity.IsInRoles(module.ModulePermissions.ToString("VIEW"));
                case SecurityAccessLevel.Edit:
                    return isAdmin || PortalSecurity.IsInRoles(module.ModulePermissions.ToString("EDIT"));
                case SecurityAccessLevel.Admin:
                    return isAdmin;
                default:
                    return user.IsSuperUser;
            }
        }
    }
}
