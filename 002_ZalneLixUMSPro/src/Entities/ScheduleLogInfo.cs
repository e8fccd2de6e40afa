/*
 * DAL2 record of one schedule run, keyed by an auto-incremented ScheduleLogId. CreatedDateStr is a
 * ReadOnlyColumn, so it is read for display but never written, and its format follows the current
 * culture.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_ScheduleLog")]
    [PrimaryKey("ScheduleLogId", AutoIncrement = true)]
    public class ScheduleLogInfo
    {
        public int ScheduleLogId { get; set; }
        public int ScheduleId { get; set; }
        public int ActionId { get; set; }
        public int TaskId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string ErrorMessage { get; set; }

        // Read-Only
        [ReadOnlyColumn]
        public string CreatedDateStr { get { return CreatedDate.ToShortDateString() + " " + CreatedDate.ToShortTimeString(); } }
    }
}
