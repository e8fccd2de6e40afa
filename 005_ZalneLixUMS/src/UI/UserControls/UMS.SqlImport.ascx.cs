/*
 * Drives a four-step wizard that imports portal users from a SQL Server query or an LDAP
 * directory. Step 1 collects the connection details. Step 2 reads the source's column or attribute
 * names and fills the mapping dropdowns. Later steps check the mappings and the duplicate-suffix
 * option. The finished mapping is encoded as a comma-separated index string, which mapping
 * templates save and reload. An import can run at once through a task cached application-wide, or
 * it can be stored as a scheduled item with its settings saved as name/value pairs. The schema
 * table passes through Session only while the profile-property list binds, and the LDAP password
 * passes through a MachineKey-protected hidden field between postbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.Skins;
using System.Security.Cryptography;
using DotNetNuke.Security.Profile;
using System.IO;
using System.Web.Security;
using System.Web;
using System.Collections;
using System.Xml;
using System.Net.Sockets;
using System.Net.Mail;
using System.DirectoryServices;

using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;

using ZalneLix.UMS.BLL;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.Tools.ImportExport;
using ZalneLix.UMS.AdvancedScheduler;
using ZalneLix.ExtSrcMembershipImportLogic;
using Microsoft.ApplicationBlocks.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DotNetNuke.Entities.Profile;

using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using System.Data.OleDb;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;

using DotNetNuke.UI.UserControls;

namespace ZalneLix.UMS.UI.UserControls
{
    /// <summary>
    /// Wizard user control for importing users from a database or an LDAP directory. Fields hold
    /// page controls, the shared import task, the import logic rebuilt on every load, and a portal
    /// settings table that is refreshed on every load.
    /// </summary>
    public abstract class UMS_SqlImport : PortalModuleBase
    {
        #region  Controls into page

        #region SQL Import

        protected TextBox txtConnectionString;
        protected TextBox txtSql;
        protected LabelControl lblMembershipImport;
        protected LabelControl lblUserDataSQL;
        protected Label lblSchemaError;
        protected Label lblImportError;
        protected Panel pnlImprotReport;
        protected LinkButton lnkReturn;

        protected TextBox tbPassSuffix;

        protected RadioButton rbDatabase;
        protected RadioButton rbLDAP;
        protected TextBox tbDomain;
        protected RequiredFieldValidator rfvDomain;
        protected Label lblLDAPError;

        protected TextBox tbDomainUser;
        protected TextBox tbDomainUserPass;

        #endregion

        #region SQL Import Wizard

        protected Panel _pnlMain;

        #endregion

        protected System.Web.UI.WebControls.Label lblProgress;

        protected System.Web.UI.WebControls.CheckBox cbSendNotif;
        protected System.Web.UI.WebControls.CheckBox cbRandomPassword;
        protected System.Web.UI.WebControls.CheckBoxList cblAdditionalRoles;

        //Templates
        protected ZalneLix.ExtSrcMembershipImport.ManageTemplatesESMDI ManageTemplates1;

        
        protected System.Web.UI.WebControls.TextBox txtSuffix;
        protected System.Web.UI.WebControls.RadioButton rbImportWithSuffix;

        protected System.Web.UI.WebControls.CheckBox cbAuthorizedOnOff;

        #endregion

        #region Wizard controls
        protected DataList _dlMapProperties;

        protected DropDownList _ddlMapUserName;
        protected DropDownList _ddlMapEmail;
        protected DropDownList _ddlMapDisplayName;
        protected DropDownList _ddlMapPassword;

        #region Buttons

        protected LinkButton _lnkSqlImport;

        #endregion

        #region Wizard Tables

        protected HtmlTable _tblSqlImport;
        protected HtmlTableRow _trSqlStep1;
        protected HtmlTableRow _trSqlStep2;
        protected HtmlTableRow _trSqlStep3;
        protected HtmlTableRow _trSqlStep4;
        protected ImageButton _imbSqlPrev;
        protected ImageButton _imbSqlNext;

        protected CustomValidator _valMappingFields;
        #endregion

        #region Template Controls
        protected DropDownList _ddlSqlMappingSchema;
        protected LinkButton _lnkSqlLoadSchema;
        protected TextBox _txbSqlMappingSchema;
        protected LinkButton _lnkSqlSaveSchema;
        #endregion

        protected HtmlTable _tblSqlConnection;
        protected HtmlTable _tblLDAPConnection;

        protected HiddenField _hfLDAPParss;

        #endregion

        #region Add import to schedule
        protected TextBox _txtImportEmail;
        protected LabelControl lblAddImportToScheduleError;
        protected LinkButton _cmdAddImportToSchedule;
        #endregion

        protected UMS_ASEdit ctlASEdit;

        #region local vars
        /// <summary>
        /// Taken from the application cache in Page_Load so every request uses the same task
        /// instance.
        /// </summary>
        private ImportUsersTask _task = null;
        /// <summary>
        /// Rebuilt on every load with this control's mapped folder, then handed to the template
        /// manager.
        /// </summary>
        private ImportLogic logic = null;
        /// <summary>
        /// Copy of the portal settings with the address-field "Y"/"N" flags added by
        /// GetRequiredProfileFields.
        /// </summary>
        private Hashtable _settings;
        #endregion

        #region Form methods
        #region Init
        /// <summary>
        /// Wires control events before the base initialisation runs, then subscribes to the
        /// template manager's selection change.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.InitializeComponent();

            base.OnInit(e);

            ManageTemplates1.OnItemSelectChange += new ZalneLix.ExtSrcMembershipImport.ManageTemplatesESMDI.OnItemSelectChangeHandler(this.manageTemplates1_OnItemSelectChange);
        }


        private void InitializeComponent()
        {
            this.rbDatabase.CheckedChanged += new EventHandler(this.rbDatabase_CheckedChanged);
            this.rbLDAP.CheckedChanged += new EventHandler(this.rbLDAP_CheckedChanged);
            this.lnkReturn.Click += new EventHandler(this.lnkReturn_Click);
            this.Load += new EventHandler(this.Page_Load);

            this._dlMapProperties.ItemDataBound += new DataListItemEventHandler(_dlMapProperties_ItemDataBound);

            this._lnkSqlImport.Click += new EventHandler(_lnkSqlImport_Click);

            this._imbSqlPrev.Click += new ImageClickEventHandler(_imbSqlPrev_Click);
            this._imbSqlNext.Click += new ImageClickEventHandler(_imbSqlNext_Click);

            this._lnkSqlLoadSchema.Click += new EventHandler(_lnkSqlLoadSchema_Click);
            this._lnkSqlSaveSchema.Click += new EventHandler(_lnkSqlSaveSchema_Click);

            _cmdAddImportToSchedule.Click += new EventHandler(cmdAddImportToSchedule_Click);
            
        }

        /// <summary>
        /// Runs on every request. It rebuilds the settings, gets or creates the cached import task,
        /// binds roles on first load only, and creates a fresh ImportLogic.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                // RegisterPostBackControl makes the import link cause a full postback rather than
                // an asynchronous one, so its Response.Redirect can run as a normal navigation.
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
                ScriptManager.GetCurrent(Page).RegisterPostBackControl(_lnkSqlImport);
            }
            

            // The table is cleared rather than appended to, so keys loaded on an earlier request
            // never clash with Hashtable.Add below.
            if (_settings == null)
            {
                _settings = new Hashtable();
            }
            else
            {
                _settings.Clear();
            }

            foreach (KeyValuePair<string, string> setting in PortalController.GetPortalSettingsDictionary(PortalId))
            {
                _settings.Add(setting.Key, setting.Value);
            }

            // The Cache is application-wide, so one ImportUsersTask is shared by all users and
            // portals until it is evicted. It keeps the HttpContext of the request that created
            // it.
            this._task = this.Cache["ImportUsersTask"] as ImportUsersTask;
            if (this._task == null)
            {
                this._task = new ImportUsersTask();
                this._task._context = HttpContext.Current;
                this.Cache["ImportUsersTask"] = this._task;
            }

            // Roles bind only on the first load so that checkbox selections survive postbacks
            // through view state.
            if (!IsPostBack)
            {
                this.pnlImprotReport.Visible = false;

                getAdditionalRoles();
            }

            // Runs after the portal settings are copied so its address flags override any keys
            // with the same name.
            GetRequiredProfileFields();

            lblImportError.Visible = false;
            lblSchemaError.Visible = false;


            this.logic = new ZalneLix.ExtSrcMembershipImportLogic.ImportLogic(this.Server.MapPath(ControlPath));
            ManageTemplates1.Logic = logic;
        }

        

        protected string ConfirmText
        {
            get
            {
                return Localization.GetString("ActionConfirm.Text", LocalResourceFile);
            }
        }

        protected string FillRequredFieldsText
        {
            get
            {
                return Localization.GetString("FillRequiredFields.Text", LocalResourceFile);
            }
        }

        protected string ProcessingText
        {
            get
            {
                return Localization.GetString("Processing.Text", LocalResourceFile);
            }
        }

        /// <summary>
        /// Every call returns MSSQLServer, so getTableSchema always opens a SQL Server connection.
        /// </summary>
        protected ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.DatabaseSource actualDatabaseSource
        {
            get
            {


                return ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.DatabaseSource.MSSQLServer;
            }
        }

        private void lnkReturn_Click(object sender, EventArgs e)
        {
            this.pnlImprotReport.Visible = false;
        }

        /// <summary>
        /// Shows the SQL connection table when this button becomes checked, and the LDAP table
        /// otherwise. rbLDAP_CheckedChanged mirrors this logic.
        /// </summary>
        private void rbDatabase_CheckedChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                this._tblSqlConnection.Visible = true;
                this._tblLDAPConnection.Visible = false;
                lblLDAPError.Visible = false;
            }
            else
            {
                this._tblSqlConnection.Visible = false;
                this._tblLDAPConnection.Visible = true;

            }
        }
        private void rbLDAP_CheckedChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                this._tblSqlConnection.Visible = false;
                this._tblLDAPConnection.Visible = true;
                lblLDAPError.Visible = false;
            }
            else
            {
                this._tblSqlConnection.Visible = true;
                this._tblLDAPConnection.Visible = false;
            }
        }

        #region bind dropdown lists
        /// <summary>
        /// Binds the schema table's ColumnName values as both text and value, since no value field
        /// is set. Then it inserts a "-1" placeholder at index 0. That placeholder shifts every
        /// real column one index up, and getMapSchema and selectMappingDropdown both rely on this
        /// shift.
        /// </summary>
        private static void setDataForList(ListControl ddl, DataTable data)
        {
            ddl.DataSource = data.DefaultView;
            ddl.DataTextField = "ColumnName";
            ddl.DataBind();

            ddl.Items.Insert(0, new ListItem("<" + Localization.GetString("Not_Specified", Localization.SharedResourceFile) + ">", "-1"));
        }

        #endregion

        /// <summary>
        /// When a template is picked in the template manager, it loads the template and then pushes
        /// its values into the form, in that order.
        /// </summary>
        private void manageTemplates1_OnItemSelectChange(object sender, EventArgs e)
        {
            ManageTemplates1.LoadTemplate();
            ManageTemplates1.SetFormValues();
        }
        #region Additional roles methods
        /// <summary>
        /// Binds every portal role, using RoleName as the text and RoleID as the value.
        /// </summary>
        private void getAdditionalRoles()
        {

            DotNetNuke.Security.Roles.RoleController objRoleController = new DotNetNuke.Security.Roles.RoleController();

            IList<DotNetNuke.Security.Roles.RoleInfo> colRoles = objRoleController.GetRoles(PortalId);

            this.cblAdditionalRoles.DataTextField = "RoleName";
            this.cblAdditionalRoles.DataValueField = "RoleID";
            this.cblAdditionalRoles.DataSource = colRoles;
            this.cblAdditionalRoles.DataBind();
        }

        /// <summary>
        /// Builds role XML from the checked roles. For roles 3 and 7 it returns
        /// "&lt;ROLES&gt;&lt;ROLE ROLEID="3" /&gt;&lt;ROLE ROLEID="7" /&gt;&lt;/ROLES&gt;". With
        /// nothing checked it returns an empty string instead of an empty element.
        /// </summary>
        protected string ReturnSelectedRoles
        {
            get
            {
                StringBuilder output = new StringBuilder();

                output.Append("<ROLES>");

                foreach (ListItem item in this.cblAdditionalRoles.Items)
                {
                    if (item.Selected)
                    {
                        output.Append(@"<ROLE ROLEID=""" + item.Value + @""" />");
                    }
                }

                output.Append("</ROLES>");

                if (output.ToString() == "<ROLES></ROLES>")
                    return "";
                else
                    return output.ToString();
            }
        }
        #endregion

        #region Custom Profile Properties for Validate Emtpy Fields
        /// <summary>
        /// Resets the eight address flags to "N", then sets a flag to "Y" for each matching portal
        /// profile property marked Required. Matching ignores case, so a required "postalcode"
        /// property sets addresspostal to "Y".
        /// </summary>
        private void GetRequiredProfileFields()
        {

            _settings["addressstreet"] = "N";
            _settings["addresscity"] = "N";
            _settings["addresscountry"] = "N";
            _settings["addressregion"] = "N";
            _settings["addresspostal"] = "N";
            _settings["addresstelephone"] = "N";
            _settings["addresscell"] = "N";
            _settings["addressfax"] = "N";

            // If the call returns null, all eight flags stay "N".
            ProfilePropertyDefinitionCollection profProperties = ProfileController.GetPropertyDefinitionsByPortal(this.PortalId, false, false);
            if (profProperties != null)
            {
                foreach (ProfilePropertyDefinition p in profProperties)
                {
                    if (p.PropertyName.ToLower().Equals("Street".ToLower()))
                    {
                        if (p.Required)
                            _settings["addressstreet"] = "Y";


                    }
                    else

                        if (p.PropertyName.ToLower().Equals("City".ToLower()))
                    {
                        if (p.Required)
                            _settings["addresscity"] = "Y";


                    }    
                    
                    else

                        if (p.PropertyName.ToLower().Equals("Country".ToLower()))
                    {
                        if (p.Required)
                            _settings["addresscountry"] = "Y";


                    }
                    else

                        if (p.PropertyName.ToLower().Equals("Region".ToLower()))
                    {
                        if (p.Required)
                            _settings["addressregion"] = "Y";


                    }
                    else

                        if (p.PropertyName.ToLower().Equals("PostalCode".ToLower()))
                    {
                        if (p.Required)
                            _settings["addresspostal"] = "Y";


                    }
                    else

                        if (p.PropertyName.ToLower().Equals("Telephone".ToLower()))
                    {
                        if (p.Required)
                            _settings["addresstelephone"] = "Y";


                    }
                    else

                        if (p.PropertyName.ToLower().Equals("Cell".ToLower()))
                    {
                        if (p.Required)
                            _settings["addresscell"] = "Y";


                    }
                    else

                        if (p.PropertyName.ToLower().Equals("Fax".ToLower()))
                    {
                        if (p.Required)
                            _settings["addressfax"] = "Y";


                    }
                }
            }
        }
        #endregion
        #endregion
        #endregion

        #region Wizard Methods

        #region Wizard events
        /// <summary>
        /// Fills each profile-property row's "_ddlMapField" dropdown with the same choices as the
        /// four core dropdowns. In database mode these are the SQL columns; in LDAP mode they are
        /// the AD attribute names.
        /// </summary>
        protected void _dlMapProperties_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            DropDownList itemDdl = e.Item.FindControl("_ddlMapField") as DropDownList;
            if (itemDdl == null)
                return;

            if (!rbLDAP.Checked)
            {
                // The schema is in Session only while getTableSchema's DataBind runs. Binding at
                // other times leaves the database-mode row dropdowns empty.
                if (Session["USMSchemaDT"] != null)
                {
                    DataTable dt = Session["USMSchemaDT"] as DataTable;

                    setDataForList(itemDdl, dt);
                }
            }

            if (rbLDAP.Checked)
            {
                bindADPropToDropdown(itemDdl, ADProperties.GetPropertiesList());
            }
            string propertyName = _dlMapProperties.DataKeys[e.Item.ItemIndex].ToString();
        }
        
        /// <summary>
        /// Starts an immediate import. It fills an ImportDataInfo for the running task and an
        /// ImportsInfo record for the database side by side, stores both the import and a task
        /// record, starts the cached task, and redirects to the tasks tab.
        /// </summary>
        protected void _lnkSqlImport_Click(object sender, EventArgs e)
        {

            ZalneLix_UMS_ImportsController controller = new ZalneLix_UMS_ImportsController();
            ZalneLix_UMS_ImportsInfo imports = new ZalneLix_UMS_ImportsInfo();


            ImportDataInfo impdata = new ImportDataInfo();

            impdata.UserLayerData.PortalEmail = PortalSettings.Email;


            impdata.UserLayerData.ImportExistsAsNew = rbImportWithSuffix.Checked;
            impdata.UserLayerData.ImportExistsUpdateUserData = false;
            impdata.UserLayerData.ImportExistsUpdate_PasswordUpdate = false;


            // Duplicates are recorded as "I" when they are imported as new users with a suffix,
            // and "E" otherwise.
            imports.HandlingDuplicates = rbImportWithSuffix.Checked ? "I" : "E";
            imports.ImportExistsUpdateUserData = impdata.UserLayerData.ImportExistsUpdateUserData;
            imports.ImportExistsUpdate_PasswordUpdate = impdata.UserLayerData.ImportExistsUpdate_PasswordUpdate;



            impdata.UserLayerData.SuffixForAddingExists = txtSuffix.Text;

            imports.ImportWithSuffix = txtSuffix.Text;

            impdata.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.None;

            imports.GeneratePasswords = false;
            //FILL PASSWORDS:
            if (cbRandomPassword.Checked)
            {
                imports.GeneratePasswords = true;
                impdata.UserLayerData.AutogeneratePassword = AutogeneratePasswordType.GenerateAll;
                imports.GeneratePasswordsType = Convert.ToInt32(impdata.UserLayerData.AutogeneratePassword);
            }


            // Stops with an error when suffix mode is on but the suffix is blank or only
            // whitespace. Nothing has been saved at this point.
            if (impdata.UserLayerData.ImportExistsAsNew && impdata.UserLayerData.SuffixForAddingExists.Trim().Length == 0)
            {
                this.lblImportError.Text = Localization.GetString("EmptySuffixError", LocalResourceFile);
                this.lblImportError.Visible = true;
                return;
            }

            //FILL DATA
            impdata.FileData.FileName = "none";

            impdata.FileData.DirExport = MapPath("~/desktopmodules/zalnelix.ums") + @"\Export\";
            impdata.FileData.DirExportExceptions = impdata.FileData.DirExport + @"Exceptions\";

            imports.FileName = "none";

            impdata.UserLayerData.ExpirtyDate = System.DBNull.Value;

            impdata.UserLayerData.Authorized = cbAuthorizedOnOff.Checked;
            impdata.UserLayerData.SendNotification = cbSendNotif.Checked;

            imports.Authorized = cbAuthorizedOnOff.Checked;
            imports.SendNotification = cbSendNotif.Checked;


            impdata.UserLayerData.PortalID = PortalId;
            impdata.UserLayerData.PortalName = PortalSettings.PortalName;

            imports.PortalId = PortalId;

            // Both the import and its user roles are included by default. Checked additional roles
            // add the AdditionalRoles flag below.
            impdata.UserLayerData.TypeOfImport = ImportType.Users | ImportType.UserRoles;
            imports.ImportMode = Convert.ToInt32(impdata.UserLayerData.TypeOfImport);

            impdata.UserLayerData.ImportControlled = true;
            imports.ImportControlled = impdata.UserLayerData.ImportControlled;


            impdata.UserLayerData.AdditionalRolesXML = System.DBNull.Value;

            bool addRoles = false;
            for (int j = 0; j < this.cblAdditionalRoles.Items.Count; j++)
            {
                if (this.cblAdditionalRoles.Items[j].Selected)
                {
                    addRoles = true;
                    break;
                }
            }
            if (addRoles)
            {
                // The role XML is built only when at least one role is checked. Otherwise it stays
                // DBNull.
                impdata.UserLayerData.AdditionalRolesXML = ToolsXML.BuildXmlValuesListSelected("ROLES", "ROLE", "RoleID", cblAdditionalRoles.Items);
                impdata.UserLayerData.TypeOfImport = impdata.UserLayerData.TypeOfImport | ImportType.Users | ImportType.AdditionalRoles;
            }

            impdata.UserLayerData.EnableAuditTracking = true;
            imports.EnableAuditTracking = impdata.UserLayerData.EnableAuditTracking;

            imports.UploadedBy = UserController.Instance.GetCurrentUserInfo().UserID;
            imports.UploadedDate = DateTime.Now;


            // Records are handed to the import in packages of 500.
            impdata.PackageSize = 500;

            // The tagged form "U(...)" of the mapping index string is stored with the import.
            imports.MappingSchema = this.getMapSchema(true);

            if (rbLDAP.Checked)
            {
                string domain = tbDomain.Text;
                if (domain.Contains("ldap://"))
                {
                    domain = domain.Replace("ldap://", "");
                }
                if (domain.Contains("LDAP://"))
                {
                    domain = domain.Replace("LDAP://", "");
                }
                imports.LDAPParameters = domain + "|" + this.tbDomainUser.Text + "|" + getLDAPPassword();
            }
            else
            {
                imports.SqlString = this.txtSql.Text;
                imports.ConnectionString = this.txtConnectionString.Text;
            }

            // The new import's id links the import to the task record created next.
            impdata.ImportId = controller.Add(imports);
            

            ZalneLix_UMS_TasksController taskController = new ZalneLix_UMS_TasksController();
            ZalneLix_UMS_TasksInfo Taskinfo = new ZalneLix_UMS_TasksInfo
            {
                CreatedBy = UserController.Instance.GetCurrentUserInfo().UserID,
                TaskCreatedDate = DateTime.Now,
                StartTime = DateTime.Now,
                EndTime = Null.NullDate,
                TaskType = "I",
                UserIP = Request.UserHostAddress,
                PortalId = impdata.UserLayerData.PortalID,
                TaskStatus = "L",
                ImportId = impdata.ImportId
            };
            // The task record starts with status "L" and a null end date. Its id is assigned
            // before it is cached for other requests to read.
            Taskinfo.TaskId = taskController.Add(Taskinfo);
                        
            this.Cache["ImportTaskInfo"] = Taskinfo;

            // Starts the import on the shared task with the prepared data.
            _task.RunTask(impdata);


            Session["SelectedTab"] = "tabTasks";
            // Passing true ends the current response, so nothing after this line runs. On the
            // reloaded page, the Session value selects the tasks tab.
            Response.Redirect(Page.Request.Url.ToString(), true);
        }

        #region Event Methods
        /// <summary>
        /// Saves the wizard's settings as a scheduled import rather than running it. It creates the
        /// schedule entry first, then stores each import option as a string setting under the
        /// schedule id, and finally returns the wizard to step 1. Any exception is shown in the
        /// schedule error label.
        /// </summary>
        protected void cmdAddImportToSchedule_Click(object sender, EventArgs e)
        {
            try
            {

                if (!ctlASEdit.IsValid())
                    return;

                ASControl scheduler = new ASControl();

                AdvScheduledImport objScheduledItem = new AdvScheduledImport();

                System.Type obj = objScheduledItem.GetType();
                // Cuts the assembly's full name at the first comma to keep only the simple name.
                // For example, "ZalneLix.UMS, Version=..., Culture=neutral" becomes
                // "ZalneLix.UMS".
                string fullName = obj.Assembly.FullName;
                if (fullName != null && fullName.IndexOf(",") >= 0)
                {
                    fullName = fullName.Substring(0, fullName.IndexOf(","));
                }

                ASConfigController cotrollerASconfig = new ASConfigController();
                string mode = ctlASEdit.GetConfig();

                ASInfo objASInfo = new ASInfo
                {
                    Enabled = true,
                    ObjectAssemblyName = fullName,
                    ObjectClassPath = obj.FullName,
                    ObjectParams = "1",
                    StartingParams =mode,
                    TaskId = Null.NullInteger
                };
                // The scheduler configuration string is parsed once, then used to work out the
                // first start time from now.
                cotrollerASconfig.SetFromConfigString(mode);
                objASInfo.NextStart = cotrollerASconfig.GetNextStart(DateTime.Now);

                // The id is known only after Add, so ObjectParams and ScheduleId are filled in
                // afterwards and written with Update.
                int objectReference = scheduler.Add(objASInfo);
                objASInfo.ObjectParams = objectReference.ToString();
                objASInfo.ScheduleId = objectReference;
                scheduler.Update(objASInfo);
                



                ImportDataInfo impdata = new ImportDataInfo();

                impdata.UserLayerData.PortalEmail = PortalSettings.Email;

                impdata.UserLayerData.ImportExistsAsNew = rbImportWithSuffix.Checked;
                impdata.UserLayerData.ImportExistsUpdateUserData = false;
                impdata.UserLayerData.ImportExistsUpdate_PasswordUpdate = false;

                impdata.UserLayerData.SuffixForAddingExists = txtSuffix.Text;

                // Same blank-suffix check as the immediate import. The schedule entry has already
                // been added when this check runs.
                if (impdata.UserLayerData.ImportExistsAsNew && impdata.UserLayerData.SuffixForAddingExists.Trim().Length == 0)
                {
                    this.lblImportError.Text = Localization.GetString("EmptySuffixError", LocalResourceFile);
                    this.lblImportError.Visible = true;
                    return;
                }

                impdata.FileData.DirExport = MapPath("~/desktopmodules/zalnelix.ums") + @"\Export\";
                impdata.FileData.DirExportExceptions = impdata.FileData.DirExport + @"Exceptions\";

                impdata.UserLayerData.ExpirtyDate = System.DBNull.Value;

                impdata.UserLayerData.ExpirtyDate = System.DBNull.Value;

                impdata.UserLayerData.Authorized = cbAuthorizedOnOff.Checked;
                impdata.UserLayerData.SendNotification = cbSendNotif.Checked;

                impdata.UserLayerData.PortalID = PortalId;
                impdata.UserLayerData.PortalName = PortalSettings.PortalName;

                impdata.UserLayerData.TypeOfImport = ImportType.Users | ImportType.UserRoles;

                impdata.UserLayerData.AdditionalRolesXML = System.DBNull.Value;

                bool addRoles = false;
                for (int j = 0; j < this.cblAdditionalRoles.Items.Count; j++)
                {
                    if (this.cblAdditionalRoles.Items[j].Selected)
                    {
                        addRoles = true;
                        break;
                    }
                }
                if (addRoles)
                {
                    impdata.UserLayerData.AdditionalRolesXML = ToolsXML.BuildXmlValuesListSelected("ROLES", "ROLE", "RoleID", cblAdditionalRoles.Items);
                    impdata.UserLayerData.TypeOfImport = impdata.UserLayerData.TypeOfImport | ImportType.Users | ImportType.AdditionalRoles;
                }

                // Audit tracking is off for scheduled imports, unlike the immediate import.
                impdata.UserLayerData.EnableAuditTracking = false;


                string importExistsAsNew = impdata.UserLayerData.ImportExistsAsNew.ToString();
                string suffixForAddingExists = impdata.UserLayerData.SuffixForAddingExists.ToString();
                string dirExport = impdata.FileData.DirExport;
                string dirExportExceptions = impdata.FileData.DirExportExceptions;
                // DBNull.Value.ToString() returns an empty string, so the stored expiry date is
                // empty.
                string expirtyDate = impdata.UserLayerData.ExpirtyDate.ToString();
                string authorized = impdata.UserLayerData.Authorized.ToString();
                string sendNotification = impdata.UserLayerData.SendNotification.ToString();

                string portalID = impdata.UserLayerData.PortalID.ToString();
                string portalName = impdata.UserLayerData.PortalName;
                string typeOfImport = Convert.ToInt32(impdata.UserLayerData.TypeOfImport).ToString();



                string Xml = null;

                if (addRoles)
                {

                    // The role XML is written to a file named from the current time in the
                    // "Import" folder under this page's mapped path. The setting stores the file
                    // path, not the XML. The "hh" format is a 12-hour clock.
                    Xml = MapPath("") + @"\Import\" + System.DateTime.Now.ToString("ddMMyyyyhhmmss") + ".xml";
                    string sDir = MapPath("") + @"\Import\";
                    if (!System.IO.Directory.Exists(sDir))
                        System.IO.Directory.CreateDirectory(sDir);

                    //Create a file to write to.
                    StreamWriter sw = System.IO.File.CreateText(Xml);
                    sw.Write(impdata.UserLayerData.AdditionalRolesXML.ToString());
                    sw.Close();
                }
                else { Xml = impdata.UserLayerData.AdditionalRolesXML.ToString(); }
                bool enableAuditTracking = impdata.UserLayerData.EnableAuditTracking;

                string importEmail = this._txtImportEmail.Text;
                string fileName = string.Empty;
                string filePath = string.Empty;

                string EnableAuditTracking = enableAuditTracking.ToString();
                string LDAPParameters = string.Empty;
                string SQLString = string.Empty;
                string ConnectionString = string.Empty;
                string PackageSize = "500";
                string ImportControlled = "true";
                // Uses the same tagged mapping string as the immediate import.
                string ImportControlledMappingSchema = this.getMapSchema(true);

                if (rbLDAP.Checked)
                {

                    string domain = tbDomain.Text;
                    if (domain.Contains("ldap://"))
                    {
                        domain = domain.Replace("ldap://", "");
                    }
                    if (domain.Contains("LDAP://"))
                    {
                        domain = domain.Replace("LDAP://", "");
                    }
                    LDAPParameters = domain + "|" + this.tbDomainUser.Text + "|" + getLDAPPassword();
                }
                else
                {
                    SQLString = txtSql.Text;
                    ConnectionString = txtConnectionString.Text;
                }



                DataProvider provider = DataProvider.Instance();

                // Each option is stored as a separate name/value setting keyed by the schedule id.
                // File name and path are empty because the source is SQL or LDAP, not a file. Only
                // one of LDAPParameters or the SQL pair is filled.
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "email", importEmail);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "PortalEmail", PortalSettings.Email);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "CopyExists", importExistsAsNew);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "SuffixForExists", suffixForAddingExists);

                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "FileName", fileName);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "FilePath", filePath);

                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "DirExport", dirExport);

                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "DirExportExceptions", dirExportExceptions);

                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "ExpiryDate", expirtyDate);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "Authorized", authorized);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "SendNotification", sendNotification);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "PortalName", portalName);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "PortalID", portalID);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "TypeOfImport", typeOfImport);

                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "EnableAuditTracking", EnableAuditTracking);

                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "AdditionalRolesXML", Xml);

                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "PackageSize", PackageSize);

                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "ImportControlled", ImportControlled);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "ImportControlledMappingSchema", ImportControlledMappingSchema);

                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "LDAPParameters", LDAPParameters);
                
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "SqlString", SQLString);
                provider.ZalneLix_UMS_AS_SchedulesItemSettingsAdd(objectReference, "ConnectionString", ConnectionString);

                // Resets the wizard to step 1 with only the Next button shown, matching what
                // navigateSqlWizard sets for step 1.
                _trSqlStep4.Visible = false;
                _trSqlStep1.Visible = true;
                _pnlMain.Visible = true;

                _imbSqlNext.Visible = true;
                _imbSqlPrev.Visible = false;

            } catch (System.Exception ex) {
                this.lblAddImportToScheduleError.Text = Utils.GetErrorFullInfo(ex);
                this.lblAddImportToScheduleError.Visible = true;
            }
            

        }
        #endregion

        #region Wizard sql import step 2
        /// <summary>
        /// Runs the user's SQL and reads the reader's schema table, which has one row per result
        /// column and a ColumnName field. It uses that table to fill the four core dropdowns and,
        /// through ItemDataBound, each profile-property row. Connection or query errors propagate
        /// to navigateSqlWizard.
        /// </summary>
        private void getTableSchema()
        {
            logic.ConnectionString = this.txtConnectionString.Text;
            logic.SqlCommand = this.txtSql.Text;

            IDataReader reader = logic.GetReader(logic.GetConnection(actualDatabaseSource));
            DataTable schemaTable = reader.GetSchemaTable();

            // A null schema leaves every dropdown unchanged.
            if (schemaTable == null)
                return;


            setDataForList(_ddlMapUserName, schemaTable);
            setDataForList(_ddlMapEmail, schemaTable);
            setDataForList(_ddlMapDisplayName, schemaTable);
            setDataForList(_ddlMapPassword, schemaTable);

            // Placed in Session only for the duration of DataBind, because ItemDataBound reads it
            // from there. It is removed right after.
            Session["USMSchemaDT"] = schemaTable;

            _dlMapProperties.DataSource = ProfileController.GetPropertyDefinitionsByPortal(PortalId, false, false); 
            _dlMapProperties.DataBind();

            Session.Remove("USMSchemaDT");
        }
        #endregion

        #region Wizard common events
        protected void _imbSqlNext_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            navigateSqlWizard(true);
        }

        protected void _imbSqlPrev_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            navigateSqlWizard(false);
        }

        /// <summary>
        /// Works out the current step from which row is visible, moves one step forward or back,
        /// and runs the check for the target step. If a check fails it returns before changing any
        /// visibility, so the wizard stays where it was. Next is hidden on step 4 and Prev on step
        /// 1, so these buttons keep the step within 1 to 4.
        /// </summary>
        private void navigateSqlWizard(bool next)
        {
            int start = 1;

            if (_trSqlStep1.Visible)
                start = 1;
            else if (_trSqlStep2.Visible)
                start = 2;
            else if (_trSqlStep3.Visible)
                start = 3;
            else if (_trSqlStep4.Visible)
                start = 4;

            int oldStart = start;

            if (next)
                start++;
            else
                start--;

            switch (start)
            {
                case 2:
                    {
                        // Coming back from step 3 keeps the already-bound mappings. Only arriving
                        // from step 1 reloads the source columns and templates, so returning to
                        // step 2 does not lose the user's selections.
                        if (oldStart != 3)
                        {
                            if (!rbLDAP.Checked)
                            {
                                try
                                {                                   
                                    getTableSchema();
                                }
                                catch (Exception ex)
                                {
                                    this.logic.WriteStringWithDateToFile("Error -> " + ex.Message);
                                    this.lblSchemaError.Text = Localization.GetString("lblError", LocalResourceFile) + " " + ex.Message;
                                    this.lblSchemaError.Visible = true;
                                    return;
                                }
                            }
                            else
                            {
                                //LDAP bind these
                                try
                                {
                                    // Testing the connection also stores the protected password in
                                    // the hidden field, which the later import or schedule actions
                                    // read.
                                    testLDAPConnection();
                                    bindLDAPProps();
                                }
                                catch (Exception ex)
                                {
                                    this.logic.WriteStringWithDateToFile("Error -> " + ex.Message);
                                    this.lblLDAPError.Text = Localization.GetString("lblError", LocalResourceFile) + " " + ex.Message;
                                    this.lblLDAPError.Visible = true;
                                    return;
                                }
                            }
                            bindTemplates();
                        }
                    }
                    break;
                case 3:
                    {

                        // Entering step 3 requires all four core mappings to be set. Otherwise the
                        // custom validator is flagged and the step does not change.
                        if (!validateFields())
                        {
                            _valMappingFields.IsValid = false;
                            return;
                        }
                    }
                    break;
                case 4:
                    {
                        // Unlike the import handlers, this check does not trim, so a suffix of
                        // spaces passes here.
                        if (rbImportWithSuffix.Checked && string.IsNullOrEmpty(txtSuffix.Text))
                        {
                            this.lblImportError.Text = Localization.GetString("EmptySuffixError", LocalResourceFile);
                            this.lblImportError.Visible = true;
                            return;
                        }

                    }
                    break;
            }

            _trSqlStep1.Visible = (start == 1);
            _trSqlStep2.Visible = (start == 2);
            _trSqlStep3.Visible = (start == 3);
            _trSqlStep4.Visible = (start == 4);

            _imbSqlNext.Visible = !(start == 4);
            _imbSqlPrev.Visible = !(start == 1);

            // The connection panel is shown only on step 1.
            _pnlMain.Visible = (start == 1);
        }

        /// <summary>
        /// Returns false if any of the four core dropdowns is still on the "-1" placeholder.
        /// Profile-property mappings are optional.
        /// </summary>
        private bool validateFields()
        {
            if (_ddlMapDisplayName.SelectedValue == "-1" ||
                _ddlMapEmail.SelectedValue == "-1" ||
                _ddlMapUserName.SelectedValue == "-1" ||
                _ddlMapPassword.SelectedValue == "-1")
            {
                return false;
            }

            foreach (DataListItem item in _dlMapProperties.Items)
            {
                string propValue = _dlMapProperties.DataKeys[item.ItemIndex].ToString();
            }

            return true;
        }

        /// <summary>
        /// Encodes the mapping as a comma-separated list. It starts with a fixed "-1", then the
        /// four core fields, then one entry per profile-property row in list order. Each entry is
        /// SelectedIndex minus 1, so the placeholder gives -1. For example, UserName on the third
        /// column (index 3) gives 2, and "-1,2,0,1,-1,4" becomes "U(-1,2,0,1,-1,4)" when tags are
        /// added.
        /// </summary>
        private string getMapSchema(bool addTags)
        {
            string mapSchema = "-1," + (_ddlMapUserName.SelectedIndex - 1) + "," + (_ddlMapEmail.SelectedIndex - 1) + "," +
                (_ddlMapDisplayName.SelectedIndex - 1) + "," + (_ddlMapPassword.SelectedIndex - 1);

            foreach (DataListItem item in _dlMapProperties.Items)
            {
                DropDownList itemDdl = item.FindControl("_ddlMapField") as DropDownList;
                mapSchema += "," + (itemDdl.SelectedIndex - 1);
            }

            if (addTags)
            {
                mapSchema = "U(" + mapSchema + ")";
            }
            return mapSchema;
   


        }
        #endregion

        #region Templates region
        protected void _lnkSqlSaveSchema_Click(object sender, EventArgs e)
        {
            MappingTemplate template = new MappingTemplate();
                // The untagged form is saved so that splitting on commas on load puts UserName at
                // position 1.
                template._usersSchema = this.getMapSchema(false);

            // LDAP templates are kept in their own folder, separate from SQL templates.
            string path = Consts._path_Templates_SQL_Mapping;
            if (rbLDAP.Checked)
                {
                    path="~/DesktopModules/ZalneLix.UMS/Templates/LDAPMappingImport/";
                }
            template.SaveTemplate(_txbSqlMappingSchema.Text,path );

            bindTemplates();
        }

        /// <summary>
        /// Restores dropdown selections from a saved template. Positions 1 to 4 of the split string
        /// map to the core fields, and position 5 onward maps to the profile rows in their current
        /// order. The template name is then copied into the save box.
        /// </summary>
        protected void _lnkSqlLoadSchema_Click(object sender, EventArgs e)
        {
            string path = Consts._path_Templates_SQL_Mapping;
            if (rbLDAP.Checked)
            {
                path = "~/DesktopModules/ZalneLix.UMS/Templates/LDAPMappingImport/";
            }

            if (String.IsNullOrEmpty(_ddlSqlMappingSchema.SelectedValue))
                return;

               MappingTemplate template = MappingTemplate.LoadTemplate(_ddlSqlMappingSchema.SelectedValue,path);

            if (!String.IsNullOrEmpty(template._usersSchema))
            {
                string[] arrSchema = template._usersSchema.Split(',');

                selectMappingDropdown(arrSchema, 1, _ddlMapUserName);
                selectMappingDropdown(arrSchema, 2, _ddlMapEmail);
                selectMappingDropdown(arrSchema, 3, _ddlMapDisplayName);
                selectMappingDropdown(arrSchema, 4, _ddlMapPassword);

                // Profile rows are matched by position, so a template saved when the portal had
                // different profile properties can select the wrong columns.
                int cntr = 5;
                foreach (DataListItem item in _dlMapProperties.Items)
                {               
                    DropDownList itemDdl =  item.FindControl("_ddlMapField") as DropDownList;
                    selectMappingDropdown(arrSchema, cntr, itemDdl);
                    ++cntr;
                }
            }

            _txbSqlMappingSchema.Text = _ddlSqlMappingSchema.SelectedValue;
        }

        /// <summary>
        /// Lists the ".tpl" files in the SQL or LDAP template folder by file name without its
        /// extension. If the folder does not exist, the dropdown keeps whatever it had before.
        /// </summary>
        private void bindTemplates()
        {
            string dir = HttpContext.Current.Server.MapPath(Consts._path_Templates_SQL_Mapping);
            if (rbLDAP.Checked)
            {
                dir = HttpContext.Current.Server.MapPath("~/DesktopModules/ZalneLix.UMS/Templates/LDAPMappingImport/");
            }
            System.Collections.ArrayList templates = new System.Collections.ArrayList();
            if (Directory.Exists(dir))
            {
                string[] dirs = Directory.GetFiles(dir);
                foreach (string foundDir in dirs)
                {
                    if (Path.GetExtension(foundDir).ToLower() == ".tpl")
                    {

                        templates.Add(new ListItem(Path.GetFileNameWithoutExtension(foundDir), Path.GetFileNameWithoutExtension(foundDir)));

                     

                    }
                }
                _ddlSqlMappingSchema.DataSource = templates;
                _ddlSqlMappingSchema.DataBind();
            }
        }

        /// <summary>
        /// Reverses the minus-one offset used by getMapSchema. A stored 2 selects index 3.
        /// Out-of-range positions or indices are skipped, and a non-numeric entry makes int.Parse
        /// throw.
        /// </summary>
        private static void selectMappingDropdown(string[] arrSchema, int index, ListControl ddl)
        {
            if (arrSchema.Length <= index) return;
            int val = int.Parse(arrSchema[index]) + 1;

            if (ddl.Items.Count <= val) return;

            ddl.SelectedIndex = val;
        }

        #endregion

        #region LDAP methods
        /// <summary>
        /// LDAP counterpart of getTableSchema. It fills the four core dropdowns with AD attribute
        /// names and rebinds the profile rows, whose ItemDataBound uses the same list.
        /// </summary>
        private void bindLDAPProps()
        {
            System.Collections.Generic.List<string> list = ADProperties.GetPropertiesList();


            bindADPropToDropdown(_ddlMapUserName, list);
            bindADPropToDropdown(_ddlMapEmail, list);
            bindADPropToDropdown(_ddlMapDisplayName, list);
            bindADPropToDropdown(_ddlMapPassword, list);
            _dlMapProperties.DataSource = ProfileController.GetPropertyDefinitionsByPortal(PortalId, false, false);
            _dlMapProperties.DataBind();
        }
        /// <summary>
        /// Reverses the MachineKey protection and Base64 encoding applied in testLDAPConnection. An
        /// empty field gives an empty password. Data that fails to unprotect throws.
        /// </summary>
        private string getLDAPPassword()
        {
            if (string.IsNullOrEmpty(_hfLDAPParss.Value))
                return string.Empty;
            return Encoding.UTF8.GetString(MachineKey.Unprotect(Convert.FromBase64String(_hfLDAPParss.Value)));
        }

        /// <summary>
        /// Replaces the items with the attribute names, valued 1 to n, and then adds the "-1"
        /// placeholder at index 0. Mapping uses SelectedIndex, not these values.
        /// </summary>
        private void bindADPropToDropdown(ListControl ddl, System.Collections.Generic.List<string> list)
        {
            ddl.Items.Clear();
           int cntr = 1;
            foreach (string propName in list)
            {
                ddl.Items.Add(new ListItem(propName  ,cntr.ToString()));
                cntr += 1;
            }
            ddl.Items.Insert(0, new ListItem("<" + Localization.GetString("Not_Specified", Localization.SharedResourceFile) + ">", "-1"));
        }

        private void testLDAPConnection()
        {
            this.lblLDAPError.Visible = false;
            this._hfLDAPParss.Value = Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(this.tbDomainUserPass.Text ?? string.Empty)));
            string domain = tbDomain.Text;
            if (domain.Contains("ldap://"))
            {
                domain = domain.Replace("ldap://", "");
            }
            if (domain.Contains("LDAP://"))
            {
                domain = domain.Replace("LDAP://", "");
            }

            DirectoryEntry AD = null;
            if (!string.IsNullOrEmpty(tbDomainUser.Text) && !string.IsNullOrEmpty(tbDomainUserPass.Text))
                {
                    AD = new DirectoryEntry(
                        "LDAP://" + domain, tbDomainUser.Text, tbDomainUserPass.Text);
                }
            else
                    AD = new DirectoryEntry("LDAP://" + domain);


            DirectorySearcher search = new DirectorySearcher(AD);
            search.Filter = "(objectClass=user)";

            // Enumerating the results is what makes the search run. The method returns at the
            // first result, and an empty result also completes without error.
            foreach (SearchResult result in search.FindAll())
            {
                return;
            }
        }
        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Turns each character's numeric code into at least two lowercase hex digits and
        /// concatenates them. For example, "AB" becomes "4142". A code above 255, such as 256,
        /// gives three digits ("100").
        /// </summary>
        public string ConvertToHex(string asciiString)
        {
            string hex = "";
            foreach (char c in asciiString)
            {
                int tmp = c;
                string Code;
                Code = String.Format("{0:x2}", Convert.ToUInt32(tmp.ToString()));

                hex += Code;
            }
            return hex;
        }
    }
}
