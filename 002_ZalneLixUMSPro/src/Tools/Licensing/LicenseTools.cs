using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using ZalneLix.Fusion.LS.Client;
using ZalneLix.Fusion.LS.Client.LicService;

namespace ZalneLix.UMS_Pro.Tools.Licensing
{
    /// <summary>
    /// Licence and evaluation checks of this assembly, asked of the licence client (part 001). The answers are
    /// cached for 30 minutes under the keys that the licence view clears when it registers a domain.
    /// </summary>
    public static class LicenseTools
    {
        private const string _c_IsExpired_Cache = "FusionDL_License_IsExpired_Cache";
        private const string _c_DaysLeft_Cache = "FusionDL_License_DaysLeft_Cache";
        private const string _c_Domains_Cache = "FusionDL_License_Domains_Cache";

        public static bool IsEvaluationExpired(string pHostUrl)
        {
            if (HttpContext.Current.Cache[_c_IsExpired_Cache] == null)
            {
                TrialChecker trialChecker = new TrialChecker(Assembly.GetExecutingAssembly(), pHostUrl);
                trialChecker.Check();
                AddToCache(_c_IsExpired_Cache, trialChecker.IsExpired);
            }
            return (bool)HttpContext.Current.Cache[_c_IsExpired_Cache];
        }

        public static int ReturnEvaluationDaysLeft(string pHostUrl)
        {
            if (HttpContext.Current.Cache[_c_DaysLeft_Cache] == null)
            {
                TrialChecker trialChecker = new TrialChecker(Assembly.GetExecutingAssembly(), pHostUrl);
                trialChecker.Check();
                AddToCache(_c_DaysLeft_Cache, Math.Max(0, (int)Math.Round(trialChecker.ExpireTime.TotalDays)));
            }
            return (int)HttpContext.Current.Cache[_c_DaysLeft_Cache];
        }

        /// <summary>
        /// True when any domain's last known status (the licence monitor's domains) is Registered.
        /// </summary>
        public static bool IsAnyDomainRegistered()
        {
            if (HttpContext.Current.Cache[_c_Domains_Cache] == null)
            {
                AddToCache(_c_Domains_Cache, new RegisteredLicenseMonitorEx().RegisteredDomainsPairs);
            }
            return ((Dictionary<string, InstallationStatus>)HttpContext.Current.Cache[_c_Domains_Cache]).ContainsValue(InstallationStatus.Registered);
        }

        /// <summary>
        /// The signed-in user is a super user or in the portal's administrators role.
        /// </summary>
        public static bool IsAdmin()
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            PortalSettings portalSettings = PortalController.GetCurrentPortalSettings();
            return user.IsSuperUser || (portalSettings != null && user.IsInRole(portalSettings.AdministratorRoleName));
        }

        private static void AddToCache(string key, object value)
        {
            HttpContext.Current.Cache.Insert(key, value, null, DateTime.Now.AddMinutes(30), Cache.NoSlidingExpiration);
        }
    }
}
