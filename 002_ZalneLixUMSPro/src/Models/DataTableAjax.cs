/*
 * Serves a users grid that is paged on the server. YourCustomSearchFunc reads the posted paging,
 * search, sort and three filter triples from a DataTableAjaxPostModel. When a search template is
 * chosen, it replaces the model's role lists with ones built from that template. It then passes
 * everything to GetDataFromDbase, which asks UsersRepository for one page of users, the count
 * matching the filters and the portal's total count. Role lists travel between these methods as
 * pipe-delimited strings built by getRoles.
 */
using ZalneLix.UMS_Pro.Components;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Log.EventLog;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Portals;
using System;

namespace ZalneLix.UMS_Pro.Models
{
    public class DataTableAjax
    {
        /// <summary>
        /// One repository per DataTableAjax object, used by GetDataFromDbase for the page query and
        /// for both counts.
        /// </summary>
        private UsersRepository usersRepo = new UsersRepository();

        /// <summary>
        /// Returns one page of users; a null list from GetDataFromDbase becomes an empty list, and
        /// both counts are assigned by the callee either way.
        /// </summary>
        public List<UserModel> YourCustomSearchFunc(DataTableAjaxPostModel model, out int filteredResultsCount, out int totalResultsCount)
        {
            // A missing search block gives a null search term, not an empty string.
            var searchBy = (model.search != null) ? model.search.value : null;
            var take = model.length;
            var skip = model.start;

            string sortOrder = "";
            string sortBy = "";

            if (model.order != null)
            {
                // Only the first sort entry is read: sortOrder gets the data name of the column it
                // points to and sortBy the lowercased direction, so order[0] = {column: 2, dir:
                // "DESC"} gives columns[2].data and "desc". The column index must lie within
                // columns.
                sortOrder = model.columns[model.order[0].column].data;
                sortBy = model.order[0].dir.ToLower();
            }

            // With a template chosen, its role lists overwrite any includeroles and excluderoles
            // posted by the client; a templateId of 0 or below keeps the posted values.
            if (model.templateId > 0)
            {
                var searchtemplatesRepo = new SearchTemplatesRepository();
                
                var template = searchtemplatesRepo.GetItem(model.templateId);
                // Roles are looked up under the portal id returned by GetEffectivePortalId rather
                // than the posted one.
                var portalID = PortalController.GetEffectivePortalId(model.portalId);

                // Only the include list gets the Registered Users fallback when the template names
                // no roles; the exclude list stays "|".
                model.includeroles = getRoles(portalID, template.RolesIncludedInBulkActions, true);
                model.excluderoles = getRoles(portalID, template.RolesExcludedInBulkActions, false);
            }

            // call the method which will return the filtered data
            List<UserModel> listUsers = GetDataFromDbase(searchBy, take, skip, sortBy, sortOrder,
                                                        out filteredResultsCount, out totalResultsCount,
                                                        model.firstFilter, model.secondFilter, model.thirdFilter,
                                                        model.operatorFirstFilter, model.operatorSecondFilter, model.operatorThirdFilter,
                                                        model.inputFirstFilter, model.inputSecondFilter, model.inputThirdFilter,
                                                        model.portalId, 
                                                        model.includeroles, model.excluderoles);

            //if null, just return empty list
            if (listUsers == null)
            {
                return new List<UserModel>();
            }

            return listUsers;
        }

        /// <summary>
        /// The direction arrives as sortBy and the column name as orderBy, and they reach the
        /// repository in the order orderBy, sortBy. The page query and the filtered count receive
        /// the same arguments, while the total count depends only on portalId.
        /// </summary>
        public List<UserModel> GetDataFromDbase(string searchBy, 
                                                int take, 
                                                int skip, 
                                                string sortBy, 
                                                string orderBy, 
                                                out int filteredResultsCount,
                                                out int totalResultsCount,
                                                string firstFilter,
                                                string secondFilter,
                                                string thirdFilter,
                                                string operatorFirstFilter,
                                                string operatorSecondFilter,
                                                string operatorThirdFilter,
                                                string inputFirstFilter,
                                                string inpuSecondFilter,
                                                string inputThirdFilter,
                                                int portalId,
                                                string includeRoles,
                                                string excludeRoles)
        {
            //get the details of the Total no of records with/without filter
            var result = (from data in usersRepo.GetAllUsers(searchBy, orderBy, sortBy, skip, take,
                                                             firstFilter, secondFilter, thirdFilter,
                                                             operatorFirstFilter, operatorSecondFilter, operatorThirdFilter,
                                                             inputFirstFilter, inpuSecondFilter, inputThirdFilter, 
                                                             portalId, includeRoles, excludeRoles).ToList()
                         select data);

            filteredResultsCount = usersRepo.CountFilteredUsers(searchBy, orderBy, sortBy, skip, take,
                                                                firstFilter, secondFilter, thirdFilter,
                                                                operatorFirstFilter, operatorSecondFilter, operatorThirdFilter,
                                                                inputFirstFilter, inpuSecondFilter, inputThirdFilter,
                                                                portalId,
                                                                includeRoles, excludeRoles);

            // Gives the portal-wide count, with no search, filters or roles applied.
            totalResultsCount = usersRepo.CountAllUsers(portalId);

            return result.ToList();
        }

        /// <summary>
        /// Turns a comma-separated list into a pipe-delimited one that starts and ends with a pipe,
        /// dropping empty entries: "5,,7" gives "|5|7|". An empty list gives "|". With addDefault
        /// true, that becomes "|" plus the Registered Users role id plus "|", but only if that role
        /// exists in the portal.
        /// </summary>
        private string getRoles(int portalID, string roles, bool addDefault)
        {
            var roleString = "|";
            var roleArray = roles.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var role in roleArray)
            {
                roleString += role + "|";
            }

            // Both operands are plain bools, so the non-short-circuit & behaves as a logical and
            // here.
            if (roleString == "|" & addDefault == true)
            {
                var RegisteredUsers = new RoleController().GetRoleByName(portalID, "Registered Users");

                if (RegisteredUsers != null)
                {
                    roleString += RegisteredUsers.RoleID.ToString() + "|";
                }
            }

            return roleString;
        }
    }
}
