using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// Repositories that add nothing to the shared contract.
    /// </summary>
    public interface IImportRepository : IEntityRepository<ImportInfo>
    {
    }

    public interface ITaskFileRepository : IEntityRepository<TaskFileInfo>
    {
    }

    public interface ISearchTemplates_PredefinedSearchRepository : IEntityRepository<PredefinedSearch>
    {
    }
}
