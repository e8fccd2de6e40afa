/*
 * Wraps the SOAP license service for one application, one license number and one domain, all fixed
 * when the object is built. The constructor reads the application GUID and the service address
 * from attributes on the given assembly, requires a non-empty license number and domain, and
 * points one shared Licenses proxy at that address. Most public methods are single remote calls
 * that pass the stored values. GetApplicationRegistrationUrl adds a query string to the returned
 * address and needs a current HTTP request. OfflineRegistration makes no remote call and only
 * compares an MD5 digest.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using DotNetNuke.Entities.Host;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Web.Hosting;
using System.Web.Configuration;

namespace ZalneLix.Fusion.LS.Client
{
    public class LicenseUtility
    {
        private Guid _appGuid;
        private string _licenseNumber;
        private string _domainUrl;
        private string _endpoint;
        private LicService.Licenses _srvc;

        public LicenseUtility(Assembly clientAssembly, string licenseNumber, string domainUrl)
        {
            // Indexing [0] throws if the assembly has no GuidAttribute at all, so the empty check
            // below only catches an attribute whose value is empty.
            GuidAttribute guidAttr = (GuidAttribute)clientAssembly.GetCustomAttributes(typeof(GuidAttribute), true)[0];

            if (String.IsNullOrEmpty(guidAttr.Value)) throw new ApplicationException("Assembly does not contains Guid attribute");

            var list = clientAssembly.GetCustomAttributes(typeof(WebServiceUrlAttribute), false);
            // Anything other than exactly one WebServiceUrlAttribute on the assembly ends in the
            // exception below.
            if (list.Length == 1)
            {
                WebServiceUrlAttribute wsuAttr = list[0] as WebServiceUrlAttribute;
                _endpoint = wsuAttr.Value;
                
                // turn to HTTPS as HTTP will not work now
                if (_endpoint.StartsWith("http:"))
                    _endpoint = _endpoint.Replace("http:", "https:");
            }
            else
            {
                throw new ApplicationException("Assembly does not contains WebServiceUrl attribute");
            }

            string guidStr = guidAttr.Value;
            // Throws FormatException if the attribute text is not in a GUID format.
            _appGuid = new Guid(guidStr);

            // The arguments are checked only after the attributes, so an assembly problem is
            // reported first.
            if (String.IsNullOrEmpty(licenseNumber))
                throw new ApplicationException("License number parameter is not set");
            if (String.IsNullOrEmpty(domainUrl))
                throw new ApplicationException("Domain Url parameter is not set");

            _licenseNumber = licenseNumber;
            _domainUrl = domainUrl;

            // One proxy is reused by every call, and its Url has to be set before the first call.
            _srvc = new LicService.Licenses();
            _srvc.Url = _endpoint;
        }

        public LicService.InstallationStatus GetInstallationStatus()
        {
            return _srvc.GetInstallationStatus(_appGuid, _domainUrl, _licenseNumber);
        }

        public bool InstallationIsValid()
        {
            // Only Registered counts as valid, so Pending and every error status give false; each
            // call makes its own round trip.
            return _srvc.GetInstallationStatus(_appGuid, _domainUrl, _licenseNumber) == LicService.InstallationStatus.Registered;
        }

        public DateTime? GetLicenseValidTo()
        {
            // The service may return null here, because the reply element is nullable.
            return _srvc.GetLicenseValidTo(_licenseNumber);
        }

        public string GetApplicationRegistrationUrl()
        {
            string retUrl = _srvc.GetApplicationRegistrationUrl(_appGuid);

            string parameters = string.Empty;
            // Both fields are non-empty after construction, so both pairs are always added, for
            // example "dm=a.com&lk=L+1" for the license "L 1"; HttpContext.Current must be set, so
            // this only works inside a request.
            if (!String.IsNullOrEmpty(_domainUrl))
                parameters = string.Format("{0}={1}", "dm", HttpContext.Current.Server.UrlEncode(_domainUrl));
            if (!String.IsNullOrEmpty(_licenseNumber))
                parameters = (String.IsNullOrEmpty(parameters) ? "" : parameters + "&") + string.Format("{0}={1}", "lk", HttpContext.Current.Server.UrlEncode(_licenseNumber));

            // A "?" is added only when the returned address has no query yet.
            if (!retUrl.Contains("?") && !String.IsNullOrEmpty(parameters)) parameters = "?" + parameters;

            return retUrl + parameters;
        }

        public string GetApplicationDownloadUrl()
        {
            return _srvc.GetApplicationDownloadUrl(_appGuid);
        }

        public bool OfflineRegistration(string pLicenseOfflineKey, string pVerificationCode, string pLicenseNumber, string pDomainUrl)
        {
            // Uses the arguments, not the stored fields, and hashes them in the order license,
            // domain, code; the comparison is case-sensitive against lowercase hex.
            return pLicenseOfflineKey == GetMd5Hash(pLicenseNumber + pDomainUrl + pVerificationCode);
        }

        public bool FeatureLicensed(string pLicenseNumber, int pFeature)
        {
            // Sends the given license number, not the one stored at construction.
            return _srvc.FeatureLicensed(pLicenseNumber, pFeature);
        }

        #region private methods

        /// <summary>
        /// Encoding.Default is the machine's code page, so any non-ASCII input can hash differently
        /// on another server; the result is 32 lowercase hex characters.
        /// </summary>
        private static string GetMd5Hash(string input)
        {
            // Create a new instance of the MD5 object.
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" gives two lowercase digits for each byte, so 0x0A becomes "0a".
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        #endregion
    }
}
