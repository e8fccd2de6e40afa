/*
 * Serves one page of DNN users to a DataTables grid through DnnUsersRepository, scoped by portal.
 * YourCustomSearchFunc takes the search text, offset, page size and first sort column and
 * direction from the request. GetDataFromDbase then returns the page as UserModel rows and sets
 * two counts: one filtered by search and portal, and the portal total. PortalsListInfo, a separate
 * portal id and name pair, sits in the same file.
 */
using ZalneLix.UDM_Pro.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ZalneLix.UDM_Pro.Models
{
    public class TableDnnUsersAjax
    {
        private DnnUsersRepository dnnUsersRepo = new DnnUsersRepository();

        public List<UserModel> YourCustomSearchFunc(DataTablesDnnUsersModel model, out int filteredResultsCount, out int totalResultsCount)
        {
            var searchBy = (model.search != null) ? model.search.value : null;
            var take = model.length;
            var skip = model.start;

            string sortBy = "";
            string orderBy = "";

            if (model.order != null)
            {
                // Example: order[0] with column 0 and dir "ASC" gives sortBy = columns[0].data and
                // orderBy "asc"; without order both stay empty.
                sortBy = model.columns[model.order[0].column].data;
                orderBy = model.order[0].dir.ToLower();
            }

            // The direction goes into the sortBy slot and the column name into orderBy;
            // GetDataFromDbase swaps them back for GetAllUsers.
            var result = GetDataFromDbase(searchBy, take, skip, orderBy, sortBy, out filteredResultsCount, out totalResultsCount, model.PortalId);

            // A null result becomes an empty UserModel list, so callers always get a list.
            if (result == null)
            {
                return new List<UserModel>();
            }
            return result;
        }

        public List<UserModel> GetDataFromDbase(string searchBy, int take, int skip, string sortBy, string orderBy, out int filteredResultsCount, out int totalResultsCount, int PortalId)
        {
            // GetAllUsers receives the column name, then the direction. Unlike the people grids,
            // the filtered count below takes only search text and portal, not sort or paging.
            var result = dnnUsersRepo.GetAllUsers(searchBy, orderBy, sortBy, skip, take, PortalId).ToList();

            // search the dbase taking into consideration table sorting and paging
            filteredResultsCount = dnnUsersRepo.CountFilteredUsers(searchBy, PortalId); // when datatable has a search box, this will return the number of records searched for, else all records in db
            totalResultsCount = dnnUsersRepo.CountAllUsers(PortalId); // total in database
            return result;
        }
    }

    /// <summary>
    /// Pairs a portal id with its name.
    /// </summary>
    public class PortalsListInfo
    {
        public int PortalId { get; set; }
        public string PortalName { get; set; }
    }
}
