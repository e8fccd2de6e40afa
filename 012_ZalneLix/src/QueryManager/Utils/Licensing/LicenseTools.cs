/*
 * Each method looks in the HTTP cache first. On a miss it runs the trial checker or builds the
 * domain monitor, stores the answer through AddToCache and returns it. IsDomainRegistered reads
 * the same cached domain list, so it sees a newly registered domain only after that entry expires
 * or is removed.
 */
namespace ZalneLix.QueryManager.Utils.Licensing {
	
	using System;
	using System.Collections.Generic;
	using Bravara.Modules.LicenceMaster.Client.InstallationService;
	
	
	/// <summary>
	/// The Query Manager's licence state: its trial (part 001's trial service, by the assembly's id)
	/// and the domains registered with a licence key (part 019's statuses, kept in
	/// ZalneLix_QueryManager_LicenseDomains). Results are cached for Consts' timeout.
	/// </summary>
	public abstract class LicenseTools {
		
		public static bool IsEvaluationExpired(string pHostUrl) {
			object cached = System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_QueryManager_License_IsExpired_Cache];
			// The cache key ignores pHostUrl, so the first caller's host decides the answer until
			// the entry expires.
			if (cached != null) {
				return (bool)cached;
			}
			global::ZalneLix.Fusion.LS.Client.TrialChecker trialChecker = Check(pHostUrl);
			AddToCache(Consts._c_ZalneLix_QueryManager_License_IsExpired_Cache, trialChecker.IsExpired);
			return trialChecker.IsExpired;
		}
		
		public static int ReturnEvaluationDaysLeft(string pHostUrl) {
			object cached = System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_QueryManager_License_NoOfDaysLeft_Cache];
			if (cached != null) {
				return (int)cached;
			}
			// The "0" format rounds to whole days, so 2.7 days left gives 3.
			int evaluationDaysLeft = System.Convert.ToInt32(Check(pHostUrl).ExpireTime.TotalDays.ToString("0"));
			AddToCache(Consts._c_ZalneLix_QueryManager_License_NoOfDaysLeft_Cache, evaluationDaysLeft);
			return evaluationDaysLeft;
		}
		
		public static Dictionary<string, InstallationStatus> ReturnAllLicensedDomains() {
			object cached = System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_QueryManager_License_Domains_Cache];
			if (cached != null) {
				return (Dictionary<string, InstallationStatus>)cached;
			}
			Dictionary<string, InstallationStatus> registeredDomains = new RegisteredLicenseMonitorEx().RegisteredDomainsPairs;
			AddToCache(Consts._c_ZalneLix_QueryManager_License_Domains_Cache, registeredDomains);
			return registeredDomains;
		}
		
		public static bool IsDomainRegistered(string domainName) {
			Dictionary<string, InstallationStatus> RLM = ReturnAllLicensedDomains();
			// Keys are lowercase, so domainName must be too. "Example.com" is not found and gives
			// false even when "example.com" is registered.
			return (RLM.ContainsKey(domainName) && (RLM[domainName] == InstallationStatus.Registered));
		}
		
		private static global::ZalneLix.Fusion.LS.Client.TrialChecker Check(string pHostUrl) {
			global::ZalneLix.Fusion.LS.Client.TrialChecker trialChecker = new global::ZalneLix.Fusion.LS.Client.TrialChecker(System.Reflection.Assembly.GetExecutingAssembly(), pHostUrl);
			trialChecker.Check();
			return trialChecker;
		}
		
		private static void AddToCache(string key, object value) {
			DateTime absoluteExpiration = DateTime.Now.AddMinutes(Consts._c_ZalneLix_QueryManager_License_CacheTimeout);
			// Unlike Insert, Cache.Add leaves an existing item under the key in place. The expiry
			// is absolute with no sliding, and High priority keeps the entry longer under memory
			// pressure.
			System.Web.HttpContext.Current.Cache.Add(key, value, null, absoluteExpiration, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
		}
	}
}
