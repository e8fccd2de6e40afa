using System.Collections.Generic;
using System.Linq;
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Entities;
using Newtonsoft.Json;

namespace ZalneLix.UMS_Pro.Models
{
    /// <summary>
    /// Serves one page of run-log rows for a DataTables grid, limited to the schedule given in the
    /// request, together with the filtered and total counts the grid needs for its pager.
    /// </summary>
    public class DataTableAjaxScheduleLog
    {
        private readonly ScheduleLogRepository schedulerRepo = new ScheduleLogRepository();

        /// <summary>
        /// Handles request from the DataTable and manually searches in a list of data. 
        /// Then returns results as a list
        /// </summary>
        public List<ScheduleLogInfo> YourCustomSearchFunc(SchedulerLogResultsModel model, out int filteredResultsCount, out int totalResultsCount){
            /* Get search value */
            var search = model.search?.value;

            /* Get take and skip parameters, number of rows user wants to download and number of rows to skip of the result */
            var take = model.length;
            var skip = model.start;

            /* Get sort order */
            string sortColumnName = "";
            string sortDirection = "";

            // Only the first sort entry is used; its column index must be inside the columns list,
            // or the lookup throws.
            if(model.order != null){
                sortColumnName = model.columns[model.order[0].column].data;
                sortDirection = model.order[0].dir.ToLower();
            }

            // The direction is passed as sortBy and the column name as orderBy, so
            // GetDataFromDbase receives them swapped by name.
            List<ScheduleLogInfo> result = GetDataFromDbase(search, take, skip,
                sortDirection, sortColumnName, out filteredResultsCount, out totalResultsCount,model.scheduleId);

            if(result == null)
                return new List<ScheduleLogInfo>();
            
            return result;
        }

        public List<ScheduleLogInfo> GetDataFromDbase(string searchBy, int take, int skip, string sortBy, string orderBy,
            out int filteredResultsCount, out int totalResultsCount, int scheduleId){
            List<ScheduleLogInfo> result = schedulerRepo.GetAllData(searchBy, orderBy, sortBy,
                skip, take, scheduleId).ToList();

            // Both counts are scoped to the same schedule as the page, so the pager numbers match
            // the rows shown.
            filteredResultsCount = schedulerRepo.CountFilteredData(searchBy, scheduleId);
            totalResultsCount = schedulerRepo.CountAllData(scheduleId);
            return result;
        }
    }
}
