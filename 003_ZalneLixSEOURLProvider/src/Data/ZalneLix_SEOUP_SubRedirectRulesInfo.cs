/*
 * Carries one sub-redirect rule: its own id, the id of the redirect it belongs to and a URL, each
 * held in a private field behind a plain property. Equality and hashing use SubRuleId only.
 */
using System;
using DotNetNuke;
using DotNetNuke.Entities.Users;

namespace ZalneLix.SEO.URLProvider.Data
{
    /// <summary>
    ///This is the Info class for ZalneLix_SEOUP_SubRedirectRules
    /// </summary>
    public class ZalneLix_SEOUP_SubRedirectRulesInfo 
    {
        // local property declarations
        int mSubRuleId;
        int mRedirectId;
        string mUrl;


        // public property accessor methods
        public int SubRuleId
        {
            get { return this.mSubRuleId; }
            set { this.mSubRuleId = value; }
        }

        public int RedirectId
        {
            get { return this.mRedirectId; }
            set { this.mRedirectId = value; }
        }

        public string Url
        {
            get { return this.mUrl; }
            set { this.mUrl = value; }
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a base one;
        /// two rules with SubRuleId 3 match whatever their Url or RedirectId.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ZalneLix_SEOUP_SubRedirectRulesInfo compareObj = (ZalneLix_SEOUP_SubRedirectRulesInfo)obj;
            return this.mSubRuleId.Equals(compareObj.SubRuleId);
        }

        public override int GetHashCode() 
        {    
            return this.mSubRuleId.GetHashCode();
        }
    }
}
