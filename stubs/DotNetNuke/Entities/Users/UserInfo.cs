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

        private UserProfile _profile;

        /// <summary>The user's profile values (read once, from the tables).</summary>
        public UserProfile Profile
        {
            get
            {
                if (_profile == null)
                {
                    _profile = new UserProfile(PortalID, UserID);
                }
                return _profile;
            }
        }

        private UserMembership _membership;

        /// <summary>The user's membership dates (read once, from the Users table).</summary>
        public UserMembership Membership
        {
            get
            {
                if (_membership == null)
                {
                    _membership = new UserMembership();
                    System.Data.DataTable found = DotNetNuke.Data.HostData.Query("SELECT CreatedOnDate, LastLoginDate FROM {databaseOwner}{objectQualifier}Users WHERE UserID = @p0", UserID);
                    if (found.Rows.Count > 0)
                    {
                        _membership.CreatedDate = found.Rows[0][0] == DBNull.Value ? DateTime.MinValue : (DateTime)found.Rows[0][0];
                        _membership.LastLoginDate = found.Rows[0][1] == DBNull.Value ? DateTime.MinValue : (DateTime)found.Rows[0][1];
                    }
                }
                return _membership;
            }
        }
    }
}
