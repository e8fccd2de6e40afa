/*
 * Wraps the installation web service for one installation. The licence key and domain given at
 * construction are sent with the application Guid on every call. GetStatus asks the service anew
 * each time, and NotifyLicensee chooses the notice from the status.
 */
namespace Bravara.Modules.LicenceMaster.Client {
	using System;
	using Bravara.Modules.LicenceMaster.Client.InstallationService;

	class InstallationServiceWrapper : ServiceWrapperBase {
		private Installation _webService;

		private string _licenceKey;
		private string _domain;

		public InstallationServiceWrapper(string serviceUrl, Guid applicationUid, string licenceKey, string domain)
				: base(serviceUrl, applicationUid) {

			_licenceKey = licenceKey;
			_domain = domain;

			_webService = new Installation();
			_webService.Url = this.ServiceUrl;
		}

		public InstallationStatus GetStatus() {
			return _webService.GetStatus(this.ApplicationUid, _licenceKey, _domain);
		}

		public bool IsValid() {
			return GetStatus() == InstallationStatus.Registered;
		}

		public void NotifyLicensee() {
			// Makes two service calls: one for the status and one for the notice.
			NotifyLicensee(GetStatus());
		}

		public void NotifyLicensee(InstallationStatus status) {
			_webService.NotifyLicensee(this.ApplicationUid, _licenceKey, _domain, GetNotificationType(status));
		}

		/// <summary>
		/// Each listed status maps to its own notice, and any other status gets a registration
		/// reminder.
		/// </summary>
		private static NotificationType GetNotificationType(InstallationStatus status) {
			switch (status) {
				case InstallationStatus.Registered:
					return NotificationType.OrderConfirmation;
				case InstallationStatus.Pending:
					return NotificationType.VerificationRequest;
				case InstallationStatus.LicenceInvalid:
					return NotificationType.InvalidLicence;
				case InstallationStatus.LicenceExpired:
					return NotificationType.ExpiredLicence;
				case InstallationStatus.LocationInvalid:
					return NotificationType.RelocationWarning;
				default:
					return NotificationType.RegistrationReminder;
			}
		}
	}
}
