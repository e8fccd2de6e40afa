/*
 * Internal repository contract for ScheduleLogInfo that adds a paged, searched and sorted list for
 * one schedule with filtered and total counts.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IScheduleLogRepository : IEntityRepository<ScheduleLogInfo>
    {
        List<ScheduleLogInfo> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take, int scheduleId);
        int CountFilteredData(string Search, int scheduleId);
        int CountAllData(int scheduleId);
    }
}
