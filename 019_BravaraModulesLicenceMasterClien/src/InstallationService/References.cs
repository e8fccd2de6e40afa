namespace Bravara.Modules.LicenceMaster.Client.InstallationService {
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://licensing.example/LicenceMaster/Installation/")]
	public enum InstallationStatus {
		
		/// <remarks/>
		Registered,
		
		/// <remarks/>
		Pending,
		
		/// <remarks/>
		LicenceInvalid,
		
		/// <remarks/>
		LicenceExpired,
		
		/// <remarks/>
		LocationInvalid,
		
		/// <remarks/>
		NotRegistered,
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://licensing.example/LicenceMaster/Installation/")]
	public enum NotificationType {
		
		/// <remarks/>
		OrderConfirmation,
		
		/// <remarks/>
		VerificationRequest,
		
		/// <remarks/>
		RegistrationReminder,
		
		/// <remarks/>
		RelocationWarning,
		
		/// <remarks/>
		RelocationRequest,
		
		/// <remarks/>
		InvalidLicence,
		
		/// <remarks/>
		ExpiredLicence,
	}
	
	/// <remarks/>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="InstallationSoap", Namespace="http://licensing.example/LicenceMaster/Installation/")]
	public partial class Installation : System.Web.Services.Protocols.SoapHttpClientProtocol {
		
		/// <remarks/>
		public Installation() {
			this.Url = global::Bravara.Modules.LicenceMaster.Client.Properties.Settings.Default.Bravara_Modules_LicenceMaster_Client_InstallationService_Installation;
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://licensing.example/LicenceMaster/Installation/GetStatus", RequestNamespace="http://licensing.example/LicenceMaster/Installation/", ResponseNamespace="http://licensing.example/LicenceMaster/Installation/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public InstallationStatus GetStatus(System.Guid applicationUid, string licenceKey, string domain) {
			object[] results = this.Invoke("GetStatus", new object[] {
						applicationUid,
						licenceKey,
						domain});
			return ((InstallationStatus)(results[0]));
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://licensing.example/LicenceMaster/Installation/NotifyLicensee", RequestNamespace="http://licensing.example/LicenceMaster/Installation/", ResponseNamespace="http://licensing.example/LicenceMaster/Installation/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public void NotifyLicensee(System.Guid applicationUid, string licenceKey, string domain, NotificationType notificationType) {
			this.Invoke("NotifyLicensee", new object[] {
						applicationUid,
						licenceKey,
						domain,
						notificationType});
		}
	}
}
