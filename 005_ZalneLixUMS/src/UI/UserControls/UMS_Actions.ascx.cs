/*
 * Applies one bulk administrative action, chosen by radio button, to every user whose node ID is
 * stored in the session under DNNMUMS_CheckedUsers as a pipe-separated list. On the first request
 * Page_Load shows or hides each action row from the current user's permissions and fills the
 * template drop-downs. On later postbacks the click handler uses those Visible flags as a gate.
 * The handler runs the first branch whose radio button is checked and whose row is visible, then
 * refreshes a sibling users control and clears the portal cache. Export writes export and task
 * records, passes the job to an ExportUsersTask kept in the application Cache, and redirects.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net.Mail;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Mail;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Controllers;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.UI.Utilities;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;

using ZalneLix.UMS.BLL;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.Tools.ImportExport;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.Data.OleDb;


namespace ZalneLix.UMS.UI.UserControls
{
    /// <summary>
    /// DotNetNuke module control whose rows and template lists are set up in Page_Load and whose
    /// work happens in the execute button's click handler.
    /// </summary>
    public class UMS_Actions : PortalModuleBase
    {
        protected TextBox _txbDate;
        protected HyperLink _hypCalendar1;
        protected HtmlTableRow _trAction1;
        protected HtmlTableRow _trAction2;
        protected HtmlTableRow _trAction3;
        protected HtmlTableRow _trAction4;
        protected HtmlTableRow _trAction5;
        protected HtmlTableRow _trExecute;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.TreeView _treActionRoles;
        protected RadioButton _rbActionDelete;
        protected RadioButton _rbActionDeleteHard;
        protected RadioButton _rbActionAuth;
        protected CheckBox _chkAuth;
        protected CheckBox _chkLockedOut;
        protected RadioButton _rbActionReset;
        protected CheckBox _chkResetNotify;
        protected RadioButton _rbActionExport;
        protected RadioButtonList _rblActionExportType;
        protected RadioButton _rbActionSendInfo;
        protected RadioButton _rbActionLockedOut;
        protected DropDownList _ddlAccountInfoTemplates;
        protected RadioButton _rbActionSendEmail;
        protected RadioButton _rbActionRestore;
        protected DropDownList _ddlEmailTemplates;
        protected Label _lblResult;
        protected Label _lblError;
        protected Button _btnExecuteAction;
        protected HtmlTableRow _trActionDelete;
        protected HtmlTableRow _trActionDeleteHard;
        protected HtmlTableRow _trActionRestore;
        protected HtmlTableRow _trActionAuth;
        protected HtmlTableRow _trActionReset;
        protected HtmlTableRow _trActionForce;
        protected HtmlTableRow _trActionExport;
        protected HtmlTableRow _trActionSendInfo;
        protected HtmlTableRow _trActionSendEmail;
        protected HtmlTableRow _trActionLockedOut;
        protected CheckBox _chkNotify;
        protected RadioButtonList _rblNotifyType;
        protected DropDownList _ddlRestoreEmailTemp;
        protected TextBox _txbEffectiveDate;
        protected TextBox _txbExpireDate;
        protected HyperLink _hypEffectiveDateCal;
        protected HyperLink _hypExpireDateCal;
        protected DropDownList _ddlExportTemplates;
        protected UpdatePanel _upActions;
        protected RadioButtonList _rblResetPwdNotifyType;
        protected DropDownList _ddlResetPwdNotifyTemplate;
        protected HtmlTable _tblTrial;
        protected RadioButton _rbActionForce;
        protected CheckBox _chkForceNotify;
        protected DropDownList _ddlForceNotifyTemplate;
        protected TextBox _txtPackageSize;
        protected CheckBox _chkPackageDisabled;

        /// <summary>
        /// Used by every branch to load each selected user by portal ID and user ID.
        /// </summary>
        private readonly UserController _usrCtrl = new UserController();
        /// <summary>
        /// Export worker taken from the application Cache, so one instance is shared across
        /// requests until the cache drops it.
        /// </summary>
        ExportUsersTask _task;


        /// <summary>
        /// Runs on every request and sets up the AJAX service and export task each time.
        /// Permission-driven visibility and drop-down binding run only on the first, non-postback
        /// request.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // The Cache is application-wide, so the first request creates the task with its own
            // HttpContext and later requests from any user reuse that object.
            _task = Cache["ExportUsersTask"] as ExportUsersTask;
            if (_task == null)
            {
                _task = new ExportUsersTask { _context = HttpContext.Current};
                Cache["ExportUsersTask"] = _task;
            }

            // Registers the roles web service, found relative to ControlPath, with the page's
            // ScriptManager so client script can call it. If no ScriptManager is found, the
            // reference is dropped.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
                ScriptManager sm = ScriptManager.GetCurrent(Page);
                ServiceReference AJAXserviceReference = new ServiceReference { Path = ControlPath + "UMS_RolesService.asmx" };
                if (sm != null)
                {
                    sm.Services.Add(AJAXserviceReference);
                }
            }

            _treActionRoles.AppKey = "APP_KEY_PLACEHOLDER";
            // Everything below runs once per page visit. The click handler later reads the Visible
            // flags set here, so they decide which actions can actually execute.
            if (!Page.IsPostBack)
            {
                // The trial notice shows only when the session flag exists and is true. A missing
                // flag counts as not trial.
                _tblTrial.Visible = (Session["DNNMUMS_IsTrial"] != null && (bool)Session["DNNMUMS_IsTrial"]);
                // Each calendar link opens DNN's popup calendar bound to its text box and is drawn
                // as the calendar image.
                _hypCalendar1.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txbDate);
                _hypCalendar1.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";

                _hypEffectiveDateCal.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txbEffectiveDate);
                _hypEffectiveDateCal.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";
                _hypExpireDateCal.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txbExpireDate);
                _hypExpireDateCal.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";


                //Permissions
                Permission per = new Permission();
                // Loads the permission set for this portal, which all the GetPermission checks
                // below query against the current user.
                Permission perms = per.LoadPermission(base.PortalId);

                // Each role-related action row is shown when the current user holds that specific
                // permission, or when the user is a superuser regardless of permissions.
                _trAction1.Visible = perms.GetPermission(Consts.Actions.BulkActionsRemoveUsersfromRole, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trAction2.Visible = perms.GetPermission(Consts.Actions.BulkActionsAddUserstoPortalandorRole, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trAction3.Visible = perms.GetPermission(Consts.Actions.BulkActionsAddUserstoRoleGroup, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trAction4.Visible = perms.GetPermission(Consts.Actions.BulkActionsMoveUserstoPortalwithRole, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trAction5.Visible = perms.GetPermission(Consts.Actions.BulkActionsUpdateRoleExpireDate, base.UserId, base.PortalId) || UserInfo.IsSuperUser;

                // When none of the five role actions is allowed, the role tree and its execute row
                // are hidden together.
                if (!_trAction1.Visible && !_trAction2.Visible && !_trAction3.Visible && !_trAction4.Visible && !_trAction5.Visible)
                {
                    _trExecute.Visible = false;
                    _treActionRoles.Visible = false;
                }

                // Same rule for the per-user actions: the permission for this portal, or superuser
                // status.
                _trActionAuth.Visible = perms.GetPermission(Consts.Actions.BulkActionsSetAuthorized, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trActionDelete.Visible = perms.GetPermission(Consts.Actions.BulkActionsDeleteUsers, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trActionDeleteHard.Visible = perms.GetPermission(Consts.Actions.BulkActionsHardDeleteUsers, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trActionRestore.Visible = perms.GetPermission(Consts.Actions.BulkActionsRestoreDeletedUsers, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trActionExport.Visible = perms.GetPermission(Consts.Actions.BulkActionsExportUsers, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trActionReset.Visible =
                    perms.GetPermission(Consts.Actions.BulkActionsResetPassword, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trActionForce.Visible =
                    perms.GetPermission(Consts.Actions.BulkActionsForcePasswordChange, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trActionSendInfo.Visible = perms.GetPermission(Consts.Actions.BulkActionsSendAccountInfo, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trActionSendEmail.Visible = perms.GetPermission(Consts.Actions.BulkActionsSendEmailMessage, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                _trActionLockedOut.Visible = perms.GetPermission(Consts.Actions.BulkActionsSetLockedOut, base.UserId, base.PortalId) || UserInfo.IsSuperUser;
                // The execute button is hidden only when all ten per-user action rows are hidden.
                // One visible row keeps it.
                if (!_trActionAuth.Visible && !_trActionDelete.Visible && !_trActionExport.Visible &&
                    !_trActionReset.Visible && !_trActionSendInfo.Visible && !_trActionSendEmail.Visible &&
                    !_trActionDeleteHard.Visible && !_trActionRestore.Visible && !_trActionForce.Visible && !_trActionLockedOut.Visible)
                {
                    _btnExecuteAction.Visible = false;
                }
                // Fills the email template lists first, then the export template list. Both end by
                // refreshing the update panel.
                BindTemplates();
                BindExportTemplates();

            }
        }


        #region Web Form Designer generated code
        /// <summary>
        /// Hooks up the load and click handlers before base initialisation, so they are attached
        /// before the Load event fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Attaches Page_Load to Load and the execute handler to the button's Click event.
        /// </summary>
        private void InitializeComponent()
        {
            Load += Page_Load;
            _btnExecuteAction.Click += _btnExecuteAction_Click;
        }
        #endregion



        /// <summary>
        /// Each branch requires both its radio button to be checked and its row to be visible, so a
        /// user without permission cannot trigger an action by posting the radio value. After the
        /// chosen branch the users list is refreshed and the portal cache is cleared, unless a
        /// branch returned early or redirected.
        /// </summary>
        protected void _btnExecuteAction_Click(object sender, EventArgs e)
        {
            _lblError.Visible = false;
            _lblResult.Visible = false;
            // A missing session value or a lone "|" means no users are checked, so an error is
            // shown and nothing runs.
            if (Session["DNNMUMS_CheckedUsers"] == null || Session["DNNMUMS_CheckedUsers"].ToString() == "|")
            {
                _lblError.Text = Localization.GetString("NoUsers", LocalResourceFile);
                _lblError.Visible = true;
                return;
            }
            // RemoveEmptyEntries drops the blanks around the separators: "|a|b|" becomes the two
            // entries a and b.
            string[] arrUsers = Session["DNNMUMS_CheckedUsers"].ToString().Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // In trial mode the list is cut to its first five entries. With eight checked users,
            // only the first five are processed.
            if (Session["DNNMUMS_IsTrial"] != null && (bool)Session["DNNMUMS_IsTrial"] && arrUsers.Length > 5)
            {
                Array.Resize(ref arrUsers, 5);
            }

            //Delete users
            if (_rbActionDelete.Checked && _trActionDelete.Visible)
            {

                // Soft delete: each selected user is passed to DNN's DeleteUser. The restore
                // branch below acts only on users whose IsDeleted flag is set.
                foreach (string user in arrUsers)
                {
                    if (!string.IsNullOrEmpty(user))
                    {
                        // Part 0 of a node ID is the user ID and part 1 is the portal ID. Every
                        // branch reads them this way, and user lookups use the user's own portal.
                        int usrId = Utils.GetIDFromNodeID(user, 0);
                        int pId = Utils.GetIDFromNodeID(user, 1);
                        UserInfo usr = _usrCtrl.GetUser(pId, usrId);
                        UserController.DeleteUser(ref usr, true, false);
                    }
                }
                _lblResult.Visible = true;
            }
            //hard delete
            else if (_rbActionDeleteHard.Checked && _trActionDeleteHard.Visible)
            {

                // Hard delete: each user is loaded and passed to DNN's RemoveUser.
                foreach (string user in arrUsers)
                {
                    if (!string.IsNullOrEmpty(user))
                    {
                        string path = Globals.ApplicationMapPath + "\\bin\\DotNetNuke.dll";
                        System.Reflection.Assembly DNNAssembly = System.Reflection.Assembly.LoadFrom(path);
                        int usrId = Utils.GetIDFromNodeID(user, 0);
                        int pId = Utils.GetIDFromNodeID(user, 1);
                        UserInfo usr = _usrCtrl.GetUser(pId, usrId);
                        UserController.RemoveUser(usr);
                    }
                }
                _lblResult.Visible = true;
            }
            //restore users
            else if (_rbActionRestore.Checked && _trActionRestore.Visible)
            {

                // Restore: clears IsDeleted, saves the user, re-adds the Registered Users role and
                // can send a notice.
                foreach (string user in arrUsers)
                {
                    if (!string.IsNullOrEmpty(user))
                    {
                        int usrId = Utils.GetIDFromNodeID(user, 0);
                        int portId = Utils.GetIDFromNodeID(user, 1);
                        UserInfo usr = _usrCtrl.GetUser(portId, usrId);
                        // Users who are not marked deleted are skipped entirely and get no email.
                        if (usr.IsDeleted)
                        {
                            usr.IsDeleted = false;

                            // Saves the cleared flag first, then grants Registered Users with null
                            // effective and expiry dates, so the role has no time limit.
                            UserController.UpdateUser(portId, usr);
                            RoleController rc = new RoleController();
                            // The role is found by its name in the user's portal. If that portal
                            // has no role with this name, the role step is skipped.
                            RoleInfo registeredRole = rc.GetRoleByName(portId, "Registered Users");
                            if (registeredRole != null)
                            {
                                rc.AddUserRole(portId, usr.UserID, registeredRole.RoleID, Null.NullDate,
                                               Null.NullDate);
                            }
                            if (_chkNotify.Checked)
                            {
                                // "D" sends DNN's built-in registration email. Any other value
                                // uses the template chosen in the drop-down.
                                if (_rblNotifyType.SelectedValue == "D")//Default Template
                                {
                                    Mail.SendMail(usr, MessageType.UserRegistrationPrivateNoApprovalRequired, PortalSettings);
                                }
                                else
                                {
                                    // "-1" is the no-template entry. With it selected and a custom
                                    // notice requested, no mail is sent.
                                    if (_ddlRestoreEmailTemp.SelectedValue != "-1")
                                    {
                                        // The template is loaded for the current PortalId, while
                                        // its placeholders are filled from the user and the user's
                                        // own portal.
                                        EmailTemplate template = EmailTemplate.LoadTemplate(_ddlRestoreEmailTemp.SelectedValue, PortalId, EmailTemplate.TemplateType.ImportEmail);
                                        string subject = EmailTemplate.ProcessTemplate(usr, portId, template._emailSubject);
                                        string body = EmailTemplate.ProcessTemplate(usr, portId, template._emailContent);
                                        // The SMTP settings are read from host settings by key.
                                        // Dictionary indexers throw KeyNotFoundException if a key
                                        // is absent.
                                        Dictionary<string, string> mailsettings = HostController.Instance.GetSettingsDictionary();
                                        if (mailsettings != null)
                                        {
                                            // The processed body is HTML-decoded and sent as HTML
                                            // from the portal's email address to the user.
                                            Mail.SendMail(PortalSettings.Email, usr.Email, string.Empty, subject, Server.HtmlDecode(body), string.Empty, MailFormat.Html.ToString(), Convert.ToString(mailsettings["SMTPServer"]), Convert.ToString(mailsettings["SMTPAuthentication"]), Convert.ToString(mailsettings["SMTPUsername"]), Convert.ToString(mailsettings["SMTPPassword"]));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                _lblResult.Visible = true;
            }
            //Set Authorized
            else if (_rbActionAuth.Checked && _trActionAuth.Visible)
            {

                // Sets the membership Approved flag for every selected user to the checkbox value,
                // so an unchecked box unapproves them all.
                foreach (string user in arrUsers)
                {
                    if (!string.IsNullOrEmpty(user))
                    {
                        int usrId = Utils.GetIDFromNodeID(user, 0);
                        int portId = Utils.GetIDFromNodeID(user, 1);
                        UserInfo usr = _usrCtrl.GetUser(portId, usrId);
                        usr.Membership.Approved = _chkAuth.Checked;
                        UserController.UpdateUser(portId, usr);
                    }
                }
                _lblResult.Visible = true;
            }
            //Reset Pwd
            else if (_rbActionReset.Checked && _trActionReset.Visible)
            {

                // Stores a new password reset token for every selected user, whether or not a
                // notice is sent.
                foreach (string user in arrUsers)
                {
                    if (!string.IsNullOrEmpty(user))
                    {
                        int usrId = Utils.GetIDFromNodeID(user, 0);
                        int portId = Utils.GetIDFromNodeID(user, 1);
                        UserInfo usr = _usrCtrl.GetUser(portId, usrId);
                        UserController.ResetPasswordToken(usr, 10);
                        if (_chkResetNotify.Checked)
                        {
                            if (_rblResetPwdNotifyType.SelectedValue == "D")//Default Template
                            {
                                // Failures of the default reminder mail are caught and ignored, so
                                // one bad address does not stop the loop for the remaining users.
                                try
                                {
                                    Mail.SendMail(usr, MessageType.PasswordReminder, PortalSettings);
                                }
                                catch (Exception)
                                {

                                }
                            }
                            else
                            {
                                // A custom reset notice is sent only when a real template, not the
                                // "-1" entry, is selected.
                                if (_ddlResetPwdNotifyTemplate.SelectedValue != "-1")
                                {
                                    EmailTemplate template = EmailTemplate.LoadTemplate(_ddlResetPwdNotifyTemplate.SelectedValue, PortalId, EmailTemplate.TemplateType.PasswordReset);
                                    string subject = EmailTemplate.ProcessTemplate(usr, portId, template._emailSubject);
                                    string body = EmailTemplate.ProcessTemplate(usr, portId, template._emailContent);
                                    Dictionary<string, string> mailsettings = HostController.Instance.GetSettingsDictionary();
                                    if (mailsettings != null)
                                    {
                                        Mail.SendMail(PortalSettings.Email, usr.Email, string.Empty, subject, Server.HtmlDecode(body), string.Empty, MailFormat.Html.ToString(), Convert.ToString(mailsettings["SMTPServer"]), Convert.ToString(mailsettings["SMTPAuthentication"]), Convert.ToString(mailsettings["SMTPUsername"]), Convert.ToString(mailsettings["SMTPPassword"]));
                                    }

                                }
                            }
                        }
                    }
                }
                _lblResult.Visible = true;
            }
            //Force Change Pwd
            else if (_rbActionForce.Checked && _trActionForce.Visible)
            {

                // Marks every selected user's membership as needing a password change at next
                // login and saves the user.
                foreach (string user in arrUsers)
                {
                    if (!string.IsNullOrEmpty(user))
                    {
                        int usrId = Utils.GetIDFromNodeID(user, 0);
                        int portId = Utils.GetIDFromNodeID(user, 1);
                        UserInfo usr = _usrCtrl.GetUser(portId, usrId);
                        usr.Membership.UpdatePassword = true;
                        UserController.UpdateUser(portId, usr);
                        // There is no default-template choice here. A notice goes out only when
                        // the checkbox is ticked and a template other than "-1" is chosen.
                        if (_chkForceNotify.Checked && _ddlForceNotifyTemplate.SelectedValue != "-1")
                        {

                            EmailTemplate template = EmailTemplate.LoadTemplate(_ddlForceNotifyTemplate.SelectedValue, PortalId, EmailTemplate.TemplateType.PasswordReset);
                            string subject = EmailTemplate.ProcessTemplate(usr, portId, template._emailSubject);
                            string body = EmailTemplate.ProcessTemplate(usr, portId, template._emailContent);
                            Dictionary<string, string> mailsettings = HostController.Instance.GetSettingsDictionary();
                            if (mailsettings != null)
                            {

                                Mail.SendMail(PortalSettings.Email, usr.Email, string.Empty, subject,
                                                    Server.HtmlDecode(body), string.Empty, MailFormat.Html.ToString(),
                                                    Convert.ToString(mailsettings["SMTPServer"]),
                                                    Convert.ToString(mailsettings["SMTPAuthentication"]),
                                                    Convert.ToString(mailsettings["SMTPUsername"]),
                                                    Convert.ToString(mailsettings["SMTPPassword"]));
                            }
                        }
                    }
                }
                _lblResult.Visible = true;
            }
            //Export
            else if (_rbActionExport.Checked && _trActionExport.Visible)
            {
                // exportUsers ends with Response.Redirect(..., true), which ends the response. In
                // practice the result label, the list refresh and the cache clear below are not
                // reached for exports.
                exportUsers(arrUsers);
                _lblResult.Visible = true;
            }

            //Send Account Info or Email
            else if ((_rbActionSendInfo.Checked && _trActionSendInfo.Visible) || (_rbActionSendEmail.Checked && _trActionSendEmail.Visible))
            {

                // One loop serves both mail actions. Each user gets a subject and body processed
                // from the chosen template type.
                foreach (string user in arrUsers)
                {
                    if (!string.IsNullOrEmpty(user))
                    {
                        int usrId = Utils.GetIDFromNodeID(user, 0);
                        int portId = Utils.GetIDFromNodeID(user, 1);
                        UserInfo usr = _usrCtrl.GetUser(portId, usrId);
                        string subject;
                        string body;
                        // Account-info takes priority when both mail radios would qualify, and
                        // uses the SendAccountInfo template folder.
                        if (_rbActionSendInfo.Checked && _trActionSendInfo.Visible)
                        {
                            // Index 0 is the placeholder entry. The handler returns on the first
                            // user, so no mail is sent and the refresh and cache clear at the end
                            // are skipped.
                            if (_ddlAccountInfoTemplates.SelectedIndex == 0)
                            {
                                _lblError.Text = Localization.GetString("NoTemplateSelected", LocalResourceFile);
                                _lblError.Visible = true;
                                return;
                            }
                            EmailTemplate template = EmailTemplate.LoadTemplate(_ddlAccountInfoTemplates.SelectedValue, PortalId, EmailTemplate.TemplateType.SendAccountInfo);
                            subject = EmailTemplate.ProcessTemplate(usr, portId, template._emailSubject);
                            body = EmailTemplate.ProcessTemplate(usr, portId, template._emailContent);
                        }
                        else
                        {
                            if (_ddlEmailTemplates.SelectedIndex == 0)
                            {
                                _lblError.Text = Localization.GetString("NoTemplateSelected", LocalResourceFile);
                                _lblError.Visible = true;
                                return;
                            }
                            // Plain email uses the SendEmail template type and the separate email
                            // template drop-down.
                            EmailTemplate template = EmailTemplate.LoadTemplate(_ddlEmailTemplates.SelectedValue, PortalId, EmailTemplate.TemplateType.SendEmail);
                            subject = EmailTemplate.ProcessTemplate(usr, portId, template._emailSubject);
                            body = EmailTemplate.ProcessTemplate(usr, portId, template._emailContent);
                        }
                        Dictionary<string, string> mailsettings = HostController.Instance.GetSettingsDictionary();

                        // This path takes SMTP settings from the Host properties and sends HTML
                        // from the portal email address.
                        Mail.SendMail(PortalSettings.Email, usr.Email, string.Empty, subject,
                                            Server.HtmlDecode(body), string.Empty, MailFormat.Html.ToString(),
                                            Host.SMTPServer,
                                            Host.SMTPAuthentication,
                                            Host.SMTPUsername,
                                            Host.SMTPPassword);
                    }
                }
                _lblResult.Visible = true;
            }

            //Locked Out
            else if (_rbActionLockedOut.Checked && _trActionLockedOut.Visible)
            {

                // The checkbox sets direction for all selected users: unchecked unlocks through
                // DNN, checked locks through the module's data provider by username.
                foreach (string user in arrUsers)
                {
                    if (!string.IsNullOrEmpty(user))
                    {
                        int usrId = Utils.GetIDFromNodeID(user, 0);
                        int portId = Utils.GetIDFromNodeID(user, 1);
                        UserInfo usr = _usrCtrl.GetUser(portId, usrId);
                        if (!_chkLockedOut.Checked)
                        {
                            UserController.UnLockUser(usr);
                        }
                        else
                        {
                            DataProvider.Instance().ZalneLix_UMS_User_LockUnlock(usr.Username, true);
                        }
                    }
                }
                _lblResult.Visible = true;
            }
            else
            {
                // Reached when no radio button is checked, or the checked action's row is hidden
                // for this user.
                _lblError.Text = Localization.GetString("NoActionSelected", LocalResourceFile);
                _lblError.Visible = true;
            }



            // The users grid is looked up two levels up by the ID ctlUsers. If it is not found or
            // is another type, the refresh is skipped.
            UMS_Users control = Parent.Parent.FindControl("ctlUsers") as UMS_Users;
            if (control != null)
            {
                control.Refresh();
            }
            // Clears DNN's cached portal data so the changed users are read fresh.
            DataCache.ClearPortalCache(PortalId, false);
        }

        /// <summary>
        /// Builds the export request and its records, hands the job to the shared task, and
        /// redirects to the tasks tab. It never returns normally.
        /// </summary>
        private void exportUsers(IEnumerable<string> arrUsers)
        {
            // Keeps only the user ID part of each node and wraps every ID in pipes: users 12 and
            // 15 give "|12|15|". The portal part is dropped.
            string strUsers = "|";
            foreach (string user in arrUsers)
            {
                if (!string.IsNullOrEmpty(user))
                {
                    strUsers += Utils.GetIDFromNodeID(user, 0) + "|";
                }
            }

            // The portal comes from the session, not from the node IDs. A missing session value
            // makes ToString throw, and a non-numeric one makes int.Parse throw.
            int portalId = int.Parse(Session["DNNMUMS_CurrentPortalID"].ToString());
            ExportDataInfo exportInfo = new ExportDataInfo
                                         {
                                             PortalID = portalId,
                                             DirExport = MapPath(".") + "\\Export\\"
                                         };


            PortalController pc = new PortalController();
            exportInfo.PortalName = pc.GetPortal(portalId).PortalName;
            // The selected export type's value must be an integer. It is cast directly to
            // ImportExportFormat without a range check.
            exportInfo.ImpExpFormat = (ImportExportFormat)(int.Parse((_rblActionExportType.SelectedValue)));

            // A new GUID for each export keeps every run's output distinct.
            exportInfo.FileGuid = Guid.NewGuid();
            exportInfo.UsersIDs = strUsers;

            

            exportInfo.TemplateName = _ddlExportTemplates.SelectedValue; 
            exportInfo.PackageDisabled = _chkPackageDisabled.Checked;
            // Convert.ToInt32 throws FormatException for empty or non-numeric text, so the package
            // size box must hold a number even when packaging is disabled.
            exportInfo.PackageSize = Convert.ToInt32(_txtPackageSize.Text);

            // Saves the export settings first. The new record's ID links both the export request
            // and the task record.
            ZalneLix_UMS_ExportsController ec = new ZalneLix_UMS_ExportsController();
            ZalneLix_UMS_ExportsInfo einfo = new ZalneLix_UMS_ExportsInfo();
            einfo.DataFormat = _rblActionExportType.SelectedValue;
            einfo.ExportTemplate = _ddlExportTemplates.SelectedValue;
            einfo.PackageDisabled = _chkPackageDisabled.Checked;
            einfo.PackageSize = Convert.ToInt32(_txtPackageSize.Text);
            einfo.ZipFile = false;
            int exportId = ec.Add(einfo);
            exportInfo.ExportId = exportId;
            // Records the task as type "E", status "P", started now with no end time and no
            // import, tagged with the requester's user ID and IP.
            ZalneLix_UMS_TasksController tc = new ZalneLix_UMS_TasksController();
            ZalneLix_UMS_TasksInfo tinfo = new ZalneLix_UMS_TasksInfo();
            tinfo.CreatedBy = UserController.Instance.GetCurrentUserInfo().UserID;
            tinfo.TaskCreatedDate = DateTime.Now;
            tinfo.StartTime = DateTime.Now;
            tinfo.EndTime = Null.NullDate;
            tinfo.TaskType = "E";
            tinfo.UserIP = Request.UserHostAddress;
            tinfo.PortalId = exportInfo.PortalID;
            tinfo.TaskStatus = "P";
            tinfo.ImportId = Null.NullInteger;
            tinfo.ExportId = exportId;
            // The ID returned by Add is stored back on the task before it is cached.
            tinfo.TaskId = tc.Add(tinfo);
            // The task record is placed in the application Cache under a fixed key, so a later
            // export replaces it for every user.
            Cache["ExportTaskInfo"] = tinfo;
            // The task is started only after both records exist, so the export carries its
            // ExportId.
            _task.RunTask(exportInfo);
            // Setting SelectedTab before the redirect makes the reloaded page open on the tasks
            // tab. The true argument ends the current response.
            Session["SelectedTab"] = "tabTasks";
            Response.Redirect(Page.Request.Url.ToString(), true);
           
        }

        /// <summary>
        /// Builds a writable, non-unique, non-incrementing string column whose caption equals its
        /// name.
        /// </summary>
        private static DataColumn addColumn(string columnName)
        {
            return new DataColumn
            {
                DataType = Type.GetType("System.String"),
                ColumnName = columnName,
                AutoIncrement = false,
                Caption = columnName,
                ReadOnly = false,
                Unique = false
            };
        }



        /// <summary>
        /// Fills five template drop-downs from their template folders for this portal. The
        /// force-change and reset lists both read the PasswordReset folder.
        /// </summary>
        public void BindTemplates()
        {
            Utils.BindEmailTemplates(Consts._path_Templates_Email, PortalId, _ddlEmailTemplates);
            Utils.BindEmailTemplates(Consts._path_Templates_AccountInfo, PortalId, _ddlAccountInfoTemplates);
            Utils.BindEmailTemplates(Consts._path_Templates_ImportEmail, PortalId, _ddlRestoreEmailTemp);
            Utils.BindEmailTemplates(Consts._path_Templates_PasswordReset, PortalId, _ddlResetPwdNotifyTemplate);
            Utils.BindEmailTemplates(Consts._path_Templates_PasswordReset, PortalId, _ddlForceNotifyTemplate);
            // Refreshes the update panel so the rebound lists reach the browser on partial
            // postbacks.
            _upActions.Update();
        }

        /// <summary>
        /// Lists export templates from the .ept files in the export template folder, creating the
        /// folder first if it is missing.
        /// </summary>
        public void BindExportTemplates()
        {
            string path = System.Web.HttpContext.Current.Server.MapPath(Consts._path_Templates_Export);
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            string[] templateFiles = System.IO.Directory.GetFiles(path, "*.ept");

            _ddlExportTemplates.Items.Clear();
            // The first entry is the localized default with an empty value, which becomes
            // TemplateName when no file template is chosen.
            _ddlExportTemplates.Items.Add(new ListItem(Localization.GetString("DefaultTemplate",LocalResourceFile),""));
            foreach (string i in templateFiles)
            {
                // Each file's name without extension is both the text and the value, so
                // "Members.ept" becomes the entry Members.
                _ddlExportTemplates.Items.Add(new ListItem(System.IO.Path.GetFileNameWithoutExtension(i), System.IO.Path.GetFileNameWithoutExtension(i)));
            }
            _upActions.Update();
        }

        private static void hardDeleteDNN(UserInfo user)
        {

        }

    }
}
