using System;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using DotNetNuke.Entities.Host;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;

namespace ZalneLix.UMS.DAL
{

    /// <summary>
    /// A thin pass-through to DataProvider. Values are stored and returned exactly as the info
    /// object holds them, so any encryption happens on the object, not here.
    /// </summary>
    public class ZalneLix_UMS_LicenseDomainsController
	{

		/// <summary>
		/// Domain, LastCheck and DomainStatus are stored as ciphertext only if EncryptInput was on
		/// when they were assigned.
		/// </summary>
		public int Add(ZalneLix_UMS_LicenseDomainsInfo zalneLix_UMS_LicenseDomains)
		{
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_LicenseDomainsAdd(zalneLix_UMS_LicenseDomains.Domain, zalneLix_UMS_LicenseDomains.LastCheck, zalneLix_UMS_LicenseDomains.DomainStatus));
		}
		
		public void Update(ZalneLix_UMS_LicenseDomainsInfo zalneLix_UMS_LicenseDomains)
		{
			DataProvider.Instance().ZalneLix_UMS_LicenseDomainsUpdate(zalneLix_UMS_LicenseDomains.DomainLicId, zalneLix_UMS_LicenseDomains.Domain, zalneLix_UMS_LicenseDomains.LastCheck, zalneLix_UMS_LicenseDomains.DomainStatus);
		}

        public void Delete(int DomainLicId)
		{
			DataProvider.Instance().ZalneLix_UMS_LicenseDomainsDelete(DomainLicId);
		}

        /// <summary>
        /// Returns null when no row matches; the reader is closed even if filling throws.
        /// </summary>
        public ZalneLix_UMS_LicenseDomainsInfo GetItem(int DomainLicId)
        {
            ZalneLix_UMS_LicenseDomainsInfo item;
            System.Data.IDataReader dr = null;
			try
			{
                dr = DataProvider.Instance().ZalneLix_UMS_LicenseDomainsGet(DomainLicId);
                item = CBO.FillObject<ZalneLix_UMS_LicenseDomainsInfo>(dr);
			}
			finally
			{
				if (dr != null) 
				{
					dr.Close();
					dr.Dispose();
				}
			}
			return item;
		}

        public int CountAll()
        {
            return Convert.ToInt32(DataProvider.Instance().ZalneLix_UMS_LicenseDomainsCountAll());
        }

        /// <summary>
        /// The objects are filled with EncryptInput off, so their fields keep the stored text. Read
        /// the Decrypted properties to get plain values.
        /// </summary>
        public ArrayList GetAll()
        {
            ArrayList collection;
            System.Data.IDataReader dr = null;
			try
			{
                dr = DataProvider.Instance().ZalneLix_UMS_LicenseDomainsGetAll();
                collection = CBO.FillCollection(dr, typeof(ZalneLix_UMS_LicenseDomainsInfo));
			}
			finally
			{
				if (dr != null) 
				{
					dr.Close();
					dr.Dispose();
				}
			}
			return collection;
        }

