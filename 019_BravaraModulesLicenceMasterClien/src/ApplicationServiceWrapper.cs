/*
 * Wraps a SOAP proxy for the application service, so callers give the service URL and application
 * id once and each method forwards that id to one remote call, returning the URL string it sends
 * back.
 */
namespace Bravara.Modules.LicenceMaster.Client {
	using System;
	using Bravara.Modules.LicenceMaster.Client.ApplicationService;

	class ApplicationServiceWrapper : ServiceWrapperBase {
		private Application _webService;

		public ApplicationServiceWrapper(string serviceUrl, Guid applicationUid) 
				: base(serviceUrl, applicationUid) {

			_webService = new Application();
			// The proxy is pointed at the URL given to the base class.
			_webService.Url = this.ServiceUrl;
		}

		public string GetDownloadUrl() {
			return _webService.GetDownloadUrl(this.ApplicationUid);
		}

		public string GetRegistrationUrl() {
			return _webService.GetRegistrationUrl(this.ApplicationUid);
		}

		public string GetRegistrationUrl(string licenceKey, string domain) {
			return _webService.GetFullRegistrationUrl(this.ApplicationUid, licenceKey, domain);
		}
	}
}
