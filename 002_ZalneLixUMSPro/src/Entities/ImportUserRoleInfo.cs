/*
 * A user-role link staged by an import, with ids, names and trial usage.
 */
using DotNetNuke.ComponentModel.DataAnnotations;
using System;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_ImportUserRoles")]
    [PrimaryKey("ImportUserRoleId", AutoIncrement = true)]
    public class ImportUserRoleInfo
    {
        public int ImportUserRoleId { get; set; }
        public int UserRoleId { get; set; }
        public int UserId { get; set; }
        public int RoleId { get; set; }
        /// <summary>
        /// Both dates are nullable, so a link may carry no expiry or effective date.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }
        public bool IsTrialUsed { get; set; }
        public int ImportId { get; set; }
        public string RoleName { get; set; }
        public string Username { get; set; }
        public DateTime? EffectiveDate { get; set; }
    }
}
