/*
 * Runs as a DotNetNuke scheduled task that deletes all free URL rules, runs the txtSearch delete
 * procedure, regenerates rules for all products and touches the site configuration. Success or the
 * exception is recorded on the schedule history item.
 */
using System;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Search;

using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.Norderel.SEOUP.Plugin
{
    public class SchedulerDelete : SchedulerClient
    {
        public SchedulerDelete(ScheduleHistoryItem objScheduleHistoryItem)
        {
            this.ScheduleHistoryItem = objScheduleHistoryItem;
        }

        public override void DoWork()
        {
            try
            {
                //notification that the event is progressing
                this.Progressing(); //OPTIONAL

                string strMessage = "Performing ZalneLix.Norderel.Plugin scheduled delete rules";

                //modify this method to add to the Scheduler log the process that is running.
                ScheduleHistoryItem.AddLogNote(strMessage);

                //task job is called here
                trueJob();

                // Reached only after trueJob returns without throwing, so a failed run is never
                // marked succeeded and is reported through Errored instead.
                ScheduleHistoryItem.Succeeded = true; //REQUIRED

                ScheduleHistoryItem.AddLogNote("ZalneLix.Norderel.Plugin scheduled delete rules " +
                    "has been completed successfully"); //OPTIONAL
            }
            catch (Exception exc)
            {
                ExceptionLogController objExceptionLog = new ExceptionLogController();
                objExceptionLog.AddLog(exc, ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION);
                Errored(ref exc);
            }
        }

        private void trueJob()
        {
            // Both deletes run before GenerateRulesForAllProducts, so regeneration happens only
            // after the existing rules have been cleared.
            Data.DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesDeleteAll();
            Data.DataProvider.Instance().ZalneLix_Norderel_Delete_txtSearch();
            Utils.PluginUtils.GenerateRulesForAllProducts(true);
            // Config.Touch updates web.config's timestamp, which makes ASP.NET restart the
            // application and drop its in-memory caches.
            Config.Touch();
        }
    }
}
