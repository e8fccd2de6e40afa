/*
 * Answers licence questions by asking the licence client library and caching each answer in the
 * application cache. These are whether the evaluation is over, how many evaluation days remain and
 * which domains are registered. Every method reads its cache entry, and on a miss runs the check
 * and stores the result with an absolute expiry of the configured timeout. The three answers use
 * separate keys, so each expires and refreshes on its own. All methods need a current HTTP
 * context.
 */
namespace ZalneLix.SEO.URLProvider.Utils.Licensing {
	
	using System;
	using System.Collections.Generic;
	using ZalneLix.SEO.URLProvider.Config;
	
	
	/// <summary>
	/// Licence and evaluation checks of this assembly, asked of the licence client (part 001) and
	/// cached for Consts._c_ZalneLix_SEOUP_License_CacheTimeout minutes.
	/// </summary>
	public abstract class LicenseTools {
		
		public static bool IsEvaluationExpired(string pHostUrl) {
			bool isEvaluationExpired = false;
			// The flag is true on a miss; a cached false still counts as a hit because the boxed
			// value is not null.
			bool checkCache = (System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_IsExpired_Cache] == null);
			if (checkCache) {
				// On a miss the trial checker runs against this assembly and the given host
				// address.
				global::ZalneLix.Fusion.LS.Client.TrialChecker trialChecker = new global::ZalneLix.Fusion.LS.Client.TrialChecker(System.Reflection.Assembly.GetExecutingAssembly(), pHostUrl);
				trialChecker.Check();
				isEvaluationExpired = trialChecker.IsExpired;
				DateTime absoluteExpiration = DateTime.Now.AddMinutes(Consts._c_ZalneLix_SEOUP_License_CacheTimeout);
				// Checked again before Add so that an entry filled meanwhile by another request
				// stays; Cache.Add also leaves an existing entry in place.
				if ((System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_IsExpired_Cache] == null)) {
					// TimeSpan.Zero means no sliding expiry, so the entry lives a fixed time
					// however often it is read.
					System.Web.HttpContext.Current.Cache.Add(Consts._c_ZalneLix_SEOUP_License_IsExpired_Cache, isEvaluationExpired, null, absoluteExpiration, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
				}
			}
			else {
				isEvaluationExpired = ((bool)(System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_IsExpired_Cache]));
			}
			return isEvaluationExpired;
		}
		
		public static int ReturnEvaluationDaysLeft(string pHostUrl) {
			int evaluationDaysLeft = 0;
			bool checkCache = (System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_NoOfDaysLeft_Cache] == null);
			if (checkCache) {
				global::ZalneLix.Fusion.LS.Client.TrialChecker TC = new global::ZalneLix.Fusion.LS.Client.TrialChecker(System.Reflection.Assembly.GetExecutingAssembly(), pHostUrl);
				TC.Check();
				// Total days are rounded to a whole number through the "0" format, e.g. 3.6
				// becomes 4 and -1.2 becomes -1.
				evaluationDaysLeft = System.Convert.ToInt32(TC.ExpireTime.TotalDays.ToString("0"));
				DateTime absoluteExpiration = DateTime.Now.AddMinutes(Consts._c_ZalneLix_SEOUP_License_CacheTimeout);
				if ((System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_NoOfDaysLeft_Cache] == null)) {
					System.Web.HttpContext.Current.Cache.Add(Consts._c_ZalneLix_SEOUP_License_NoOfDaysLeft_Cache, evaluationDaysLeft, null, absoluteExpiration, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
				}
			}
			else {
				evaluationDaysLeft = ((int)(System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_NoOfDaysLeft_Cache]));
			}
			return evaluationDaysLeft;
		}
		
		public static Dictionary<string, global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus> ReturnAllLicensedDomains() {
			Dictionary<string, global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus> registeredDomains;
			bool checkCache = (System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_Domains_Cache] == null);
			if (checkCache) {
				RegisteredLicenseMonitorEx RLM = new RegisteredLicenseMonitorEx();
				// The same dictionary instance is cached and handed to every later caller until
				// the entry expires.
				registeredDomains = RLM.RegisteredDomainsPairs;
				DateTime absoluteExpiration = DateTime.Now.AddMinutes(Consts._c_ZalneLix_SEOUP_License_CacheTimeout);
				if ((System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_Domains_Cache] == null)) {
					System.Web.HttpContext.Current.Cache.Add(Consts._c_ZalneLix_SEOUP_License_Domains_Cache, registeredDomains, null, absoluteExpiration, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
				}
			}
			else {
				registeredDomains = ((Dictionary<string, global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus>)(System.Web.HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_Domains_Cache]));
			}
			return registeredDomains;
		}
		
		/// <summary>
		/// True only when the domain's last known status is Registered.
		/// </summary>
		public static bool IsDomainRegistered(string domainName) {
			Dictionary<string, global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus> RLM = ReturnAllLicensedDomains();
			// The name is lower-cased before lookup, so "Example.com" looks up "example.com". Null
			// or empty names return false, but the domain map is still fetched first.
			return (!string.IsNullOrEmpty(domainName) && RLM.ContainsKey(domainName.ToLower()) && (RLM[domainName.ToLower()] == global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered));
		}
	}
}
