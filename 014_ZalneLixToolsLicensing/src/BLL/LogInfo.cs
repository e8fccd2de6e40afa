/*
 * Carries one log row between the data layer and its callers: a rule id, an installation
 * identifier, a domain, and the date the trial for that pair runs out. Properties are filled
 * either by the four-value constructor or by the CBO mapping, which matches reader columns to
 * these property names.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ZalneLix.Tools.Licensing.BLL
{
    /// <summary>
    /// Summary description for LogInfo
    /// </summary>
    public class LogInfo
    {
        public LogInfo()
        {
            
        }
        

        /// <summary>
        /// LogID stays zero and RuleName stays null until they are set some other way.
        /// </summary>
        public LogInfo(int ruleID, string appGuID, string domainName, DateTime expireDate)
        {
            RuleID = ruleID;
            AppGuID = appGuID;
            DomainName = domainName;
            ExpireDate = expireDate;
        }
        

        #region Private Members

        private string _appGuID;
        private string _domainName;
        private DateTime _expireDate;
        private int _logID;
        private int _ruleID;
        /// <summary>
        /// Neither constructor nor AddLog or UpdateLog uses this field. It holds a value only when
        /// set directly or when mapped from a reader column.
        /// </summary>
        private string _ruleName;

        #endregion

        #region Public Properties

        public string AppGuID {
            get {return _appGuID;}
            set {_appGuID = value;}
        }
        
        public string DomainName {
            get {return _domainName;}
            set {_domainName = value;}
        }
        
        public DateTime ExpireDate {
            get {return _expireDate;}
            set {_expireDate = value;}
        }
        
        public int LogID {
            get {return _logID;}
            set {_logID = value;}
        }
        
        public int RuleID {
            get {return _ruleID;}
            set {_ruleID = value;}
        }
        
        public string RuleName {
            get {return _ruleName;}
            set {_ruleName = value;}
        }
        #endregion

    }
}