        public void DeleteAll()
        {
            DataProvider.Instance().ZalneLix_UMS_LicenseDomainsDeleteAll();
        }
    }


    /// <summary>
    /// One licensed-domain row whose text fields may hold base64 ciphertext. The key is derived
    /// from Host.GUID, so a row encrypted on one installation decrypts only where Host.GUID is the
    /// same.
    /// </summary>
    public class ZalneLix_UMS_LicenseDomainsInfo
    {
        public ZalneLix_UMS_LicenseDomainsInfo()
        {
            // Field initializers run before this body, so the passphrase and salt always end up as
            // Host.GUID, never as the literals below.
            this.passPhrase = Host.GUID;
            this.saltValue = Host.GUID;

            // Off by default, so filling from the database through the setters does not encrypt
            // stored ciphertext a second time. Set it to true before assigning Domain, LastCheck
            // or DomainStatus; values assigned earlier stay as given.
            this.EncryptInput = false;
        }

        #region Private Fields

        private int mDomainLicId;
        private string mDomain;
        private string mLastCheck;
        private string mDomainStatus;

        private string passPhrase = "PASSPHRASE_PLACEHOLDER"; //your Passphrase (makes password guessing attacks difficult)
        private string saltValue = "SALT_PLACEHOLDER"; // salt value to use (makes dictionary-search attacks more difficult);

        /// <summary>
        /// Encrypt and Decrypt must receive identical values here. Changing any of them, or
        /// Host.GUID, leaves rows already stored undecryptable.
        /// </summary>
        private string hashAlgorithm = "SHA1"; // can be "MD5"
        private int passwordIterations = 2; // can be any number
        private string initVector = "@1B2c3D4e5F6g7H8"; // must be 16 bytes
        /// <summary>
        /// 256 bits gives 32 key bytes through GetBytes(keySize / 8).
        /// </summary>
        private int keySize = 256;               // can be 192 or 128 

        #endregion // Private Fields

        #region Public Properties
        public bool EncryptInput
        {
            get;
            set;
        }
        public int DomainLicId
        {
            get { return mDomainLicId; }
            set { mDomainLicId = value; }
        }

        public string Domain
        {
            get
            {

                return mDomain;
            }
            set
            {
                mDomain = value;
                if (this.EncryptInput)
                {
                    // With EncryptInput on, a null value throws here from Encoding.UTF8.GetBytes.
                    mDomain = Encrypt(mDomain, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                }
            }
        }

        public string LastCheck
        {
            get
            {

                return mLastCheck;
            }
            set
            {
                mLastCheck = value;
                if (this.EncryptInput)
                {
                    mLastCheck = Encrypt(mLastCheck, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                }
            }
        }

        public string DomainStatus
        {
            get
            {

                return mDomainStatus;
            }
            set
            {
                mDomainStatus = value;
                if (this.EncryptInput)
                {
                    mDomainStatus = Encrypt(mDomainStatus, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                }
            }
        }
        #endregion // Public Properties

        public string DecryptedDomain
        {
            get
            {
                // Expects base64 ciphertext. Null throws ArgumentNullException, text that is not
                // base64 throws FormatException, and a different key usually fails on padding with
                // CryptographicException.
                return Decrypt(mDomain, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
            }
        }

        public string DecryptedDomainLastCheck
        {
            get
            {
                return Decrypt(mLastCheck, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
            }
        }

        public string DecryptedDomainDomainStatus
        {
            get
            {
                return Decrypt(mDomainStatus, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
            }
        }

        /// <summary>
        /// Identity is DomainLicId alone, so two unsaved objects with id 0 compare equal whatever
        /// their domains.
        /// </summary>
        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ZalneLix_UMS_LicenseDomainsInfo ZalneLix_UMS_LicenseDomains = (ZalneLix_UMS_LicenseDomainsInfo)obj;

            return (mDomainLicId == ZalneLix_UMS_LicenseDomains.DomainLicId);
        }

        /// <summary>
        /// Hashes the same id that Equals compares, so equal objects share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return mDomainLicId.GetHashCode();
        }

        #region Encrypt / Decrypt

              
        /// <summary>
        /// CBC with the default PKCS7 padding rounds the UTF-8 bytes up to the next 16-byte block
        /// and adds a whole block when the length is already aligned. For example, 10 bytes become
        /// 16 bytes and 24 base64 characters; 16 bytes become 32 bytes and 44 characters; an empty
        /// string still gives 24 characters.
        /// </summary>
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
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            // Host.GUID text is ASCII, so this encoding loses nothing. Any non-ASCII character
            // would become '?' and change the derived key.
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and 
            // salt value. The password will be created using the specified hash 
            // algorithm. Password creation can be done in several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase,
                                                                   saltValueBytes,
                                                                   hashAlgorithm,
                                                                   passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes,
                                                                      initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                                                         encryptor,
                                                         CryptoStreamMode.Write);
            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            // FlushFinalBlock has already run and ToArray has already taken the bytes, so closing
            // in this order drops no output.
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        /// PasswordDeriveBytes is built again from the same inputs, so it derives the same 32 key
        /// bytes that Encrypt used.
        /// </summary>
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
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
            // Must match Encrypt byte for byte; a different salt encoding derives a different key.
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase,
                                                                   saltValueBytes,
                                                                   hashAlgorithm,
                                                                   passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes,
                                                             initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                                                          decryptor,
                                                          CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes,
                                                       0,
                                                       plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            // Only the first decryptedByteCount bytes hold plaintext. The padding has been
            // stripped, and the rest of the buffer is ignored below.
            cryptoStream.Close();

            // Convert decrypted data into a string. 
            // Let us assume that the original plaintext string was UTF8-encoded.
            string plainText = Encoding.UTF8.GetString(plainTextBytes,
                                                       0,
                                                       decryptedByteCount);

            // Return decrypted string.   
            return plainText;
        }

        #endregion // Encrypt/Decrypt
    }

}
