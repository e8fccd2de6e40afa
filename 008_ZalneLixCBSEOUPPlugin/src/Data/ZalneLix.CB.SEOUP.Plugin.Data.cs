/*
 * Holds one rewrite rule row as CBO fills it from a data reader: a friendly Url, the internal
 * UrlRewrite target, a TabId, and the CatRuleId key.
 */
using System;
using DotNetNuke;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.CB.SEOUP.Plugin.Data
{
    /// <summary>
    /// Custom Business Class
    /// </summary>
    public class ZalneLix_CB_FreeUrlRulesInfo
    {
        #region Private Members
        private int _mCatRuleId;
        private string _mUrl;
        private string _mUrlRewrite;
        private int _mTabId;
        #endregion

        #region Accessors

        public int CatRuleId
        {
            get { return _mCatRuleId; }
            set { _mCatRuleId = value; }
        }
        public string Url
        {
            get { return _mUrl; }
            set { _mUrl = value; }
        }
        public string UrlRewrite
        {
            get { return _mUrlRewrite; }
            set { _mUrlRewrite = value; }
        }

        public int TabId
        {
            get { return _mTabId; }
            set { _mTabId = value; }
        }
        /// <summary>
        /// Two rules are equal when their CatRuleId values match, whatever their Url, UrlRewrite or
        /// TabId; GetHashCode uses the same key, so the two stay consistent in hashed collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            ZalneLix_CB_FreeUrlRulesInfo p = (ZalneLix_CB_FreeUrlRulesInfo)obj;
            return _mCatRuleId.Equals(p.CatRuleId);
        }
        public override int GetHashCode()
        {
            return _mCatRuleId.GetHashCode();
        }
        #endregion
    }
}
