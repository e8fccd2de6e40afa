/*
 * Holds one CDN rule: a rule id, a portal id, and the LookFor and SendTo strings. The Encoded
 * properties share the backing fields of the plain ones: their getters return HTML-encoded text,
 * while their setters store input unchanged. Equality and the hash code depend only on CDNRuleId.
 */
using System;
using DotNetNuke;
using System.Web;

namespace ZalneLix.SEO.URLProvider.Data
{
	/// <summary>
	/// Object representation of the table ZalneLix_SEOUP_CDNRules.
	/// </summary>
	[Serializable]
	public class ZalneLix_SEOUP_CDNRulesInfo
	{
		#region "Auto-Generated Properties"

		private int 	mCDNRuleId;
		private int 	mPortalId;
		private string  mLookFor;
		private string  mSendTo;

		public int CDNRuleId
		{
			get
			{
				return this.mCDNRuleId;
			}
			set
			{
				this.mCDNRuleId = value; 
			}
		}		

		public int PortalId
		{
			get
			{
				return this.mPortalId;
			}
			set
			{
				this.mPortalId = value; 
			}
		}		

		public string LookFor
		{
			get
			{
				return this.mLookFor;
			}
			set
			{
				this.mLookFor = value; 
			}
		}		

		public string SendTo
		{
			get
			{
				return this.mSendTo;
			}
			set
			{
				this.mSendTo = value; 
			}
		}		
		#endregion


		#region "Public Properties"
		public string LookForEncoded
		{
			get
			{
				// Needs a live request, because HttpContext.Current is null outside one and
				// reading this property then throws. For example, a LookFor of a<b comes back as
				// a&lt;b.
				return HttpContext.Current.Server.HtmlEncode(this.mLookFor);
			}
			set
			{
				this.mLookFor = value;
			}
		}

		public string SendToEncoded
		{
			get
			{
				return HttpContext.Current.Server.HtmlEncode(this.mSendTo);
			}
			set
			{
				this.mSendTo = value;
			}
		}
		#endregion

		#region "Public Methods"

		/// <summary>
		/// Two rules with the same CDNRuleId are equal even if LookFor or SendTo differ;
		/// GetHashCode uses the same id, so hash-based collections agree with this.
		/// </summary>
		public override bool Equals(object obj)
		{
			//Check for null and compare run-time types.
			if (obj == null || GetType() != obj.GetType()) return false;
			ZalneLix_SEOUP_CDNRulesInfo p = (ZalneLix_SEOUP_CDNRulesInfo)obj;
			return (this.mCDNRuleId.Equals(p.CDNRuleId));
		}              

		public override int GetHashCode()
		{
			return this.mCDNRuleId.GetHashCode();
		}
		#endregion
	}
}
