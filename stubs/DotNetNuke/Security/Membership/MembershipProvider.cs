// Stand-in for DNN's MembershipProvider: the configured provider's user look-up (the host's users).
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security.Membership
{
    public abstract class MembershipProvider
    {
        private static MembershipProvider _instance = new UserTableMembershipProvider();

        public static MembershipProvider Instance()
        {
            return _instance;
        }

        public abstract UserInfo GetUser(int portalId, int userId);

        private class UserTableMembershipProvider : MembershipProvider
        {
            public override UserInfo GetUser(int portalId, int userId)
            {
                return UserController.GetUserById(portalId, userId);
            }
        }
    }
}
