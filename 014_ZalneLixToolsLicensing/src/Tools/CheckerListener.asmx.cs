/*
 * Answers trial checks over SOAP. Given a rule identifier, an installation identifier and a
 * domain, it finds the rule, finds or creates the log for that rule and installation, and returns
 * the time left as a TimeSpan string. The first call for a pair fixes the expiry by adding the
 * rule's duration to the current time. Later calls read the stored date, so the trial clock starts
 * at first contact.
 */
using System;
using System.Web;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;

using System.Web.Configuration;
using System.Security.Cryptography;

namespace ZalneLix.Tools.Licensing.Tools
{
    /// <summary>
    /// Summary description for CheckerListener
    /// </summary>
    [WebService(Namespace = "CheckerListener")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    public class CheckerListener : System.Web.Services.WebService
    {
        public CheckerListener()
        {
        }


	    [WebMethod]
        public string CheckTrial(string moduleGuid, string dnnGuid, string domain){
            var check = new TrialChecker();

            var rulesController = new BLL.RulesController();
            var logsController = new BLL.LogController();

            // This zero is the answer when the rule is unknown, so the caller reads "00:00:00" as
            // no time left.
            var time = new TimeSpan(0, 0, 0);

            var rule = rulesController.GetRuleByGuid(moduleGuid);

            if (rule == null){
                check.IsExpired = true;
                return time.ToString();
            }

            var log = logsController.GetLogByAppGuID(rule.RuleID, dnnGuid);

            if (log == null){
                var tmp = new BLL.LogInfo();
                tmp.RuleID = rule.RuleID;
                tmp.DomainName = domain;
                tmp.AppGuID = dnnGuid;
                tmp.ExpireDate = CalculateDate(rule.ExpireTime);

                log = tmp;

                // The returned id is ignored, because the in-memory object already holds
                // everything used below.
                logsController.AddLog(log);
            }

            // The checker's ExpireTime starts at zero and is set only when time remains. An
            // expired log therefore returns "00:00:00" rather than a negative span.
            check.IsExpired = log.ExpireDate < DateTime.Now;

            if (!check.IsExpired)
                check.ExpireTime = log.ExpireDate.Subtract(DateTime.Now);

            return check.ExpireTime.ToString();
	    }

	    /// <summary>
	    /// Splits the duration at its last character: "14d" gives unit "d" and count 14, so the
	    /// result is now plus 14 days. "h", "m" and "i" add hours, months and years. An unknown
	    /// unit returns now, which counts as expired at once. A non-numeric count makes int.Parse
	    /// throw, and an empty string throws in Substring before that.
	    /// </summary>
	    private static DateTime CalculateDate(string data){
            DateTime date = DateTime.Now;
            var val = data.Substring(data.Length-1,1);
            var cnt = int.Parse(data.Substring(0,data.Length-1));

            switch (val)
            {
                case "h":
                    return date.AddHours(cnt);
                case "d":
                    return date.AddDays(cnt);
                case "m":
                    return date.AddMonths(cnt);
                case "i":
                    return date.AddYears(cnt);
                default:
                    return date;
            }
        }
    }
}
