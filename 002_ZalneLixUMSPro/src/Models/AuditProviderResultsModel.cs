/*
 * Serves the three audit grids from one generic class. Each subclass passes its SQL, which joins
 * user names onto the audit rows and keeps only the users of the requested portal, together with
 * the strings to search in. YourCustomSearchFunc runs that SQL, then searches, sorts and pages the
 * rows in memory, returning the page and filling both counts through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Models
{
    /// <summary>
    /// DataTables request for the audit grids, scoped to one portal (its group): the shape of the profile-column
    /// table's request.
    /// </summary>
    public class AuditProviderResultsModel : EUPColumnsResultsModel
    {
    }

    /// <summary>
    /// An audit grid: the portal's audit rows with their users' (and property's or role's) names, searched on
    /// those names, sorted by the ordered column's property and paged. Gives back the filtered count first, then
    /// the total.
    /// </summary>
    public class DataTableAjaxAudit<T> where T : class
    {
        protected const string PortalUsers = " where a.UserId in (select UserId from {databaseOwner}{objectQualifier}UserPortals where PortalId = @0)";
        /// <summary>
        /// Left joins keep audit rows whose user or modifier has no matching Users row, with null
        /// names.
        /// </summary>
        protected const string UserNames = " left join {databaseOwner}{objectQualifier}Users u on u.UserID = a.UserId" +
                                           " left join {databaseOwner}{objectQualifier}Users m on m.UserID = a.LastModifiedByUserID";

        private readonly string _sql;
        private readonly Func<T, string[]> _searchIn;

        protected DataTableAjaxAudit(string sql, Func<T, string[]> searchIn)
        {
            _sql = sql;
            _searchIn = searchIn;
        }

        public List<T> YourCustomSearchFunc(AuditProviderResultsModel model, out int filteredResultsCount, out int totalResultsCount)
        {
            List<T> rows;
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // Every audit row of the portal is loaded before any filtering, so
                // totalResultsCount is the portal's whole count.
                rows = ctx.ExecuteQuery<T>(CommandType.Text, _sql, model.portalId).ToList();
            }
            totalResultsCount = rows.Count;

            string searchBy = model.search != null ? model.search.value : null;
            if (!String.IsNullOrWhiteSpace(searchBy))
            {
                // This is a case-insensitive substring match on any of the row's searched names,
                // and null names never match; searching "ann" finds "Joanna".
                rows = rows.Where(q => _searchIn(q).Any(s => s != null && s.IndexOf(searchBy, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            }
            filteredResultsCount = rows.Count;

            if (model.order != null && model.order.Count > 0 && model.columns != null)
            {
                // Sorts only on the first ordered column, using the entity property named in that
                // column's data; an unknown name leaves the rows in the order they were loaded.
                PropertyInfo sortBy = typeof(T).GetProperty(model.columns[model.order[0].column].data ?? "");
                if (sortBy != null)
                {
                    // Any direction other than "desc" sorts ascending.
                    rows = model.order[0].dir.ToLower() == "desc" ? rows.OrderByDescending(q => sortBy.GetValue(q, null)).ToList() : rows.OrderBy(q => sortBy.GetValue(q, null)).ToList();
                }
            }

            // Paging comes last, on the filtered and sorted rows: start 20 and length 10 give rows
            // 21 to 30.
            return rows.Skip(model.start).Take(model.length).ToList();
        }
    }

    /// <summary>
    /// Audit_Users rows, searched by the user, field and modifier names.
    /// </summary>
    public class DataTableAjaxUserAudit : DataTableAjaxAudit<AuditUserInfo>
    {
        public DataTableAjaxUserAudit()
            : base("select a.*, u.Username as UserName, m.Username as LastModifiedByUsername from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Audit_Users a" + UserNames + PortalUsers,
                   q => new[] { q.UserName, q.FieldName, q.LastModifiedByUsername })
        {
        }
    }

    /// <summary>
    /// Profile audit rows get the property name from DNN's property definitions.
    /// </summary>
    public class DataTableAjaxProfileAudit : DataTableAjaxAudit<AuditProfileInfo>
    {
        public DataTableAjaxProfileAudit()
            : base("select a.*, u.Username as UserName, m.Username as LastModifiedByUserName, p.PropertyName from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Audit_Profile a" + UserNames +
                   " left join {databaseOwner}{objectQualifier}ProfilePropertyDefinition p on p.PropertyDefinitionID = a.PropertyDefinitionID" + PortalUsers,
                   q => new[] { q.UserName, q.PropertyName, q.LastModifiedByUserName })
        {
        }
    }

    public class DataTableAjaxUserRoleAudit : DataTableAjaxAudit<AuditUserRoleInfo>
    {
        public DataTableAjaxUserRoleAudit()
            : base("select a.*, u.Username as UserName, m.Username as LastModifiedByUserName, r.RoleName from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Audit_UserRole a" + UserNames +
                   " left join {databaseOwner}{objectQualifier}Roles r on r.RoleID = a.RoleId" + PortalUsers,
                   q => new[] { q.UserName, q.RoleName, q.LastModifiedByUserName })
        {
        }
    }
}
