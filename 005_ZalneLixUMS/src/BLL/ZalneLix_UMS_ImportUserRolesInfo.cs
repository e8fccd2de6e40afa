/*
 * A staged user-role row of an import; ImportDB stages it with UserRoleId, UserId and RoleId set
 * to -1 and later matches it to users by Username and to portal roles by RoleName.
 */
using System;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// A user's role of an import (table ZalneLix_UMS_ImportUserRoles).
    /// </summary>
    public class ZalneLix_UMS_ImportUserRolesInfo
    {
        public int ImportUserRoleId { get; set; }
        public int UserRoleId { get; set; }
        public int UserId { get; set; }
        public int RoleId { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime EffectiveDate { get; set; }
        public bool IsTrialUsed { get; set; }
        public int ImportId { get; set; }
        public int PackageId { get; set; }
        public string RoleName { get; set; }
        public string Username { get; set; }
    }
}
