/*
 * Holds one domain alias with its last check time and status text.
 */
namespace ZalneLix.SEO.SiteMap.Utils.Licensing {
	
	using System;
	
	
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
