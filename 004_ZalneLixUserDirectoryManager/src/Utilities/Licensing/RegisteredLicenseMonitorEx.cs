/*
 * Loads the license key and the per-domain registration statuses, refreshing stale statuses from
 * the licensing service and keeping them encrypted in the database. The constructor reads the key
 * file, and migrates domains from a TripleDES-encrypted isolated storage file into the database
 * the first time the table is empty. checkAllDomains then rebuilds the in-memory list from the
 * database. RegisteredDomainsPairs turns that list into the lower-cased alias-to-status dictionary
 * that LicenseTools caches.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using ZalneLix.UserDirectoryManager.Data;
using System.Globalization;
using System.Threading;
using System.Reflection;
using ZalneLix.Fusion.LS.Client;
using LicenseUtility = ZalneLix.Fusion.LS.Client.LicenseUtility;
using LicService = ZalneLix.Fusion.LS.Client.LicService;

namespace ZalneLix.UserDirectoryManager.Utilities.Licensing
{
	public class RegisteredLicenseMonitorEx:IDisposable
	{
		#region Constants

		private const string _c_LicenseData = "LicenseData";

		private const string _c_pregisteredDomains = "pregisteredDomains";
		private const string _c_plicenseKey = "licenseKey";
		private const string _c_lastDateCheck = "lastDateCheck";
		private const string _c_registeredDomainsStatuses = "registeredDomainsStatuses";

		private const string _c_DomainsFileName = "seoUDMdomains.rgv";

		/// <summary>
		/// Retry limit for ReadDomains: attempts run with count 0 through 4, so an unavailable file
		/// is tried five times before the error is rethrown.
		/// </summary>
		private const int MAX_ISO_STORE_FILE_OPEN_TRIES = 4; 


		private static byte[] _desKey = new byte[] {1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24};
		private static byte[] _desIV = new byte[] {1, 2, 3, 4, 5, 6, 7, 8};		
		#endregion

		#region Private Variables
		private TripleDESCryptoServiceProvider _tripleDes;
		private IsolatedStorageFile _isoStore;		

		private string _licenseKey;
		private DateTime _lastDateCheck;
		private LicenseDomainsInfo _domainsAll;
		private bool _invalid = false;
		#endregion

		#region Construction
		public RegisteredLicenseMonitorEx()
		{
			_licenseKey = string.Empty;
			_lastDateCheck = DateTime.Now.AddDays(-7);			
			_domainsAll = new LicenseDomainsInfo();

			try 
			{
				// A missing key file leaves the key empty; that key is what checkAllDomains passes
				// to the licensing service.
				ReadLicenseKeyFile();

                global::ZalneLix.UserDirectoryManager.Data.ZalneLix_UDM_LicenseDomainsController _adapterDomains = new global::ZalneLix.UserDirectoryManager.Data.ZalneLix_UDM_LicenseDomainsController();
				// An empty domain table means the domains still exist only in the isolated storage
				// file. Each one is inserted with encryption requested and its date formatted as
				// en-US, then the file is deleted so the migration runs once.
				if( _adapterDomains.CountAll() == 0)
				{
					ReadDomains(0);
					foreach(LicenseDomain dom in _domainsAll._listDomains)
					{
						global::ZalneLix.UserDirectoryManager.Data.ZalneLix_UDM_LicenseDomainsInfo _domainNew = new global::ZalneLix.UserDirectoryManager.Data.ZalneLix_UDM_LicenseDomainsInfo();
                        _domainNew.EncryptInput = true;
						_domainNew.Domain = dom.DomainAlias;
						_domainNew.DomainStatus = dom.DomainStatus;
						_domainNew.LastCheck= dom.LastDateCheck.ToString(new System.Globalization.CultureInfo("en-US"));
						_adapterDomains.Add(_domainNew);
					}
					DeleteData(_c_DomainsFileName);
				}
				else
				{
					// Otherwise the stored rows fill the list; a date that fails to parse is
					// rethrown with the raw input text attached, and that exception reaches the
					// outer log.
					foreach(global::ZalneLix.UserDirectoryManager.Data.ZalneLix_UDM_LicenseDomainsInfo domainInfo in _adapterDomains.GetAll())
					{
						try
						{
							_domainsAll.AddEditDomain(domainInfo.DecryptedDomain.ToLower(), Convert.ToDateTime(domainInfo.DecryptedDomainLastCheck, new System.Globalization.CultureInfo("en-US")), domainInfo.DecryptedDomainDomainStatus);
						}catch(Exception errDate)
						{
							throw new Exception(errDate.Message  + " - input date: " + domainInfo.DecryptedDomainLastCheck);	
						}
					}	
				}


				
				// Rebuilds _domainsAll from the database regardless of what the steps above
				// loaded, so the database decides the final list.
				checkAllDomains();
			}
			catch (Exception ex) 
			{
                // Failures are logged, not thrown, so the caller gets an object whose domain list
                // may be empty or partial.
                DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
			}
		}

		#endregion

		#region Public Properties
		public DateTime LastDateCheck
		{
			get
			{
				return _lastDateCheck;
			}
		}


		public string LicenseKey 
		{
			get 
			{
				return _licenseKey; 
			}
			set
			{
				_licenseKey = value;
			}
		}

		public LicenseDomainsInfo Domains
		{
			get
			{
				return _domainsAll;
			}
			set
			{
				_domainsAll = value;
			}

		}

		public bool Invalid 
		{
			get 
			{
				return _invalid; 
			}
		}



        public System.Collections.Generic.Dictionary<string, LicService.InstallationStatus> RegisteredDomainsPairs
		{
			get
			{
                System.Collections.Generic.Dictionary<string, LicService.InstallationStatus> _registeredDomains = new System.Collections.Generic.Dictionary<string, LicService.InstallationStatus>();
				foreach(LicenseDomain _dom in _domainsAll._listDomains)
				{		
					if (!String.IsNullOrEmpty(_dom.DomainAlias))
					{				
						if (!_registeredDomains.ContainsKey(_dom.DomainAlias.ToLower()))
						{							
                            // Aliases are lower-cased and empty ones skipped; when two aliases
                            // differ only by case, the first one wins. Enum.Parse throws on status
                            // text that is not an InstallationStatus member name.
                            _registeredDomains.Add(_dom.DomainAlias.ToLower(), (LicService.InstallationStatus)Enum.Parse(typeof(LicService.InstallationStatus), _dom.DomainStatus));							
						}
					}    
				}
				return _registeredDomains;
			}
		}
		#endregion

		#region Public Methods
		public void SaveLicenseKey()
		{
			// Creates the license folder on demand before serializing, so a first save on a fresh
			// install does not fail on a missing directory.
			string _folderName = Utils.ReturnLicenseFolderName();
			if (!Directory.Exists(_folderName))
				Directory.CreateDirectory(_folderName);

			LicenseKeyInfo _keyInfo = new LicenseKeyInfo();
			_keyInfo.LicenseKey = _licenseKey;
			Utils.Serialize(Utils.ReturnLicenseKeyFileName(), _keyInfo);
		}
		#endregion

		#region Protected Methods

		protected void ReadLicenseKeyFile()
		{
			LicenseKeyInfo _keyInfo = new LicenseKeyInfo();
			string _fileName = Utils.ReturnLicenseKeyFileName();
			if (File.Exists(_fileName))
			{
				_keyInfo = (LicenseKeyInfo)Utils.Deserialize(_fileName, _keyInfo);
				_licenseKey = _keyInfo.LicenseKey;
			}
		}

		protected void ReadDomains(int count)
		{
			PaddingMode _padding = PaddingMode.PKCS7;
			try
			{
				try
				{
					_isoStore = IsolatedStorageFile.GetMachineStoreForDomain();
					_tripleDes = new TripleDESCryptoServiceProvider();
					_tripleDes.Key = _desKey;
					_tripleDes.IV = _desIV;
					_padding = _tripleDes.Padding;

					if(_isoStore.GetFileNames(_c_DomainsFileName).Length != 0)
					{
						using(IsolatedStorageFileStream fs = new IsolatedStorageFileStream(_c_DomainsFileName, FileMode.Open, _isoStore))
						{
							using(CryptoStream cs = new CryptoStream(fs, _tripleDes.CreateDecryptor(), CryptoStreamMode.Read))
							{
								StreamReader sr = new StreamReader(cs);
								XmlSerializer serializer = new XmlSerializer(typeof(LicenseDomainsInfo));
								XmlReaderSettings settings = new XmlReaderSettings();
								// DTD processing is prohibited and no resolver is set, so a file
								// with a document type declaration fails to deserialize instead of
								// loading external content.
								settings.DtdProcessing = DtdProcessing.Prohibit;
								settings.XmlResolver = null;
								using(XmlReader xr = XmlReader.Create(sr, settings))
								{
									_domainsAll = (LicenseDomainsInfo)serializer.Deserialize(xr);
								}
								sr.Close();
								cs.Close();
							}
							fs.Close();
						}
					}
				}
				catch(IsolatedStorageException)
				{
					// Waits 100 ms before each retry; the rethrow at the limit passes out through
					// every outer call, because an exception raised inside a catch block is not
					// caught by that same block.
					Thread.Sleep(100);
					if(count >= MAX_ISO_STORE_FILE_OPEN_TRIES)
						throw;
					ReadDomains(count + 1);
				}
			}
			finally
			{
				if(_tripleDes != null)
					_tripleDes.Padding = _padding;
			}
		}

		protected void DeleteData(string productId) 
		{
			try{
				// Any failure, including a store that was never opened, is swallowed, so deletion
				// cannot stop the constructor.
				if( _isoStore.GetFileNames(_c_DomainsFileName).Length != 0)
					_isoStore.DeleteFile(productId);
			}catch
			{}
		}

		#endregion

		#region Private Methods

		private void writeInternal()
		{
			// Dropping the cached domains makes the next LicenseTools.ReturnAllLicensedDomains
			// call build a fresh monitor.
			HttpContext.Current.Cache.Remove("ZalneLix_UDM_License_Domains_Cache");
		}

		private void checkAllDomains()
		{
			_domainsAll = new LicenseDomainsInfo();
			global::ZalneLix.UserDirectoryManager.Data.ZalneLix_UDM_LicenseDomainsController _adapterDomains = new global::ZalneLix.UserDirectoryManager.Data.ZalneLix_UDM_LicenseDomainsController();
			foreach(global::ZalneLix.UserDirectoryManager.Data.ZalneLix_UDM_LicenseDomainsInfo domainInfo in _adapterDomains.GetAll())
			{
				// A row whose last check is more than seven whole days old is revalidated. A check
				// 8 days ago gives Days 8 and triggers a service call, while 7 days 23 hours gives
				// Days 7 and reuses the stored status.
				if((DateTime.Now - Convert.ToDateTime(domainInfo.DecryptedDomainLastCheck, new System.Globalization.CultureInfo("en-US"))).Days > 7)
				{
					LicenseUtility _licenseUtility = new LicenseUtility(Assembly.GetExecutingAssembly(), _licenseKey, domainInfo.DecryptedDomain.ToLower());
					LicService.InstallationStatus _status = _licenseUtility.GetInstallationStatus();
					// The new status and check time go both to the in-memory list and back to the
					// database row, with encryption requested, so the next seven-day window starts
					// now.
					_domainsAll.AddEditDomain(domainInfo.DecryptedDomain.ToLower(), DateTime.Now, _status.ToString());
					domainInfo.EncryptInput = true;
					domainInfo.LastCheck = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US"));
					domainInfo.DomainStatus = _status.ToString();
					_adapterDomains.Update(domainInfo);
				}
				else
				{
					_domainsAll.AddEditDomain(domainInfo.DecryptedDomain.ToLower(), Convert.ToDateTime(domainInfo.DecryptedDomainLastCheck, new System.Globalization.CultureInfo("en-US")), domainInfo.DecryptedDomainDomainStatus);
				}
			}

			// Removes any cached domain dictionary so readers pick up the refreshed statuses.
			if (HttpContext.Current.Cache["ZalneLix_UDM_License_Domains_Cache"] != null)
				HttpContext.Current.Cache.Remove("ZalneLix_UDM_License_Domains_Cache");
		}

		#endregion



		#region IDisposable Members

		public void Dispose()
		{
			_isoStore.Close();
		}

		#endregion
	}
}
