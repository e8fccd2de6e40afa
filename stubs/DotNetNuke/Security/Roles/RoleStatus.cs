// Stand-in for DNN's RoleStatus: the state of a user's role (the UserRoles table's Status).
namespace DotNetNuke.Security.Roles
{
    public enum RoleStatus
    {
        Pending = -1,
        Disabled = 0,
        Approved = 1
    }
}
