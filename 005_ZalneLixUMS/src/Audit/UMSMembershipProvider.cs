using System;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Audit
{
    /// <summary>
    /// DNN's membership provider with the audit of the user fields: when a user is saved, each audited field whose
    /// value changed (the portal's UserAuditSettings) gets an Audit_Users row with the old and the new value.
    /// </summary>
    public class UMSMembershipProvider : AspNetMembershipProvider
    {
        public override void UpdateUser(UserInfo user)
        {
            UserInfo stored = GetUser(user.PortalID, user.UserID);
            if (stored != null)
            {
                UserAuditSettings settings = UserAuditDictionary.GetUserAuditSettings(user.PortalID);
                int modifiedBy = UserController.GetCurrentUserInfo().UserID;
                auditField(settings.EnableFirstName, "FirstName", stored.FirstName, user.FirstName, user.UserID, modifiedBy);
                auditField(settings.EnableLastName, "LastName", stored.LastName, user.LastName, user.UserID, modifiedBy);
                auditField(settings.EnableDisplayName, "DisplayName", stored.DisplayName, user.DisplayName, user.UserID, modifiedBy);
                auditField(settings.EnableEmail, "Email", stored.Email, user.Email, user.UserID, modifiedBy);
            }
            base.UpdateUser(user);
        }

        private static void auditField(bool enabled, string fieldName, string oldValue, string newValue, int userId, int modifiedBy)
        {
            if (enabled && (oldValue ?? string.Empty) != (newValue ?? string.Empty))
            {
                new ZalneLix_UMS_Audit_UsersController().Add(new ZalneLix_UMS_Audit_UsersInfo
                {
                    UserId = userId,
                    FieldName = fieldName,
                    FieldValueOld = oldValue,
                    FieldValueNew = newValue,
                    LastModifiedByUserID = modifiedBy,
                    LastModifiedOnDate = DateTime.Now
                });
            }
        }
    }
}
