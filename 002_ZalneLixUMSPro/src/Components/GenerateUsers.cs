using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// Makes test users of a portal: {Prefix}{number}, the number padded to the digits of the amount asked for.
    /// </summary>
    public class GenerateUsers
    {
        public int Amount { get; set; }
        public string Prefix { get; set; }
        public int PortalId { get; set; }

        /// <summary>
        /// Creates the user numbered index; false when DNN refuses it (e.g. the name is taken).
        /// </summary>
        public bool GenerateUser(int index, string prefix, int digits, int portalId)
        {
            string userName = prefix + index.ToString().PadLeft(digits, '0');
            UserInfo user = new UserInfo
            {
                PortalID = portalId,
                Username = userName,
                FirstName = userName,
                LastName = prefix,
                DisplayName = userName,
                Email = userName + "@example.com"
            };
            user.Membership.Password = UserController.GeneratePassword();
            user.Membership.Approved = true;
            return UserController.CreateUser(ref user) == UserCreateStatus.Success;
        }
    }
}
