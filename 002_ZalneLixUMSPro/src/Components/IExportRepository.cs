/*
 * Export repository contract for ExportInfo that adds operations keyed by portal and export id.
 * These prepare export packages (all or selected), count them, and fetch package users and roles,
 * all users, roles or a custom table's data, as DataTable or IDataReader.
 */
using System.Data;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    public interface IExportRepository : IEntityRepository<ExportInfo>
    {
        void ZalneLix_UMS_ExportUsersPackages_Prepare(int portalId, int exportId);
        void ZalneLix_UMS_ExportUsersPackages_PrepareSelected(int portalId, int exportId);
        int ZalneLix_UMS_ExportUsersPackages_GetCount(int exportId);
        DataTable ZalneLix_UMS_GetExportUsers_ByExportPackage(int portalId, int exportId, int packageNo);
        IDataReader ZalneLix_UMS_GetExportUsersRoles_ByExportPackage(int portalId, int exportId, int packageNo);
        IDataReader ZalneLix_UMS_ExternalTablesGetData(string customTableName);
        DataTable ZalneLix_UMS_GetExportUsers(int portalId);
        IDataReader ZalneLix_UMS_GetExportUsersRoles(int portalId);
        void ZalneLix_UMS_ExportDelete(int taskId);
    }
}
