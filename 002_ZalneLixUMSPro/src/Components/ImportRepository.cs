/*
 * Exposes import records through the inherited generic repository, adding no queries.
 */
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public class ImportRepository : EntityRepository<Entities.ImportInfo>, IImportRepository
    {
    }
}
