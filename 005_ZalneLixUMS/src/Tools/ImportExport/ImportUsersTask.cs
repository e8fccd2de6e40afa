using System;
using System.Threading;
using System.Web;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Tools.ImportExport
{
    /// <summary>
    /// Runs one import at a time on a background thread (the screens keep it in the Cache under "ImportUsersTask")
    /// and records the outcome on the import's task: "P" done, "E" failed with the error.
    /// </summary>
    public class ImportUsersTask
    {
        private bool _running;

        public bool Running
        {
            get { return _running; }
        }

        public HttpContext _context { get; set; }

        public void RunTask(ImportDataInfo importInfo)
        {
            lock (this)
            {
                if (_running)
                {
                    throw new InvalidOperationException("The task is already running!");
                }
                _running = true;
                Thread taskThread = new Thread(DoWork);
                taskThread.Start(importInfo);
            }
        }

        public void DoWork(object parameter)
        {
            ImportDataInfo importInfo = (ImportDataInfo)parameter;
            HttpContext.Current = this._context;
            ZalneLix_UMS_TasksController tc = new ZalneLix_UMS_TasksController();
            string status = "P";
            string exception = null;
            try
            {
                new ImportDB().Execute(importInfo);
            }
            catch (Exception e)
            {
                status = "E";
                exception = Utils.GetErrorFullInfo(e);
            }
            finally
            {
                _running = false;
            }
            ZalneLix_UMS_TasksInfo taskInfo = tc.GetItem_ByImportId(importInfo.ImportId);
            if (taskInfo != null)
            {
                taskInfo.EndTime = DateTime.Now;
                taskInfo.TaskStatus = status;
                taskInfo.Exception = exception;
                tc.Update(taskInfo);
            }
        }
    }
}
