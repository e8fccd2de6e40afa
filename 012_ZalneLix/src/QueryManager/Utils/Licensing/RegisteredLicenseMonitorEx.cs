/*
 * Builds the licence state when constructed. It reads the key from the key file, then walks every
 * stored domain row, asks the licence client for a fresh status where the stored check is stale,
 * and writes the result back to the row. The resulting list is exposed as lowercase
 * alias-to-status pairs, which LicenseTools caches. SaveLicenseKey writes the key back to the file
 * after a caller changes it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Web;
using Bravara.Modules.LicenceMaster.Client;
using Bravara.Modules.LicenceMaster.Client.InstallationService;
using DotNetNuke.Services.Exceptions;
using ZalneLix.SEO.QueryManager.Data;

namespace ZalneLix.QueryManager.Utils.Licensing {

	/// <summary>
	/// Keeps the licence key (file Config\qmmaplic.rgv) and the licensed domains
	/// (ZalneLix_QueryManager_LicenseDomains), refreshing a domain's status from the licence
	/// service (part 019) once its last check is more than 7 days old.
	/// </summary>
	public class RegisteredLicenseMonitorEx {

		private string _licenseKey;
		private LicenseDomainsInfo _domainsAll;

		public RegisteredLicenseMonitorEx() {
			_licenseKey = string.Empty;
			_domainsAll = new LicenseDomainsInfo();
			// Any failure, from reading the file through to the licence client or the row update,
			// is logged and swallowed. This can leave the key empty or the domain list only partly
			// filled.
			try
			{
				string fileName = Tools.Utils.ReturnLicenseKeyFileName();
				// Without a key file the key stays empty, and the domains are still checked with
				// that empty key.
				if (File.Exists(fileName))
				{
					_licenseKey = ((LicenseKeyInfo)Tools.Utils.Deserialize(fileName, new LicenseKeyInfo())).LicenseKey;
				}
				checkAllDomains();
			}
			catch (Exception exc)
			{
				Exceptions.LogException(exc);
			}
		}

		#region public interface
		public string LicenseKey {
			get {return _licenseKey;}
			set {_licenseKey = value;}
		}

		public LicenseDomainsInfo Domains {
			get {return _domainsAll;}
			set {_domainsAll = value;}
		}

		/// <summary>
		/// Aliases lowercased, the first entry per alias kept.
		/// </summary>
		public Dictionary<string, InstallationStatus> RegisteredDomainsPairs {
			get {
				Dictionary<string,InstallationStatus> retDomains = new Dictionary<string,InstallationStatus>();
				foreach (LicenseDomainsInfo.LicenseDomain ld in _domainsAll._listDomains) {
					// Entries with an empty alias are skipped, and among aliases that are equal
					// after lowercasing only the first counts.
					if (!String.IsNullOrEmpty(ld.DomainAlias) && !retDomains.ContainsKey(ld.DomainAlias.ToLower())) {
						// Enum.Parse turns "Registered" into InstallationStatus.Registered, but it
						// throws on status text that is not an InstallationStatus name, and this
						// getter does not catch that.
						retDomains.Add(ld.DomainAlias.ToLower(),(InstallationStatus)Enum.Parse(typeof(InstallationStatus), ld.DomainStatus));
					}
				}
				return retDomains;
			}
		}

		public void SaveLicenseKey()
		{
			string dir = Tools.Utils.ReturnLicenseFolderName();
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			LicenseKeyInfo licenseKeyInfo = new LicenseKeyInfo();
			licenseKeyInfo.LicenseKey = _licenseKey;
			Tools.Utils.Serialize(Tools.Utils.ReturnLicenseKeyFileName(), licenseKeyInfo);
		}
		#endregion

		private void checkAllDomains() {
			ZalneLix_QueryManager_LicenseDomainsController ctl = new ZalneLix_QueryManager_LicenseDomainsController();
			foreach (ZalneLix_QueryManager_LicenseDomainsInfo o in ctl.GetAll()) {
				// The last check is stored as en-US text, month before day, and must parse in that
				// form.
				DateTime lastCheck = Convert.ToDateTime(o.DecryptedDomainLastCheck, new CultureInfo("en-US"));
				// Days counts whole days only. At 7 days and 23 hours it gives 7 and the stored
				// status is kept, while 8 days triggers a fresh check.
				if ((DateTime.Now - lastCheck).Days > 7) {
					LicensingUtility lc = new LicensingUtility(Assembly.GetExecutingAssembly(), _licenseKey, o.DecryptedDomain.ToLower());
					InstallationStatus installStatus = lc.GetInstallationStatus();
					_domainsAll.AddEditDomain(o.DecryptedDomain.ToLower(), DateTime.Now, installStatus.ToString());
					o.EncryptInput = true;
					// The date is written with the same en-US culture that the parse above uses.
					o.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));
					o.DomainStatus = installStatus.ToString();
					ctl.Update(o);
				}
				else {
					_domainsAll.AddEditDomain(o.DecryptedDomain.ToLower(), lastCheck, o.DecryptedDomainDomainStatus);
				}
			}
			// Drops the cached domain list so that LicenseTools builds it again from these
			// statuses.
			HttpContext.Current.Cache.Remove(Consts._c_ZalneLix_QueryManager_License_Domains_Cache);
		}
	}

	/// <summary>
	/// The licence key file's content.
	/// </summary>
	[Serializable]
	public class LicenseKeyInfo {
		public string LicenseKey;
	}
}
