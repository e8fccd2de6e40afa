namespace Bravara.Modules.LicenceMaster.Client.ApplicationService {
	
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="ApplicationSoap", Namespace="http://licensing.example/LicenceMaster/Application/")]
	public partial class Application : System.Web.Services.Protocols.SoapHttpClientProtocol {
		
		/// <remarks/>
		public Application() {
			this.Url = global::Bravara.Modules.LicenceMaster.Client.Properties.Settings.Default.Bravara_Modules_LicenceMaster_Client_ApplicationService_Application;
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://licensing.example/LicenceMaster/Application/GetDownloadUrl", RequestNamespace="http://licensing.example/LicenceMaster/Application/", ResponseNamespace="http://licensing.example/LicenceMaster/Application/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string GetDownloadUrl(System.Guid applicationUid) {
			object[] results = this.Invoke("GetDownloadUrl", new object[] {
						applicationUid});
			return ((string)(results[0]));
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://licensing.example/LicenceMaster/Application/GetRegistrationUrl", RequestNamespace="http://licensing.example/LicenceMaster/Application/", ResponseNamespace="http://licensing.example/LicenceMaster/Application/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string GetRegistrationUrl(System.Guid applicationUid) {
			object[] results = this.Invoke("GetRegistrationUrl", new object[] {
						applicationUid});
			return ((string)(results[0]));
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://licensing.example/LicenceMaster/Application/GetFullRegistrationUrl", RequestNamespace="http://licensing.example/LicenceMaster/Application/", ResponseNamespace="http://licensing.example/LicenceMaster/Application/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string GetFullRegistrationUrl(System.Guid applicationUid, string licenceKey, string domain) {
			object[] results = this.Invoke("GetFullRegistrationUrl", new object[] {
						applicationUid,
						licenceKey,
						domain});
			return ((string)(results[0]));
		}
	}
}
