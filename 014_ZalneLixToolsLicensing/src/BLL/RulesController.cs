/*
 * Gives the admin page and the listener typed access to rule rows. Each call forwards to the
 * DataProvider singleton, and returned readers are mapped onto RuleInfo with CBO. It keeps no
 * state of its own.
 */
using System;
using System.Collections;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.Tools.Licensing.BLL
{
	/// <summary>
	/// Summary description for RulesController
	/// </summary>
	public class RulesController
	{
		public RulesController()
		{
			
		}

		#region Public Methods

		public int AddRule(RuleInfo rulesInfo){
			// RuleID is not sent, and the caller fills GuID beforehand. The int returned comes
			// from the provider's scalar result.
			return DAL.DataProvider.Instance().AddRule(rulesInfo.RuleName, rulesInfo.GuID, rulesInfo.ExpireTime);
		}

		public void DeleteRule(int ruleID){
			DAL.DataProvider.Instance().DeleteRule(ruleID);
		}

		public RuleInfo GetRule(int ruleID){
			Type objType= new RuleInfo().GetType();
			return (RuleInfo) CBO.FillObject(DAL.DataProvider.Instance().GetRule(ruleID), objType);
		}
		
		
		public RuleInfo GetRuleByGuid(string guID){
			Type objType= new RuleInfo().GetType();
			// A null result means no rule has this identifier. The listener answers that case with
			// a zero time.
			RuleInfo rules= (RuleInfo) CBO.FillObject(DAL.DataProvider.Instance().GetRuleByGuid(guID), objType);
			return rules;
		}

		public ArrayList GetRules(){
			Type objType= new RuleInfo().GetType();
			return CBO.FillCollection(DAL.DataProvider.Instance().GetRules(), objType);
		}
		
		public void UpdateRule(RuleInfo rulesInfo){
			DAL.DataProvider.Instance().UpdateRule(rulesInfo.RuleID, rulesInfo.RuleName, rulesInfo.GuID, rulesInfo.ExpireTime);
		}

		#endregion
	}
}
