/*
 * Reads and changes task records through the DAL2 data context and its stored procedures. Delete,
 * status refresh and update each run one procedure inside their own transaction, which is rolled
 * back and the error rethrown on failure. GetAll runs the status refresh first and only then
 * queries the page, so every listing commits a write before it reads. GetTaskListImportAudit
 * selects the tasks of imports that have audit tracking enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalneLix.UMS_Pro.Entities;
using System.Data;
using DotNetNuke.Data;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS_Pro.Components
{
    public class TasksRepository : EntityRepository<TaskInfo>, ITasksRepository
    {
        public TaskInfo GetItem_ByImportId(Int32 ImportId)
        {
            TaskInfo returnValue = null;

            using (IDataContext ctx = DataContext.Instance())
            {
                // SingleOrDefault returns null when the import has no task, and throws
                // InvalidOperationException if the procedure returns more than one row.
                returnValue = ctx.ExecuteQuery<TaskInfo>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_TasksGet_ByImportId", ImportId).SingleOrDefault();
            }

            return returnValue;
        }

        public List<TaskInfo> GetAll(int PageIndex, string sort, int PageSize, int PortalId, DateTime? DateFrom, DateTime? DateTo, int? UserId, string TaskType, string CultureCode)
        {
            // The refresh runs in its own context and transaction and is committed before the
            // search below opens a new context. An error in the refresh stops the listing.
            RefreshStatuses();

            List<TaskInfo> list;
            using (IDataContext ctx = DataContext.Instance())
            {
                // Arguments bind by position, so this order must match the procedure's parameter
                // list.
                list = ctx.ExecuteQuery<TaskInfo>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_TasksSearch", PageIndex, sort, PageSize, PortalId, DateFrom, DateTo, UserId, TaskType, CultureCode).ToList();
            }

            return list;
        }

        public void DeleteTask(int TaskId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                try
                {
                    ctx.BeginTransaction();
                    ctx.Execute(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_TasksDelete", TaskId);
                    ctx.Commit();
                }
                catch
                {
                    // The bare throw rethrows the original exception with its stack trace after
                    // the rollback.
                    ctx.RollbackTransaction();
                    throw;
                }
            }
        }

        public void RefreshStatuses()
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                try
                {
                    ctx.BeginTransaction();
                    ctx.Execute(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_TasksRefreshStatuses");
                    ctx.Commit();
                }
                catch
                {
                    // The refresh is undone as a whole if the procedure fails, and the error then
                    // reaches GetAll's caller.
                    ctx.RollbackTransaction();
                    throw;
                }
            }
        }

        public void TaskUpdate(Int32 TaskId, DateTime TaskCreatedDate, Int32 CreatedBy, String TaskType, String UserIP, DateTime StartTime, DateTime EndTime, Int32 PortalId, String TaskStatus, String Exception, Boolean IsEnabled)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                try
                {
                    ctx.BeginTransaction();
                    // All eleven values are passed by position, so their order must follow the
                    // procedure's parameter order.
                    ctx.Execute(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_TasksUpdate", TaskId,TaskCreatedDate,CreatedBy,TaskType,UserIP,StartTime,EndTime,PortalId,TaskStatus,Exception,IsEnabled);
                    ctx.Commit();
                }
                catch
                {
                    ctx.RollbackTransaction();
                    throw;
                }
            }
        }

        public List<TaskInfo> GetTaskListImportAudit()
        {
            List<TaskInfo> list = new List<TaskInfo>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Keeps only tasks with status S whose import has EnableAuditTracking set, newest
                // first. Tasks with no matching import row drop out of the inner join.
                list = ctx.ExecuteQuery<TaskInfo>(CommandType.Text, @"select t.* from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Tasks t
                inner join {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Imports i on t.ImportId = i.ImportId
                where i.EnableAuditTracking = 1 and t.TaskStatus = 'S'
                order by t.TaskCreatedDate desc").ToList();
            }

            return list;
        }
    }
}
