/*
 * Turns log rows into LogInfo objects and back. Each method gets the provider singleton from
 * DataProvider.Instance() and passes the object's fields as separate arguments. Readers returned
 * by the provider are mapped onto LogInfo through DotNetNuke's CBO helpers. The class holds no
 * state, so its calls can come in any order.
 */
using System;
using System.Collections;
using DotNetNuke.Common.Utilities;


namespace ZalneLix.Tools.Licensing.BLL
{
    /// <summary>
    /// Summary description for LogController
    /// </summary>
    public class LogController
    {
        public LogController()
        {
            
        }

        #region Public Methods

        public int AddLog(LogInfo logInfo){
            // Sends RuleID, AppGuID, DomainName and ExpireDate but not LogID. The int returned is
            // whatever the provider's insert call returns.
            return DAL.DataProvider.Instance().AddLog(logInfo.RuleID, logInfo.AppGuID, logInfo.DomainName, logInfo.ExpireDate);
        }

        public void DeleteLog(int logID){
            DAL.DataProvider.Instance().DeleteLog(logID);
        }

        public LogInfo GetLog(int logID){
            Type objType= new LogInfo().GetType();
            return (LogInfo) CBO.FillObject(DAL.DataProvider.Instance().GetLog(logID), objType);
        }

        public LogInfo GetLogByAppGuID(int ruleID, string appGuID){
            Type objType= new LogInfo().GetType();
            // CBO.FillObject maps the reader's first row onto a new LogInfo. The listener checks
            // this result for null to decide whether a log must be created for this rule and
            // installation.
            LogInfo log= (LogInfo) CBO.FillObject(DAL.DataProvider.Instance().GetLogByAppGuID(ruleID, appGuID), objType);
            return log;
        }

        public LogInfo GetLogByDomain(int ruleID, string domainName){
            Type objType= new LogInfo().GetType();
            return (LogInfo) CBO.FillObject(DAL.DataProvider.Instance().GetLogByDomain(ruleID, domainName), objType);
        }

        public ArrayList GetLogs(){
            Type objType= new LogInfo().GetType();
            return CBO.FillCollection(DAL.DataProvider.Instance().GetLogs(), objType);
        }
        
        public void UpdateLog(LogInfo logInfo){
            DAL.DataProvider.Instance().UpdateLog(logInfo.LogID, logInfo.RuleID, logInfo.AppGuID, logInfo.DomainName, logInfo.ExpireDate);
        }

        #endregion
    }
}
