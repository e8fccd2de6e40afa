using System;
using System.Globalization;

using System.Collections.Generic;
using System.Data;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

using System.Xml.Serialization;

using System.Reflection;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using DotNetNuke.Data;
using ZalneLix.Fusion.LS.Client;
using ZalneLix.Fusion.LS.Client.LicService;

namespace ZalneLix.UDM_Pro.Tools.Licensing
{
    /// <summary>
    /// RegisteredLicenseMonitorEx summary
    /// </summary>
    public class RegisteredLicenseMonitorEx
    {
        private const string _c_LicenseData = "LicenseData";
        private const string _c_pregisteredDomains = "pregisteredDomains";
        private const string _c_plicenseKey = "licenseKey";
        private const string _c_lastDateCheck = "lastDateCheck";
        private const string _c_registeredDomainsStatuses = "registeredDomainsStatuses";
        /// <summary>
        /// This is the isolated storage file read only during the one-time move.
        /// </summary>
        private const string _c_DomainsFileName = "seodomains.rgv";

        // Max number of tries to Open Isolated Store file
        private const int MAX_ISO_STORE_FILE_OPEN_TRIES = 4;

        /// <summary>
        /// TripleDES needs a 24-byte key here and an 8-byte IV, one per byte of its 64-bit block.
        /// Changing either stops the old file from decrypting.
        /// </summary>
        private static byte[] _desKey = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
        private static byte[] _desIV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };

        private TripleDESCryptoServiceProvider _tripleDes;
        private IsolatedStorageFile _isoStore;

        private string _licenseKey;
        private bool _invalid;
        private DateTime _lastDateCheck;
        private LicenseDomainsInfo _domainsAll;

        /// <summary>
        /// Constructor
        /// </summary>
        public RegisteredLicenseMonitorEx()
        {
            _licenseKey = string.Empty;
            // The default is seven days before construction, and nothing in this class assigns
            // _lastDateCheck again.
            _lastDateCheck = DateTime.Now.AddDays(-7);
            _domainsAll = new LicenseDomainsInfo();
            try
            {
                this.ReadLicenseKeyFile();
                var udmpro = new UDMPro_LicenseDomainsController();
                // An empty table is what triggers the one-time move from the isolated storage
                // file. Once any row exists, the file is never read again.
                if(udmpro.CountAll() == 0)
                {
                    //no domains in Pro so call the old versions code.
                    this.ReadDomains(0);
                    //we need to now add all the domains to Pro as a one time thing
                    foreach(LicenseDomain q in _domainsAll._listDomains)
                    {
                        // EncryptInput must be true before Domain, LastCheck and DomainStatus are
                        // assigned, because each setter encrypts only when the flag is already
                        // set. The object initializer runs before the assignments below, so all
                        // three are stored as ciphertext.
                        var info = new UDMPro_LicenseDomainsInfo { EncryptInput = true };
                        info.Domain = q.DomainAlias;
                        info.DomainStatus = q.DomainStatus;
                        // The date is stored in en-US text so that Convert.ToDateTime with the
                        // same culture reads it back the same way whatever the server culture is.
                        info.LastCheck = q.LastDateCheck.ToString(new CultureInfo("en-US"));
                        udmpro.Add(info);
                    }

                    //delete the domains file
                    this.DeleteData(_c_DomainsFileName);
                }
                else
                {
                    foreach (UDMPro_LicenseDomainsInfo t in udmpro.GetAll())
                    {
                        // Rows from the database hold ciphertext, so the Decrypted accessors are
                        // read here. The last-check text is parsed with en-US, the culture it is
                        // written with in the migration loop and in checkAllDomains. A value
                        // written with any other culture could misparse or throw.
                        _domainsAll.AddEditDomain(t.DecryptedDomain.ToLower(), Convert.ToDateTime(t.DecryptedDomainLastCheck, new CultureInfo("en-US")), t.DecryptedDomainDomainStatus);
                    }
                }

                // checkAllDomains starts _domainsAll afresh from the database, so the list built
                // just above in either branch is replaced. Its result is the list callers see.
                this.checkAllDomains();
            }
            catch (Exception exc)
            {
                // Any failure during loading is logged and swallowed. The instance is still
                // returned, with whatever domains were loaded by then, which may be an empty list.
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
            }
        }

