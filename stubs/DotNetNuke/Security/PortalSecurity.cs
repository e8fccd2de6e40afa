// Stand-in for DNN's PortalSecurity: whether the current user is in one of the roles of a role list.
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Security
{
    public class PortalSecurity
    {
        /// <summary>
        /// Roles separated by ';'. "All Users" admits everyone, "Unauthenticated Users" those not signed in; a
        /// super user is in every role.
        /// </summary>
        public static bool IsInRoles(string roles)
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            foreach (string role in (roles ?? string.Empty).Split(';'))
            {
                if (role == string.Empty)
                {
                    continue;
                }
                if (role == "All Users" || (role == "Unauthenticated Users" && user.UserID == -1) || (user.UserID != -1 && user.IsInRole(role)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Signs the current user out of this request.</summary>
        public void SignOut()
        {
            System.Web.HttpContext.Current.Items["UserInfo"] = new UserInfo();
            System.Web.HttpContext.Current.User = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(""), new string[0]);
        }
    }
}
