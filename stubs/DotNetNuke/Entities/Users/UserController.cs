// Stand-in for DNN's UserController: the signed-in user of the current request.
using System.Web;
using DotNetNuke.Framework;

namespace DotNetNuke.Entities.Users
{
    public interface IUserController
    {
        UserInfo GetCurrentUserInfo();
    }

    public class UserController : ServiceLocator<IUserController, UserController>, IUserController
    {
        public static UserInfo GetCurrentUserInfo()
        {
            UserInfo user = HttpContext.Current == null ? null : (UserInfo)HttpContext.Current.Items["UserInfo"];
            return user ?? new UserInfo();
        }

        /// <summary>The portal's user settings (the portal settings, by name).</summary>
        public static System.Collections.Hashtable GetUserSettings(int portalId)
        {
            System.Collections.Hashtable settings = new System.Collections.Hashtable();
            foreach (System.Data.DataRow row in DotNetNuke.Data.HostData.Query("SELECT SettingName, SettingValue FROM {databaseOwner}{objectQualifier}PortalSettings WHERE PortalID = @p0", portalId).Rows)
            {
                settings[row["SettingName"]] = row["SettingValue"];
            }
            return settings;
        }

        UserInfo IUserController.GetCurrentUserInfo()
        {
            return GetCurrentUserInfo();
        }
    }
}
