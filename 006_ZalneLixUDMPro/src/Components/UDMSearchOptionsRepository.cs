using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Data;

namespace ZalneLix.UDM_Pro.Components
{
    /// <summary>
    /// Inherits everything from EntityRepository&lt;UDMSearchOptions&gt; and adds no members.
    /// </summary>
    public class UDMSearchOptionsRepository : EntityRepository<UDMSearchOptions>, IUDMSearchOptionsRepository
    {

    }
}
