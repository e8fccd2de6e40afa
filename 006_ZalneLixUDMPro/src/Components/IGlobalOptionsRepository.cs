/*
 * Extends the generic GlobalOptions repository with reads and writes keyed by module ID and option
 * name.
 */
using ZalneLix.UDM_Pro.Entities;

namespace ZalneLix.UDM_Pro.Components
{
    public interface IGlobalOptionsRepository : IEntityRepository<GlobalOptions>
    {
        int SaveData(int ModuleId, string OptionName, string Value);
        int UpdateData(int ModuleId, string OptionName, string Value);
        GlobalOptions GetOption(int ModuleId, string OptionName);

    }
}
