using System;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Audit
{
    /// <summary>
    /// DNN's role provider with the audit of the users' roles: a user put in or taken out of a role gets an
    /// Audit_UserRole row, as the portal's RoleAuditSettings enable.
    /// </summary>
    public class UMSRoleProvider : DNNRoleProvider
    {
        public override bool AddUserToRole(int portalId, UserInfo user, UserRoleInfo userRole)
        {
            bool added = base.AddUserToRole(portalId, user, userRole);
            if (added && RoleAuditDictionary.GetRoleAuditSettings(portalId).EnableAddUserRole)
            {
                audit(userRole.RoleID, user.UserID, true);
            }
            return added;
        }

        public override void RemoveUserFromRole(int portalId, UserInfo user, UserRoleInfo userRole)
        {
            base.RemoveUserFromRole(portalId, user, userRole);
            if (RoleAuditDictionary.GetRoleAuditSettings(portalId).EnableDeleteUserRole)
            {
                audit(userRole.RoleID, user.UserID, false);
            }
        }

        private static void audit(int roleId, int userId, bool isRoleAdded)
        {
            new ZalneLix_UMS_Audit_UserRoleController().Add(new ZalneLix_UMS_Audit_UserRoleInfo
            {
                RoleId = roleId,
                UserId = userId,
                IsRoleAdded = isRoleAdded,
                LastModifiedByUserID = UserController.GetCurrentUserInfo().UserID,
                LastModifiedOnDate = DateTime.Now
            });
        }
    }
}
