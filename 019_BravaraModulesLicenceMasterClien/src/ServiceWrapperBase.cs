/*
 * Holds the service address and the client application's Guid, fixed at construction, for derived
 * wrappers to read.
 */
namespace Bravara.Modules.LicenceMaster.Client {
	using System;

	abstract class ServiceWrapperBase {
		private string _serviceUrl;
		private Guid _applicationUid;

		protected ServiceWrapperBase(string serviceUrl, Guid applicationUid) {
			_serviceUrl = serviceUrl;
			_applicationUid = applicationUid;
		}

		public string ServiceUrl {
			get { return _serviceUrl; }
		}

		public Guid ApplicationUid {
			get { return _applicationUid; }
		}
	}
}
