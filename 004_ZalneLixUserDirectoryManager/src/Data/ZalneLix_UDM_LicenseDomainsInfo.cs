/*
 * Holds one license-domain row and can encrypt its three text fields with a symmetric cipher whose
 * key is derived from the host GUID. When EncryptInput is true, assigning Domain, LastCheck or
 * DomainStatus stores the Base64 ciphertext from Encrypt instead of the given text. The Decrypted
 * properties always run the stored value through Decrypt. Both directions use the same instance
 * fields, so a value only decrypts under the host GUID that was in effect when it was encrypted.
 * Equality and hashing look at DomainLicId alone.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ZalneLix.UserDirectoryManager.Data {
	
	
	/// <summary>
	/// This is ZalneLix_UDM_LicenseDomains object class
	/// </summary>
	public class ZalneLix_UDM_LicenseDomainsInfo {
		
    #region Private Members
	
		private int mDomainLicId;
		private string mDomain;
		private string mLastCheck;
		private string mDomainStatus;

    /// <summary>
    /// These two initial values never reach Encrypt or Decrypt because the constructor replaces
    /// both with the host GUID.
    /// </summary>
    string passPhrase = "PLACEHOLDER_PASS_PHRASE";        
    string saltValue = "PLACEHOLDER_SALT_VALUE";          
    string hashAlgorithm = "SHA1";             
    int    passwordIterations = 2;                
    string initVector = "@1B2c3D4e5F6g7H8"; 
    int    keySize = 256;

		#endregion

		#region Public Properties

    public ZalneLix_UDM_LicenseDomainsInfo()
	  {
      passPhrase = DotNetNuke.Entities.Host.Host.GUID;
      saltValue = DotNetNuke.Entities.Host.Host.GUID;
      // Starting false means objects filled by CBO, or built by callers who do not opt in, keep
      // assigned values unchanged; it has to be set true before the setters run for encryption to
      // happen.
      EncryptInput = false;
	  }

    public bool EncryptInput {
      get;set;
    }

    public int DomainLicId {
      get {
	      return mDomainLicId;
      }
      set {
	      mDomainLicId = value;
      }
    }

    public string Domain {
      get {
	      return mDomain;
      }
      set {
	      mDomain = value;
        if (EncryptInput)
		{
          // A null value with EncryptInput true makes Encrypt throw, since UTF-8 encoding of a
          // null string is rejected.
          mDomain = Encrypt
            (mDomain, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
		}
      }
    }

    public string LastCheck {
      get {
	      return mLastCheck;
      }
      set {
	      mLastCheck = value;
        if (EncryptInput)
		{
          mLastCheck = Encrypt
            (mLastCheck, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
		}
      }
    }

    public string DomainStatus {
      get {
	      return mDomainStatus;
      }
      set {
	      mDomainStatus = value;
        if (EncryptInput)
		{
          mDomainStatus = Encrypt
            (mDomainStatus, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
		}
      }
    }

      public string DecryptedDomain
        {
            get
            {
                // Decrypts whatever is stored, even if EncryptInput was false when it was set; a
                // null or non-Base64 stored value makes Convert.FromBase64String throw.
                return Decrypt
                (mDomain, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
            }
        }

      public string DecryptedDomainLastCheck
      {
          get
          {
              return Decrypt
              (mLastCheck, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
          }
      }

      public string DecryptedDomainDomainStatus
      {
          get
          {
              return Decrypt
              (mDomainStatus, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
          }
      }

		#endregion
		
		#region Equals Function
		public override bool Equals(object obj) {
			if  (( obj == null ) || ( this.GetType() != obj.GetType() )) {
				return false;
			} else {
				ZalneLix_UDM_LicenseDomainsInfo mZalneLix_UDM_LicenseDomainsInfo = (ZalneLix_UDM_LicenseDomainsInfo)obj;
				// Only DomainLicId is compared, so two objects with the same id are equal even if
				// their text fields differ, which keeps this consistent with GetHashCode below.
				return (mDomainLicId == mZalneLix_UDM_LicenseDomainsInfo.DomainLicId);
			}
		}
		#endregion

		#region GetHashCode function
		public override int GetHashCode() {
			return mDomainLicId.GetHashCode();
		}
		#endregion

		public static string Encrypt
           (string plainText,
            string passPhrase,
            string saltValue,
            string hashAlgorithm,
            int passwordIterations,
            string initVector,
            int keySize)
		{
			byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);              

			byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);                

			byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);                 

			// Encrypt and Decrypt build the key identically from the pass phrase, the ASCII salt
			// bytes, the hash name and the iteration count, which is what lets one undo the other.
			PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);           

			// keySize is in bits, so the 256 passed by the properties asks for 256 / 8 = 32 key
			// bytes.
			byte[] keyBytes = password.GetBytes(keySize / 8);                                      

			RijndaelManaged symmetricKey = new RijndaelManaged();                                  

			symmetricKey.Mode = CipherMode.CBC;                                                    

			// The IV bytes must match the cipher's block size in length, or CreateEncryptor
			// throws.
			ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);   

			MemoryStream memoryStream = new MemoryStream();                                        

			CryptoStream cryptoStream = new CryptoStream (memoryStream, encryptor, CryptoStreamMode.Write);

			cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);                          
			// FlushFinalBlock writes the padded last block and must run before ToArray, or that
			// block would be missing. With RijndaelManaged's default PKCS7 padding, a 5-byte input
			// such as "a.com" becomes 16 cipher bytes, which Base64 turns into 24 characters.
			cryptoStream.FlushFinalBlock();                                                  

			byte[] cipherTextBytes = memoryStream.ToArray();       
			memoryStream.Close();                                  
			cryptoStream.Close();                                  

			string cipherText = Convert.ToBase64String(cipherTextBytes); 
			return cipherText;                                           

		}

		public static string Decrypt
           (string cipherText,
            string passPhrase,
            string saltValue,
            string hashAlgorithm,
            int passwordIterations,
            string initVector,
            int keySize)
		{
			byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);              

			byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);                

			byte[] cipherTextBytes = Convert.FromBase64String(cipherText);                         

			PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);           

			byte[] keyBytes = password.GetBytes(keySize / 8);                                      

			RijndaelManaged symmetricKey = new RijndaelManaged();

			symmetricKey.Mode = CipherMode.CBC;                                                    

			ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);  

			MemoryStream memoryStream = new MemoryStream(cipherTextBytes);                        

			CryptoStream cryptoStream = new CryptoStream (memoryStream, decryptor, CryptoStreamMode.Read);

			// Ciphertext is never shorter than the plaintext it came from, so a buffer of the
			// cipher length is large enough; in the 16-byte example the read reports 5 bytes.
			byte[] plainTextBytes = new byte[cipherTextBytes.Length];                              

			int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);  

			memoryStream.Close();                                                                  

			cryptoStream.Close();                                                                  

			// Only decryptedByteCount bytes are decoded, which drops the unused tail of the
			// buffer.
			string plainText = System.Text.Encoding.UTF8.GetString
               (plainTextBytes, 0, decryptedByteCount);

			return plainText;                                                                      
		}
	}
}
