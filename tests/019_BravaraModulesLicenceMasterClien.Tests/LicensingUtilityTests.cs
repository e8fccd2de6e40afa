/*
 * Checks LicensingUtility against the shared HostSite: one test runs the installation status calls
 * inside the hosted web app and expects an unregistered, invalid result, and the other checks
 * feature flags on a key directly, with no site involved.
 */
using Bravara.Modules.LicenceMaster.Client.InstallationService;
using Xunit;
using ZalneLix.Tests;

namespace Bravara.Modules.LicenceMaster.Client.Tests
{
    public class LicensingUtilityTests : IClassFixture<HostSite>
    {
        // The site's port; the licence server answers on the app.config's LicenseServerPort, which its services' addresses name.
        private const int Port = 18019;
        private readonly HostSite _site;

        /// <summary>
        /// xUnit creates an instance for each test, and IClassFixture gives each one the same
        /// HostSite, so Serve is called on it before every test.
        /// </summary>
        public LicensingUtilityTests(HostSite site)
        {
            _site = site;
            _site.Serve(Port);
        }

        private static object CheckStatusInWebApp()
        {
            LicensingUtility licensing = new LicensingUtility(typeof(LicensingUtilityTests).Assembly, "1048576", "example.test");
            // The three results are packed into one object array. StatusCheckIsRefused reads
            // status, validity and URL back by these indexes, so the order matters.
            return new object[] { licensing.GetInstallationStatus(), licensing.InstallationIsValid(), licensing.GetApplicationRegistrationUrl() };
        }

        [Fact]
        public void StatusCheckIsRefused()
        {
            object[] result = (object[])_site.RunInWebApp(CheckStatusInWebApp);

            Assert.Equal(InstallationStatus.NotRegistered, result[0]);
            Assert.False((bool)result[1]);
            Assert.Equal(string.Empty, result[2]);
        }

        [Fact]
        public void AKeyWithoutBitsFromTwentyOnLicensesNoFeature()
        {
            string key = (1048576 - 1).ToString(); // bits 0 to 19 only

            Assert.False(LicensingUtility.AnyFeatureLicensed(key, 0, 1, 2));
        }
    }
}
