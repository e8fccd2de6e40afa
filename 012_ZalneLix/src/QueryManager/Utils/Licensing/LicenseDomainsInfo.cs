/*
 * Collects licensed domains in a list. AddEditDomain adds an entry for a new alias and otherwise
 * updates the matching entry's status and check date in place.
 */
namespace ZalneLix.QueryManager.Utils.Licensing {
	using System;
	using System.Collections.Generic;
	
	
	/// <summary>
	/// The licensed domains: each alias with its last check and its licence status.
	/// </summary>
	public class LicenseDomainsInfo {
		
		public class LicenseDomain {
			public string DomainAlias;
			public DateTime LastDateCheck;
			public string DomainStatus;
		}
		
		public List<LicenseDomain> _listDomains = new List<LicenseDomain>();
		
		public void AddEditDomain(string domainAlias, DateTime pLastDateCheck, string pDomainStatus) {
			// Aliases match exactly and case-sensitively, so callers that lowercase aliases first
			// keep one entry per domain.
			LicenseDomain existingDomain = _listDomains.Find(delegate(LicenseDomain p) {
				return (p.DomainAlias == domainAlias);
			} );
			if ((existingDomain == null)) {
				existingDomain = new LicenseDomain();
				existingDomain.DomainAlias = domainAlias;
				_listDomains.Add(existingDomain);
			}
			existingDomain.DomainStatus = pDomainStatus;
			existingDomain.LastDateCheck = pLastDateCheck;
		}
	}
}
