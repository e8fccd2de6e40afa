using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using DotNetNuke;
using DotNetNuke.Entities.Host;


namespace ZalneLix.SEO.SiteMap.Data
{
    /// <summary>
    /// License domain row. Fields can be stored encrypted with a key derived from the host GUID, so
    /// stored values only decrypt on the same DNN installation.
    /// </summary>
    public class ZalneLix_SiteMap_LicenseDomainsInfo
    {
        #region properties

        int mDomainLicId;
        string mDomain;
        string mLastCheck;
        string mDomainStatus;

        #endregion


        #region Parameters
        // Parameters
        string passPhrase = "PASSPHRASE_PLACEHOLDER";      // can be any string
        string saltValue = "SALT_PLACEHOLDER";        // can be any string
        string hashAlgorithm = "SHA1";
        int passwordIterations = 2;                  // can be any number
        string initVector = "@1B2c3D4e5F6g7H8";    // must be 16 bytes
        int keySize = 256;
        #endregion


        public ZalneLix_SiteMap_LicenseDomainsInfo()
        {
            // The passphrase and salt are both replaced with Host.GUID, so the placeholder values
            // above are never used for keys.
            passPhrase = Host.GUID;
            saltValue = Host.GUID;
            // Off by default, so values that CBO fills from the database are stored as they are.
            // EncryptInput must be set to true before assigning properties for them to be
            // encrypted.
            EncryptInput = false;
        }

        public bool EncryptInput { get; set; }

        public int DomainLicId
        {
            get
            {
                return mDomainLicId;
            }
            set
            {
                mDomainLicId = value;
            }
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
                // Encryption happens in the setter, so assigning an already encrypted value while
                // EncryptInput is true encrypts it again.
                if (EncryptInput)
                {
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
                if (EncryptInput)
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
                if (EncryptInput)
                {
                    mDomainStatus = Encrypt(mDomainStatus, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
                }
            }
        }
        /// <summary>
        /// Decrypted values assume the stored field holds Base64 ciphertext; a plain-text value
        /// throws a FormatException.
        /// </summary>
        public string DecryptedDomain
        {
            get
            {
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
        /// Equality and hash code use only DomainLicId, so two rows with the same id are equal even
        /// if their domains differ.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            else
            {
                var tmp = (ZalneLix_SiteMap_LicenseDomainsInfo)obj;
                return mDomainLicId.Equals(tmp.DomainLicId);
            }
        }

        public override int GetHashCode()
        {
            return mDomainLicId.GetHashCode();
        }

        /// <summary>
        /// AES-compatible Rijndael in CBC mode. The key is keySize/8 bytes, which is 256/8 = 32.
        /// The IV must be 16 ASCII bytes to match the 128-bit block size. With PKCS7 padding, a
        /// 10-byte domain becomes 16 cipher bytes, which is 24 Base64 characters. A null plainText
        /// throws from GetBytes.
        /// </summary>
        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Convert strings into byte arrays.
            // Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            // The salt is encoded as ASCII, so non-ASCII characters in the GUID string would
            // become '?' before key derivation.
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and 
            // salt value. The password will be created using the specified hash 
            // algorithm. Password creation can be done in several iterations.
            var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);


            // Create uninitialized Rijndael encryption object.
            var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };
            // Generate encryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
            // Define memory stream which will be used to hold encrypted data.
            var memoryStream = new MemoryStream();
            // Define cryptographic stream (always use Write mode for encryption).
            var cryptoStream = new CryptoStream(memoryStream, encryptor,
                                                            CryptoStreamMode.Write);
            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();
            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            // Closing the memory stream first is harmless because its bytes were already copied
            // out.
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);


            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        /// Must be called with exactly the same passphrase, salt, hash, iteration count, IV and key
        /// size used for Encrypt, or the padding check fails with a CryptographicException.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            // Uses ASCII for the salt, matching Encrypt.
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);


            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            var password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);


            // Create uninitialized Rijndael encryption object.
            var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };

            // Generate decryptor from the existing key bytes and initialization vector. 
            // Key size will be defined based on the number of the key bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            var memoryStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for encryption).
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            var plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            // Only decryptedByteCount bytes are decoded, so the padding room left in the buffer
            // does not appear in the result.
            cryptoStream.Close();

            // Convert decrypted data into a string.
            // Let us assume that the original plaintext string was UTF8-encoded.
            string plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            // Return decrypted string.   
            return plainText;
        }
    }
}
