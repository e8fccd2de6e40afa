/*
 * Turns a DataTables request into one page of rows from UDMPeopleRepository, plus the two counts
 * the grid needs. YourCustomSearchFunc pulls the search text, page size, offset and first sort
 * column and direction from the model. GetDataFromDbase then makes three repository calls: one for
 * the page, one counting matches for the search, and one counting everything in the module and
 * category. The repository instance is created with the object and shared by both methods.
 */
using ZalneLix.UDM_Pro.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalneLix.UDM_Pro.Models
{
    public class DataTableAjax
    {
        private UDMPeopleRepository peopleRepo = new UDMPeopleRepository();

        public List<dynamic> YourCustomSearchFunc(DataTableDnnModel model, out int filteredResultsCount, out int totalResultsCount)
        {
            var searchBy = (model.search != null) ? model.search.value : null;
            var take = model.length;
            var skip = model.start;

            string sortBy = "";
            string orderBy = "";

            if (model.order != null)
            {
                // Only the first sort entry is used. Its index picks the column's data name:
                // order[0].column 2 gives columns[2].data.
                sortBy = model.columns[model.order[0].column].data;
                orderBy = model.order[0].dir.ToLower();
            }

            // The direction lands in GetDataFromDbase's sortBy parameter and the column name in
            // orderBy. GetDataFromDbase passes them back swapped, so GetAllData receives the
            // column name first and the direction second.
            var result = GetDataFromDbase(searchBy, take, skip, orderBy, sortBy, out filteredResultsCount, out totalResultsCount, model.ModuleId, model.CategoryId);

            // A null result becomes an empty list, so callers always get a list.
            if (result == null)
            {
                return new List<dynamic>();
            }
            return result;
        }

        public List<dynamic> GetDataFromDbase(string searchBy, int take, int skip, string sortBy, string orderBy, out int filteredResultsCount, out int totalResultsCount, int moduleId, int categoryId)
        {
            var result = peopleRepo.GetAllData(searchBy, orderBy, sortBy, skip, take, moduleId, categoryId).ToList();
            // search the dbase taking into consideration table sorting and paging
            filteredResultsCount = peopleRepo.CountFilteredData(searchBy, moduleId, categoryId); // when datatable has a search box, this will return the number of records searched for, else all records in db
            // Only moduleId and categoryId are passed, so search text cannot change this total.
            totalResultsCount = peopleRepo.CountAllData(moduleId, categoryId); // total in database
            return result;
        }
    }
}