        /// <summary>
        /// Gets last check date
        /// </summary>
        public DateTime LastDateCheck
        {
            get
            {
                return _lastDateCheck;
            }
        }

        /// <summary>
        /// Gets or sets licensekey
        /// </summary>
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

        /// <summary>
        /// Gets the Invalid flag
        /// </summary>
        public bool Invalid
        {
            get
            {
                return _invalid;
            }
        }

        /// <summary>
        /// Gets the pairs domain-status.
        /// </summary>
        /// <value>the pairs domain-status</value>
        public Dictionary<string, InstallationStatus> RegisteredDomainsPairs
        {
            get
            {
                Dictionary<string, InstallationStatus> processed = new Dictionary<string, InstallationStatus>();

                foreach (LicenseDomain licDomain in _domainsAll._listDomains)
                {
                    // Keys are lowercased and empty aliases are skipped. When two aliases differ
                    // only by case, the first one in the list wins.
                    if (!string.IsNullOrEmpty(licDomain.DomainAlias) && !processed.ContainsKey(licDomain.DomainAlias.ToLower()))
                    {
                        // Enum.Parse throws ArgumentException when the stored status is not an
                        // InstallationStatus name. One such row makes the whole getter throw.
                        processed.Add(licDomain.DomainAlias.ToLower(), (InstallationStatus)Enum.Parse(typeof(InstallationStatus), licDomain.DomainStatus));
                    }
                }

                return processed;
            }
        }

