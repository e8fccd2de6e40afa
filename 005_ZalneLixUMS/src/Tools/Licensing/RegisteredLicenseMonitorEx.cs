/*
 * Keeps the module's licence key and its licensed domains. The key and its feature are stored
 * through Utils as a LicenseKeyInfo file. Domain rows come from
 * ZalneLix_UMS_LicenseDomainsController, and any row whose last check is too old is asked of
 * LicenseUtility again, written back, and gathered into a LicenseDomainsInfo. The constructor
 * reads the key before checking domains because each check uses that key. RegisteredDomainsPairs
 * turns the gathered list into the lowercased map that LicenseTools caches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml.Serialization;
using DotNetNuke.Services.Exceptions;
using ZalneLix.Fusion.LS.Client;
using ZalneLix.Fusion.LS.Client.LicService;
using ZalneLix.UMS.DAL;

namespace ZalneLix.UMS.Tools.Licensing
{
    /// <summary>
    /// The shape handed to Utils.Serialize and Utils.Deserialize for the licence key file.
    /// </summary>
    [Serializable]
    public class LicenseKeyInfo
    {
        public string LicenseKey { get; set; }

        public Features LicenseFeature { get; set; }
    }

    public class LicenseDomain
    {
        public string DomainAlias { get; set; }

        public DateTime LastDateCheck { get; set; }

        public string DomainStatus { get; set; }
    }

    [Serializable]
    public class LicenseDomainsInfo
    {
        /// <summary>
        /// With XmlSerializer, the list is written as a Domains element holding one Domain element
        /// per entry.
        /// </summary>
        [XmlArray("Domains")]
        [XmlArrayItem("Domain", typeof(LicenseDomain))]
        public List<LicenseDomain> _listDomains = new List<LicenseDomain>();

        /// <summary>
        /// Matching is exact and case-sensitive. checkAllDomains lowercases every alias before
        /// calling, so rows that differ only in case merge into one entry, and the last row
        /// processed sets its status and date.
        /// </summary>
        public void AddEditDomain(string domainAlias, DateTime pLastDateCheck, string pDomainStatus)
        {
            LicenseDomain existingDomain = _listDomains.Find(delegate(LicenseDomain p) { return p.DomainAlias == domainAlias; });
            if (existingDomain == null)
            {
                existingDomain = new LicenseDomain();
                existingDomain.DomainAlias = domainAlias;
                _listDomains.Add(existingDomain);
            }
            existingDomain.DomainStatus = pDomainStatus;
            existingDomain.LastDateCheck = pLastDateCheck;
        }
    }

    /// <summary>
    /// The licence key (file Config/umslic.rgv) and the licensed domains (table ZalneLix_UMS_LicenseDomains); a
    /// domain's status is asked of the licence service again once its last check is more than 7 days old.
    /// </summary>
    public class RegisteredLicenseMonitorEx
    {
        private string _licenseKey = string.Empty;
        /// <summary>
        /// Stays PerDomain, and the key stays empty, when no key file exists.
        /// </summary>
        private Features _licenseFeature = Features.PerDomain;
        private LicenseDomainsInfo _domainsAll = new LicenseDomainsInfo();

        public RegisteredLicenseMonitorEx()
        {
            // Any failure is logged and swallowed. The object then keeps whatever key and domains
            // were loaded before the exception, possibly none.
            try
            {
                ReadLicenseKeyFile();
                checkAllDomains();
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
            }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set { _licenseKey = value; }
        }

        public Features LicenseFeature
        {
            get { return _licenseFeature; }
            set { _licenseFeature = value; }
        }

        public LicenseDomainsInfo Domains
        {
            get { return _domainsAll; }
            set { _domainsAll = value; }
        }

        /// <summary>
        /// The stored domains and their statuses (aliases lowercased, first entry kept).
        /// </summary>
        public Dictionary<string, InstallationStatus> RegisteredDomainsPairs
        {
            get
            {
                Dictionary<string, InstallationStatus> retDomains = new Dictionary<string, InstallationStatus>();
                foreach (LicenseDomain ld in _domainsAll._listDomains)
                {
                    if (!String.IsNullOrEmpty(ld.DomainAlias) && !retDomains.ContainsKey(ld.DomainAlias.ToLower()))
                    {
                        // Enum.Parse throws when a stored status is null or names no
                        // InstallationStatus member. Aliases that repeat after lowercasing keep
                        // their first entry.
                        retDomains.Add(ld.DomainAlias.ToLower(), (InstallationStatus)Enum.Parse(typeof(InstallationStatus), ld.DomainStatus));
                    }
                }
                return retDomains;
            }
        }

        public void SaveLicenseKey()
        {
            string fileName = Utils.ReturnLicenseKeyFileName();
            // Creates the key file's folder if it is missing; this does nothing when the folder
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            Utils.Serialize(fileName, new LicenseKeyInfo() { LicenseKey = _licenseKey, LicenseFeature = _licenseFeature });
        }

        protected void ReadLicenseKeyFile()
        {
            string fileName = Utils.ReturnLicenseKeyFileName();
            // A missing file leaves the defaults in place: an empty key and PerDomain.
            if (File.Exists(fileName))
            {
                LicenseKeyInfo licenseKeyInfo = (LicenseKeyInfo)Utils.Deserialize(fileName, new LicenseKeyInfo());
                _licenseKey = licenseKeyInfo.LicenseKey;
                _licenseFeature = licenseKeyInfo.LicenseFeature;
            }
        }

        private void checkAllDomains()
        {
            // Starts from an empty list so that rows deleted from the table no longer appear.
            _domainsAll = new LicenseDomainsInfo();
            ZalneLix_UMS_LicenseDomainsController ctl = new ZalneLix_UMS_LicenseDomainsController();
            foreach (ZalneLix_UMS_LicenseDomainsInfo o in ctl.GetAll())
            {
                // The stored date is en-US text and is parsed with the same culture, so the round
                // trip does not depend on the server's culture. Days counts whole days: a check 7
                // days 23 hours ago gives 7 and is not repeated, while 8 days gives 8 and is.
                TimeSpan diffDate = DateTime.Now - Convert.ToDateTime(o.DecryptedDomainLastCheck, new CultureInfo("en-US"));
                if (diffDate.Days > 7)
                {
                    LicenseUtility lc = new LicenseUtility(Assembly.GetExecutingAssembly(), _licenseKey, o.DecryptedDomain.ToLower());
                    InstallationStatus installStatus = lc.GetInstallationStatus();
                    _domainsAll.AddEditDomain(o.DecryptedDomain.ToLower(), DateTime.Now, installStatus.ToString());
                    o.EncryptInput = true;
                    // Written in the same en-US format that the parse above expects.
                    o.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));
                    o.DomainStatus = installStatus.ToString();
                    ctl.Update(o);
                }
                else
                {
                    // A recent row is taken as stored, without calling the licence service.
                    _domainsAll.AddEditDomain(o.DecryptedDomain.ToLower(), Convert.ToDateTime(o.DecryptedDomainLastCheck, new CultureInfo("en-US")), o.DecryptedDomainDomainStatus);
                }
            }
            // The null check lets this run outside a request. When it is called from
            // ReturnAllLicensedDomains, the removed entry is re-added right afterwards.
            if (HttpContext.Current != null)
            {
                HttpContext.Current.Cache.Remove(LicenseTools._c_DomainsCache);
            }
        }
    }
}
