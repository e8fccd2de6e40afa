// Stand-in for DNN's UserMembership: a user's membership state (the Users table's membership columns).
using System;

namespace DotNetNuke.Entities.Users
{
    public class UserMembership
    {
        public bool Approved { get; set; }
        public bool LockedOut { get; set; }
        public bool UpdatePassword { get; set; }
        public bool IsDeleted { get; set; }
        public string Password { get; set; }
        public string PasswordQuestion { get; set; }
        public string PasswordAnswer { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime LastLoginDate { get; set; }
        public DateTime LastLockoutDate { get; set; }
        public DateTime LastPasswordChangeDate { get; set; }
    }
}
