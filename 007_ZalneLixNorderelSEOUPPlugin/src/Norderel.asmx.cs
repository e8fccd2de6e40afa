/*
 * Script-callable web service with two admin operations: restarting the application and deleting
 * all plugin URL rules. Both run only when the module's enable-webservice setting parses as true
 * and the current user is a superuser or in the Administrators role. Otherwise the call returns
 * silently, doing nothing.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.Security;


using ZalneLix.Norderel.SEOUP.Plugin.Data;
using ZalneLix.Norderel.SEOUP.Plugin.Utils;

namespace ZalneLix.Norderel.SEOUP.Plugin
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    public class CacheRebuild : System.Web.Services.WebService
    {
        [WebMethod(EnableSession = true)]
        public void RebuildCache()
        {
            //Check if webservice is MANUALLY ENABLED as a security measure!
            string enableWebservice = DataProvider.Instance().ZalneLix_Norderel_GetModuleSetting(Consts._c_ZALNELIX_NORDEREL_ENABLE_WEBSERVICE_ON_OFF, false.ToString());
            if (Convert.ToBoolean(enableWebservice) && CurrentUserIsAdmin())
                DotNetNuke.Common.Utilities.Config.Touch(); //That's pretty much all there is! (restart the App!)
        }

        [WebMethod(EnableSession = true)]
        public void DeletePluginRules()
        {
            //Check if webservice is MANUALLY ENABLED as a security measure!
            string enableWebservice = DataProvider.Instance().ZalneLix_Norderel_GetModuleSetting(Consts._c_ZALNELIX_NORDEREL_ENABLE_WEBSERVICE_ON_OFF, false.ToString());
            if (Convert.ToBoolean(enableWebservice) && CurrentUserIsAdmin())
                DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesDeleteAll();
        }

        private static bool CurrentUserIsAdmin()
        {
            DotNetNuke.Entities.Users.UserInfo user = DotNetNuke.Entities.Users.UserController.GetCurrentUserInfo();
            // Superusers pass regardless of role membership; otherwise the role name must match
            // "Administrators" as written.
            return user != null && (user.IsSuperUser || user.IsInRole("Administrators"));
        }
    }
}
