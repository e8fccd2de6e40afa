// Stand-in for the licence server that part 001's LicenseUtility and TrialChecker call (SOAP, http://tempuri.org/).
// It always refuses: no installation is registered, no licence has a date, no feature is licensed, no trial time is left.
using System;
using System.Web.Services;
using System.Xml.Serialization;

namespace LicenseServer
{
    [XmlType(Namespace = "http://tempuri.org/")]
    public enum InstallationStatus
    {
        Registered,
        Pending,
        NotRegistered,
        LocationInvalid,
        LicenseInvalid,
        LicenseExpired,
        ApplicationInvalid,
    }

    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(Name = "LicensesSoap", ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Licenses : WebService
    {
        [WebMethod]
        public InstallationStatus GetInstallationStatus(Guid ApplicationGUID, string DomainUrl, string LicenseNumber)
        {
            return InstallationStatus.NotRegistered;
        }

        [WebMethod]
        [return: XmlElement(IsNullable = true)]
        public DateTime? GetLicenseValidTo(string LicenseNumber)
        {
            return null;
        }

        [WebMethod]
        public string GetApplicationRegistrationUrl(Guid ApplicationGUID)
        {
            return string.Empty;
        }

        [WebMethod]
        public string GetApplicationDownloadUrl(Guid ApplicationGUID)
        {
            return string.Empty;
        }

        [WebMethod]
        public bool FeatureLicensed(string LicenseNumber, int FeatureId)
        {
            return false;
        }

        [WebMethod]
        public string CheckTrial(Guid ApplicationGUID, Guid dnnGuid, string domainUrl)
        {
            return TimeSpan.Zero.ToString();
        }
    }
}