        /// <summary>
        /// Deletes the saved encrypted data of a given key
        /// </summary>
        /// <param name="productId">given key</param>
        protected void DeleteData(string productId)
        {
            // Failures are swallowed, so a missing file or store is not an error. This relies on
            // _isoStore having been opened by ReadDomains.
            try
            {
                // Check to see if the file exists.
                if (_isoStore.GetFileNames(_c_DomainsFileName).Length != 0)
                {
                    //remove the file.
                    _isoStore.DeleteFile(productId);
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            // _isoStore is assigned only in ReadDomains, so Dispose needs ReadDomains to have run
            // first.
            _isoStore.Close();
        }

        // This is to force an update.
        private void writeInternal()
        {
            // This is the same cache key cleared at the end of checkAllDomains.
            HttpContext.Current.Cache.Remove("FusionDL_License_Domains_Cache");
        }

        /// <summary>
        /// Reads the License Key from the ini file
        /// </summary>
        protected void ReadLicenseKeyFile()
        {
            var ini = new LicenseKeyInfo();
            // Get the File Name of the Control
            var fileName = LicenseUtilsConfig.ReturnLicenseKeyFileName();

            if (System.IO.File.Exists(fileName))
            {
                // The key is read only when the file exists. Otherwise _licenseKey stays empty.
                ini = (LicenseKeyInfo)LicenseUtilsConfig.Deserialize(fileName, ini);
                this._licenseKey = ini.LicenseKey;
            }
        }

        public void SaveLicenseKey()
        {
            var ini = new LicenseKeyInfo();
            ini.LicenseKey = this._licenseKey;
            // The whole file is rewritten with only the current licence key.
            LicenseUtilsConfig.Serialize(LicenseUtilsConfig.ReturnLicenseKeyFileName(), ini);
        }

        /// <summary>
        /// Retreives the Domains configuration
        /// </summary>
        protected void ReadDomains(int count)
        {
            // This default is only used when the provider cannot be created before the finally
            // runs.
            PaddingMode paddingMode = PaddingMode.PKCS7;  // Set properly in initialization below
            try
            {
                // The machine-scoped store for the application domain is shared by all users of
                // the machine.
                this._isoStore = IsolatedStorageFile.GetMachineStoreForDomain();

                this._tripleDes = new TripleDESCryptoServiceProvider();
                this._tripleDes.Key = _desKey;
                this._tripleDes.IV = _desIV;
                paddingMode = this._tripleDes.Padding;

                // Extract the License Domains information from Isolated Store file configuration
                if (this._isoStore.GetFileNames(_c_DomainsFileName).Length != 0)
                {
                    // Open the isolatedStorageFileStream.
                    using (var isolatedStorageFileStream = new IsolatedStorageFileStream(_c_DomainsFileName, System.IO.FileMode.Open, this._isoStore))
                    {
                        // Open the CryptoStream object.
                        using (var cs = new CryptoStream(isolatedStorageFileStream, this._tripleDes.CreateDecryptor(),
                                                                                    CryptoStreamMode.Read))
                        {
                            // The reader and the crypto stream both end with the using block, so
                            // no data is read after the file stream closes.
                            System.IO.StreamReader sr = new System.IO.StreamReader(cs);
                            object obj = new LicenseDomainsInfo();
                            var domainsSerializer = new XmlSerializer(obj.GetType());
                            obj = domainsSerializer.Deserialize(sr);
                            sr.Close();

                            // The whole domain list is replaced by the file contents, not merged
                            // with them.
                            this._domainsAll = (LicenseDomainsInfo)(obj);
                            cs.Close();
                        }

                        isolatedStorageFileStream.Close();
                    }
                }
            }
            catch (IsolatedStorageException)
            {
                //
                // Sometimes we get the file already in use by other process exception
                // we will try a bit again and give up after awhile
                //
                Thread.Sleep(100);
                // count starts at 0, so the file is tried at most five times (counts 0 to 4). Each
                // failure sleeps 100 ms, roughly half a second in all, and the fifth failure
                // rethrows to the caller.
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
                // This restores the padding captured before the read, so the decryptor's setting
                // does not leak into later use.
                this._tripleDes.Padding = paddingMode;   // Reset to incoming value
            }
        }

        /// <summary>
        /// Checks all domains and refreshes the status of those not checked for more than 7 days
        /// </summary>
        private void checkAllDomains()
        {
            _domainsAll = new LicenseDomainsInfo();

            var ctrl = new UDMPro_LicenseDomainsController();
            foreach (UDMPro_LicenseDomainsInfo q in ctrl.GetAll())
            {
                // TimeSpan.Days truncates to whole days, so "> 7" means at least 8 full days. For
                // example, 7 days 23 hours since the last check is not re-checked. A last-check
                // text that will not parse throws outside the try below and ends the loop.
                if ((DateTime.Now - Convert.ToDateTime(q.DecryptedDomainLastCheck, new CultureInfo("en-US"))).Days > 7)
                {
                    try
                    {
                        // Each stale domain costs one call to the licence service, sent with the
                        // lowercased domain.
                        var resp = new LicenseUtility(Assembly.GetExecutingAssembly(), this._licenseKey, q.DecryptedDomain.ToLower()).GetInstallationStatus();
                        _domainsAll.AddEditDomain(q.DecryptedDomain.ToLower(), DateTime.Now, resp.ToString());
                        // The flag is set before LastCheck and DomainStatus are assigned so the
                        // setters encrypt them. Domain is not reassigned, so its stored ciphertext
                        // is kept as is.
                        q.EncryptInput = true;
                        DateTime lastCheck = System.DateTime.Now;
                        q.LastCheck = lastCheck.ToString(new CultureInfo("en-US"));
                        q.DomainStatus = resp.ToString();
                        ctrl.Update(q);
                    }
                    catch (Exception exc)
                    {
                        // On failure the domain is left out of _domainsAll for this instance and
                        // its row is left unchanged. It stays stale and is tried again on the next
                        // construction.
                        DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                        // Do  nothing in this case just flow through
                    }
                }
                else
                {
                    _domainsAll.AddEditDomain(q.DecryptedDomain.ToLower(), Convert.ToDateTime(q.DecryptedDomainLastCheck, new CultureInfo("en-US")), q.DecryptedDomainDomainStatus);
                }
            }

            //update the cache
            if (HttpContext.Current.Cache["FusionDL_License_Domains_Cache"] != null)
            {
                HttpContext.Current.Cache.Remove("FusionDL_License_Domains_Cache");
            }
        }
    }

    /// <summary>
    /// Registered domain info class for UDMPro_LicenseDomains
    /// </summary>
    public class UDMPro_LicenseDomainsInfo
    {
        // Member variables.
        private int mDomainLicId;
        private string mDomain;
        private string mLastCheck;
        private string mDomainStatus;

        private string passPhrase = "00000000-0000-0000-0000-000000000000";    // can be any string
        private string saltValue = "00000000-0000-0000-0000-000000000000";        // can be any string
        private string hashAlgorithm = "SHA1";
        /// <summary>
        /// passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector and keySize must
        /// match between Encrypt and Decrypt. Changing any of them makes existing rows
        /// undecryptable.
        /// </summary>
        private int passwordIterations = 2;                  // can be any number
        /// <summary>
        /// 16 ASCII characters give a 16-byte IV, which matches the 128-bit Rijndael block.
        /// </summary>
        private string initVector = "@1B2c3D4e5F6g7H8"; // must be 16 bytes
        /// <summary>
        /// 256 bits gives keySize / 8 = 32 key bytes from PasswordDeriveBytes.
        /// </summary>
        private int keySize = 256;

        public UDMPro_LicenseDomainsInfo()
        {
            // The key is derived from the host GUID, so rows encrypted under one host GUID cannot
            // be decrypted under another. These assignments override the field initialisers.
            this.passPhrase = DotNetNuke.Entities.Host.Host.GUID;     // can be any string
            this.saltValue = DotNetNuke.Entities.Host.Host.GUID;      // can be any string

            // False by default so that values set while loading from the database keep their
            // stored ciphertext. Callers must set the flag first to store plaintext encrypted.
            this.EncryptInput = false;
        }

        public bool EncryptInput { get; set; }

        /// <summary>
        /// Gets or sets the value of the mDomainLicId
        /// </summary>
        public int DomainLicId
        {
            get
            {
                return this.mDomainLicId;
            }

            set
            {
                this.mDomainLicId = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the mDomain
        /// </summary>
        public string Domain
        {
            get
            {
                return this.mDomain;
            }

            set
            {
                this.mDomain = value;
                if (this.EncryptInput)
                {
                    // The stored value is the base64 ciphertext. The getter returns it unchanged,
                    // and the Decrypted properties give the plaintext.
                    this.mDomain = Encrypt(this.mDomain, this.passPhrase, this.saltValue, this.hashAlgorithm, this.passwordIterations, this.initVector, this.keySize);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the mLastCheck
        /// </summary>
        public string LastCheck
        {
            get
            {
                return this.mLastCheck;
            }

            set
            {
                this.mLastCheck = value;
                if (this.EncryptInput)
                {
                    this.mLastCheck = Encrypt(this.mLastCheck, this.passPhrase, this.saltValue, this.hashAlgorithm, this.passwordIterations, this.initVector, this.keySize);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the mDomainStatus
        /// </summary>
        public string DomainStatus
        {
            get
            {
                return this.mDomainStatus;
            }

            set
            {
                this.mDomainStatus = value;
                if (this.EncryptInput)
                {
                    this.mDomainStatus = Encrypt(this.mDomainStatus, this.passPhrase, this.saltValue, this.hashAlgorithm, this.passwordIterations, this.initVector, this.keySize);
                }
            }
        }

        public string DecryptedDomain
        {
            get
            {
                // Every read re-derives the key and decrypts. A null or non-base64 stored value
                // makes Convert.FromBase64String throw.
                return Decrypt(this.mDomain, this.passPhrase, this.saltValue, this.hashAlgorithm, this.passwordIterations, this.initVector, this.keySize);
            }
        }

        public string DecryptedDomainLastCheck
        {
            get
            {

                return Decrypt(this.mLastCheck, this.passPhrase, this.saltValue, this.hashAlgorithm, this.passwordIterations, this.initVector, this.keySize);
            }
        }

        public string DecryptedDomainDomainStatus
        {
            get
            {
                return Decrypt(this.mDomainStatus, this.passPhrase, this.saltValue, this.hashAlgorithm, this.passwordIterations, this.initVector, this.keySize);
            }
        }

        public override bool Equals(object obj)
        {
            // If the passed object is null, return False.
            if (obj == null)
            {
                return false;
            }

            // If the passed object is not of the same type, return False.
            if (this.GetType() != obj.GetType())
            {
                return false;
            }

            // Return true if the fields match:
            var presult = (UDMPro_LicenseDomainsInfo)obj;

            // Equality is by DomainLicId only, so two unsaved instances that both have id 0
            // compare equal.
            return (this.mDomainLicId == presult.DomainLicId);
        }

        public override int GetHashCode()
        {
            return this.mDomainLicId.GetHashCode();
        }

        /// <summary>
        /// Encrypts specified plaintext using Rijndael symmetric key algorithm
        /// and returns a base64-encoded result.
        /// </summary>
        /// <param name="plainText">
        /// Plaintext value to be encrypted.
        /// </param>
        /// <param name="passPhrase">
        /// Passphrase from which a pseudo-random password will be derived. The
        /// derived password will be used to generate the encryption key.
        /// Passphrase can be any string. In this example we assume that this
        /// passphrase is an ASCII string.Host GUID
        /// </param>
        /// <param name="saltValue">
        /// Salt value used along with passphrase to generate password. Salt can
        /// be any string. In this example we assume that salt is an ASCII string.Host GUID
        /// </param>
        /// <param name="hashAlgorithm">
        /// Hash algorithm used to generate password. Allowed values are: "MD5" and
        /// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes.
        /// </param>
        /// <param name="passwordIterations">
        /// Number of iterations used to generate password. One or two iterations
        /// should be enough.
        /// </param>
        /// <param name="initVector">
        /// Initialization vector (or IV). This value is required to encrypt the
        /// first block of plaintext data. For RijndaelManaged class IV must be
        /// exactly 16 ASCII characters long.
        /// </param>
        /// <param name="keySize">
        /// Size of encryption key in bits. Allowed values are: 128, 192, and 256.
        /// Longer keys are more secure than shorter keys.
        /// </param>
        /// <returns>
        /// Encrypted value formatted as a base64-encoded string.
        /// </returns>
        public static string Encrypt(string plainText,
                                    string passPhrase,
                                    string saltValue,
                                    string hashAlgorithm,
                                    int passwordIterations,
                                    string initVector,
                                    int keySize)
        {
            // Convert strings into byte arrays.
            // Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            var initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            // The salt and IV are read as ASCII, so a non-ASCII character becomes '?' and gives a
            // different key.
            var saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and
            // salt value. The password will be created using the specified hash
            // algorithm. Password creation can be done in several iterations.
            var password = new PasswordDeriveBytes(
                                                    passPhrase,
                                                    saltValueBytes,
                                                    hashAlgorithm,
                                                    passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            var keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            var symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization
            // vector. Key size will be defined based on the number of the key
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(
                                                             keyBytes,
                                                             initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            var memoryStream = new System.IO.MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            var cryptoStream = new CryptoStream(
                                                memoryStream,
                                                encryptor,
                                                CryptoStreamMode.Write);

            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            var cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            // The ciphertext is copied out with ToArray before either stream is closed, so the
            // close order does not affect the result.
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            // A common mistake would be to use an Encoding class for that.
            // It does not work because not all byte values can be
            // represented by characters. We are going to be using Base64 encoding
            // That is designed exactly for these purposes.
            var cipherText = Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        /// Decrypts specified ciphertext using Rijndael symmetric key algorithm.
        /// </summary>
        /// <param name="cipherText">
        /// Base64-formatted ciphertext value.
        /// </param>
        /// <param name="passPhrase">
        /// Passphrase from which a pseudo-random password will be derived. The
        /// derived password will be used to generate the encryption key.
        /// Passphrase can be any string. In this example we assume that this
        /// passphrase is an ASCII string.
        /// </param>
        /// <param name="saltValue">
        /// Salt value used along with passphrase to generate password. Salt can
        /// be any string. In this example we assume that salt is an ASCII string.
        /// </param>
        /// <param name="hashAlgorithm">
        /// Hash algorithm used to generate password. Allowed values are: "MD5" and
        /// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes.
        /// </param>
        /// <param name="passwordIterations">
        /// Number of iterations used to generate password. One or two iterations
        /// should be enough.
        /// </param>
        /// <param name="initVector">
        /// Initialization vector (or IV). This value is required to encrypt the
        /// first block of plaintext data. For RijndaelManaged class IV must be
        /// exactly 16 ASCII characters long.
        /// </param>
        /// <param name="keySize">
        /// Size of encryption key in bits. Allowed values are: 128, 192, and 256.
        /// Longer keys are more secure than shorter keys.
        /// </param>
        /// <returns>
        /// Decrypted string value.
        /// </returns>
        /// <remarks>
        /// Most of the logic in this function is similar to the Encrypt
        /// logic. In order for decryption to work, all parameters of this function
        /// - except cipherText value - must match the corresponding parameters of
        /// the Encrypt function which was called to generate the
        /// ciphertext.
        /// </remarks>
        public static string Decrypt(string cipherText,
                                    string passPhrase,
                                    string saltValue,
                                    string hashAlgorithm,
                                    int passwordIterations,
                                    string initVector,
                                    int keySize)
        {
            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            var initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            // The same ASCII conversion as in Encrypt must be used, or the derived key differs.
            var saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            var cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be
            // derived. This password will be generated from the specified
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            var password = new PasswordDeriveBytes(
                                                    passPhrase,
                                                    saltValueBytes,
                                                    hashAlgorithm,
                                                    passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            var keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            var symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization
            // vector. Key size will be defined based on the number of the key
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(
                                                             keyBytes,
                                                             initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            var memoryStream = new System.IO.MemoryStream(cipherTextBytes);

            // Define memory stream which will be used to hold encrypted data.
            var cryptoStream = new CryptoStream(
                                                memoryStream,
                                                decryptor,
                                                CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            var plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            var decryptedByteCount = cryptoStream.Read(
                                                        plainTextBytes,
                                                        0,
                                                        plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            // Only decryptedByteCount bytes are converted below. The rest of the buffer, sized to
            // the ciphertext length, is ignored, and padding makes plaintext no longer than the
            // ciphertext.
            cryptoStream.Close();

            // Convert decrypted data into a string.
            // Let us assume that the original plaintext string was UTF8-encoded.
            var plainText = Encoding.UTF8.GetString(
                                                    plainTextBytes,
                                                    0,
                                                    decryptedByteCount);

            // Return decrypted string.
            return plainText;
        }
    }

    /// <summary>
    /// Registered domains controller class for UDMPro_LicenseDomains
    /// </summary>
    public class UDMPro_LicenseDomainsController
    {
        /// <summary>
        /// Add an instance of the UDMPro_LicenseDomainsInfo class into the database.
        /// </summary>
        /// <param name="fusionEUP__LicenseDomains">
        /// An instance of the UDMPro_LicenseDomainsInfo class to be added into the database.
        /// </param>
        /// <returns>
        /// Returns an integer specifying the results of the add request.
        /// </returns>
        public int Add(UDMPro_LicenseDomainsInfo fusionEUP__LicenseDomains)
        {
            // Add instance.
            using (IDataContext context = DataContext.Instance())
            {
                // The properties are passed as stored, so they must already be ciphertext, with
                // EncryptInput set before assignment. The parameter order must match the
                // procedure.
                return context.ExecuteScalar<int>(
                    CommandType.StoredProcedure,
                    "{databaseOwner}{objectQualifier}UDM_Pro_LicenseDomainsAdd", fusionEUP__LicenseDomains.Domain, fusionEUP__LicenseDomains.LastCheck, fusionEUP__LicenseDomains.DomainStatus);
            }
        }

        /// <summary>
        /// Updates an instance of the UDMPro_LicenseDomainsInfo class in the database.
        /// </summary>
        /// <param name="fusionEUP__LicenseDomains">
        /// An instance of the UDMPro_LicenseDomainsInfo class to be updated in the database.
        /// </param>
        public void Update(UDMPro_LicenseDomainsInfo fusionEUP__LicenseDomains)
        {
            // Update instance.
            using (IDataContext context = DataContext.Instance())
            {
                // DomainLicId picks the row, and all three fields are overwritten, so each must
                // hold ciphertext, not plaintext.
                context.Execute(
                    CommandType.StoredProcedure,
                    "{databaseOwner}{objectQualifier}UDM_Pro_LicenseDomainsUpdate", fusionEUP__LicenseDomains.DomainLicId, fusionEUP__LicenseDomains.Domain, fusionEUP__LicenseDomains.LastCheck, fusionEUP__LicenseDomains.DomainStatus);
            }
        }

        /// <summary>
        /// Deletes an instance of the UDMPro_LicenseDomainsInfo class from the database by specifying the primary key.
        /// </summary>
        /// <param name="DomainLicId">
        /// The primary key of the UDMPro_LicenseDomainsInfo instance to be deleted.
        /// </param>
        public void Delete(int DomainLicId)
        {
            // Delete instance of class by primary key.
            using (IDataContext context = DataContext.Instance())
            {
                context.Execute(
                    CommandType.StoredProcedure,
                    "{databaseOwner}{objectQualifier}UDM_Pro_LicenseDomainsDelete", DomainLicId);
            }
        }

        /// <summary>
        /// Returns an instance of the UDMPro_LicenseDomainsInfo class.
        /// </summary>
        /// <param name="DomainLicId">
        /// The primary key of the UDMPro_LicenseDomainsInfo instance to be returned.
        /// </param>
        /// <returns>
        /// Returns an instance of the UDMPro_LicenseDomainsInfo class.
        /// </returns>
        public UDMPro_LicenseDomainsInfo GetItem(int DomainLicId)
        {
            // Get instance from database.
            using (IDataContext context = DataContext.Instance())
            {
                return context.ExecuteQuery<UDMPro_LicenseDomainsInfo>(
                    CommandType.StoredProcedure,
                    "{databaseOwner}{objectQualifier}UDM_Pro_LicenseDomainsDelete", DomainLicId).ToList<UDMPro_LicenseDomainsInfo>().Take(1).SingleOrDefault();
            }
        }

        public int CountAll()
        {
            using (IDataContext context = DataContext.Instance())
            {
                // A result of zero is what sends the constructor down the one-time move path.
                return context.ExecuteScalar<int>(
                    CommandType.StoredProcedure,
                    "{databaseOwner}{objectQualifier}UDM_Pro_LicenseDomainsCountAll");
            }
        }


        /// <summary>
        /// Returns a list of UDMPro_LicenseDomainsInfo class instances.
        /// </summary>
        /// <returns>
        /// Returns a list of UDMPro_LicenseDomainsInfo class instances.
        /// </returns>
        public List<UDMPro_LicenseDomainsInfo> GetAll()
        {
            // Get all instances from database.
            using (IDataContext context = DataContext.Instance())
            {
                // Rows are mapped onto the properties with EncryptInput still false, so the fields
                // keep the ciphertext read from the database.
                return context.ExecuteQuery<UDMPro_LicenseDomainsInfo>(
                    CommandType.StoredProcedure,
                    "{databaseOwner}{objectQualifier}UDM_Pro_LicenseDomainsGetAll").ToList<UDMPro_LicenseDomainsInfo>();
            }
        }
    }

}
