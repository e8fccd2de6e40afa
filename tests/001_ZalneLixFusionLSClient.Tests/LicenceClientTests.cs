/*
 * Runs the licence client's checks against a served host site. The trial and key checks run
 * through the site's RunInWebApp, which takes a static method and hands back the object it
 * returns; here that is an array read by position. The trial check must report expired with no
 * time left. The key check must give NotRegistered and an invalid installation. An offline
 * registration with an unmatched key must be refused.
 */
using System;
using System.Reflection;
using Xunit;
using ZalneLix.Tests;

namespace ZalneLix.Fusion.LS.Client.Tests
{
    public class LicenceClientTests : IClassFixture<HostSite>
    {
        // The site's port; the licence server answers on the app.config's LicenseServerPort, which this assembly's [WebServiceUrl] names.
        private const int Port = 18001;
        private readonly HostSite _site;

        public LicenceClientTests(HostSite site)
        {
            _site = site;
            // xUnit makes a new class instance for every test, so this runs before each test on
            // the one shared fixture site.
            _site.Serve(Port);
        }

        private static object CheckTrialInWebApp()
        {
            TrialChecker checker = new TrialChecker(Assembly.Load("001_ZalneLixFusionLSClient.Tests"), "example.test");
            bool expired = checker.Check();
            // Element 0 is the expiry flag and element 1 the remaining time.
            // TrialCheckReportsExpired unpacks them in this order.
            return new object[] { expired, checker.ExpireTime };
        }

        [Fact]
        public void TrialCheckReportsExpired()
        {
            object[] result = (object[])_site.RunInWebApp(CheckTrialInWebApp);

            Assert.True((bool)result[0]);
            Assert.Equal(TimeSpan.Zero, (TimeSpan)result[1]);
        }

        private static object CheckKeyInWebApp()
        {
            LicenseUtility licence = new LicenseUtility(typeof(LicenceClientTests).Assembly, "KEY-1", "example.test");
            // Element 0 is the installation status and element 1 the validity flag, in the order
            // KeyCheckIsRefused reads them.
            return new object[] { licence.GetInstallationStatus(), licence.InstallationIsValid() };
        }

        [Fact]
        public void KeyCheckIsRefused()
        {
            // The client asks the service's https address; the site's application trusts the host's certificate.
            object[] result = (object[])_site.RunInWebApp(CheckKeyInWebApp);

            Assert.Equal(LicService.InstallationStatus.NotRegistered, result[0]);
            Assert.False((bool)result[1]);
        }

        [Fact]
        public void OfflineRegistrationRefusesAKeyNotMadeForTheKeyDomainAndCode()
        {
            LicenseUtility licence = new LicenseUtility(GetType().Assembly, "KEY-1", "example.test");

            // Called directly in the test process rather than through RunInWebApp.
            Assert.False(licence.OfflineRegistration("0123456789abcdef0123456789abcdef", "CODE-7", "KEY-1", "example.test"));
        }
    }
}
