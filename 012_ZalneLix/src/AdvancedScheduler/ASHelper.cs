/*
 * Runs due scheduled actions whenever this control loads on a page. Page_Load reads every schedule
 * through ASControl, and for each enabled one whose NextStart has passed, it loads the named
 * assembly, creates the named class by reflection and calls DoWork with the item's ObjectParams.
 * It then re-reads the record and, from StartingParams, either stores a new NextStart or disables
 * a one-time item. On failure it logs the exception, emails the address in the module setting
 * EmailForErrorsNotify and records the message. A static lock lets only one such pass run at a
 * time.
 */
using System;
using System.Data;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Search;
using System.Collections;
using DotNetNuke.Security;
using System.Reflection;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Mail;
using System.Text;
using DotNetNuke.Services.Localization;

namespace ZalneLix.AdvancedScheduler
{
	/// <summary>
	/// This is the hideen module that knows which and when actions to run
	/// </summary>
	public abstract class ASHelper : PortalModuleBase, IActionable, IPortable, ISearchable
	{
		/// <summary>
		/// Static, so all instances in the application domain share it and whole scheduler passes
		/// never overlap.
		/// </summary>
		private static readonly object ScheduleLock = new object();

		#region Event Handlers

		/// <summary>
		/// OnInit runs when the control is initialized and sets up the event handler code
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			// 这个控件通过'ASP.net Web窗体设计器'控件被设计   
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			try
			{
				ASTools.Dbg("ASHelper.Page_Load Start");
				// Captured before any action runs and restored in the finally block, so a change
				// an action makes does not outlive this pass.
				string appName = Globals.GetApplicationName(PortalId);
				lock (ScheduleLock)
				try
				{
					ASConfigController objASConfigController = new ASConfigController();
					ASControl objASControl = new ASControl();
					// Read inside the lock, so each pass sees the NextStart values written by the
					// pass before it.
					ArrayList objASCollaction = objASControl.GetAll();
					foreach (ASInfo objASInfo in objASCollaction)
					{
						// Due means enabled, with a real NextStart that is now or earlier;
						// Null.NullDate marks an item with nothing planned.
						if (objASInfo.Enabled && objASInfo.NextStart != DotNetNuke.Common.Utilities.Null.NullDate && objASInfo.NextStart <= DateTime.Now)
						{
							string errorMessage = "";
							bool isErrorExist = false;
							ASTools.Dbg("ASHelper.Page_Load Before Action");
							try
							{
								Assembly asm = Assembly.Load(objASInfo.ObjectAssemblyName);
								Type type = asm.GetType(objASInfo.ObjectClassPath);
								// A class missing from the assembly skips the item without any
								// update, so it is checked again on the next load.
								if (type == null) continue;
								object objActionObject = Activator.CreateInstance(type);
								(objActionObject as ASSchedulerClientInterface).DoWork(objASInfo.ObjectParams);
								ASTools.Dbg("ASHelper.Page_Load Just After Action");
							}
							catch (Exception ex)
							{
								ASTools.Dbg("ASHelper.Page_Load After Action - Exception Occured: " + ex.Message);
								isErrorExist = true;
								errorMessage = ex.Message;
								ExceptionLogController objEventLogController = new ExceptionLogController();
								objEventLogController.AddLog(ex, ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION);
								SendErrorEmail(ex);
							}
							objASConfigController.SetFromConfigString(objASInfo.StartingParams);
							// Re-read by ScheduleId so that the update starts from the stored
							// record rather than the copy loaded before the action ran.
							ASInfo objASInfoUpdate = objASControl.GetItem(objASInfo.ScheduleId);
							if (!isErrorExist)
							{
								if (objASConfigController.ScheduleKind == "O")
								{
									objASInfoUpdate.NextStart = DotNetNuke.Common.Utilities.Null.NullDate;
									objASInfoUpdate.Enabled = false;
								}
								else
								{
									// Repeating kinds get their next start computed from the
									// current time.
									objASInfoUpdate.NextStart = objASConfigController.GetNextStart(DateTime.Now);
								}
								objASInfoUpdate.ErrorMessage = "";
							}
							else
							{
								// On failure NextStart stays as stored, so the item remains due
								// and runs again on the next page load.
								objASInfoUpdate.ErrorMessage = errorMessage;
							}
							objASControl.Update(objASInfoUpdate);
						}
					}
				}
				finally
				{
					Globals.SetApplicationName(appName);
				}
			}
			catch (Exception ex)
			{
				//Module failed to load
				Exceptions.ProcessModuleLoadException(this, ex);
			}
		}

