/*
 * Runs a user export as a scheduled job. DoWork reads the schedule id from its parameter string,
 * loads the export settings stored for that schedule and fills an ExportDataInfo. The scheduler
 * thread has no web request, so SchedulerHttpContext builds a simulated HttpContext before
 * anything reads HttpContext.Current. newExport records a pending task row, keeps its info in the
 * HttpContext cache under "ExportTaskInfo" and starts ExportUsersTask, while DoWork polls the
 * task's Running flag until it clears. Afterwards DoWork links the schedule to the new task id
 * and, when an email is set, mails a summary with counts and the zip file's download path.
 */
using System;
using System.Web;
using System.IO;
using System.Web.Hosting;
using System.Threading;
using ZalneLix.UMS.Tools.ImportExport;
using ZalneLix.UMS.BLL;
using ZalneLix.UMS.DAL;
using System.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;

//========================================================================================================
namespace ZalneLix.UMS.AdvancedScheduler
{
    /// <summary>
    /// Entry point for the Advanced Scheduler engine, which calls DoWork with the parameter string
    /// saved for the schedule item.
    /// </summary>
    public class AdvScheduledExport : ASSchedulerClientInterface
    {
        /// <summary>
        /// Export task created in DoWork; newExport checks its Running flag before starting it, and
        /// DoWork polls the same flag to wait for it to finish.
        /// </summary>
        private ExportUsersTask task;


        //========================================================================================================
        /// <summary>
        /// Constructor of the class
        /// </summary>
        public AdvScheduledExport() 
        {

        }

        
        //========================================================================================================
        private void TrueJob(int TaskID)
        {
        }

