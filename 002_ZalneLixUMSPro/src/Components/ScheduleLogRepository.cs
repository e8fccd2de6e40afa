/*
 * Backs a paged, searchable view of one schedule's log entries. GetAllData returns a page,
 * CountFilteredData counts the entries that match the search, and CountAllData counts every entry
 * of the schedule regardless of search.
 */
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Data;
using DotNetNuke.Common.Utilities;
using System.Data;
using System.Data.SqlClient;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Components.QueryAndActions;
using Microsoft.ApplicationBlocks.Data;


namespace ZalneLix.UMS_Pro.Components
{
    public class ScheduleLogRepository : EntityRepository<ScheduleLogInfo>, IScheduleLogRepository
    {
        public List<ScheduleLogInfo> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take, int scheduleId)
        {
            List<ScheduleLogInfo> list = new List<ScheduleLogInfo>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Arguments bind to the procedure by position, so Take precedes Skip here even
                // though the method lists Skip first.
                list = ctx.ExecuteQuery<ScheduleLogInfo>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_SearchScheduleLog", Take, Skip, SortOrder, OrderBy, Search, scheduleId).ToList();
            }
            return list;
        }

        public int CountFilteredData(string Search, int scheduleId)
        {
            int count = 0;
            using (IDataContext ctx = DataContext.Instance())
            {
                // Uses the same search text as GetAllData without paging, so the result sizes the
                // filtered pager.
                count = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_SearchScheduleLogCount", Search, scheduleId);
            }

            return count;
        }

        public int CountAllData(int scheduleId)
        {
            int count = 0;
            using (IDataContext ctx = DataContext.Instance())
            {
                // A count query always returns one row; 0 means the schedule has no log entries.
                count = ctx.ExecuteSingleOrDefault<int>(CommandType.Text, "select count(schedulelogId) from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ScheduleLog where scheduleId = @0", scheduleId);
            }
            return count;
        }
    }
}
