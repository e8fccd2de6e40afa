/*
 * Serializable holder for a single licence key string.
 */
namespace ZalneLix.SEO.SiteMap.Utils.Licensing {
	
	using System;
	
	
	[System.Serializable()]
	public class LicenseKeyInfo {
		
		public string LicenseKey {
			get;
			set;
		}
	}
}