        //========================================================================================================
        /// <summary>
        /// Called from Advanced Scheduler Custom scheduler engine.
        /// Please see Advanced Scheduler Manual/Help for necessary details. 
        /// </summary>
        /// <param name="parameters">parameter string which is saved using the function SaveScheduleItem</param>
        public void DoWork(string parameters)
        {
            try
            {
                int scheduleId = 0;
                try
                {
                    // The whole parameter string must be the schedule id as an integer, e.g. "42";
                    // any other text fails here and is wrapped with the original exception.
                    scheduleId = int.Parse(parameters);
                }
                catch (Exception ex)
                {
                   throw new ApplicationException("Invalid scheduleId in parameters.",ex);
                }

                ASControl ctrlAS = new ASControl();
                // Schedule item record; its TaskId is overwritten with the new export task id once
                // the export has run.
                ASInfo asInfo = ctrlAS.GetItem(scheduleId);

                //-get settings
                string strExportFormat = getSettingValue(scheduleId, "exExportFormat");
                // getSettingValue returns an empty string for a missing setting, so an absent
                // exExportFormat makes this conversion throw and ends the run; the same holds for
                // exPortalID below.
                int exportFormat = Convert.ToInt32(strExportFormat);
                string strPortalID = getSettingValue(scheduleId, "exPortalID");
                string strPortalName = getSettingValue(scheduleId, "exPortalName");

                string email = null;
                // An empty or missing exEmail means no report is sent at the end.
                email = getSettingValue(scheduleId, "exEmail");
                string directory = getSettingValue(scheduleId, "exDirectory");
                string templateName = getSettingValue(scheduleId, "exTemplateName");

                //-create export data structure
                ExportDataInfo exDataInfo = new ExportDataInfo();
                exDataInfo.PortalID = Convert.ToInt32(strPortalID);
                exDataInfo.DirExport = directory;
                exDataInfo.PortalName = strPortalName;
                // The stored setting is the numeric value of the ImportExportFormat enum.
                exDataInfo.ImpExpFormat = (ImportExportFormat)exportFormat;
                // A fresh identifier is generated on every run.
                exDataInfo.FileGuid = Guid.NewGuid();
                exDataInfo.TemplateName = templateName;
                TrueJob(asInfo.TaskId);

                // Must come before the task is created and before newExport: the task keeps a
                // reference to HttpContext.Current, and newExport reads its request and cache.
                SchedulerHttpContext.setHttpContextWithSimulatedRequest();
                task = new ExportUsersTask();
                task._context = System.Web.HttpContext.Current;
                newExport(exDataInfo);
                
                //-wait for the thread to finish
                while (task.Running)
                {
                    // Blocks the scheduler thread, checking every 3 seconds until the task clears
                    // Running.
                    System.Threading.Thread.Sleep(3000);
                }
                
                //-in the simulated context we cannot update the dnn_UMS_Tasks table, so do it here
                ZalneLix_UMS_TasksInfo taskInfo = System.Web.HttpContext.Current.Cache["ExportTaskInfo"] as ZalneLix_UMS_TasksInfo;
                // The entry is the one newExport stored before starting the task; if it is
                // missing, neither the schedule update nor the report happens.
                if (taskInfo != null)
                {
                    // Links the schedule item to the task row created for this run, e.g. a new
                    // task id 17 replaces whatever TaskId the schedule held before.
                    asInfo.TaskId = taskInfo.TaskId;
                    ctrlAS.Update(asInfo);

                    if (!string.IsNullOrEmpty(email))
                    {
                        // The counts are read from the same ExportDataInfo object that was handed
                        // to the task, after the wait has ended.
                        string reportBody = "Users exported: " + exDataInfo.Results.UsersExported.ToString();
                        reportBody += "\n\r Roles exported: " + exDataInfo.Results.RolesExported.ToString();
                        reportBody += "\n\r User roles exported: " + exDataInfo.Results.UserRolesExported.ToString();
                        reportBody += "\n\r Report format: " + FormatConverter.FormatToString(exDataInfo.ImpExpFormat);

                        #region calcula o portal path

                        DotNetNuke.Entities.Portals.PortalAliasController objpaci = new DotNetNuke.Entities.Portals.PortalAliasController();
                        DotNetNuke.Entities.Portals.PortalAliasInfo objpai = null;
                        DotNetNuke.Entities.Portals.PortalAliasCollection objpai_coll = objpaci.GetPortalAliasByPortalID(exDataInfo.PortalID);
                        
                        // Only the first alias returned by key enumeration is used; the loop
                        // breaks after one item.
                        if (objpai_coll != null && objpai_coll.Count > 0)
                        {
                            foreach (string key in objpai_coll.Keys)
                            {
                                objpai = objpai_coll[key];
                                break;
                            }
                        }

                        // Built with backslashes and then normalized: every backslash becomes a
                        // forward slash, so file name "f" gives a URL ending in
                        // /DesktopModules/ZalneLix.UMS/UI/UserControls/Export/f.zip.
                        string clientPath = "http://" + objpai.HTTPAlias + "\\DesktopModules\\ZalneLix.UMS\\UI\\UserControls\\Export/" + exDataInfo.FileName + ".zip";
                        string clientPath2 = clientPath.Replace("\\","/");
                        
                        #endregion
                        reportBody += "\n\r Exported file: " + clientPath2;
                        SendReport(reportBody, email, "[UIM] Export report");
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrown with the message text only, so the scheduler always receives an
                // ApplicationException.
                throw new ApplicationException(ex.Message);
            }
        }


        //========================================================================================================
        /// <summary>
        /// Get a setting for a specific scheduleId
        /// </summary>
        /// <param name="scheduleId">the schedule id</param>
        /// <param name="settingName">the inputed name for the setting, set by control html, usual prefix sub or ud</param>
        /// <returns></returns>
        private string getSettingValue(int scheduleId, string settingName)
        {
            // Looks up one named setting of a schedule item. When several rows come back, the
            // first row's SettingValue is used. A missing setting yields an empty string.
            IDataReader dr = DataProvider.Instance().ZalneLix_UMS_AS_SchedulesItemSettingsGet(scheduleId, settingName);
            DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dr);
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["SettingValue"].ToString();
            }
            return "";
        }

        
        //========================================================================================================
        /// <summary>
        /// Method to generate the export file
        /// </summary>
        /// <param name="exportInfo">object with export parameters</param>
        private void newExport(ExportDataInfo exportInfo)
        {
            // Does nothing while the task is running, so a repeat call cannot start a second
            // export on the same task object.
            if (!task.Running)
            {
                //-create task info
                ZalneLix_UMS_TasksController taskControl = new ZalneLix_UMS_TasksController();
                ZalneLix_UMS_TasksInfo taskInfo = new ZalneLix_UMS_TasksInfo();
                taskInfo.CreatedBy = UserController.Instance.GetCurrentUserInfo().UserID;
                taskInfo.TaskCreatedDate = System.DateTime.Now;
                taskInfo.StartTime = System.DateTime.Now;
                taskInfo.EndTime = DotNetNuke.Common.Utilities.Null.NullDate;
                // Type "E" and status "P" are the codes stored in this export's row; EndTime is
                // set to the DotNetNuke null date.
                taskInfo.TaskType = "E";
                // Comes from the simulated request created by SchedulerHttpContext.
                taskInfo.UserIP = System.Web.HttpContext.Current.Request.UserHostAddress;
                taskInfo.PortalId = exportInfo.PortalID;
                taskInfo.TaskStatus = "P"; // Aguarda execução
                //-add task to db
                taskInfo.TaskId = taskControl.Add(taskInfo);

                // Set after the insert, so ImportId reaches only the cached copy, not the row that
                // Add wrote.
                taskInfo.ImportId = DotNetNuke.Common.Utilities.Null.NullInteger;

                //-update cache
                System.Web.HttpContext.Current.Cache["ExportTaskInfo"] = taskInfo;

                //-start task
                task.RunTask(exportInfo);
            }
        }

        
        //========================================================================================================
        /// <summary>
        /// Method to send an email with schedule execution report
        /// </summary>
        /// <param name="i_sBody"></param>
        /// <param name="i_sEmail"></param>
        /// <param name="i_sSubject"></param>
        private void SendReport(string i_sBody, string i_sEmail, string i_sSubject)
        {
            // The MailMessage only collects the fields; sending goes through DotNetNuke's mail
            // service, with the host email as sender.
            System.Web.Mail.MailMessage oMsg = new System.Web.Mail.MailMessage();

            oMsg.To = i_sEmail;
            oMsg.From = DotNetNuke.Entities.Host.Host.HostEmail;
            oMsg.Subject = i_sSubject;
            oMsg.Body = i_sBody;

            //send the email
            DotNetNuke.Services.Mail.Mail.SendEmail(oMsg.From, oMsg.To, oMsg.Subject, oMsg.Body);
        }


