/*
 * Request and response types for user imports and their schedules. SaveFileImportRequest carries
 * every import option together with a schedule, and ScheduleRequest carries only the schedule of
 * an existing entry. The two table responses each hold a page of schedules or of schedule log
 * rows.
 */
using System;
using System.Collections.Generic;

namespace ZalneLix.UMS_Pro.Domain
{
    public class SaveFileImportRequest
    {
        public int PortalId { get; set; }
        /// <summary>
        /// Most options are typed as string, including ones named like flags, sizes or dates. Any
        /// conversion to bool, number or date therefore happens outside this class.
        /// </summary>
        public string ImportMode { get; set; }
        public string DataInfo { get; set; }
        public string AdditionalRoles { get; set; }
        public string ExpiryDate { get; set; }
        public string Duplicates { get; set; }
        public string UpdatePassword { get; set; }
        public string EmailNoti { get; set; }
        public string EnableAuditTracking { get; set; }
        public string GeneratePass { get; set; }
        public string RadioGeneratePass { get; set; }
        public string GeneratePassAuthorized { get; set; }
        public string PackageSize { get; set; }
        public string FilledFields { get; set; }
        public string TaskName { get; set; }
        public string ImportFile { get; set; }
        public string RadioImportFile { get; set; }
        public string LocalFilePath { get; set; }
        public string FtpHost { get; set; }
        public string FtpUsername { get; set; }
        public string FtpPass { get; set; }
        public string FtpFileName { get; set; }
        public string ImportDeleteAfterDown { get; set; }
        public string DuplicatesSuffix { get; set; }
        public string RadioSendNotification { get; set; }
        public string ImportEmailTemplates { get; set; }
        public bool IsMapped { get; set; }
        public string FileNameInfo { get; set; }
        public bool SchedulerEnabled { get; set; }
        /// <summary>
        /// The nullable date and time parts stay null when a value is not sent, instead of
        /// defaulting to DateTime.MinValue or zero.
        /// </summary>
        public DateTime? StartingDate { get; set; }
        public TimeSpan? StartTime { get; set; }
        public DateTime? EndingDate { get; set; }
        public TimeSpan? EndTime { get; set; }
        public string SpecifyWhen { get; set; }
        /// <summary>
        /// DaysOfWeek, NumberRepeat and RepeatPeriod describe recurrence; the day list stays null
        /// when it is not set.
        /// </summary>
        public List<int> DaysOfWeek { get; set; }
        public int NumberRepeat { get; set; }
        public string RepeatPeriod { get; set; }
    }

    /// <summary>
    /// The properties draw, recordsTotal, recordsFiltered and data use the key names DataTables
    /// reads from a server-side response.
    /// </summary>
    public class ScheduleTableResponse
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<Entities.ScheduleInfo> data { get; set; }
    }

    public class ScheduleLogTableResponse
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<Entities.ScheduleLogInfo> data { get; set; }
    }

    public class ScheduleRequest
    {
        /// <summary>
        /// ScheduleId names the schedule to change, while Activate and the timing fields repeat the
        /// ones on SaveFileImportRequest.
        /// </summary>
        public int ScheduleId { get; set; }
        public bool Activate { get; set; }
        public DateTime? StartingDate { get; set; }
        public TimeSpan? StartTime { get; set; }
        public DateTime? EndingDate { get; set; }
        public TimeSpan? EndTime { get; set; }
        public string SpecifyWhen { get; set; }
        public List<int> DaysOfWeek { get; set; }
        public int NumberRepeat { get; set; }
        public string RepeatPeriod { get; set; }
    }
}
