/*
 * DAL2 mapping for a stored task file. AutoIncrement is false, so the caller must set TaskId
 * before insert.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_TasksFiles")]
    [PrimaryKey("TaskId", AutoIncrement = false)]
    public class TaskFileInfo {
      public int TaskId { get; set; }
      public Guid FileGuid { get; set; }
      public byte[] FileData { get; set; }
      public bool IsZipped { get; set; }
      public string FileExt { get; set; }
    }
}
