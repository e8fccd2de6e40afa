/*
 * Lets a user build, save and delete column-mapping templates (.tpl files) that link columns of an
 * uploaded CSV or XLSX file to user, profile-property, user-role and role fields. Uploading a file
 * stores its header row in the session key "GALSALIX_MappingFieldsTemplate". refreshPrfiles then
 * rebinds every mapping dropdown from those headers, using column positions as item values. Saving
 * checks the form, joins the chosen positions into comma-separated schemas on a MappingTemplate
 * and writes it to the template folder. A file must be uploaded first: until then the dropdowns
 * stay empty and validateFields refuses to save. User-role rows added so far are kept in the
 * session key "TemplateMapUserRoles".
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.VisualBasic.FileIO;
using DotNetNuke.UI.Utilities;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Framework;

using ZalneLix.UMS.Tools;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;

namespace ZalneLix.UMS.UI.UserControls
{
    public class UMS_MappingTemplates : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        /// <summary>
        /// Controls declared in the .ascx markup; ASP.NET assigns them by matching ID, so each
        /// field name must match its markup ID.
        /// </summary>
        protected Panel _pnlMappingTemplatesList;
        protected Panel _pnlMappingTemplateEdit;
        protected ListBox _lbxMappingTemplates;
        protected DotNetNuke.UI.WebControls.CommandButton _cmdNewMappingTemplate;
        protected DotNetNuke.UI.WebControls.CommandButton _cmdDeleteMappingTemplate;
        protected DropDownList _ddlPortals;
        protected CheckBoxList _cblImportModes;
        protected System.Web.UI.WebControls.CheckBox _chkReadFirst;
        protected FileUpload _fuMappingFile;
        protected LinkButton _lnkStoreFields;
        protected CustomValidator _valInvalidFile;
        protected TextBox _txbTemplateName;
        protected LinkButton _lnkSaveTemplate;
        protected DropDownList _ddlMapUserId;
        protected DropDownList _ddlMapUserName;
        protected DropDownList _ddlMapEmail;
        protected DropDownList _ddlMapDisplayName;
        protected DropDownList _ddlMapPassword;
        protected DataList _dlMapProperties;
        protected DataList _dlMapUserRoles;
        protected DotNetNuke.UI.WebControls.CommandButton _cmdNewUserRole;
        protected HtmlTable _tblBasicUserData;
        protected HtmlTable _tblUserRoles;
        protected HtmlTable _tblRoleData;
        protected DropDownList _ddlMapRoleId;
        protected DropDownList _ddlMapRoleName;
        protected DropDownList _ddlMapRoleDesc;
        protected DropDownList _ddlMapRoleIsPublic;
        protected DropDownList _ddlMapRoleAutoAssignment;
        protected CustomValidator _valTemplate;

        #region Web Form Designer generated code

        /// <summary>
        /// Handlers are wired before base.OnInit, so Page_Load is already attached when the Load
        /// event fires.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Without this wiring none of the buttons, lists or data-bound handlers below would run,
        /// because no markup attributes point to them.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

            _lnkStoreFields.Click += new EventHandler(_lnkStoreFields_Click);
            _lnkSaveTemplate.Click += new EventHandler(_lnkSaveTemplate_Click);
            _cmdDeleteMappingTemplate.Click +=new EventHandler(_cmdDeleteMappingTemplate_Click);
            _cmdNewMappingTemplate.Click += new EventHandler(_cmdNewMappingTemplate_Click);
            _dlMapProperties.ItemDataBound += new DataListItemEventHandler(_dlMapProperties_ItemDataBound);
            _ddlPortals.SelectedIndexChanged += new EventHandler(_ddlPortals_SelectedIndexChanged);
            _cblImportModes.SelectedIndexChanged += new EventHandler(_cblImportModes_SelectedIndexChanged);
            _cmdNewUserRole.Click += new EventHandler(_cmdNewUserRole_Click);
            _dlMapUserRoles.ItemDataBound += new DataListItemEventHandler(_dlMapUserRoles_ItemDataBound);
        }
        
        #endregion

        private void Page_Load(object sender, System.EventArgs e)
        {
            // The upload button is registered for a full postback because a FileUpload does not
            // send its file during an asynchronous partial postback.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
                ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(_lnkStoreFields); 
            }

            // Runs only on the first request; later postbacks keep lists and selections through
            // view state.
            if (!IsPostBack)
            {
                bindTemplates();
                
                // Clears headers left from an earlier visit in this session, so the mapping
                // dropdowns start empty.
                Session.Remove("GALSALIX_MappingFieldsTemplate");

                ClientAPI.AddButtonConfirm(_cmdDeleteMappingTemplate, Localization.GetString("DeleteItem"));

                _ddlPortals.Items.Clear();

                PortalController oPortals = new PortalController();
                ArrayList allPortals = oPortals.GetPortals();

                foreach (PortalInfo oPortal in allPortals)
                {
                    _ddlPortals.Items.Add(new ListItem(oPortal.PortalName, oPortal.PortalID.ToString()));
                }

                // Preselects the portal this module belongs to; its profile properties are listed
                // next.
                _ddlPortals.SelectedValue = PortalId.ToString();

                // With no headers in session, this binds the property list for the selected portal
                // but leaves every mapping dropdown empty.
                refreshPrfiles();
            }
        }

        /// <summary>
        /// Lists template names (file name without extension, used as both text and value) of all
        /// files in the mapping folder. If the folder is missing it returns early, so the list box
        /// keeps whatever it showed before.
        /// </summary>
        private void bindTemplates()
        {
            ArrayList arrTemplates = new ArrayList();

            string mappingTemplateDir = HttpContext.Current.Server.MapPath(Consts._path_Templates_Mapping);

            if (!Directory.Exists(mappingTemplateDir))
                return;
            string[] arrFiles = Directory.GetFiles(mappingTemplateDir);

            foreach (string tplName in arrFiles)
            {
                // The extension check ignores case, so "Staff.TPL" is listed as "Staff".
                if (Path.GetExtension(tplName).ToLower() != ".tpl")
                    continue;
                arrTemplates.Add(new ListItem(Path.GetFileNameWithoutExtension(tplName), Path.GetFileNameWithoutExtension(tplName)));
            }

            _lbxMappingTemplates.DataSource = arrTemplates;
            _lbxMappingTemplates.DataBind();
        }

        /// <summary>
        /// Starts a blank template: clears the name and the uploaded headers, then swaps the list
        /// panel for the edit panel and empties the dropdowns.
        /// </summary>
        protected void _cmdNewMappingTemplate_Click(object sender, EventArgs e)
        {
            _txbTemplateName.Text = string.Empty;
            Session.Remove("GALSALIX_MappingFieldsTemplate");
            _pnlMappingTemplatesList.Visible = false;
            _pnlMappingTemplateEdit.Visible = true;
            refreshPrfiles();
        }

        /// <summary>
        /// Deletes the selected template file. The name check keeps the built path inside the
        /// template folder before File.Delete runs.
        /// </summary>
        protected void _cmdDeleteMappingTemplate_Click(object sender, EventArgs e)
        {
            if (_lbxMappingTemplates.SelectedIndex == -1)
                return;
            if (!isValidTemplateName(_lbxMappingTemplates.SelectedValue))
                return;
            string filePath = MapPath(Consts._path_Templates_Mapping + _lbxMappingTemplates.SelectedValue + ".tpl");
            File.Delete(filePath);
            bindTemplates();
        }
        
        /// <summary>
        /// Stores field mappings as column positions. Example: headers Id,Login,Mail,Name,Pwd
        /// mapped in order give a users schema "0,1,2,3,4". Each profile property then appends its
        /// position, or "-1" if left at the placeholder.
        /// </summary>
        protected void _lnkSaveTemplate_Click(object sender, EventArgs e)
        {
            if (!validateFields())
            {
                _valTemplate.IsValid = false;
                return;
            }

            MappingTemplate values = new MappingTemplate();

            // The visible tables follow the import modes chosen in _cblImportModes, so only the
            // sections the user enabled are saved.
            if (_tblBasicUserData.Visible)
            {   
                values._usersSchema = _ddlMapUserId.SelectedValue + ","
                                   + _ddlMapUserName.SelectedValue + ","
                                   + _ddlMapEmail.SelectedValue + ","
                                   + _ddlMapDisplayName.SelectedValue + ","
                                   + _ddlMapPassword.SelectedValue;
                DropDownList ddlMapField;
                foreach (DataListItem dti in _dlMapProperties.Items)
                {
                    ddlMapField = dti.FindControl("_ddlMapField") as DropDownList;
                    if (ddlMapField != null)
                    {
                        values._usersSchema += "," + ddlMapField.SelectedValue;
                    }
                }

                // User-role mappings are saved only inside the user section; that is why choosing
                // "UR" also turns on "U".
                if (_tblUserRoles.Visible && _dlMapUserRoles.Items.Count > 0)
                {
                    DropDownList roleDDL, efDateDDL, exDateDDL;

                    foreach (DataListItem dtiUserRole in _dlMapUserRoles.Items)
                    {
                        roleDDL = dtiUserRole.FindControl("_ddlMapUserRole") as DropDownList;
                        efDateDDL = dtiUserRole.FindControl("_ddlEffectiveDate") as DropDownList;
                        exDateDDL = dtiUserRole.FindControl("_ddlExpiryDate") as DropDownList;

                        if (roleDDL == null || efDateDDL == null || exDateDDL == null)
                            continue;

                        // Each role row becomes "role|effective|expiry" with a trailing comma.
                        values._usersRolesSchema += roleDDL.SelectedValue + "|" + efDateDDL.SelectedValue + "|" + exDateDDL.SelectedValue + ",";
                    }
                    // Strips the last trailing comma, e.g. "5|6|7,8|-1|-1," becomes
                    // "5|6|7,8|-1|-1".
                    values._usersRolesSchema = values._usersRolesSchema.Remove(values._usersRolesSchema.Length-1);
                }
            }

            if (_tblRoleData.Visible)
            {
                // Role schema order is id, name, description, is-public, auto-assignment, each a
                // column position or "-1".
                values._rolesSchema = _ddlMapRoleId.SelectedValue + ","
                                   + _ddlMapRoleName.SelectedValue + ","
                                   + _ddlMapRoleDesc.SelectedValue + ","
                                   + _ddlMapRoleIsPublic.SelectedValue + ","
                                   + _ddlMapRoleAutoAssignment.SelectedValue;
            }

            // Saved with the template so the import knows whether the first row of the file holds
            // data.
            values._readFirstRow = _chkReadFirst.Checked;

            // The name was already checked by validateFields, so it is a plain file name in the
            // template folder.
            values.SaveTemplate(_txbTemplateName.Text, Consts._path_Templates_Mapping);

            // After saving, the uploaded headers are dropped and the list view is refreshed to
            // show the new template.
            Session.Remove("GALSALIX_MappingFieldsTemplate");
            _pnlMappingTemplatesList.Visible = true;
            _pnlMappingTemplateEdit.Visible = false;

            bindTemplates();
        }
 
        /// <summary>
        /// Reads only the header row of the uploaded file into the session; the data rows are not
        /// read here.
        /// </summary>
        protected void _lnkStoreFields_Click(object sender, EventArgs e)
        {            
            if (Path.GetExtension(_fuMappingFile.PostedFile.FileName).ToUpper() == ".CSV")
            {
                TextFieldParser oReader = new TextFieldParser(_fuMappingFile.PostedFile.InputStream);
                // Make remember to fill in with the correct delimiter. For example, if ";" 
                // is used as a delimiter in a file, fill "new string[] { "," }" with ";"
                oReader.TextFieldType = FieldType.Delimited;
                oReader.SetDelimiters(new string[] { "," });
                // Read the first file as data field names. 
                string[] arrDataFields;
                try
                {
                    // If the header line is malformed, the exception is swallowed and the session
                    // keeps its earlier headers, if any.
                    arrDataFields = oReader.ReadFields();
                    Session["GALSALIX_MappingFieldsTemplate"] = arrDataFields;
                }
                catch (MalformedLineException) { }
            }
            else if (Path.GetExtension(_fuMappingFile.PostedFile.FileName).ToUpper() == ".XLSX")
            {
                // Opens the workbook read-only and uses only the first sheet in workbook order and
                // only the first row element of its sheet data.
                SpreadsheetDocument xlDoc = SpreadsheetDocument.Open(_fuMappingFile.PostedFile.InputStream, false);
                try
                {
                    IEnumerable<Sheet> sheets = xlDoc.WorkbookPart.Workbook.Descendants<Sheet>();
                    var sheetCount = sheets.Count();
                    WorksheetPart worksheetPart = (WorksheetPart) xlDoc.WorkbookPart.GetPartById(sheets.First().Id);
                    IEnumerable<OpenXmlElement> rows = worksheetPart.Worksheet.GetFirstChild<SheetData>().Elements<OpenXmlElement>();
                    SharedStringTablePart sstpart = xlDoc.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                    SharedStringTable sst = sstpart != null ? sstpart.SharedStringTable : null;

                    foreach (Row xlRow in rows)
                    {
                        // j counts only cells stored in the XML, so if B1 has no cell, C1's header
                        // gets position 1. Column letters and positions then differ.
                        string[] arrRow = new string[xlRow.Elements().Count()];
                        int j = 0;
                        foreach (Cell c in xlRow.Elements<Cell>())
                        {
                            // Values are captured only when the first stored row is row 1;
                            // otherwise arrRow stays full of nulls and is still stored below.
                            if (xlRow.RowIndex == 1)
                            {                            
                                string cellValue = "";
                                if (c.DataType != null && c.DataType == CellValues.SharedString)
                                {
                                    // For shared-string cells the stored text is an index into the
                                    // workbook's shared string table; the header text is read from
                                    // that entry.
                                    cellValue = sst.ChildElements[Convert.ToInt32(c.CellValue.Text)].InnerText;
                                }
                                else
                                {
                                    if (c.CellValue != null)
                                        cellValue = c.CellValue.Text;
                                }

                                arrRow[j] = cellValue;
                                j++;
                            }
                            
                        }
                        
                        Session["GALSALIX_MappingFieldsTemplate"] = arrRow;
                        
                        // Stops after the first row, because only the header names are needed.
                        break;
                    }
                }
                finally
                {
                    // The document is disposed even if reading the sheet throws.
                    if (xlDoc != null)
                        ((IDisposable)xlDoc).Dispose();
                }
            }    
            else
            {
                // Any other extension marks the file as invalid; the headers already in session
                // stay in place.
                _valInvalidFile.IsValid = false;
            }

            // Rebinds all dropdowns so they list the newly read headers; earlier selections are
            // lost.
            refreshPrfiles();
        }

        protected void _ddlPortals_SelectedIndexChanged(object sender, EventArgs e)
        {
            refreshPrfiles();
        }

        /// <summary>
        /// Rebuilds every mapping dropdown from the session headers and rebinds the property and
        /// user-role lists. Their ItemDataBound handlers fill the dropdowns inside each row.
        /// </summary>
        private void refreshPrfiles()
        {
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
            
            // The listed properties depend on the portal chosen in _ddlPortals, so changing the
            // portal calls this method again.
            ProfilePropertyDefinitionCollection properties = ProfileController.GetPropertyDefinitionsByPortal(int.Parse(_ddlPortals.SelectedValue), false, false);
            _dlMapProperties.DataSource = properties;
            _dlMapProperties.DataBind();

            // Restores the user-role rows added so far; with none in session, the list binds
            // empty.
            _dlMapUserRoles.DataSource = Session["TemplateMapUserRoles"] as ArrayList ?? new ArrayList();
            _dlMapUserRoles.DataBind();
        }

        /// <summary>
        /// Fills a list with a "-1" placeholder item followed by one item per header, valued by
        /// position. Example: headers ["Login","Mail"] give (-1, select), ("Login","0"),
        /// ("Mail","1"). With no headers in session the list is left empty.
        /// </summary>
        private void bindMapFieldsToDdl(ListControl ddl)
        {
            ddl.Items.Clear();
            
            if (Session["GALSALIX_MappingFieldsTemplate"]== null)
                return;

            string[] arrFields = ((string[])Session["GALSALIX_MappingFieldsTemplate"]);
            int i = 0;

            ddl.Items.Add(new ListItem(Utils.GetGlobalResource("DDLSelect"),"-1"));
            foreach (string field in arrFields)
            {
                ddl.Items.Add(new ListItem(field, i.ToString()));
                i++;
            }
        }

        protected void _dlMapProperties_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            DropDownList _ddlMapField = e.Item.FindControl("_ddlMapField") as DropDownList;
            if (_ddlMapField != null)
            {
                bindMapFieldsToDdl(_ddlMapField);
            }
            
            string propertyName = _dlMapProperties.DataKeys[e.Item.ItemIndex].ToString();
        }

        /// <summary>
        /// Selecting user roles forces the user mode on, because role rows are saved only with user
        /// data. The three mapping tables then show or hide to match the checked modes.
        /// </summary>
        protected void _cblImportModes_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_cblImportModes.Items.FindByValue("UR").Selected)
                _cblImportModes.Items.FindByValue("U").Selected = true;
            
            _tblRoleData.Visible = _cblImportModes.Items.FindByValue("R").Selected;
            _tblBasicUserData.Visible = _cblImportModes.Items.FindByValue("U").Selected;
            _tblUserRoles.Visible = _cblImportModes.Items.FindByValue("UR").Selected;
        }

        /// <summary>
        /// Keeps the current choices of existing rows as "role|effective|expiry" strings and adds a
        /// blank "-1|-1|-1" row. The new list goes to session so rebinding can restore each row's
        /// choices.
        /// </summary>
        protected void _cmdNewUserRole_Click(object sender, EventArgs e)
        {
            ArrayList userRoles = new ArrayList();
            DropDownList roleDDL, efDateDDL, exDateDDL;

            foreach (DataListItem dtiUserRole in _dlMapUserRoles.Items)
            {
                roleDDL = dtiUserRole.FindControl("_ddlMapUserRole") as DropDownList;
                efDateDDL = dtiUserRole.FindControl("_ddlEffectiveDate") as DropDownList;
                exDateDDL = dtiUserRole.FindControl("_ddlExpiryDate") as DropDownList;
                // The values are captured before rebinding, because DataBind recreates the rows
                // and their dropdowns.
                userRoles.Add(new ListItem("", roleDDL.SelectedValue + "|" + efDateDDL.SelectedValue + "|" + exDateDDL.SelectedValue));
            }

            userRoles.Add(new ListItem("", "-1|-1|-1"));
            
            Session["TemplateMapUserRoles"] = userRoles;

            _dlMapUserRoles.DataSource = userRoles;
            _dlMapUserRoles.DataBind();
        }
        
        /// <summary>
        /// Fills the row's three dropdowns from the headers, then reselects the values saved in
        /// session for the same row index.
        /// </summary>
        protected void _dlMapUserRoles_ItemDataBound(object sender, DataListItemEventArgs e)
        {
            DropDownList roleDDL, efDateDDL, exDateDDL;
            roleDDL = e.Item.FindControl("_ddlMapUserRole") as DropDownList;
            efDateDDL = e.Item.FindControl("_ddlEffectiveDate") as DropDownList;
            exDateDDL = e.Item.FindControl("_ddlExpiryDate") as DropDownList;

            bindMapFieldsToDdl(roleDDL);
            bindMapFieldsToDdl(efDateDDL);
            bindMapFieldsToDdl(exDateDDL);

            if (Session["TemplateMapUserRoles"] != null)
            {
                ArrayList newDataSource = Session["TemplateMapUserRoles"] as ArrayList;

                // A row is restored only if the session list has an entry at this index; otherwise
                // the dropdowns stay at the placeholder.
                if (newDataSource != null && newDataSource.Count > e.Item.ItemIndex)
                {//if we added a role
                    ListItem newRole = newDataSource[e.Item.ItemIndex] as ListItem;
                    if (newRole != null)
                    {
                        // Values written by _cmdNewUserRole_Click always split into three parts:
                        // role, effective date and expiry date.
                        string[] values = newRole.Value.Split('|');
                        Utils.SelectDropDownValue(roleDDL, values[0]);
                        Utils.SelectDropDownValue(efDateDDL, values[1]);
                        Utils.SelectDropDownValue(exDateDDL, values[2]);
                    }
                }
            }
        }

        /// <summary>
        /// Saving needs a valid file name and uploaded headers. In user mode, user name, email,
        /// display name and password must be mapped, while user id may stay "-1". In role mode,
        /// only role name must be mapped.
        /// </summary>
        private bool validateFields()
        {
            if (string.IsNullOrEmpty(_txbTemplateName.Text))
                return false;

            if (!isValidTemplateName(_txbTemplateName.Text))
                return false;

            if (Session["GALSALIX_MappingFieldsTemplate"]== null)
                return false;

            if (_tblBasicUserData.Visible)
            {
                if (_ddlMapDisplayName.SelectedValue == "-1" 
                 || _ddlMapEmail.SelectedValue == "-1"
                 || _ddlMapUserName.SelectedValue == "-1"
                 || _ddlMapPassword.SelectedValue == "-1")
                    return false;

                foreach (DataListItem dti in _dlMapProperties.Items)
                {
                    string value = _dlMapProperties.DataKeys[dti.ItemIndex].ToString();
                }
            }
            if (_tblRoleData.Visible)
            {
                if (_ddlMapRoleName.SelectedValue == "-1")
                   return false;               
            }
            return true;
        }

        /// <summary>
        /// Rejects empty names, "." and "..", and any character Path.GetInvalidFileNameChars
        /// reports, which includes directory separators. Names like "..\x" or "a/b" therefore fail.
        /// </summary>
        private static bool isValidTemplateName(string name)
        {
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
                return false;
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
   }

}
