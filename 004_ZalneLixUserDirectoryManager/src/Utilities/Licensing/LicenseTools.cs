/*
 * Exposes trial and domain-registration checks, each caching its result in the ASP.NET application
 * cache for 15 minutes. The trial checker or license monitor runs only when the cached entry is
 * missing. Every method needs HttpContext.Current to be set.
 */
using System;
using System.Reflection;
using System.Web;
using ZalneLix.Fusion.LS.Client;
using LicService = ZalneLix.Fusion.LS.Client.LicService;

namespace ZalneLix.UserDirectoryManager.Utilities.Licensing
{
	public abstract class LicenseTools
	{
		#region constants
		private const int _trialDays = 14;
		private const int _extendedTrialDays = 14;
		#endregion
        public static bool IsEvaluationExpired(string pHostUrl)
		{
			bool flag = false;
			bool _isNull = HttpContext.Current.Cache["ZalneLix_UDM_License_IsExpired_Cache"] == null;
			if (_isNull)
			{
				TrialChecker xTrialChecker = new TrialChecker(Assembly.GetExecutingAssembly(), pHostUrl);
				xTrialChecker.Check();
				flag = xTrialChecker.IsExpired;
				DateTime _expDateTime = DateTime.Now.AddMinutes(15);
				// The second null check narrows the window in which two requests both computed the
				// value; Cache.Add also leaves an existing entry in place rather than replacing
				// it.
				if (HttpContext.Current.Cache["ZalneLix_UDM_License_IsExpired_Cache"] == null){
					// Absolute expiry 15 minutes out with no sliding expiration, so a change in
					// license state shows only after the entry lapses or is removed.
					HttpContext.Current.Cache.Add("ZalneLix_UDM_License_IsExpired_Cache", flag,
													null, _expDateTime, TimeSpan.Zero,
													System.Web.Caching.CacheItemPriority.High, null);

				}
			}
			else
			{
				flag = (bool)HttpContext.Current.Cache["ZalneLix_UDM_License_IsExpired_Cache"];
			}


			return flag;

		}


        public static int ReturnEvaluationDaysLeft(string pHostUrl)
		{
			int _days = 0;


			bool _isNull = HttpContext.Current.Cache["ZalneLix_UDM_License_NoOfDaysLeft_Cache"] == null;
			if (_isNull)
			{
				TrialChecker xTrialChecker = new TrialChecker(Assembly.GetExecutingAssembly(), pHostUrl);
				xTrialChecker.Check();
				// The "0" format rounds TotalDays to the nearest whole day before conversion, e.g.
				// 3.6 days left gives 4.
				_days = Convert.ToInt32(xTrialChecker.ExpireTime.TotalDays.ToString("0"));
				DateTime _expDateTime = DateTime.Now.AddMinutes(15);
				if (HttpContext.Current.Cache["ZalneLix_UDM_License_NoOfDaysLeft_Cache"] == null){
					HttpContext.Current.Cache.Add("ZalneLix_UDM_License_NoOfDaysLeft_Cache", _days,
													null, _expDateTime, TimeSpan.Zero,
													System.Web.Caching.CacheItemPriority.High, null);

				}
			}
			else
			{
				_days = (int)HttpContext.Current.Cache["ZalneLix_UDM_License_NoOfDaysLeft_Cache"];
			}

			return _days;
		}


        public static System.Collections.Generic.Dictionary<string, LicService.InstallationStatus> ReturnAllLicensedDomains()
		{            
            System.Collections.Generic.Dictionary<string, LicService.InstallationStatus> _domainsAll;

			bool _isNull = HttpContext.Current.Cache["ZalneLix_UDM_License_Domains_Cache"] == null;
			if (_isNull)
			{
				RegisteredLicenseMonitorEx xRegisteredLicenseMonitorEx = new RegisteredLicenseMonitorEx();
                // Building the monitor loads and, where due, revalidates every stored domain; the
                // same dictionary instance is cached and returned to every caller.
                _domainsAll = xRegisteredLicenseMonitorEx.RegisteredDomainsPairs;
				//keep this in cache for 15 minutes
				DateTime _expDateTime = DateTime.Now.AddMinutes(15);
				if (HttpContext.Current.Cache["ZalneLix_UDM_License_Domains_Cache"] == null){
					HttpContext.Current.Cache.Add("ZalneLix_UDM_License_Domains_Cache", _domainsAll, 
					                              null, _expDateTime, TimeSpan.Zero,  
					                              System.Web.Caching.CacheItemPriority.High, null);
				}
			}
			else
			{
                _domainsAll = (System.Collections.Generic.Dictionary<string, LicService.InstallationStatus>)HttpContext.Current.Cache["ZalneLix_UDM_License_Domains_Cache"];
			}
			
			return _domainsAll;
		}



		public static bool IsDomainRegistered(string domainName)
		{
            System.Collections.Generic.Dictionary<string, LicService.InstallationStatus> AllDomains = ReturnAllLicensedDomains();
			// Keys are lower-cased by RegisteredDomainsPairs, so a mixed-case name is not found
			// and counts as unregistered; only the Registered status returns true.
			if (AllDomains.ContainsKey(domainName))
				return (AllDomains[domainName] == LicService.InstallationStatus.Registered);            
			return false;			
		}

	}
}
