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
            // DNN's IsInRole also returns true for its All Users role, but this check uses only
            // the super-user flag and the role names the user holds.
            return IsSuperUser || Array.IndexOf(Roles, role) >= 0;
        }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int AffiliateID { get; set; }

        private UserMembership _membership;

        public UserMembership Membership
        {
            get
            {
                if (_membership == null)
                {
                    _membership = new UserMembership();
                }
                return _membership;
            }
            set { _membership = value; }
        }

        private UserProfile _profile;

        /// <summary>The profile: read through the profile provider for a stored user, else empty until InitialiseProfile.</summary>
        public UserProfile Profile
        {
            get
            {
                if (_profile == null)
                {
                    _profile = new UserProfile();
                    if (UserID != -1)
                    {
                        UserInfo user = this;
                        DotNetNuke.Entities.Profile.ProfileController.GetUserProfile(ref user);
                    }
                }
                return _profile;
            }
            set { _profile = value; }
        }

        public int CreatedByUserID { get; set; }

        public DateTime CreatedOnDate { get; set; }

        public DateTime LastModifiedOnDate { get; set; }

        public string LastIPAddress { get; set; }

        public Guid PasswordResetToken { get; set; }

        public DateTime PasswordResetExpiration { get; set; }

        public bool IsDeleted { get; set; }
    }
}
