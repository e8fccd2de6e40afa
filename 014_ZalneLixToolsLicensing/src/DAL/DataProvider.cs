/*
 * Defines the data operations for rules and logs and hands out one shared implementation. The
 * static constructor asks DotNetNuke's Reflection.CreateObject to build the configured "data"
 * provider for this namespace the first time the type is touched. Instance() then returns that
 * same object to every controller.
 */
using System;
using System.Data;
using System.Data.Sql;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;
using System.Web;

namespace ZalneLix.Tools.Licensing.DAL
{
    /// <summary>
    /// Summary description for DataProvider
    /// </summary>
    public abstract class DataProvider {
        #region Private Fields
        
        /// <summary>
        /// Set once by the static constructor and not reassigned in this class, so every caller of
        /// Instance() shares it.
        /// </summary>
        private static DataProvider objProvider = null;
        
        #endregion
    
        #region Shared/Static Methods

        static DataProvider() {
            // If creation throws, the exception surfaces as a TypeInitializationException, and the
            // type stays unusable for the life of the process.
            objProvider = ((DataProvider)(DotNetNuke.Framework.Reflection.CreateObject("data", "ZalneLix.Tools.Licensing.DAL", "")));
        }                
        public static DataProvider Instance() {
            return objProvider;
        }

        #endregion
        #region Abstract methods

        #region Public fuctions        

		#region Rules

		/// <summary>
		/// Returns an int for the new row. The rule id is not an argument.
		/// </summary>
		public abstract int AddRule(string ruleName, string guID, string expireTime);

		public abstract void DeleteRule(int ruleID);

		public abstract IDataReader GetRule(int ruleID);

		public abstract IDataReader GetRuleByGuid(string guID);
		
		public abstract IDataReader GetRules();
		
		public abstract void UpdateRule(int ruleID, string ruleName, string guID, string expireTime);

		#endregion

		#region Logs

		public abstract int AddLog(int ruleID, string appGuID, string domainName, DateTime expireDate);

		public abstract void DeleteLog(int logID);

		public abstract IDataReader GetLog(int logID);

		/// <summary>
		/// Takes the rule as well as the installation identifier, so the lookup is scoped to one
		/// rule.
		/// </summary>
		public abstract IDataReader GetLogByAppGuID(int ruleID, string appGuID);

		public abstract IDataReader GetLogByDomain(int ruleID, string domainName);

		public abstract IDataReader GetLogs();

		public abstract void UpdateLog(int logID, int ruleID, string appGuID, string domainName, DateTime expireDate);

		#endregion

        #endregion

        #endregion
    }
}
