/*
 * Answers licensing questions for the module's pages from the ASP.NET application cache, and fills
 * each of three entries on a miss. A trial-expired flag and a days-left count come from a
 * TrialChecker run against this assembly and the given host. The domain-to-status map comes from a
 * new RegisteredLicenseMonitorEx. Every entry expires 15 minutes after it is inserted, with no
 * sliding renewal. Both domain checks read through ReturnAllLicensedDomains, so they share one
 * cached map, and every method needs HttpContext.Current, so it works only inside a request.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ZalneLix.Fusion.LS.Client;
using ZalneLix.Fusion.LS.Client.LicService;

namespace ZalneLix.UMS.Tools.Licensing
{
    /// <summary>
    /// The evaluation (the licence service's trial check for this assembly and host) and the registered domains,
    /// cached 15 minutes.
    /// </summary>
    public abstract class LicenseTools
    {
        /// <summary>
        /// Internal so that RegisteredLicenseMonitorEx can remove this entry after it refreshes the
        /// domain list.
        /// </summary>
        internal const string _c_DomainsCache = "ZalneLix_UMS_License_Domains_Cache";
        private const string _c_IsExpiredCache = "ZalneLix_UMS_License_IsExpired_Cache";
        private const string _c_DaysLeftCache = "ZalneLix_UMS_License_NoOfDaysLeft_Cache";

        public static bool IsEvaluationExpired(string pHostUrl)
        {
            // The cache key does not include pHostUrl, so for 15 minutes every caller gets the
            // answer computed for whichever host filled the entry first.
            object cached = HttpContext.Current.Cache[_c_IsExpiredCache];
            if (cached != null)
            {
                return (bool)cached;
            }
            TrialChecker trialChecker = new TrialChecker(typeof(LicenseTools).Assembly, pHostUrl);
            trialChecker.Check();
            // The flag and the days-left count each run their own checker and are cached
            // separately, so the two entries can be filled, and can expire, at different times.
            addToCache(_c_IsExpiredCache, trialChecker.IsExpired);
            return trialChecker.IsExpired;
        }

        public static int ReturnEvaluationDaysLeft(string pHostUrl)
        {
            object cached = HttpContext.Current.Cache[_c_DaysLeftCache];
            if (cached != null)
            {
                return (int)cached;
            }
            TrialChecker trialChecker = new TrialChecker(typeof(LicenseTools).Assembly, pHostUrl);
            trialChecker.Check();
            // TotalDays is rounded to a whole number through its text form before parsing. For
            // example, 3.6 days gives "4" and then 4, and a negative span gives a negative count.
            int daysLeft = Convert.ToInt32(trialChecker.ExpireTime.TotalDays.ToString("0"));
            addToCache(_c_DaysLeftCache, daysLeft);
            return daysLeft;
        }

        public static Dictionary<string, InstallationStatus> ReturnAllLicensedDomains()
        {
            Dictionary<string, InstallationStatus> registeredDomains = HttpContext.Current.Cache[_c_DomainsCache] as Dictionary<string, InstallationStatus>;
            if (registeredDomains == null)
            {
                // The constructor reads the key file and re-checks stale domains, and it also
                // removes this cache entry. The insert that follows therefore always lands after
                // that removal.
                registeredDomains = new RegisteredLicenseMonitorEx().RegisteredDomainsPairs;
                addToCache(_c_DomainsCache, registeredDomains);
            }
            return registeredDomains;
        }

        public static bool IsDomainRegistered(string domainName)
        {
            Dictionary<string, InstallationStatus> domains = ReturnAllLicensedDomains();
            // Keys in the map are lowercased, so the lookup lowercases too. A domain that is
            // present with any status other than Registered gives false.
            return domains.ContainsKey(domainName.ToLower()) && domains[domainName.ToLower()] == InstallationStatus.Registered;
        }

        /// <summary>
        /// True when a stored domain (or the host, for a per-host licence) is registered.
        /// </summary>
        public static bool IsAnyDomainRegistered()
        {
            return ReturnAllLicensedDomains().ContainsValue(InstallationStatus.Registered);
        }

        private static void addToCache(string key, object value)
        {
            // Absolute expiry 15 minutes from insertion, with no cache dependency, so a change to
            // the stored domains shows only after expiry or an explicit removal.
            HttpContext.Current.Cache.Insert(key, value, null, DateTime.Now.AddMinutes(15), System.Web.Caching.Cache.NoSlidingExpiration);
        }
    }
}
