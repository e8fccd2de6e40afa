using System;

namespace ZalneLix.UMS_Pro.Models
{
    /// <summary>
    /// A row of the users grid.
    /// </summary>
    public class UserModel
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public DateTime CreatedOnDate { get; set; }
    }
}
