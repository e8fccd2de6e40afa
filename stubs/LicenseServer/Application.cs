// Stand-in for the LicenceMaster Application service that part 019 calls (SOAP). It offers no registration or
// download page: every link is empty.
using System;
using System.Web.Services;

namespace LicenseServer
{
    [WebService(Namespace = "http://licensing.example/LicenceMaster/Application/")]
    [WebServiceBinding(Name = "ApplicationSoap", ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class Application : WebService
    {
        [WebMethod]
        public string GetDownloadUrl(Guid applicationUid)
        {
            return string.Empty;
        }

        [WebMethod]
        public string GetRegistrationUrl(Guid applicationUid)
        {
            return string.Empty;
        }

        [WebMethod]
        public string GetFullRegistrationUrl(Guid applicationUid, string licenceKey, string domain)
        {
            return string.Empty;
        }
    }
}
