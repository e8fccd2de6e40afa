// Stand-in for the LicenceMaster Installation service that part 019 calls (SOAP). It always refuses: no
// installation is registered; notifications are taken and dropped.
using System;
using System.Web.Services;
using System.Xml.Serialization;

namespace LicenseServer
{
    [XmlType("InstallationStatus", Namespace = "http://licensing.example/LicenceMaster/Installation/")]
    public enum LicenceMasterStatus
    {
        Registered,
        Pending,
        LicenceInvalid,
        LicenceExpired,
        LocationInvalid,
        NotRegistered,
    }

    [XmlType(Namespace = "http://licensing.example/LicenceMaster/Installation/")]
    public enum NotificationType
    {
        OrderConfirmation,
        VerificationRequest,
        RegistrationReminder,
        RelocationWarning,
        RelocationRequest,
        InvalidLicence,
        ExpiredLicence,
    }

    [WebService(Namespace = "http://licensing.example/LicenceMaster/Installation/")]
    [WebServiceBinding(Name = "InstallationSoap", ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Installation : WebService
    {
        [WebMethod]
        public LicenceMasterStatus GetStatus(Guid applicationUid, string licenceKey, string domain)
        {
            return LicenceMasterStatus.NotRegistered;
        }

        [WebMethod]
        public void NotifyLicensee(Guid applicationUid, string licenceKey, string domain, NotificationType notificationType)
        {
        }
    }
}
