/*
 * Carries one redirect rule row for CBO mapping and for the controller's write calls, and defines
 * equality and hashing by RedirectId alone.
 */
using System;

namespace ZalneLix.SEO.URLProvider.Data
{
	public class RedirectRulesInfo
	{
		private int _mRedirectId;

		public int RedirectId
		{
			get { return _mRedirectId; }
			set { _mRedirectId = value; }
		}

		public int PortalId { get; set; }

		public int TabId { get; set; }

		public int HttpStatus { get; set; }

		public bool Active { get; set; }

		public string Url { get; set; }

		public bool Auto { get; set; }

		public bool Manual { get; set; }

		public bool IsDeleted { get; set; }

		public bool Hidden { get; set; }

		public bool Disabled { get; set; }

        public string DomainAlias { get; set; }

        public string Locale { get; set; }

        public string SubRuleUrl { get; set; }

		/// <summary>
		/// Two rules with the same RedirectId are equal even if every other field differs, so new
		/// objects left at the default id 0 compare equal. An object of a derived type never equals
		/// one of this exact type.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			var compareObj = (RedirectRulesInfo)obj;
			return (_mRedirectId.Equals(compareObj.RedirectId));
		}

		public override int GetHashCode()
		{
			// Uses only the id, to match Equals, so hash-based collections treat rules with the
			// same id as one key.
			return _mRedirectId.GetHashCode();
		}
	}
}
