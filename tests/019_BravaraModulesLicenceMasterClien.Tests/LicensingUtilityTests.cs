using Bravara.Modules.LicenceMaster.Client.InstallationService;
using Xunit;
using ZalneLix.Tests;

namespace Bravara.Modules.LicenceMaster.Client.Tests
{
    public class LicensingUtilityTests : IClassFixture<HostSite>
    {
        // The port that the services' addresses in this project's app.config name.
        private const int Port = 18019;
        private readonly HostSite _site;

        public LicensingUtilityTests(HostSite site)
        {
            _site = site;
            _site.Serve(Port);
        }

        private static object CheckStatusInWebApp()
        {
            LicensingUtility licensing = new LicensingUtility(typeof(LicensingUtilityTests).Assembly, "1048576", "example.test");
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
        public void FeaturesAreTheKeyBitsFromTwentyOn()
        {
            string key = (1048576 + 4194304).ToString(); // bits 20 and 22: features 0 and 2

            Assert.True(LicensingUtility.FeatureLicensed(key, 0));
            Assert.False(LicensingUtility.FeatureLicensed(key, 1));
            Assert.True(LicensingUtility.AnyFeatureLicensed(key, 1, 2));
            Assert.False(LicensingUtility.AllFeaturesLicensed(key, 0, 1));
            Assert.True(LicensingUtility.AllFeaturesLicensed(key, 0, 2));
        }
    }
}
