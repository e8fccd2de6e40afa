using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using ZalneLix.Fusion.LS.Client;
using ZalneLix.Fusion.LS.Client.LicService;
using DotNetNuke.Services.Exceptions;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using System.Xml.Serialization;


namespace ZalneLix.SEO.URLProvider.Utils.Licensing {

	/// <summary>
	/// Keeps the licensed domain list (table ZalneLix_SEOUP_LicenseDomains, encrypted rows) and
	/// the licence key (Config/seolic.rgv), and refreshes each domain's status from the licence
	/// service once its last check is more than 7 days old.
	/// </summary>
	public class RegisteredLicenseMonitorEx : IDisposable{
		#region constants
		private const string _c_DomainsFileName = "seodomains.rgv";
        #endregion

        /// <summary>
        /// Fixed 24-byte key and 8-byte IV for TripleDES, used only to read the legacy domains file
        /// from isolated storage.
        /// </summary>
        private static byte[] _desKey = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
        private static byte[] _desIV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };

		/// <summary>
		/// ReadDomains retries on IsolatedStorageException until its counter reaches this value, so
		/// up to five attempts with 100 ms between them.
		/// </summary>
		private const int MAX_ISO_STORE_FILE_OPEN_TRIES = 4;

		private TripleDESCryptoServiceProvider _tripleDes;
		private IsolatedStorageFile _isoStore;
		private string _licenseKey;
		private bool _invalid;
		private DateTime _lastDateCheck;

		private LicenseDomainsInfo _domainsAll;

