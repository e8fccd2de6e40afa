/*
 * Builds licence service wrappers for a client assembly and finds service addresses. The Guid
 * comes from the assembly's GuidAttribute, and the address comes from the settings for the chosen
 * service type.
 */
namespace Bravara.Modules.LicenceMaster.Client {
	using System;
	using System.Net;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using Bravara.Modules.LicenceMaster.Client.Properties;

	static class ServiceWrapperUtils {
		/// <summary>
		/// The client application is known by its assembly's Guid; the service address comes from the settings.
		/// </summary>
		public static object CreateServiceWrapper(Assembly clientApplicationAssembly, ServiceType serviceType, string licenceKey, string domain) {
			GuidAttribute guidAttribute;
			Guid applicationUid;
			string serviceUrl;

			// Throws if the assembly has no GuidAttribute, since element 0 of an empty array is
			// read. The attribute's text must be in a form the Guid constructor accepts.
			guidAttribute = (GuidAttribute)clientApplicationAssembly.GetCustomAttributes(typeof(GuidAttribute), false)[0];
			applicationUid = new Guid(guidAttribute.Value);
			serviceUrl = GetServiceUrl(clientApplicationAssembly, serviceType);

			if (serviceType == ServiceType.Installation) {
				return new InstallationServiceWrapper(serviceUrl, applicationUid, licenceKey, domain);
			}

			// Every service type other than Installation gets the application wrapper, which
			// receives no licence key or domain.
			return new ApplicationServiceWrapper(serviceUrl, applicationUid);
		}

		public static string GetServiceUrl(Assembly clientApplicationAssembly, ServiceType serviceType) {
			if (serviceType == ServiceType.Installation) {
				return Settings.Default.Bravara_Modules_LicenceMaster_Client_InstallationService_Installation;
			}

			return Settings.Default.Bravara_Modules_LicenceMaster_Client_ApplicationService_Application;
		}

		/// <summary>
		/// Where the service has moved, the address it redirects to; otherwise the address itself.
		/// </summary>
		public static string GetRedirectionUrl(string serviceUrl) {
			HttpWebRequest request;

			request = (HttpWebRequest)WebRequest.Create(serviceUrl);
			// Redirects are not followed, so a 3xx response is returned as it is and its Location
			// header can be read.
			request.AllowAutoRedirect = false;

			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
				string location = response.Headers[HttpResponseHeader.Location];
				int status = (int)response.StatusCode;

				// A relative Location such as "/v2/Service.asmx" is resolved against the original
				// address, keeping its scheme and host. Error statuses make GetResponse throw a
				// WebException before this check is reached.
				if (status >= 300 && status < 400 && !String.IsNullOrEmpty(location)) {
					return new Uri(new Uri(serviceUrl), location).ToString();
				}
			}

			return serviceUrl;
		}
	}
}
