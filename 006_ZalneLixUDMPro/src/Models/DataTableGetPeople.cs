/*
 * Serves one page of people records to a DataTables grid through UDMPeopleRepository.
 * YourCustomSearchFunc unpacks the search text, offset, page size and first sort column and
 * direction. It passes them, with the three filter triples, category name, module id, current
 * module id and portal id, to GetDataFromDbase. That method fetches the page rows, a filtered
 * count built from the same arguments, and a total for the module and category alone.
 */
using ZalneLix.UDM_Pro.Components;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ZalneLix.UDM_Pro.Models
{
    public class DataTableGetPeople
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
                // Example: order[0] with column 3 and dir "DESC" gives sortBy = columns[3].data
                // and orderBy "desc"; without order both stay empty strings.
                sortBy = model.columns[model.order[0].column].data;
                orderBy = model.order[0].dir.ToLower();
            }

            // The direction goes into the sortBy slot and the column name into the orderBy slot;
            // GetDataFromDbase reverses them again on its repository calls.
            var result = GetDataFromDbase(searchBy, take, skip, orderBy, sortBy, out filteredResultsCount, out totalResultsCount,
                model.firstFilter, model.secondFilter, model.thirdFilter,
                model.operatorFirstFilter, model.operatorSecondFilter, model.operatorThirdFilter,
                model.inputFirstFilter, model.inputSecondFilter, model.inputThirdFilter, model.CategoryName, model.ModuleId, model.CurrentModuleId, model.PortalId);

            // A null result becomes an empty list, so callers always get a list.
            if (result == null)
            {
                return new List<dynamic>();
            }
            return result;
        }

        /// <summary>
        /// The parameter sortBy carries the direction and orderBy the column name, because of the
        /// argument order in YourCustomSearchFunc.
        /// </summary>
        public List<dynamic> GetDataFromDbase(string searchBy, int take, int skip, string sortBy, string orderBy, out int filteredResultsCount, out int totalResultsCount,
            string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter,
            string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter,
            string inputThirdFilter, string categoryName, int moduleId, int currentModuleId, int portalId)
        {
            // GetAllPeopleView and CountFilteredPeopleView receive identical arguments, paging
            // included, with the column name first and the direction second.
            var result = peopleRepo.GetAllPeopleView(searchBy, orderBy, sortBy, skip, take,
                firstFilter, secondFilter, thirdFilter, operatorFirstFilter,
                operatorSecondFilter, operatorThirdFilter, inputFirstFilter, inpuSecondFilter, inputThirdFilter, categoryName, moduleId, currentModuleId, portalId).ToList();
            // search the dbase taking into consideration table sorting and paging
            filteredResultsCount = peopleRepo.CountFilteredPeopleView(searchBy, orderBy, sortBy, skip, take,
                firstFilter, secondFilter, thirdFilter, operatorFirstFilter,
                operatorSecondFilter, operatorThirdFilter, inputFirstFilter, inpuSecondFilter, inputThirdFilter, categoryName, moduleId, currentModuleId, portalId); // when datatable has a search box, this will return the number of records searched for, else all records in db
            // Only moduleId and categoryName reach this total, so search text, filters,
            // currentModuleId and portalId cannot change it.
            totalResultsCount = peopleRepo.CountAllPeopleView(moduleId, categoryName); // total in database
            return result;
        }
    }
}
