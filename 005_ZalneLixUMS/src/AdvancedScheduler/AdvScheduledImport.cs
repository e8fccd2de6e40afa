/*
 * Runs a scheduled user import for one schedule id handed over by the scheduler. DoWork loads the
 * schedule record and its named settings, then either passes control to importSQLLDAP for a SQL or
 * LDAP source or builds an import from a local or FTP-fetched file. Both paths first build an
 * HttpContext through SchedulerHttpContext, because the code below reads HttpContext.Current for
 * the request address and the cache. newImport and importSQLLDAP create the import and task rows,
 * put the task record in the cache under "ImportTaskInfo" and start the ImportUsersTask held in
 * the task field. On the file path, DoWork reads that cache entry back to save the task id on the
 * schedule, and TrueJob then runs the package for that id.
 */
using System;
using System.Web;
using System.Threading;
using System.IO;
using System.Web.Hosting;
using System.Data;

using Prinorex.MooTools;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Exceptions;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.Tools.ImportExport;
using ZalneLix.UMS.BLL;
using ZalneLix.UMS.DAL;

namespace ZalneLix.UMS.AdvancedScheduler
{
	public class AdvScheduledImport : ASSchedulerClientInterface
	{

		/// <summary>
		/// Import runner shared by DoWork and the helpers; DoWork must create it before calling
		/// newImport or importSQLLDAP, which call RunTask on it.
		/// </summary>
		private ImportUsersTask task;

		/// <summary>
		/// Runs the stored import package for a task id; a task that is found and disabled is
		/// skipped, while a missing task record still lets the package run.
		/// </summary>
		private void TrueJob(int TaskID)
		{
			ZalneLix_UMS_TasksController tc = new ZalneLix_UMS_TasksController();
			ZalneLix_UMS_TasksInfo ti = tc.GetItem(TaskID);
			if (ti != null)
			{
				if (ti.IsEnabled == false)
				{
					return;
				}
			}
			ImportDB db = new ImportDB();
			db.ImportPackage(TaskID);
		}