		#region constructors
		/// <summary>
		/// Construction does real work: it reads the key file, migrates or loads domains, and may
		/// call the licence service for stale entries. Any failure is logged, not thrown, leaving a
		/// partly filled instance.
		/// </summary>
		public RegisteredLicenseMonitorEx() {
            _licenseKey = string.Empty;
            _lastDateCheck=DateTime.Now.AddDays(-7);
            _domainsAll = new LicenseDomainsInfo();

            try
            {
                //Read license key
                ReadLicenseKeyFile();

                //Read domains licence
                var ctl = new ZalneLix_SEOUP_LicenseDomainsController();
                var ldCnt = ctl.CountAll();
                // An empty table means the domains may still live only in the legacy isolated
                // storage file; they are copied into the table once and the file is removed.
                if (ldCnt == 0)
                {
                    ReadDomains(0);
                    foreach (LicenseDomain ld in _domainsAll._listDomains)
                    {
                        var nDomain = new ZalneLix_SEOUP_LicenseDomainsInfo() { EncryptInput = true };
                        nDomain.Domain = ld.DomainAlias;
                        nDomain.DomainStatus = ld.DomainStatus;
                        // Dates are stored as en-US text so they parse back identically whatever
                        // the server culture is.
                        nDomain.LastCheck = ld.LastDateCheck.ToString(new CultureInfo("en-US"));
                        ctl.Add(nDomain);
                    }
                    DeleteData(_c_DomainsFileName);
                }
                else
                {
                    foreach (ZalneLix_SEOUP_LicenseDomainsInfo o in ctl.GetAll())
                    {
                        try
                        {
                            _domainsAll.AddEditDomain(o.DecryptedDomain.ToLower(),Convert.ToDateTime(o.DecryptedDomainLastCheck, new CultureInfo("en-US")),o.DecryptedDomainDomainStatus);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message+" - input date: "+o.DecryptedDomainLastCheck);
                        }
                    }
                }
                //Read all rows and check all domains
                checkAllDomains();
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
            }
		}
		#endregion
        public DateTime LastDateCheck
        {
            get { return _lastDateCheck; }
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

		public bool Invalid {
			get {return _invalid;}
		}

		/// <summary>
		/// Built fresh on each read. Aliases are lowercased, empty aliases are skipped and only the
		/// first entry per alias is kept. A status string that is not an InstallationStatus name
		/// makes Enum.Parse throw.
		/// </summary>
		public Dictionary<string, InstallationStatus> RegisteredDomainsPairs {
			get {
				Dictionary<string,InstallationStatus> retDomains = new Dictionary<string,InstallationStatus>();
				foreach (LicenseDomain ld in _domainsAll._listDomains) {
					if (!String.IsNullOrEmpty(ld.DomainAlias) && !retDomains.ContainsKey(ld.DomainAlias.ToLower())) {
						retDomains.Add(ld.DomainAlias.ToLower(),(InstallationStatus)Enum.Parse(typeof(InstallationStatus), ld.DomainStatus));
					}
				}
				return retDomains;
			}
		}
		#endregion

		#region helper
		/// <summary>
		/// Deletes only when the domains file exists; every error is swallowed so a failed delete
		/// never stops construction.
		/// </summary>
		protected void DeleteData(string productId)
		{
			try
			{
				if (_isoStore != null && _isoStore.GetFileNames(_c_DomainsFileName).Length>0)
				{
					_isoStore.DeleteFile(productId);
				}
			}
			catch
			{
				//ignored
			}
		}

		#region IDisposable Members
		public void Dispose() {
			if (_isoStore != null) {
				_isoStore.Close();
			}
		}
		#endregion

        /// <summary>
        /// A missing key file leaves the key as an empty string.
        /// </summary>
        protected void ReadLicenseKeyFile()
        {
            var licenseKeyInfo = new LicenseKeyInfo();
            var fileName = UtilsConfig.ReturnLicenseKeyFileName();
            
            if (File.Exists(fileName))
            {
                licenseKeyInfo = (LicenseKeyInfo)UtilsConfig.Deserialize(fileName, licenseKeyInfo);
                _licenseKey = licenseKeyInfo.LicenseKey;
            }
        }

        public void SaveLicenseKey()
        {
            var fileName = UtilsConfig.ReturnLicenseKeyFileName();
            var dir = fileName.Substring(0, fileName.LastIndexOfAny(new char[] { '\\', '/' }));
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var licenseKeyInfo = new LicenseKeyInfo() { LicenseKey = _licenseKey };
            UtilsConfig.Serialize(fileName, licenseKeyInfo);
        }

        /// <summary>
        /// count is the number of attempts made so far; callers pass 0.
        /// </summary>
        protected void ReadDomains(int count)
        {
            var saved = PaddingMode.PKCS7;
            try
            {
                _isoStore = IsolatedStorageFile.GetMachineStoreForDomain();
                
                // Create a TripleDES object with the key and IV given
                _tripleDes = new TripleDESCryptoServiceProvider
                {
                    Key = _desKey,
                    IV = _desIV
                };
                
                // Save old Padding
                saved = _tripleDes.Padding;
                
                if (_isoStore.GetFileNames(_c_DomainsFileName).Length > 0)
                {
                    var sta = new IsolatedStorageFileStream(_c_DomainsFileName, FileMode.Open, _isoStore);
                    using (sta)
                    {
                        using (var cStreamDe = new CryptoStream(sta, _tripleDes.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            // Deserialize the domains from the file.
                            var srDecompressed = new StreamReader(cStreamDe);
                            var lDomains = new LicenseDomainsInfo();
                            var x = new XmlSerializer(lDomains.GetType());
                            lDomains = (LicenseDomainsInfo) x.Deserialize(srDecompressed);
                            srDecompressed.Close();
                            _domainsAll = lDomains;
                            cStreamDe.Close();
                        }
                        sta.Close();
                    }
                }
            }
            catch (IsolatedStorageException)
            {
                Thread.Sleep(100);
                // Rethrows the last storage error once the retry limit is reached.
                if (count >= MAX_ISO_STORE_FILE_OPEN_TRIES)
                {
                    throw;
                }
                
                count += 1;
                ReadDomains(count);
            }
            finally
            {
                if (_tripleDes != null)
                {
                    _tripleDes.Padding = saved;
                }
            }
        }

		/// <summary>
		/// Entries whose stored check is more than 7 whole days old are re-queried and written
		/// back; the rest keep their stored status and date.
		/// </summary>
		private void checkAllDomains() {
			_domainsAll = new LicenseDomainsInfo();
			var ctl = new ZalneLix_SEOUP_LicenseDomainsController();
			foreach (ZalneLix_SEOUP_LicenseDomainsInfo o in ctl.GetAll()) {
				var diffDate =	DateTime.Now-Convert.ToDateTime(o.DecryptedDomainLastCheck,new CultureInfo("en-US"));					
				if (diffDate.Days > 7) {
				   var lc = new LicenseUtility(Assembly.GetExecutingAssembly(), _licenseKey, o.DecryptedDomain.ToLower());
                    InstallationStatus installStatus =lc.GetInstallationStatus();
                    _domainsAll.AddEditDomain(o.DecryptedDomain.ToLower(), DateTime.Now, installStatus.ToString());
                    o.EncryptInput = true;
                    o.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));
                    o.DomainStatus = installStatus.ToString();
                    ctl.Update(o);
                }
				else {
                    _domainsAll.AddEditDomain(o.DecryptedDomain.ToLower(), Convert.ToDateTime(o.DecryptedDomainLastCheck, new CultureInfo("en-US")), o.DecryptedDomainDomainStatus);
				}
			}

			// Dropping the cached domain list makes the next reader pick up the statuses just
			// written.
			if (HttpContext.Current.Cache[Consts._c_ZalneLix_SEOUP_License_Domains_Cache] !=null) {
				HttpContext.Current.Cache.Remove(Consts._c_ZalneLix_SEOUP_License_Domains_Cache);
            }
		}
		#endregion
	}
}
