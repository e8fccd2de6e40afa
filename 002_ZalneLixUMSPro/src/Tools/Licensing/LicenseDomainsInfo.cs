using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZalneLix.UMS_Pro.Tools.Licensing
{
    /// <summary>
    /// The licensed domains, one entry per alias: its status (an InstallationStatus name) and when it was last
    /// asked.
    /// </summary>
    [Serializable]
    public class LicenseDomainsInfo
    {
        [XmlArray("Domains")]
        [XmlArrayItem("Domain", typeof(LicenseDomain))]
        public List<LicenseDomain> _listDomains = new List<LicenseDomain>();

        public void AddEditDomain(string domainAlias, DateTime pLastDateCheck, string pDomainStatus)
        {
            LicenseDomain domain = _listDomains.Find(delegate(LicenseDomain d) { return d.DomainAlias == domainAlias; });
            if (domain == null)
            {
                domain = new LicenseDomain { DomainAlias = domainAlias };
                _listDomains.Add(domain);
            }
            domain.LastDateCheck = pLastDateCheck;
            domain.DomainStatus = pDomainStatus;
        }
    }

    public class LicenseDomain
    {
        public string DomainAlias { get; set; }
        public DateTime LastDateCheck { get; set; }
        public string DomainStatus { get; set; }
    }

    /// <summary>
    /// Content of the licence key file.
    /// </summary>
    [Serializable]
    public class LicenseKeyInfo
    {
        public string LicenseKey { get; set; }
    }
}