		/// <summary>
		/// Entry point called by the scheduler with the schedule id as text; any failure, including
		/// an unparseable id, surfaces as an ApplicationException built from the message text
		/// alone.
		/// </summary>
		public void DoWork(string parameters)
        {
            try
            {
                int scheduleId;
                try
                {
                    scheduleId = int.Parse(parameters);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Invalid scheduleId in parameters.", ex);
                }

                //email, CopyExists, SuffixForExists, FileName, FilePath, ImportFileSelection, DirExport, DirExportExceptions, ExpiryDate, Authorized, SendNotification, PortalID, PortalName, TypeOfImport, AdditionalRolesXML, EnableAuditTracking, PackageSize
                ASControl scCtrl = new ASControl();
                // The schedule record supplies StartingParams and the remembered TaskId used at
                // the end.
                ASInfo asItem = scCtrl.GetItem(scheduleId);

                // Each setting is a separate database read; a missing setting comes back as an
                // empty string, which the parsing below treats as unset or false.
                string email = getSettingValue(scheduleId, "email");
                string copyExists = getSettingValue(scheduleId, "CopyExists");
                string suffixForExists = getSettingValue(scheduleId, "SuffixForExists");
                string fileName = getSettingValue(scheduleId, "FileName");
                string filePath = getSettingValue(scheduleId, "FilePath");
                string importFileSelection = getSettingValue(scheduleId, "ImportFileSelection");
                string ftpHost = getSettingValue(scheduleId, "FTPHost");
                string ftpUsername = getSettingValue(scheduleId, "FTPUsername");
                string ftpPassword = getSettingValue(scheduleId, "FTPPassword");
                string ftpPath = getSettingValue(scheduleId, "FTPPath");
                string ftpFilename = getSettingValue(scheduleId, "FTPFilename");
                string ftpDelete = getSettingValue(scheduleId, "FTPDeleteFile");
                string dirExport = getSettingValue(scheduleId, "DirExport");
                string dirExportExceptions = getSettingValue(scheduleId, "DirExportExceptions");
                string expiryDate = getSettingValue(scheduleId, "ExpiryDate");
                string authorized = getSettingValue(scheduleId, "Authorized");
                string sendNotification = getSettingValue(scheduleId, "SendNotification");
                string portalId = getSettingValue(scheduleId, "PortalID");
                string portalName = getSettingValue(scheduleId, "PortalName");
                string importType = getSettingValue(scheduleId, "TypeOfImport");
                string additionalRolesXML = getSettingValue(scheduleId, "AdditionalRolesXML");
                string enableAuditTracking = getSettingValue(scheduleId, "EnableAuditTracking");
                string packageSize = getSettingValue(scheduleId, "PackageSize");
                bool importControlled = false;
                // TryParse leaves false for missing or non-boolean text, so controlled import is
                // off unless explicitly enabled.
                bool.TryParse(getSettingValue(scheduleId, "ImportControlled"), out importControlled);
                string generatePasswordsType = getSettingValue(scheduleId, "GeneratePasswordsType");


                // Selection L with no file path means a SQL or LDAP source; that path sets up its
                // own context and task and returns at once, without waiting for the task or
                // calling TrueJob.
                if (string.IsNullOrEmpty(filePath) && importFileSelection == "L")
                {

                    AdvScheduledImport.SchedulerHttpContext.setHttpContextWithSimulatedRequest();
                    this.task = new ImportUsersTask();
                    this.task._context = HttpContext.Current;
                    this.importSQLLDAP(scheduleId);
                    return;
                }


                ImportDataInfo importInfo = new ImportDataInfo();
                importInfo.UserLayerData.PortalEmail = email;
                // ImportExistsAsNew is set only when the setting is present; unreadable text
                // becomes false.
                if (!string.IsNullOrEmpty(copyExists))
                {
                    bool CopyExists1 = false;
                    bool.TryParse(copyExists, out CopyExists1);
                    importInfo.UserLayerData.ImportExistsAsNew = CopyExists1;
                }
                importInfo.UserLayerData.SuffixForAddingExists = suffixForExists;

                if (importFileSelection == "F")
                {
                    // FTP selection downloads the remote file under a timestamped name into the
                    // ftp_source folder and then imports it like a local file.
                    FTPClient fc = new FTPClient(ftpHost, ftpUsername, ftpPassword);
                    string ftpFolder = ftpPath;
                    // Adds a trailing slash so that folder and file name join into one remote
                    // path.
                    if (!ftpFolder.EndsWith("/"))
                    {
                        ftpFolder = ftpFolder + "/";
                    }
                    string fileN = ftpFilename;
                    string newFileName = Utils.ReturnFileNameWithTimestamp(fileN);
                    string folder_save = Utils.ReturnFolderPath("ftp_source");
                    string pathSave = folder_save + newFileName;
                    fc.download(ftpFolder + fileN, pathSave);
                    // Convert.ToBoolean accepts only True or False text, in any case; anything
                    // else throws and ends the job through the outer catch.
                    bool FTPDelme = System.Convert.ToBoolean(ftpDelete);
                    if (FTPDelme)
                    {
                        // A failed remote delete is only logged, so the downloaded copy is still
                        // imported.
                        try { fc.delete(ftpFolder + fileN); }
                        catch (Exception ex) { Exceptions.LogException(ex); }
                    }
                    // From here on, the downloaded copy replaces any configured local path and
                    // name.
                    filePath = pathSave;
                    fileName = newFileName;
                }

                if (!string.IsNullOrEmpty(filePath))
                {
                    importInfo.FileData.FilePath = filePath;
                }
				// An empty name is stored as none.
				importInfo.FileData.FileName = string.IsNullOrEmpty(fileName) ? "none" : fileName;
                importInfo.FileData.DirExport = dirExport;
                importInfo.FileData.DirExportExceptions = dirExportExceptions;
                if (!string.IsNullOrEmpty(filePath))
                {
                    // A missing file leaves FileStream unset; FileShare.ReadWrite lets other
                    // handles keep reading or writing the file while it is open here.
                    if (File.Exists(filePath))
                    {
                        importInfo.FileData.FileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    }
                }
                // Text equal to DBNull's string form, or an empty setting, means no expiry; any
                // other text must parse as a date.
                if (expiryDate == System.DBNull.Value.ToString() || string.IsNullOrEmpty(expiryDate))
                    importInfo.UserLayerData.ExpirtyDate = System.DBNull.Value;
                else
                    importInfo.UserLayerData.ExpirtyDate = DateTime.Parse(expiryDate);

                if (!string.IsNullOrEmpty(authorized))
                {
                    bool Authorized1 = false;
                    bool.TryParse(authorized, out Authorized1);
                    importInfo.UserLayerData.Authorized = Authorized1;
                }
                if (!string.IsNullOrEmpty(sendNotification))
                {
                    bool sendNotification1 = false;
                    bool.TryParse(sendNotification, out sendNotification1);
                    importInfo.UserLayerData.SendNotification = sendNotification1;
                }

                if (!string.IsNullOrEmpty(portalId))
                {
                    // int.Parse throws on non-numeric text, and an empty setting leaves PortalID
                    // at the ImportDataInfo default.
                    importInfo.UserLayerData.PortalID = int.Parse(portalId);
                }
                importInfo.UserLayerData.PortalName = portalName;
                // Convert.ToInt32 throws on non-numeric text, and the number is cast straight to
                // the ImportType flags.
                int importTypeInt = Convert.ToInt32(importType);
                importInfo.UserLayerData.TypeOfImport = (ImportType)importTypeInt;

                importInfo.UserLayerData.ImportControlled = importControlled;

                // Mapping settings are read only for controlled imports.
                if (importControlled)
                {
                    importInfo.UserLayerData.MappingSchema = getSettingValue(scheduleId, "ImportControlledMappingSchema");
                    importInfo.UserLayerData.MappingType = getSettingValue(scheduleId, "ImportControlledMappingType");
                    bool ReadFirstRow1 = false;
                    bool.TryParse(getSettingValue(scheduleId, "ImportControlledReadFirstRow"), out ReadFirstRow1);
                    importInfo.UserLayerData.ReadFirstRow = ReadFirstRow1;
                }

                // Any roles value other than DBNull's string form is taken as a file path, and the
                // file's whole text becomes the roles XML.
                if (additionalRolesXML == System.DBNull.Value.ToString())
                    importInfo.UserLayerData.AdditionalRolesXML = System.DBNull.Value;
                else
                {
                    StreamReader roles_file = File.OpenText(additionalRolesXML);
                    importInfo.UserLayerData.AdditionalRolesXML = roles_file.ReadToEnd();

                    importTypeInt = Convert.ToInt32(importType);
                    importInfo.UserLayerData.TypeOfImport = (ImportType)importTypeInt;
                    roles_file.Close();
                }

                // Password type, audit flag and package size must all be present and parseable,
                // because Convert throws otherwise.
                importInfo.UserLayerData.AutogeneratePassword = (AutogeneratePasswordType)Convert.ToInt32(generatePasswordsType);
                bool audittrack = Convert.ToBoolean(enableAuditTracking);
                importInfo.UserLayerData.EnableAuditTracking = audittrack;
                importInfo.PackageSize = Convert.ToInt32(packageSize);

                //process job
                MooXmlStringList xsl = new MooXmlStringList();
                // Reads the kind from the schedule's starting parameters, as written by
                // ASConfigController.GetConfigString.
                xsl.SetText(asItem.StartingParams);
                string scheduleKind = xsl.GetParamValue(ASConsts.C_SCHEDULEKIND);
                // A new import and task are created when the schedule has no remembered task or
                // repeats. Other schedules reuse the saved task: a days-of-week schedule, for
                // example, creates its task on the first run, and later runs only call TrueJob
                // with it.
                if (asItem.TaskId == Null.NullInteger || asItem.TaskId == 0 || scheduleKind == ASConsts.C_SCHEDULEKIND_REPEAT)
                {
                    AdvScheduledImport.SchedulerHttpContext.setHttpContextWithSimulatedRequest();
                    this.task = new ImportUsersTask();
                    this.task._context = HttpContext.Current;
                    this.newImport(importInfo);
                    // Polls every three seconds until the background task stops, so that the cache
                    // entry read below is final.
                    while (task.Running)
                    {
                        System.Threading.Thread.Sleep(3000);
                    }
                    // newImport left the task record in the cache; its id is saved on the schedule
                    // so later runs can reuse it.
                    ZalneLix_UMS_TasksInfo info = HttpContext.Current.Cache["ImportTaskInfo"] as ZalneLix_UMS_TasksInfo;
                    if (info != null)
                    {
                        asItem.TaskId = info.TaskId;
                        scCtrl.Update(asItem);
                    }
                }
                // Runs the package for the remembered or newly created task.
                TrueJob(asItem.TaskId);
            }
            catch (Exception ex)
            {
                throw new ApplicationException(ex.Message);
            }
        }

