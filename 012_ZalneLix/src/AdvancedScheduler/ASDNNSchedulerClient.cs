/*
 * Runs as a job of the DotNetNuke scheduler. Each call to DoWork loads every stored schedule
 * entry, runs the ones that are enabled and due, and records when each should run next. A due
 * entry names an assembly and a class; the class is created by reflection and its DoWork receives
 * the entry's ObjectParams. After the run, ASConfigController reads the entry's StartingParams to
 * work out the next start, and ASControl saves the result to a freshly reloaded copy of the entry.
 * A failed entry is logged, reported by email when an address is configured and marked in its
 * ErrorMessage, and the run then moves on to the next entry.
 */
using System;
using System.Web;
using System.Net;
using System.Data;
using System.Reflection;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Mail;
using DotNetNuke.Services.Scheduling;

using ZalneLix.QueryManager.Data;
using ZalneLix.QM.Tools;


namespace ZalneLix.AdvancedScheduler
{
	public class ASDNNSchedulerClient : SchedulerClient
	{
		public ASDNNSchedulerClient(ScheduleHistoryItem objScheduleHistoryItem)
		{
			this.ScheduleHistoryItem = objScheduleHistoryItem;
		}

		/// <summary>
		/// Reads the helper module address inside a transaction that is committed on success and
		/// rolled back on failure, then requests that address once and closes the response without
		/// reading it.
		/// </summary>
		public void CallHelperModule()
		{
			string URL;
			IDbConnection connection = null;
			IDbTransaction transaction = null;
			try
			{
				DataProvider  provider = DataProvider.Instance();
				connection = provider.GetConnection();
				connection.Open();
				transaction = connection.BeginTransaction();

				URL = DataProvider.Instance().ZalneLix_AS__GetHelperModuleURL(transaction);

				transaction.Commit();
				connection.Close();
			}
			catch
			{
                if (transaction != null) transaction.Rollback();
                if (connection != null) connection.Close();
				// The exception is rethrown after cleanup, so a failed lookup ends the method
				// before any request is made.
				throw;
			}

			if (URL == null || URL.Length == 0)
			{
				this.ScheduleHistoryItem.AddLogNote("Couldn't get helper URL.<br />");
				return;
			}

			this.ScheduleHistoryItem.AddLogNote("Helper URL: " + URL + "<br />");

			WebRequest req = WebRequest.Create(URL);
			WebResponse resp = req.GetResponse();
			if (resp != null)
			{
				resp.Close();
			}
		}

		public override void DoWork()
		{
			try
			{
				// Tells the scheduler base class that the job is running before any entry is
				// handled.
				base.Progressing();
				this.ScheduleHistoryItem.AddLogNote("Performing AdvancedScheduler actions.<br />");

                DoInternal();

				this.ScheduleHistoryItem.AddLogNote("AdvancedScheduler actions have been completed successfully.<br />");
				this.ScheduleHistoryItem.Succeeded = true;
			}
			catch(Exception ex)
			{
				// Only failures outside the per-entry try in DoInternal reach here, such as
				// loading the list, reading StartingParams or saving an entry; such a failure
				// skips the remaining entries and marks the whole run as failed.
				ScheduleHistoryItem.Succeeded=false;
				Exceptions.LogException(ex);

				this.ScheduleHistoryItem.AddLogNote("AdvancedScheduler actions failed. Error message: <br />" + ex.Message + "<br />");
				this.Errored(ref ex);
			}
		}

