using System.Collections.Generic;
using System.Linq;
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Entities;
using Newtonsoft.Json;

namespace ZalneLix.UMS_Pro.Models
{
    /// <summary>
    /// Serves one page of scheduled tasks to a DataTables grid, with the filtered and unfiltered
    /// counts used for paging.
    /// </summary>
    public class DataTableAjaxSchedule
    {
        private readonly ScheduleRepository schedulerRepo = new ScheduleRepository();

        /// <summary>
        /// Handles request from the DataTable and manually searches in a list of data. 
        /// Then returns results as a list
        /// </summary>
        public List<ScheduleInfo> YourCustomSearchFunc(ScheduleResultsModel model, out int filteredResultsCount, out int totalResultsCount){
            /* Get search value */
            var search = model.search?.value;

            /* Get take and skip parameters, number of rows user wants to download and number of rows to skip of the result */
            var take = model.length;
            var skip = model.start;

            /* Get sort order */
            string sortColumnName = "";
            string sortDirection = "";

            // Only the first sort entry is honoured, and its column index must fall inside the
            // columns list or the lookup throws.
            if(model.order != null){
                sortColumnName = model.columns[model.order[0].column].data;
                sortDirection = model.order[0].dir.ToLower();
            }
            // The direction travels in the sortBy slot and the column name in orderBy; the
            // repository call reverses them back.
            List<ScheduleInfo> result = GetDataFromDbase(search, take, skip,
                sortDirection, sortColumnName, out filteredResultsCount, out totalResultsCount);

            if(result == null)
                return new List<ScheduleInfo>();
            
            return result;
        }

        public List<ScheduleInfo> GetDataFromDbase(string searchBy, int take, int skip, string sortBy, string orderBy,
            out int filteredResultsCount, out int totalResultsCount){
            List<ScheduleInfo> result = schedulerRepo.GetAllData(searchBy, orderBy, sortBy,
                skip, take).ToList();

            filteredResultsCount = schedulerRepo.CountFilteredData(searchBy);
            // The total ignores the search text, so it stays the same while the user types a
            // filter.
            totalResultsCount = schedulerRepo.CountAllData();
            return result;
        }
    }
}
