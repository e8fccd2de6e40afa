/*
 * Holds the domain list, which is XML-serialized as Domains/Domain elements; AddEditDomain is an
 * upsert keyed on the alias.
 */
using System;
using System.Xml.Serialization;


namespace ZalneLix.UserDirectoryManager.Utilities.Licensing
{
    [Serializable]
	public class LicenseDomainsInfo
	{
		[XmlArray("Domains"),
		XmlArrayItem("Domain", typeof(LicenseDomain))]
		public System.Collections.Generic.List<LicenseDomain> _listDomains;
		public LicenseDomainsInfo()
		{
            _listDomains = new System.Collections.Generic.List<LicenseDomain>();
		}

		public void AddEditDomain(string domainAlias, DateTime pLastDateCheck, string pDomainStatus)
		{
			// The alias comparison is exact and case-sensitive; callers in this code pass
			// lower-cased aliases, so case variants do not become separate entries.
			LicenseDomain d = _listDomains.Find(p => p.DomainAlias == domainAlias);
			if (d != null)
			{
				d.DomainStatus = pDomainStatus;
				d.LastDateCheck = pLastDateCheck;
			}
			else
			{
				LicenseDomain dNew = new LicenseDomain();
				dNew.DomainAlias = domainAlias;
				dNew.LastDateCheck = pLastDateCheck;
				dNew.DomainStatus = pDomainStatus;
				_listDomains.Add(dNew);
			}
		}
		
	}

	public class LicenseDomain
	{
		public string DomainAlias { get; set; }
		public DateTime LastDateCheck { get; set; }
		public string DomainStatus { get; set; }
	}
}
