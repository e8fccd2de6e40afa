/*
 * Serves a paged roles grid. RolesResultsModel carries the posted request plus a portal id and a
 * group role id. DataTableAjaxRoles fetches one page through one stored procedure, the filtered
 * count through a second, and the total through a direct count query on the Roles table. Sorting
 * from the request is never read, and every page is ordered by RoleId ascending. Each query opens
 * and disposes its own DataContext.
 */
using ZalneLix.UMS_Pro.Components;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Log.EventLog;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Entities.Portals;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Models
{
    public class RolesResultsModel
    {
        public int draw { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public List<Column> columns { get; set; }
        public Search search { get; set; }
        public List<Order> order { get; set; }

        public int portalId { get; set; }
        /// <summary>
        /// Passed to both stored procedures along with portalId.
        /// </summary>
        public int groupRoleId { get; set; }
    }

    public class DataTableAjaxRoles
    {
        /// <summary>
        /// Unlike the users grid, this does not read model.order and passes empty sort values,
        /// which GetDataFromDbase overwrites anyway.
        /// </summary>
        public List<RoleTableInfo> YourCustomSearchFunc(RolesResultsModel model, out int filteredResultsCount, out int totalResultsCount)
        {
            var searchBy = (model.search != null) ? model.search.value : null;
            var take = model.length;
            var skip = model.start;

            string sortOrder = "";
            string sortBy = "";

            // call the method which will return the filtered data
            List<RoleTableInfo> listRoles = GetDataFromDbase(searchBy, take, skip, sortBy, sortOrder,
                                                            model.portalId, model.groupRoleId,
                                                            out filteredResultsCount, out totalResultsCount);

            //if null, just return empty list
            if (listRoles == null)
            {
                return new List<RoleTableInfo>();
            }

            return listRoles;
        }

        public List<RoleTableInfo> GetDataFromDbase(string searchBy,
                                                    int take,
                                                    int skip,
                                                    string sortBy,
                                                    string orderBy,
                                                    int portalId,
                                                    int groupRoleId,
                                                    out int filteredResultsCount,
                                                    out int totalResultsCount)
        {
            // The incoming sort arguments are replaced here, so pages come back ordered by RoleId
            // ascending whatever the caller passes.
            orderBy = "RoleId";
            sortBy = "asc";

            //get the details of the Total no of records with/without filter
            var result = (from data in GetAllData(searchBy, orderBy, sortBy, skip, take, portalId, groupRoleId).ToList()
                          select data);

            // The filtered count applies the same search, portal and group as the page query, but
            // without skip and take.
            filteredResultsCount = CountFilteredData(searchBy, portalId, groupRoleId);

            totalResultsCount = CountAllData(portalId, groupRoleId);

            return result.ToList();
        }

        /// <summary>
        /// Arguments reach the procedure by position in the order Take, Skip, SortOrder, OrderBy,
        /// Search, portalId, groupRoleId, so the procedure's parameters must follow that order. DNN
        /// replaces the {databaseOwner}{objectQualifier} tokens with the configured owner and table
        /// prefix.
        /// </summary>
        public List<RoleTableInfo> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take, int portalId, int groupRoleId)
        {
            var roles = new List<RoleTableInfo>();

            using (var context = DotNetNuke.Data.DataContext.Instance())
            {
                roles = context.ExecuteQuery<RoleTableInfo>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_RolesTable" +
                                                                                                "", Take, Skip, SortOrder, OrderBy, Search, portalId, groupRoleId).ToList();
            }

            return roles;
        }

        public int CountFilteredData(string Search, int portalId, int groupRoleId)
        {
            int result = 0;

            using (var context = DotNetNuke.Data.DataContext.Instance())
            {
                // ExecuteSingleOrDefault<int> yields 0 when the procedure returns no row.
                result = context.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_RolesTableCount",
                                  Search, portalId, groupRoleId);
            }

            return result;
        }
        public int CountAllData(int portalId, int groupRoleId)
        {
            int result = 0;

            using (var context = DotNetNuke.Data.DataContext.Instance())
            {
                // @0 is a positional parameter bound to portalId, so the query counts every role
                // row of that portal.
                result = context.ExecuteSingleOrDefault<int>(CommandType.Text, "select count(r.RoleID) from {databaseOwner}{objectQualifier}Roles r" +
                                                                        " where r.PortalID = @0"
                                                                        , portalId);
            }

            return result;
        }
    }
}