		#endregion

		/// <summary>
		/// Sends a plain-text UTF-8 notice through the host SMTP settings, using the localized
		/// EmailSubject and EmailBody strings with {%EXCEPTION%} in the body replaced by the
		/// exception message. Settings come from the ZalneLix.AdvancedScheduler module of this
		/// portal, and nothing is sent when EmailForErrorsNotify is empty. A failure while sending
		/// is only logged, so it does not hide the original error.
		/// </summary>
		private void SendErrorEmail(Exception ex)
		{
			ASTools.Dbg("ASHelper.SendErrorEmail Start");
			ASTools.Dbg("ASHelper.SendErrorEmail LocalResourceFile: " + LocalResourceFile);
			ModuleController objModules = new ModuleController();
			DotNetNuke.Entities.Modules.ModuleInfo objModule = objModules.GetModuleByDefinition(PortalId, "ZalneLix.AdvancedScheduler");
			Hashtable settings = objModules.GetModuleSettings(objModule.ModuleID);
			if (!string.IsNullOrEmpty((string)settings["EmailForErrorsNotify"]))
			{
				try
				{
					string exceptionMessage = ex.Message;
					string smtpServer = Host.SMTPServer;
					ASTools.Dbg("ASHelper.SendErrorEmail SMTPServer: " + smtpServer);
					string smtpAuthentication = Host.SMTPAuthentication;
					ASTools.Dbg("ASHelper.SendErrorEmail SMTPAuthentication: " + smtpAuthentication);
					string smtpUsername = Host.SMTPUsername;
					ASTools.Dbg("ASHelper.SendErrorEmail SMTPUsername: " + smtpUsername);
					string smtpPassword = Host.SMTPPassword;
					// Only whether a password exists is written to the debug log.
					ASTools.Dbg("ASHelper.SendErrorEmail SMTPPassword: " + (string.IsNullOrEmpty(smtpPassword) ? "(empty)" : "(set)"));
					string toAddress = (string)settings["EmailForErrorsNotify"];
					ASTools.Dbg("ASHelper.SendErrorEmail toAddress: " + toAddress);
					string mailCC = "";
					string mailBCC = "";
					string fromAddress = Host.HostEmail;
					ASTools.Dbg("ASHelper.SendErrorEmail fromAddress: " + fromAddress);
					string subject = Localization.GetString("EmailSubject", LocalResourceFile);
					ASTools.Dbg("ASHelper.SendErrorEmail subject: " + subject);
					string emailBody = Localization.GetString("EmailBody", LocalResourceFile).Replace("{%EXCEPTION%}", exceptionMessage);
					ASTools.Dbg("ASHelper.SendErrorEmail emailBody: " + emailBody);
					ASTools.Dbg("ASHelper.SendErrorEmail before SendMail");
					DotNetNuke.Services.Mail.Mail.SendMail(fromAddress, toAddress, mailCC, mailBCC, MailPriority.Normal, subject, MailFormat.Text, Encoding.UTF8, emailBody, "", smtpServer, smtpAuthentication, smtpUsername, smtpPassword);
					ASTools.Dbg("ASHelper.SendErrorEmail just after SendMail");
				}
				catch (Exception exEmail)
				{
					ASTools.Dbg("ASHelper.SendErrorEmail after SendMail - error occured: " + exEmail.Message);
					ExceptionLogController objEventLogController = new ExceptionLogController();
					objEventLogController.AddLog(exEmail, ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION);
				}
			}
		}

		#region Optional Interfaces

		/// <summary>
		/// The module offers no menu actions.
		/// </summary>
		public ModuleActionCollection ModuleActions
		{
			get
			{
				return new ModuleActionCollection();
			}
		}

		public string ExportModule(int ModuleID)
		{
			return null;
		}

		public void ImportModule(int ModuleID, string Content, string Version, int UserID)
		{
		}

		public SearchItemInfoCollection GetSearchItems(DotNetNuke.Entities.Modules.ModuleInfo ModInfo)
		{
			return null;
		}
		#endregion
	}
}
