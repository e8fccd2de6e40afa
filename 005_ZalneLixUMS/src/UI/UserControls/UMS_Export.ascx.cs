/*
 * Builds the user-export screen, which starts a background export of a chosen portal or saves the
 * same settings as a recurring scheduled export. One ExportUsersTask is kept in the application
 * cache. Every request reads its Running flag, and newExport starts it only when it is idle. On
 * first load, or when ReLoad forces it, Page_Load fills the portal list, the export templates and
 * the default package size. The export button writes an export record and a task record, passes
 * the settings to the task and redirects. The schedule button stores a schedule record plus
 * key/value settings tied to that schedule's id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.DirectoryServices;
using System.IO;

using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Roles;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework;
using DotNetNuke.Entities.Modules;

using ZalneLix.UMS;

using ZalneLix.UMS.BLL;
using ZalneLix.UMS.AdvancedScheduler;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.Tools.ImportExport;


namespace ZalneLix.UMS.UI.UserControls
{
    public class UMS_Export : PortalModuleBase, IReloadable, IActionable
    {
        #region Controlss

        public PortalSettings _portalSettings;
        /// <summary>
        /// Shared export worker read from the application cache, so all users and requests of the
        /// application see the same instance and the same Running state.
        /// </summary>
        private ExportUsersTask _task;

        protected DropDownList ddlExportPortals;
        protected HyperLink _hlExportFileZip;
        protected DotNetNuke.UI.UserControls.LabelControl _lblExportError;
        protected LinkButton _cmdExportExecute;
        protected RadioButtonList rblExportFormat;
        protected CheckBox _cbExportEncryptPasswords;
        protected DotNetNuke.UI.UserControls.LabelControl _lblExportReportUserRoles;
        protected DotNetNuke.UI.UserControls.LabelControl _lblExportReportRoles;
        protected DotNetNuke.UI.UserControls.LabelControl _lblExportReportUsers;
        protected DotNetNuke.UI.UserControls.LabelControl _lblExportReportFormat;
        protected Panel _pnlExportReport;
        protected TextBox _txtExportEmail;
        protected LinkButton _cmdAddExportToSchedule;
        protected UMS_ASEdit ctlASEdit;
        protected DropDownList _ddlExportTemplates;
        protected Panel _pnlAddExportToScheduleError;
        protected UpdatePanel _upExport;
        protected HtmlTable _tblTrial;
        protected CheckBox _chkZipfile;
        protected TextBox _txtPackageSize;
        protected CheckBox _chkPackageDisabled;

        #endregion

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Cache is application-wide, so the first request creates the task and later requests
            // reuse it; a running export stays visible across postbacks and users.
            _task = Cache["ExportUsersTask"] as ExportUsersTask;
            if (_task == null)
            {
                _task = new ExportUsersTask();
                // The task keeps the HttpContext of the request that created it.
                _task._context = HttpContext.Current;
                Cache["ExportUsersTask"] = _task;
            }

            if (_task.Running)
            {
                setupPageWithTaskRunning();
            }
            else
            {
                setupPageWithTaskNotRunning();
            }


            // The task is set up before the authorization and visibility checks, so the
            // running/not-running setup runs even when the rest of the load is skipped.
            if (!Utils.CheckAuthorization(this)) return;
            if (!this.Visible) return;

            _portalSettings = (PortalSettings)HttpContext.Current.Items["PortalSettings"];

            // _reLoading lets ReLoad rebuild the lists during a postback, which a normal postback
            // would skip so that user selections are kept.
            if (!Page.IsPostBack || _reLoading)
            {
                // A missing session key counts as not trial; otherwise the stored bool decides.
                _tblTrial.Visible = this.Session["DNNMUMS_IsTrial"] != null && (bool)this.Session["DNNMUMS_IsTrial"];

                // The client-side confirm returns false when the user cancels, which stops the
                // postback of the export button.
                _cmdExportExecute.Attributes.Add("OnClick", "javascript:return confirm('" + Localization.GetString("cmdExportExecuteConfirmation", LocalResourceFile) + "');");

                // bind portals according to role
                PortalController pInfo = new PortalController();
                ArrayList portals = pInfo.GetPortals();
                ArrayList actualPortals = new ArrayList();

                RoleController objRoles = new RoleController();
                // The user is looked up in the current portal, and that UserID is then used to
                // check admin-role membership in every other portal.
                UserInfo objUserInfo = UserController.GetUserByName(_portalSettings.PortalId, Context.User.Identity.Name);
                IList<RoleInfo> roles;
                foreach (PortalInfo myPortal in portals)
                {
                    roles = objRoles.GetRoles(myPortal.PortalID);
                    foreach (RoleInfo role in roles)
                    {
                        // Only each portal's administrator role is checked; other roles never
                        // qualify a portal.
                        if (myPortal.AdministratorRoleId == role.RoleID)
                        {
                            // A portal qualifies if the user holds its admin role or is a
                            // superuser; the break stops the role loop so each portal is added
                            // once.
                            if (objRoles.GetUserRole(myPortal.PortalID, objUserInfo.UserID, role.RoleID) != null
                                || Utils.UserIsSuperUser(_portalSettings.PortalId, Context.User.Identity.Name))
                            {
                                actualPortals.Add(myPortal);
                                break;
                            }
                        }
                    }
                }

                // If no portal qualifies, the current portal is listed anyway, so the dropdown
                // always has an item and SelectedIndex = 0 below is valid.
                if (actualPortals.Count == 0)
                {
                    actualPortals.Add(pInfo.GetPortal(PortalId));
                }

                ddlExportPortals.Items.Clear();
                ddlExportPortals.DataTextField = "PortalName";
                ddlExportPortals.DataValueField = "PortalID";
                ddlExportPortals.DataSource = actualPortals;
                ddlExportPortals.DataBind();
                ddlExportPortals.SelectedIndex = 0;

                // The schedule editor is enabled on each full bind.
                ctlASEdit.DoEnabled(true);

                BindExportTemplates();

                _txtPackageSize.Text = Consts._c_ExportPackageSize.ToString();
            }

            // The error label is hidden on every load and shown again only by a handler that fails
            // later in the same request.
            _lblExportError.Visible = false;
            if (_task.Running)
            {
                _pnlExportReport.Visible = false;
            }

        }

        #endregion

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            bindEvents();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            rblExportFormat.SelectedIndexChanged += new System.EventHandler(rblExportFormat_SelectedIndexChanged);
            _cmdExportExecute.Click += new System.EventHandler(cmdExportExecute_Click);
            _cmdAddExportToSchedule.Click += new EventHandler(cmdAddExportToSchedule_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }

        /// <summary>
        /// Runs only when the shared task is idle. It builds the task input from the form, inserts
        /// the export record, then inserts a task row that carries the export id. After that it
        /// caches the task row, starts the task and redirects.
        /// </summary>
        private void newExport()
        {
            if (!_task.Running)
            {
                ExportDataInfo eInfo = new ExportDataInfo();
                eInfo.PortalID = int.Parse(ddlExportPortals.SelectedValue);
                eInfo.DirExport = MapPath(".") + "\\Export\\";
                eInfo.PortalName = ddlExportPortals.SelectedItem.Text.Trim();
                eInfo.TemplateName = _ddlExportTemplates.SelectedValue;
                // List value 4 is mapped to Xml; any other value is cast straight to
                // ImportExportFormat.
                if (int.Parse(rblExportFormat.SelectedValue) == 4)
                {
                    eInfo.ImpExpFormat = ImportExportFormat.Xml;
                }
                else
                {
                    eInfo.ImpExpFormat = (ImportExportFormat)int.Parse(rblExportFormat.SelectedValue);
                }
                eInfo.FileGuid = Guid.NewGuid();
                eInfo.IsTrial = this.Session["DNNMUMS_IsTrial"] != null && (bool)this.Session["DNNMUMS_IsTrial"];

                eInfo.ZipFile = _chkZipfile.Checked;
                // A non-numeric package size throws here, before any record is written; the
                // exception reaches the catch in cmdExportExecute_Click.
                eInfo.PackageSize = Convert.ToInt32(_txtPackageSize.Text);
                eInfo.PackageDisabled = _chkPackageDisabled.Checked;

                //Create export record
                ZalneLix_UMS_ExportsController expController = new ZalneLix_UMS_ExportsController();
                ZalneLix_UMS_ExportsInfo expInfo = new ZalneLix_UMS_ExportsInfo();
                expInfo.DataFormat = rblExportFormat.SelectedValue;
                expInfo.ExportTemplate = _ddlExportTemplates.SelectedValue;
                expInfo.PackageDisabled = _chkPackageDisabled.Checked;
                expInfo.PackageSize = Convert.ToInt32(_txtPackageSize.Text);
                expInfo.ZipFile = _chkZipfile.Checked;

                // The export record is inserted first because its generated id is needed by both
                // eInfo and the task row.
                int expId = expController.Add(expInfo);
                eInfo.ExportId = expId;

                //Create record in tasks table
                ZalneLix_UMS_TasksController tController = new ZalneLix_UMS_TasksController();
                ZalneLix_UMS_TasksInfo tInfo = new ZalneLix_UMS_TasksInfo();
                tInfo.CreatedBy = DotNetNuke.Framework.ServiceLocator<DotNetNuke.Entities.Users.IUserController, DotNetNuke.Entities.Users.UserController>.Instance.GetCurrentUserInfo().UserID;
                tInfo.TaskCreatedDate = DateTime.Now;
                tInfo.StartTime = DateTime.Now;
                tInfo.EndTime = Null.NullDate;
                tInfo.TaskType = "E";
                tInfo.UserIP = Request.UserHostAddress;
                tInfo.PortalId = eInfo.PortalID;
                tInfo.TaskStatus = "P";
                tInfo.ImportId = Null.NullInteger;
                tInfo.ExportId = expId;
                // The task id comes back from the insert and is written onto the same object
                // before it is cached.
                tInfo.TaskId = tController.Add(tInfo);
                Cache["ExportTaskInfo"] = tInfo;
                
                
                // The task is started only after both database rows exist, so the task receives an
                // ExportId that is already stored.
                _task.RunTask(eInfo);

                setupPageWithTaskRunning();

                // The tab choice is saved in Session before the redirect, because Redirect with
                // true ends this request and nothing after it runs.
                Session["SelectedTab"] = "tabTasks";
                Response.Redirect(Page.Request.Url.ToString(), true);
            }
        }

        bool _reLoading;
        /// <summary>
        /// Public hook (IReloadable) that reruns Page_Load as if it were a first load; finally
        /// clears the flag even if the load throws, so later postbacks behave normally.
        /// </summary>
        public void ReLoad()
        {
            _reLoading = true;
            try
            {
                Page_Load(this, new EventArgs());
            }
            finally
            {
                _reLoading = false;
            }

        }


        private static void bindEvents()
        {
        }


        #endregion

        /// <summary>
        /// Lists the export templates: the folder is created if it is absent, every *.ept file
        /// becomes an item whose text and value are its name without extension, and a default entry
        /// with an empty value is always first.
        /// </summary>
        public void BindExportTemplates()
        {

            string templatesFolderPath = System.Web.HttpContext.Current.Server.MapPath(ZalneLix.UMS.Tools.Consts._path_Templates_Export);
            if (!Directory.Exists(templatesFolderPath))
            {
                Directory.CreateDirectory(templatesFolderPath);
            }

            string[] templatesList = System.IO.Directory.GetFiles(templatesFolderPath, "*.ept");

            _ddlExportTemplates.Items.Clear();

            // The empty value of the default item is what newExport and the schedule settings
            // store as the template name.
            _ddlExportTemplates.Items.Add(new ListItem(Localization.GetString("DefaultTemplate", LocalResourceFile), string.Empty));
            foreach (string tFile in templatesList)
            {
                _ddlExportTemplates.Items.Add(new ListItem(Path.GetFileNameWithoutExtension(tFile), Path.GetFileNameWithoutExtension(tFile)));
            }

            // Refreshes the update panel so the rebuilt list reaches the browser on partial
            // postbacks.
            _upExport.Update();

        }


        /// <summary>
        /// Sets lbl to "Success" or "Failed" when show is true, and to "-" when it is false.
        /// </summary>
        private void prepareMainImportReport(bool show, bool success, DotNetNuke.UI.UserControls.LabelControl lbl)
        {
            if (show)
            {
                lbl.Text = success ? "Success" : "Failed";
            }
            else
            {
                lbl.Text = "-";
            }

        }

        /// <summary>
        /// Runs the export only when page validators pass; any exception is written to the event
        /// log and shown in the error label with its stack trace.
        /// </summary>
        private void cmdExportExecute_Click(object sender, System.EventArgs e)
        {

            try
            {
                if (Page.IsValid)
                {
                    newExport();
                }
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Log.EventLog.ExceptionLogController l = new DotNetNuke.Services.Log.EventLog.ExceptionLogController();
                l.AddLog(exc, DotNetNuke.Services.Log.EventLog.ExceptionLogController.ExceptionLogType.GENERAL_EXCEPTION);
                _lblExportError.Text = string.Format(Localization.GetString("RES_Exception_ActionPermission", LocalResourceFile), exc.Message + "\r\n" + exc.StackTrace);
                _lblExportError.Visible = true;
            }

        }

        /// <summary>
        /// Runs an export synchronously in this request and fills the report labels from
        /// eInfo.Results. Excel output needs unrestricted OleDb permission, so under partial trust
        /// it throws a localized error before the export starts.
        /// </summary>
        private void importExportExport()
        {
            ExportDataInfo eInfo = new ExportDataInfo();
            eInfo.PortalID = int.Parse(ddlExportPortals.SelectedValue);
            eInfo.DirExport = MapPath("") + "\\Export\\";
            eInfo.PortalName = ddlExportPortals.SelectedItem.Text.Trim();
            if (int.Parse(rblExportFormat.SelectedValue) == 4)
            {
                eInfo.ImpExpFormat = ImportExportFormat.Xml;
            }
            else
            {
                eInfo.ImpExpFormat = (ImportExportFormat)int.Parse(rblExportFormat.SelectedValue);
            }

            IPermission perm = new OleDbPermission(PermissionState.Unrestricted);

            if (!SecurityManager.IsGranted(perm) && eInfo.ImpExpFormat == ImportExportFormat.Excel)
            {
                throw new ApplicationException(Localization.GetString("ExportTrustLevelError", LocalResourceFile));
            }

            try
            {
                Export imExport = new Export(LocalResourceFile);

                // Export failures are shown in the label and end the method, so the report panel
                // stays hidden.
                imExport.Execute(eInfo);
            }
            catch (Exception exc)
            {
                _lblExportError.Text = exc.Message + "\r\n" + exc.StackTrace;
                _lblExportError.Visible = true;
                return;
            }

            _lblExportReportUsers.Text = eInfo.Results.UsersExported.ToString();
            _lblExportReportRoles.Text = eInfo.Results.RolesExported.ToString();
            _lblExportReportUserRoles.Text = eInfo.Results.UserRolesExported.ToString();
            _lblExportReportFormat.Text = FormatConverter.FormatToString(eInfo.ImpExpFormat);
            _hlExportFileZip.NavigateUrl = Utils.FormatImageURL("Export/" + eInfo.FileName + ".zip");
            // The link text shows the zip size divided by 1024 as KB.
            _hlExportFileZip.Text = eInfo.FileName + ".zip (" + eInfo.Results.ZipSize / 1024 + " KB)";
            _pnlExportReport.Visible = true;
        }


        private void rblExportFormat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Scheduling is disabled for list value 4, the value newExport turns into Xml.
            _cmdAddExportToSchedule.Enabled = int.Parse(rblExportFormat.SelectedValue) != 4;
        }

        #region ModuleActions
        //IActionable

        #region ModuleActions Members
        public ModuleActionCollection ModuleActions
        {
            get
            {
                // One admin-level action that links to the SecurityEdit control.
                ModuleActionCollection Actions = new ModuleActionCollection();
                Actions.Add(
                    GetNextActionID(),
                    "Security editor",
                    "ContentOptions.Action",
                    "",
                    "edit.gif",
                    EditUrl("SecurityEdit"),
                    "",
                    false,
                    SecurityAccessLevel.Admin, true, false);

                return Actions;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Builds an elapsed-time string from the task's last start, for example 1 h 2 min 5 s
        /// gives "1 hours 2 minutes 5 seconds". Zero hours or minutes are left out and seconds are
        /// always shown. The report panel is hidden.
        /// </summary>
        private void setupPageWithTaskRunning()
        {
            TimeSpan ts;
            DateTime new_now = DateTime.Now;
            ts = new_now.Subtract(_task.LastStartTime);

            string elapsed = (ts.Hours != 0 ? ts.Hours + " hours " : "") +
                             (ts.Minutes != 0 ? ts.Minutes + " minutes " : "") + ts.Seconds + " seconds";

            _pnlExportReport.Visible = false;
        }

        private static void setupPageWithTaskNotRunning()
        {
        }
        private void showAddScheduleMessage(string message, bool error)
        {
            ModuleMessage.ModuleMessageType mType = ModuleMessage.ModuleMessageType.GreenSuccess;
            if (error) mType = ModuleMessage.ModuleMessageType.RedError;
            // The message control is appended to the panel, so messages from earlier calls in the
            // same request stay.
            _pnlAddExportToScheduleError.Controls.Add(Skin.GetModuleMessageControl("", message, mType));
        }

        private void cmdAddExportToSchedule_Click(object sender, EventArgs e)
        {
            try
            {
                // The schedule editor's validation must pass first; otherwise nothing is written
                // and no message is shown.
                if (!ctlASEdit.IsValid()) return;
                ASControl scheduleController = new ASControl();
                AdvScheduledExport scheduledTask = new AdvScheduledExport();
                Type taskType = scheduledTask.GetType();
                string objectClassAssemblyNamePart = taskType.Assembly.FullName;        //return fullname includes the version and culture so strip it out
                if (objectClassAssemblyNamePart.IndexOf(",") >= 0) objectClassAssemblyNamePart = objectClassAssemblyNamePart.Substring(0, objectClassAssemblyNamePart.IndexOf(","));

                //Setup configuration component for task
                ASConfigController c = new ASConfigController();
                string config = ctlASEdit.GetConfig();

                //Create Schedule record
                ASInfo sInfo = new ASInfo();
                sInfo.Enabled = true;
                //sInfo.NextStart set after configure
                sInfo.ObjectAssemblyName = objectClassAssemblyNamePart;
                sInfo.ObjectClassPath = taskType.FullName;
                sInfo.ObjectParams = "1";
                sInfo.StartingParams = config;
                sInfo.TaskId = Null.NullInteger;
                // The config string must be loaded into the controller before GetNextStart, which
                // computes the first run from now.
                c.SetFromConfigString(config);
                sInfo.NextStart = c.GetNextStart(DateTime.Now);
                // The record is inserted first because its id comes from the insert; ObjectParams
                // is then set to that id and saved again with Update.
                int sId = scheduleController.Add(sInfo);
                sInfo.ObjectParams = sId.ToString();
                sInfo.ScheduleId = sId;
                scheduleController.Update(sInfo);

                //Setup export directory
                string sExportDir = MapPath(".") + "\\Export\\";

                // All settings below are stored under the new schedule id; a failure here leaves
                // the schedule record already saved and shows the error message instead of
                // success.
                DataProvider pro = DataProvider.Instance();
                pro.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(sId, "exEmail", _txtExportEmail.Text);
                pro.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(sId, "exPortalID", ddlExportPortals.SelectedValue);
                pro.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(sId, "exPortalName", ddlExportPortals.SelectedItem.Text.Trim());
                pro.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(sId, "exExportFormat", rblExportFormat.SelectedValue); //Use value for export format because it is 3 for excel but enum is 10;
                pro.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(sId, "exDirectory", sExportDir);
                pro.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(sId, "exTemplateName", _ddlExportTemplates.SelectedValue);
            }
            catch (Exception exc)
            {
                showAddScheduleMessage(exc.Message, true);
                return;
            }
            showAddScheduleMessage(Localization.GetString("ScheduleAddedSuccess", LocalResourceFile), false);
        }
    }
}