		/// <summary>
		/// Gives a scheduler thread an HttpContext by building one from a simulated request for
		/// default.aspx, so HttpContext.Current, its Request and its Cache can be used outside a
		/// real web request.
		/// </summary>
		public class SchedulerHttpContext
        {
            /// <summary>
            /// Physical application folder, cached across calls because the first call clears the
            /// .appPath value it was read from.
            /// </summary>
            static private String _appPhysicalDir;

            public static void setHttpContextWithSimulatedRequest()
            {
                String webRoot = "/"; //fake it, we don't know the settings
                if (_appPhysicalDir == null)
                {
                    // Reads the folder from the application domain's .appPath data and throws when
                    // that value is absent.
                    if (Thread.GetDomain().GetData(".appPath") != null)
                        _appPhysicalDir = Thread.GetDomain().GetData(".appPath").ToString();
                    else throw new System.Exception("Error 1: CRASH!");
                }
                if (_appPhysicalDir.Length == 0)
                {
                    if (Thread.GetDomain().GetData(".appPath") != null)
                        _appPhysicalDir = Thread.GetDomain().GetData(".appPath").ToString();
                    else throw new System.Exception("Error 2: CRASH!");
                }
                // From here on .appPath is null for the domain, so later calls work only through
                // the cached _appPhysicalDir.
                Thread.GetDomain().SetData(".appPath", null);

                // Defaul.aspx is used for the simulation. It can be used a with "home.aspx" default document (in case there's no directory name in path)
                String page = (HttpRuntime.AppDomainAppVirtualPath + "/default.aspx").TrimStart("/".ToCharArray());
                String query = "";
                StringWriter sw = new StringWriter();
                // Page output goes to the StringWriter, which is not read afterwards.
                SimpleWorkerRequest wr = new SimpleWorkerRequest(webRoot, _appPhysicalDir, page, query, sw);

                // Create the HttpContext object
                HttpContext.Current = new HttpContext(wr);
            }
		}


