/*
 * Runs a step-by-step editor for export templates stored as .ept files, along with a list for
 * creating, editing and deleting them. The wizard's state (current step, template being edited,
 * chosen portal, edit mode) lives in Session, so it survives postbacks. Step 0 shows the list,
 * steps 1–5 each edit the fields of one export type (user, role, user-role, profile, custom
 * table), and step 6 is the final step before saving. Moving past step 6 saves the template under
 * the typed name and goes back to the list. On each step, the client script updateConfig() runs
 * before the postback, and storeFields parses the hidden field it fills into ExportField entries.
 * These entries are keyed by portal and type.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using System.IO;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using ZalneLix.UMS.Tools;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Profile;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using ZalneLix.UMS.DAL;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Roles;
using ZalneLix.UMS.BLL;
using System.Text;
using System.Web.Hosting;
namespace ZalneLix.UMS.UI.UserControls
{
    public abstract class UMS_ExportTemplates : PortalModuleBase
    {
        #region Controls

        protected Literal _litPanels;
        protected HiddenField _hfConfig;
        protected Panel _pnlExportTemplatesList;
        protected ListBox _lbxExportTemplates;
        protected DotNetNuke.UI.WebControls.CommandButton _cmdNewExportTemplate;
        protected DotNetNuke.UI.WebControls.CommandButton _cmdEditExportTemplate;
        protected DotNetNuke.UI.WebControls.CommandButton _cmdDeleteExportTemplate;
        protected Panel _pnlExportTemplatesEditor;
        protected LinkButton _lnkBack;
        protected LinkButton _lnkNext;
        protected DropDownList _ddlPortal;
        protected TextBox _txbTemplateName;
        protected HtmlTableRow _trStep1;
        protected HtmlTableRow _trStep2;
        protected HtmlTableRow _trStep3;
        protected HtmlTableRow _trStep4;
        protected HtmlTableRow _trStep5;
        protected HtmlTableRow _trStep6;
        protected HtmlTableRow _trPanels;
        protected HyperLink _lnkIncludeAll;
        protected HyperLink _lnkExcludeAll;
        protected DropDownList _ddlStep5ExternalTables;
        protected Panel _pnlStep5ExternalTables;

        #endregion Controls

        #region Properties

        /// <summary>
        /// Wizard position in Session: 0 means the list view, 1–6 are editor steps, and a missing
        /// value counts as 0.
        /// </summary>
        private int currentStep
        {
            get
            {
                if (Session["UMSExportTemplateEditStep"] == null)
                    return 0;

                return int.Parse(Session["UMSExportTemplateEditStep"].ToString());
            }
            set
            {
                Session["UMSExportTemplateEditStep"] = value;
            }
        }

        /// <summary>
        /// When Session holds nothing, a fresh template is returned but not stored, so callers
        /// change the returned object and then assign it back to keep the changes.
        /// </summary>
        private ExportTemplate currentTemplate
        {
            get
            {
                if (Session["UMSExportTemplate"] != null)
                    return Session["UMSExportTemplate"] as ExportTemplate;

                return new ExportTemplate();
            }
            set
            {
                Session["UMSExportTemplate"] = value;
            }
        }

        /// <summary>
        /// Portal whose fields are being edited. Fields are stored per portal, so one template can
        /// hold field sets for several portals.
        /// </summary>
        private int currentPortalID
        {
            get
            {
                if (Session["UMSExportTemplateCurrPortalID"] == null)
                    return 0;

                return int.Parse(Session["UMSExportTemplateCurrPortalID"].ToString());
            }
            set
            {
                Session["UMSExportTemplateCurrPortalID"] = value;
            }
        }

        /// <summary>
        /// Maps the current step to the field type it edits, e.g. step 4 maps to Profile. Steps 0
        /// and 6 have no panels and fall back to User.
        /// </summary>
        private ExportFieldType currentExportFieldType
        {
            get
            {
                switch (currentStep)
                {
                    case 1:
                        return ExportFieldType.User;
                    case 2:
                        return ExportFieldType.Role;
                    case 3:
                        return ExportFieldType.UserRole;
                    case 4:
                        return ExportFieldType.Profile;
                    case 5:
                        return ExportFieldType.CustomTable;
                    default:
                        return ExportFieldType.User;
                }
            }
        }

        /// <summary>
        /// True while an existing template is being edited. newBaseField uses it to decide whether
        /// fields not yet in the template start checked.
        /// </summary>
        private bool editMode
        {
            get
            {
                if (Session["UMSExportTemplateEditMode"] == null)
                    return false;

                return bool.Parse(Session["UMSExportTemplateEditMode"].ToString());
            }
            set
            {
                Session["UMSExportTemplateEditMode"] = value;
            }
        }

        #endregion Properties

        #region "Event Handlers"

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new EventHandler(this.Page_Load);
            _cmdNewExportTemplate.Click += _cmdNewExportTemplate_Click;
            _cmdEditExportTemplate.Click += _cmdEditExportTemplate_Click;
            _cmdDeleteExportTemplate.Click += _cmdDeleteExportTemplate_Click;
            _lnkNext.Click += _lnkNext_Click;
            _lnkBack.Click += _lnkBack_Click;
            _ddlPortal.SelectedIndexChanged += _ddlPortal_SelectedIndexChanged;
            _ddlStep5ExternalTables.SelectedIndexChanged += _ddlStep5ExternalTables_SelectedIndexChanged;
        }

        private void _ddlStep5ExternalTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            // "-1" is the "please select" entry that bindExternalTables puts first, so picking it
            // leaves the boxes and the template unchanged.
            if (_ddlStep5ExternalTables.SelectedValue == "-1")
                return;
            // getBaseFields reads the selected table id straight from this dropdown, so the boxes
            // show that table's columns. Afterwards the table's display name is stored on the
            // template.
            bindBoxes(currentExportFieldType);
            var eT = currentTemplate;
            var item = _ddlStep5ExternalTables.Items.FindByValue(_ddlStep5ExternalTables.SelectedValue);
            if (item != null)
            {
                eT.CustomTableName = item.Text;
                currentTemplate = eT;
            }
        }

        #endregion

        #region "Event Handlers"

        /// <summary>
        /// Page_Load runs when the control is loaded
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Client handlers are attached only once. updateConfig() fills _hfConfig before
                // the Next, Back and portal-change postbacks, and checkAllFields toggles every
                // Included checkbox.
                if (!Page.IsPostBack)
                {
                    _lnkNext.Attributes.Add("onclick", "updateConfig();");
                    _lnkBack.Attributes.Add("onclick", "updateConfig();");
                    _ddlPortal.Attributes.Add("onchange", "updateConfig();");
                    _lnkIncludeAll.Attributes.Add("onclick", "checkAllFields(true);");
                    _lnkExcludeAll.Attributes.Add("onclick", "checkAllFields(false);");
                    loadTemplates();
                    var pc = new DotNetNuke.Entities.Portals.PortalController();

                    _ddlPortal.DataSource = pc.GetPortals();
                    _ddlPortal.DataBind();
                    // The portal list starts on the module's own portal, and the session value is
                    // reset to match.
                    _ddlPortal.SelectedValue = PortalId.ToString();
                    currentPortalID = PortalId;
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        protected void _cmdDeleteExportTemplate_Click(object sender, EventArgs e)
        {
            if (_lbxExportTemplates.SelectedItem == null)
                return;

            // Path.GetFileName keeps only the name part of the selected item, so the file deleted
            // is always inside the export templates folder with the .ept extension.
            var path = HostingEnvironment.MapPath(Consts._path_Templates_Export + Path.GetFileName(_lbxExportTemplates.SelectedItem.ToString()) + ".ept");

            if (path != null) File.Delete(path);

            loadTemplates();
            // Other controls on the page that list export templates are refreshed so they stop
            // offering the deleted one.
            updateOtherControls();
        }

        protected void _cmdEditExportTemplate_Click(object sender, EventArgs e)
        {
            if (_lbxExportTemplates.SelectedItem == null)
                return;

            // The list's values are file names without the extension. The same name fills the name
            // box, so saving at the end overwrites the file that was loaded.
            _txbTemplateName.Text = _lbxExportTemplates.SelectedValue;
            currentTemplate = ExportTemplate.Load(Path.GetFileName(_lbxExportTemplates.SelectedValue));
            editMode = true;
            navigate(1);
        }

        protected void _cmdNewExportTemplate_Click(object sender, EventArgs e)
        {
            currentTemplate = new ExportTemplate();
            _txbTemplateName.Text = string.Empty;
            editMode = false;
            navigate(1);
        }

        protected void _lnkBack_Click(object sender, EventArgs e)
        {
            // Going back from step 1 gives step 0, which shows the template list again.
            navigate(currentStep - 1);
        }

        protected void _lnkNext_Click(object sender, EventArgs e)
        {
            // Step 6 shows no field panels, so there is nothing to store when leaving it.
            if (currentStep < 6)
                storeFields();

            navigate(currentStep + 1);
        }

        protected void _ddlPortal_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Fields are stored while currentPortalID still holds the portal being left. Only then
            // is the new portal chosen and its boxes built.
            storeFields();
            currentPortalID = int.Parse(_ddlPortal.SelectedValue);
            bindBoxes(currentExportFieldType);
        }

        #endregion

        #region Methods

        private void loadTemplates()
        {
            string p = HttpContext.Current.Server.MapPath(Consts._path_Templates_Export);
            if (!Directory.Exists(p))
                Directory.CreateDirectory(p);

            // Only *.ept files are listed. Each item shows the bare file name and uses it as its
            // value too.
            string[] files = Directory.GetFiles(p, "*.ept");

            _lbxExportTemplates.Items.Clear();

            foreach (string file in files)
                _lbxExportTemplates.Items.Add(new ListItem(Path.GetFileNameWithoutExtension(file), Path.GetFileNameWithoutExtension(file)));
        }

        private void navigate(int step)
        {
            // Step 7 is never shown: it saves the template under the name typed into the text box
            // and wraps to 0, so the list reappears with the saved file.
            if (step == 7)
            {
                step = 0;
                currentTemplate.Save(Path.GetFileName(_txbTemplateName.Text));
                loadTemplates();
                updateOtherControls();
            }

            currentStep = step;

            _pnlExportTemplatesList.Visible = (step == 0);
            _pnlExportTemplatesEditor.Visible = (step > 0);
            _trStep1.Visible = (currentStep == 1);
            _trStep2.Visible = (currentStep == 2);
            _trStep3.Visible = (currentStep == 3);
            _trStep4.Visible = (currentStep == 4);
            _trStep5.Visible = (currentStep == 5);
            _trStep6.Visible = (currentStep == 6);
            // The field panels and the include/exclude links' row appear only on steps 1–5.
            _trPanels.Visible = (currentStep > 0 && currentStep < 6);
            _pnlStep5ExternalTables.Visible = (currentStep == 5);

            if (currentStep == 5)
                bindExternalTables();

            if (currentStep > 0 && currentStep < 6)
                bindBoxes(currentExportFieldType);
        }

        private void bindExternalTables()
        {
            var dr = DataProvider.Instance().ZalneLix_UMS_ExternalTablesGetAll();
            var dt = Globals.ConvertDataReaderToDataTable(dr);

            _ddlStep5ExternalTables.DataTextField = "name";
            _ddlStep5ExternalTables.DataValueField = "id";
            _ddlStep5ExternalTables.DataSource = dt;
            _ddlStep5ExternalTables.DataBind();
            // The placeholder is added after DataBind, because binding replaces the list items.
            _ddlStep5ExternalTables.Items.Insert(0,
                new ListItem(Localization.GetString("PleaseSelect.Text", LocalResourceFile), "-1"));
        }

        private void bindBoxes(ExportFieldType type)
        {
            List<ExportField> baseFields = getBaseFields(type);
            // Fields already in the template come first, in their stored order. Base fields the
            // template doesn't yet hold are added after them, so newly available fields still show
            // up.
            List<ExportField> fromTemp = currentTemplate.GetExportFields(currentPortalID, type);

            _litPanels.Text = string.Empty;

            //check if alredy contain added
            foreach (var bf in baseFields)
            {
                if (currentTemplate.GetExportField(currentPortalID, type, bf.FieldName) == null)
                    fromTemp.Add(bf);
            }

            foreach (var f in fromTemp)
            {
                addDragBox(f.FieldName, f.ColumnName, f.FieldId, f.Incluted);
            }
        }

        private List<ExportField> getBaseFields(ExportFieldType type)
        {
            List<ExportField> bf = new List<ExportField>();

            if (type == ExportFieldType.User)
            {
                // Fixed user columns get ids 1–11 in this order. Profile properties for the chosen
                // portal follow, using their PropertyDefinitionId as id.
                const string s = @"UserID;IsSuperUser;AffiliateID;DisplayName;CreatedDate;LastLoginDate;LastActivityDate;LastPasswordChangeDate;Username;Password;Email";
                int pi = 1;
                foreach (string f in s.Split(Convert.ToChar(";")))
                {
                    bf.Add(newBaseField(f, pi, type));
                    pi++;
                }

                var pc = ProfileController.GetPropertyDefinitionsByPortal(currentPortalID, false, false);
                foreach (ProfilePropertyDefinition p in pc)
                {

                    bf.Add(newBaseField(p.PropertyName, p.PropertyDefinitionId, type));
                }
            }
            
            if (type == ExportFieldType.Role)
            {
                const string s = @"RoleID;PortalID;RoleName;Description;ServiceFee;BillingFrequency;TrialPeriod;TrialFrequency;BillingPeriod;TrialFee;IsPublic;AutoAssignment";
                int i = 1;
                foreach (string f in s.Split(Convert.ToChar(";")))
                {
                    bf.Add(newBaseField(f, i, type));
                    i++;
                }
            }

            
            if (type == ExportFieldType.UserRole)
            {
                const string s = @"UserRoleID;UserID;RoleID;ExpiryDate;IsTrialUsed;RoleName;Username";
                int i = 1;
                foreach (string f in s.Split(Convert.ToChar(";")))
                {
                    bf.Add(newBaseField(f, i, type));
                    i++;
                }
            }

            
            if (type == ExportFieldType.Profile)
            {
                const string s = @"DataType;DefaultValue;IsDirty;Length;ModuleDefId;PortalId;PropertyCategory;PropertyDefinitionId;PropertyName;Required;ValidationExpression;ViewOrder;Visible;Visibility";
                int i = 1;
                foreach (string f in s.Split(Convert.ToChar(";")))
                {
                    bf.Add(newBaseField(f, i, type));
                    i++;
                }
            }

            
            // Custom-table columns are loaded only once a table id is selected, and they are
            // numbered from 1 in the order the data provider returns them.
            if (type == ExportFieldType.CustomTable && !string.IsNullOrEmpty(_ddlStep5ExternalTables.SelectedValue))
            {
                #region columns for selected table

                int s = Convert.ToInt32(_ddlStep5ExternalTables.SelectedValue);

                var dr = DataProvider.Instance().ZalneLix_UMS_ExternalTablesColumnsGetAll(s);
                var dt = Globals.ConvertDataReaderToDataTable(dr);

                var i = 1;

                foreach (DataRow drv in dt.Rows)
                {
                    bf.Add(newBaseField(drv["name"].ToString(), i, type));
                    i++;
                }

                #endregion
            }

            return bf;
        }

        private ExportField newBaseField(string name, int index, ExportFieldType type)
        {
            // New templates start with every base field included. In edit mode, fields the saved
            // template didn't hold start unchecked.
            return new ExportField()
            {
                ColumnName = name,
                FieldName = name,
                FieldId = index,
                Incluted = !editMode,
                PortalID = currentPortalID,
                Type = type
            };
        }

        private void addDragBox(string name, string columnName, int id, bool included)
        {
            // Element ids end with the field id, e.g. id 3 gives txtPropName3, chkPropInclude3 and
            // hfPropName3. The field name and column name are HTML-encoded before they go into the
            // markup.
            string s = "<div class=\"dragbox\" id=\"DropBox_" + id + "\" >";
            s += "<h2>" + HttpUtility.HtmlEncode(name) + "</h2>";
            s += "<div class=\"dragbox-content\" >";
            s += "Column/Node name: <input type=\"text\" id=\"txtPropName" + id + "\" value=\"" + HttpUtility.HtmlAttributeEncode(columnName) + "\">";
            s += "&nbsp;&nbsp;Included:  <input type=\"checkbox\" id=\"chkPropInclude" + id + "\" value=\"b\" ";
            if (included) s += "checked";
            s += " >";
            s += "<input type=\"hidden\" value=\"" + HttpUtility.HtmlAttributeEncode(name) + "\" id=\"hfPropName" + id + "\" />";
            s += "</div></div>";

            _litPanels.Text += s;
        }

        private void storeFields()
        {
            // All fields stored for the current portal and type are removed first, so the posted
            // panels replace them fully and repeat visits to a step never add duplicates.
            var t = currentTemplate;

            //delete eixisting type
            t.ExportFields.RemoveAll(p => p.PortalID == currentPortalID && p.Type == currentExportFieldType);

            string s = _hfConfig.Value;
            // Entries are split on "&nextProp&". Each one is "id|fieldName|columnName|included",
            // e.g. "3|Email|E-Mail|true" becomes FieldId 3, FieldName Email, ColumnName E-Mail,
            // included. Empty pieces are skipped.
            string[] panelValues = Regex.Split(s, "&nextProp&");

            var i = 0;
            foreach (string v in panelValues)
            {
                if (!string.IsNullOrEmpty(v))
                {
                    var arr = v.Split(Convert.ToChar("|"));
                    var ef = new ExportField();
                    ef.FieldId = Convert.ToInt32(arr[0]);
                    ef.FieldName = arr[1];
                    ef.ColumnName = arr[2];
                    ef.Incluted = Convert.ToBoolean(arr[3]);
                    // OrderID is the entry's position among the non-empty ones, which keeps the
                    // order the boxes were arranged in on the page.
                    ef.OrderID = i;
                    ef.Type = currentExportFieldType;
                    ef.PortalID = currentPortalID;

                    t.ExportFields.Add(ef);

                    i++;
                }
            }

            currentTemplate = t;
        }

        private void updateOtherControls()
        {
            // Sibling controls two levels up, named ctlActions and ctlExport, are asked to reload
            // their template lists. When one is missing it is simply skipped.
            var actions = Parent.Parent.FindControl("ctlActions") as UMS_Actions;
            if (actions != null)
                actions.BindExportTemplates();

            var export = Parent.Parent.FindControl("ctlExport") as UMS_Export;
            if (export != null)
                export.BindExportTemplates();
        }
        #endregion
    }
}
