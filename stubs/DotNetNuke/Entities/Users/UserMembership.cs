// Stand-in for DNN's UserMembership: a user's approval, deletion and the dates of sign-in, activity, password and lock-out.
using System;

namespace DotNetNuke.Entities.Users
{
    public class UserMembership
    {
        public bool Approved { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime LastActivityDate { get; set; }
        public DateTime LastLockoutDate { get; set; }
        public DateTime LastLoginDate { get; set; }
        public DateTime LastPasswordChangeDate { get; set; }
        public string Password { get; set; }

        public bool LockedOut { get; set; }
        public bool UpdatePassword { get; set; }
        public DateTime CreatedDate { get; set; }
        public string PasswordAnswer { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
    }
}
