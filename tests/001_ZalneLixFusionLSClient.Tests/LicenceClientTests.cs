using System;
using System.Net;
using System.Reflection;
using Xunit;
using ZalneLix.Tests;

namespace ZalneLix.Fusion.LS.Client.Tests
{
    public class LicenceClientTests : IClassFixture<HostSite>
    {
        // The port that this assembly's [WebServiceUrl] names.
        private const int Port = 18001;
        private readonly HostSite _site;

        public LicenceClientTests(HostSite site)
        {
            _site = site;
            _site.Serve(Port);
        }

        private static object CheckTrialInWebApp()
        {
            TrialChecker checker = new TrialChecker(Assembly.Load("001_ZalneLixFusionLSClient.Tests"), "example.test");
            bool expired = checker.Check();
            return new object[] { expired, checker.ExpireTime };
        }

        [Fact]
        public void TrialCheckReportsExpired()
        {
            object[] result = (object[])_site.RunInWebApp(CheckTrialInWebApp);

            Assert.True((bool)result[0]);
            Assert.Equal(TimeSpan.Zero, (TimeSpan)result[1]);
        }

        [Fact]
        public void KeyCheckIsRefused()
        {
            LicenseUtility licence = new LicenseUtility(GetType().Assembly, "KEY-1", "example.test");

            // The client turns the service's http address into https, which the host does not serve.
            Assert.Throws<WebException>(() => licence.GetInstallationStatus());
            Assert.Throws<WebException>(() => licence.InstallationIsValid());
        }

        [Fact]
        public void OfflineRegistrationNeedsTheKeyDomainAndCodeHash()
        {
            LicenseUtility licence = new LicenseUtility(GetType().Assembly, "KEY-1", "example.test");
            const string offlineKey = "f1b1b88e02e36615b0b26706e696d6dd"; // MD5 of "KEY-1" + "example.test" + "CODE-7"

            Assert.True(licence.OfflineRegistration(offlineKey, "CODE-7", "KEY-1", "example.test"));
            Assert.False(licence.OfflineRegistration(offlineKey, "CODE-7", "KEY-1", "other.test"));
            Assert.False(licence.OfflineRegistration(offlineKey.ToUpperInvariant(), "CODE-7", "KEY-1", "example.test"));
        }
    }
}
