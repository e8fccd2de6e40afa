/*
 * Keeps the list of licensed domains and their installation statuses, backed by a database table
 * through UmsPro_LicenseDomainsController. Construction first reads the license key from its file.
 * If the table is empty, it moves domains into the table from an encrypted isolated-storage file.
 * It then rebuilds the in-memory list from the table, asking the license service again about any
 * domain not checked in over seven days. Errors during construction are logged and swallowed, so
 * the object keeps whatever state it had reached. The isolated store opened by ReadDomains stays
 * in a field until Dispose closes it.
 */
using ZalneLix.UMS_Pro.Tools.Licensing;
using DotNetNuke.Services.Exceptions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using System.IO.IsolatedStorage;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;

using System.Web;
using System.Web.Hosting;
using System.Xml.Serialization;
using ZalneLix.Fusion.LS.Client;
using LicService = ZalneLix.Fusion.LS.Client.LicService;

namespace ZalneLix.UMS_Pro.Tools
{
    public class RegisteredLicenseMonitorEx
    {
        #region Private members

        /// <summary>
        /// Created in ReadDomains with the fixed key and IV below, and used only to decrypt the
        /// domains file.
        /// </summary>
        private TripleDESCryptoServiceProvider _tripleDES;
        /// <summary>
        /// Opened by ReadDomains, reused by DeleteData and closed by Dispose.
        /// </summary>
        private IsolatedStorageFile _isoStore;
        private string _licenseKey;
        private bool _invalid;
        private DateTime _lastDateCheck;
        /// <summary>
        /// In-memory domain list exposed through Domains and RegisteredDomainsPairs;
        /// checkAllDomains replaces it with a new instance.
        /// </summary>
        private LicenseDomainsInfo _domainsAll;

        #endregion Private members


        public RegisteredLicenseMonitorEx()
        {

            _licenseKey = string.Empty;
            // Starts seven days before construction; no other code in this class changes it.
            _lastDateCheck = DateTime.Now.AddDays(-7);
            _domainsAll = new LicenseDomainsInfo();

            try
            {
                ReadLicenseKeyFile();

                UmsPro_LicenseDomainsController cntrl = new UmsPro_LicenseDomainsController();
                // When the table has no rows, domains are read from the isolated-storage file,
                // each is added to the table with EncryptInput set, and the file is deleted
                // afterwards.
                if (cntrl.CountAll() == 0)
                {
                    ReadDomains(0);
                    foreach (var brtDomain in _domainsAll._listDomains)
                    {
                        UmsPro_LicenseDomainsInfo domain = new UmsPro_LicenseDomainsInfo();
                        domain.EncryptInput = true;
                        domain.Domain = brtDomain.DomainAlias;
                        domain.DomainStatus = brtDomain.DomainStatus;
                        domain.LastCheck = brtDomain.LastDateCheck.ToString();
                        cntrl.Add(domain);

                    }
                    DeleteData(_c_DomainsFileName);
                }
                else
                {
                    var licenses = cntrl.GetAll();

                    foreach (var license in licenses)
                    {
                        // Stored dates are parsed as en-US, the culture that checkAllDomains
                        // writes them in.
                        _domainsAll.AddEditDomain(license.DecryptedDomain.ToLower(),
                                             Convert.ToDateTime(license.DecryptedDomainLastCheck, new CultureInfo("en-US")),
                                             license.DecryptedDomainDomainStatus);
                    }
                }


                // Runs after either branch and rebuilds _domainsAll from the table, so the list
                // filled above is replaced.
                checkAllDomains();

            }
            catch (Exception ex)
            {
               Exceptions.LogException(ex);
            }
        }

        #region Public properties

        public DateTime LastDateCheck
        {
            get { return _lastDateCheck; }
        }

        public string LicenseKey
        {
            get { return _licenseKey; }
            set { this._licenseKey = value; }
        }

        public LicenseDomainsInfo Domains
        {
            get { return _domainsAll; }
            set
            {
                this._domainsAll = value;
            
            }
        }

