/*
 * Looks up EUP column data for a portal through the DNN DataContext, which swaps the
 * {databaseOwner} and {objectQualifier} tokens for the site's configured prefixes before the SQL
 * runs.
 */
using ZalneLix.UMS_Pro.Components.QueryAndActions;
using ZalneLix.UMS_Pro.Entities;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZalneLix.UMS_Pro.Components
{
    public class EUPColumnsRepository : EntityRepository<EUPColumns>, IEUPColumnsRepository
    {
        public List<string> GetTableColumns(int portalId)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // Each row's single value becomes one entry of the returned list of column names.
                return ctx.ExecuteQuery<string>(CommandType.StoredProcedure, 
                    "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_EUP_GetTableColumns", portalId).ToList();
            }
        }

        public EUPColumns GetEupColumnByColumnName(int portalId, string columnName)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // Returns null when no row has this portal and column name.
                return ctx.ExecuteSingleOrDefault<EUPColumns>(CommandType.Text,
                    "select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_EUP_ColumnsForPortal" +
                @"
                where PortalId = @0 and ColumnName = @1", portalId, columnName);
            }
        }
    }
}
