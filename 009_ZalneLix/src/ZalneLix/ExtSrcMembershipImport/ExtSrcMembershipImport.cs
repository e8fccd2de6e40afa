/*
 * Imports portal users from an external source: an SQL query over a database connection, or an
 * LDAP domain, and can also register the SQL import as a recurring scheduler task. For the SQL
 * path, the connection string and query are first run to read the result's column list. Those
 * columns fill one dropdown per user or profile field, and the chosen column names either drive an
 * import row by row or are stored as settings on a new schedule item. The import engine in `logic`
 * is rebuilt on every Page_Load and shared with the template editor, and every handler depends on
 * Load having run first. The `settings` table carries which address fields the portal's profile
 * makes mandatory, and the Is...Required properties turn those flags into script booleans and
 * validator visibility.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections;
using DotNetNuke.Entities.Modules;
using DotNetNuke.UI.UserControls;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Scheduling;
using ZalneLix.ExtSrcMembershipImport.Tools;
using System.Text;

using DotNetNuke.Entities.Modules.Actions;

namespace ZalneLix.ExtSrcMembershipImport
{
	/// <summary>
	/// Code-behind for the import module's user control. The protected fields are bound by name to
	/// controls in the control's markup, and IActionable lets the host ask the module for its menu
	/// actions.
	/// </summary>
	public abstract class ExtSrcMembershipImport : PortalModuleBase, IActionable
	{
        /// <summary>
        /// These are the string forms of the JavaScript booleans that the Is...Required properties
        /// return. C_REQ_CHAR is the marker shown beside a field that the portal profile makes
        /// mandatory.
        /// </summary>
        private const string C_JS_FALSE = "false";
        private const string C_JS_TRUE = "true";
        private const string C_REQ_CHAR = "*";

        /// <summary>
        /// The connection string and query text are copied into logic before each connection is
        /// opened. A scheduled import stores encoded copies of them.
        /// </summary>
        protected System.Web.UI.WebControls.TextBox txtConnectionString;
        protected System.Web.UI.WebControls.TextBox txtSql;
        protected System.Web.UI.WebControls.LinkButton lnbGetSchema;
        /// <summary>
        /// These are column-mapping lists. getTableSchema fills each one with the columns of the
        /// query result, and the selected value names the source column for one user or profile
        /// field.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList ddlFirstN;
        protected System.Web.UI.WebControls.DropDownList ddlLastN;
        protected System.Web.UI.WebControls.DropDownList ddlUserN;
        protected System.Web.UI.WebControls.DropDownList ddlEmail;
        protected System.Web.UI.WebControls.DropDownList ddlWebsite;
        protected System.Web.UI.WebControls.DropDownList ddlIM;
        protected System.Web.UI.WebControls.DropDownList ddlStreet;
        protected System.Web.UI.WebControls.DropDownList ddlZip;
        protected System.Web.UI.WebControls.DropDownList ddlCity;
        protected System.Web.UI.WebControls.DropDownList ddlPhone;
        protected System.Web.UI.WebControls.DropDownList ddlCell;
        protected System.Web.UI.WebControls.DropDownList ddlPass;
        /// <summary>
        /// The locale and time zone lists are refilled in OnInit on every request. Their selected
        /// values are saved with a scheduled import.
        /// </summary>
        protected System.Web.UI.WebControls.DropDownList cboLocale;
        protected System.Web.UI.WebControls.DropDownList cboTimeZone;
        protected DotNetNuke.UI.UserControls.LabelControl lblMembershipImport;

        protected DotNetNuke.UI.UserControls.LabelControl lblUserDataSQL;
        protected System.Web.UI.WebControls.Label lblSchemaError;
        protected System.Web.UI.WebControls.Label lblImportError;
        /// <summary>
        /// pnlImportUsers holds the mapping form and becomes visible after a successful schema
        /// read. pnlImprotReport shows the count of users an import created.
        /// </summary>
        protected System.Web.UI.WebControls.Panel pnlImportUsers;
        protected System.Web.UI.WebControls.Panel pnlImprotReport;
        protected System.Web.UI.WebControls.LinkButton lnkReturn;
        protected System.Web.UI.WebControls.TextBox tbPassSuffix;
        protected System.Web.UI.WebControls.DropDownList ddlCountry;
        protected System.Web.UI.WebControls.DropDownList ddlUnit;
        protected System.Web.UI.WebControls.DropDownList ddlRegion;
        protected System.Web.UI.WebControls.DropDownList ddlFax;

        protected Label lblProgress;

        /// <summary>
        /// Reads the flag that GetRequiredProfileFields writes on each load. As a side effect, it
        /// shows or hides the asterisk and validator for the street field. Any value other than "N"
        /// counts as required. A missing key returns "false" and leaves both controls as they were.
        /// Reading this before Page_Load throws, because settings is still null until then.
        /// </summary>
        public string IsStreetRequired
        {
            get
            {
                    if (settings["addressstreet"] != null)
                    {
                        if (settings["addressstreet"].ToString() == "N")
                        {
                            this.strRq.Text = "";
                            this.rfvStreet.Visible = false;
                            return C_JS_FALSE;
                        }
                        else
                        {
                            this.strRq.Text = C_REQ_CHAR;
                            this.rfvStreet.Visible = true;
                            return C_JS_TRUE;
                        }
                    }
                    else
                        return C_JS_FALSE;
            }
        }

        /// <summary>
        /// Same pattern as IsStreetRequired, driven by the "addresscity" flag and toggling citRq
        /// and rfvCity.
        /// </summary>
        public string IsCityRequired
        {
            get
            {
                    if (settings["addresscity"] != null)
                    {
                        if (settings["addresscity"].ToString() == "N")
                        {
                            this.citRq.Text = "";
                            this.rfvCity.Visible = false;
                            return C_JS_FALSE;
                        }
                        else
                        {
                            this.citRq.Text = C_REQ_CHAR;
                            this.rfvCity.Visible = true;
                            return C_JS_TRUE;
                        }
                    }
                    else
                        return C_JS_FALSE;
            }
        }

        /// <summary>
        /// For example, when the portal has a required Country profile property, the flag holds
        /// "Y". This then returns "true", sets cntRq to the asterisk and makes rfvCountry visible.
        /// </summary>
        public string IsCountryRequired
        {
            get
            {
                    if (settings["addresscountry"] != null)
                    {
                        if (settings["addresscountry"].ToString() == "N")
                        {
                            this.cntRq.Text = "";
                            this.rfvCountry.Visible = false;
                            return C_JS_FALSE;
                        }
                        else
                        {
                            this.cntRq.Text = C_REQ_CHAR;
                            this.rfvCountry.Visible = true;
                            return C_JS_TRUE;
                        }
                    }
                    else
                        return C_JS_FALSE;
            }
        }

        /// <summary>
        /// Driven by the "addressregion" flag. An optional Region property leaves "N", which clears
        /// regRq and hides rfvRegion.
        /// </summary>
        public string IsRegionRequired
        {
            get
            {
                    if (settings["addressregion"] != null)
                    {
                        if (settings["addressregion"].ToString() == "N")
                        {
                            this.regRq.Text = "";
                            this.rfvRegion.Visible = false;
                            return C_JS_FALSE;
                        }
                        else
                        {
                            this.regRq.Text = C_REQ_CHAR;
                            this.rfvRegion.Visible = true;
                            return C_JS_TRUE;
                        }
                    }
                    else
                        return C_JS_FALSE;
            }
        }

        /// <summary>
        /// Driven by "addresspostal", which GetRequiredProfileFields sets from the PostalCode
        /// profile property.
        /// </summary>
        public string IsZipRequired
        {
            get
            {
                    if (settings["addresspostal"] != null)
                    {
                        if (settings["addresspostal"].ToString() == "N")
                        {
                            this.zipRq.Text = "";
                            this.rfvZip.Visible = false;
                            return C_JS_FALSE;
                        }
                        else
                        {
                            this.zipRq.Text = C_REQ_CHAR;
                            this.rfvZip.Visible = true;
                            return C_JS_TRUE;
                        }
                    }
                    else
                        return C_JS_FALSE;
            }
        }

        /// <summary>
        /// Driven by "addresstelephone", set from the Telephone profile property. It toggles telRq
        /// and rfvTel.
        /// </summary>
        public string IsTelRequired
        {
            get
            {
                    if (settings["addresstelephone"] != null)
                    {
                        if (settings["addresstelephone"].ToString() == "N")
                        {
                            this.telRq.Text = "";
                            this.rfvTel.Visible = false;
                            return C_JS_FALSE;
                        }
                        else
                        {
                            this.telRq.Text = C_REQ_CHAR;
                            this.rfvTel.Visible = true;
                            return C_JS_TRUE;
                        }
                    }
                    else
                        return C_JS_FALSE;
            }
        }

        /// <summary>
        /// Driven by "addresscell", set from the Cell profile property. It toggles celRq and
        /// rfvCell.
        /// </summary>
        public string IsCellRequired
        {
            get
            {
                    if (settings["addresscell"] != null)
                    {
                        if (settings["addresscell"].ToString() == "N")
                        {
                            this.celRq.Text = "";
                            this.rfvCell.Visible = false;
                            return C_JS_FALSE;
                        }
                        else
                        {
                            this.celRq.Text = C_REQ_CHAR;
                            this.rfvCell.Visible = true;
                            return C_JS_TRUE;
                        }
                    }
                    else
                        return C_JS_FALSE;
            }
        }

        /// <summary>
        /// Driven by "addressfax", set from the Fax profile property. It toggles faxRq and rfvFax.
        /// </summary>
        public string IsFaxRequired
        {
            get
            {
                    if (settings["addressfax"] != null)
                    {
                        if (settings["addressfax"].ToString() == "N")
                        {
                            this.faxRq.Text = "";
                            this.rfvFax.Visible = false;
                            return C_JS_FALSE;
                        }
                        else
                        {
                            this.faxRq.Text = C_REQ_CHAR;
                            this.rfvFax.Visible = true;
                            return C_JS_TRUE;
                        }
                    }
                    else
                        return C_JS_FALSE;
            }
        }

        /// <summary>
        /// This is the source switch. rbDatabase shows pnlDBCOntrol for the SQL path, and rbLDAP
        /// shows pnlLDAPControl with the domain and account that lnbLDAPImport_Click passes on.
        /// </summary>
        protected System.Web.UI.WebControls.Panel pnlDBCOntrol;
        protected System.Web.UI.WebControls.RadioButton rbDatabase;
        protected System.Web.UI.WebControls.RadioButton rbLDAP;
        protected System.Web.UI.WebControls.TextBox tbDomain;
        protected System.Web.UI.WebControls.LinkButton lnbLDAPImport;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvDomain;
        protected System.Web.UI.WebControls.Label lblLDAPError;
        protected System.Web.UI.WebControls.Panel pnlLDAPControl;
        protected System.Web.UI.WebControls.TextBox tbDomainUser;
        protected System.Web.UI.WebControls.TextBox tbDomainUserPass;

        /// <summary>
        /// The import engine is created anew in each Page_Load from the module's physical folder
        /// and handed to ManageTemplates1. It is null until Load runs, so every handler depends on
        /// running after Load.
        /// </summary>
        private ZalneLix.ExtSrcMembershipImportLogic.ImportLogic logic = null;

        /// <summary>
        /// Site settings are fetched in each Page_Load. GetRequiredProfileFields writes the eight
        /// address flags into this table, and the Is...Required getters read them back.
        /// </summary>
        private System.Collections.Hashtable settings = null;

        /// <summary>
        /// Only rbSqlSrv affects actualDatabaseSource. Every other state, rbMySql included, maps to
        /// None.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButton rbSqlSrv;
        protected System.Web.UI.WebControls.RadioButton rbMySql;

        protected System.Web.UI.WebControls.RequiredFieldValidator rfvFN;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvLN;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvUN;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvPass;

        protected System.Web.UI.WebControls.RequiredFieldValidator rfvEmail;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvStreet;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvCity;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvCountry;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvRegion;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvZip;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvTel;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvCell;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvFax;

        /// <summary>
        /// This is the LDAP password choice. When neither button is checked, lnbLDAPImport_Click
        /// leaves PassMode at the value the fresh logic instance starts with.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButton rbPassFL;
        protected System.Web.UI.WebControls.RadioButton rbPassRnd;
        protected System.Web.UI.WebControls.Panel pnlMain;

        /// <summary>
        /// These asterisk labels pair with the validators above. The Is...Required getters set
        /// their text to C_REQ_CHAR or to empty.
        /// </summary>
        protected System.Web.UI.WebControls.Label strRq;
        protected System.Web.UI.WebControls.Label citRq;
        protected System.Web.UI.WebControls.Label cntRq;
        protected System.Web.UI.WebControls.Label regRq;
        protected System.Web.UI.WebControls.Label zipRq;
        protected System.Web.UI.WebControls.Label telRq;
        protected System.Web.UI.WebControls.Label celRq;
        protected System.Web.UI.WebControls.Label faxRq;
        
        /// <summary>
        /// cbSendNotif and cbRandomPassword are saved as "True"/"False" strings with a scheduled
        /// import. cbRandomPassword is also passed to CreateUser for each row. cblAdditionalRoles
        /// lists the portal's roles, and its selection becomes ReturnSelectedRoles.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox cbSendNotif;
        protected System.Web.UI.WebControls.CheckBox cbRandomPassword;
        protected System.Web.UI.WebControls.CheckBoxList cblAdditionalRoles;

        /// <summary>
        /// This is the template editor. OnInit subscribes to its selection event, and Page_Load
        /// gives it the current logic instance.
        /// </summary>
        protected ManageTemplatesESMDI ManageTemplates1;

        #region Import to schedule parameters

        /// <summary>
        /// These scheduling inputs are read only by cmdAddImportToSchedule_Click to build the
        /// ScheduleItem.
        /// </summary>
        protected DotNetNuke.UI.UserControls.LabelControl lblAddExportToScheduleError;
        protected DotNetNuke.UI.UserControls.LabelControl lblAddImportToScheduleError;
        protected TextBox txtTimeLapseI;
        protected DropDownList ddlTimeLapseMeasurementI;
        protected TextBox txtRetryTimeLapseI;
        protected DropDownList ddlRetryTimeLapseMeasurementI;
        protected DropDownList ddlRetainHistoryNumI;
        protected DropDownList ddlAttachToEventI;

        #endregion

        protected System.Web.UI.WebControls.LinkButton cmdAddImportToSchedule;
        protected System.Web.UI.WebControls.CheckBox cbImportFileAlreadyExists;
        protected System.Web.UI.WebControls.TextBox txtImportFileName;
        protected System.Web.UI.WebControls.CheckBox cbAutogeneratePassword;
        protected System.Web.UI.WebControls.RadioButton rbAutoGenPassAll;
        protected System.Web.UI.WebControls.RadioButton rbAutoGenPassWhereMissing;
        protected DotNetNuke.UI.UserControls.LabelControl lblAuthorizedOnOff;
        protected System.Web.UI.WebControls.CheckBox cbAuthorizedOnOff;
        protected DotNetNuke.UI.UserControls.LabelControl lblDuplicates;
        /// <summary>
        /// This is the duplicate-user choice, encoded into the "dpl" schedule setting as follows:
        /// "1;" for rbDoNotImport, "2;" for rbEksportToFile, and "3;" followed by txtSuffix for
        /// rbImportWithSuffix.
        /// </summary>
        protected System.Web.UI.WebControls.RadioButton rbDoNotImport;
        protected System.Web.UI.WebControls.RadioButton rbEksportToFile;
        protected System.Web.UI.WebControls.RadioButton rbImportWithSuffix;
        protected DotNetNuke.UI.UserControls.LabelControl lblSuffix;
        protected System.Web.UI.WebControls.TextBox txtSuffix;

		/// <summary>
		/// Wires the event handlers before the base initialisation runs. It then refills the time
		/// zone and locale lists and subscribes to template selection changes. All of this happens
		/// on every request, since none of it is guarded by IsPostBack.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

            // The Page cast expects a DotNetNuke PageBase host, because on any other page the
            // as-cast yields null and this line throws. Filling the lists here, before view state
            // and post data are applied, lets a posted selection find its item on postback. The
            // time zone list is preselected from the portal's offset.
            Localization.LoadTimeZoneDropDownList(cboTimeZone, (Page as DotNetNuke.Framework.PageBase).PageCulture.Name,
            Convert.ToString(PortalSettings.TimeZoneOffset));

            Localization.LoadCultureDropDownList(cboLocale, CultureDropDownTypes.NativeName,
                (Page as DotNetNuke.Framework.PageBase).PageCulture.Name);


             // The handler reloads the schema and the chosen template, so the subscription has to
             // exist before postback events are raised.
             ManageTemplates1.OnItemSelectChange+=new ManageTemplatesESMDI.OnItemSelectChangeHandler(ManageTemplates1_OnItemSelectChange);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.rbDatabase.CheckedChanged += new System.EventHandler(this.rbDatabase_CheckedChanged);
            this.rbLDAP.CheckedChanged += new System.EventHandler(this.rbLDAP_CheckedChanged);
            this.lnbLDAPImport.Click += new EventHandler(this.lnbLDAPImport_Click);
            this.rbMySql.CheckedChanged += new System.EventHandler(this.rbMySql_CheckedChanged);
            this.lnbGetSchema.Click += new System.EventHandler(this.lnbGetSchema_Click);
            this.lnkReturn.Click += new System.EventHandler(this.lnkReturn_Click);
            this.Load += new System.EventHandler(this.Page_Load);
            this.cmdAddImportToSchedule.Click += new EventHandler(cmdAddImportToSchedule_Click);
		}

		/// <summary>
		/// Runs before any postback handler and sets up the state those handlers use. It does the
		/// one-time setup on the first load and refreshes the per-request state every time.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
            // This must precede GetRequiredProfileFields, which writes its flags into this table.
            settings = DotNetNuke.Entities.Portals.PortalSettings.GetSiteSettings(this.PortalId);

            if (!IsPostBack)
            {
                // Returning the confirm result from OnClick cancels the postback when the user
                // declines, so the query is run only after consent. The attribute is added once
                // and kept in view state afterwards.
                String js = String.Format("javascript:return confirm('{0}');", Localization.GetString("ActionConfirm.Text", this.LocalResourceFile));
                lnbGetSchema.Attributes.Add("OnClick", js);
                pnlImprotReport.Visible = false;
                pnlImportUsers.Visible = false;
                // Roles are bound only on the first load. On postbacks, view state restores the
                // items together with the user's selections.
                GetAdditionalRoles();
            }

            // This is recomputed on every request, so a profile property made required or optional
            // since the last postback takes effect at once.
            GetRequiredProfileFields();

            // Error labels start hidden on each request. Only the handler that fails shows its own
            // label again.
            lblImportError.Visible = false;
            lblSchemaError.Visible = false;

            Session["ImportOK"] = Localization.GetString("ImportOK.Text", this.LocalResourceFile);
            // The engine is rooted at the module's physical folder, and the same instance is given
            // to the template editor.
            logic = new ZalneLix.ExtSrcMembershipImportLogic.ImportLogic(Server.MapPath(ModulePath));

            ManageTemplates1.Logic = logic;
        }

        /// <summary>
        /// Builds a new, empty collection on each read, so the module adds no entries to its action
        /// menu.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                return new ModuleActionCollection();
            }
        }

        /// <summary>
        /// These getters look up localized text from the module's resource file again on each read.
        /// </summary>
        protected string ConfirmText
        {
            get
            {
                return Localization.GetString("ActionConfirm.Text", this.LocalResourceFile);
            }
        }

        protected string FillRequredFieldsText
        {
            get
            {
                return Localization.GetString("FillRequiredFields.Text", this.LocalResourceFile);
            }
        }

        protected string ProcessingText
        {
            get
            {
                return Localization.GetString("Processing.Text", this.LocalResourceFile);
            }
        }

        private void lbtnMigrate_Click(object sender, System.EventArgs e)
        {
            try
            {
                System.Threading.Thread m_thread;
                m_thread = new System.Threading.Thread(new System.Threading.ThreadStart(ImportList));
                m_thread.Name = "ImportThread";
                m_thread.IsBackground = true;
                m_thread.Priority = System.Threading.ThreadPriority.Lowest;
                Application.Lock();
                Application.Set("PortalID", PortalId);
                Application.UnLock();
                m_thread.Start();
            }
            catch (Exception ex)
            {
                pnlMain.Enabled = true;
                logic.WriteStringWithDateToFile("Error -> " + ex.Message);
                lblImportError.Text = Localization.GetString("lblError", this.LocalResourceFile) + " " + ex.Message;
                lblImportError.Visible = true;
            }
        }

        /// <summary>
        /// Maps the chosen columns into logic, opens the database and runs the query, creating one
        /// user per row. It counts the rows for which CreateUser returns a positive value. The
        /// count is reported in pnlImprotReport whether or not the run finishes, so after a failure
        /// it shows how many users were created before the error.
        /// </summary>
        public void ImportList()
        {

            // The portal id is read under the application lock so that it is not read while
            // another request is changing it.
            Application.Lock();
            int portalId = Convert.ToInt32(Application.Get("PortalID"));
            // Gives this thread the page's request context, so that code relying on
            // HttpContext.Current still finds one when run off the request thread.
            HttpContext.Current = this.Context;

            Application.UnLock();

            int res = 0;

            try
            {

                // Each value is a column name from the schema read, and logic uses it to pick that
                // column from each row.
                logic.UserName = ddlUserN.SelectedValue;
                logic.Cell = ddlCell.SelectedValue;
                logic.City = ddlCity.SelectedValue;
                logic.Email = ddlEmail.SelectedValue;
                logic.FirstName = ddlFirstN.SelectedValue;
                logic.Im = ddlIM.SelectedValue;
                logic.LastName = ddlLastN.SelectedValue;
                logic.Phone = ddlPhone.SelectedValue;
                logic.Street = ddlStreet.SelectedValue;
                logic.WebSite = ddlWebsite.SelectedValue;
                logic.Zip = ddlZip.SelectedValue;
                logic.Password = ddlPass.SelectedValue;
                logic.Country = ddlCountry.SelectedValue;
                logic.Region = ddlRegion.SelectedValue;
                logic.Fax = ddlFax.SelectedValue;
                logic.Unit = ddlUnit.SelectedValue;

                logic.ConnectionString = txtConnectionString.Text;
                logic.SqlCommand = txtSql.Text;

                // actualDatabaseSource chooses the provider. Anything other than the SQL Server
                // option reaches GetConnection as None.
                using (IDbConnection Cn = logic.GetConnection(this.actualDatabaseSource))
                {
                    pnlImprotReport.Visible = false;
                    lblImportError.Visible = false;

                    IDataReader dr = logic.GetReader(Cn);

                    try
                    {

                        while (dr.Read())
                        {

                            // For example, with 10 rows where 8 calls return a positive value, res
                            // ends at 8.
                            if (logic.CreateUser(dr, cbRandomPassword.Checked) > 0)
                                res++;
                        }

                        dr.Close();

                    }
                    finally
                    {

                        // The lblImportOK resource is a format string whose {0} receives the
                        // created-user count.
                        pnlImprotReport.Controls.Add(new
                            LiteralControl(string.Format("{0}",
                                          string.Format(Localization.GetString("lblImportOK",
                                          this.LocalResourceFile), res))));

                        pnlImprotReport.Visible = true;
                        // The reader is closed here too because an exception inside the loop skips
                        // the Close above.
                        if (dr != null)
                            if (!dr.IsClosed)
                                dr.Close();

                        if (Cn.State != ConnectionState.Closed)
                            Cn.Close();

                    }

                }

            }
            catch (Exception ex)
            {
                // The exception's message and source go to the module's log file. The partial
                // count is still shown below the error.
                logic.WriteStringWithDateToFile("Error -> " + ex.Message + " -> " + ex.Source);
                lblImportError.Text = Localization.GetString("lblError", this.LocalResourceFile) + " " + ex.Message;
                lblImportError.Visible = true;

                pnlImprotReport.Controls.Add(new
                                            LiteralControl(string.Format("{0}",
                                          string.Format(Localization.GetString("lblImportOK",
                                          this.LocalResourceFile), res))));

                pnlImprotReport.Visible = true;
            }

        }

        /// <summary>
        /// Maps the database radio buttons to a provider. Only a checked rbSqlSrv gives
        /// MSSQLServer, and every other case, with no button checked or rbMySql checked, gives
        /// None.
        /// </summary>
        protected ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.DatabaseSource  actualDatabaseSource
        {

            get
            {

                if (rbSqlSrv.Checked)
                {
                    return ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.DatabaseSource.MSSQLServer;
                }
                else
                {
                    return ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.DatabaseSource.None;
                }

            }
        
        }

        /// <summary>
        /// Runs the user's query once, only to read the result's column metadata from the reader's
        /// schema table. It then offers those columns as choices in every mapping dropdown.
        /// </summary>
        private void getTableSchema()
        {
          
            logic.ConnectionString = txtConnectionString.Text;
            logic.SqlCommand = txtSql.Text;

            DataTable schemaTable;
            // Both the reader and the connection are disposed before the lists are filled, so
            // nothing stays open while the page renders.
            using (IDbConnection Cn = logic.GetConnection(actualDatabaseSource))
            using (IDataReader dr = logic.GetReader(Cn))
                schemaTable = dr.GetSchemaTable();

            // A null schema table leaves the dropdowns as they were.
            if (schemaTable != null)
            {
                // Every list gets the same column set. For example, a query returning id, login
                // and mail offers those three names in each list.
                logic.SetDataForList(ddlUserN, schemaTable);
                logic.SetDataForList(ddlCell, schemaTable);
                logic.SetDataForList(ddlCity, schemaTable);
                logic.SetDataForList(ddlEmail, schemaTable);
                logic.SetDataForList(ddlFirstN, schemaTable);
                logic.SetDataForList(ddlIM, schemaTable);
                logic.SetDataForList(ddlLastN, schemaTable);
                logic.SetDataForList(ddlPhone, schemaTable);
                logic.SetDataForList(ddlStreet, schemaTable);
                logic.SetDataForList(ddlWebsite, schemaTable);
                logic.SetDataForList(ddlZip, schemaTable);
                logic.SetDataForList(ddlPass, schemaTable);

                logic.SetDataForList(ddlCountry, schemaTable);
                logic.SetDataForList(ddlRegion, schemaTable);
                logic.SetDataForList(ddlFax, schemaTable);
                logic.SetDataForList(ddlUnit, schemaTable);
            }
        }
        
        /// <summary>
        /// On success it reveals the mapping form. Any failure, from a bad connection string, bad
        /// SQL or an unreachable server, is logged and shown in lblSchemaError instead, and the
        /// form stays hidden.
        /// </summary>
        private void lnbGetSchema_Click(object sender, System.EventArgs e)
        {
            try
            {
                getTableSchema();

                pnlImportUsers.Visible = true;
            }
            catch (Exception ex)
            {
                logic.WriteStringWithDateToFile("Error -> " + ex.Message);
                lblSchemaError.Text =  Localization.GetString("lblError", this.LocalResourceFile) + " " + ex.Message;
                lblSchemaError.Visible = true;
            }
        }

        /// <summary>
        /// Hides both the mapping form and the report, returning the page to its initial state. The
        /// column lists keep their items in view state.
        /// </summary>
        private void lnkReturn_Click(object sender, System.EventArgs e)
        {
            pnlImportUsers.Visible = false;
            pnlImprotReport.Visible = false;
        }

        /// <summary>
        /// The else branch covers the event for the button that became unchecked. It gives the same
        /// panel state as rbLDAP_CheckedChanged does for the checked one.
        /// </summary>
        private void rbDatabase_CheckedChanged(object sender, System.EventArgs e)
        {
            if ((sender as RadioButton).Checked)
            {
                this.pnlDBCOntrol.Visible = true;
                this.pnlLDAPControl.Visible = false;
                this.lblLDAPError.Visible = false;
            }
            else
            {
                this.pnlDBCOntrol.Visible = false;
                this.pnlLDAPControl.Visible = true;
            }
        }

        /// <summary>
        /// Switching to LDAP also hides the mapping form, so it does not stay visible under the
        /// LDAP panel.
        /// </summary>
        private void rbLDAP_CheckedChanged(object sender, System.EventArgs e)
        {
            if ((sender as RadioButton).Checked)
            {
                this.pnlDBCOntrol.Visible = false;
                this.pnlImportUsers.Visible = false;
                this.pnlLDAPControl.Visible = true;

                this.lblLDAPError.Visible = false;
            }
            else
            {
                this.pnlDBCOntrol.Visible = true;
                this.pnlLDAPControl.Visible = false;
            }
        }

        /// <summary>
        /// Imports users from the given domain with the given account and password, into this
        /// module's portal. The count of imported users is appended to the LDAP panel, while errors
        /// are logged and shown in lblLDAPError.
        /// </summary>
        private void lnbLDAPImport_Click(object sender, System.EventArgs e)
        {
            try
            {

                lblLDAPError.Visible = false;

                // The password mode must be set before ImportLDAPUsers runs. Because logic is
                // recreated each request, the choice does not carry over from earlier postbacks.
                if (rbPassFL.Checked)
                    logic.PassMode = ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.LDAPPasswordMode.FirstnameLastName;
                else if (rbPassRnd.Checked)
                    logic.PassMode = ZalneLix.ExtSrcMembershipImportLogic.ImportLogic.LDAPPasswordMode.Random;
                
                Application.Lock();

                // The module's portal: Application "PortalID" is set only by lbtnMigrate_Click, which no control starts.
                int portalId = PortalId;

                Application.UnLock();

                // The returned count is what the lblImportOK text reports.
                int res = logic.ImportLDAPUsers(tbDomain.Text, tbDomainUser.Text, tbDomainUserPass.Text, portalId);

                pnlLDAPControl.Controls.Add(new
                                            LiteralControl(string.Format("{0}",
                                          string.Format(Localization.GetString("lblImportOK",
                                          this.LocalResourceFile), res))));

            }
            catch (Exception ex)
            {
                logic.WriteStringWithDateToFile("Error -> " + ex.Message);
                lblLDAPError.Text = Localization.GetString("lblError", this.LocalResourceFile) + " " + ex.Message;
                lblLDAPError.Visible = true;
            }
        }

        private void rbMySql_CheckedChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The schema is reloaded first so the column lists hold items for the template's saved
        /// values to select. If the schema read fails, its error is shown, but the template still
        /// loads.
        /// </summary>
        private void ManageTemplates1_OnItemSelectChange(Object sender, System.EventArgs e)
        {

            lnbGetSchema_Click(sender, e);

            ManageTemplates1.LoadTemplate();
            ManageTemplates1.SetFormValues();
        }

        /// <summary>
        /// Binds every portal role to the checkbox list. RoleName is the visible text and RoleID is
        /// the item value that ReturnSelectedRoles writes out.
        /// </summary>
        private void GetAdditionalRoles()
        {
            RoleController roleController = new RoleController();
            System.Collections.ArrayList roles = roleController.GetPortalRoles(PortalId);

            try
            {
                cblAdditionalRoles.DataTextField = "RoleName";
                cblAdditionalRoles.DataValueField = "RoleID";
                cblAdditionalRoles.DataSource=roles;
                cblAdditionalRoles.DataBind();
            }
            finally
            {
                
            }
        }

        /// <summary>
        /// Builds an XML fragment of the checked roles. For example, with roles 3 and 7 checked it
        /// gives &lt;ROLES&gt;&lt;ROLE ROLEID="3" /&gt;&lt;ROLE ROLEID="7" /&gt;&lt;/ROLES&gt;. The
        /// list order decides the element order.
        /// </summary>
        protected string ReturnSelectedRoles
        {
            get
            {
                // Set up string
                StringBuilder RolesXML = new StringBuilder();
                
                // Loop through collection to fetch all selected items
                int i;
                RolesXML.Append("<ROLES>");

                for (i=0;i<cblAdditionalRoles.Items.Count;i++)
                {
                    if (cblAdditionalRoles.Items[i].Selected==true)
                    {
                        RolesXML.Append("<ROLE ROLEID=\"" + cblAdditionalRoles.Items[i].Value.ToString() +  "\" />");
                    }
                }
                RolesXML.Append("</ROLES>");

                // With nothing checked, an empty string is returned instead of the empty wrapper,
                // so the "roles" schedule setting is blank.
                if (RolesXML.ToString()=="<ROLES></ROLES>")
                {
                    return "";
                }
                else
                {
                    return RolesXML.ToString();
                }
                
            }
        }
    
        /// <summary>
        /// Works out which address fields the portal profile marks as required and stores a "Y" or
        /// "N" flag per field in settings for the Is...Required getters.
        /// </summary>
        private void GetRequiredProfileFields()
        {

            // All eight flags are reset to "N" first, so a property that stopped being required,
            // or one missing from the portal, reads as optional. A null collection leaves all
            // eight as "N".
            settings["addressstreet"] = "N";
            settings["addresscity"] = "N";
            settings["addresscountry"] = "N";
            settings["addressregion"] = "N";
            settings["addresspostal"] = "N";
            settings["addresstelephone"] = "N";
            settings["addresscell"] = "N";
            settings["addressfax"] = "N";


            ProfilePropertyDefinitionCollection profileProperties = ProfileController.GetPropertyDefinitionsByPortal(PortalId);
            if (profileProperties != null)
            {
                foreach (ProfilePropertyDefinition profProperty in profileProperties)
                {

                    // Names are compared case-insensitively, so a property named "postalcode"
                    // still matches PostalCode. A property is tested against the names in order
                    // and stops at its first match. Properties with other names are ignored.
                    if (profProperty.PropertyName.ToLower().Equals("Street".ToLower()))
                    {
                        if (profProperty.Required == true) settings["addressstreet"] = "Y";
                    }
                    else
                        if (profProperty.PropertyName.ToLower().Equals("City".ToLower()))
                    {
                        if (profProperty.Required == true) settings["addresscity"] = "Y";
                    }
                    else
                        if (profProperty.PropertyName.ToLower().Equals("Country".ToLower()))
                    {
                        if (profProperty.Required == true) settings["addresscountry"] = "Y";
                    }
                    else
                        if (profProperty.PropertyName.ToLower().Equals("Region".ToLower()))
                    {
                        if (profProperty.Required == true) settings["addressregion"] = "Y";
                    }
                    else
                        if (profProperty.PropertyName.ToLower().Equals("PostalCode".ToLower()))
                    {
                        if (profProperty.Required == true) settings["addresspostal"] = "Y";
                    }
                    else
                        if (profProperty.PropertyName.ToLower().Equals("Telephone".ToLower()))
                    {
                        if (profProperty.Required == true) settings["addresstelephone"] = "Y";
                    }
                    else
                        if (profProperty.PropertyName.ToLower().Equals("Cell".ToLower()))
                    {
                        if (profProperty.Required == true) settings["addresscell"] = "Y";
                    }
                    else
                        if (profProperty.PropertyName.ToLower().Equals("Fax".ToLower()))
                    {
                        if (profProperty.Required == true) settings["addressfax"] = "Y";
                    }


                }
            }        
        }

        /// <summary>
        /// Turns each character into its lowercase hex code, padded to at least two digits. For
        /// example, "Ab" becomes "41" + "62" = "4162", and a newline (10) becomes "0a". Characters
        /// above 0xFF produce three or four digits.
        /// </summary>
        public string StringToHex(string sInput)
        {      
           string sOutput = "";
           char[] aInputChars = sInput.ToCharArray();
           for (int i = 0; i < aInputChars.Length; i++)
           {
              // Builds the result by repeated string concatenation, one piece per input character.
              sOutput += Convert.ToString((int)aInputChars[i], 16).PadLeft(2, '0');
           }      
           return sOutput;
        }

        /// <summary>
        /// Creates an enabled schedule item for the scheduled task type named below, and reads back
        /// the newest schedule item. It stores the current column mapping, connection and import
        /// options on that item as named settings. Any exception, including bad numbers or a
        /// missing suffix, is reported in lblAddImportToScheduleError.
        /// </summary>
        private void cmdAddImportToSchedule_Click(object sender, EventArgs e)
        {
            try
            {

                ScheduleItem si = new ScheduleItem();

                // This is an assembly-qualified type name, written as the type followed by a comma
                // and the assembly name.
                si.TypeFullName = "ZalneLix.ExtSrcMembershipImport.ScheduledTasks.SchedulerSQLLDAP," +
                    "ZalneLix.ExtSrcMembershipImport";

                // Empty text is tested first because Convert.ToInt32("") throws. For example, "-5"
                // gives 0 and "15" gives 15, while non-numeric text throws and lands in the catch.
                if (txtTimeLapseI.Text == "" || txtTimeLapseI.Text == "0" || Convert.ToInt32(txtTimeLapseI.Text ) < 1)
                    si.TimeLapse = 0;
                else
                    si.TimeLapse = Convert.ToInt32(txtTimeLapseI.Text);


                si.TimeLapseMeasurement = ddlTimeLapseMeasurementI.SelectedItem.Value;

                // Unlike the interval above, a negative retry value such as "-3" is stored as -3.
                if (txtRetryTimeLapseI.Text == "" || txtRetryTimeLapseI.Text == "0")
                    si.RetryTimeLapse =0;
                else
                    si.RetryTimeLapse = Convert.ToInt32(txtRetryTimeLapseI.Text);
                
                si.RetryTimeLapseMeasurement = ddlRetryTimeLapseMeasurementI.SelectedItem.Value;
                // The selected value must be numeric; otherwise Convert throws before any schedule
                // is added.
                si.RetainHistoryNum = Convert.ToInt32(ddlRetainHistoryNumI.SelectedItem.Value);
                si.AttachToEvent = ddlAttachToEventI.SelectedItem.Value;
                si.Enabled = true;

                string fn = ddlFirstN.SelectedValue;
                string ln = ddlLastN.SelectedValue;
                string un = ddlUserN.SelectedValue;
                string pass = ddlPass.SelectedValue;
                string email = ddlEmail.SelectedValue;
                string web = ddlWebsite.SelectedValue;
                string im = ddlIM.SelectedValue;
                string street = ddlStreet.SelectedValue;
                string unit = ddlUnit.SelectedValue;
                string city = ddlCity.SelectedValue;
                string country = ddlCountry.SelectedValue;
                string region = ddlRegion.SelectedValue;
                string zip = ddlZip.SelectedValue;
                string phone = ddlPhone.SelectedValue;
                string cell = ddlCell.SelectedValue;
                string fax = ddlFax.SelectedValue;
                string loc = cboLocale.SelectedValue;
                string timezone = cboTimeZone.SelectedValue;
                string notif = cbSendNotif.Checked.ToString();
                // Backslashes in the physical path are doubled. For example, a path ending in
                // Modules\Import becomes Modules\\Import.
                string path = Server.MapPath(ModulePath).Replace(@"\",@"\\");
                // Double quotes are removed, the text is HTML-encoded, and then backslashes are
                // doubled. For example, Server=.\SQL;User=a&b becomes Server=.\\SQL;User=a&amp;b.
                String cs = Server.HtmlEncode(txtConnectionString.Text.Replace("\"", "")).Replace(@"\", @"\\");
                // The hex text holds only 0-9 and a-f. The stored SQL therefore has no quotes,
                // backslashes or markup characters, and the encode and replace steps leave it as
                // is.
                String sql = Server.HtmlEncode(StringToHex(txtSql.Text)).Replace(@"\", @"\\");
                String dbType = actualDatabaseSource.ToString();
                string selectedPortal = PortalId.ToString();
                string randomPassword = cbRandomPassword.Checked.ToString();
                string selectedRoles = ReturnSelectedRoles;
                // GetLeftPart(UriPartial.Authority) keeps only the scheme, host and port. The
                // module path and handler name are then appended, ending with "?".
                string url = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + ModulePath + "esmiah.ashx?";
                string authorized = cbAuthorizedOnOff.Checked.ToString();
                string dpl="";

                // When more than one of these buttons is checked, the later assignment wins. With
                // none checked, dpl stays empty.
                if (rbDoNotImport.Checked) dpl="1;";
                if (rbEksportToFile.Checked) dpl="2;";
                if (rbImportWithSuffix.Checked)
                {
                    // The suffix check throws before AddSchedule, so a missing suffix creates no
                    // schedule item.
                    if (txtSuffix.Text == String.Empty) 
                    { 
                        throw new ApplicationException("Please set username's suffix");
                    }
                    else
                        dpl="3;" + txtSuffix.Text;

                }

                // The new item's id is not taken from this call; it is found below from the full
                // schedule list.
                SchedulingProvider.Instance().AddSchedule(si);

                ArrayList arr = SchedulingProvider.Instance().GetSchedule();

                int maxid = 0;
                
                // Picks the item with the largest ScheduleID, which is taken to be the one just
                // added. For example, with ids 3, 7 and 5 it picks 7. Starting from arr[0] means
                // an empty list throws into the catch.
                ScheduleItem itm = (ScheduleItem)arr[0];
                for (int i = 0; i < arr.Count; i++)
                {
                    ScheduleItem itm1 = (ScheduleItem)arr[i];

                    if (itm1.ScheduleID > maxid)
                    {
                        itm = itm1;
                        maxid = itm1.ScheduleID;
                    }
                }

                // Each value is stored under a short key on the found item, in the same form as
                // the variables above; booleans are stored as "True" or "False".
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "fn", fn);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "ln", ln);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "un", un);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "pass", pass);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "email", email);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "web", web);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "im", im);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "street", street);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "unit", unit);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "city", city);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "country", country);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "reg", region);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "zip", zip);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "phone", phone);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "cell", cell);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "fax", fax);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "loc", loc);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "time", timezone);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "notif", notif);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "path", path);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "path", path);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "cs", cs);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "sql", sql);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "dbType", dbType);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "portalId", selectedPortal);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "randomPass", randomPassword);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "roles", selectedRoles);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "url", url);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "auth", authorized);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "dpl", dpl);
                SchedulingProvider.Instance().AddScheduleItemSetting(itm.ScheduleID, "psfx", tbPassSuffix.Text);
            }
            catch (Exception exc)       
            {
                // The error text comes from Utils.GetErrorFullInfo, and the label is made visible
                // only when this handler fails.
                lblAddImportToScheduleError.Text = Utils.GetErrorFullInfo(exc);
                lblAddImportToScheduleError.Visible = true;
            }
        }
	}
}