        public bool Invalid
        {
            get { return _invalid; }
        }
        public Dictionary<string , LicService.InstallationStatus > RegisteredDomainsPairs
        {

            get
            {
                Dictionary<string,LicService.InstallationStatus > list = new Dictionary<string,LicService.InstallationStatus >();
                foreach (var dom in _domainsAll._listDomains)
                {
                    // Aliases are keyed in lowercase and empty ones are skipped; when two aliases
                    // differ only in case, the first one's status is kept.
                    if (!string.IsNullOrEmpty(dom.DomainAlias) && !list.ContainsKey(dom.DomainAlias.ToLower()))
                    {

                        // Enum.Parse throws if the stored status text is not a member name of
                        // InstallationStatus, so one bad entry makes the whole property read fail.
                        LicService.InstallationStatus status = (LicService.InstallationStatus)(Enum.Parse(typeof(LicService.InstallationStatus), dom.DomainStatus));
                        list.Add(dom.DomainAlias.ToLower(), status);
                    }
                   

                }
                return list;
            }
        }
        #endregion
        #region Private methods
        protected void DeleteData(string productId)
        {
            try
            {
                // Deletion is tried only when the domains file exists, and any exception is
                // swallowed, so a failed delete is silent.
                if (_isoStore.GetFileNames(_c_DomainsFileName).Length != 0)
                {
                    _isoStore.DeleteFile(productId);
                }
            }
            catch
            {

            }
        }
        #endregion
        /// <summary>
        /// Closes the isolated store if ReadDomains opened it; the TripleDES provider is not
        /// released here.
        /// </summary>
        public void Dispose()
        {
            if (_isoStore != null)
            {
                _isoStore.Close();
            }
        }
        #region License Key File
        private void writeInternal()
        {
            HttpContext.Current.Cache.Remove("FusionDL_License_Domains_Cache");
        }

