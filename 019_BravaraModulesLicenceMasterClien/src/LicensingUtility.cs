/*
 * Answers licensing questions for a client assembly. Installation status, validity checks and
 * licensee notices go through an installation wrapper bound to the licence key and domain.
 * Registration and download URLs go through an application wrapper built without them. Both
 * wrappers are created on first use and then cached. Remote failures in status, validity and
 * notification calls are swallowed, so callers see a registered, valid installation. Static
 * helpers test feature bits in a numeric licence key.
 */
namespace Bravara.Modules.LicenceMaster.Client {
	using System;
	using System.Reflection;
	using Bravara.Modules.LicenceMaster.Client.InstallationService;

	public class LicensingUtility {
		private InstallationServiceWrapper _installationService;
		private ApplicationServiceWrapper _applicationService;

		private Assembly _clientApplicationAssembly;

		private string _licenceKey;
		private string _domain;

		private InstallationServiceWrapper InstallationService {
			get {
				// The cast assumes the factory returns the wrapper type that matches
				// ServiceType.Installation.
				if (_installationService == null) {
					_installationService =
						(InstallationServiceWrapper)ServiceWrapperUtils.CreateServiceWrapper(
							_clientApplicationAssembly,
							ServiceType.Installation,
							_licenceKey,
							_domain);
				}

				return _installationService;
			}
		}

		private ApplicationServiceWrapper ApplicationService {
			get {
				if (_applicationService == null) {
					_applicationService =
						(ApplicationServiceWrapper)ServiceWrapperUtils.CreateServiceWrapper(
							_clientApplicationAssembly,
							ServiceType.Application,
							null,
							null);
				}

				return _applicationService;
			}
		}

		public LicensingUtility(Assembly clientApplicationAssembly, string licenceKey, string domain) {
			_clientApplicationAssembly = clientApplicationAssembly;
			_licenceKey = licenceKey;
			_domain = domain;
		}

		public bool InstallationIsValid() {
			try {
				return InstallationService.IsValid();
			} catch {
				// Give benefit of doubt
				return true;
			}
		}

		public InstallationStatus GetInstallationStatus() {
			try {
				return InstallationService.GetStatus();
			} catch {
				// Leave it
				return InstallationStatus.Registered;
			}
		}

		public string GetApplicationRegistrationUrl() {
			// Unlike the status and notification calls, URL lookups have no try/catch, so service
			// errors reach the caller.
			return ApplicationService.GetRegistrationUrl(_licenceKey, _domain);
		}

		public string GetApplicationDownloadUrl() {
			return ApplicationService.GetDownloadUrl();
		}

		public void SendNotification() {
			try {
				InstallationService.NotifyLicensee();
			} catch {
			}
		}

		public void SendNotification(InstallationStatus status) {
			try {
				InstallationService.NotifyLicensee(status);
			} catch {
				// Can't help it
			}
		}

		public static bool FeatureLicensed(string licenceKey, byte featureId) {
			long licenceKeyBits;
			long featureBit;

			// Parse throws on a key that is not a base-ten 64-bit integer, and the any/all helpers
			// pass that on.
			licenceKeyBits = Int64.Parse(licenceKey);
			// Feature ids map to bits above bit 19: feature 0 tests bit 20 (1048576), and feature
			// 3 tests bit 23.
			featureBit = (long)Math.Pow(2, 20 + featureId);

			return ((licenceKeyBits & featureBit) != 0);
		}

		public static bool AnyFeatureLicensed(string licenceKey, params byte[] featureIds) {
			foreach (byte featureId in featureIds) {
				if (FeatureLicensed(licenceKey, featureId)) return true;
			}

			return false;
		}

		/// <summary>
		/// With an empty featureIds list this returns true, while AnyFeatureLicensed returns false.
		/// </summary>
		public static bool AllFeaturesLicensed(string licenceKey, params byte[] featureIds) {
			foreach (byte featureId in featureIds) {
				if (!FeatureLicensed(licenceKey, featureId)) return false;
			}

			return true;
		}

		public static string GetServiceHost(Assembly clientApplicationAssembly) {
			string assemblyServiceUrl;
			string serviceUrl;
			Uri serviceUri;

			assemblyServiceUrl = ServiceWrapperUtils.GetServiceUrl(clientApplicationAssembly, ServiceType.Installation);
			// The URL read from the assembly is passed through any redirection, and only the host
			// name of the result is returned.
			serviceUrl = ServiceWrapperUtils.GetRedirectionUrl(assemblyServiceUrl);
			serviceUri = new Uri(serviceUrl);

			return serviceUri.Host;
		}
	}
}
