// Stand-in for DNN's UserInfo: a user of the portal with the names of its roles.
using System;

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public UserInfo()
        {
            UserID = -1;
            Roles = new string[0];
        }

        public int UserID { get; set; }

        public int PortalID { get; set; }

        public string Username { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public bool IsSuperUser { get; set; }

        public string[] Roles { get; set; }

        public bool IsInRole(string role)
        {
            return IsSuperUser || Array.IndexOf(Roles, role) >= 0;
        }
    }
}