		/// <summary>
		/// Builds and starts a controlled Users and UserRoles import whose source is an LDAP query
		/// or a SQL string; LDAP parameters, when present, are stored instead of the SQL string and
		/// connection string. Most options are fixed rather than read: duplicates are handled with
		/// E, passwords are not generated, there is no expiry, audit tracking is on and the package
		/// size is 500. DoWork must set up the simulated context and the task field first, because
		/// this method uses both.
		/// </summary>
		private void importSQLLDAP(int scheduleId)
		{
			string email = getSettingValue(scheduleId, "email");
			string copyExists = getSettingValue(scheduleId, "CopyExists");
			string suffixForExists = getSettingValue(scheduleId, "SuffixForExists");
			string fileName = getSettingValue(scheduleId, "FileName");
			string filePath = getSettingValue(scheduleId, "FilePath");
			string dirExport = getSettingValue(scheduleId, "DirExport");
			string dirExportExceptions = getSettingValue(scheduleId, "DirExportExceptions");
			string expiryDate = getSettingValue(scheduleId, "ExpiryDate");
			string authorized = getSettingValue(scheduleId, "Authorized");
			string sendNotification = getSettingValue(scheduleId, "SendNotification");
			string portalId = getSettingValue(scheduleId, "PortalID");
			string portalName = getSettingValue(scheduleId, "PortalName");
			string importType = getSettingValue(scheduleId, "TypeOfImport");
			string additionalRolesXML = getSettingValue(scheduleId, "AdditionalRolesXML");
			string enableAuditTracking = getSettingValue(scheduleId, "EnableAuditTracking");
			string packageSize = getSettingValue(scheduleId, "PackageSize");
			// The portal email here comes from the PortalEmail setting, not from the email setting
			// used on the file path.
			string PortalEmail = getSettingValue(scheduleId, "PortalEmail");
			bool importControlled = false;
			bool.TryParse(getSettingValue(scheduleId, "ImportControlled"), out importControlled);
			string LDAPParameters = getSettingValue(scheduleId, "LDAPParameters");
			string SQLString = getSettingValue(scheduleId, "SqlString");
			string ConnectionString = getSettingValue(scheduleId, "ConnectionString");


			ZalneLix_UMS_ImportsController importc = new ZalneLix_UMS_ImportsController();
			ZalneLix_UMS_ImportsInfo import = new ZalneLix_UMS_ImportsInfo();

			//set up the import data info
			ImportDataInfo importInfo = new ImportDataInfo();
			importInfo.UserLayerData.PortalEmail = PortalEmail;
			// Convert.ToBoolean throws on text other than True or False.
			if (!string.IsNullOrEmpty(copyExists)) importInfo.UserLayerData.ImportExistsAsNew = System.Convert.ToBoolean(copyExists);
			importInfo.UserLayerData.ImportExistsUpdateUserData = false;
			importInfo.UserLayerData.ImportExistsUpdate_PasswordUpdate = false;
			
			//for new import dtls
			import.HandlingDuplicates = "E";
			import.ImportExistsUpdateUserData = importInfo.UserLayerData.ImportExistsUpdateUserData;
			import.ImportExistsUpdate_PasswordUpdate = importInfo.UserLayerData.ImportExistsUpdate_PasswordUpdate;

			importInfo.UserLayerData.SuffixForAddingExists = suffixForExists;
			import.ImportWithSuffix = suffixForExists;

			importInfo.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.None;

			import.GeneratePasswords = false;
			import.GeneratePasswordsType = Convert.ToInt32(importInfo.UserLayerData.AutogeneratePassword);

			importInfo.FileData.FileName = "none";

			importInfo.FileData.DirExport = dirExport;
			// The exceptions folder is derived from the export folder rather than read from a
			// setting; for example, exp\ gives exp\Exceptions\.
			importInfo.FileData.DirExportExceptions = importInfo.FileData.DirExport + "Exceptions\\";

			import.FileName = "none";

			importInfo.UserLayerData.ExpirtyDate = System.DBNull.Value;

			if (!string.IsNullOrEmpty(authorized))
			{
				bool Authorized1 = false;
				bool.TryParse(authorized, out Authorized1);
				importInfo.UserLayerData.Authorized = Authorized1;
			}
			if (!string.IsNullOrEmpty(sendNotification))
			{
				bool sendNotification1 = false;
				bool.TryParse(sendNotification, out sendNotification1);
				importInfo.UserLayerData.SendNotification = sendNotification1;
			}

			if (!string.IsNullOrEmpty(portalId))
			{
				importInfo.UserLayerData.PortalID = int.Parse(portalId);
			}
			importInfo.UserLayerData.PortalName = portalName;

			//for new import info
			import.Authorized = importInfo.UserLayerData.Authorized;
			import.SendNotification = importInfo.UserLayerData.SendNotification;
			import.PortalId = importInfo.UserLayerData.PortalID;

			//Users and UserRoles types
			importInfo.UserLayerData.TypeOfImport = ImportType.Users | ImportType.UserRoles;

			//new import
			import.ImportMode = Convert.ToInt32(importInfo.UserLayerData.TypeOfImport);

			importInfo.UserLayerData.ImportControlled = true;
			
			import.ImportControlled = importInfo.UserLayerData.ImportControlled;
			importInfo.UserLayerData.AdditionalRolesXML = System.DBNull.Value;

			int importTypeInt = Convert.ToInt32(importType);
			// When the roles setting names a file, its text is read and TypeOfImport is replaced
			// by the number from the TypeOfImport setting, overriding the Users and UserRoles
			// value set above.
			if (additionalRolesXML == System.DBNull.Value.ToString())
				importInfo.UserLayerData.AdditionalRolesXML = System.DBNull.Value;
			else
			{
				StreamReader roles_file = File.OpenText(additionalRolesXML);
				importInfo.UserLayerData.AdditionalRolesXML = roles_file.ReadToEnd();

				importTypeInt = Convert.ToInt32(importType);
				importInfo.UserLayerData.TypeOfImport = (ImportType)importTypeInt;
				roles_file.Close();
			}
			importInfo.UserLayerData.EnableAuditTracking = true;

			//new import
			import.UploadedBy = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo().UserID;
			import.UploadedDate = DateTime.Now;
			// The package size is fixed here, whereas the file path reads it from settings.
			importInfo.PackageSize = 500;

            import.MappingSchema = importInfo.UserLayerData.MappingSchema = getSettingValue(scheduleId, "ImportControlledMappingSchema");
            import.MappingType = importInfo.UserLayerData.MappingType = getSettingValue(scheduleId, "ImportControlledMappingType");

			//new import sql & ldap
			if (!string.IsNullOrEmpty(LDAPParameters))
			{
				import.LDAPParameters = LDAPParameters;
			}
			else
			{
				import.SqlString = SQLString;
				import.ConnectionString = ConnectionString;
			}

			import.AdditionalRolesXML = importInfo.UserLayerData.AdditionalRolesXML.ToString();

			// The new import row's id links the task created below to this import.
			int importId = importc.Add(import);
			importInfo.ImportId = importId;

			//create task, call import, return
			ZalneLix_UMS_TasksController taskc = new ZalneLix_UMS_TasksController();
			// This local record shadows the task field: the record goes into the cache, while
			// RunTask is called on the runner that DoWork created.
			ZalneLix_UMS_TasksInfo task = new ZalneLix_UMS_TasksInfo();
			task.CreatedBy = DotNetNuke.Entities.Users.UserController.Instance.GetCurrentUserInfo().UserID;
			task.TaskCreatedDate = DateTime.Now;
			task.StartTime = DateTime.Now;
			task.EndTime = DotNetNuke.Common.Utilities.Null.NullDate;
			task.TaskType = "I";
			// This read of Request is why a simulated HttpContext must exist before the call.
			task.UserIP = System.Web.HttpContext.Current.Request.UserHostAddress;
			task.PortalId = importInfo.UserLayerData.PortalID;
			task.TaskStatus = "L";
			task.ImportId = importInfo.ImportId;
			task.TaskId = taskc.Add(task);

			HttpContext.Current.Cache["ImportTaskInfo"] = task;
			this.task.RunTask(importInfo);
		}

