using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Data;

namespace ZalneLix.UDM_Pro.Components
{
    /// <summary>
    /// Inherits everything from EntityRepository&lt;UDMSearchOperators&gt; and adds no members.
    /// </summary>
    public class UDMSearchOperatorsRepository : EntityRepository<UDMSearchOperators>, IUDMSearchOperatorsRepository
    {

    }
}