        //========================================================================================================
        /// <summary>
        /// Class that simulates the http context
        /// </summary>
        public class SchedulerHttpContext
        {

            /// <summary>
            /// Physical application folder, read from the app domain's ".appPath" data and kept for
            /// later calls, because that domain data is cleared after the first read.
            /// </summary>
            private static string appPhysicalDir;      

            //========================================================================================================
            /// <summary>
            /// Method to set the http context to be used in the scheduler task
            /// </summary>
            public static void setHttpContextWithSimulatedRequest()
            {
                // Virtual root passed to SimpleWorkerRequest.
                string physicalPath = "/";
                // On the first call the static is still null, so the value must come from the
                // domain data or the method throws.
                if (appPhysicalDir == null)
                {
                    if (Thread.GetDomain().GetData(".appPath") != null)
                    {
                        appPhysicalDir = Thread.GetDomain().GetData(".appPath").ToString();
                    }
                    else
                    {
                        throw new Exception("Error 1: CRASH!");
                    }
                }
                // A cached empty path gets the same fallback. After the first call the domain data
                // has been cleared, so this branch then reaches the throw.
                if (appPhysicalDir.Length == 0)
                {
                    if (Thread.GetDomain().GetData(".appPath") != null)
                    {
                        appPhysicalDir = Thread.GetDomain().GetData(".appPath").ToString();
                    }
                    else
                    {
                        throw new Exception("Error 2: CRASH!");
                    }
                }
                // Make sure this will throw an exception if not able to get the physical path
                Thread.GetDomain().SetData(".appPath", null);

                // Page path relative to the app: a virtual path of "/" gives "//default.aspx",
                // trimmed to "default.aspx"; "/dnn" gives "dnn/default.aspx".
                string script = (HttpRuntime.AppDomainAppVirtualPath + "/default.aspx").TrimStart("/".ToCharArray());
                // This doesn't matter.
                string qs = "";

                StringWriter output = new StringWriter();
                // Any response from the request is written to an in-memory StringWriter.
                SimpleWorkerRequest req = new SimpleWorkerRequest(physicalPath, appPhysicalDir, script, qs, output);

                // Replaces the current thread's HttpContext. Code on this thread that reads
                // HttpContext.Current afterwards sees this simulated request, including the
                // request and cache used by DoWork and newExport.
                HttpContext.Current = new HttpContext(req);
            }
        }
    }
}
