/*
 * Plain data holder for one free URL rule, filled by the rules controller through CBO property
 * mapping, so property names must match the columns the provider returns. Equality and hashing
 * rest on CatRuleId alone.
 */
using System;
using System.Xml.Serialization;
using DotNetNuke;

namespace ZalneLix.Norderel.SEOUP.Plugin.Data
{

	public class ZalneLix_Norderel_FreeUrlRulesInfo 
	{

		#region Private Members

			/// <summary>
			/// Backing fields stay zero or null until CBO mapping or a caller sets the matching
			/// property.
			/// </summary>
			private int _mCatRuleId;
			private string _mUrl;
			private string _mUrlRewrite;
			private int _mTabId;
			private int _mHttpStatus;
            private int _mProductId;
            private int _mCategoryId;
            private string _mLocale;
		#endregion

		#region Public Properties


		public int CatRuleId
        {
			get
            {
				return this._mCatRuleId;
			}
			set
            {
				this._mCatRuleId = value;
			}
		}

		public string Url
        {
			get
            {
				return this._mUrl;
			}
			set
            {
				this._mUrl = value;
			}
		}

		public string UrlRewrite
        {
			get
            {
				return this._mUrlRewrite;
			}
			set
            {
				this._mUrlRewrite = value;
			}
		}

		public int TabId
        {
			get
            {
				return this._mTabId;
			}
			set
            {
				this._mTabId = value;
			}
		}

		public int HttpStatus
        {
			get
            {
				return this._mHttpStatus;
			}
			set
            {
				this._mHttpStatus = value;
			}
		}

        public int ProductId
        {
            get
            {
                return this._mProductId;
            }
            set
            {
                this._mProductId = value;
            }
        }
        
        public int CategoryId
        {
            get
            {
                return this._mCategoryId;
            }
            set
            {
                this._mCategoryId = value;
            }
        }

        public string Locale
        {
            get
            {
                return this._mLocale;
            }
            set
            {
                this._mLocale = value;
            }
        }
		#endregion


        /// <summary>
        /// Two rules are equal when their CatRuleId matches, whatever their URLs or other fields. A
        /// subclass instance never equals a base instance, because the exact runtime types must
        /// match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) 
                return false;

            var objZalneLix_Norderel_FreeUrlRulesInfo = (ZalneLix_Norderel_FreeUrlRulesInfo)obj;
            return (_mCatRuleId.Equals(objZalneLix_Norderel_FreeUrlRulesInfo.CatRuleId));
        }

        /// <summary>
        /// Hashing matches Equals by using only CatRuleId. Changing CatRuleId on an object already
        /// stored in a hash-based collection would make it unfindable there.
        /// </summary>
        public override int GetHashCode()
        {
            return (_mCatRuleId.GetHashCode());
        }

	}
}
