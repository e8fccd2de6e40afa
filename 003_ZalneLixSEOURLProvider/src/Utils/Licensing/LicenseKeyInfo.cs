namespace ZalneLix.SEO.URLProvider.Utils.Licensing {
	
	using System;
	
	
	/// <summary>
	/// Content of the licence key file, Config/seolic.rgv.
	/// </summary>
	[System.Serializable()]
	public class LicenseKeyInfo {
		
		public string LicenseKey {
			get;
			set;
		}
	}
}
