namespace Bravara.Modules.LicenceMaster.Client.Properties {
	using System.Configuration;
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
		
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
		
		public static Settings Default {
			get {
				return defaultInstance;
			}
		}
		
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		public string Bravara_Modules_LicenceMaster_Client_ApplicationService_Application {
			get {
				return ((string)(this["Bravara_Modules_LicenceMaster_Client_ApplicationService_Application"]));
			}
		}

		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
		public string Bravara_Modules_LicenceMaster_Client_InstallationService_Installation {
			get {
				return ((string)(this["Bravara_Modules_LicenceMaster_Client_InstallationService_Installation"]));
			}
		}
	}
}
