/*
 * Answers evaluation and registration questions and caches each answer for 15 minutes, under fixed
 * keys in the current request's cache. IsEvaluationExpired and ReturnEvaluationDaysLeft run a
 * TrialChecker for the given host. ReturnAllLicensedDomains reads RegisteredLicenseMonitorEx's
 * domain pairs, and IsDomainRegistered looks a domain up in them. The keys do not include the
 * host, so any call within 15 minutes returns the first cached answer, whatever host it passes.
 * Removing a key forces a fresh check.
 */
namespace ZalneLix.SEO.SiteMap.Utils.Licensing {
	
	using System;
	using System.Collections.Generic;
	
	
	public abstract class LicenseTools {
		
		private const int _trialDays = 14;
		
		private const int _extendedTrialDays = 14;
		
		public static bool IsEvaluationExpired(string pHostUrl) {
			bool isEvaluationExpired = false;
			// True means a cache miss. The checker then runs and its answer is cached with a
			// 15-minute absolute expiry.
			bool checkCache = (System.Web.HttpContext.Current.Cache["ZalneLix_SiteMap_License_IsExpired_Cache"] == null);
			if (checkCache) {
				global::ZalneLix.Fusion.LS.Client.TrialChecker trialChecker = new global::ZalneLix.Fusion.LS.Client.TrialChecker(System.Reflection.Assembly.GetExecutingAssembly(), pHostUrl);
				trialChecker.Check();
				isEvaluationExpired = trialChecker.IsExpired;
				DateTime absoluteExpiration = DateTime.Now.AddMinutes(15);
				// Cache.Add keeps an entry already present, so when two requests miss together the
				// first stored value wins.
				if ((System.Web.HttpContext.Current.Cache["ZalneLix_SiteMap_License_IsExpired_Cache"] == null)) {
					System.Web.HttpContext.Current.Cache.Add("ZalneLix_SiteMap_License_IsExpired_Cache", isEvaluationExpired, null, absoluteExpiration, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
				}
			}
			else {
				isEvaluationExpired = ((bool)(System.Web.HttpContext.Current.Cache["ZalneLix_SiteMap_License_IsExpired_Cache"]));
			}
			return isEvaluationExpired;
		}
		
		public static int ReturnEvaluationDaysLeft(string pHostUrl) {
			int evaluationDaysLeft = 0;
			bool checkCache = (System.Web.HttpContext.Current.Cache["ZalneLix_SiteMap_License_NoOfDaysLeft_Cache"] == null);
			if (checkCache) {
				global::ZalneLix.Fusion.LS.Client.TrialChecker TC = new global::ZalneLix.Fusion.LS.Client.TrialChecker(System.Reflection.Assembly.GetExecutingAssembly(), pHostUrl);
				TC.Check();
				// The remaining time is rounded to whole days through the "0" format before
				// parsing; for example, 3.6 days becomes 4.
				evaluationDaysLeft = System.Convert.ToInt32(TC.ExpireTime.TotalDays.ToString("0"));
				DateTime absoluteExpiration = DateTime.Now.AddMinutes(15);
				if ((System.Web.HttpContext.Current.Cache["ZalneLix_SiteMap_License_NoOfDaysLeft_Cache"] == null)) {
					System.Web.HttpContext.Current.Cache.Add("ZalneLix_SiteMap_License_NoOfDaysLeft_Cache", evaluationDaysLeft, null, absoluteExpiration, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
				}
			}
			else {
				evaluationDaysLeft = ((int)(System.Web.HttpContext.Current.Cache["ZalneLix_SiteMap_License_NoOfDaysLeft_Cache"]));
			}
			return evaluationDaysLeft;
		}
		
		public static Dictionary<string, global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus> ReturnAllLicensedDomains() {
			Dictionary<string, global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus> registeredDomains;
			bool checkCache = (System.Web.HttpContext.Current.Cache["ZalneLix_SiteMap_License_Domains_Cache"] == null);
			if (checkCache) {
				RegisteredLicenseMonitorEx RLM = new RegisteredLicenseMonitorEx();
				registeredDomains = RLM.RegisteredDomainsPairs;
				DateTime absoluteExpiration = DateTime.Now.AddMinutes(15);
				if ((System.Web.HttpContext.Current.Cache["ZalneLix_SiteMap_License_Domains_Cache"] == null)) {
					System.Web.HttpContext.Current.Cache.Add("ZalneLix_SiteMap_License_Domains_Cache", registeredDomains, null, absoluteExpiration, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
				}
			}
			else {
				registeredDomains = ((Dictionary<string, global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus>)(System.Web.HttpContext.Current.Cache["ZalneLix_SiteMap_License_Domains_Cache"]));
			}
			return registeredDomains;
		}
		
		public static bool IsDomainRegistered(string domainName) {
			Dictionary<string, global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus> RLM = ReturnAllLicensedDomains();
			// True only when the domain is present and its status is Registered; any other stored
			// status counts as not registered.
			return (RLM.ContainsKey(domainName) && (RLM[domainName] == global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered));
		}
	}
}