		private void DoInternal()
		{
			// One controller serves every entry; SetFromConfigString clears it before each use, so
			// no settings carry over between entries.
			ASConfigController asConfigController = new ASConfigController();

			ASControl ctrl = new ASControl();
			System.Collections.ArrayList arr = ctrl.GetAll();

			foreach (ASInfo info in arr)
			{
				// An entry is due when it is enabled and has a NextStart that is set and not in
				// the future; entries given the null date after their end date are never picked
				// again.
				if (info.Enabled && 
					info.NextStart!=Null.NullDate &&
					info.NextStart<=DateTime.Now)
				{
                    String errMsg = "";
                    bool wasError = false;

					ASTools.Dbg("ASHelper.Page_Load Before Action");
					try
					{
						Assembly assembly = System.Reflection.Assembly.Load(info.ObjectAssemblyName);

						Type objType = assembly.GetType(info.ObjectClassPath);
						// An unknown class is skipped without saving, so no error is stored,
						// NextStart stays the same and the entry is tried again on every run.
						if (objType == null )
						{
							continue;
						}

						// For a class that doesn't implement ASSchedulerClientInterface, the "as"
						// cast yields null, and the resulting exception is handled like any other
						// failed action.
						Object obj = System.Activator.CreateInstance(objType);
						(obj as ASSchedulerClientInterface).DoWork(info.ObjectParams);
						ASTools.Dbg("ASHelper.Page_Load Just After Action");
					}
					catch (Exception ex)
					{
						ASTools.Dbg("ASHelper.Page_Load After Action - Exception Occured: "+ex.Message);
                        wasError = true;
                        errMsg = ex.Message;
						ExceptionLogController xc = new ExceptionLogController();
						xc.AddLog(ex,ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION);
						SendErrorEmail(ex);
					}

					// Uses the StartingParams of the copy read before the action ran, while the
					// save below goes to the reloaded copy.
					asConfigController.SetFromConfigString(info.StartingParams);

					ASInfo newInfo = ctrl.GetItem(info.ScheduleId);// reload the entry with its newest parameters

                    if (!wasError)
                    {
                        // A one-time entry is disabled and its NextStart cleared after its first
                        // successful run; other kinds count from now, so a "D" slot equal to the
                        // current moment is skipped.
                        if (asConfigController.ScheduleKind == "O")
                        {
                            newInfo.NextStart = Null.NullDate;
                            newInfo.Enabled = false;
                        }
                        else
                            newInfo.NextStart = asConfigController.GetNextStart(DateTime.Now);
                        newInfo.ErrorMessage = "";
                    }
                    else
                        newInfo.ErrorMessage = errMsg;

                    // After a failure only ErrorMessage is changed, so NextStart keeps the value
                    // read back from the store and the entry stays due for the next pass.
                    ctrl.Update(newInfo);
				}
			}
		}

		private void SendErrorEmail(Exception ex)
		{
			ASTools.Dbg("ASHelper.SendErrorEmail Start");

			// Nothing is sent unless the EmailForErrorsNotify setting holds a value; the same
			// setting is read again below as the recipient.
			if (!string.IsNullOrEmpty(GlobalSettingsController.GetSettingValue("EmailForErrorsNotify")))
			{
				try
				{
					string exceptionMessage = ex.Message;

					string SMTPServer = Host.SMTPServer;
					ASTools.Dbg("ASHelper.SendErrorEmail SMTPServer: " + SMTPServer);
					string SMTPAuthentication = Host.SMTPAuthentication;
					ASTools.Dbg("ASHelper.SendErrorEmail SMTPAuthentication: " + SMTPAuthentication);
					string SMTPUsername = Host.SMTPUsername;
					ASTools.Dbg("ASHelper.SendErrorEmail SMTPUsername: " + SMTPUsername);
					string SMTPPassword = Host.SMTPPassword;
					ASTools.Dbg("ASHelper.SendErrorEmail SMTPPassword: " + (string.IsNullOrEmpty(SMTPPassword) ? "" : "***"));

					string toAddress = GlobalSettingsController.GetSettingValue("EmailForErrorsNotify");
					ASTools.Dbg("ASHelper.SendErrorEmail toAddress: " + toAddress);
					string ccAddresses = "";
					string bccAddresses = ""; 

					string fromAddress = Host.HostEmail;

					ASTools.Dbg("ASHelper.SendErrorEmail fromAddress: " + fromAddress);

					string emailSubject = "[ZalneLix.AdvancedScheduler] Error occured when performing scheduled action";
					ASTools.Dbg("ASHelper.SendErrorEmail subject: " + emailSubject);
					string emailBody = "Error message: {%EXCEPTION%}";
					emailBody = emailBody.Replace("{%EXCEPTION%}", exceptionMessage);
					ASTools.Dbg("ASHelper.SendErrorEmail emailBody: " + emailBody);


					ASTools.Dbg("ASHelper.SendErrorEmail before SendMail");
					// Sends a plain-text UTF-8 message through the host's SMTP settings, with no
					// cc, bcc or attachment.
					DotNetNuke.Services.Mail.Mail.SendMail(fromAddress,
						toAddress,
						ccAddresses,
						bccAddresses,
						MailPriority.Normal,
						emailSubject,
						MailFormat.Text,
						System.Text.Encoding.UTF8,
						emailBody,
						"",
						SMTPServer,
						SMTPAuthentication,
						SMTPUsername,
						SMTPPassword);

					ASTools.Dbg("ASHelper.SendErrorEmail just after SendMail");
				}
				catch (Exception exc)
				{
					// A failed send is only logged, so a mail problem doesn't stop DoInternal from
					// recording the action's error.
					ASTools.Dbg("ASHelper.SendErrorEmail after SendMail - error occured: " + exc.Message);
					ExceptionLogController xc = new ExceptionLogController();
					xc.AddLog(exc, ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION);
				}
			}
		}
	}
}
