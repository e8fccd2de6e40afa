/*
 * Runs a user export on a background thread, turning a portal's users, their roles and its profile
 * property definitions into an XML, Excel or CSV file, optionally zipped, and saving the bytes as
 * a task file record. RunTask marks the instance as running, records the start time and starts a
 * thread on DoWork, passing the ExportDataInfo inside an object array. When packages are enabled,
 * DoWork prepares the packages in the database and exports each one in turn into a shared zip;
 * when they are disabled, it exports every user at once. Both paths rename the result to its
 * FileGuid name, mark the cached task info "S", store the bytes and delete the disk file; a
 * failure marks the task "E" instead. _context must be set before RunTask, because the worker
 * restores it as HttpContext.Current to reach the cached "ExportTaskInfo".
 */
using System;
using System.IO;
using System.Web;
using System.Threading;
using System.Data;
using System.Collections.Generic;


using DotNetNuke.Entities.Profile;
using DotNetNuke.Security.Roles;

using ZalneLix.UMS.DAL;
using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Tools.ImportExport
{
    /// <summary>
    /// Holds the state of the latest run; RunTask refuses a second start while _running is true, so
    /// one instance drives one export at a time.
    /// </summary>
    public class ExportUsersTask
    {

        /// <summary>
        /// Set to true in the finally block of the first DoWork, whether or not that run succeeded,
        /// and never reset.
        /// </summary>
        private bool _firstRunComplete = false;
        public bool firstRunComplete
        {
            get { return _firstRunComplete; }
        }

        private bool _running = false;
        public bool Running
        {
            get { return _running; }
        }

        /// <summary>
        /// Starts as true and is set by DoWork: true once the output has been written, false in the
        /// catch block.
        /// </summary>
        public bool _lastTaskSuccess = true;
        public bool LastTaskSuccess
        {
            get
            {
                // Checks the finish time rather than the flag, because the flag starts as true and
                // would otherwise report success before any run had ended.
                if (_lastFinishTime == DateTime.MinValue)
                {
                    throw new InvalidOperationException("The task has never completed.");
                }
                else
                {
                    return _lastTaskSuccess;
                }
            }
        }

        public int UsersExported
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the exception from the most recent failed run; a later successful run does not
        /// clear it.
        /// </summary>
        private Exception _exceptionOccured;
        public Exception ExceptionOccured
        {
            get { return _exceptionOccured; }
        }

        /// <summary>
        /// DateTime.MinValue means "never started", so the getter throws rather than return that
        /// sentinel.
        /// </summary>
        private DateTime _lastStartTime = DateTime.MinValue;
        public DateTime LastStartTime
        {
            get
            {
                if (_lastStartTime == DateTime.MinValue)
                {
                    throw new InvalidOperationException(
                      "The task has never started.");
                }
                else
                {
                    return _lastStartTime;
                }
            }
        }

        /// <summary>
        /// Set in DoWork's finally block, so it marks the end of a run whether it succeeded or
        /// failed.
        /// </summary>
        private DateTime _lastFinishTime = DateTime.MinValue;
        public DateTime LastFinishTime
        {
            get
            {
                if (_lastFinishTime == DateTime.MinValue)
                {
                    throw new InvalidOperationException(
                        "The task has never completed.");
                }
                else
                {
                    return _lastFinishTime;
                }
            }
        }
        /// <summary>
        /// Replaced by each RunTask call with the info passed in; DoWork works on the copy of the
        /// reference it was handed.
        /// </summary>
        public ExportDataInfo exportInfo
        {
            get;
            set;
        }
        /// <summary>
        /// A background thread has no HttpContext of its own, so DoWork installs this one as
        /// HttpContext.Current before it reads the cache.
        /// </summary>
        public HttpContext _context
        {
            get;
            set;
        }

        #region public methods

        /// <summary>
        /// Returns as soon as the thread starts; the outcome is reported later through Running,
        /// LastTaskSuccess, ExceptionOccured, ExportInfo.Results and the cached task info.
        /// </summary>
        public void RunTask(ExportDataInfo pexportInfo)
        {
            // The lock makes the check and set of _running one step when RunTask is called
            // concurrently; the worker clears _running in its finally block.
            lock (this)
            {
                if (_running)
                {
                    throw new InvalidOperationException("The task is already running!");
                }
                _running = true;
                _lastStartTime = DateTime.Now;
                exportInfo = pexportInfo;
                // ParameterizedThreadStart takes a single object, so the info goes in an array
                // that DoWork unpacks from prms[0].
                object[] parameters = new object[] { this.exportInfo };
                Thread _backgroundThread = new Thread(new ParameterizedThreadStart(DoWork));
                _backgroundThread.Start(parameters);
            }
        }

        #endregion


        /// <summary>
        /// Does the export itself on the worker thread. Every exception is caught, saved in
        /// ExceptionOccured and written to the cached task info, so nothing propagates out of the
        /// thread.
        /// </summary>
        public void DoWork(object parameters)
        {
            try
            {
                object[] prms = (object[])parameters;
                ExportDataInfo ExportInfo = (ExportDataInfo)prms[0];
                if (ExportInfo.PackageDisabled == false)
                {
                    // Prepare splits the portal's users into packages for this ExportId, and
                    // GetCount returns how many there are; the loop below asks for them by number,
                    // from 1 up to that count.
                    DataProvider.Instance().ZalneLix_UMS_ExportUsersPackages_Prepare(ExportInfo.PortalID, ExportInfo.ExportId);
                    int allusersPack = DataProvider.Instance().ZalneLix_UMS_ExportUsersPackages_GetCount(ExportInfo.ExportId);
                    // Each package is a file of its own: only a zip holds more than one.
                    ExportInfo.ZipFile = ExportInfo.ZipFile || allusersPack > 1;
                    string[] filenames = null;
                    object[] files = null;
                    object[] zipbinary = null;
                    string ext = "";
                    string strFileName = "";
                    string[] FilenamesToCopy = null;
                    List<object> csvFiles = new List<object>();
                    List<string> csvNames = new List<string>();
                    // Both arrays have one slot per package; package i is stored at index i - 1.
                    zipbinary = new object[allusersPack];
                    FilenamesToCopy = new string[allusersPack];
                    for (int i = 1; i <= allusersPack; i++)
                    {
                        DataTable dr = DataProvider.Instance().ZalneLix_UMS_GetExportUsers_ByExportPackage(ExportInfo.PortalID, ExportInfo.ExportId, i);
                        IDataReader drRoles = DataProvider.Instance().ZalneLix_UMS_GetExportUsersRoles_ByExportPackage(ExportInfo.PortalID, ExportInfo.ExportId, i);
                        DataTable UsersRolesTable = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(drRoles);

                        // UsersIDs is a pipe-delimited list. Each id is wrapped in pipes before
                        // Contains, so with "|3|12|" user 12 is kept and users 1 and 2 are
                        // dropped, since "|1|" and "|2|" do not appear.
                        if (string.IsNullOrEmpty(ExportInfo.UsersIDs) == false)
                        {
                            // Rows are marked deleted and removed by AcceptChanges; both the user
                            // table and the role table are filtered, so that role rows stay only
                            // for the users kept.
                            foreach (DataRow row in dr.Rows)
                            {
                                var x = row["UserId"];
                                if (!ExportInfo.UsersIDs.Contains("|" + x + "|"))
                                {
                                    row.Delete();
                                }
                            }
                            dr.AcceptChanges();
                            foreach (DataRow row in UsersRolesTable.Rows)
                            {
                                var x = row["UserId"];
                                if (!ExportInfo.UsersIDs.Contains("|" + x + "|"))
                                {
                                    row.Delete();
                                }
                            }
                            UsersRolesTable.AcceptChanges();
                        }
                        // A trial keeps the first five user rows of each package, counted after
                        // the id filter. Role rows are not trimmed, and with three packages up to
                        // fifteen users can be exported.
                        if (ExportInfo.IsTrial == true)
                        {

                            int trialIndex = 0;
                            foreach (DataRow row in dr.Rows)
                            {
                                if (trialIndex >= 5)
                                {
                                    row.Delete();
                                }
                                trialIndex++;
                            }
                            dr.AcceptChanges();

                        }

                        RoleController rc = new RoleController();

                        // Keeps only the text after the last slash, cutting after the first slash
                        // again and again; for example "host/site/sub" becomes "site/sub" and then
                        // "sub".
                        if (ExportInfo.PortalName.IndexOf("/") > -1)
                        {
                            string portalName = ExportInfo.PortalName;

                            int g = portalName.IndexOf("/");

                            while (g > -1)
                            {
                                portalName = portalName.Substring(g + 1, portalName.Length - (g + 1));
                                g = portalName.IndexOf("/");
                            }
                            ExportInfo.PortalName = portalName;
                        }


                        // The per-package name carries the package number and a timestamp with the
                        // month as an abbreviated name, so each package has its own entry name
                        // inside the zip.
                        ExportInfo.FileName = ((Utils.CheckInvalidCharacters(ExportInfo.PortalName).Replace(" ", "_")) + "_" + i + "_" + DateTime.Now.ToString("yyyyMMMdd_HHmmss"));
                        // Set only on the first package, so every package shares one base path
                        // (directory, portal name and timestamp) for its temporary file and for
                        // the zip.
                        if (string.IsNullOrEmpty(strFileName))
                        {
                            strFileName = ExportInfo.DirExport + (Utils.CheckInvalidCharacters(ExportInfo.PortalName).Replace(" ", "_")) + "_" + DateTime.Now.ToString("yyyyMMMdd_HHmmss");
                        }

                        if (!Directory.Exists(ExportInfo.DirExport))
                        {
                            Directory.CreateDirectory(ExportInfo.DirExport);
                        }


                        IExportUsers exportUtilsProvider = new XmlExportUtils();

                        byte[] file = null;

                        if (ExportInfo.ImpExpFormat == ImportExportFormat.Xml)
                        {
                            ext = ".xml";
                            exportUtilsProvider = new XmlExportUtils();
                        }
                        else if (ExportInfo.ImpExpFormat == ImportExportFormat.Excel)
                        {
                            ext = ".xlsx";

                            // The Excel file is written to the same base path for every package,
                            // so any earlier copy is removed first.
                            if (File.Exists(strFileName + ext))
                            {
                                File.Delete(strFileName + ext);
                            }

                            exportUtilsProvider = new ExcelUtils();
                        }
                        else if (ExportInfo.ImpExpFormat == ImportExportFormat.CSV)
                        {
                            ext = ".csv";
                            exportUtilsProvider = new CSVExport();
                        }
                        
                        // XML and Excel are written to the full path strFileName + ext on disk;
                        // CSV gets only the package name and returns its contents and names
                        // through the out arrays files and filenames.
                        exportUtilsProvider.ExportUsersData(ExportInfo.ImpExpFormat != ImportExportFormat.CSV ? strFileName + ext : ExportInfo.FileName,
                            dr, UsersRolesTable, rc.GetPortalRoles(ExportInfo.PortalID), ProfileController.GetPropertyDefinitionsByPortal(ExportInfo.PortalID, false, false), ExportInfo.PortalID, out  files, out  filenames, ExportInfo.TemplateName, string.Empty);

                        if (ExportInfo.ImpExpFormat != ImportExportFormat.CSV)
                        {
                            // Reads the file just written back into memory. When zipping, the disk
                            // copy is deleted, since the zip is built from these bytes.
                            FileStream fr = File.OpenRead(strFileName + ext);
                            file = new byte[fr.Length];
                            fr.Read(file, 0, file.Length);
                            fr.Close();
                            if (ExportInfo.ZipFile)
                            {
                                File.Delete(strFileName + ext);
                            }
                            // Stores the bytes under the per-package name, so that each package
                            // becomes a separate entry in the zip.
                            zipbinary[i - 1] = file;
                            FilenamesToCopy[i - 1] = ExportInfo.FileName + ext;
                        }
                        else
                        {
                            // Each package's CSV files go into the zip.
                            csvFiles.AddRange(files);
                            csvNames.AddRange(filenames);
                        }
                        // Users and their roles add up over the packages; each package holds all the roles.
                        ExportInfo.Results.UsersExported += exportUtilsProvider.UsersExported;
                        ExportInfo.Results.RolesExported = exportUtilsProvider.RolesExported;
                        ExportInfo.Results.UserRolesExported += exportUtilsProvider.UserRolesExported;
                    }
                    // The export's file is strFileName (its zip, or its plain file when not zipped).
                    ExportInfo.FileName = strFileName.Substring(ExportInfo.DirExport.Length);
                    // The zip is written in both branches; only ZipFile decides below whether the
                    // zip or the plain file is kept.
                    if (ExportInfo.ImpExpFormat != ImportExportFormat.CSV)
                    {
                        ExportInfo.Results.ZipSize = Utils.ZipFile(zipbinary, FilenamesToCopy, strFileName + ".zip");
                    }
                    else
                    {
                        ExportInfo.Results.ZipSize = Utils.ZipFile(csvFiles.ToArray(), csvNames.ToArray(), strFileName + ".zip");
                        if (!ExportInfo.ZipFile)
                        {
                            // Not zipped, a CSV export is the file of its users (the first of its files).
                            File.WriteAllBytes(strFileName + ext, (byte[])files[0]);
                        }
                    }
                    // Set before the rename and the storage steps; if any of those throws, the
                    // catch block sets it back to false.
                    _lastTaskSuccess = true;
                    // The output is copied to a name built from FileGuid and then deleted under
                    // its old name, so later steps find it without knowing the portal name or
                    // timestamp.
                    if (ExportInfo.ZipFile)
                    {
                        if (File.Exists(strFileName + ".zip"))
                        {
                            File.Copy(strFileName + ".zip", ExportInfo.DirExport + ExportInfo.FileGuid.ToString() + ".zip");
                            File.Delete(strFileName + ".zip");
                        }
                    }
                    else
                    {
                        // FileName is now strFileName without its directory, so this path is
                        // strFileName + ext.
                        if (File.Exists(ExportInfo.DirExport + ExportInfo.FileName + ext))
                        {
                            File.Copy(ExportInfo.DirExport + ExportInfo.FileName + ext, ExportInfo.DirExport + ExportInfo.FileGuid.ToString() + ext);
                            File.Delete(ExportInfo.DirExport + ExportInfo.FileName + ext);
                        }
                    }
                    // Installs the request context on this thread; the task info must already be
                    // cached under "ExportTaskInfo", because objEI is used without a null check.
                    HttpContext.Current = this._context;
                    ZalneLix_UMS_TasksInfo objEI = HttpContext.Current.Cache["ExportTaskInfo"] as ZalneLix_UMS_TasksInfo;

                    // Only when the renamed file exists is the task marked "S" and a file record
                    // added; otherwise the run still ends with LastTaskSuccess true.
                    if (File.Exists(ExportInfo.DirExport + ExportInfo.FileGuid.ToString() + (ExportInfo.ZipFile == true ? ".zip" : ext)))
                    {
                        objEI.EndTime = DateTime.Now;
                        objEI.TaskStatus = "S";
                        ZalneLix_UMS_TasksController ctrl = new ZalneLix_UMS_TasksController();
                        // The task status is saved before the file record is added.
                        ctrl.Update(objEI);
                        //Open the Files
                        FileStream fStream = File.OpenRead(ExportInfo.DirExport + ExportInfo.FileGuid.ToString() + (ExportInfo.ZipFile == true ? ".zip" : ext));
                        try
                        {
                            //Read the File into a Byte Array
                            byte[] contents = new byte[fStream.Length];
                            fStream.Read(contents, 0, Convert.ToInt32(fStream.Length));

                            // The stream is closed here and again in the finally block; a second
                            // Close on a FileStream has no effect, and the finally block still
                            // closes it if the read throws.
                            fStream.Close();

                            ZalneLix_UMS_TasksFilesInfo fileItem = new ZalneLix_UMS_TasksFilesInfo();

                            fileItem.TaskId = objEI.TaskId;

                            fileItem.FileGuid = ExportInfo.FileGuid;
                            fileItem.FileData = contents;
                            fileItem.IsZipped = ExportInfo.ZipFile;
                            // The stored extension is ".zip" for a zipped export; otherwise it is
                            // the format's own extension.
                            fileItem.FileExt = ".zip";
                            if (!fileItem.IsZipped)
                            {
                                fileItem.FileExt = ext;
                            }

                            ZalneLix_UMS_TasksFilesController cntrl = new ZalneLix_UMS_TasksFilesController();

                            // Once the bytes are in the file record, the disk copy is deleted, so
                            // the export is kept only in that record.
                            cntrl.Add(fileItem);
                            if (File.Exists(ExportInfo.DirExport + ExportInfo.FileGuid + (ExportInfo.ZipFile == true ? ".zip" : ext)))
                            {
                                File.Delete(ExportInfo.DirExport + ExportInfo.FileGuid + (ExportInfo.ZipFile == true ? ".zip" : ext));
                            }
                        }
                        finally
                        {
                            fStream.Close();
                        }
                    }
                }

                // PackageDisabled is a bool, so exactly one of the two branches runs for each
                // export.
                if (ExportInfo.PackageDisabled == true)
                {
                    // Loads every exported user and role of the portal at once, without package
                    // numbers.
                    DataTable dr = DataProvider.Instance().ZalneLix_UMS_GetExportUsers(ExportInfo.PortalID);
                    IDataReader drRoles = DataProvider.Instance().ZalneLix_UMS_GetExportUsersRoles(ExportInfo.PortalID);
                    DataTable UsersRolesTable = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(drRoles);

                    if (string.IsNullOrEmpty(ExportInfo.UsersIDs) == false)
                    {
                        foreach (DataRow row in dr.Rows)
                        {
                            var x = row["UserId"];
                            if (!ExportInfo.UsersIDs.Contains("|" + x + "|"))
                            {
                                row.Delete();
                            }
                        }
                        dr.AcceptChanges();
                        foreach (DataRow row in UsersRolesTable.Rows)
                        {
                            var x = row["UserId"];
                            if (!ExportInfo.UsersIDs.Contains("|" + x + "|"))
                            {
                                row.Delete();
                            }
                        }
                        UsersRolesTable.AcceptChanges();
                    }
                    if (ExportInfo.IsTrial == true)
                    {

                        int trialIndex = 0;
                        foreach (DataRow row in dr.Rows)
                        {
                            if (trialIndex >= 5)
                            {
                                row.Delete();
                            }
                            trialIndex++;
                        }
                        dr.AcceptChanges();

                    }

                    RoleController rc = new RoleController();

                    if (ExportInfo.PortalName.IndexOf("/") > -1)
                    {
                        string portalName = ExportInfo.PortalName;

                        int g = portalName.IndexOf("/");

                        while (g > -1)
                        {
                            portalName = portalName.Substring(g + 1, portalName.Length - (g + 1));
                            g = portalName.IndexOf("/");
                        }
                        ExportInfo.PortalName = portalName;
                    }


                    // Keeps a FileName the caller already set; otherwise it uses the portal name
                    // and a timestamp, with no package number.
                    if (string.IsNullOrEmpty(ExportInfo.FileName))
                    {
                        ExportInfo.FileName = ((Utils.CheckInvalidCharacters(ExportInfo.PortalName).Replace(" ", "_")) + "_" + DateTime.Now.ToString("yyyyMMMdd_HHmmss"));
                    }
                    string strFileName = ExportInfo.DirExport + ExportInfo.FileName;

                    if (!Directory.Exists(ExportInfo.DirExport))
                    {
                        Directory.CreateDirectory(ExportInfo.DirExport);
                    }
                    string ext = "";


                    IExportUsers exportUtilsProvider = new XmlExportUtils();

                    byte[] file = null;
                    object[] zipbinary = null;
                    string[] filenames = null;
                    if (ExportInfo.ImpExpFormat == ImportExportFormat.Xml)
                    {
                        ext = ".xml";
                        exportUtilsProvider = new XmlExportUtils();
                    }
                    else if (ExportInfo.ImpExpFormat == ImportExportFormat.Excel)
                    {
                        ext = ".xlsx";

                        if (File.Exists(strFileName + ext))
                        {
                            File.Delete(strFileName + ext);
                        }

                        exportUtilsProvider = new ExcelUtils();
                    }
                    else if (ExportInfo.ImpExpFormat == ImportExportFormat.CSV)
                    {
                        ext = ".csv";
                        exportUtilsProvider = new CSVExport();
                    }
                    // For CSV, the out arrays fill zipbinary and filenames directly; for XML and
                    // Excel, they are replaced below.
                    exportUtilsProvider.ExportUsersData(ExportInfo.ImpExpFormat != ImportExportFormat.CSV ? strFileName + ext : ExportInfo.FileName,
                        dr, UsersRolesTable, rc.GetPortalRoles(ExportInfo.PortalID),
                        ProfileController.GetPropertyDefinitionsByPortal(ExportInfo.PortalID, false, false), 
                        ExportInfo.PortalID, out  zipbinary, out  filenames, ExportInfo.TemplateName, string.Empty);
                    
                    if (ExportInfo.ImpExpFormat != ImportExportFormat.CSV)
                    {
                        FileStream fr = File.OpenRead(strFileName + ext);
                        file = new byte[fr.Length];
                        fr.Read(file, 0, file.Length);
                        fr.Close();
                        if (ExportInfo.ZipFile)
                        {
                            File.Delete(strFileName + ext);
                        }
                        // For XML and Excel, the zip holds a single entry: the file just read
                        // back.
                        zipbinary = new object[] { file };
                        filenames = new string[] { ExportInfo.FileName + ext };
                    }
                    // The zip is built in every format; when ZipFile is false, it stays on disk
                    // under its timestamped name, and the plain file is what gets renamed and
                    // stored.
                    ExportInfo.Results.ZipSize = Utils.ZipFile(zipbinary, filenames, strFileName + ".zip");
                    if (ExportInfo.ImpExpFormat == ImportExportFormat.CSV && !ExportInfo.ZipFile)
                    {
                        // An unzipped CSV export writes the first buffer the CSV exporter returned
                        // as the plain file.
                        File.WriteAllBytes(strFileName + ext, (byte[])zipbinary[0]);
                    }
                    // A single pass, so the counts are assigned, not added up as in the package
                    // branch.
                    ExportInfo.Results.UsersExported = exportUtilsProvider.UsersExported;
                    ExportInfo.Results.RolesExported = exportUtilsProvider.RolesExported;
                    ExportInfo.Results.UserRolesExported = exportUtilsProvider.UserRolesExported;
                    _lastTaskSuccess = true;
                    if (ExportInfo.ZipFile)
                    {
                        if (File.Exists(ExportInfo.DirExport + ExportInfo.FileName + ".zip"))
                        {
                            File.Copy(ExportInfo.DirExport + ExportInfo.FileName + ".zip", ExportInfo.DirExport + ExportInfo.FileGuid.ToString() + ".zip");
                            File.Delete(ExportInfo.DirExport + ExportInfo.FileName + ".zip");
                        }
                    }
                    else
                    {
                        if (File.Exists(ExportInfo.DirExport + ExportInfo.FileName + ext))
                        {
                            File.Copy(ExportInfo.DirExport + ExportInfo.FileName + ext, ExportInfo.DirExport + ExportInfo.FileGuid.ToString() + ext);
                            File.Delete(ExportInfo.DirExport + ExportInfo.FileName + ext);
                        }
                    }
                    HttpContext.Current = this._context;
                    ZalneLix_UMS_TasksInfo objEI = HttpContext.Current.Cache["ExportTaskInfo"] as ZalneLix_UMS_TasksInfo;

                    if (File.Exists(ExportInfo.DirExport + ExportInfo.FileGuid.ToString() + (ExportInfo.ZipFile == true ? ".zip" : ext)))
                    {
                        objEI.EndTime = DateTime.Now;
                        objEI.TaskStatus = "S";
                        ZalneLix_UMS_TasksController ctrl = new ZalneLix_UMS_TasksController();
                        ctrl.Update(objEI);
                        //Open the Files
                        FileStream fStream = File.OpenRead(ExportInfo.DirExport + ExportInfo.FileGuid.ToString() + (ExportInfo.ZipFile == true ? ".zip" : ext));
                        try
                        {
                            //Read the File into a Byte Array
                            byte[] contents = new byte[fStream.Length];
                            fStream.Read(contents, 0, Convert.ToInt32(fStream.Length));

                            fStream.Close();

                            ZalneLix_UMS_TasksFilesInfo fileItem = new ZalneLix_UMS_TasksFilesInfo();

                            fileItem.TaskId = objEI.TaskId;

                            fileItem.FileGuid = ExportInfo.FileGuid;
                            fileItem.FileData = contents;
                            fileItem.IsZipped = ExportInfo.ZipFile;
                            fileItem.FileExt = ".zip";
                            if (!fileItem.IsZipped)
                            {
                                fileItem.FileExt = ext;
                            }

                            ZalneLix_UMS_TasksFilesController cntrl = new ZalneLix_UMS_TasksFilesController();

                            cntrl.Add(fileItem);
                            if (File.Exists(ExportInfo.DirExport + ExportInfo.FileGuid + (ExportInfo.ZipFile == true ? ".zip" : ext)))
                            {
                                File.Delete(ExportInfo.DirExport + ExportInfo.FileGuid + (ExportInfo.ZipFile == true ? ".zip" : ext));
                            }
                        }
                        finally
                        {
                            fStream.Close();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Saves the failure where LastTaskSuccess and ExceptionOccured report it once the
                // finally block has set the finish time.
                _lastTaskSuccess = false;
                _exceptionOccured = ex;

                HttpContext.Current = this._context;
                // The cached task info is marked "E" with the full error text and saved; no file
                // record is added.
                ZalneLix_UMS_TasksInfo objEI = HttpContext.Current.Cache["ExportTaskInfo"] as ZalneLix_UMS_TasksInfo;
                objEI.EndTime = DateTime.Now;
                objEI.TaskStatus = "E";
                objEI.Exception = Utils.GetErrorFullInfo(ex);
                ZalneLix_UMS_TasksController ctrl = new ZalneLix_UMS_TasksController();
                ctrl.Update(objEI);
            }
            finally
            {
                // Runs after success or failure, so Running goes back to false and RunTask can
                // start again; setting the finish time also makes LastTaskSuccess and
                // LastFinishTime readable.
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
