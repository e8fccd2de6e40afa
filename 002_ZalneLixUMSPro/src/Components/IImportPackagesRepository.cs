/*
 * Repository contract for ImportPackageInfo that adds lookups for not-imported packages and
 * updates a package's status and date.
 */
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    public interface IImportPackagesRepository : IEntityRepository<ImportPackageInfo>
    {
        ImportPackageInfo Get_NotImported();
        ImportPackageInfo Get_ByImportId(int ImportId, bool NotImportedOnly);
        void ImportPackagesUpdate(int PackageId, int ImportId, int Status, System.DateTime ImportDate);
    }
}
