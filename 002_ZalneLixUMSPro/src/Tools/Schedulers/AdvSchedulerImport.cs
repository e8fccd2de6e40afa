/*
 * Runs scheduled user imports for active "import" schedules whose next start has arrived and whose
 * ending date, if one is set, has not passed. DoWork reports progress and calls trueJob. It then
 * marks the scheduler history item as succeeded or failed and writes "Success" or an error text
 * into the schedule log row that trueJob recorded in the shared scheduleLogId field. For each
 * ready schedule, trueJob copies the linked import and task (except on the schedule's first run),
 * builds an ImportDataInfo from the import settings, inserts a log row and passes the data to
 * ImportUsersTask.RunTask. Exceptions inside trueJob are logged and returned as its message, while
 * exceptions in DoWork itself go to Errored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using ZalneLix.UMS_Pro.Components;
using ZalneLix.UMS_Pro.Components.ImportExport;
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Scheduling;

namespace ZalneLix.UMS_Pro.Tools.Schedulers
{
    public class AdvSchedulerImport : SchedulerClient
    {
        /// <summary>
        /// Id of the last schedule log row that trueJob inserted, which DoWork reads after trueJob
        /// returns; zero means there is no row to update. When one run handles several schedules,
        /// only the row of the last one inserted gets its status from DoWork.
        /// </summary>
        private int scheduleLogId = 0;

        public AdvSchedulerImport(ScheduleHistoryItem objScheduleHistoryItem)
        {
            // ScheduleHistoryItem belongs to the base class. Setting it here ties Progressing,
            // AddLogNote and Succeeded to this run's history entry.
            ScheduleHistoryItem = objScheduleHistoryItem;
        }

        public override void DoWork()
        {
            try
            {
                //notification that the event is progressing
                Progressing();                
                var scheduleLogRepository = new ScheduleLogRepository();
                var logNote = "Performing Scheduler Import";
                // since the event log only saves the progressing notes if the job data is saved, need to add a line to save the job data
                ScheduleHistoryItem.AddLogNote(logNote);
                var isExceptionOccurred = false;
                // rLog is the unchanged log note on success and the exception message on failure,
                // and it is added to the history either way.
                var rLog = trueJob(out isExceptionOccurred, logNote);
                if (isExceptionOccurred)
                {
                    // The error path writes to the log row only when trueJob inserted one for
                    // the failing schedule before failing.
                    if (scheduleLogId > 0)
                    {
                        var objScheduleLogInfo = scheduleLogRepository.GetItem(scheduleLogId);
                        // The stored message is the exception text from trueJob with an "Error: "
                        // prefix.
                        objScheduleLogInfo.ErrorMessage = "Error: " + rLog;
                        scheduleLogRepository.UpdateItem(objScheduleLogInfo);
                    }
                    // The exception was already logged inside trueJob, so this path only marks the
                    // run as failed and does not call Errored.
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
            catch (Exception exc)
            {
                // Reached only when code in DoWork outside trueJob throws, such as the log
                // repository reads and updates above.
                Exceptions.LogException(exc);
                ScheduleHistoryItem.Succeeded = false;
                Errored(ref exc);
            }
        }

        /// <summary>
        /// Processes every due import schedule and returns sLogNote on success or the exception
        /// message on failure, with isExceptionOccurred telling the two apart. The first exception
        /// stops the loop, so later schedules in the list are not run.
        /// </summary>
        private string trueJob(out bool isExceptionOccurred, string sLogNote)
        {
            // Tracks whether the current schedule's log row is already in the table, so the catch
            // block knows whether scheduleLogId refers to it.
            var currentLogInserted = false;
            try
            {
                ScheduleRepository controller = new ScheduleRepository();
                ImportRepository importRepository = new ImportRepository();
                TasksRepository taskRepository = new TasksRepository();
                // The task keeps whatever HttpContext.Current holds when the job runs.
                ImportUsersTask importUsersTask = new ImportUsersTask { _context = HttpContext.Current };
                ScheduleLogRepository scheduleLogRepository = new ScheduleLogRepository();

                // First pass selects schedules inside a 10-minute window starting at NextStart.
                // For example, with NextStart at 09:00, a run at 09:05 falls in the window and a
                // run at 09:15 does not.
                List<ScheduleInfo> schedulersList = controller.GetItems().Where(q => q.IsActive == true && q.Type == "import" && q.NextStart != null&& q.TaskId > 0 && DateTime.Now.IsBetweenDates(q.NextStart.Value, q.NextStart.Value.AddMinutes(10)) && (q.EndingDate != null? q.EndingDate >= DateTime.Now:true)).ToList();
                // Used only when no schedule is inside a window. It then takes every schedule
                // whose NextStart is at or before now, so the 09:00 schedule run at 09:15 is
                // picked here.
                if (schedulersList.Count() <= 0)
                {
                    // go over scheduler items that needs to execute
                    schedulersList = controller.GetItems().Where(q => q.IsActive == true && q.Type == "import" && q.NextStart != null && q.TaskId > 0 && q.NextStart <= DateTime.Now && (q.EndingDate != null? q.EndingDate >= DateTime.Now:true)).ToList();
                }
                foreach (var item in schedulersList)
                {
                    currentLogInserted = false;
                    // Schedules that this check reports as not ready are skipped without a log row
                    // or an import.
                    var hasBeenReady = Utils.SchedulerNextStartCounter(item.Type, item.ScheduleId);
                    if (hasBeenReady)
                    {
                        
                        var log = new ScheduleLogInfo();
                        var importData = new ImportDataInfo();
                        var taskInfo = taskRepository.GetItem(item.TaskId);
                        // Schedules whose task has no positive ImportId are skipped without a log
                        // row.
                        if (taskInfo.ImportId != null && taskInfo.ImportId > 0 && taskInfo.ImportId != null)
                        {
                            var import = importRepository.GetItems().Where(q => q.ImportId == taskInfo.ImportId).FirstOrDefault();
                            if (item.LastStart != null) // we do not need to return it first time it is only setup
                            {
                                
                                // Each later run gets its own import record copied from the
                                // configured one. importData points at the copy through the
                                // ImportId read after InsertItem.
                                ImportInfo newItem = 
                                    new ImportInfo()
                                    {
                                        AdditionalRolesXML = import.AdditionalRolesXML,
                                        AddRoles = import.AddRoles,
                                        AddUserRoles = import.AddUserRoles,
                                        Authorized = import.Authorized,
                                        ConnectionString = import.ConnectionString,
                                        EmailTemplate = import.EmailTemplate,
                                        EnableAuditTracking = import.EnableAuditTracking,
                                        FileName = import.FileName,
                                        GeneratePasswords = import.GeneratePasswords,
                                        GeneratePasswordsType = import.GeneratePasswordsType,
                                        HandlingDuplicates = import.HandlingDuplicates,
                                        ImportControlled = import.ImportControlled,
                                        ImportExistsUpdateUserData = import.ImportExistsUpdateUserData,
                                        ImportExistsUpdate_PasswordUpdate = import.ImportExistsUpdate_PasswordUpdate,
                                        ImportMode = import.ImportMode,
                                        ImportNotEmptyProfileData = import.ImportNotEmptyProfileData,
                                        ImportWithSuffix = import.ImportWithSuffix,
                                        LDAPParameters = import.LDAPParameters,
                                        MappingSchema = import.MappingSchema,
                                        MappingType = import.MappingType,
                                        PortalId = import.PortalId,
                                        ReadFirstRow = import.ReadFirstRow,
                                        SendNotification = import.SendNotification,
                                        SqlString= import.SqlString,
                                        UploadedBy = import.UploadedBy,
                                        UploadedDate = import.UploadedDate
                                    };
                                importRepository.InsertItem(newItem);
                                importData.ImportId = newItem.ImportId;
                                // The new task starts with status "P" and is linked to the copied
                                // import. Its id becomes the log's TaskId, which keeps the
                                // original task out of the log.
                                TaskInfo newTask = new TaskInfo()
                                {
                                    TaskCreatedDate = DateTime.Now,
                                    CreatedBy = taskInfo.CreatedBy,
                                    TaskType = taskInfo.TaskType,
                                    UserIP = taskInfo.UserIP,
                                    StartTime = taskInfo.StartTime,
                                    EndTime = taskInfo.EndTime,
                                    PortalId = taskInfo.PortalId,
                                    TaskStatus = "P",
                                    ImportId = newItem.ImportId,
                                    ScheduleId = taskInfo.ScheduleId,
                                    IsEnabled = true,
                                    ExportId = taskInfo.ExportId,
                                    IsTrial = taskInfo.IsTrial
                                };
                                taskRepository.InsertItem(newTask);
                                log.TaskId = newTask.TaskId;
                            }

                            importData.UserLayerData.PortalEmail = PortalController.Instance.GetPortal(import.PortalId).Email;

                            // A HandlingDuplicates value of "I" imports existing users as new. Any
                            // other value leaves this false.
                            importData.UserLayerData.ImportExistsAsNew = import.HandlingDuplicates == "I" ? true : false;
                            importData.UserLayerData.ImportExistsUpdateUserData = import.ImportExistsUpdateUserData;
                            importData.UserLayerData.ImportExistsUpdate_PasswordUpdate = import.ImportExistsUpdate_PasswordUpdate;
                            importData.UserLayerData.SuffixForAddingExists = import.ImportWithSuffix;
                            // Password generation is either None or GenerateAll here, chosen only
                            // by the GeneratePasswords flag.
                            importData.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.None;
                            if (import.GeneratePasswords)
                            {
                                importData.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.GenerateAll;
                            }

                            // Builds the module's Export folder path with a trailing backslash, so
                            // file names can be appended directly. Exceptions go in a subfolder of
                            // it.
                            importData.FileData.DirExport = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UMS_Pro") + "\\" + "Export" + "\\";
                            importData.FileData.DirExportExceptions = importData.FileData.DirExport + "Exceptions\\";
                            if (!string.IsNullOrWhiteSpace(import.FileName) && import.FileName != "none")
                            {
                                importData.FileData.FileName = Path.GetFileNameWithoutExtension(import.FileName);
                                importData.FileData.FilePath = import.FileName;
                                importData.FileData.FileStream = File.OpenRead(importData.FileData.DirExport + import.FileName);
                            }                     
                            

                            // DBNull stands for an empty expiry date.
                            importData.UserLayerData.ExpiryDate = DBNull.Value;
                            importData.UserLayerData.Authorized = import.Authorized;
                            importData.UserLayerData.SendNotification = import.SendNotification;
                            importData.UserLayerData.PortalID = import.PortalId;
                            importData.UserLayerData.PortalName = PortalController.Instance.GetPortal(import.PortalId).PortalName;
                            // The stored ImportMode integer is cast directly to the ImportType
                            // enum.
                            importData.UserLayerData.TypeOfImport = (ImportType) import.ImportMode;
                            importData.UserLayerData.ImportControlled = import.ImportControlled;

                            if (import.AdditionalRolesXML != null && import.AdditionalRolesXML.Length > 0)
                            {
                                importData.UserLayerData.AdditionalRolesXML = import.AdditionalRolesXML;
                            }

                            importData.UserLayerData.EnableAuditTracking = import.EnableAuditTracking;
                            // Fixed package size of 500 passed to the import task.
                            importData.PackageSize = 500;
                            // On a first run no copy was inserted, so the id falls back to the
                            // configured import.
                            if (importData.ImportId <= 0)
                            {
                                importData.ImportId = import.ImportId;
                            }
                            // creating some log report
                            log.CreatedDate = DateTime.Now;
                            log.ScheduleId = item.ScheduleId;
                            log.ActionId = item.ActionId;
                            // Only on a first run is log.TaskId still unset. The log then points
                            // at the schedule's own task, which is re-enabled and saved.
                            if (log.TaskId <= 0)
                            {
                                log.TaskId = item.TaskId;
                                taskInfo.IsEnabled = true;
                                taskRepository.UpdateItem(taskInfo);
                            }
                            
                            // The row is inserted before RunTask. If the import throws,
                            // scheduleLogId already points at this row and DoWork writes the error
                            // into it.
                            scheduleLogRepository.InsertItem(log);
                            scheduleLogId = log.ScheduleLogId;
                            currentLogInserted = true;
                            importUsersTask.RunTask(importData);
                         }
                        
                    }
                }

                // Every due schedule was handled without an exception. The caller gets the
                // unchanged note.
                isExceptionOccurred = false;
                return sLogNote;
            }
            catch (Exception exc)
            {
                isExceptionOccurred = true;
                // When the failure happened before this schedule's row was inserted, the id is
                // cleared. This stops DoWork from writing the error into an earlier schedule's
                // row.
                if (!currentLogInserted)
                {
                    scheduleLogId = 0;
                }
                Exceptions.LogException(exc);
                return exc.Message;
            }
        }
    }
}
