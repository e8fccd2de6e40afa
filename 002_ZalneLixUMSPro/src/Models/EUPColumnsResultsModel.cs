/*
 * Lists a portal's profile property definitions as rows of a paged grid. Each row shows whether
 * the property is also an EUP table column and whether it is encrypted, with add, remove and lock
 * icons rendered as HTML fragments. Unlike the users and roles grids, all filtering, sorting and
 * paging happen in memory once the full list is built. The total is counted before the search
 * filter, the filtered count after search and sort, and Skip/Take run last. EUPColumnsResultsModel
 * carries the posted request, and EupTableModel carries one row.
 */
using ZalneLix.UMS_Pro.Components;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Log.EventLog;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Entities.Portals;
using System;
using System.Data.SqlClient;
using DotNetNuke.Entities.Profile;

namespace ZalneLix.UMS_Pro.Models
{
    public class EUPColumnsResultsModel
    {
        public int draw { get; set; }
        public int start { get; set; }
        public int length { get; set; }
        public List<Column> columns { get; set; }
        public Search search { get; set; }
        public List<Order> order { get; set; }

        public int portalId { get; set; }
    }

    public class DataTableAjaxEUP
    {
        private UserProfileRepository userProfileRepo = new UserProfileRepository();
        /// <summary>
        /// Supplies the column names already defined for the portal's EUP table.
        /// </summary>
        private EUPColumnsRepository eupColumnsRepo = new EUPColumnsRepository();

        /// <summary>
        /// Reads the request the same way as the users grid: a null search gives null, and only the
        /// first order entry is read, with its column data name going to sortOrder and its
        /// lowercased direction to sortBy.
        /// </summary>
        public List<EupTableModel> YourCustomSearchFunc(EUPColumnsResultsModel model, out int filteredResultsCount, out int totalResultsCount)
        {

            var searchBy = (model.search != null) ? model.search.value : null;
            var take = model.length;
            var skip = model.start;

            string sortOrder = "";
            string sortBy = "";

            if (model.order != null)
            {
                sortOrder = model.columns[model.order[0].column].data;
                sortBy = model.order[0].dir.ToLower();
            }

            // call the method which will return the filtered data
            List<EupTableModel> listColumns = GetDataFromDbase(searchBy, take, skip, sortBy, sortOrder,
                                                            out filteredResultsCount, out totalResultsCount, model.portalId);

            //if null, just return empty list
            if (listColumns == null)
            {
                return new List<EupTableModel>();
            }

            return listColumns;
        }

        public List<EupTableModel> GetDataFromDbase(string searchBy, 
                                                    int take, 
                                                    int skip, 
                                                    string sortBy, 
                                                    string orderBy,
                                                    out int filteredResultsCount,
                                                    out int totalResultsCount, 
                                                    int portalId)
        {
            var eupRepo = new EncryptedProfilesRepository();

            var result = new List<EupTableModel>();
            var propDefinitions = ProfileController.GetPropertyDefinitionsByPortal(portalId, false, false);

            // Cut down to definition ids, so each property can be checked for encryption with
            // Contains.
            var eupProperties = eupRepo.GetDataByPortalId(portalId).Select(q => q.PropertyDefinitionId).ToList();

            var eupColumns = eupColumnsRepo.GetTableColumns(portalId);

            foreach(ProfilePropertyDefinition item in propDefinitions)
            {
                EupTableModel eup = new EupTableModel();

                eup.ProfilePropertyName = item.PropertyName;
                eup.DNNProfile = true;

                // A property counts as an EUP column only when a column name equals its
                // PropertyName exactly, case included. A match sets the column name, the EUP flag
                // and the remove icon.
                var eupColumn = eupColumns.Where(q => q == item.PropertyName).FirstOrDefault();

                if (eupColumn != null)
                {
                    eup.EUPColumnName = eupColumn;
                    eup.EUPProfile = true;

                    eup.RemoveButton = "<span class='glyphicon glyphicon-remove removeColumn' data-name='" + eup.EUPColumnName + "' style='cursor:pointer'></span>";
                }

                // Encrypted properties get a lock icon; the rest get an empty string, not null.
                if (eupProperties.Contains(item.PropertyDefinitionId))
                {
                    eup.IsEncrypted = "<span class='glyphicon glyphicon-lock' title='Column Encrypted'></span>";
                } 
                else
                {
                    eup.IsEncrypted = "";
                }

                // Every row gets an add icon, whatever its EUP state.
                eup.AddButton = "<span class='glyphicon glyphicon-plus addColumn' data-name='" + eup.ProfilePropertyName + "' style='cursor:pointer'></span>";

                result.Add(eup);
            }

            // Counted before the search, so it covers every property definition of the portal.
            totalResultsCount = result.Count();

            if (!string.IsNullOrWhiteSpace(searchBy))
            {
                // A case-sensitive substring match on the property name or, when present, the EUP
                // column name; a search of only whitespace is ignored. For example, "Name" matches
                // "FirstName" but not "firstname".
                result = result.Where(q => q.ProfilePropertyName.Contains(searchBy) || (q.EUPColumnName != null && q.EUPColumnName.Contains(searchBy))).ToList();
            }

            // orderBy holds the sorted column's data name and sortBy the direction. Any direction
            // other than "asc" sorts descending, and a column name that matches no branch keeps
            // the definition order.
            if (orderBy == "ProfilePropertyName")
            {
                result = sortBy == "asc" ? result.OrderBy(q => q.ProfilePropertyName).ToList() : result.OrderByDescending(q => q.ProfilePropertyName).ToList();
            }

            if (orderBy == "EUPColumnName")
            {
                result = sortBy == "asc" ? result.OrderBy(q => q.ProfilePropertyName).ToList() : result.OrderByDescending(q => q.ProfilePropertyName).ToList();

            }
            if (orderBy == "EUPProfile")
            {
                result = sortBy == "asc" ? result.OrderBy(q => q.ProfilePropertyName).ToList() : result.OrderByDescending(q => q.ProfilePropertyName).ToList();
            }
            if (orderBy == "DNNProfile")
            {
                result = sortBy == "asc" ? result.OrderBy(q => q.ProfilePropertyName).ToList() : result.OrderByDescending(q => q.ProfilePropertyName).ToList();
            }

            // Counted after the search, so the paging info reflects the filtered set.
            filteredResultsCount = result.Count();

            // Paging runs last: with 25 filtered rows, skip 20 and take 10 return the final 5
            // rows.
            result = result.Skip(skip).Take(take).ToList();

            return result;
        }
    }

    /// <summary>
    /// One grid row. AddButton, RemoveButton and IsEncrypted hold ready-made HTML markup, and
    /// RemoveButton stays null unless the property is an EUP column.
    /// </summary>
    public class EupTableModel
    {
        public string ProfilePropertyName { get; set; }
        public string EUPColumnName { get; set; }
        public bool EUPProfile { get; set; }
        public bool DNNProfile { get; set; }

        public string AddButton { get; set; }
        public string RemoveButton { get; set; }

        public string IsEncrypted { get; set; }
    }
}
