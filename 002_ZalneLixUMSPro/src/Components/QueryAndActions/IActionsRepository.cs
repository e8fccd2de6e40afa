/*
 * Internal repository contract for Actions that adds a check for an existing action name.
 */
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IActionsRepository : IEntityRepository<Actions>
    {
        bool CheckIfActionWithNameExist(string actionName);
    }
}
