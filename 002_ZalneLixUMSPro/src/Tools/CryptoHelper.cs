using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ZalneLix.UMS_Pro.Components;
using DotNetNuke.Common;
using DotNetNuke.Entities.Profile;

namespace ZalneLix.UMS_Pro.Tools
{
    /// <summary>
    /// AES encryption of profile values and of the internal key. The one-argument forms use the key derived from
    /// the host's GUID; EncryptData encrypts the portal's chosen columns of the module's profile table.
    /// </summary>
    public class CryptoHelper : IAES
    {
        private static readonly byte[] _salt = Encoding.ASCII.GetBytes("ZalneLix.UMS_Pro.EUP");

        public string Encrypt(string plainText, string key)
        {
            using (Aes aes = createAes(key))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText ?? "");
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                // The IV goes in front of the cipher text, so equal values give different texts.
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        public string Decrypt(string ciphertext, string key)
        {
            byte[] data = Convert.FromBase64String(ciphertext ?? "");
            using (Aes aes = createAes(key))
            {
                aes.IV = data.Take(16).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }

        public static string Encrypt(string plainText)
        {
            return new CryptoHelper().Encrypt(plainText, DotNetNuke.Entities.Host.Host.GUID);
        }

        public static string Decrypt(string ciphertext)
        {
            return new CryptoHelper().Decrypt(ciphertext, DotNetNuke.Entities.Host.Host.GUID);
        }

        /// <summary>
        /// Encrypts, in every row of the portal in the module's profile table, the columns of the properties chosen
        /// for encryption. The rows hold plain values then: AddProfilesToUserProfileTable has just copied them.
        /// </summary>
        public static void EncryptData(int portalId)
        {
            UserProfileRepository userProfileRepo = new UserProfileRepository();
            List<int> encryptedIds = new EncryptedProfilesRepository().GetDataByPortalId(portalId).Select(q => q.PropertyDefinitionId).ToList();
            List<string> columns = new List<string>();
            foreach (ProfilePropertyDefinition definition in ProfileController.GetPropertyDefinitionsByPortal(portalId))
            {
                if (encryptedIds.Contains(definition.PropertyDefinitionId))
                {
                    columns.Add(definition.PropertyName);
                }
            }

            DataTable profiles = Globals.ConvertDataReaderToDataTable(userProfileRepo.GetUserProfilesByPortalId(portalId));
            foreach (DataRow row in profiles.Rows)
            {
                foreach (string column in columns)
                {
                    if (profiles.Columns.Contains(column) && !String.IsNullOrEmpty(row[column].ToString()))
                    {
                        userProfileRepo.ProfileUpdate(Convert.ToInt32(row["UserId"]), column, Encrypt(row[column].ToString()), portalId).Dispose();
                    }
                }
            }
        }

        private static Aes createAes(string key)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derived = new Rfc2898DeriveBytes(key, _salt, 1000))
            {
                aes.Key = derived.GetBytes(32);
            }
            return aes;
        }
    }
}
