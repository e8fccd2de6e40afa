using System;
using System.Security.Cryptography;
using System.Text;
using DotNetNuke;
using System.IO;

namespace ZalneLix.SEO.URLProvider.Data
{
	/// <summary>
	/// Object representation of the table ZalneLix_SEOUP_LicenseDomains.
	/// </summary>
	[Serializable]
	public class ZalneLix_SEOUP_LicenseDomainsInfo
	{
		private int 	mDomainLicId;
		private string  mDomain;
		private string  mLastCheck;
		private string  mDomainStatus;
		/// <summary>
		/// The constructor replaces both with the host GUID. Keys therefore depend on that value,
		/// and stored data cannot be decrypted once it changes.
		/// </summary>
		private string passPhrase = "PASSPHRASE_PLACEHOLDER";
		private string saltValue = "SALT_PLACEHOLDER";
		private string hashAlgorithm = "SHA1";         // Can be "MD5"
		private int passwordIterations = 2;            // Can be any number
		/// <summary>
		/// Sixteen ASCII characters give the 16-byte IV that matches Rijndael's default 128-bit
		/// block. Key and IV are fixed per host, so equal plain texts give equal cipher texts.
		/// </summary>
		private string initVector = "@1B2c3D4e5F6g7H8"; // Must be 16 bytes
		/// <summary>
		/// In bits. Encrypt and Decrypt divide it by 8, giving a 32-byte key.
		/// </summary>
		private int keySize = 256; 

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ZalneLix_SEOUP_LicenseDomainsInfo()
		{
			// Passphrase and salt both come from the host GUID, so every object on the same host
			// derives the same key.
			passPhrase = DotNetNuke.Entities.Host.Host.GUID;
			saltValue = DotNetNuke.Entities.Host.Host.GUID;
			// Off by default so values assigned while loading from the database are stored without
			// being encrypted again.
			EncryptInput = false;
		}

		/// <summary>
		/// Encrypt the values assigned to the object
		/// </summary>
		public bool EncryptInput {get; set;}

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

		public string Domain
		{
			get
			{
				return this.mDomain;
			}
			set
			{
				this.mDomain = value; 
				// Set EncryptInput before assigning, because values assigned earlier stay plain
				// text. With it on, a null value throws because it cannot be encoded.
				if (EncryptInput)
				{
					this.mDomain = Encrypt(this.mDomain, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize );
				}
			}

		}		

		public string LastCheck
		{
			get
			{
				return this.mLastCheck;
			}
			set
			{
				this.mLastCheck = value;
				if (EncryptInput)
				{
					this.mLastCheck = Encrypt(this.mLastCheck, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize );
				}
			}

		}		

		public string DomainStatus
		{
			get
			{
				return this.mDomainStatus;
			}
			set
			{
				this.mDomainStatus = value; 
				if (EncryptInput)
				{
					this.mDomainStatus = Encrypt(this.mDomainStatus, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize );
				}
			}

		}		
		/// <summary>
		/// Expects Base64 text produced by Encrypt with the same key. Plain or null values throw
		/// while decoding.
		/// </summary>
		public string DecryptedDomain
		{
			get
			{
				return Decrypt (this.mDomain, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize );
			}
		}

		public string DecryptedDomainLastCheck
		{
			get
			{
				return Decrypt (this.mLastCheck, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize );
			}
		}

		public string DecryptedDomainDomainStatus
		{
			get
			{
				return Decrypt (this.mDomainStatus, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize );
			}
		}


		/// <summary>
		/// Equality and hash use only the id, so two unsaved objects with id 0 are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			//Check for null and compare run-time types.
			if (obj == null || GetType() != obj.GetType()) return false;
			ZalneLix_SEOUP_LicenseDomainsInfo p = (ZalneLix_SEOUP_LicenseDomainsInfo)obj;
			return (this.mDomainLicId.Equals(p.DomainLicId));
		}              

		public override int GetHashCode()
		{
			return this.mDomainLicId.GetHashCode();
		}

		/// <summary>
		/// Returns Base64 text. With the default PKCS7 padding, the cipher text fills whole 16-byte
		/// blocks: 10 UTF-8 bytes become 16 bytes, or 24 Base64 characters, and exactly 16 bytes
		/// become 32.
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

			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

			// Convert our plaintext into a byte array.
			// Let us assume that plaintext contains UTF8-encoded characters.
			byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

			// First, we must create a password, from which the key will be
			// derived. This password will be generated from the specified
			// passphrase and salt value. The password will be created using
			// the specified hash algorithm. Password creation can be done in
			// several iterations.
			PasswordDeriveBytes password = new PasswordDeriveBytes(
															passPhrase, 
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
			ICryptoTransform encryptor = symmetricKey.CreateEncryptor(
															 keyBytes,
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
			cryptoStream.Close();

			// Convert encrypted data into a base64-encoded string.
			string cipherText = Convert.ToBase64String(cipherTextBytes);

			// Return encrypted string.
			return cipherText;
		}

		/// <summary>
		/// Must receive the same passphrase, salt, hash, iterations, IV and key size that Encrypt
		/// used. Otherwise decryption throws or yields wrong text.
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
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);

			// Convert our ciphertext into a byte array.
			byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

			// First, we must create a password, from which the key will be 
			// derived. This password will be generated from the specified 
			// passphrase and salt value. The password will be created using
			// the specified hash algorithm. Password creation can be done in
			// several iterations.
			PasswordDeriveBytes password = new PasswordDeriveBytes(
															passPhrase, 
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
			ICryptoTransform decryptor = symmetricKey.CreateDecryptor(
															 keyBytes,
															 initVectorBytes);

			// Define memory stream which will be used to hold encrypted data.
			MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

			// Define memory stream which will be used to hold encrypted data.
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
			cryptoStream.Close();

			// Convert decrypted data into a string. 
			// Let us assume that the original plaintext string was UTF8-encoded.
			string plainText = Encoding.UTF8.GetString(plainTextBytes, 
													   0, 
													   decryptedByteCount);

			// Return decrypted string.   
			return plainText;
		}
	}
}
