/*
 * Internal repository contract for ScheduleInfo that adds a paged, searched and sorted list with
 * filtered and total counts.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IScheduleRepository : IEntityRepository<ScheduleInfo>
    {
        List<ScheduleInfo> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take);
        int CountFilteredData(string Search);
        int CountAllData();
    }
}
