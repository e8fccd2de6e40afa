/*
 * Internal repository contract for Queries that adds a check for an existing query name.
 */
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IQueriesRepository : IEntityRepository<Queries>
    {
        bool CheckIfQueryWithNameExist(string queryName);
    }
}
