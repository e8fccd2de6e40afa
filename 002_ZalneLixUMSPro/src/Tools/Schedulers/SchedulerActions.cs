using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Mail;
using DotNetNuke.Services.Scheduling;

namespace ZalneLix.UMS_Pro.Tools.Schedulers
{
    /// <summary>
    /// Scheduled job that runs the stored SQL query of each due "queryAction" schedule and applies
    /// its action to the result, logging each run.
    /// </summary>
    public class SchedulerActions : SchedulerClient
    {
        /// <summary>
        /// Id of the last log row written. Zero means none, and the "Success" update is skipped.
        /// </summary>
        private int scheduleLogId = 0;

        public SchedulerActions(ScheduleHistoryItem objScheduleHistoryItem)
        {
            ScheduleHistoryItem = objScheduleHistoryItem;
        }

        /// <summary>
        /// Entry point called by the scheduler. It mirrors the import job: the outcome is written
        /// to the last log row and to the history item.
        /// </summary>
        public override void DoWork()
        {
            try
            {
                //notification that the event is progressing
                Progressing();
                var scheduleLogRepository = new ScheduleLogRepository();
                var logNote = "Performing Scheduler Actions";
                // since the event log only saves the progressing notes if the job data is saved, need to add a line to save the job data
                ScheduleHistoryItem.AddLogNote(logNote);
                var isExceptionOccurred = false;
                var rLog = trueJob(out isExceptionOccurred, logNote);
                if (isExceptionOccurred)
                {
                    if (scheduleLogId > 0)
                    {
                        var objScheduleLogInfo = scheduleLogRepository.GetItem(scheduleLogId);
                        objScheduleLogInfo.ErrorMessage = "Error: " + rLog;
                        scheduleLogRepository.UpdateItem(objScheduleLogInfo);
                    }
                    ScheduleHistoryItem.Succeeded = false;
                    ScheduleHistoryItem.AddLogNote(rLog);
                }
                else
                {
                    if (scheduleLogId > 0)
                    {
                        var objScheduleLogInfo = scheduleLogRepository.GetItem(scheduleLogId);
                        objScheduleLogInfo.ErrorMessage = "Success";
                        scheduleLogRepository.UpdateItem(objScheduleLogInfo);
                    }

                    ScheduleHistoryItem.Succeeded = true; //required
                    ScheduleHistoryItem.AddLogNote(rLog); //optional
                }
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
                ScheduleHistoryItem.Succeeded = false;
                Errored(ref ex);
            }
        }

        /// <summary>
        /// Runs every due query/action schedule. Exceptions come back as the message with
        /// isExceptionOccurred set.
        /// </summary>
        private string trueJob(out bool isExceptionOccurred, string sLogNote)
        {
            try
            {
                ActionsRepository actionsController = new ActionsRepository();
                ScheduleRepository controller = new ScheduleRepository();
                QueriesRepository queriesController = new QueriesRepository();
                string errors = "";
                var anyActionFailed = false;
                var scheduleLogRepository = new ScheduleLogRepository();

                // Same selection rule as the import job: first the ten-minute window after
                // NextStart, then overdue schedules if none match. Unlike the import job, TaskId
                // is not required.
                List<ScheduleInfo> schedulersList = controller.GetItems().Where(q =>
                    q.IsActive == true && q.Type == "queryAction" && q.NextStart != null &&
                    DateTime.Now.IsBetweenDates(q.NextStart.Value, q.NextStart.Value.AddMinutes(10)) && (q.EndingDate != null? q.EndingDate>=DateTime.Now:true)).ToList();
                if (schedulersList.Count() <= 0)
                {
                    // go over scheduler items that needs to execute
                    schedulersList = controller.GetItems().Where(q =>
                        q.IsActive == true && q.Type == "queryAction" && q.NextStart != null &&
                        q.NextStart <= DateTime.Now && (q.EndingDate != null? q.EndingDate>=DateTime.Now:true)).ToList();
                }

                foreach (var item in schedulersList)
                {
                    // Runs only when this returns true for the schedule, which keeps a schedule
                    // from running twice.
                    var hasBeenReady = Utils.SchedulerNextStartCounter(item.Type, item.ScheduleId);
                    if (hasBeenReady)
                    {
                        var log = new ScheduleLogInfo();
                        scheduleLogId = 0;
                        var actionItem = actionsController.GetItem(item.ActionId);
                        var query = queriesController.GetItem(actionItem.QueryId);
                        // The query result goes straight into the action. The returned text
                        // replaces the log note, so the last schedule processed decides the
                        // history message.
                        sLogNote = Utils.ExecuteAction(Utils.ExecuteSql(query.QueryText), actionItem, out isExceptionOccurred, out errors);
                        // The flag from ExecuteAction is inverted here, so its meaning is the
                        // reverse of this method's flag. A failure of any action marks the run
                        // as failed and its errors are added to the log note.
                        isExceptionOccurred = !isExceptionOccurred;
                        if (isExceptionOccurred)
                        {
                            anyActionFailed = true;
                            sLogNote = sLogNote + " " + errors;
                        }
                        // creating some log report
                        log.CreatedDate = DateTime.Now;
                        log.ScheduleId = item.ScheduleId;
                        log.ActionId = item.ActionId;

                        // The log row is inserted only after the action has run. If the action
                        // throws, no row exists for this schedule, and DoWork reads zero and
                        // skips the row update.
                        scheduleLogRepository.InsertItem(log);
                        scheduleLogId = log.ScheduleLogId;
                    }
                }
                // Reaching here reports failure if any action reported one.
                isExceptionOccurred = anyActionFailed;
                return sLogNote;
            }
            catch (Exception exc)
            {
                isExceptionOccurred = true;
                Exceptions.LogException(exc);
                return exc.Message;
            }
        }
    }
}
