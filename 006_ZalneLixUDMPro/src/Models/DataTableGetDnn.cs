/*
 * Serves one page of portal users to a DataTables grid through UDMPeopleRepository.
 * YourCustomSearchFunc unpacks the search text, offset, page size and first sort column and
 * direction. It hands them, with the three filter triples, the portal id and the role id string,
 * to GetDataFromDbase. That method asks the repository for the page rows, a count matching every
 * search and filter input, and the portal's total. It returns the rows and sends the counts back
 * through the out parameters.
 */
using ZalneLix.UDM_Pro.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ZalneLix.UDM_Pro.Models
{
    public class DataTableGetDnn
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
                // A request sorted on columns[1] with dir "DESC" yields sortBy = columns[1].data
                // and orderBy "desc"; without order both stay empty strings.
                sortBy = model.columns[model.order[0].column].data;
                orderBy = model.order[0].dir.ToLower();
            }

            // Direction is passed in the sortBy slot and the column name in the orderBy slot;
            // GetDataFromDbase swaps them back before calling the repository.
            var result = GetDataFromDbase(searchBy, take, skip, orderBy, sortBy, out filteredResultsCount, out totalResultsCount,
                model.firstFilter, model.secondFilter, model.thirdFilter,
                model.operatorFirstFilter, model.operatorSecondFilter, model.operatorThirdFilter,
                model.inputFirstFilter, model.inputSecondFilter, model.inputThirdFilter, model.PortalId, model.RolesIds);

            // A null result becomes an empty list, so callers always get a list.
            if (result == null)
            {
                return new List<dynamic>();
            }
            return result;
        }

        /// <summary>
        /// Given the call order above, the parameter sortBy holds the direction and orderBy holds
        /// the column name.
        /// </summary>
        public List<dynamic> GetDataFromDbase(string searchBy, int take, int skip, string sortBy, string orderBy, out int filteredResultsCount, out int totalResultsCount,
            string firstFilter, string secondFilter, string thirdFilter, string operatorFirstFilter,
            string operatorSecondFilter, string operatorThirdFilter, string inputFirstFilter, string inpuSecondFilter,
            string inputThirdFilter, int portalId, string rolesIds)
        {   
            // GetAllUsers receives the column name, then the direction. CountFilteredUsers below
            // is handed exactly the same arguments, paging values included.
            var result = peopleRepo.GetAllUsers(searchBy, orderBy, sortBy, skip, take,
                firstFilter, secondFilter, thirdFilter, operatorFirstFilter,
                operatorSecondFilter, operatorThirdFilter, inputFirstFilter, inpuSecondFilter, inputThirdFilter, portalId, rolesIds).ToList();
            
            // search the dbase taking into consideration table sorting and paging
            filteredResultsCount = peopleRepo.CountFilteredUsers(searchBy, orderBy, sortBy, skip, take,
                firstFilter, secondFilter, thirdFilter, operatorFirstFilter,
                operatorSecondFilter, operatorThirdFilter, inputFirstFilter, inpuSecondFilter, inputThirdFilter, portalId, rolesIds); // when datatable has a search box, this will return the number of records searched for, else all records in db
            
            // Only portalId is passed, so search text, filters and role ids cannot affect this
            // total.
            totalResultsCount = peopleRepo.CountAllUsers(portalId); // total in database
            return result;
        }
    }
}
