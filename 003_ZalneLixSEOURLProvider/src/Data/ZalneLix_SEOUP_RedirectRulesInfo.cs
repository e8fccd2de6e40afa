/*
 * Holds one redirect rule as settable properties, each backed by a private field that defaults to
 * zero, false or null. The controller fills instances from data readers through CBO and sends the
 * properties back when adding or updating a rule. Equality and hashing depend on RedirectId alone.
 */
namespace ZalneLix.SEO.URLProvider.Data
{
	/// <summary>
	/// The Info class for ZalneLix_SEOUP_RedirectRules
	/// </summary>
	public class ZalneLix_SEOUP_RedirectRulesInfo
	{
		#region Max Property

		/// <summary>
		/// Stays 0 until set; Update sends it to pick the row, while Add leaves it out.
		/// </summary>
		int _mRedirectId = 0;

		#endregion 

		#region Private Members

        int _mPortalId = 0;
        int _mTabId = 0;
        int _mHttpStatus = 0;
        bool _mActive = false;
        string _mUrl = null;
        bool _mAuto = false;
        bool _mManual = false;
        bool _mIsDeleted = false;
        bool _mHidden = false;
        bool _mDisabled = false;
        int _mDomainId = 0;
        string _mDomainAlias = null;
        
        #endregion

		#region Public Properties

		public int RedirectId
		{
            get { return _mRedirectId; }
            set { _mRedirectId = value; }
		}
		
		public int PortalId
		{
			get { return _mPortalId; }
			set { _mPortalId = value; }
		}
		
		public int TabId
		{
            get { return _mTabId; }
            set { _mTabId = value; }
		}

        public int HttpStatus
        {
            get { return _mHttpStatus; }
            set { _mHttpStatus = value; }
        }

        public bool Active
        {
            get { return _mActive; }
            set { _mActive = value; }
        }

        public string Url
        {
            get { return _mUrl; }
            set { _mUrl = value; }
        }
        
        public bool Auto
        {
            get { return _mAuto; }
            set { _mAuto = value; }
        }

		public bool Manual
		{
            get { return _mManual; }
            set { _mManual = value; }
		}

        public bool IsDeleted
		{
            get { return _mIsDeleted; }
            set { _mIsDeleted = value; }
		}
		
		public bool Hidden
		{
            get { return _mHidden; }
            set { _mHidden = value; }
		}

        public bool Disabled
        {
            get { return _mDisabled; }
            set { _mDisabled = value; }
        }

        public int DomainId
        {
            get { return _mDomainId; }
            set { _mDomainId = value; }
        }

        /// <summary>
        /// Add and Update do not send this value to the data provider; they send DomainId instead.
        /// </summary>
        public string DomainAlias
        {
            get { return _mDomainAlias; }
            set { _mDomainAlias = value; }
        }

		#endregion
		
        /// <summary>
        /// Two rules with RedirectId 7 but different Url values are equal, and so are two new
        /// instances still at 0. The GetType check makes a subclass instance unequal to a base
        /// instance with the same id.
        /// </summary>
        public override bool Equals(object obj) 
		{
			//Check for null and compare run-time types. 
			if (obj == null || GetType() != obj.GetType()) return false;
			ZalneLix_SEOUP_RedirectRulesInfo p = (ZalneLix_SEOUP_RedirectRulesInfo)obj;
			return (RedirectId == p.RedirectId);
		}
		
		/// <summary>
		/// Uses the same field that Equals compares, so equal rules give equal hash codes.
		/// </summary>
		public override int GetHashCode() 
		{
			return _mRedirectId.GetHashCode();
		}
	}

}
