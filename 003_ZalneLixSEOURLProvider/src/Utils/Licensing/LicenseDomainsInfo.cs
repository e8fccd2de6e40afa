/*
 * Keeps licensed domain aliases, each with its last check time and status, serialized to XML as a
 * Domains element of Domain items.
 */
namespace ZalneLix.SEO.URLProvider.Utils.Licensing {
	using System;
	using System.Collections.Generic;
	using System.Xml.Serialization;
	
	
	/// <summary>
	/// The licensed domains, one entry per alias.
	/// </summary>
	[System.Serializable()]
	public class LicenseDomainsInfo {
		
		#region " Fields "
		
		/// <summary>
		/// Public so XmlSerializer can read and write it; the constructor starts it empty.
		/// </summary>
		[XmlArray("Domains")]
		[XmlArrayItem("Domain", typeof(LicenseDomain))]
		public List<LicenseDomain> _listDomains;
		
		#endregion
		
		#region " Constructors "
		
		public LicenseDomainsInfo() {
			_listDomains = new List<LicenseDomain>();
		}
		#endregion
		
		#region " Methods "
		
		/// <summary>
		/// Updates the entry of the alias, or adds one.
		/// </summary>
		public void AddEditDomain(string domainAlias, DateTime pLastDateCheck, string pDomainStatus) {
			// Aliases are matched with exact, case-sensitive equality: calling twice with one
			// alias updates the entry, while aliases differing only in case get separate entries.
			LicenseDomain existingDomain = _listDomains.Find(delegate(LicenseDomain p) {
				return (p.DomainAlias == domainAlias);
			} );
			if ((existingDomain != null)) {
				existingDomain.DomainStatus = pDomainStatus;
				existingDomain.LastDateCheck = pLastDateCheck;
			}
			else {
				LicenseDomain newDomain = new LicenseDomain();
				newDomain.DomainAlias = domainAlias;
				newDomain.LastDateCheck = pLastDateCheck;
				newDomain.DomainStatus = pDomainStatus;
				_listDomains.Add(newDomain);
			}
		}
		#endregion
	}
}
