using System;

namespace ZalneLix.SEO.URLProvider.Data
{
	/// <summary>
	/// Object representation of a domain redirect.
	/// </summary>
	[Serializable]
	public class DomainRedirectInfo
	{

		public int DomainId { get; set; }

		public int PortalId { get; set; }

		public int DNNPortalAliasID { get; set; }

		public string DomainAlias { get; set; }

		/// <summary>
		/// Status code sent with the redirect, for example 301.
		/// </summary>
		public int HttpStatus { get; set; }
	}

}
