/*
 * Runs a scheduled export as a DNN scheduler job. It reports progress, logs a start note and runs
 * trueJob. It then marks the history item successful, while any exception goes to the exception
 * log and is reported through Errored.
 */
using System;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Log.EventLog;


namespace ZalneLix.UMS.AdvancedScheduler
{
	public partial class ScheduledExport : SchedulerClient
	{
		public ScheduledExport(ScheduleHistoryItem objScheduleHistoryItem)
		{
			ScheduleHistoryItem = objScheduleHistoryItem;
		}

		public override void DoWork()
		{
			try
			{
				//notification that the event is progressing
				Progressing();

				string strmessage = "Performing UIM scheduled eksport";

				ScheduleHistoryItem.AddLogNote(strmessage);

				trueJob();

				// Succeeded is set only when trueJob returns without throwing.
				ScheduleHistoryItem.Succeeded = true;
				ScheduleHistoryItem.AddLogNote("UIM scheduled eksport has been completed successfully");

			}

			catch (Exception exc)
			{
				var objExceptionLog = new ExceptionLogController();
				objExceptionLog.AddLog(exc, ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION);

				// notification that we have errored
				Errored(ref exc);
			}
		}
	}
}
