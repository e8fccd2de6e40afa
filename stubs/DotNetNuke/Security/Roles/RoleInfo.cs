// Stand-in for DNN's RoleInfo: a portal's role (Roles table), and the role controller's contract.
using System.Collections.Generic;

namespace DotNetNuke.Security.Roles
{
    public class RoleInfo
    {
        public int RoleID { get; set; }
        public int PortalID { get; set; }
        public string RoleName { get; set; }
        public bool AutoAssignment { get; set; }
    }

    public interface IRoleController
    {
        IList<RoleInfo> GetRoles(int portalId);
    }
}
