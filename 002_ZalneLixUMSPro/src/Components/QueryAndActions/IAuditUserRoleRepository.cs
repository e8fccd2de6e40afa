/*
 * Internal repository contract for AuditUserRoleInfo that adds a paged, searched and sorted
 * per-portal list with filtered and total counts.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IAuditUserRoleRepository : IEntityRepository<AuditUserRoleInfo>
    {
        List<AuditUserRoleInfo> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take, int portalId);
        int CountFilteredData(string Search, int portalId);
        int CountAllData(int portalId);
    }
}
