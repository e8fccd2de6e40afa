using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// Users' roles; the users-roles grid (DataTableAjaxUsersRoles) queries the procedures itself.
    /// </summary>
    public class UsersRolesRepository : EntityRepository<UsersRolesInfo>
    {
    }
}
