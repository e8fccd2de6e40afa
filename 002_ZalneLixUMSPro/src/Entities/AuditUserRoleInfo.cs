/*
 * One audit row tying a user to a role at a point in time, with IsRoleAdded as a flag and the
 * editor's id. Names and a formatted date are read-only extras that are never written back.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_Audit_UserRole")]
    [PrimaryKey("AuditUserRoleId", AutoIncrement = true)]
    public class AuditUserRoleInfo
    {
        public int AuditUserRoleId { get; set; }
        public int RoleId { get; set; }
        public int UserId { get; set; }
        public int LastModifiedByUserID { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        public bool IsRoleAdded { get; set; }

        /// <summary>
        /// Computed from LastModifiedOnDate in the current culture's short date and time formats,
        /// with a space between them.
        /// </summary>
        [ReadOnlyColumn] public string LastModifiedOnDateStr { get { return this.LastModifiedOnDate.ToShortDateString() + " " + this.LastModifiedOnDate.ToShortTimeString(); } }
        [ReadOnlyColumn] public string LastModifiedByUserName { get; set; }
        [ReadOnlyColumn] public string UserName { get; set; }
        [ReadOnlyColumn] public string RoleName { get; set; }
    }
}
