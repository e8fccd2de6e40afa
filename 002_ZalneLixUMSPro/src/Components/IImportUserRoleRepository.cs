/*
 * Repository contract for ImportUserRoleInfo that adds a reader of records for one package id.
 */
using ZalneLix.UMS_Pro.Entities;
using System.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public interface IImportUserRoleRepository : IEntityRepository<ImportUserRoleInfo>
    {
        IDataReader Get_ByPackageId(int PackageId);
    }
}
