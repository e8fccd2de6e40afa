/*
 * Serves server-side table requests for the users in one role of one portal. YourCustomSearchFunc
 * reads the search text, paging and first sort column from the request model, then
 * GetDataFromDbase gets the page and two counts. The page and the filtered count come from stored
 * procedures; the total count comes from a direct SQL query. Each call opens and disposes its own
 * data context, so one request makes three separate database calls.
 */
using System.Collections.Generic;
using System.Linq;
using ZalneLix.UMS_Pro.Entities;
using Newtonsoft.Json;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
namespace ZalneLix.UMS_Pro.Models
{
    public class DataTableAjaxUsersRoles
    {
        private ZalneLix.UMS_Pro.Components.UsersRolesRepository usersRolesRepo = new ZalneLix.UMS_Pro.Components.UsersRolesRepository();
        /// <summary>
        /// Handles request from the DataTable and manually searches in a list of data. 
        /// Then returns results as a list
        /// </summary>
        public List<UsersRolesInfo> YourCustomSearchFunc(UsersRolesModel model, out int filteredResultsCount, out int totalResultsCount){
            /* Get search value */
            var search = model.search?.value;

            /* Get take and skip parameters, number of rows user wants to download and number of rows to skip of the result */
            var take = model.length;
            var skip = model.start;

            /* Get sort order */
            string sortColumnName = "";
            string sortDirection = "";

            // Only the first order entry is used: its column index picks the column's data name,
            // and its direction is lower-cased, so "DESC" becomes "desc". With no order list, both
            // values stay empty strings.
            if(model.order != null){
                sortColumnName = model.columns[model.order[0].column].data;
                sortDirection = model.order[0].dir.ToLower();
            }

            // The direction is passed as sortBy and the column name as orderBy. GetAllData then
            // receives them as SortOrder and OrderBy, so a request sorting column 2 named "Email"
            // descending reaches the procedure as SortOrder "desc" and OrderBy "Email".
            List<UsersRolesInfo> result = GetDataFromDbase(search, take, skip,
                sortDirection, sortColumnName, model.portalId, model.roleId, out filteredResultsCount, out totalResultsCount);

            if(result == null)
                return new List<UsersRolesInfo>();
            
            return result;
        }

        public List<UsersRolesInfo> GetDataFromDbase(string searchBy, int take, int skip, string sortBy, string orderBy, 
            int portalId, int roleId, out int filteredResultsCount, out int totalResultsCount){
            

            List<UsersRolesInfo> result = GetAllData(searchBy, orderBy, sortBy,
                skip, take, portalId, roleId).ToList();

            // The filtered count uses the search text; the total below ignores it, so the total is
            // never smaller for the same portal and role.
            filteredResultsCount = CountFilteredData(searchBy, portalId, roleId);
            totalResultsCount = CountAllData(portalId, roleId);
            return result;
        }

        public List<UsersRolesInfo> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take, int portalId, int roleId)
        {

            var usersRoles = new List<UsersRolesInfo>();
            using (IDataContext ctx = DataContext.Instance())
            {

                // The array is bound to the procedure's parameters by position, in the order Take,
                // Skip, SortOrder, OrderBy, Search, portalId, roleId. Reordering the array changes
                // which value each parameter receives.
                usersRoles = ctx.ExecuteQuery<UsersRolesInfo>(CommandType.StoredProcedure,
                    "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_UsersRolesTable", 
                    new object[] { Take, Skip, SortOrder, OrderBy, Search, portalId, roleId }).ToList();


            }
            return usersRoles;
        }

        public int CountFilteredData(string Search, int portalId, int roleId)
        {
            int count = 0;

            using(IDataContext ctx = DataContext.Instance())
            {
                // If the procedure returns no row, ExecuteSingleOrDefault gives the int default,
                // 0.
                count = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_UsersRolesCount", 
                    new object[] { Search, portalId, roleId });
            }
            return count;
        }

        public int CountAllData(int portalId, int roleId)
        {
            int count = 0;

            using (IDataContext ctx = DataContext.Instance())
            {
                // The DNN data layer replaces the owner and qualifier tokens, and @0 and @1 take
                // portalId and roleId from the array. The count covers only user-role rows whose
                // role has this id and belongs to this portal, so a role id from another portal
                // counts 0.
                count = ctx.ExecuteSingleOrDefault<int>(CommandType.Text, @"select count(ur.UserRoleID) from {databaseOwner}{objectQualifier}UserRoles ur
                inner join {databaseOwner}{objectQualifier}Roles r on ur.RoleID = r.RoleID
                where r.PortalID = @0 and r.RoleID = @1", 
                    new object[] { portalId, roleId });
            }
            return count;
        }
    }
}