        protected void ReadLicenseKeyFile()
        {
            LicenseKeyInfo licenseKeyInfo = new LicenseKeyInfo();
           
            // If the key file does not exist, _licenseKey keeps its current value, which is the
            // empty string when this is called from the constructor.
            string fileName = LicenseUtilsConfig.ReturnLicenseKeyFileName();
            if (File.Exists(fileName))
            {
                licenseKeyInfo = (LicenseKeyInfo)LicenseUtilsConfig.Deserialize(fileName, licenseKeyInfo);
                _licenseKey = licenseKeyInfo.LicenseKey;
            }
        }
        /// <summary>
        /// Writes the current key to the same file that ReadLicenseKeyFile reads, so a key set
        /// through LicenseKey is picked up by the next instance.
        /// </summary>
        public void SaveLicenseKey()
        {
            LicenseKeyInfo licenseKeyInfo = new LicenseKeyInfo();
            licenseKeyInfo.LicenseKey = _licenseKey;
            LicenseUtilsConfig.Serialize(LicenseUtilsConfig.ReturnLicenseKeyFileName(), licenseKeyInfo);
        }
        #endregion
        #region Domain License File
        /// <summary>
        /// count is the number of earlier failed tries: on an IsolatedStorageException the method
        /// sleeps 100 ms and calls itself with count + 1, and it rethrows once count reaches
        /// MAX_ISO_STORE_FILE_OPEN_TRIES, so with the limit of 4 the read is tried at most five
        /// times (counts 0 to 4).
        /// </summary>
        protected void ReadDomains(int count)
        {
            
            PaddingMode paddingMode = PaddingMode.PKCS7;

            try
            {
                _isoStore = IsolatedStorageFile.GetMachineStoreForDomain();
                
                _tripleDES = new TripleDESCryptoServiceProvider();
                _tripleDES.Key = _desKey;
                _tripleDES.IV = _desIV;
                // The padding read here is put back in finally, so it is restored even when
                // decryption throws.
                paddingMode = _tripleDES.Padding;
                // Without the file nothing is read and _domainsAll keeps its current value.
                if (_isoStore.GetFileNames(_c_DomainsFileName).Length != 0)
                {
                    using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream(_c_DomainsFileName, FileMode.Open, _isoStore))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(isoStream, _tripleDES.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            StreamReader sr = new StreamReader(cryptoStream);
                            LicenseDomainsInfo obj = new LicenseDomainsInfo();
                            XmlSerializer serializer = new XmlSerializer(obj.GetType());
                            // The file holds a LicenseDomainsInfo serialized as XML and encrypted
                            // with TripleDES, and the result replaces _domainsAll whole.
                            obj = (LicenseDomainsInfo)serializer.Deserialize(sr);
                            sr.Close();
                            _domainsAll = (LicenseDomainsInfo)obj;
                            cryptoStream.Close();
                        }
                        isoStream.Close();
                    }
                }
            }
            catch (IsolatedStorageException)
            {
                Thread.Sleep(100);
                if (count >= MAX_ISO_STORE_FILE_OPEN_TRIES)
                {
                    throw;
                }
                else
                {
                    this.ReadDomains(count + 1);
                }
            }
            finally
            {
                _tripleDES.Padding = paddingMode;
            }
        }
        /// <summary>
        /// Starts from an empty list and re-adds each stored domain; if a domain's re-check throws,
        /// it is logged and left out of the list, while its table row stays as it was.
        /// </summary>
        private void checkAllDomains()
        {
            _domainsAll = new LicenseDomainsInfo();
            UmsPro_LicenseDomainsController cntrl= new UmsPro_LicenseDomainsController();
            var licenses = cntrl.GetAll();
            foreach (var license in licenses)
            {
                // TimeSpan.Days counts whole days, so a domain last checked 7 days and 23 hours
                // ago keeps its stored status, while one checked 8 days ago is asked again.
                if ((DateTime.Now - Convert.ToDateTime(license.DecryptedDomainLastCheck, new CultureInfo("en-US"))).Days > 7)
                {
                    try
                    {
                        var status = new LicenseUtility(Assembly.GetExecutingAssembly(), _licenseKey, license.DecryptedDomain.ToLower()).GetInstallationStatus();
                        _domainsAll.AddEditDomain(license.DecryptedDomain.ToLower(), DateTime.Now, status.ToString());
                        license.EncryptInput = true;
                        // Written in en-US so that the parse above reads it back the same way;
                        // EncryptInput is set before the update, as it is for new rows in the
                        // constructor.
                        license.LastCheck = DateTime.Now.ToString(CultureInfo.CreateSpecificCulture("en-US"));
                        license.DomainStatus = status.ToString();
                        cntrl.Update(license);
                    }
                    catch (Exception ex)
                    {
                        Exceptions.LogException(ex);
                    }
                   
                }
                else
                {
                    _domainsAll.AddEditDomain(license.DecryptedDomain.ToLower(),
                                     Convert.ToDateTime(license.DecryptedDomainLastCheck, new CultureInfo("en-US")),
                                     license.DecryptedDomainDomainStatus);
                }
            }
            // Drops the cache entry under this key once the table is up to date; this needs
            // HttpContext.Current, and without a request it throws, which the constructor logs.
            if (HttpContext.Current.Cache["FusionDL_License_Domains_Cache"] != null)
            {
                HttpContext.Current.Cache.Remove("FusionDL_License_Domains_Cache");
            }
          
        }
        #endregion
        private const string _c_LicenseData = "LicenseData";
        private const string _c_pregisteredDomains = "pregisteredDomains";
        private const string _c_plicenseKey = "licenseKey";
        private const string _c_lastDateCheck = "lastDateCheck";
        private const string _c_registeredDomainsStatuses = "registeredDomainsStatuses";
        /// <summary>
        /// Name of the encrypted domains file in the machine isolated store; ReadDomains reads it
        /// and the constructor deletes it after the migration.
        /// </summary>
        private const string _c_DomainsFileName = "seodomains.rgv";
        /// <summary>
        /// Highest retry count that ReadDomains accepts before it rethrows.
        /// </summary>
        private const int MAX_ISO_STORE_FILE_OPEN_TRIES = 4;
        /// <summary>
        /// 24-byte TripleDES key, used with the 8-byte IV below; the domains file can be decrypted
        /// only with these same values.
        /// </summary>
        private static byte[] _desKey = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
        private static byte[] _desIV = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
    }
}
