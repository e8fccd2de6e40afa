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
}
