/*
 * Runs the user and role import screen of a DotNetNuke module: it collects import options from a
 * form and then starts an import at once, pauses for a column-mapping step, or registers a
 * recurring scheduled import. Page_Load fills the destination-portal list, additional roles, email
 * and mapping templates and the web-service address, and fetches one ImportUsersTask from the
 * application-wide Cache under a fixed key, so every user and portal shares it and its Running
 * flag. newImport turns the form into an ImportDataInfo plus a stored import record. For a plain
 * import it adds a task record, runs the task and redirects. For a controlled import it parks the
 * ImportDataInfo in session and reads the uploaded file's header row into session for the mapping
 * dropdowns; _lnkMappingImportExecute_Click later turns the chosen columns into a schema string
 * and runs the task. cmdAddImportToSchedule_Click instead creates a scheduler entry and saves each
 * option as a string setting keyed by the new schedule id.
 */
#region USINGS
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;


using ZalneLix.UMS.Tools;


using ZalneLix.UMS.UI;

using System.Collections;
using System.Collections.Generic;
using System.Data;



using System.Security;
using System.Web;
using System.Text;
using System.Security.Principal;
using System.DirectoryServices;
using ZalneLix.UMS.Tools.ImportExport;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Localization;
using System.Runtime.InteropServices;

using DotNetNuke.Entities.Host;
using System.Drawing;
using Microsoft.VisualBasic.FileIO;
using DotNetNuke.Services.Mail;
using ZalneLix.UMS.BLL;
using System.Net.Mime;
using System.Reflection;
using DotNetNuke.Framework;
using System.Runtime.CompilerServices;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;

using System.Web.UI.HtmlControls;
using UserInfo = DotNetNuke.Entities.Users.UserInfo;

#endregion


namespace ZalneLix.UMS.UI.UserControls
{
    /// <summary>
    /// Implements IReloadable so a host control can call ReLoad and force the first-load binding on
    /// a postback, and IActionable to add one item to the module's action menu.
    /// </summary>
    public class UMS_Import : PortalModuleBase, IReloadable, IActionable
    {
        #region PAGE_EVENTS

        #region CONTROLS

        /// <summary>
        /// These protected fields are bound by ID to the server controls declared in the matching
        /// .ascx markup; a field whose name no longer matches a control ID stays null at runtime.
        /// </summary>
        protected System.Web.UI.WebControls.Label _lblTrialAlert;
        protected UMS_ManageTemplates tmplImport;
        protected UserControl _dshWebServiceImport;
        protected HtmlTable _tblWebServiceImport;
        protected UserControl WebServiceUrl;
        protected UserControl _dshImport;
        protected HtmlTable ImportTable1;
        protected UserControl ImportDesc;
        protected UserControl ImportDestinationPortal;
        protected UserControl lblImportMode;
        protected UserControl lblImportModeUsersRolesUserRoles;
        protected UserControl lblImportModeUsersUserRoles;
        protected UserControl lblImportModeOnlyUsers;
        protected UserControl lblImportModeOnlyRoles;
        protected UserControl lblControlledImport;
        protected UserControl lblImportAdditionalRoles;
        protected UserControl lblImportExpiryDate;
        protected UserControl ImportDuplicates;
        protected UserControl ImportExistsExportToFile;
        protected UserControl ImportExistsCreateWithSuffix;
        protected UserControl lblImportExistsUpdate;
        protected UserControl lblImportExistsUpdate_PasswordUpdate;
        protected UserControl ImportAdditionalSettings;
        protected UserControl lblImportSendNotification;
        protected UserControl ImportMethod;
        protected System.Web.UI.WebControls.CheckBox _chkEnableAuditTracking;
        protected UserControl ImportGeneratePasswords;
        protected UserControl AutogeneratePassword;
        protected UserControl AutoGenPassWhereMissing;
        protected UserControl AutoGenPassAll;
        protected UserControl lblPackageSize;
        protected UserControl lblImportAuthorized;
        protected UserControl lblImportNotEmptyProfileData;
        protected System.Web.UI.WebControls.CheckBox _chkImportNotEmptyProfileData;
        protected UserControl lblTaskName;
        protected System.Web.UI.WebControls.TextBox _txtTaskName;
        protected UserControl ImportFileToImport;
        protected UserControl ImportFileAlreadyExists;
        protected System.Web.UI.WebControls.Label lblLocalInfo;
        protected UserControl ImFileSelLocal;
        protected System.Web.UI.WebControls.RadioButton rbImFileSelLocal;
        protected UserControl lblImportFileName;
        protected System.Web.UI.WebControls.Label lblFTPSettings;
        protected System.Web.UI.WebControls.Label lblFileSelFTP;
        protected System.Web.UI.WebControls.RadioButton rbImFileSelFTP;
        protected UserControl lblFTPHost;
        protected System.Web.UI.WebControls.TextBox _txtFTPHost;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected UserControl lblFTPUsername;
        protected System.Web.UI.WebControls.TextBox _txtFTPUsername;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected UserControl lblFTPPassword;
        protected System.Web.UI.WebControls.TextBox _txtFTPPassword;
        protected RequiredFieldValidator RequiredFieldValidator3;
        protected UserControl lblFTPPath;
        protected System.Web.UI.WebControls.TextBox _txtFTPPath;
        protected RequiredFieldValidator RequiredFieldValidator4;
        protected UserControl lblFTPSectionsFilename;
        protected System.Web.UI.WebControls.TextBox _txtFTPSectionsFilename;
        protected RequiredFieldValidator RequiredFieldValidator5;
        protected UserControl lblFTPDeleteFile;
        protected System.Web.UI.WebControls.CheckBox _chkFTPDeleteFile;
        protected LinkButton _lnkTestConnection;
        protected System.Web.UI.WebControls.Label _lblFTPInfo;
        protected HyperLink hlImportUsersRecByRecInfoError;
        protected UserControl _dshSchedulerImport;
        protected HtmlTable _tblSchedulerImport;
        protected UserControl lblScheduleImportSettings;
        protected UserControl lblSchedulerCustomImportTemplate;
        /// <summary>
        /// Its value, "LT" or "AT", selects which template folder feeds
        /// _ddlSchedulerMappingTemplate in bindMappingTemplates and which template loader
        /// cmdAddImportToSchedule_Click uses.
        /// </summary>
        protected RadioButtonList _rblstSchedulerMappingType2;
        protected UserControl lblImportEmail;
        protected UserControl lblAddImportToScheduleError;
        protected UserControl Label1;
        protected UserControl Label2;
        protected UserControl lblImportReportActionUsersLabel;
        protected System.Web.UI.WebControls.Label lblImportReportActionUsers;
        protected UserControl lblImportReportActionRolesLabel;
        protected System.Web.UI.WebControls.Label lblImportReportActionRoles;
        protected UserControl lblImportReportActionUserRolesLabel;
        protected System.Web.UI.WebControls.Label lblImportReportActionUserRoles;
        protected UserControl Label3;
        protected UserControl lblImportReportDetailsUsersAddedLabel;
        protected System.Web.UI.WebControls.Label lblImportReportDetailsUsersAdded;
        protected UserControl lblImportReportDetailsExistsUsersDesc;
        protected System.Web.UI.WebControls.Label lblImportReportDetailsExistsUsers;
        protected UserControl lblImportReportDetailsRolesAddedLabel;
        protected System.Web.UI.WebControls.Label lblImportReportDetailsRolesAdded;
        protected UserControl lblImportReportDetailsUserPortalsAddedLabel;
        protected System.Web.UI.WebControls.Label lblImportReportDetailsUserPortalsAdded;
        protected HyperLink hlImportUsersRecByRecInfo;
        protected UserControl Label5;
        protected UserControl lblImportReportAdditionalSendNotifyErrorLabel;
        protected System.Web.UI.WebControls.Label lblImportReportAdditionalSendNotify;
        protected System.Web.UI.WebControls.Label lblImportReportAdditionalSendNotifyError;
        protected UserControl lblImportReportAdditionalExistsUsersBackupLabel;
        protected System.Web.UI.WebControls.Label lblImportReportAdditionalExistsUsersBackup;
        protected UserControl lblImportReportAdditionalExistsUsersBackupError;
        protected UserControl lblImportReportAdditionalExistsUsersFileLabel;
        protected System.Web.UI.WebControls.Panel pnlImportReportAdditionalExistsUsersFile;
        protected HyperLink hlImportReportAdditonalExistsUsersExportFile;
        protected UserControl Label6;
        protected UserControl lblImportReportBackupUsersLabel;
        protected System.Web.UI.WebControls.Label lblImportReportBackupUsers;
        protected UserControl lblImportReportBackupRolesLabel;
        protected System.Web.UI.WebControls.Label lblImportReportBackupRoles;
        protected UserControl lblImportReportBackupUserRolesLabel;
        protected System.Web.UI.WebControls.Label lblImportReportBackupUserRoles;
        protected System.Web.UI.WebControls.Label lblImportReportInfo;
        protected System.Web.UI.WebControls.Image imgLoader;
        protected UserControl lblMappingTemplates;
        /// <summary>
        /// Its value, "LT" or "AT", selects between the plain template list (_ddlMappingTemplates)
        /// and the extended one (_ddlMappingTemplatesEx), and between the two schema formats built
        /// in _lnkMappingImportExecute_Click.
        /// </summary>
        protected RadioButtonList _rblstsMappingType;
        protected UserControl lblMappingTemplates2;
        protected System.Web.UI.WebControls.DropDownList _ddlMappingTemplatesEx;
        protected UserControl lblBasicUserData;
        protected System.Web.UI.WebControls.Label _lblReq1;
        protected System.Web.UI.WebControls.Label _lblReq2;
        protected System.Web.UI.WebControls.Label _lblReq3;
        protected UserControl lblUserProfileData;
        protected UserControl lblUserRoles;
        protected UserControl lblRoles;
        protected UpdatePanel UpdatePanel1;
        protected UpdateProgress UpdateProgress1;
        protected System.Web.UI.WebControls.Panel _pnlImport;
        protected System.Web.UI.WebControls.CheckBox cbImportAuthorized;
        protected DotNetNuke.UI.UserControls.LabelControl _lblImportError;
        protected HtmlInputFile cmdImportFile;
        protected LinkButton _cmdImportExecute;
        protected System.Web.UI.WebControls.DropDownList ddlImportPortals;
        protected CheckBoxList cblImportAdditionalRoles;
        protected DotNetNuke.UI.UserControls.LabelControl _lblImportFileError;
        protected System.Web.UI.WebControls.TextBox txtImportSuffixUserName;
        protected System.Web.UI.WebControls.RadioButton rbImportModeUsersRolesUserRoles;
        protected System.Web.UI.WebControls.RadioButton rbImportModeUsersUserRoles;
        protected System.Web.UI.WebControls.RadioButton rbImportModeOnlyUsers;
        protected System.Web.UI.WebControls.RadioButton rbImportModeOnlyRoles;
        protected System.Web.UI.WebControls.RadioButton _rbControlledImport;
        protected System.Web.UI.WebControls.TextBox txtImportExpiryDate;
        protected CompareValidator _valImportExpiryDate;
        protected System.Web.UI.WebControls.CheckBox cbImportSendNotification;
        protected System.Web.UI.WebControls.RadioButton rbImportExistsCreateWithSuffix;
        protected System.Web.UI.WebControls.RadioButton rbImportExistsExportToFile;
        protected System.Web.UI.WebControls.Panel _pnlImportReport;
        protected System.Web.UI.WebControls.Panel _pnlAddImportToScheduleMessage;
        protected System.Web.UI.WebControls.TextBox _txtImportEmail;
        protected LinkButton _cmdAddImportToSchedule;
        /// <summary>
        /// When checked, the upload control and the run button are shown and the stored file path
        /// comes from the upload; when unchecked, the path typed in _txtImportFileName is used as
        /// it is.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox _cbImportFileAlreadyExists;
        protected System.Web.UI.WebControls.TextBox _txtImportFileName;
        protected System.Web.UI.WebControls.Panel _pnlImprotFileSelection;
        protected System.Web.UI.WebControls.CheckBox cbAutogeneratePassword;
        protected System.Web.UI.WebControls.RadioButton rbAutoGenPassAll;
        protected System.Web.UI.WebControls.RadioButton rbAutoGenPassWhereMissing;
        protected HtmlInputFile cmdBrowse;
        protected System.Web.UI.WebControls.TextBox _txtPackageSize;
        protected System.Web.UI.WebControls.Panel _pnlSchedulerMappImportFields;
        protected System.Web.UI.WebControls.DropDownList _ddlSchedulerMappingTemplate;
        protected CustomValidator _valSchedulerMappingTemplate;
        protected CustomValidator _valSchedulerCustomImportPath;
        protected System.Web.UI.WebControls.RadioButton rbImportExistsUpdate;
        protected System.Web.UI.WebControls.CheckBox _chkImportExistsUpdate_PasswordUpdate;
        protected System.Web.UI.WebControls.RadioButton _rbNotifyDef;
        protected System.Web.UI.WebControls.RadioButton _rbNotifyCustom;
        protected System.Web.UI.WebControls.DropDownList _ddlImprtEmailTemplates;
        protected System.Web.UI.WebControls.Panel _pnlFieldMapping;
        protected System.Web.UI.WebControls.DropDownList _ddlMapUserId;
        protected System.Web.UI.WebControls.DropDownList _ddlMapUserName;
        protected System.Web.UI.WebControls.DropDownList _ddlMapEmail;
        protected System.Web.UI.WebControls.DropDownList _ddlMapDisplayName;
        protected System.Web.UI.WebControls.DropDownList _ddlMapPassword;
        protected DataList _dlMapProperties;
        protected LinkButton _lnkMappingImportExecute;
        /// <summary>
        /// Holds "U", "UR" or "R" for a controlled import; it picks the import type in newImport
        /// and cmdAddImportToSchedule_Click and decides which mapping tables are shown.
        /// </summary>
        protected RadioButtonList _rblControlledImportMode;
        protected HtmlTable _tblMappingUser;
        protected HtmlTable _tblMappingRole;
        protected HtmlTable _tblMappingUserRoles;
        protected DataList _dlMapUserRoles;
        protected DotNetNuke.UI.WebControls.CommandButton _cmdNewUserRole;
        protected System.Web.UI.WebControls.Label _lblReqPass;
        protected System.Web.UI.WebControls.DropDownList _ddlMappingTemplates;
        protected System.Web.UI.WebControls.DropDownList _ddlMapRoleId;
        protected System.Web.UI.WebControls.DropDownList _ddlMapRoleName;
        protected System.Web.UI.WebControls.DropDownList _ddlMapRoleDesc;
        protected System.Web.UI.WebControls.DropDownList _ddlMapRoleIsPublic;
        protected System.Web.UI.WebControls.DropDownList _ddlMapRoleAutoAssignment;
        protected CustomValidator _valMapFields;
        protected System.Web.UI.WebControls.CheckBox _chkReadFirst;
        protected LinkButton _lnkMappingTemplate;
        protected UMS_MappingTemplates _ctlMappingTemplates;
        protected System.Web.UI.WebControls.Panel _pnlMappingTemplates;
        protected LinkButton _lnkBackFromMappingTemplates;
        protected UMS_ASEdit ctlASEdit;
        protected HyperLink _hypCalendarExpiry;
        protected System.Web.UI.WebControls.Panel _pnlWebServiceImport;
        protected System.Web.UI.WebControls.Label _lblWebServiceUrl;
        protected HtmlTable _tblTrial;

