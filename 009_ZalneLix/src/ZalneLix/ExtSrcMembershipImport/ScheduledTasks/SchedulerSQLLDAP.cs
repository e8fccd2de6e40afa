/*
 * A DotNetNuke scheduled task that starts an import by calling a URL. DoWork reports progress and
 * then runs TrueJob. TrueJob reads the schedule item's settings, URL-encodes each one as a query
 * parameter appended to the configured url, and sends a web request whose response is not read.
 * Success is recorded on the history item. An exception, including a failed request, is logged to
 * the event log and passed to Errored.
 */
using System;
using System.Web;
using System.Net;
using System.IO;
using System.Xml.Serialization;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Scheduling;

namespace ZalneLix.ExtSrcMembershipImport.ScheduledTasks
{
    public class SchedulerSQLLDAP : SchedulerClient
    {
        /// <summary>
        /// The scheduler supplies the history item; settings, log notes and the success flag all go
        /// through it.
        /// </summary>
        public SchedulerSQLLDAP(ScheduleHistoryItem objScheduleHistoryItem)
        {
            ScheduleHistoryItem = objScheduleHistoryItem;
        }
        /// <summary>
        /// Builds one query pair with a leading ampersand and the value URL-encoded; e.g., name fn
        /// with value "Ann Lee" gives &amp;fn=Ann+Lee, and a null value gives &amp;fn= with nothing
        /// after the equals sign.
        /// </summary>
        private string addParam(string paramName, string paramValue)
        {
            return "&" + paramName + "=" + HttpUtility.UrlEncode(paramValue);
        }
        private void TrueJob()
        {
            string fn = ScheduleHistoryItem.GetSetting("fn");
            string ln = ScheduleHistoryItem.GetSetting("ln");
            string un = ScheduleHistoryItem.GetSetting("un");
            string pass = ScheduleHistoryItem.GetSetting("pass");
            string email = ScheduleHistoryItem.GetSetting("email");
            string web = ScheduleHistoryItem.GetSetting("web");
            string im = ScheduleHistoryItem.GetSetting("im");
            string street = ScheduleHistoryItem.GetSetting("street");
            string unit = ScheduleHistoryItem.GetSetting("unit");
            string city = ScheduleHistoryItem.GetSetting("city");
            string country = ScheduleHistoryItem.GetSetting("country");
            string reg = ScheduleHistoryItem.GetSetting("reg");
            string zip = ScheduleHistoryItem.GetSetting("zip");
            string phone = ScheduleHistoryItem.GetSetting("phone");
            string cell = ScheduleHistoryItem.GetSetting("cell");
            string fax = ScheduleHistoryItem.GetSetting("fax");
            string loc = ScheduleHistoryItem.GetSetting("loc");
            string time = ScheduleHistoryItem.GetSetting("time");
            string notif = ScheduleHistoryItem.GetSetting("notif");
            string path = ScheduleHistoryItem.GetSetting("path");
            string cs = ScheduleHistoryItem.GetSetting("cs");
            string sql = ScheduleHistoryItem.GetSetting("sql");
            string dbType = ScheduleHistoryItem.GetSetting("dbType");
            string portalId = ScheduleHistoryItem.GetSetting("portalId");
            string randomPass = ScheduleHistoryItem.GetSetting("randomPass");
            string roles = ScheduleHistoryItem.GetSetting("roles");            
            // Base address that the parameters are appended to; since every pair starts with an
            // ampersand, it should already contain a question mark for the pairs to be read as a
            // query string.
            string url = ScheduleHistoryItem.GetSetting("url");
            string auth = ScheduleHistoryItem.GetSetting("auth");
            string dpl = ScheduleHistoryItem.GetSetting("dpl");
            string psfx = ScheduleHistoryItem.GetSetting("psfx");

            try
            {
                string param = addParam("fn", fn) + addParam("ln", ln) + addParam("un", un) + addParam("pass", pass) +
                    addParam("email", email);
                param += addParam("web", web) + addParam("im", im) + addParam("street", street) + addParam("unit", unit);
                param += addParam("city", city) + addParam("country", country) + addParam("reg", reg) + addParam("zip", zip);
                param += addParam("phone", phone) + addParam("cell", cell) + addParam("fax", fax) + addParam("loc", loc);
                // Several query names differ from the setting keys: portalId is sent as pid, notif
                // as ntf and randomPass as rndpass.
                param += addParam("time", time) + addParam("path", path) + addParam("cs", cs) + addParam("sql", sql) + addParam("dbType", dbType) + addParam("pid", portalId) +
                    addParam("ntf", notif) + addParam("rndpass", randomPass);
                param += addParam("roles", roles) + addParam("auth", auth) + addParam("dpl", dpl) + addParam("psfx", psfx);
                url = url + param;
                WebRequest request = WebRequest.Create(url);
                // Blocks until the server answers; for HTTP, an error status throws WebException,
                // which DoWork records as a failed run.
                request.GetResponse();
            }
            catch (Exception)
            {
                // Rethrows unchanged, so DoWork's handler logs the original exception and stack.
                throw;
            }
        }

        /// <summary>
        /// Called by the scheduler; the history item is marked succeeded only if TrueJob returns
        /// without throwing.
        /// </summary>
        public override void DoWork()
        {
            try
            {
                // notification that the event is progressing
                Progressing();

                ScheduleHistoryItem.AddLogNote("Performing SQLLDAP scheduled import");

                // call routine to export/import data
                TrueJob();

                //update succeeded
                ScheduleHistoryItem.Succeeded = true; //REQUIRED

                //log a note that the event is complete
                ScheduleHistoryItem.AddLogNote("SQLLDAP scheduled import has been completed successfully");

            }
            catch (Exception exc) //REQUIRED
            {
                //update failed
                DotNetNuke.Services.Log.EventLog.ExceptionLogController objExceptionLog = new DotNetNuke.Services.Log.EventLog.ExceptionLogController();
                // Logged as a general exception before Errored is called with the same exception
                // to mark the run failed.
                objExceptionLog.AddLog(exc, ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION);
                //update failed
                Errored(ref exc);
            }
        }
    }
}
