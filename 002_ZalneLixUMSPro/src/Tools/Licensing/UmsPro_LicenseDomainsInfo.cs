/*
 * Holds one licensed-domain row whose three text values can be stored AES-encrypted and read back
 * through separate decrypting properties. When EncryptInput is true, each setter encrypts on
 * assignment, so the flag must be set before the values. The plain getters return whatever was
 * stored. Both directions rebuild the same key and IV from the host GUID, which ties the stored
 * values to that GUID.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZalneLix.UMS_Pro.Tools.Licensing
{
    /// <summary>
    /// A row of the licensed domains table. With EncryptInput set, the values given are stored encrypted (AES,
    /// the key derived from the host's GUID); the Decrypted properties give them back.
    /// </summary>
    public class UmsPro_LicenseDomainsInfo
    {
        private string _domain;
        private string _lastCheck;
        private string _domainStatus;

        public bool EncryptInput { get; set; }

        public int DomainLicId { get; set; }

        public string Domain
        {
            get { return _domain; }
            // The flag is read at assignment time; changing EncryptInput later neither encrypts
            // nor decrypts values already stored.
            set { _domain = EncryptInput ? Encrypt(value) : value; }
        }

        public string LastCheck
        {
            get { return _lastCheck; }
            set { _lastCheck = EncryptInput ? Encrypt(value) : value; }
        }

        public string DomainStatus
        {
            get { return _domainStatus; }
            set { _domainStatus = EncryptInput ? Encrypt(value) : value; }
        }

        public string DecryptedDomain
        {
            // Expects the stored value to be Base64 ciphertext, as the setters write it with
            // EncryptInput on.
            get { return Decrypt(_domain); }
        }

        public string DecryptedDomainLastCheck
        {
            get { return Decrypt(_lastCheck); }
        }

        public string DecryptedDomainDomainStatus
        {
            get { return Decrypt(_domainStatus); }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            // Key and IV come from one PBKDF2 byte stream of 1000 iterations. The first 32 bytes
            // become the 256-bit key and the next 16 bytes the IV, so the same GUID always yields
            // the same pair.
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(DotNetNuke.Entities.Host.Host.GUID, Encoding.ASCII.GetBytes("UMS_Pro_LicenseDomains"), 1000))
            {
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);
            }
            return aes;
        }

        private static string Encrypt(string plainText)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                // A null input is encrypted as an empty string, which still produces one padded
                // block.
                byte[] plain = Encoding.UTF8.GetBytes(plainText ?? "");
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        private static string Decrypt(string cipherText)
        {
            using (Aes aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                // A null stored value is read as empty input.
                byte[] cipher = Convert.FromBase64String(cipherText ?? "");
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
