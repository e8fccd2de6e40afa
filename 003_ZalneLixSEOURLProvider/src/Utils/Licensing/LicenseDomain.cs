namespace ZalneLix.SEO.URLProvider.Utils.Licensing {
	
	using System;
	
	
	/// <summary>
	/// One licensed domain: its alias, when its status was last asked, and that status (an
	/// InstallationStatus name).
	/// </summary>
	public class LicenseDomain {
		
		public string DomainAlias {
			get;
			set;
		}
		
		public DateTime LastDateCheck {
			get;
			set;
		}
		
		public string DomainStatus {
			get;
			set;
		}
	}
}
