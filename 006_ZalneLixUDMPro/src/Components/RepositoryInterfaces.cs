using ZalneLix.UDM_Pro.Entities;

namespace ZalneLix.UDM_Pro.Components
{
    /// <summary>
    /// Repository contracts of the entities whose repositories add nothing to the general one.
    /// </summary>
    public interface IUDMCategoryRepository : IEntityRepository<UDMCategory>
    {
    }

    public interface IUDMDnnImportRepository : IEntityRepository<UDMDnnImport>
    {
    }

    public interface IUDMSearchOperatorsRepository : IEntityRepository<UDMSearchOperators>
    {
    }

    public interface IUDMSearchOptionsRepository : IEntityRepository<UDMSearchOptions>
    {
    }

    public interface IUDMTableManagementRepository : IEntityRepository<UDMTableManagement>
    {
    }

    public interface IUDMTypeRepository : IEntityRepository<UDMType>
    {
    }
}
