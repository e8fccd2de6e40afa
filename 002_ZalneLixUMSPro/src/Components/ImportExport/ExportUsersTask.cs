/*
 * Runs a portal user export on a background thread and stores the result file against a task
 * record. RunTask marks the instance as running, keeps the ExportDataInfo and starts DoWork on a
 * new thread, while the public flags and timestamps let callers poll progress and outcome. DoWork
 * takes one of two paths: a packaged path that prepares numbered packages in the export repository
 * and exports each one, or a single-pass path when packaging is disabled. Both paths filter rows
 * by the selected user ids, cap trial exports, write through an IExportUsers implementation chosen
 * by format, then zip or copy the output to a file named by FileGuid, save its bytes through
 * TaskFileRepository and delete it. Failures are caught, kept on the instance and written to the
 * task row as status "E", and the finally block always clears the running flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Tools;
using DotNetNuke.Common.Utilities;
using System.Collections.Generic;
using DataSet = System.Data.DataSet;
using System.Data;

namespace ZalneLix.UMS_Pro.Components.ImportExport
{
    /// <summary>
    /// One instance handles one export at a time; RunTask refuses to start again until DoWork has
    /// reset _running.
    /// </summary>
    public class ExportUsersTask
    {
        /// <summary>
        /// Set after the first DoWork finishes, whatever its outcome, and never cleared afterwards.
        /// </summary>
        bool _firstRunComplete;
        /// <summary>
        /// Set by RunTask under the lock and cleared only in DoWork's finally block, so it stays
        /// true for the whole background run.
        /// </summary>
        bool _running;
        /// <summary>
        /// Both repositories are created once per instance and shared by every run on it.
        /// </summary>
        ITasksRepository taskCtrl = new TasksRepository();
        IExportRepository exportRepo = new ExportRepository();

        public bool firstRunComplete
        {
            get
            {
                return _firstRunComplete;
            }
        }
        public bool Running
        {
            get
            {
                return _running;
            }
        }
        /// <summary>
        /// Starts true and is overwritten by each run: true once the output file has been produced,
        /// false when DoWork catches an exception.
        /// </summary>
        public bool _lastTaskSuccess = true;
        /// <summary>
        /// Reading this before any run has finished throws, because _lastFinishTime is still
        /// DateTime.MinValue.
        /// </summary>
        public bool LastTaskSuccess
        {
            get
            {
                if (_lastFinishTime == DateTime.MinValue)
                {
                    throw new InvalidOperationException("The task has never completed.");
                }

                return _lastTaskSuccess;
            }
        }
        public int UsersExported { get; set; }

        /// <summary>
        /// Holds the exception from the most recent failed run; a later successful run does not
        /// clear it.
        /// </summary>
        Exception _exceptionOccured;
        public Exception ExceptionOccured
        {
            get
            {
                return _exceptionOccured;
            }
        }

        /// <summary>
        /// DateTime.MinValue marks a task that has never started; the getter below throws in that
        /// case.
        /// </summary>
        DateTime _lastStartTime = DateTime.MinValue;
        public DateTime LastStartTime
        {
            get
            {
                if (_lastStartTime == DateTime.MinValue)
                {
                    throw new InvalidOperationException("The task has never started.");
                }
                return _lastStartTime;
            }
        }

        DateTime _lastFinishTime = DateTime.MinValue;
        public DateTime LastFinishTime
        {
            get
            {
                if (_lastFinishTime == DateTime.MinValue)
                {
                    throw new InvalidOperationException("The task has never completed.");
                }
                return _lastFinishTime;
            }
        }
        /// <summary>
        /// Set by RunTask. The catch block in DoWork reads this field to find the task to mark as
        /// failed, because DoWork's local copy is out of scope there.
        /// </summary>
        public ExportDataInfo exportInfo { get; set; }
        public System.Web.HttpContext _context { get; set; }
        /// <summary>
        /// Preconditions: the instance must not be running, and a TaskInfo with the same ExportId
        /// should exist, because DoWork writes to it without a null check. The call returns as soon
        /// as the thread starts; poll Running and LastFinishTime for the outcome.
        /// </summary>
        public void RunTask(ExportDataInfo pexportInfo)
        {
            // The lock makes the check and set of _running one step, so two concurrent callers
            // cannot both start a thread.
            lock (this)
            {             
                if (_running)
                {
                    throw new InvalidOperationException("The task is already running!");
                }

                _running = true;
                _lastStartTime = DateTime.Now;

                exportInfo = pexportInfo;
                // Thread.Start takes a single object, so the export info is wrapped in an array
                // that DoWork unpacks.
                object[] parameters = new object[1] { exportInfo };
                Thread t = new Thread(DoWork);
                t.Start(parameters);
            }
        }

        /// <summary>
        /// Runs on the worker thread and expects an object array whose first element is an
        /// ExportDataInfo; a wrong argument throws inside the try and is recorded like any other
        /// failure.
        /// </summary>
        public void DoWork(object parameters)
        {
            try
            {
                object[] args = (object[])parameters;
                ExportDataInfo exportInfo = (ExportDataInfo)args[0];
                // The task row is matched by ExportId; if none exists, the later property writes
                // throw and the run ends in the catch block.
                TaskInfo taskInfo = taskCtrl.GetItems().Where(q => q.ExportId == exportInfo.ExportId).FirstOrDefault();
                // Packaged path: the repository splits the users into numbered packages and each
                // package is exported on its own.
                if (!exportInfo.PackageDisabled)
                {
                    // An empty UsersIDs means all users; otherwise the selected-users preparation
                    // is used and the rows are filtered again inside the loop.
                    if (string.IsNullOrEmpty(exportInfo.UsersIDs))
                    {
                        exportRepo.ZalneLix_UMS_ExportUsersPackages_Prepare(exportInfo.PortalID, exportInfo.ExportId);
                    }
                    else
                    {
                        exportRepo.ZalneLix_UMS_ExportUsersPackages_PrepareSelected(exportInfo.PortalID, exportInfo.ExportId);
                    }
                    // Package numbers run from 1 to this count; a count of zero skips the loop and
                    // leaves empty buffers to zip.
                    int packagesCount = exportRepo.ZalneLix_UMS_ExportUsersPackages_GetCount(exportInfo.ExportId);
                    // Each package is a file of its own: only a zip holds more than one.
                    exportInfo.ZipFile = exportInfo.ZipFile || packagesCount > 1;
                    // The total is saved before the loop so a reader can see it while packages are
                    // still being exported.
                    taskInfo.TotalPackagesCount = packagesCount;
                    taskCtrl.UpdateItem(taskInfo);
                    string[] bufferFileFull = null;
                    object[] bufferFileFullToCsv = null;
                    object[] bufferFile = null;
                    string ext = "";
                    string path = "";
                    string[] bufferFileNames = null;
                    // CSV exporters hand back their files as out buffers instead of writing to
                    // path, so every package's buffers and names are gathered here across
                    // iterations.
                    List<object> csvBuffers = new List<object>();
                    List<string> csvBufferNames = new List<string>();
                    // Non-CSV output is stored by package number, in slot i - 1 for package i.
                    bufferFile = new object[packagesCount];
                    bufferFileNames = new string[packagesCount];

                    for (int i = 1; i <= packagesCount; i++)
                    {
                        DataTable dsExpUser = exportRepo.ZalneLix_UMS_GetExportUsers_ByExportPackage(exportInfo.PortalID, exportInfo.ExportId, i);
                        DataTable dsExpUserRoles = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(exportRepo.ZalneLix_UMS_GetExportUsersRoles_ByExportPackage(exportInfo.PortalID, exportInfo.ExportId, i));

                        // UsersIDs is a pipe-delimited list such as "|3|7|": UserId 7 builds "|7|"
                        // and is kept, UserId 1 builds "|1|" and is deleted, and the surrounding
                        // pipes stop 7 matching inside "|17|".
                        if (!string.IsNullOrEmpty(exportInfo.UsersIDs))
                        {
                            foreach (DataRow _dr in dsExpUser.Rows)
                            {
                                var obj = _dr["UserId"];
                                if (!exportInfo.UsersIDs.Contains("|" + (obj != null ? obj.ToString() : null) + "|"))
                                {
                                    _dr.Delete();
                                }
                            }
                            // AcceptChanges removes the rows marked by Delete, so the exporter
                            // only sees the kept users.
                            dsExpUser.AcceptChanges();

                            // Role assignments are filtered by the same rule, so no roles of
                            // dropped users are exported.
                            foreach (DataRow _dr in dsExpUserRoles.Rows)
                            {
                                var obj = _dr["UserId"];
                                if (!exportInfo.UsersIDs.Contains("|" + (obj != null ? obj.ToString() : null) + "|"))
                                {
                                    _dr.Delete();
                                }
                            }
                            dsExpUserRoles.AcceptChanges();
                        }

                        // Trial exports keep the first five users of the package and only the role
                        // rows that belong to those users.
                        if (exportInfo.IsTrial)
                        {
                            List<int> userIDs = new List<int>();
                            int cnt = 0;
                            foreach (DataRow _dr in dsExpUser.Rows)
                            {
                                // With eight users, rows 0 to 4 are kept and their ids recorded,
                                // and rows 5 to 7 are deleted.
                                if (cnt >= 5)
                                {
                                    _dr.Delete();
                                }
                                else
                                {
                                    userIDs.Add(_dr.Field<int>("UserID"));
                                }
                                cnt++;
                            }
                            dsExpUser.AcceptChanges();

                            foreach (DataRow _dr in dsExpUserRoles.Rows)
                            {
                                if (!userIDs.Contains(_dr.Field<int>("UserID")))
                                {
                                    _dr.Delete();
                                }
                            }
                            dsExpUserRoles.AcceptChanges();
                        }


                        DotNetNuke.Security.Roles.RoleController roleC = new DotNetNuke.Security.Roles.RoleController();
                        // Keeps only the text after the last slash, so "a/b/c" becomes "c".
                        if (exportInfo.PortalName.IndexOf("/") > -1)
                        {
                            string pName = exportInfo.PortalName;
                            int ind = pName.IndexOf("/");

                            while (ind > -1)
                            { pName = pName.Substring(ind + 1, pName.Length - (ind + 1)); ind = pName.IndexOf("/"); }
                            exportInfo.PortalName = pName;
                        }
                        // Per-package name: the cleaned portal name with spaces turned to
                        // underscores, then the package number and a timestamp, e.g. "My_Site_2_"
                        // followed by the time.
                        exportInfo.FileName = Utils.CheckInvalidCharacters(exportInfo.PortalName).Replace(" ", "_") + "_" + i.ToString() + "_" + DateTime.Now.ToString("yyyyMMMdd_HHmmss");
                        // path is fixed on the first package and reused, so every non-CSV package
                        // is written to the same file and the final zip gets this one base name.
                        if (string.IsNullOrEmpty(path))
                        {
                            path = exportInfo.DirExport + Utils.CheckInvalidCharacters(exportInfo.PortalName).Replace(" ", "_") + "_" + DateTime.Now.ToString("yyyyMMMdd_HHmmss");
                        }
                        if (!Directory.Exists(exportInfo.DirExport))
                        {
                            Directory.CreateDirectory(exportInfo.DirExport);
                        }

                        // XML is the fallback; a format other than the three below keeps this
                        // exporter with an empty extension.
                        IExportUsers exportUsers = new XmlExportUtils();

                        byte[] bufferFileItem = null;
                        if (exportInfo.ImpExpFormat == ImportExportFormat.Xml)
                        {
                            ext = ".xml";
                            exportUsers = new XmlExportUtils();
                        }
                        else
                        {
                            if (exportInfo.ImpExpFormat == ImportExportFormat.Excel)
                            {
                                ext = ".xlsx";
                                // Any workbook already at path + ".xlsx" is deleted first, since
                                // every package writes to that same file.
                                if (File.Exists(path + ext))
                                {
                                    File.Delete(path + ext);
                                }
                                exportUsers = new ExcelUtils();
                            }
                            else
                            {
                                if (exportInfo.ImpExpFormat == ImportExportFormat.CSV)
                                {
                                    ext = ".csv";
                                    exportUsers = new CSVExport();
                                }
                            }
                        }
                        // Non-CSV exporters get the full file path to write to; CSV gets only the
                        // file name and returns its contents and names through the two out arrays.
                        exportUsers.ExportUsersData(exportInfo.ImpExpFormat != ImportExportFormat.CSV ? path + ext : exportInfo.FileName, dsExpUser, dsExpUserRoles, roleC.GetRoles(exportInfo.PortalID), DotNetNuke.Entities.Profile.ProfileController.GetPropertyDefinitionsByPortal(exportInfo.PortalID, false, false), exportInfo.PortalID, out bufferFileFullToCsv, out bufferFileFull, exportInfo.TemplateName, string.Empty);

                        // The CSV buffers are copied into the lists now because the next package's
                        // call replaces the out arrays.
                        if (exportInfo.ImpExpFormat == ImportExportFormat.CSV && bufferFileFullToCsv != null)
                        {
                            csvBuffers.AddRange(bufferFileFullToCsv);
                            csvBufferNames.AddRange(bufferFileFull);
                        }
                        // The written file is read back into memory so the next package can reuse
                        // the same path.
                        if (exportInfo.ImpExpFormat != ImportExportFormat.CSV)
                        {
                            FileStream fstr = File.OpenRead(path + ext);
                            bufferFileItem = new byte[fstr.Length];
                            fstr.Read(bufferFileItem, 0, bufferFileItem.Length);
                            fstr.Close();
                            // When zipping, the loose file is no longer needed; otherwise it stays
                            // at path + ext for the copy after the loop.
                            if (exportInfo.ZipFile)
                            {
                                File.Delete(path + ext);
                            }
                            bufferFile[i - 1] = bufferFileItem;
                            bufferFileNames[i - 1] = exportInfo.FileName + ext;
                        }
                        taskInfo.PerformedPackagesCount = i;
                        // A trial stops after the first package that still holds five users: the
                        // buffers are cut to the i packages done and the total is lowered to
                        // match, e.g. with four packages and i = 1 both arrays keep one entry and
                        // the total becomes 1.
                        if (exportInfo.IsTrial && dsExpUser.Rows.Count >= 5)
                        {
                            bufferFile = bufferFile.Where((e, k) => k < i).ToArray();
                            bufferFileNames = bufferFileNames.Where((e, k) => k < i).ToArray();
                            taskInfo.TotalPackagesCount = i;					
							// The for loop's increment then takes i past packagesCount, so no
							// further package runs.
							i = packagesCount; //end the loop.
                        }
                        taskCtrl.UpdateItem(taskInfo);
                    }
                    // For CSV, the zip uses the out buffers collected from every ExportUsersData
                    // call.
                    if (exportInfo.ImpExpFormat != ImportExportFormat.CSV)
                    {
                        // The zip is built whatever ZipFile says; only when ZipFile is set is it
                        // copied to the FileGuid name below.
                        exportInfo.Results.ZipSize = Utils.ZipFile(bufferFile, bufferFileNames, path + ".zip");
                    }
                    else
                    {
                        exportInfo.Results.ZipSize = Utils.ZipFile(csvBuffers.ToArray(), csvBufferNames.ToArray(), path + ".zip");
                    }

                    // Per-entity counts are reported as zero on this path; only the single-pass
                    // path takes them from the exporter.
                    exportInfo.Results.UsersExported = 0;
                    exportInfo.Results.RolesExported = 0;
                    exportInfo.Results.UserRolesExported = 0;

                    _lastTaskSuccess = true;

                    // The final file is named by FileGuid inside DirExport, so it can be found
                    // without knowing the timestamped name.
                    if (exportInfo.ZipFile)
                    {
                        if (File.Exists(path + ".zip"))
                        {
                            File.Copy(path + ".zip", exportInfo.DirExport + exportInfo.FileGuid + ".zip");
                            File.Delete(path + ".zip");
                        }
                    }
                    else
                    {
                        // For an unzipped CSV export, the first buffer from the last exporter call
                        // is written to disk, since CSV exporters do not write the file
                        // themselves.
                        if (exportInfo.ImpExpFormat == ImportExportFormat.CSV && bufferFileFullToCsv != null && bufferFileFullToCsv.Length > 0)
                        {
                            File.WriteAllBytes(path + ext, (byte[])bufferFileFullToCsv[0]);
                        }
                        if (File.Exists(path + ext))
                        {
                            File.Copy(path + ext, exportInfo.DirExport + exportInfo.FileGuid + ext);
                            File.Delete(path + ext);
                        }
                    }

                    // Success is recorded only if the FileGuid file exists; otherwise the task row
                    // keeps its earlier status and no file is stored.
                    if (File.Exists(exportInfo.DirExport + exportInfo.FileGuid + (exportInfo.ZipFile ? ".zip" : ext)))
                    {
                        taskInfo.EndTime = DateTime.Now;
                        taskInfo.TaskStatus = "S";
                        taskInfo.IsEnabled = false;
                        taskCtrl.TaskUpdate(taskInfo.TaskId, taskInfo.TaskCreatedDate, taskInfo.CreatedBy, taskInfo.TaskType, taskInfo.UserIP,
                            taskInfo.StartTime, taskInfo.EndTime.Value, taskInfo.PortalId, taskInfo.TaskStatus, taskInfo.Exception, taskInfo.IsEnabled);
                        // The file is read back whole and stored as the task's file data, and the
                        // disk copy is deleted after the store.
                        FileStream fstr = File.OpenRead(exportInfo.DirExport + exportInfo.FileGuid + (exportInfo.ZipFile ? ".zip" : ext));
                        try
                        {
                            byte[] bufferFileItem = new byte[fstr.Length];

                            fstr.Read(bufferFileItem, 0, Convert.ToInt32(fstr.Length));
                            fstr.Close();

                            TaskFileRepository taskFileCtrl = new TaskFileRepository();
                            // An existing file row for the task is overwritten, otherwise a new
                            // row is inserted; the extension is ".zip" when zipped and the format
                            // extension otherwise.
                            var taskFile = taskFileCtrl.GetItem(taskInfo.TaskId);
                            if (taskFile != null)
                            {
                                taskFile.IsZipped = exportInfo.ZipFile;
                                taskFile.FileData = bufferFileItem;
                                taskFile.IsZipped = exportInfo.ZipFile;                                
                                taskFile.FileExt = (exportInfo.ZipFile ? ".zip" : ext);
                                taskFileCtrl.UpdateItem(taskFile);
                            }
                            else
                            {
                                TaskFileInfo tsInfo = new TaskFileInfo()
                                {
                                    TaskId = taskInfo.TaskId,
                                    FileGuid = exportInfo.FileGuid,
                                    FileData = bufferFileItem,
                                    IsZipped = exportInfo.ZipFile,
                                    FileExt = ".zip"
                                };
                                if (!tsInfo.IsZipped)
                                    tsInfo.FileExt = ext;

                                taskFileCtrl.InsertItem(tsInfo);
                            }

                            if (File.Exists(exportInfo.DirExport + exportInfo.FileGuid + (exportInfo.ZipFile ? ".zip" : ext)))
                            {
                                File.Delete(exportInfo.DirExport + exportInfo.FileGuid + (exportInfo.ZipFile ? ".zip" : ext));
                            }
                        }
                        finally
                        {
                            fstr.Close();
                        }
                    }
                }

                // Single-pass path: all portal users and their role rows are read at once and
                // exported as one output.
                if (exportInfo.PackageDisabled)
                {
                    DataTable dsExpUser = exportRepo.ZalneLix_UMS_GetExportUsers(exportInfo.PortalID);
                    DataTable dsExpUserRoles = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(exportRepo.ZalneLix_UMS_GetExportUsersRoles(exportInfo.PortalID));

                    // Progress reports a single package for this path.
                    taskInfo.TotalPackagesCount = 1;
                    taskCtrl.UpdateItem(taskInfo);

                    if (!string.IsNullOrEmpty(exportInfo.UsersIDs))
                    {
                        foreach (DataRow _dr in dsExpUser.Rows)
                        {
                            var obj = _dr["UserId"];
                            if (!exportInfo.UsersIDs.Contains("|" + (obj != null ? obj.ToString() : null) + "|"))
                            {
                                _dr.Delete();
                            }
                        }
                        dsExpUser.AcceptChanges();

                        foreach (DataRow _dr in dsExpUserRoles.Rows)
                        {
                            var obj = _dr["UserId"];
                            if (!exportInfo.UsersIDs.Contains("|" + (obj != null ? obj.ToString() : null) + "|"))
                            {
                                _dr.Delete();
                            }
                        }
                        dsExpUserRoles.AcceptChanges();

                    }

                    // Here only the user rows are capped at five; the role rows are left as read.
                    if (exportInfo.IsTrial)
                    {
                        int cnt = 0;
                        foreach (DataRow _dr in dsExpUser.Rows)
                        {
                            if (cnt >= 5)
                            {
                                _dr.Delete();
                            }
                            cnt++;
                        }
                        dsExpUser.AcceptChanges();
                    }


                    DotNetNuke.Security.Roles.RoleController roleC = new DotNetNuke.Security.Roles.RoleController();
                    if (exportInfo.PortalName.IndexOf("/") > -1)
                    {
                        string pName = exportInfo.PortalName;
                        int ind = pName.IndexOf("/");

                        while (ind > -1)
                        { pName = pName.Substring(ind + 1, pName.Length - (ind + 1)); ind = pName.IndexOf("/"); }
                        exportInfo.PortalName = pName;
                    }
                    // A FileName already set by the caller is kept; otherwise it is built from the
                    // portal name and a timestamp, without a package number.
                    if (string.IsNullOrEmpty(exportInfo.FileName))
                    {
                        exportInfo.FileName = Utils.CheckInvalidCharacters(exportInfo.PortalName).Replace(" ", "_") + "_" + DateTime.Now.ToString("yyyyMMMdd_HHmmss");
                    }
                    // On this path the base path uses FileName, so the output and zip files carry
                    // that name before being copied to the FileGuid name.
                    string path = exportInfo.DirExport + exportInfo.FileName;
                    if (!Directory.Exists(exportInfo.DirExport))
                    {
                        Directory.CreateDirectory(exportInfo.DirExport);
                    }
                    string ext = "";
                    IExportUsers exportUsers = new XmlExportUtils();
                    byte[] bufferFileItem = null;
                    if (exportInfo.ImpExpFormat == ImportExportFormat.Xml)
                    {
                        ext = ".xml";
                        exportUsers = new XmlExportUtils();
                    }
                    else
                    {
                        if (exportInfo.ImpExpFormat == ImportExportFormat.Excel)
                        {
                            ext = ".xlsx";
                            if (File.Exists(path + ext))
                            {
                                File.Delete(path + ext);
                            }
                            exportUsers = new ExcelUtils();
                        }
                        else
                        {
                            if (exportInfo.ImpExpFormat == ImportExportFormat.CSV)
                            {
                                ext = ".csv";
                                exportUsers = new CSVExport();
                            }
                        }
                    }
                    object[] csvBufferFile;
                    string[] bufferFile;

                    // Same exporter call as the packaged path; for CSV, csvBufferFile and
                    // bufferFile come back filled with the contents and names.
                    exportUsers.ExportUsersData(exportInfo.ImpExpFormat != ImportExportFormat.CSV ? path + ext : exportInfo.FileName, dsExpUser, dsExpUserRoles, roleC.GetRoles(exportInfo.PortalID), DotNetNuke.Entities.Profile.ProfileController.GetPropertyDefinitionsByPortal(exportInfo.PortalID, false, false), exportInfo.PortalID, out csvBufferFile, out bufferFile, exportInfo.TemplateName, string.Empty);

                    if (exportInfo.ImpExpFormat != ImportExportFormat.CSV)
                    {
                        FileStream fstr = File.OpenRead(path + ext);
                        bufferFileItem = new byte[fstr.Length];
                        fstr.Read(bufferFileItem, 0, bufferFileItem.Length);
                        fstr.Close();
                        if (exportInfo.ZipFile)
                        {
                            File.Delete(path + ext);
                        }

                        // The non-CSV file bytes are put into the same two arrays, so the zip call
                        // below works for every format.
                        csvBufferFile = new object[] { bufferFileItem };
                        bufferFile = new string[] { exportInfo.FileName + ext };

                    }
                    exportInfo.Results.ZipSize = Utils.ZipFile(csvBufferFile, bufferFile, path + ".zip");
                    // On this path the exporter's own counters are reported.
                    exportInfo.Results.UsersExported = exportUsers.UsersExported;
                    exportInfo.Results.RolesExported = exportUsers.RolesExported;
                    exportInfo.Results.UserRolesExported = exportUsers.UserRolesExported;
                    _lastTaskSuccess = true;
                    if (exportInfo.ZipFile)
                    {
                        if (File.Exists(exportInfo.DirExport + exportInfo.FileName + ".zip"))
                        {
                            // The zip written to path + ".zip" is this same file, since path is
                            // built from DirExport and FileName.
                            File.Copy(exportInfo.DirExport + exportInfo.FileName + ".zip", exportInfo.DirExport + exportInfo.FileGuid + ".zip");
                            File.Delete(exportInfo.DirExport + exportInfo.FileName + ".zip");
                        }
                    }
                    else
                    {
                        if (exportInfo.ImpExpFormat == ImportExportFormat.CSV && csvBufferFile != null && csvBufferFile.Length > 0)
                        {
                            File.WriteAllBytes(path + ext, (byte[])csvBufferFile[0]);
                        }
                        if (File.Exists(path + ext))
                        {
                            File.Copy(exportInfo.DirExport + exportInfo.FileName + ext, exportInfo.DirExport + exportInfo.FileGuid  + ext);
                            File.Delete(path + ext);
                        }
                    }

                    // Compared with the packaged path, IsEnabled is left unchanged here and
                    // PerformedPackagesCount is saved after the status update.
                    if (File.Exists(exportInfo.DirExport + exportInfo.FileGuid + (exportInfo.ZipFile ? ".zip" : ext)))
                    {
                        taskInfo.EndTime = DateTime.Now;
                        taskInfo.TaskStatus = "S";

                        taskCtrl.TaskUpdate(taskInfo.TaskId, taskInfo.TaskCreatedDate, taskInfo.CreatedBy, taskInfo.TaskType, taskInfo.UserIP,
                            taskInfo.StartTime, taskInfo.EndTime.Value, taskInfo.PortalId, taskInfo.TaskStatus, taskInfo.Exception, taskInfo.IsEnabled);

                        taskInfo.PerformedPackagesCount = 1;
                        taskCtrl.UpdateItem(taskInfo);

                        //save basm file into database task_files table
                        FileStream fstr = File.OpenRead(exportInfo.DirExport + exportInfo.FileGuid + (exportInfo.ZipFile ? ".zip" : ext));
                        try
                        {
                            byte[] bufferFileItem2 = new byte[fstr.Length];

                            fstr.Read(bufferFileItem2, 0, Convert.ToInt32(fstr.Length));

                            fstr.Close();

                            // A new file row is inserted here every time, even if the task already
                            // has one.
                            TaskFileInfo tsInfo = new TaskFileInfo()
                            {
                                TaskId = taskInfo.TaskId,
                                FileGuid = exportInfo.FileGuid,
                                FileData = bufferFileItem2,
                                IsZipped = exportInfo.ZipFile,
                                FileExt = ".zip"
                            };
                            if (!tsInfo.IsZipped)
                                tsInfo.FileExt = ext;

                            TaskFileRepository taskFileCtrl = new TaskFileRepository();
                            taskFileCtrl.InsertItem(tsInfo);

                            if (File.Exists(exportInfo.DirExport + exportInfo.FileGuid + (exportInfo.ZipFile ? ".zip" : ext)))
                            {
                                File.Delete(exportInfo.DirExport + exportInfo.FileGuid + (exportInfo.ZipFile ? ".zip" : ext));
                            }
                        }
                        finally
                        {
                            fstr.Close();
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                // Failures from either path land here, and the instance keeps the exception for
                // callers.
                _lastTaskSuccess = false;
                _exceptionOccured = ex;

                try
                {
                    // Uses the field set by RunTask rather than DoWork's local variable, which is
                    // out of scope in the catch block.
                    TaskInfo taskInfo = taskCtrl.GetItems().Where(q => q.ExportId == this.exportInfo.ExportId).FirstOrDefault();
                    if (taskInfo != null)
                    {
                        taskInfo.EndTime = DateTime.Now;
                        taskInfo.TaskStatus = "E";
                        taskInfo.Exception = Utils.GetErrorFullInfo(ex);

                        taskCtrl.TaskUpdate(taskInfo.TaskId, taskInfo.TaskCreatedDate, taskInfo.CreatedBy, taskInfo.TaskType, taskInfo.UserIP,
                            taskInfo.StartTime, taskInfo.EndTime.Value, taskInfo.PortalId, taskInfo.TaskStatus, taskInfo.Exception, taskInfo.IsEnabled);
                    }
                }
                catch (Exception)
                {
                    // The original exception is already kept in _exceptionOccured.
                }
            }
            finally
            {
                // Runs after success and failure alike, so Running returns to false and
                // LastFinishTime and LastTaskSuccess become readable.
                _running = false;
                _lastFinishTime = DateTime.Now;
                if (!_firstRunComplete)
                {
                    _firstRunComplete = true;
                }
            }
        }
    }


}
