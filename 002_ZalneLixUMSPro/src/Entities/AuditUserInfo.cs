/*
 * One audit row for a change to a named user field. It records the old and new values, the
 * editor's id and the time; display names and a formatted date are read-only extras.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_Audit_Users")]
    [PrimaryKey("AuditUserId", AutoIncrement = true)]
    public class AuditUserInfo
    {
        public int AuditUserId { get; set; }
        public int UserId { get; set; }
        public string FieldName { get; set; }
        public int LastModifiedByUserID { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        public string FieldValueOld { get; set; }
        public string FieldValueNew { get; set; }

        /// <summary>
        /// Built from LastModifiedOnDate on each read; it has no setter, and ReadOnlyColumn keeps
        /// it out of inserts and updates.
        /// </summary>
        [ReadOnlyColumn] public string LastModifiedOnDateStr { get { return this.LastModifiedOnDate.ToShortDateString() + " " + this.LastModifiedOnDate.ToShortTimeString(); } }
        [ReadOnlyColumn] public string LastModifiedByUsername { get; set; }
        [ReadOnlyColumn] public string UserName { get; set; }

    }
}
