/*
 * Repository contract for ImportUserInfo that adds package-id readers plus a paged, searched and
 * sorted list with matching filtered and total counts, scoped by task, filter and portal.
 */
using System.Collections.Generic;
using System.Data;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    public interface IImportUsersRepository : IEntityRepository<ImportUserInfo>
    {
        IDataReader Get_ByPackageId(int PackageId);
        IDataReader DeleteUsersGet_ByPackageId(int PackageId);
        List<ImportUserInfo> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take, int taskId, string filter, int portalId);
        int CountFilteredData(string Search, int taskId, string filter, int portalId);
        int CountAllData(int taskId, string filter);
    }
}
