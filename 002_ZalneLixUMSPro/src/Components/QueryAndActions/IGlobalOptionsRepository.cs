/*
 * Internal repository contract for GlobalOptions that adds lookup of one option by name.
 */
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IGlobalOptionsRepository : IEntityRepository<GlobalOptions>
    {
        GlobalOptions GetOptionByName(string optionName);
    }
}
