// Stand-in for DNN's membership provider: the one named by dotnetnuke/members in web.config (DNN's own by default),
// keeping the users in the Users table (their membership state too) and their portals in UserPortals.
// Users are created and deleted by UserController.
using System;
using System.Collections;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework.Providers;

namespace DotNetNuke.Security.Membership
{
    public abstract class MembershipProvider
    {
        public static MembershipProvider Instance()
        {
            return (MembershipProvider)ConfiguredProvider.Create("members", typeof(AspNetMembershipProvider));
        }

        public abstract UserInfo GetUser(int portalId, int userId);

        public abstract void UpdateUser(UserInfo user);

        public abstract bool RestoreUser(UserInfo user);

        public abstract bool RemoveUser(UserInfo user);

        public abstract bool UnLockUser(UserInfo user);

        public abstract bool ChangePassword(UserInfo user, string oldPassword, string newPassword);

        public abstract string GetPassword(UserInfo user, string passwordAnswer);

        public abstract string ResetPassword(UserInfo user, string passwordAnswer);
    }
}
