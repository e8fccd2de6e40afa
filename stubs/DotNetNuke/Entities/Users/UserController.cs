// Stand-in for DNN's UserController: the signed-in user of the current request.
using System.Web;

namespace DotNetNuke.Entities.Users
{
    public class UserController
    {
        public static UserInfo GetCurrentUserInfo()
        {
            UserInfo user = HttpContext.Current == null ? null : (UserInfo)HttpContext.Current.Items["UserInfo"];
            return user ?? new UserInfo();
        }
    }
}
