/*
 * DAL2 mapping for a task row with its timing, status and package progress. Only the members
 * without attributes are written. ReadOnlyColumn members are filled only when a query returns
 * matching columns. TaskCreatedDateStr is an IgnoreColumn built from TaskCreatedDate using the
 * current culture's short date and time.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_Tasks")]
    [PrimaryKey("TaskId", AutoIncrement = true)]
    public class TaskInfo {
      public Int32 TaskId { get; set; }
      public DateTime TaskCreatedDate { get; set; }
      public Int32 CreatedBy { get; set; }
      public string TaskType { get; set; }
      public string UserIP { get; set; }
      public DateTime StartTime { get; set; }
      /// <summary>
      /// EndTime and the ImportId, ExportId and ScheduleId values are nullable, so null marks a
      /// value not set, which is distinct from 0.
      /// </summary>
      public Nullable<DateTime> EndTime { get; set; }
      public Int32 PortalId { get; set; }
      public string TaskStatus { get; set; }
      public Nullable<int> ImportId { get; set; }
      public Nullable<int> ExportId { get; set; }
      /// <summary>
      /// Nothing here keeps PerformedPackagesCount at or below TotalPackagesCount.
      /// </summary>
      public int TotalPackagesCount { get; set; }
      public int PerformedPackagesCount { get; set; }
      public Nullable<int> ScheduleId { get; set; }
      public string Exception { get; set; }
      public bool IsEnabled { get; set; }
      public bool IsTrial { get; set; }
      public string TaskName { get; set; }

      // Async Tasks
      [ReadOnlyColumn]
      public int TotalRows { get; set; }
      [ReadOnlyColumn]
      public string TaskTypeStr { get; set; }
      [ReadOnlyColumn]
      public string TaskStatusStr { get; set; }
      [ReadOnlyColumn]
      public decimal TotalProgress { get; set; }
      [ReadOnlyColumn]
      public Guid TaskGuid { get; set; }
      [ReadOnlyColumn]
      public string PortalName { get; set; }
      [ReadOnlyColumn]
      public string Username { get; set; }
      [IgnoreColumn]
      public string TaskCreatedDateStr { get { return TaskCreatedDate.ToShortDateString() + " " + TaskCreatedDate.ToShortTimeString(); } }
      [ReadOnlyColumn]
      public System.Nullable<int> ExceptionId { get; set; }
  }
}
