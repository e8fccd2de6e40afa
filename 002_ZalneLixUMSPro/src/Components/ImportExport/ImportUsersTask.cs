/*
 * Runs one user import on a background thread and records the outcome in the task and schedule
 * repositories. RunTask stores the ImportDataInfo, marks the task as running and starts a thread
 * on DoWork. DoWork runs the import, and if it fails, some task types fall back to a delete
 * import. It then writes the task's end time and status and deactivates its schedule. The running
 * flag and timestamps are shared between the caller's thread and the worker, and the properties
 * over the timestamps throw until a run has started or finished.
 */
using System;
using System.Linq;
using System.Threading;
using System.Web;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Tools;

namespace ZalneLix.UMS_Pro.Components.ImportExport
{
    public class ImportUsersTask
    {
        private TasksRepository taskRepo = new TasksRepository();
        private ScheduleRepository scheduleRepo = new ScheduleRepository();
        /// <summary>
        /// Public field behind LastTaskSuccess: DoWork sets it true once the import path completes
        /// and false in its outer catch.
        /// </summary>
        public bool _lastTaskSuccess = true;
        private bool _firstRunComplete;
        private bool _running;
        /// <summary>
        /// DateTime.MinValue here means the event has not happened yet; the LastStartTime,
        /// LastFinishTime and LastTaskSuccess getters throw while their stamp still holds it.
        /// </summary>
        private DateTime _lastStartTime = DateTime.MinValue;
        private DateTime _lastFinishTime = DateTime.MinValue;
        private Exception _exceptionOccured;
        public bool firstRunComplete => _firstRunComplete;
        public bool Running => _running;
        public bool LastTaskSuccess
        {
            get
            {
                if (_lastFinishTime == DateTime.MinValue)
                    throw new InvalidOperationException("The task has never completed.");
                else
                    return _lastTaskSuccess;
            }
        }

        public int UsersExported
        {
            get;
            set;
        }
        public Exception ExceptionOccured => _exceptionOccured;

        public DateTime LastStartTime
        {
            get
            {
                if (_lastStartTime == DateTime.MinValue)
                    throw new InvalidOperationException("The task has never started.");
                else
                    return _lastStartTime;
            }
        }

        public DateTime LastFinishTime
        {
            get
            {
                if (_lastFinishTime == DateTime.MinValue)
                    throw new InvalidOperationException("The task has never completed.");
                else
                    return _lastFinishTime;
            }
        }
        public ImportDataInfo importInfo { get; set; }

        /// <summary>
        /// Kept so the worker thread can restore HttpContext.Current, which ASP.NET does not carry
        /// over to a newly created thread, before the repository lookup in the failure path.
        /// </summary>
        public HttpContext _context { get; set; }

        public void RunTask(ImportDataInfo pimportInfo)
        {
            // The lock makes checking _running and setting it one step, so two concurrent calls
            // cannot both start a worker; the second call throws instead.
            lock (this)
            {
                if (!_running)
                {
                    _running = true;
                    _lastStartTime = DateTime.Now;
                    importInfo = pimportInfo;
                    // Thread.Start passes a single object, so the import info is wrapped in an
                    // array that DoWork unpacks from index 0.
                    object[] parameters = { importInfo };
                    Thread TaskThread = new Thread(DoWork);
                    TaskThread.Start(parameters);
                }
                else
                {
                    throw new InvalidOperationException("The task is already running!");
                }

            }
        }

        public void DoWork(object parameters)
        {
            try
            {
                object[] paras = (object[])parameters;
                ImportDataInfo importInfo = (ImportDataInfo)paras[0];
                // Inner try: a failed import is either recovered by a delete import or rethrown to
                // the outer catch, which records the error on the task.
                try
                {

                    ImportDB db = new ImportDB();
                    db.Execute(importInfo);
                }
                catch (Exception e)
                {
                    HttpContext.Current = this._context;

                    var taskFirst = taskRepo.GetItems().Where(q => q.ImportId == importInfo.ImportId).FirstOrDefault();
                    if (taskFirst != null)
                    {
                        // Only task types D and H fall back to ExecuteDeleteImport; any other
                        // type, or no task row for this ImportId, rethrows the original exception.
                        if (taskFirst.TaskType == "D" || taskFirst.TaskType == "H")
                        {
                            ImportDB db = new ImportDB();
                            db.ExecuteDeleteImport(importInfo);
                        }
                        else
                        {
                            throw e;
                        }
                    }
                    else
                    {
                        throw e;
                    }
                }
                // Reached after either a successful import or a successful delete-import fallback.
                _lastTaskSuccess = true;
                var taskInfo = taskRepo.GetItems().Where(q => q.ImportId == importInfo.ImportId).FirstOrDefault();
                if (taskInfo != null)
                {
                    taskInfo.EndTime = DateTime.Now;
                    taskInfo.TaskStatus = "P";
                    taskInfo.IsEnabled = true;
                    TasksRepository tr = new TasksRepository();
                    // The stored row is read again, so a task whose current status is S keeps its
                    // record unchanged; its schedule is still deactivated below.
                    if (tr.GetItem(taskInfo.TaskId).TaskStatus != "S")
                    {
                        tr.TaskUpdate(taskInfo.TaskId, taskInfo.TaskCreatedDate, taskInfo.CreatedBy, taskInfo.TaskType, taskInfo.UserIP, taskInfo.StartTime, Convert.ToDateTime(taskInfo.EndTime), taskInfo.PortalId, taskInfo.TaskStatus, taskInfo.Exception, taskInfo.IsEnabled);
                    }
                    // Marks the first schedule bound to this task inactive.
                    var schedule = scheduleRepo.GetItems().Where(q => q.TaskId == taskInfo.TaskId).FirstOrDefault();
                    if (schedule != null)
                    {
                        schedule.IsActive = false;
                        scheduleRepo.UpdateItem(schedule);
                    }
                }
            }
            catch (Exception e)
            {
                _lastTaskSuccess = false;
                _exceptionOccured = e;

                // The local importInfo from the try block is out of scope here, so this lookup
                // uses the importInfo property set by RunTask.
                var taskInfo = taskRepo.GetItems().Where(q => q.ImportId == importInfo.ImportId).FirstOrDefault();
                if (taskInfo != null)
                {
                    taskInfo.EndTime = DateTime.Now;
                    taskInfo.TaskStatus = "E";
                    // Status E goes to the task row together with the full error text built by
                    // Utils.GetErrorFullInfo.
                    taskInfo.Exception = Utils.GetErrorFullInfo(e);
                    TasksRepository tr = new TasksRepository();
                    tr.TaskUpdate(taskInfo.TaskId, taskInfo.TaskCreatedDate, taskInfo.CreatedBy, taskInfo.TaskType, taskInfo.UserIP, taskInfo.StartTime, Convert.ToDateTime(taskInfo.EndTime), taskInfo.PortalId, taskInfo.TaskStatus, taskInfo.Exception, taskInfo.IsEnabled);
                }
            }
            finally
            {
                // Runs on every outcome, so RunTask can start another run once this one ends, and
                // the finish stamp makes the LastFinishTime and LastTaskSuccess getters return
                // values instead of throwing.
                _running = false;
                _lastFinishTime = DateTime.Now;
                if (!_firstRunComplete)
                    _firstRunComplete = true;
            }
        }
    }
}