		/// <summary>
		/// Returns the first row's SettingValue as text, or an empty string when no row exists; a
		/// database null becomes DBNull's string form, which DoWork compares against.
		/// </summary>
		private string getSettingValue(int scheduleId, string settingName)
		{
			IDataReader idr = DataProvider.Instance().ZalneLix_UMS_AS_SchedulesItemSettingsGet(scheduleId, settingName);
			DataTable results = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(idr);
			if (results.Rows.Count > 0)
			{
				return results.Rows[0]["SettingValue"].ToString();
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Creates the import row and task row for a file import and starts the background run,
		/// doing nothing if the shared runner is already running; the cached task record is what
		/// DoWork reads once the run ends.
		/// </summary>
		private void newImport(ImportDataInfo importInfo)
		{
			if (this.task.Running == false)
			{

				ZalneLix_UMS_ImportsController importc = new ZalneLix_UMS_ImportsController();
				ZalneLix_UMS_ImportsInfo import = new ZalneLix_UMS_ImportsInfo();
				import.HandlingDuplicates = importInfo.UserLayerData.ImportExistsAsNew ? "I" : "E";
				import.ImportWithSuffix = importInfo.UserLayerData.SuffixForAddingExists;

				import.GeneratePasswords = false;
				import.GeneratePasswordsType = Convert.ToInt32(importInfo.UserLayerData.AutogeneratePassword);

				import.FileName = Path.GetFileNameWithoutExtension(importInfo.FileData.FilePath);
				// The stored name is the path's file name without extension, so a path ending in
				// users_2.csv gives users_2; a null or empty path gives none.
				if (string.IsNullOrEmpty(import.FileName)) { import.FileName = "none"; }

				import.Authorized = importInfo.UserLayerData.Authorized;
				import.SendNotification = importInfo.UserLayerData.SendNotification;
				import.PortalId = importInfo.UserLayerData.PortalID;
				import.ImportMode = Convert.ToInt32(importInfo.UserLayerData.TypeOfImport);
				import.UploadedBy = UserController.Instance.GetCurrentUserInfo().UserID;
				import.UploadedDate = DateTime.Now;

				import.EnableAuditTracking = importInfo.UserLayerData.EnableAuditTracking;

				// The import id is written back onto importInfo so that the task record and
				// RunTask both refer to this import.
				importInfo.ImportId = importc.Add(import);

				ZalneLix_UMS_TasksController taskc = new ZalneLix_UMS_TasksController();
				ZalneLix_UMS_TasksInfo task = new ZalneLix_UMS_TasksInfo();
				task.CreatedBy = UserController.Instance.GetCurrentUserInfo().UserID;
				task.TaskCreatedDate = DateTime.Now;
				task.StartTime = DateTime.Now;
				task.EndTime = Null.NullDate;
				task.TaskType = "I";
				task.UserIP = System.Web.HttpContext.Current.Request.UserHostAddress;
				task.PortalId = importInfo.UserLayerData.PortalID;
				task.TaskStatus = "L";
				task.ImportId = importInfo.ImportId;
				task.TaskId = taskc.Add(task);

				HttpContext.Current.Cache["ImportTaskInfo"] = task;
				// The task record is cached before RunTask starts, so DoWork finds it once polling
				// ends.
				this.task.RunTask(importInfo);
			}
		}

	}
}