        #endregion

        #region MEMBERS

        /// <summary>
        /// Filled from HttpContext.Items on every load that passes the authorization check;
        /// newImport and cmdAddImportToSchedule_Click read its Email, so they depend on that load
        /// having run.
        /// </summary>
        public PortalSettings _portalSettings = null;
        /// <summary>
        /// True only while ReLoad runs, so Page_Load takes its first-load branch even though the
        /// request is a postback.
        /// </summary>
        private bool ReLoading = false;
        /// <summary>
        /// Points at the instance kept in Cache["ImportUsersTask"]; it is replaced on every load,
        /// and its Running flag governs whether a new import may start.
        /// </summary>
        private ImportUsersTask task;
        #endregion

        #region OVERRIDE EVENTS

        /// <summary>
        /// Each request runs the registration, the task lookup and the hiding of the error and
        /// report panels; the portal, role, template and URL binding runs only on the first GET or
        /// during ReLoad.
        /// </summary>
        protected void Page_Load(Object sender, EventArgs e)
        {
            // The three buttons are registered as full postback triggers so they bypass the
            // partial updates of the UpdatePanel; the file in cmdImportFile is only posted with a
            // full postback, and Response.Redirect needs one too.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
                ScriptManager.GetCurrent(Page).RegisterPostBackControl(_cmdImportExecute);
                ScriptManager.GetCurrent(Page).RegisterPostBackControl(_lnkMappingTemplate);
                ScriptManager.GetCurrent(Page).RegisterPostBackControl(_cmdAddImportToSchedule);
            }

            // retrieve the current import/export task from cache
            this.task = Cache["ImportUsersTask"] as ImportUsersTask;
            // The Cache may drop the entry under memory pressure; a fresh task is then created and
            // stored, and any earlier running instance is no longer reachable through this key.
            if (this.task == null)
            {
                this.task = new ImportUsersTask();
                // The task keeps the HttpContext of whichever request first created it, not the
                // one of later requests.
                this.task._context = HttpContext.Current;

                Cache["ImportUsersTask"] = this.task;
            }
            // A failed check or a hidden control skips everything below, including the
            // _portalSettings assignment, so later handlers on that request see it null.
            if (!Utils.CheckAuthorization(this)) return;
            if (!this.Visible) return;
            _portalSettings = (PortalSettings)HttpContext.Current.Items["PortalSettings"];


            if (!Page.IsPostBack || ReLoading)
            {
                // A missing session key counts as false, so the trial table shows only when the
                // flag exists and is true.
                _tblTrial.Visible = Session["DNNMUMS_IsTrial"] != null && (bool)Session["DNNMUMS_IsTrial"];

                // The localized confirmation text is placed inside a single-quoted JavaScript
                // string; returning false from confirm cancels the postback.
                _cmdImportExecute.Attributes.Add("OnClick", "javascript:return confirm('" + Localization.GetString("cmdImportExecuteConfirmation", LocalResourceFile) + "');");
                PortalController ctlPortal = new PortalController();
                ArrayList arrPortals = ctlPortal.GetPortals();
                //bind portals to the dropdownlist
                ArrayList clPortals = new ArrayList();
                //only user assigned roles in specified portal can be imported/exported.
                RoleController roleAssignedRole = new RoleController();
                // The current user is looked up in the module's portal by login name; that UserID
                // is then tested against each other portal's administrator role.
                UserInfo currentuser = UserController.GetUserByName(_portalSettings.PortalId, Context.User.Identity.Name);
                // A portal is listed when the user holds its administrator role or is a superuser,
                // and the inner loop stops at the first match so a portal is added once. Example:
                // with three portals where the user, not a superuser, administers only the second,
                // just that portal is listed; a superuser gets every portal whose role list
                // contains its AdministratorRoleId.
                foreach (PortalInfo c in arrPortals)
                {
                    IList<RoleInfo> rolesCurrent = roleAssignedRole.GetRoles(c.PortalID);
                    foreach (RoleInfo inspRole in rolesCurrent)
                    {
                        if (c.AdministratorRoleId == inspRole.RoleID)
                        {
                            //portal administrator
                            if (roleAssignedRole.GetUserRole(c.PortalID,
                            currentuser.UserID, inspRole.RoleID) != null || Utils.UserIsSuperUser(_portalSettings.PortalId, Context.User.Identity.Name))
                            {
                                clPortals.Add(c);
                                break;
                            }
                        }
                    }
                }
                // With no qualifying portal the list falls back to the module's own portal, so the
                // dropdown is never empty.
                if (clPortals.Count == 0)
                {
                    clPortals.Add(ctlPortal.GetPortal(base.PortalId));
                }

                ddlImportPortals.Items.Clear();
                ddlImportPortals.DataTextField = "PortalName";
                ddlImportPortals.DataValueField = "PortalID";
                ddlImportPortals.DataSource = clPortals;
                ddlImportPortals.DataBind();
                // Setting SelectedIndex raises no event, so the handler is called directly to bind
                // the additional roles of the first listed portal.
                ddlImportPortals.SelectedIndex = 0;
                ddlImportPortals_SelectedIndexChanged(ddlImportPortals, new EventArgs());

                ListItem[] itemsBackup = new ListItem[ddlImportPortals.Items.Count];
                ddlImportPortals.Items.CopyTo(itemsBackup, 0);

                // Default package size; newImport and the schedule settings accept any text that
                // parses as an integer.
                _txtPackageSize.Text = "500";

                // import email templates
                {
                    // Email templates are taken from the module's portal, not from the destination
                    // portal chosen in the dropdown.
                    ArrayList a = Utils.GetTemplates(Consts._path_Templates_ImportEmail, base.PortalId);
                    _ddlImprtEmailTemplates.DataSource = a;
                    _ddlImprtEmailTemplates.DataBind();
                }

                //corect calendar icons
                _hypCalendarExpiry.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtImportExpiryDate);
                // The calendar link shows a fixed image tag whose address is resolved from the
                // application root.
                _hypCalendarExpiry.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='" + "Open calendar" + "'>";


