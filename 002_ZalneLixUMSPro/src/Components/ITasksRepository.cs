/*
 * Repository contract for TaskInfo records. It adds a lookup by import id, a paged and sorted list
 * filtered by portal, type and culture, with nullable date and user filters, plus deletion, a
 * full-field update, a status refresh and the import-audit task list.
 */
using System;
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    public interface ITasksRepository : IEntityRepository<TaskInfo>
    {
        TaskInfo GetItem_ByImportId(int ImportId);
        List<TaskInfo> GetAll(int PageIndex, string sort, int PageSize, int PortalId, DateTime? DateFrom, DateTime? DateTo, int? UserId, string TaskType, string CultureCode);
        void DeleteTask(int TaskId);
        void RefreshStatuses();
        void TaskUpdate(int TaskId, DateTime TaskCreatedDate, int CreatedBy, string TaskType, string UserIP, DateTime StartTime, DateTime EndTime, int PortalId, string TaskStatus, string Exception, bool IsEnabled);
        List<TaskInfo> GetTaskListImportAudit();
    }
}
