/*
 * Holds a task id to delete, and a list of tasks with the total page count and an OK flag.
 */
using ZalneLix.UMS_Pro.Entities;
using System.Collections.Generic;

namespace ZalneLix.UMS_Pro.Domain.Tasks
{
  public class DeleteTaskRequest
  {
    public int TaskId { get; set; }
  }

  public class GetTasksResponse
  {
    public List<TaskInfo> Tasks { get; set; }
    public int TotalPages { get; set; }
    public bool OK { get; set; }
  }
}
