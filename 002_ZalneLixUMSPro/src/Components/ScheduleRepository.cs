/*
 * Backs a paged, searchable list of all schedules. GetAllData returns a page, CountFilteredData
 * counts the matching rows, and CountAllData counts every schedule with no search applied.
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
    public class ScheduleRepository : EntityRepository<ScheduleInfo>, IScheduleRepository
    {
        public List<ScheduleInfo> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take)
        {
            List<ScheduleInfo> list = new List<ScheduleInfo>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Take precedes Skip because arguments bind to the procedure's parameters by
                // position, not by name.
                list = ctx.ExecuteQuery<ScheduleInfo>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_SearchSchedule", Take, Skip, SortOrder, OrderBy, Search).ToList();
            }
            return list;
        }

        public int CountFilteredData(string Search)
        {
            int count = 0;
            using (IDataContext ctx = DataContext.Instance())
            {
                // Counts the rows that match the same search as GetAllData, ignoring paging.
                count = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_SearchScheduleCount", Search);
            }

            return count;
        }

        public int CountAllData()
        {
            int count = 0;
            using (IDataContext ctx = DataContext.Instance())
            {
                // No portal or other filter is applied, so every schedule row is counted.
                count = ctx.ExecuteSingleOrDefault<int>(CommandType.Text, "select count(scheduleId) from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Schedule ");
            }
            return count;
        }
    }
}
