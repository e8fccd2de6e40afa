/*
 * Decides whether an application's trial has run out and sets ExpireTime and IsExpired. Check
 * first makes sure a local cache file holds an encrypted date 14 days after the first check, then
 * asks the license service how much time is left. If anything in that remote path throws, Check
 * falls back to reading the date from the cache file. encrypt and decrypt use the same Triple DES
 * settings and the same key derivation, so the file written by writeExpireDateToFile can be read
 * back. The results are public fields, and they keep their earlier values when both the remote
 * path and the file fail.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Security.Cryptography;
using System.Text;
using System.Configuration;
using System.Web.Configuration;
using System.Web.Hosting;
using System.IO;
using DotNetNuke.Entities.Host;
using ZalneLix.Fusion.LS.Client.LicService;

namespace ZalneLix.Fusion.LS.Client
{
    public class TrialChecker
    {
        private Guid _appGuid;
        private string _domainUrl;
        private string _endpoint;

        private LicService.Licenses _srvc;

        /// <summary>
        /// These defaults, a zero span and expired, stay in place until a Check succeeds by either
        /// path.
        /// </summary>
        public TimeSpan ExpireTime = new TimeSpan();
        public bool IsExpired = true;

        public TrialChecker(Assembly clientAssembly, string domainUrl)
        {
            GuidAttribute guidAttr = (GuidAttribute)clientAssembly.GetCustomAttributes(typeof(GuidAttribute), true)[0];

            if (String.IsNullOrEmpty(guidAttr.Value)) throw new ApplicationException("Assembly does not contains Guid attribute");

            var list = clientAssembly.GetCustomAttributes(typeof(WebServiceUrlAttribute), false);
            if (list.Length == 1)
            {
                WebServiceUrlAttribute wsuAttr = list[0] as WebServiceUrlAttribute;
                _endpoint = wsuAttr.Value;
            }
            else
            {
                throw new ApplicationException("Assembly does not contains WebServiceUrl attribute");
            }

            string guidStr = guidAttr.Value;
            _appGuid = new Guid(guidStr);


            if (String.IsNullOrEmpty(domainUrl))
                throw new ApplicationException("Domain Url parameter is not set");

            _domainUrl = domainUrl;

            _srvc = new LicService.Licenses();
            _srvc.Url = _endpoint;
        }

        public bool Check()
        {
            // Runs before the remote call, so the first Check creates the file even when the
            // service is reachable; an existing file is never rewritten, so its date comes from
            // the first call.
            writeExpireDateToFile(_appGuid.ToString());

            // A null or empty reply leaves this at zero, which counts as expired.
            TimeSpan expireInTimespan = new TimeSpan(0, 0, 0);
            try
            {
                // If the machineKey section cannot be read or cast, the exception skips the
                // service call and goes to the file path.
                MachineKeySection netConfigEntries = (MachineKeySection)ConfigurationManager.GetSection("system.web/machineKey");
                string validationKey = encrypt(netConfigEntries.DecryptionKey + netConfigEntries.ValidationKey, true);

                // Sets the protocols for the whole process before the request, which also affects
                // every later connection in the application.
                SetCertificatePolicy();
                // Host.GUID must be in a GUID format, or the FormatException leads to the file
                // path; unlike LicenseUtility, the address here is used without the switch to
                // https.
                string expireInStr = _srvc.CheckTrial(_appGuid, new Guid(Host.GUID), _domainUrl);
                if (!String.IsNullOrEmpty(expireInStr))
                {
                    // Parses "d.hh:mm:ss", for example "3.04:00:00", which is 4560 minutes; text
                    // in any other form throws and goes to the file path.
                    expireInTimespan = TimeSpan.Parse(expireInStr);
                }

                // Zero or less means expired, so "00:00:30" is 0.5 minutes and still counts as
                // active.
                IsExpired = expireInTimespan.TotalMinutes <= 0;
                ExpireTime = expireInTimespan;
            }
            catch (Exception ex)
            {
                try
                {
                    // Same path as writeExpireDateToFile, so this reads back the date written
                    // there.
                    string cgfPath = HostingEnvironment.MapPath("~/Portals/_default/Cache/" + _appGuid + ".cfg");
                    if (File.Exists(cgfPath))
                    {
                        StreamReader SR = new StreamReader(cgfPath);
                        string validationKeyValue = SR.ReadLine();
                        // For an empty file ReadLine returns null and both fields stay as they
                        // were.
                        if (validationKeyValue != null)
                        {
                            // Parses with the current culture, the same one used by ToString when
                            // the file was written; a failure is caught below and the fields stay
                            // as they were.
                            DateTime expireDate = DateTime.Parse(decrypt(validationKeyValue, true));
                            // Negative once the stored date has passed.
                            ExpireTime = expireDate.Subtract(DateTime.Now);

                            IsExpired = (expireDate < DateTime.Now);
                        }
                        SR.Close();
                    }
                }
                catch (Exception ex2)
                {
                }
            }

            return IsExpired;
        }

        /// <summary>
        /// Mirrors decrypt with the same key, ECB mode and PKCS7 padding, and returns Base64; with
        /// hashing the key is the 16-byte MD5 digest, and without it the raw key bytes must be 16
        /// or 24 bytes long or the Key setter throws.
        /// </summary>
        private static string encrypt(string toEncrypt, bool useHasing)
        {
            byte[] keyArray;
            byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

            string key = "YOUR_ENCRYPTION_KEY";
            //If hashing use get hashcode regards to your key
            if (useHasing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));

                //Always release the resources and flush data
                // of the Cryptographic service provide. Best Practice

                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            //set the secret key for the tripleDES algorithm
            tdes.Key = keyArray;
            //mode of operation. there are other 4 modes.
            //We choose ECB(Electronic code Book)
            tdes.Mode = CipherMode.ECB;
            //padding mode(if any extra byte added)

            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateEncryptor();
            //transform the specified region of bytes array to resultArray
            byte[] resultArray =
              cTransform.TransformFinalBlock(toEncryptArray, 0,
              toEncryptArray.Length);
            //Release resources held by TripleDes Encryptor
            tdes.Clear();
            //Return the encrypted data into unreadable string format
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        private static string decrypt(string cypherString, bool useHasing)
        {
            byte[] keyArray;
            //get the byte code of the string

            byte[] toEncryptArray = Convert.FromBase64String(cypherString);

            string key = "YOUR_ENCRYPTION_KEY";

            if (useHasing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));

                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;

            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            string resultStr = "";
            try
            {
                // A wrong key or damaged data fails at the padding check with a
                // CryptographicException, which is thrown again.
                byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                tdes.Clear();
                resultStr = UTF8Encoding.UTF8.GetString(resultArray, 0, resultArray.Length);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resultStr;
        }

        private static void writeExpireDateToFile(string moduleGuid)
        {
            // One file for each application GUID in the portal cache folder.
            string cgfPath = HostingEnvironment.MapPath("~/Portals/_default/Cache/" + moduleGuid + ".cfg");
            if (!File.Exists(cgfPath))
            {
                // creating file for expire 14 days from now
                DateTime expireDate = DateTime.Now.AddDays(14);

                // Runs outside Check's try block, so a missing folder or a write failure throws
                // out of Check.
                StreamWriter SW = new StreamWriter(cgfPath);
                // Stores local time as text in the current culture, on a single line that Check
                // reads back with ReadLine.
                SW.WriteLine(encrypt(expireDate.ToString(), true));
                SW.Close();
            }
        }

        public void SetCertificatePolicy()
        {
            // Combines the three TLS flags with OR and replaces whatever setting was there before.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
        }
    }
}
