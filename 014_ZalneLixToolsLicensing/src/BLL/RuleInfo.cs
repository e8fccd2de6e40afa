/*
 * Holds one trial rule: its id, a name, a generated identifier that clients send to look it up,
 * and a duration string whose last character picks the unit.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ZalneLix.Tools.Licensing.BLL
{
	/// <summary>
	/// Summary description for RuleInfo
	/// </summary>
	public class RuleInfo
	{
		public RuleInfo()
		{
			
		}
		
        

		public RuleInfo(string ruleName, string guID, string expireTime)
		{
			RuleName = ruleName;
			GuID = guID;
			ExpireTime = expireTime;
		}
		

		#region Private Members

		/// <summary>
		/// Stored as a count followed by one unit letter (h, d, m or i), e.g. "3m".
		/// CheckerListener.CalculateDate and the admin page both split it at the last character.
		/// </summary>
		private string _expireTime;
		private string _guID;
		private int _ruleID;
		private string _ruleName;

		#endregion

		#region Public Properties

		public string ExpireTime {
			get {return _expireTime;}
			set {_expireTime = value;}
		}
		
		public string GuID {
			get {return _guID;}
			set {_guID = value;}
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
