/*
 * Tests the trial licensing module. Rules carry an expiry made of a number and a unit letter, and
 * the CheckerListener web service tells an installation how much of a rule's trial is left,
 * keeping one log row per rule and installation. The tests go through the hosted site over HTTP,
 * through the main screen's post-backs, a hand-built SOAP request and the TrialChecker that
 * products use inside the web application. Others call the listener and controllers directly. The
 * remaining time comes back as TimeSpan text, "00:00:00" for an unknown rule or an expired log.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using ZalneLix.Tests;
using ZalneLix.Tools.Licensing.BLL;
using ZalneLix.Tools.Licensing.Tools;

namespace ZalneLix.Tools.Licensing.Tests
{
    public class LicensingTests : IClassFixture<HostSite>
    {
        private readonly HostSite _site;

        public LicensingTests(HostSite site)
        {
            _site = site;
        }

        private static RuleInfo NewRule(string expireTime)
        {
            // A fresh Guid keeps each test's rule apart from others. AddRule returns the new id,
            // which is written back onto the rule.
            RuleInfo rule = new RuleInfo("Rule " + expireTime, Guid.NewGuid().ToString(), expireTime);
            rule.RuleID = new RulesController().AddRule(rule);
            return rule;
        }

        private string CheckTrialOverSoap(HttpClient client, string moduleGuid, string installation)
        {
            // A SOAP 1.1 envelope for CheckTrial in the CheckerListener namespace. The SOAPAction
            // header value must itself be quoted.
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                "<CheckTrial xmlns=\"CheckerListener\"><moduleGuid>" + moduleGuid + "</moduleGuid><dnnGuid>" + installation + "</dnnGuid><domain>example.test</domain></CheckTrial>" +
                "</soap:Body></soap:Envelope>";
            StringContent content = new StringContent(envelope, Encoding.UTF8, "text/xml");
            content.Headers.Add("SOAPAction", "\"CheckerListener/CheckTrial\"");
            HttpResponseMessage response = client.PostAsync("DesktopModules/ZalneLix_AES/Tools/CheckerListener.asmx", content).Result;
            string body = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, body);
            // Returns the CheckTrialResult text, or an empty string if the element is missing.
            return Regex.Match(body, "<CheckTrialResult>([^<]*)</CheckTrialResult>").Groups[1].Value;
        }

        [Fact]
        public void RuleIsAddedEditedAndListedThroughTheMainScreen()
        {
            HttpClient client = _site.Serve();
            string home = client.GetStringAsync("Default.aspx").Result;
            // Finds the licensing page's link on the home page, then reads the control prefix that
            // all of the module's field names carry.
            string url = Regex.Match(home, "href=\"(Default.aspx\\?tabid=\\d+)\">ZalneLix Trial Licensing").Groups[1].Value;
            string page = client.GetStringAsync(url).Result;
            string ctr = Regex.Match(page, "id=\"(ctr\\d+)__lnkAddRule\"").Groups[1].Value;

            page = WebForm.PostBack(client, url, page, ctr + "$_lnkAddRule");
            page = WebForm.PostBack(client, url, page, ctr + "$_lnkSave", ctr + "$_txbRuleName", "Screen rule", ctr + "$_txbTime", "14", ctr + "$_ddlTimeType", "d");
            Assert.Contains("<td>Screen rule</td>", page);
            Assert.Contains("<td>14d</td>", page);

            // Finds the edit link of the row that starts with "Screen rule". Singleline lets .*?
            // run across lines, and &#39; is the HTML-encoded quote around the event target.
            string edit = Regex.Match(page, "<td>Screen rule</td>.*?__doPostBack\\(&#39;(" + ctr + "\\$_grdRules\\$ctl\\d+\\$_lnkEdit)&#39;", RegexOptions.Singleline).Groups[1].Value;
            page = WebForm.PostBack(client, url, page, edit);
            Assert.Contains("value=\"Screen rule\"", page);
            // Saving 3 "h" over the rule must replace the 14d cell rather than add a row.
            page = WebForm.PostBack(client, url, page, ctr + "$_lnkSave", ctr + "$_txbRuleName", "Screen rule", ctr + "$_txbTime", "3", ctr + "$_ddlTimeType", "h");
            Assert.Contains("<td>3h</td>", page);
            Assert.DoesNotContain("<td>14d</td>", page);
        }

        [Fact]
        public void CheckerListenerAnswersATrialCheckOverSoap()
        {
            HttpClient client = _site.Serve();
            RuleInfo rule = NewRule("2d");

            TimeSpan first = TimeSpan.Parse(CheckTrialOverSoap(client, rule.GuID, "installation-a"));
            // The result must be at most two days and at least two days less a minute, to allow
            // for the time that passes before the answer.
            Assert.InRange(first, TimeSpan.FromDays(2) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(2));
            TimeSpan again = TimeSpan.Parse(CheckTrialOverSoap(client, rule.GuID, "installation-a"));
            // A second check by the same installation must not restart the trial, and must keep a
            // single log row for it.
            Assert.True(again <= first);
            Assert.Single(new LogController().GetLogs().ToArray(), l => ((LogInfo)l).AppGuID == "installation-a");

            // An unknown rule guid gets no time.
            Assert.Equal("00:00:00", CheckTrialOverSoap(client, Guid.NewGuid().ToString(), "installation-a"));
        }

        /// <summary>A product's trial check (TrialChecker asks the CheckerListenerUrl of web.config), in the web application.</summary>
        [Serializable]
        private class ProductCheck
        {
            private readonly string _moduleGuid;

            public ProductCheck(string moduleGuid)
            {
                _moduleGuid = moduleGuid;
            }

            public object Run()
            {
                TrialChecker checker = new TrialChecker();
                // Returns Check's result together with the ExpireTime the checker holds after the
                // call.
                return new object[] { checker.Check(_moduleGuid, "example.test"), checker.ExpireTime };
            }
        }

        [Fact]
        public void ProductsTrialCheckerGetsTheRulesTimeLeftFromTheListener()
        {
            _site.Serve();
            RuleInfo rule = NewRule("3d");
            object[] known = (object[])_site.RunInWebApp(new ProductCheck(rule.GuID).Run);
            // Check returns false for a known rule with time left and true for an unknown guid,
            // and the known rule gains one log row.
            Assert.False((bool)known[0]);
            Assert.InRange((TimeSpan)known[1], TimeSpan.FromDays(3) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(3));
            Assert.Single(new LogController().GetLogs().ToArray(), l => ((LogInfo)l).RuleID == rule.RuleID);
            Assert.True((bool)((object[])_site.RunInWebApp(new ProductCheck(Guid.NewGuid().ToString()).Run))[0]);
        }

        [Fact]
        public void TrialTimeFollowsTheRuleUnitAndEndsAtExpiry()
        {
            CheckerListener listener = new CheckerListener();
            DateTime now = DateTime.Now;
            // Called directly, without HTTP. "h" counts hours, "m" counts a calendar month from
            // now and "i" counts a calendar year. The month's range is taken from now, so its
            // length follows the current month, from 28 to 31 days.
            Assert.InRange(TimeSpan.Parse(listener.CheckTrial(NewRule("5h").GuID, "unit", "d")).TotalHours, 4.9, 5);
            Assert.InRange(TimeSpan.Parse(listener.CheckTrial(NewRule("1m").GuID, "unit", "d")), now.AddMonths(1) - now.AddMinutes(1), now.AddMonths(1) - now);
            Assert.InRange(TimeSpan.Parse(listener.CheckTrial(NewRule("1i").GuID, "unit", "d")), now.AddYears(1) - now.AddMinutes(1), now.AddYears(1) - now);

            RuleInfo rule = NewRule("1d");
            listener.CheckTrial(rule.GuID, "expired", "d");
            LogController logs = new LogController();
            // Moving the log's expiry a minute into the past makes the next check for that
            // installation return no time.
            LogInfo log = logs.GetLogByAppGuID(rule.RuleID, "expired");
            log.ExpireDate = DateTime.Now.AddMinutes(-1);
            logs.UpdateLog(log);
            Assert.Equal("00:00:00", listener.CheckTrial(rule.GuID, "expired", "d"));
        }

        [Fact]
        public void DeletedRuleTakesItsLogAlong()
        {
            RulesController rules = new RulesController();
            RuleInfo rule = NewRule("1d");
            new CheckerListener().CheckTrial(rule.GuID, "deleted", "example.test");
            LogController logs = new LogController();
            Assert.Equal(rule.RuleName, logs.GetLogByAppGuID(rule.RuleID, "deleted").RuleName);

            // Deleting the rule must remove both the rule and the log row that the check created
            // for it.
            rules.DeleteRule(rule.RuleID);

            Assert.Null(rules.GetRuleByGuid(rule.GuID));
            Assert.Null(logs.GetLogByAppGuID(rule.RuleID, "deleted"));
        }
    }
}
