/*
 * Repository contract for ImportRoleInfo that adds a reader of records for one import id.
 */
using ZalneLix.UMS_Pro.Entities;
using System.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public interface IImportRolesRepository : IEntityRepository<ImportRoleInfo>
    {
        IDataReader Get_ByImportId(int ImportId);
    }
}