                // advanced shedule
                ctlASEdit.DoEnabled(true);

                Permission perCore = new Permission();

                // Permissions are loaded for the module's portal; the web-service panel below
                // depends on them.
                Permission permissions = perCore.LoadPermission(PortalId);

                string s = Request.Url.AbsoluteUri;
                s = s.Replace("http://", "");
                s = s.Replace("https://", "");
                s = s.Remove(s.IndexOf("/"));

                _lblWebServiceUrl.Text = "http://" + s + "/DesktopModules/ZalneLix.UMS/Tools/ImportExport/UserImport.asmx";
                // The web-service panel shows when the current user has the WebServiceImport
                // action in this portal, or is a superuser.
                _pnlWebServiceImport.Visible = permissions.GetPermission(Consts.Actions.WebServiceImport, base.UserInfo.UserID, base.PortalId) || base.UserInfo.IsSuperUser;
                
            }

            // hide error
            _lblImportError.Visible = false;

            // The report panel is only left as the markup sets it while the shared task is
            // running; otherwise it is hidden on every request.
            if (!this.task.Running)
            {
                // hide import report while no task is running
                _pnlImportReport.Visible = false;
            }
        }

        /// <summary>
        /// Handlers, including the Load handler, are attached before base.OnInit so they are all in
        /// place before the page raises Load and the postback events.
        /// </summary>
        override protected void OnInit(EventArgs e) {
            InitializeComponent();
            BindEvents();
            base.OnInit(e);
        }


        /// <summary>
        /// Connects every control event to its handler in code; Page_Load is attached here as a
        /// Load handler.
        /// </summary>
        private void InitializeComponent() {
            _cbImportFileAlreadyExists.CheckedChanged += new EventHandler(cbImportFileAlreadyExists_CheckedChanged);
            this._cmdImportExecute.Click += new System.EventHandler(this.cmdImportExecute_Click);
            this._cmdAddImportToSchedule.Click += new System.EventHandler(this.cmdAddImportToSchedule_Click);
            this.Load += new System.EventHandler(this.Page_Load);
            _dlMapProperties.ItemDataBound += new DataListItemEventHandler(_dlMapProperties_ItemDataBound);
            _lnkMappingImportExecute.Click += new EventHandler(_lnkMappingImportExecute_Click);
            _cmdNewUserRole.Click += new EventHandler(_cmdNewUserRole_Click);
            _dlMapUserRoles.ItemDataBound += new DataListItemEventHandler(_dlMapUserRoles_ItemDataBound);
            _lnkMappingTemplate.Click += new EventHandler(_lnkMappingTemplate_Click);
            _lnkBackFromMappingTemplates.Click += new EventHandler(_lnkBackFromMappingTemplates_Click);
            _ddlMappingTemplates.SelectedIndexChanged += new EventHandler(_ddlMappingTemplates_SelectedIndexChanged);
            _rbControlledImport.CheckedChanged += new EventHandler(rbControlledImport_CheckedChanged);
            _lnkTestConnection.Click += new EventHandler(_lnkTestConnection_Click);
            _ddlMappingTemplatesEx.SelectedIndexChanged += new EventHandler(_ddlMappingTemplatesEx_SelectedIndexChanged);
            _rblstsMappingType.SelectedIndexChanged += new EventHandler(_rblstsMappingType_SelectedIndexChanged);
            _rblstSchedulerMappingType2.SelectedIndexChanged += new EventHandler(_rblstSchedulerMappingType_SelectedIndexChanged);
        }

        /// <summary>
        /// Rebinding lets bindMappingTemplates swap the scheduler template dropdown between the
        /// plain and the extended template folder.
        /// </summary>
        private void _rblstSchedulerMappingType_SelectedIndexChanged(object sender, EventArgs e)
        {
            bindMappingTemplates();
        }

        /// <summary>
        /// Only one template dropdown is visible at a time; any other value hides both.
        /// </summary>
        private void _rblstsMappingType_SelectedIndexChanged(object sender, EventArgs e)
        {
            _ddlMappingTemplatesEx.Visible = _rblstsMappingType.SelectedValue == "AT";
            _ddlMappingTemplates.Visible = _rblstsMappingType.SelectedValue == "LT";
        }

        /// <summary>
        /// Tests the FTP settings by downloading the named file into a local folder under a
        /// timestamped name; success proves host, credentials, path and file name together, and any
        /// exception's message is shown in red.
        /// </summary>
        private void _lnkTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                FTPClient ftp = new FTPClient(_txtFTPHost.Text, _txtFTPUsername.Text, _txtFTPPassword.Text);

                string path = _txtFTPPath.Text;
                // A trailing slash is added so the file name joins correctly: "/in" and
                // "users.csv" give "/in/users.csv".
                if (!path.EndsWith("/")) path += "/";
                string filename = _txtFTPSectionsFilename.Text;
                
                string tmpFilename = Utils.ReturnFileNameWithTimestamp(filename);
                string tmpPath = Utils.ReturnFolderPath("ftp_source");
                string outputFilePath = tmpPath + tmpFilename;

                ftp.download(path + filename, outputFilePath);
                _lblFTPInfo.Text = "FTP OK! ";
                Skin.AddModuleMessage(this, "FTP OK! ", ModuleMessage.ModuleMessageType.GreenSuccess);
            }
            catch (Exception ex)
            {
                _lblFTPInfo.Text = "FTP ERROR: " + ex.Message;
                Skin.AddModuleMessage(this, "FTP ERROR: " + ex.Message, ModuleMessage.ModuleMessageType.RedError);
            }
        }

        #endregion

        #endregion

        #region NEW IMPORT

        /// <summary>
        /// Builds two objects from the form: an ImportDataInfo that drives the run, and an import
        /// record that stores the options. Every validation failure returns before anything is
        /// saved.
        /// </summary>
        private void newImport()
        {
            // When the shared task is already running the click is ignored without any message.
            if (this.task.Running) return;

            ZalneLix_UMS_ImportsController impController = new ZalneLix_UMS_ImportsController();
            ZalneLix_UMS_ImportsInfo impInfo = new ZalneLix_UMS_ImportsInfo();
           
            ImportDataInfo info = new ImportDataInfo();
            // An empty upload value stops the import and shows the file error label with the text
            // it already has.
            if (cmdImportFile.Value.Trim().Length == 0)
            {
                _lblImportFileError.Visible = true;
                return;
            }

            int mapRows = -1;
            // Only the integer format is checked; the same text is converted again further down
            // for info.PackageSize.
            if (!int.TryParse(_txtPackageSize.Text, out mapRows))
            {
                _lblImportFileError.Text = Localization.GetString("invalidPackageSize", LocalResourceFile);
                _lblImportFileError.Visible = true;
                return;
            }

            info.IsTrial = Session["DNNMUMS_IsTrial"] != null && (bool)Session["DNNMUMS_IsTrial"];
            info.UserLayerData.PortalEmail = _portalSettings.Email;

            // The three duplicate options come from radio buttons; the password-update flag
            // applies together with the update option.
            info.UserLayerData.ImportExistsAsNew = rbImportExistsCreateWithSuffix.Checked;
            info.UserLayerData.ImportExistsUpdateUserData = rbImportExistsUpdate.Checked;
            info.UserLayerData.ImportExistsUpdate_PasswordUpdate = _chkImportExistsUpdate_PasswordUpdate.Checked;

            // The record stores "I" for the suffix option and "E" for every other duplicate
            // choice, including update.
            impInfo.HandlingDuplicates = rbImportExistsCreateWithSuffix.Checked ? "I" : "E";
            impInfo.ImportExistsUpdateUserData = info.UserLayerData.ImportExistsUpdateUserData;
            impInfo.ImportExistsUpdate_PasswordUpdate = info.UserLayerData.ImportExistsUpdate_PasswordUpdate;

            info.UserLayerData.SuffixForAddingExists = txtImportSuffixUserName.Text;
            impInfo.ImportWithSuffix = txtImportSuffixUserName.Text;
            // Starts from None; with the checkbox set, the matching radio chooses WhereMissing or
            // GenerateAll, and GenerateAll wins because it is tested last. The record stores the
            // enum's integer value.
            info.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.None;
            impInfo.GeneratePasswords = false;
            if (cbAutogeneratePassword.Checked)
            {
                impInfo.GeneratePasswords = true;
                if (rbAutoGenPassWhereMissing.Checked)
                {
                    info.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.WhereMissing;
                }

                if (rbAutoGenPassAll.Checked)
                {
                    info.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.GenerateAll;
                }
                impInfo.GeneratePasswordsType = Convert.ToInt32(info.UserLayerData.AutogeneratePassword);
            }

            // The suffix option needs a non-blank suffix, since it is appended to the names of
            // existing users; this check runs before anything is stored.
            if (info.UserLayerData.ImportExistsAsNew && info.UserLayerData.SuffixForAddingExists.Trim().Length == 0)
            {
                _lblImportError.Text = Localization.GetString("EmptySuffixError", LocalResourceFile);
                _lblImportError.Visible = true;
                return;
            }
            
            info.FileData.FilePath = cmdImportFile.Value;            
            info.FileData.FileName = Path.GetFileNameWithoutExtension(info.FileData.FilePath);

            // Export and exception folders sit under the module's install folder; the exceptions
            // folder is a subfolder of the export folder.
            info.FileData.DirExport = MapPath("~/desktopmodules/zalnelix.ums") + @"\Export\";
            info.FileData.DirExportExceptions = info.FileData.DirExport + @"Exceptions\";

            // The upload's stream is kept on the info object; for a controlled import
            // bindMapFields reads the header row from it.
            info.FileData.FileStream = cmdImportFile.PostedFile.InputStream;

            impInfo.FileName = Path.GetFileNameWithoutExtension(info.FileData.FilePath);

            // The expiry date is typed as object: DBNull when the box is empty, otherwise a
            // DateTime parsed with the server culture. Text that does not parse throws, and
            // cmdImportExecute_Click shows the exception message.
            info.UserLayerData.ExpirtyDate = DBNull.Value;
            if (txtImportExpiryDate.Text.Length > 0)
            {
                info.UserLayerData.ExpirtyDate = DateTime.Parse(txtImportExpiryDate.Text);
            }
            info.UserLayerData.Authorized = cbImportAuthorized.Checked;
            info.UserLayerData.SendNotification = cbImportSendNotification.Checked;

            impInfo.Authorized = cbImportAuthorized.Checked;
            impInfo.SendNotification = cbImportSendNotification.Checked;
            // A custom email template is recorded only when notification is on, the custom option
            // is chosen and a template is selected.
            if (impInfo.SendNotification && _rbNotifyCustom.Checked && !string.IsNullOrEmpty(_ddlImprtEmailTemplates.SelectedValue))
            {
                impInfo.EmailTemplate = _ddlImprtEmailTemplates.SelectedValue;
            }

            // The destination portal comes from the dropdown, which Page_Load always fills with at
            // least one portal.
            info.UserLayerData.PortalID = int.Parse(ddlImportPortals.SelectedValue);
            info.UserLayerData.PortalName = ddlImportPortals.SelectedItem.Text;

            impInfo.PortalId = int.Parse(ddlImportPortals.SelectedValue);

            
            // The checks run in order, so a standard mode radio takes precedence over the
            // controlled-mode list. Example: a controlled import with mode "UR" gives
            // Users|UserRoles, and mode "R" falls through to Roles.
            if (rbImportModeUsersRolesUserRoles.Checked)
            {
                info.UserLayerData.TypeOfImport = ImportType.Users | ImportType.Roles | ImportType.UserRoles;
            }
            else if (rbImportModeUsersUserRoles.Checked || (_rbControlledImport.Checked && _rblControlledImportMode.SelectedValue == "UR"))
            {
                info.UserLayerData.TypeOfImport = ImportType.Users | ImportType.UserRoles;
            }

            else if (rbImportModeOnlyUsers.Checked || (_rbControlledImport.Checked && _rblControlledImportMode.SelectedValue == "U"))
            {
                info.UserLayerData.TypeOfImport = ImportType.Users;
            }

            else
            {
                info.UserLayerData.TypeOfImport = ImportType.Roles;
            }
            impInfo.ImportMode = Convert.ToInt32(info.UserLayerData.TypeOfImport);

            info.UserLayerData.ImportControlled = _rbControlledImport.Checked;
            impInfo.ImportControlled = info.UserLayerData.ImportControlled;

            info.UserLayerData.AdditionalRolesXML = DBNull.Value;

            // The loop only detects whether any additional role is selected and stops at the first
            // one.
            bool bChecked = false;
            for (int i = 0; i < cblImportAdditionalRoles.Items.Count; i++)
            {
                if (cblImportAdditionalRoles.Items[i].Selected)
                {
                    bChecked = true;
                    break;
                }
            }

            if (bChecked)
            {
                // Selected roles become an XML list of RoleID values, and the Users and
                // AdditionalRoles flags are added. Example: a Roles import with one extra role
                // becomes Roles|Users|AdditionalRoles.
                info.UserLayerData.AdditionalRolesXML = ToolsXML.BuildXmlValuesListSelected("ROLES", "ROLE", "RoleID", cblImportAdditionalRoles.Items);
                info.UserLayerData.TypeOfImport = info.UserLayerData.TypeOfImport | ImportType.Users | ImportType.AdditionalRoles;
            }
            
            info.UserLayerData.ImportNotEmptyProfileData = _chkImportNotEmptyProfileData.Checked;

            info.UserLayerData.EnableAuditTracking = _chkEnableAuditTracking.Checked;

            impInfo.UploadedBy = UserController.Instance.GetCurrentUserInfo().UserID;
            impInfo.UploadedDate = DateTime.Now;

            info.PackageSize = Convert.ToInt32(_txtPackageSize.Text);

            // When no extra role was picked the value is DBNull, whose ToString is the empty
            // string.
            impInfo.AdditionalRolesXML = info.UserLayerData.AdditionalRolesXML.ToString();
            impInfo.ImportNotEmptyProfileData = _chkImportNotEmptyProfileData.Checked;
            impInfo.EnableAuditTracking = _chkEnableAuditTracking.Checked;
            
            // store the import
            info.ImportId = impController.Add(impInfo);


            // The task record holds who started the import, from which address and for which
            // portal, along with the task type and status codes, and points at the import record
            // through ImportId.
            ZalneLix_UMS_TasksController taskController = new ZalneLix_UMS_TasksController();
            ZalneLix_UMS_TasksInfo taskInfo = new ZalneLix_UMS_TasksInfo();

            taskInfo.CreatedBy = UserController.Instance.GetCurrentUserInfo().UserID;
            taskInfo.TaskCreatedDate = DateTime.Now;
            taskInfo.StartTime = DateTime.Now;
            taskInfo.EndTime = Null.NullDate;
            taskInfo.TaskType = "I";
            taskInfo.UserIP = Request.UserHostAddress;
            taskInfo.PortalId = info.UserLayerData.PortalID;
            taskInfo.TaskStatus = "L";
            taskInfo.ImportId = info.ImportId;
            taskInfo.TaskName = _txtTaskName.Text;

            // A plain import stores the task record, leaves it in the application Cache under
            // "ImportTaskInfo", starts the shared task and reloads the page on the tasks tab;
            // Redirect with true ends the request at that point.
            if (!impInfo.ImportControlled)
            {
                taskInfo.TaskId = taskController.Add(taskInfo);
                Cache["ImportTaskInfo"] = taskInfo;

                this.task.RunTask(info);

                Session["SelectedTab"] = "tabTasks";
                Response.Redirect(Page.Request.Url.ToString(), true);
            }
            else
            {
                //Get mapping templates for importing firlds mapping
                // fill mapping form with saved values

                // bind mapping templates
                bindMappingTemplates();

                // bind fields from import file
                bindMapFields(info);

                Session["DNNMUMS_CurrentImport"] = info;

                // The options panel is swapped for the mapping panel.
                _pnlImport.Visible = false;
                _pnlFieldMapping.Visible = true;

                // Mode "R" shows only the role table; "U" shows the user table; "UR" shows the
                // user table and the user-role table.
                _tblMappingRole.Visible = _rblControlledImportMode.SelectedValue == "R";
                _tblMappingUser.Visible = (_rblControlledImportMode.SelectedValue == "U" || _rblControlledImportMode.SelectedValue == "UR");
                _tblMappingUserRoles.Visible = _rblControlledImportMode.SelectedValue == "UR";

                // The password column is required only when no password generation was chosen;
                // validateUserImport reads this label's visibility as that flag.
                _lblReqPass.Visible = !(info.UserLayerData.AutogeneratePassword == AutogeneratePasswordType.GenerateAll ||
                    info.UserLayerData.AutogeneratePassword == AutogeneratePasswordType.WhereMissing); 

                // Clears user-role rows kept from an earlier mapping so the new mapping starts
                // with none.
                Session.Remove("MapUserRoles");

            }
        }
        
        #endregion

        #region IReloadable Members

        /// <summary>
        /// Reruns Page_Load with the first-load branch forced; the finally block resets the flag
        /// even if loading throws.
        /// </summary>
        public void ReLoad()
        {
            ReLoading = true;
            try
            {
                Page_Load(this, new EventArgs());
            }
            finally
            {
                ReLoading = false;
            }
        }

        #endregion

        #region COMMANDS EVENTS

        /// <summary>
        /// Attached from OnInit after InitializeComponent, so it is in place before postback events
        /// are raised.
        /// </summary>
        private void BindEvents()
        {
            ddlImportPortals.SelectedIndexChanged += new EventHandler(ddlImportPortals_SelectedIndexChanged);

        }


        /// <summary>
        /// Any exception from newImport is shown through a localized format string whose {0}
        /// receives the exception message.
        /// </summary>
        public void cmdImportExecute_Click(Object sender, EventArgs e)
        {
            try
            {
                newImport();
            }
            catch (Exception exc) 
            {
                _lblImportError.Text = String.Format(Localization.GetString("RES_Exception_ActionPermission",LocalResourceFile), exc.Message); 
                _lblImportError.Visible = true; 
            }

        }

        /// <summary>
        /// Fills a report label with one of three localized texts: not used when show is false,
        /// otherwise success or failure according to success.
        /// </summary>
        private void prepareMainImportReport(bool show, bool success, System.Web.UI.WebControls.Label lbl)
        {
            
            if (show)
            {
                if (success)
                {
                    lbl.Text = Localization.GetString("IMPORT_REPORT_RESULT_SUCCESS", LocalResourceFile);
                }
                else
                {
                    lbl.Text = Localization.GetString("IMPORT_REPORT_RESULT_FAILED", LocalResourceFile);
                }
            }
            else
            {
                lbl.Text = Localization.GetString("IMPORT_REPORT_RESULT_NOT_USED", LocalResourceFile);
            }
            
        }

        #endregion

        #region EVENTS


        /// <summary>
        /// Rebinds the additional-role checklist for the chosen portal; an empty selection falls
        /// back to the module's portal. Earlier role selections are lost by the rebind.
        /// </summary>
        private void ddlImportPortals_SelectedIndexChanged(object sender, EventArgs e)
        {
            
            RoleController rc = new RoleController();
            int nPortalID = -1;
            if (ddlImportPortals.SelectedValue == "")
            {
                nPortalID = base.PortalId;
            }
            else
            {
                nPortalID = int.Parse(ddlImportPortals.SelectedValue);
            }
            IList<RoleInfo> roles = rc.GetRoles(nPortalID);
            cblImportAdditionalRoles.DataTextField = "RoleName";
            cblImportAdditionalRoles.DataValueField = "RoleID";
            cblImportAdditionalRoles.DataSource = roles;
            cblImportAdditionalRoles.DataBind();
        }

        /// <summary>
        /// The two groups are shown in opposite states: a checked box shows the upload control and
        /// run button and hides the file-name box and selection panel; an unchecked box does the
        /// reverse.
        /// </summary>
        private void cbImportFileAlreadyExists_CheckedChanged(object sender, EventArgs e)
        {
            _txtImportFileName.Visible = !_cbImportFileAlreadyExists.Checked;
            _pnlImprotFileSelection.Visible = !_cbImportFileAlreadyExists.Checked;
            cmdImportFile.Visible = _cbImportFileAlreadyExists.Checked;
            _cmdImportExecute.Visible = _cbImportFileAlreadyExists.Checked;
        }


        #endregion

        #region ModuleActions

        /// <summary>
        /// Adds one admin-level action that opens the module's "SecurityEdit" control.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection actions = new ModuleActionCollection();
                actions.Add(GetNextActionID(), "Security editor", ModuleActionType.ContentOptions, "", "edit.gif",EditUrl("SecurityEdit"), "",false, SecurityAccessLevel.Admin, true, false);

                return actions;
            }
        }

        #endregion

        #region MAPPING STUFF


        /// <summary>
        /// Both lists start with a "-1" placeholder, which the handlers treat as no template. Each
        /// entry uses the .tpl file name without extension as text and value, so "staff.tpl"
        /// becomes "staff"; the extension test ignores case.
        /// </summary>
        private void bindMappingTemplates()
        {
            //bind mapping templates dlls
            ArrayList ddlDataSource = new ArrayList();
            ddlDataSource.Add(new ListItem(Utils.GetGlobalResource("DDLSelect"), "-1"));

            // A missing template folder leaves only the placeholder in the list.
            string templatePath = HttpContext.Current.Server.MapPath(Consts._path_Templates_Mapping);
            if (Directory.Exists(templatePath))
            {
                string[] strFiles = Directory.GetFiles(templatePath);
                foreach (string f in strFiles)
                {
                    if (Path.GetExtension(f).ToLower() == ".tpl")
                    {
                        ddlDataSource.Add(new ListItem(Path.GetFileNameWithoutExtension(f), Path.GetFileNameWithoutExtension(f)));
                    }
                }
            }
            _ddlMappingTemplates.DataSource = ddlDataSource;
            _ddlMappingTemplates.DataBind();
            // The scheduler dropdown gets the plain list first and is rebound below to the
            // extended list when the scheduler mapping type is "AT".
            _ddlSchedulerMappingTemplate.DataSource = ddlDataSource;
            _ddlSchedulerMappingTemplate.DataBind();

            ddlDataSource = new ArrayList();
            ddlDataSource.Add(new ListItem(Utils.GetGlobalResource("DDLSelect"), "-1"));

            templatePath = HttpContext.Current.Server.MapPath(Consts._path_Templates_MappingEx);
            if (Directory.Exists(templatePath))
            {
                string[] strFiles = Directory.GetFiles(templatePath);
                foreach (string f in strFiles)
                {
                    if (Path.GetExtension(f).ToLower() == ".tpl")
                    {
                        ddlDataSource.Add(new ListItem(Path.GetFileNameWithoutExtension(f), Path.GetFileNameWithoutExtension(f)));
                    }
                }
            }
            _ddlMappingTemplatesEx.DataSource = ddlDataSource;
            _ddlMappingTemplatesEx.DataBind();
            if (_rblstSchedulerMappingType2.SelectedValue == "AT")
            {
                _ddlSchedulerMappingTemplate.DataSource = ddlDataSource;
                _ddlSchedulerMappingTemplate.DataBind();
            }
        }

        /// <summary>
        /// Reads only the header row of the uploaded file into Session["DNNMUMS_MappingFields"],
        /// then fills every mapping dropdown from it and binds one row per profile property of the
        /// destination portal.
        /// </summary>
        private void bindMapFields(ImportDataInfo impInfo)
        {
            if (Path.GetExtension(impInfo.FileData.FilePath).ToUpper() == ".CSV")
            {
                // A ".csv" extension, in any case, is read as comma-delimited text; only the first
                // record is parsed, and quoted fields are handled by TextFieldParser.
                TextFieldParser reader = new TextFieldParser(impInfo.FileData.FileStream);
                reader.TextFieldType = FieldType.Delimited;
                reader.SetDelimiters(",");
                string[] fields;
                int i = 0;
                try
                {
                    fields = reader.ReadFields();
                    if (i == 0)
                    {
                        Session["DNNMUMS_MappingFields"] = fields;
                    }
                }
                catch (MalformedLineException)
                {
                }
            }
            else
            {
                // Any other extension is opened as a spreadsheet package, read-only, and only the
                // first sheet in workbook order is read.
                using (SpreadsheetDocument spreadSheetDocument = SpreadsheetDocument.Open(impInfo.FileData.FileStream, false))
                {
                    // Get Worksheet
                    IEnumerable<Sheet> sheets = spreadSheetDocument.WorkbookPart.Workbook.Descendants<Sheet>();
                    int sheetsCount = sheets.Count();

                    // Take the first Sheet and get WorksheetPart object using relationship ID
                    WorksheetPart wsPart = (WorksheetPart)spreadSheetDocument.WorkbookPart.GetPartById(sheets.First().Id);

                    // Get rows from SheetData
                    IEnumerable<OpenXmlElement> rows =  wsPart.Worksheet.GetFirstChild<SheetData>().Elements();
                    // Workbooks without a shared string table give a null table; cells typed as
                    // shared strings look their text up in it by index.
                    SharedStringTablePart stringTablePart = spreadSheetDocument.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                    SharedStringTable table = stringTablePart != null ? stringTablePart.SharedStringTable : null;
                    // Only the first row element is examined, because of the break below; its
                    // cells are copied only when it is row 1, and otherwise the stored array holds
                    // nulls.
                    foreach (Row row in rows)
                    {
                        string[] targetRow = new string[row.Elements().Count()];
                        int i = 0;
                        foreach (Cell cell in row.Elements())
                        {
                            if (row.RowIndex == 1)
                            {
                                string cellValue = "";
                                if (cell.DataType != null && cell.DataType == CellValues.SharedString)
                                {
                                    // A shared-string cell stores an index into the string table:
                                    // a cell value of "3" yields the fourth entry's text. Other
                                    // cells use their raw value, and cells without a value give
                                    // "".
                                    cellValue = table.ChildElements[Convert.ToInt32(cell.CellValue.Text)].InnerText;
                                }
                                else if (cell.CellValue != null)
                                {
                                    cellValue = cell.CellValue.Text;
                                }

                                targetRow[i] = cellValue;
                                i++;
                            }   
                        }
                        Session["DNNMUMS_MappingFields"] = targetRow;
                        break;
                    }

                }

            }

            // Each dropdown is filled from the session headers; its values are zero-based column
            // positions used by the schema built later.
            bindMapFieldsToDdl(_ddlMapUserId);
            bindMapFieldsToDdl(_ddlMapDisplayName);
            bindMapFieldsToDdl(_ddlMapPassword);
            bindMapFieldsToDdl(_ddlMapEmail);
            bindMapFieldsToDdl(_ddlMapUserName);

            bindMapFieldsToDdl(_ddlMapRoleAutoAssignment);
            bindMapFieldsToDdl(_ddlMapRoleDesc);
            bindMapFieldsToDdl(_ddlMapRoleId);
            bindMapFieldsToDdl(_ddlMapRoleIsPublic);
            bindMapFieldsToDdl(_ddlMapRoleName);
            
            // The properties shown are those defined for the destination portal; each row's
            // dropdown is filled in _dlMapProperties_ItemDataBound.
            ProfilePropertyDefinitionCollection extProps = ProfileController.GetPropertyDefinitionsByPortal(impInfo.UserLayerData.PortalID, false, false);
            _dlMapProperties.DataSource = extProps;
            _dlMapProperties.DataBind();
        }

        /// <summary>
        /// Returns without touching the list when no headers are in session. Otherwise the list
        /// holds the "-1" placeholder followed by each header with its zero-based position as
        /// value: headers ["Name","Mail"] give ("Name","0") and ("Mail","1").
        /// </summary>
        private void bindMapFieldsToDdl(ListControl ddl)
        {
            if (Session["DNNMUMS_MappingFields"] == null) return;

            ddl.Items.Clear();
            string[] fields = (string[])Session["DNNMUMS_MappingFields"];
            int iNum = 0;
            ddl.Items.Add(new ListItem(Utils.GetGlobalResource("DDLSelect"), "-1"));
            foreach (string f in fields)
            {
                ddl.Items.Add(new ListItem(f, iNum.ToString()));
                iNum++;
            }
        }

        /// <summary>
        /// User mapping needs user name, email and display name columns, plus the password column
        /// when _lblReqPass is shown, that is when no password generation was chosen.
        /// </summary>
        private bool validateUserImport()
        {
            if (_ddlMapDisplayName.SelectedValue == "-1" ||
                _ddlMapEmail.SelectedValue == "-1" ||
                _ddlMapUserName.SelectedValue == "-1")
            {
                return false;
            }
            if (_lblReqPass.Visible && _ddlMapPassword.SelectedValue == "-1")
            {
                return false;
            }

            foreach (DataListItem i in _dlMapProperties.Items)
            {
                string propValue = _dlMapProperties.DataKeys[i.ItemIndex].ToString();
            }

            return true;
        }

        /// <summary>
        /// Leaves the dropdown unchanged when the schema is shorter than the index or holds a value
        /// the list lacks. Example: schema {"0","2","1"} with index 1 selects the item whose value
        /// is "2".
        /// </summary>
        private static void selectMappingDropdown(string[] arrSchema, int index, ListControl ddl)
        {
            if (arrSchema.Length <= index)
                return;
            string CurSelValue = arrSchema[index];
            if (ddl.Items.FindByValue(CurSelValue) == null)
                return;
            ddl.SelectedValue = CurSelValue;
        }

        /// <summary>
        /// Only sets the tab stored in session; the panels are not switched here.
        /// </summary>
        protected void _lnkMappingTemplate_Click(object sender, EventArgs e)
        {
                Session["SelectedTab"] = "tabAdmin";
        }

        /// <summary>
        /// Returns to the options panel, drops the session template, and rebinds the template lists
        /// so files saved meanwhile appear.
        /// </summary>
        protected void _lnkBackFromMappingTemplates_Click(object sender, EventArgs e)
        {
            _pnlImport.Visible = true;
            _pnlMappingTemplates.Visible = false;

            Session.Remove("DNNMUMS_MappingFieldsTemplate");
            bindMappingTemplates();
        }

        /// <summary>
        /// Fills the row's column dropdown from the session headers as each profile property row is
        /// bound.
        /// </summary>
        protected void _dlMapProperties_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            System.Web.UI.WebControls.DropDownList ddl = e.Item.FindControl("_ddlMapField") as System.Web.UI.WebControls.DropDownList;
            if (ddl != null)
                bindMapFieldsToDdl(ddl);

            string propValue = _dlMapProperties.DataKeys[e.Item.ItemIndex].ToString();
        }

        /// <summary>
        /// Builds the column-mapping schema for a controlled import, saves it on the import record,
        /// adds the task record and runs the shared task with the ImportDataInfo parked in session
        /// by newImport.
        /// </summary>
        protected void _lnkMappingImportExecute_Click(object sender, EventArgs e)
        {
            //validate user selection
            if ((_tblMappingUser.Visible && !validateUserImport()) ||
                _tblMappingRole.Visible && _ddlMapRoleName.SelectedValue == "-1")
            {
                _valMapFields.IsValid = false;
                return;
            }

            ZalneLix_UMS_ImportsController impController = new ZalneLix_UMS_ImportsController();
            // The parked info is taken out of session at once, so a second click cannot reuse it.
            ImportDataInfo info = Session["DNNMUMS_CurrentImport"] as ImportDataInfo;
            Session.Remove("DNNMUMS_CurrentImport");
            if (info != null)
            {
                ZalneLix_UMS_ImportsInfo impInfo = impController.GetItem(info.ImportId);
                string sSchema = string.Empty;
                // The "LT" format records column positions:
                // "U(id,name,email,display,password,prop1,...)" with "-1" for unmapped fields.
                // Example: user name in column 0, display name 1, email 2, password 3, one
                // property in 4 and no id give "U(-1,0,2,1,3,4)".
                if (_rblstsMappingType.SelectedValue == "LT")
                {
                    if (_tblMappingUser.Visible)
                    {
                        sSchema = "U(" + _ddlMapUserId.SelectedValue + "," + _ddlMapUserName.SelectedValue + "," + _ddlMapEmail.SelectedValue + "," + _ddlMapDisplayName.SelectedValue + "," + _ddlMapPassword.SelectedValue;
                        foreach (DataListItem i in _dlMapProperties.Items)
                        {
                            System.Web.UI.WebControls.DropDownList ddl = i.FindControl("_ddlMapField") as System.Web.UI.WebControls.DropDownList;
                            sSchema += "," + ddl.SelectedValue;
                        }
                        sSchema += ")";

                        // User-role rows follow as "C(role|effective|expiry,...)"; a single row
                        // with the role in column 5 and no dates adds "C(5|-1|-1)".
                        if (_tblMappingUserRoles.Visible && _dlMapUserRoles.Items.Count > 0)
                        {
                            sSchema += "C(";
                            foreach (DataListItem i in _dlMapUserRoles.Items)
                            {
                                System.Web.UI.WebControls.DropDownList ddlUR = i.FindControl("_ddlMapUserRole") as System.Web.UI.WebControls.DropDownList;
                                System.Web.UI.WebControls.DropDownList ddlED = i.FindControl("_ddlEffectiveDate") as System.Web.UI.WebControls.DropDownList;
                                System.Web.UI.WebControls.DropDownList ddlUED = i.FindControl("_ddlExpiryDate") as System.Web.UI.WebControls.DropDownList;

                                sSchema += ddlUR.SelectedValue + "|" + ddlED.SelectedValue + "|" + ddlUED.SelectedValue + ",";
                            }
                            // Drops the trailing comma that the loop leaves after the last row.
                            sSchema = sSchema.Remove(sSchema.Length - 1);

                            sSchema += ")";
                        }
                    }

                    if (_tblMappingRole.Visible)
                    {
                        // A visible role table replaces any user schema; in mode "R" only this
                        // table is shown, so the schema is "R(id,name,desc,public,auto)".
                        sSchema = "R(" + _ddlMapRoleId.SelectedValue + "," + _ddlMapRoleName.SelectedValue + "," + _ddlMapRoleDesc.SelectedValue + "," + _ddlMapRoleIsPublic.SelectedValue + "," + _ddlMapRoleAutoAssignment.SelectedValue + ")";
                    }
                }
                else
                {
                    // The extended format records header texts instead of positions, keyed by
                    // target field name.
                    MappingTemplateEx templ = new MappingTemplateEx();

                    if (_tblMappingUser.Visible)
                    {
                        templ._usersSchema.AddItem("UserID", Utils.DdlGetSelectedText(_ddlMapUserId));
                        templ._usersSchema.AddItem("UserName", Utils.DdlGetSelectedText(_ddlMapUserName));
                        templ._usersSchema.AddItem("Email", Utils.DdlGetSelectedText(_ddlMapEmail));
                        templ._usersSchema.AddItem("DisplayName", Utils.DdlGetSelectedText(_ddlMapDisplayName));
                        templ._usersSchema.AddItem("Password", Utils.DdlGetSelectedText(_ddlMapPassword));

                        foreach (DataListItem i in _dlMapProperties.Items)
                        {
                            System.Web.UI.WebControls.Label lblProp = i.FindControl("lblProp") as System.Web.UI.WebControls.Label;
                            System.Web.UI.WebControls.DropDownList ddl = i.FindControl("_ddlMapField") as System.Web.UI.WebControls.DropDownList;
                            if (ddl != null && lblProp != null)
                            {
                                templ._usersSchema.AddItem(lblProp.Text, Utils.DdlGetSelectedText(ddl));
                            }
                        }

                        if (_tblMappingUserRoles.Visible && _dlMapUserRoles.Items.Count > 0)
                        {
                            foreach (DataListItem i in _dlMapUserRoles.Items)
                            {
                                System.Web.UI.WebControls.DropDownList ddlUR = i.FindControl("_ddlMapUserRole") as System.Web.UI.WebControls.DropDownList;
                                System.Web.UI.WebControls.DropDownList ddlED = i.FindControl("_ddlEffectiveDate") as System.Web.UI.WebControls.DropDownList;
                                System.Web.UI.WebControls.DropDownList ddlUED = i.FindControl("_ddlExpiryDate") as System.Web.UI.WebControls.DropDownList;

                                if (ddlUR != null && ddlED != null && ddlUED != null)
                                {
                                    UsersRolesSchemaItems itm = new UsersRolesSchemaItems();
                                    itm.AddItem("UserRole", Utils.DdlGetSelectedText(ddlUR));
                                    itm.AddItem("EffectiveDate", Utils.DdlGetSelectedText(ddlED));
                                    itm.AddItem("ExpiryDate", Utils.DdlGetSelectedText(ddlUED));

                                    templ._usersRolesSchema.UserRoles.Add(itm);
                                }
                            }
                        }
                    }

                    if (_tblMappingRole.Visible)
                    {
                        templ._rolesSchema.AddItem("RoleId", Utils.DdlGetSelectedText(_ddlMapRoleId));
                        templ._rolesSchema.AddItem("RoleName", Utils.DdlGetSelectedText(_ddlMapRoleName));
                        templ._rolesSchema.AddItem("RoleDesc", Utils.DdlGetSelectedText(_ddlMapRoleDesc));
                        templ._rolesSchema.AddItem("IsPublic", Utils.DdlGetSelectedText(_ddlMapRoleIsPublic));
                        templ._rolesSchema.AddItem("AutoAssignment", Utils.DdlGetSelectedText(_ddlMapRoleAutoAssignment));
                    }

                    templ._readFirstRow = _chkReadFirst.Checked;

                    // The schema text is made by saving the template to a file with a fresh GUID
                    // name, so it cannot collide with a named template or a concurrent request;
                    // the file is read back and removed in finally, also when saving throws.
                    string sFileGuid = Guid.NewGuid().ToString();
                    string sTempaltePath = HttpContext.Current.Server.MapPath(Consts._path_Templates_MappingEx + "/" + sFileGuid + ".tpl");

                    try
                    {
                        templ.SaveTemplate(sFileGuid, Consts._path_Templates_MappingEx);
                        sSchema = File.ReadAllText(sTempaltePath);
                    }
                    finally
                    {
                        if (File.Exists(sTempaltePath))
                        {
                            File.Delete(sTempaltePath);
                        }
                    }
                }

                // The import record now holds the schema, the read-first-row flag and the mapping
                // type.
                impInfo.MappingSchema = sSchema;
                impInfo.ReadFirstRow = _chkReadFirst.Checked;
                impInfo.MappingType = _rblstsMappingType.SelectedValue;
                impController.Update(impInfo);

                info.UserLayerData.MappingSchema = sSchema;
                info.UserLayerData.MappingType = _rblstsMappingType.SelectedValue;

                // The task record is built the same way as for a plain import in newImport, but
                // with the portal and import id taken from the stored import record.
                ZalneLix_UMS_TasksController taskController = new ZalneLix_UMS_TasksController();
                ZalneLix_UMS_TasksInfo taskInfo = new ZalneLix_UMS_TasksInfo();

                taskInfo.CreatedBy = UserController.Instance.GetCurrentUserInfo().UserID;
                taskInfo.TaskCreatedDate = DateTime.Now;
                taskInfo.StartTime = DateTime.Now;
                taskInfo.EndTime = Null.NullDate;
                taskInfo.TaskType = "I";
                taskInfo.UserIP = Request.UserHostAddress;
                taskInfo.PortalId = impInfo.PortalId;
                taskInfo.TaskStatus = "L";
                taskInfo.ImportId = impInfo.ImportId;
                taskInfo.TaskName = _txtTaskName.Text;

                taskInfo.TaskId = taskController.Add(taskInfo);
                Cache["ImportTaskInfo"] = taskInfo;

            }

            // Ends like a plain import: the task starts and the page reloads on the tasks tab,
            // with Redirect ending the request.
            Session.Remove("DNNMUMS_CurrentImport");

            this.task.RunTask(info);

            Session["SelectedTab"] = "tabTasks";
            Response.Redirect(Page.Request.Url.ToString(), true);
        }

        /// <summary>
        /// Adds one empty user-role row: the current rows are captured as "role|effective|expiry"
        /// value strings, "-1|-1|-1" is appended, and the list is saved in session so
        /// _dlMapUserRoles_ItemDataBound can restore each row's choices after the rebind.
        /// </summary>
        protected void _cmdNewUserRole_Click(object sender, EventArgs e)
        {
            ArrayList a = new ArrayList();
            foreach (DataListItem i in _dlMapUserRoles.Items)
            {
                System.Web.UI.WebControls.DropDownList ddlUR = i.FindControl("_ddlMapUserRole") as System.Web.UI.WebControls.DropDownList;
                System.Web.UI.WebControls.DropDownList ddlED = i.FindControl("_ddlEffectiveDate") as System.Web.UI.WebControls.DropDownList;
                System.Web.UI.WebControls.DropDownList ddlUED = i.FindControl("_ddlExpiryDate") as System.Web.UI.WebControls.DropDownList;

                a.Add(new ListItem("", ddlUR.SelectedValue + "|" + ddlED.SelectedValue + "|" + ddlUED.SelectedValue));
            }
            a.Add(new ListItem("", "-1|-1|-1"));
            Session["MapUserRoles"] = a;
            _dlMapUserRoles.DataSource = a;
            _dlMapUserRoles.DataBind();
        }

        /// <summary>
        /// Fills the three dropdowns of a user-role row from the session headers and then restores
        /// its choices from session in one of two forms chosen by the "MapUserRolesExtended" flag.
        /// </summary>
        protected void _dlMapUserRoles_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            System.Web.UI.WebControls.DropDownList ddlUR = e.Item.FindControl("_ddlMapUserRole") as System.Web.UI.WebControls.DropDownList;
            System.Web.UI.WebControls.DropDownList ddlED = e.Item.FindControl("_ddlEffectiveDate") as System.Web.UI.WebControls.DropDownList;
            System.Web.UI.WebControls.DropDownList ddlUED = e.Item.FindControl("_ddlExpiryDate") as System.Web.UI.WebControls.DropDownList;

            bindMapFieldsToDdl(ddlUR);
            bindMapFieldsToDdl(ddlED);
            bindMapFieldsToDdl(ddlUED);

            if (Session["MapUserRoles"] != null)
            {
                // The extended form is a list of schema items matched by header text, set by
                // _ddlMappingTemplatesEx_SelectedIndexChanged.
                if (Session["MapUserRolesExtended"] != null)
                {
                    List < UsersRolesSchemaItems > itms = Session["MapUserRoles"] as List < UsersRolesSchemaItems > ;
                    if (itms != null && itms.Count > 0)
                    {
                        Utils.ddlSelectItemByTextEx(ddlUR, itms[e.Item.ItemIndex].GetByTargetField("UserRole"));
                        Utils.ddlSelectItemByTextEx(ddlED, itms[e.Item.ItemIndex].GetByTargetField("EffectiveDate"));
                        Utils.ddlSelectItemByTextEx(ddlUED, itms[e.Item.ItemIndex].GetByTargetField("ExpiryDate"));
                        return;
                    }
                }
                else
                {
                    // The plain form is an ArrayList of ListItems whose value holds column
                    // positions. Example: "5|-1|2" selects column 5 as role, no effective date and
                    // column 2 as expiry; a value without "|" sets only the role dropdown.
                    ArrayList a = Session["MapUserRoles"] as ArrayList;
                    if (a != null && a.Count > e.Item.ItemIndex)
                    {
                        ListItem itm = a[e.Item.ItemIndex] as ListItem;
                        if (itm != null)
                        {
                            if (itm.Value.Contains("|"))
                            {
                                string[] index = itm.Value.Split(new char[] {'|'});
                                Utils.SelectDropDownValue(ddlUR, index[0]);
                                Utils.SelectDropDownValue(ddlED, index[1]);
                                Utils.SelectDropDownValue(ddlUED, index[2]);
                                return;
                            }
                            Utils.SelectDropDownValue(ddlUR, itm.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a plain template to the mapping form. The extended flag is cleared first so
        /// user-role rows are read back in the plain form.
        /// </summary>
        protected void _ddlMappingTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            Session["MapUserRolesExtended"] = null;

            if (_ddlMappingTemplates.SelectedValue == "-1")
                return;

            // Only the file-name part of the selected value is used, so directory parts are
            // dropped.
            MappingTemplate templ = MappingTemplate.LoadTemplate(Path.GetFileName(_ddlMappingTemplates.SelectedValue), Consts._path_Templates_Mapping);

            _chkReadFirst.Checked = templ._readFirstRow;

            if (_tblMappingUser.Visible && !string.IsNullOrEmpty(templ._usersSchema))
            {
                // The user schema is a comma list of column positions: positions 0 to 4 are id,
                // user name, email, display name and password, and position 5 onward follows the
                // property rows in list order. Example: "3,0,1,2,-1,4" puts the id in column 3 and
                // the first property in column 4.
                string[] sSchema = templ._usersSchema.Split(new char[] { ',' });

                selectMappingDropdown(sSchema, 0, _ddlMapUserId);
                selectMappingDropdown(sSchema, 1, _ddlMapUserName);
                selectMappingDropdown(sSchema, 2, _ddlMapEmail);
                selectMappingDropdown(sSchema, 3, _ddlMapDisplayName);
                selectMappingDropdown(sSchema, 4, _ddlMapPassword);

                int index = 5;
                foreach (DataListItem i in _dlMapProperties.Items)
                {
                    System.Web.UI.WebControls.DropDownList ddl = i.FindControl("_ddlMapField") as System.Web.UI.WebControls.DropDownList;
                    selectMappingDropdown(sSchema, index, ddl);
                    index++;
                }
            }

            if (_tblMappingRole.Visible && !string.IsNullOrEmpty(templ._rolesSchema))
            {
                // The role schema holds five positions in the order id, name, description, public
                // flag and auto-assignment.
                string[] sSchema = templ._rolesSchema.Split(new char[] { ',' });

                selectMappingDropdown(sSchema, 0, _ddlMapRoleId);
                selectMappingDropdown(sSchema, 1, _ddlMapRoleName);
                selectMappingDropdown(sSchema, 2, _ddlMapRoleDesc);
                selectMappingDropdown(sSchema, 3, _ddlMapRoleIsPublic);
                selectMappingDropdown(sSchema, 4, _ddlMapRoleAutoAssignment);
            }

            if (_tblMappingUserRoles.Visible && !string.IsNullOrEmpty(templ._usersRolesSchema))
            {
                // Each comma-separated entry of the user-role schema becomes one row:
                // "5|-1|2,6|-1|-1" gives two rows, restored in _dlMapUserRoles_ItemDataBound.
                string[] sSchema = templ._usersRolesSchema.Split(new char[] { ',' });
                ArrayList a = new ArrayList();
                foreach (string x in sSchema)
                {
                    a.Add(new ListItem("", x));
                }
                Session["MapUserRoles"] = a;
                _dlMapUserRoles.DataSource = a;
                _dlMapUserRoles.DataBind();
            }
        }

        /// <summary>
        /// Applies an extended template: each dropdown selects the header text recorded for its
        /// target field name, and property rows are matched by their label text.
        /// </summary>
        protected void _ddlMappingTemplatesEx_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ddlMappingTemplatesEx.SelectedValue == "-1")
                return;

            MappingTemplateEx templ = MappingTemplateEx.LoadTemplate(Path.GetFileName(_ddlMappingTemplatesEx.SelectedValue), Consts._path_Templates_MappingEx);

            _chkReadFirst.Checked = templ._readFirstRow;

            if (_tblMappingUser.Visible && templ._usersSchema.Items.Count > 0)
            {
                Utils.ddlSelectItemByTextEx(_ddlMapUserId, templ._usersSchema.GetByTargetField("UserId"));
                Utils.ddlSelectItemByTextEx(_ddlMapUserName, templ._usersSchema.GetByTargetField("UserName"));
                Utils.ddlSelectItemByTextEx(_ddlMapDisplayName, templ._usersSchema.GetByTargetField("DisplayName"));
                Utils.ddlSelectItemByTextEx(_ddlMapEmail, templ._usersSchema.GetByTargetField("Email"));
                Utils.ddlSelectItemByTextEx(_ddlMapPassword, templ._usersSchema.GetByTargetField("Password"));

                foreach (DataListItem i in _dlMapProperties.Items)
                {
                    System.Web.UI.WebControls.DropDownList ddl = i.FindControl("_ddlMapField") as System.Web.UI.WebControls.DropDownList;
                    System.Web.UI.WebControls.Label lblPropName = i.FindControl("lblProp") as System.Web.UI.WebControls.Label;
                    if (ddl != null && lblPropName != null)
                    {
                        Utils.ddlSelectItemByTextEx(ddl, templ._usersSchema.GetByTargetField(lblPropName.Text));
                    }
                }
            }

            if (_tblMappingRole.Visible && templ._rolesSchema.Items.Count > 0)
            {
                Utils.ddlSelectItemByTextEx(_ddlMapRoleId, templ._rolesSchema.GetByTargetField("RoleId"));
                Utils.ddlSelectItemByTextEx(_ddlMapRoleName, templ._rolesSchema.GetByTargetField("RoleName"));
                Utils.ddlSelectItemByTextEx(_ddlMapRoleDesc, templ._rolesSchema.GetByTargetField("RoleDesc"));
                Utils.ddlSelectItemByTextEx(_ddlMapRoleIsPublic, templ._rolesSchema.GetByTargetField("IsPublic"));
                Utils.ddlSelectItemByTextEx(_ddlMapRoleAutoAssignment, templ._rolesSchema.GetByTargetField("AutoAssignment"));
            }

            // The template's user-role items become the row source, and the flag makes
            // _dlMapUserRoles_ItemDataBound read them by header text.
            if (_tblMappingUserRoles.Visible && templ._usersRolesSchema.UserRoles.Count > 0)
            {
                Session["MapUserRoles"] = templ._usersRolesSchema.UserRoles;
                Session["MapUserRolesExtended"] = true;
                _dlMapUserRoles.DataSource = templ._usersRolesSchema.UserRoles;
                _dlMapUserRoles.DataBind();
            }
        }

        /// <summary>
        /// The scheduler mapping options show only for a controlled import; the template lists are
        /// rebound each time the option changes.
        /// </summary>
        protected void rbControlledImport_CheckedChanged(object sender, EventArgs e)
        {
            _pnlSchedulerMappImportFields.Visible = _rbControlledImport.Checked;
            bindMappingTemplates();
        }

        /// <summary>
        /// Registers a recurring import. A scheduler entry is created first, then every form option
        /// is saved as a string setting under the new schedule id; any exception is shown in the
        /// schedule message panel.
        /// </summary>
        protected void cmdAddImportToSchedule_Click(object sender, EventArgs e)
        {
            // A controlled scheduled import needs a mapping template, and the scheduler control
            // must accept its own fields before anything is stored.
            if (_rbControlledImport.Checked && _ddlSchedulerMappingTemplate.SelectedValue == "-1")
            {
                _valSchedulerMappingTemplate.IsValid = false;
                return;
            }

            if (!ctlASEdit.IsValid())
                return;

            try
            {
                if (rbImportExistsCreateWithSuffix.Checked && txtImportSuffixUserName.Text.Trim().Length == 0)
                {
                    showAddScheduleMessage(Localization.GetString("EmptySuffixError", LocalResourceFile), true);
                    return;
                }
                ZalneLix.UMS.AdvancedScheduler.ASControl ctlSchedule = new ZalneLix.UMS.AdvancedScheduler.ASControl();

                ZalneLix.UMS.AdvancedScheduler.AdvScheduledImport schedule = new ZalneLix.UMS.AdvancedScheduler.AdvScheduledImport();
                Type t = schedule.GetType();
                // The full assembly name "Name, Version=..., Culture=..., PublicKeyToken=..." is
                // cut at the first comma, keeping only "Name".
                string assemblyName = t.Assembly.FullName;
                if (assemblyName != null && assemblyName.IndexOf(",") >= 0)
                    assemblyName = assemblyName.Substring(0, assemblyName.IndexOf(","));
                
                ZalneLix.UMS.AdvancedScheduler.ASConfigController ctlConfig = new ZalneLix.UMS.AdvancedScheduler.ASConfigController();
                string config = ctlASEdit.GetConfig();
                ZalneLix.UMS.AdvancedScheduler.ASInfo scheduleInfo = new ZalneLix.UMS.AdvancedScheduler.ASInfo {
                    Enabled = true,
                    ObjectAssemblyName = assemblyName,
                    ObjectClassPath = t.FullName,
                    ObjectParams = "1",
                    StartingParams = config,
                    TaskId = Null.NullInteger
                };
                // The next start is computed from the same configuration string saved as
                // StartingParams, counted from now.
                ctlConfig.SetFromConfigString(config);
                scheduleInfo.NextStart = ctlConfig.GetNextStart(DateTime.Now);
                int scheduleId = ctlSchedule.Add(scheduleInfo);
                // The schedule id only exists after Add, so the entry is stored with a temporary
                // parameter and then updated to carry its own id.
                scheduleInfo.ObjectParams = scheduleId.ToString();
                scheduleInfo.ScheduleId = scheduleId;
                ctlSchedule.Update(scheduleInfo);

                ImportDataInfo info = new ImportDataInfo();
                info.UserLayerData.PortalEmail = _portalSettings.Email;

                info.UserLayerData.ImportExistsAsNew = rbImportExistsCreateWithSuffix.Checked;
                info.UserLayerData.ImportExistsUpdateUserData = rbImportExistsUpdate.Checked;
                info.UserLayerData.ImportExistsUpdate_PasswordUpdate = _chkImportExistsUpdate_PasswordUpdate.Checked;

                info.UserLayerData.SuffixForAddingExists = txtImportSuffixUserName.Text;
                if (info.UserLayerData.ImportExistsAsNew && info.UserLayerData.SuffixForAddingExists.Trim().Length == 0)
                {
                    showAddScheduleMessage(Localization.GetString("EmptySuffixError", LocalResourceFile), true);
                    return;
                }
                info.FileData.DirExport = MapPath("~/desktopmodules/zalnelix.ums") + @"\Export\";
                info.FileData.DirExportExceptions = info.FileData.DirExport + @"Exceptions\";

                info.UserLayerData.ExpirtyDate = DBNull.Value;
                if (txtImportExpiryDate.Text.Length > 0)
                {
                    info.UserLayerData.ExpirtyDate = DateTime.Parse(txtImportExpiryDate.Text);
                }
                info.UserLayerData.Authorized = cbImportAuthorized.Checked;
                info.UserLayerData.SendNotification = cbImportSendNotification.Checked;

                info.UserLayerData.PortalID = int.Parse(ddlImportPortals.SelectedValue);
                info.UserLayerData.PortalName = ddlImportPortals.SelectedItem.Text;

                if (rbImportModeUsersRolesUserRoles.Checked)
                {
                    info.UserLayerData.TypeOfImport = ImportType.Users | ImportType.Roles | ImportType.UserRoles;
                }
                else if (rbImportModeUsersUserRoles.Checked || (_rbControlledImport.Checked && _rblControlledImportMode.SelectedValue == "UR"))
                {
                    info.UserLayerData.TypeOfImport = ImportType.Users | ImportType.UserRoles;
                }

                else if (rbImportModeOnlyUsers.Checked || (_rbControlledImport.Checked && _rblControlledImportMode.SelectedValue == "U"))
                {
                    info.UserLayerData.TypeOfImport = ImportType.Users;
                }

                else
                {
                    info.UserLayerData.TypeOfImport = ImportType.Roles;
                }

                info.UserLayerData.AdditionalRolesXML = DBNull.Value;

                bool bChecked = false;
                for (int i = 0; i < cblImportAdditionalRoles.Items.Count; i++)
                {
                    if (cblImportAdditionalRoles.Items[i].Selected)
                    {
                        bChecked = true;
                        break;
                    }
                }

                if (bChecked)
                {
                    info.UserLayerData.AdditionalRolesXML = ToolsXML.BuildXmlValuesListSelected("ROLES", "ROLE", "RoleID", cblImportAdditionalRoles.Items);
                    info.UserLayerData.TypeOfImport = info.UserLayerData.TypeOfImport | ImportType.Users | ImportType.AdditionalRoles;
                }

                info.UserLayerData.EnableAuditTracking = _chkEnableAuditTracking.Checked;

                // With the upload option the uploaded file's name is used and the path points into
                // the "Import" folder under the path MapPath("") resolves to; otherwise the typed
                // text is the full path and only its file-name part is stored as FileName.
                string sFile = _cbImportFileAlreadyExists.Checked ? Path.GetFileName(cmdImportFile.Value) : Path.GetFileName(_txtImportFileName.Text);
                string sFilePath;
                if (_cbImportFileAlreadyExists.Checked)
                {
                    sFilePath = MapPath("") + "\\Import\\" + sFile;
                }
                else
                {
                    sFilePath = _txtImportFileName.Text;
                }

                // The upload is saved only when it has content; the Import folder is created first
                // if missing.
                if (_cbImportFileAlreadyExists.Checked && cmdImportFile.PostedFile.ContentLength > 0)
                {
                    if (!Directory.Exists(MapPath("") + "\\Import\\"))
                        Directory.CreateDirectory(MapPath("") + "\\Import\\");
                    cmdImportFile.PostedFile.SaveAs(sFilePath);
                }
                
                string ImportExistsAsNew = info.UserLayerData.ImportExistsAsNew.ToString();
                string SuffixForAddingExists = info.UserLayerData.SuffixForAddingExists.ToString();
                string DirExport = info.FileData.DirExport;
                string DirExportExceptions = info.FileData.DirExportExceptions;
                // A blank expiry gives DBNull, whose ToString is empty; a date is written in the
                // server culture's format.
                string ExpirtyDate = info.UserLayerData.ExpirtyDate.ToString();
                string Authorized = info.UserLayerData.Authorized.ToString();
                string SendNotification = info.UserLayerData.SendNotification.ToString();
                string PortalID = info.UserLayerData.PortalID.ToString();
                string PortalName = info.UserLayerData.PortalName;
                string TypeOfImport = ((int)info.UserLayerData.TypeOfImport).ToString();

                // Selected extra roles are written to a timestamped XML file in the Import folder
                // and the setting holds that file's path; with no selection the setting is the
                // empty string from DBNull.
                string AdditionalRolesXML = null;
                if (bChecked)
                {
                    AdditionalRolesXML = MapPath("") + "\\Import\\" + DateTime.Now.ToString("ddMMyyyyhhmmss") + ".xml";
                    string filepath = MapPath("") + "\\Import\\";
                    if (!Directory.Exists(filepath))
                        Directory.CreateDirectory(filepath);
                    StreamWriter SW;
                    SW = File.CreateText(AdditionalRolesXML);
                    SW.Write(info.UserLayerData.AdditionalRolesXML.ToString());
                    SW.Close();
                }
                else
                {
                    AdditionalRolesXML = info.UserLayerData.AdditionalRolesXML.ToString();
                }

                bool EnableAuditTracking = info.UserLayerData.EnableAuditTracking;
                string sEnableAuditTracking = EnableAuditTracking.ToString();

                if (cbAutogeneratePassword.Checked)
                {
                    if (rbAutoGenPassWhereMissing.Checked)
                    {
                        info.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.WhereMissing;
                    }

                    if (rbAutoGenPassAll.Checked)
                    {
                        info.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.GenerateAll;
                    }
                }                    
                
                // The password option is stored as the enum's integer value in text form.
                string GeneratePasswordsType = Convert.ToInt32(info.UserLayerData.AutogeneratePassword).ToString();

                ZalneLix.UMS.DAL.DataProvider dataProvider = ZalneLix.UMS.DAL.DataProvider.Instance();

                // Every value is stored as text under a fixed key for this schedule;
                // ImportFileSelection is "L" for a local file and "F" for FTP.
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "email", _txtImportEmail.Text);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "PortalEmail", _portalSettings.Email);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "CopyExists", ImportExistsAsNew);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "SuffixForExists", SuffixForAddingExists);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "FileName", sFile);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "FilePath", sFilePath);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "DirExport", DirExport);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "DirExportExceptions", DirExportExceptions);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "ExpiryDate", ExpirtyDate);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "Authorized", Authorized);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "SendNotification", SendNotification);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "PortalName", PortalName);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "PortalID", PortalID);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "TypeOfImport", TypeOfImport);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "EnableAuditTracking", sEnableAuditTracking);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "AdditionalRolesXML", AdditionalRolesXML);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "PackageSize", _txtPackageSize.Text);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "ImportControlled", _rbControlledImport.Checked.ToString());
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "ImportFileSelection", rbImFileSelLocal.Checked ? "L" : "F");
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "FTPHost", _txtFTPHost.Text);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "FTPUsername", _txtFTPUsername.Text);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "FTPPassword", _txtFTPPassword.Text);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "FTPPath", _txtFTPPath.Text);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "FTPFilename", _txtFTPSectionsFilename.Text);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "GeneratePasswordsType", GeneratePasswordsType);
                dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "FTPDeleteFile", _chkFTPDeleteFile.Checked.ToString());

                // A controlled import also stores the mapping type, the template's read-first-row
                // flag and a mapping schema built from the chosen template.
                if (_rbControlledImport.Checked)
                {
                    dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "ImportControlledMappingType", _rblstSchedulerMappingType2.SelectedValue);
                    string schedulerTemplateName = Path.GetFileName(_ddlSchedulerMappingTemplate.SelectedValue);
                    if (_rblstSchedulerMappingType2.SelectedValue == "LT")
                    {
                        MappingTemplate templ = MappingTemplate.LoadTemplate(schedulerTemplateName, Consts._path_Templates_Mapping);
                        dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "ImportControlledReadFirstRow", templ._readFirstRow.ToString());

                        string mappingSchema = string.Empty;
                        // For a plain template the stored schema wraps the template's own strings:
                        // "U(...)" for users, "R(...)" for roles, and "U(...)UR(...)" for users
                        // with user roles.
                        if (_rblControlledImportMode.SelectedValue == "U")
                        {
                            mappingSchema = "U(" + templ._usersSchema + ")";
                        }
                        else if (_rblControlledImportMode.SelectedValue == "R")
                        {
                            mappingSchema = "R(" + templ._rolesSchema + ")";
                        }
                        else if (_rblControlledImportMode.SelectedValue == "UR")
                        {
                            mappingSchema = "U(" + templ._usersSchema + ")";
                            mappingSchema += "UR(" + templ._usersRolesSchema + ")";
                        }

                        dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "ImportControlledMappingSchema", mappingSchema);
                    }
                    else
                    {
                        MappingTemplateEx templ = MappingTemplateEx.LoadTemplate(schedulerTemplateName, Consts._path_Templates_MappingEx);
                        dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "ImportControlledReadFirstRow", templ._readFirstRow.ToString());

                        // For an extended template the raw text of its .tpl file is stored as the
                        // schema.
                        string mappingSchema = File.ReadAllText(HttpContext.Current.Server.MapPath(Consts._path_Templates_MappingEx + "/" + schedulerTemplateName + ".tpl"));

                        dataProvider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(scheduleId, "ImportControlledMappingSchema", mappingSchema);
                    }
                }
            }
            catch (Exception ex)
            {
                showAddScheduleMessage(Utils.GetErrorFullInfo(ex), true);
                return;
            }

            showAddScheduleMessage(Localization.GetString("ScheduleAddedSuccess", LocalResourceFile), false);
        }

        /// <summary>
        /// Each call adds another message control to the panel, so several calls in one request
        /// show several messages; error selects the red style, otherwise green.
        /// </summary>
        private void showAddScheduleMessage(string message, bool error)
        {
            ModuleMessage.ModuleMessageType msgType = ModuleMessage.ModuleMessageType.GreenSuccess;
            if (error) msgType = ModuleMessage.ModuleMessageType.RedError;
            _pnlAddImportToScheduleMessage.Controls.Add(Skin.GetModuleMessageControl(string.Empty, message, msgType));
        }
        #endregion IMPORT STUFF
    }
}
