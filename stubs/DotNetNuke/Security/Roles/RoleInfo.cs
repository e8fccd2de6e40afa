// Stand-in for DNN's RoleInfo: a role of the portal (table Roles).
namespace DotNetNuke.Security.Roles
{
    public class RoleInfo
    {
        public int RoleID { get; set; }
        public int PortalID { get; set; }
        public string RoleName { get; set; }
        public bool AutoAssignment { get; set; }
    }
}
