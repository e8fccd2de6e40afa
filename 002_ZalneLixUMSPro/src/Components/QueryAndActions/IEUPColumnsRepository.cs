/*
 * Internal repository contract for EUPColumns that adds a per-portal column-name list and lookup
 * of one column by name.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IEUPColumnsRepository : IEntityRepository<EUPColumns>
    {
        List<string> GetTableColumns(int portalId);
        EUPColumns GetEupColumnByColumnName(int portalId, string columnName);
    }
}
