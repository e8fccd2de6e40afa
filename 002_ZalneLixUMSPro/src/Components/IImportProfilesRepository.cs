/*
 * Repository contract for ImportProfileInfo that adds a reader of records for one import id.
 */
using System.Data;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    public interface IImportProfilesRepository : IEntityRepository<ImportProfileInfo>
    {
        IDataReader Get_ByImportId(int ImportId);
    }
}
