/*
 * One audit row for a change to a profile property. It stores the property definition id, the
 * user, who made the change and when, and the old and new values; the read-only columns carry
 * names filled in when rows are read.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_Audit_Profile")]
    [PrimaryKey("AuditProfileId", AutoIncrement = true)]
    public class AuditProfileInfo
    {
        public int AuditProfileId { get; set; }
        public int PropertyDefinitionID { get; set; }
        public int LastModifiedByUserID { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        public string PropertyValueOld { get; set; }
        public string PropertyValueNew { get; set; }
        public int UserId { get; set; }


        /// <summary>
        /// Has no setter, so ReadOnlyColumn keeps the mapper from writing it; the output is the
        /// culture's short date, one space, then short time.
        /// </summary>
        [ReadOnlyColumn] public string LastModifiedOnDateStr { get { return this.LastModifiedOnDate.ToShortDateString() + " " + this.LastModifiedOnDate.ToShortTimeString(); } }
        [ReadOnlyColumn] public string UserName { get; set; }
        [ReadOnlyColumn] public string PropertyName { get; set; }
        [ReadOnlyColumn] public string LastModifiedByUserName { get; set; }
    }
}
