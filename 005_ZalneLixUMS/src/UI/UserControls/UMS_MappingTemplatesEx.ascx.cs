/*
 * Edits the import mapping templates that pair header columns from an uploaded CSV or XLSX file
 * with user fields, profile properties, role fields and user-role rows, and stores each template
 * as a .tpl file in the templates folder. The session carries state between postbacks. Its main
 * entry holds the uploaded header names as a string array, and every mapping dropdown is rebuilt
 * from that array. Uploading a file fills the array. The new and edit actions open the edit panel,
 * and saving reads the dropdown selections into a MappingTemplateEx. Which sections are saved and
 * validated follows the visibility of the three tables, which the import-mode checkboxes switch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using ZalneLix.UMS.Tools;
using DotNetNuke.UI.Utilities;
using Path = System.IO.Path;
using File = System.IO.File;
using Microsoft.VisualBasic.FileIO;
using DocumentFormat.OpenXml.Packaging;
using System.Linq;
using System.IO;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Portals;
using System.Data;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Modules;

namespace ZalneLix.UMS.UI.UserControls
{
	/// <summary>
	/// Summary description for UMS_MappingTemplatesEx.
	/// </summary>
	public class UMS_MappingTemplatesEx : PortalModuleBase
	{
		protected UpdatePanel UpdatePanel1;
		protected UpdateProgress UpdateProgress1;
		protected Panel _pnlMappingTemplatesList;
		protected Panel _pnlMappingTemplateEdit;
		protected ListBox _lbxMappingTemplates;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdNewMappingTemplate;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdDeleteMappingTemplate;
		protected DropDownList _ddlPortals;
		protected CheckBoxList _cblImportModes;
		protected CheckBox _chkReadFirst;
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
		protected System.Web.UI.HtmlControls.HtmlTable _tblBasicUserData;
		protected System.Web.UI.HtmlControls.HtmlTable _tblUserRoles;
		protected System.Web.UI.HtmlControls.HtmlTable _tblRoleData;
		protected DropDownList _ddlMapRoleId;
		protected DropDownList _ddlMapRoleName;
		protected DropDownList _ddlMapRoleDesc;
		protected DropDownList _ddlMapRoleIsPublic;
		protected DropDownList _ddlMapRoleAutoAssignment;
		protected CustomValidator _valTemplate;
		protected DotNetNuke.UI.WebControls.CommandButton _cmdEditMappingTemplate;
		protected UserControl lblPortals;
		protected UserControl lblImportModes;
		protected UserControl lblReadFirst;
		protected Label _lblReq1;
		protected Label _lblReq2;
		protected Label _lblReq3;
		protected Label _lblReqPass;
		protected Label _lblReqRoleName;
		protected LinkButton _lnkCancel;
		protected System.Web.UI.WebControls.Image imgLoader;

		/// <summary>
		/// When the session has no template, the getter returns a fresh empty MappingTemplateEx
		/// that is not stored, so changes made to it are lost unless the object is assigned back
		/// through the setter.
		/// </summary>
		private MappingTemplateEx currentTemplate
		{
			get
			{
				if (Session["UMSMappingTemplateEx"] != null)
				{
					return Session["UMSMappingTemplateEx"] as MappingTemplateEx;
				}
				else
				{
					return new MappingTemplateEx();
				}
			}
			set { Session["UMSMappingTemplateEx"] = value; }
		}
		/// <summary>
		/// Defaults to false when the session entry is missing; otherwise the stored value is
		/// parsed back from its string form.
		/// </summary>
		private bool editMode
		{
			get
			{
				if (Session["UMSMappingTemplateExEditMode"] == null) return false; else return bool.Parse(Session["UMSMappingTemplateExEditMode"].ToString());
			}
			set { Session["UMSMappingTemplateExEditMode"] = value; }
		}

		#region Web Form Designer generated code

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so the Page_Load handler is attached
			// before the Load event fires.
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			Load += new EventHandler(Page_Load);
			_lnkStoreFields.Click += new EventHandler(_lnkStoreFields_Click);
			_lnkSaveTemplate.Click += new EventHandler(_lnkSaveTemplate_Click);
			_cmdDeleteMappingTemplate.Click += new EventHandler(_cmdDeleteMappingTemplate_Click);
			_cmdNewMappingTemplate.Click += new EventHandler(_cmdNewMappingTemplate_Click);
			_dlMapProperties.ItemDataBound += new DataListItemEventHandler(_dlMapProperties_ItemDataBound);
			_ddlPortals.SelectedIndexChanged += new EventHandler(_ddlPortals_SelectedIndexChanged);
			_cblImportModes.SelectedIndexChanged += new EventHandler(_cblImportModes_SelectedIndexChanged);
			_cmdNewUserRole.Click += new EventHandler(_cmdNewUserRole_Click);
			_dlMapUserRoles.ItemDataBound += new DataListItemEventHandler(_dlMapUserRoles_ItemDataBound);
			_cmdEditMappingTemplate.Click += new EventHandler(_cmdEditMappingTemplate_Click);
			_lnkCancel.Click += new EventHandler(_lnkCancel_Click);
		}

		#endregion

		#region Event Handlers
		//handles the little cancel link when there is nothing useful to do.
		private void _lnkCancel_Click(object sender, System.EventArgs e)
		{
			// Dropping the header names leaves every mapping dropdown empty until a file is
			// uploaded or a template is opened again.
			Session.Remove("DNNMUMS_MappingFieldsTemplate");
			_pnlMappingTemplatesList.Visible = true;
			_pnlMappingTemplateEdit.Visible = false;
			bindTemplates();
		}

		/// <summary>
		/// Opens the selected template for editing and does nothing when no list entry is selected.
		/// </summary>
		private void _cmdEditMappingTemplate_Click(object sender, System.EventArgs e)
		{
			//load mapping template
			if (_lbxMappingTemplates.SelectedItem == null)
			{
				return;
			}
			_txbTemplateName.Text = _lbxMappingTemplates.SelectedValue;
			// The list value is the file name without its extension, which is the same name the
			// template was saved under.
			currentTemplate = MappingTemplateEx.LoadTemplate(_lbxMappingTemplates.SelectedValue, Consts._path_Templates_MappingEx);
			_chkReadFirst.Checked = currentTemplate._readFirstRow;
			editMode = true; //set into edit mode
			//hide the list
			_pnlMappingTemplatesList.Visible = false;
			//fill the forms
			_pnlMappingTemplateEdit.Visible = true;
			// Restoring the saved header names as an array lets bindMapFieldsToDdl fill the
			// dropdowns exactly as after an upload; for example "Login,Mail" becomes items 0 and
			// 1.
			Session["DNNMUMS_MappingFieldsTemplate"] = currentTemplate._fieldsFromFile.Split(new char[] { ',' }); //convert from CSV to array
			// The dropdowns must be filled first, because bindEditTemplateSelectedFields can only
			// select items that already exist.
			refreshPrfiles();
			bindEditTemplateSelectedFields();

		}

		/// <summary>
		/// Re-selects the saved column for each target field of the current template. A section is
		/// skipped when it has no items, so dropdowns of a section that was not saved keep the
		/// selections made by refreshPrfiles.
		/// </summary>
		private void bindEditTemplateSelectedFields()
		{
			MappingTemplateEx tpl = currentTemplate;
			//bind users schema
			if (tpl._usersSchema.Items.Count > 0)
			{
				Utils.ddlSelectItemByTextEx(_ddlMapUserId, tpl._usersSchema.GetByTargetField("UserId"));
				Utils.ddlSelectItemByTextEx(_ddlMapUserName, tpl._usersSchema.GetByTargetField("UserName"));
				Utils.ddlSelectItemByTextEx(_ddlMapDisplayName, tpl._usersSchema.GetByTargetField("DisplayName"));
				Utils.ddlSelectItemByTextEx(_ddlMapEmail, tpl._usersSchema.GetByTargetField("Email"));
				Utils.ddlSelectItemByTextEx(_ddlMapPassword, tpl._usersSchema.GetByTargetField("Password"));
				//extended props
				foreach (DataListItem item in _dlMapProperties.Items)
				{
					// Each profile-property row is matched to its saved column through the
					// property name shown in its label.
					DropDownList ddl = item.FindControl("_ddlMapField") as DropDownList;
					Label lblProp = item.FindControl("lblProp") as Label;
					if (ddl != null && lblProp != null)
					{
						Utils.ddlSelectItemByTextEx(ddl, tpl._usersSchema.GetByTargetField(lblProp.Text));
					}
				}
			}
			//bind roles schema
			if (tpl._rolesSchema.Items.Count > 0)
			{
				Utils.ddlSelectItemByTextEx(_ddlMapRoleId, tpl._rolesSchema.GetByTargetField("RoleId"));
				Utils.ddlSelectItemByTextEx(_ddlMapRoleName, tpl._rolesSchema.GetByTargetField("RoleName"));
				Utils.ddlSelectItemByTextEx(_ddlMapRoleDesc, tpl._rolesSchema.GetByTargetField("RoleDesc"));
				Utils.ddlSelectItemByTextEx(_ddlMapRoleIsPublic, tpl._rolesSchema.GetByTargetField("IsPublic"));
				Utils.ddlSelectItemByTextEx(_ddlMapRoleAutoAssignment, tpl._rolesSchema.GetByTargetField("AutoAssignment"));

			}
			//userroles
			if (tpl._usersRolesSchema.UserRoles.Count > 0)
			{
				// The saved user-role rows are bound straight from the template rather than from
				// the TemplateMapUserRoles entry that _cmdNewUserRole maintains.
				Session["MapUserRoles"] = tpl._usersRolesSchema.UserRoles;
				Session["MapUserRolesExtended"] = true;
				_dlMapUserRoles.DataSource = tpl._usersRolesSchema.UserRoles;
				_dlMapUserRoles.DataBind();
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
			if (DotNetNuke.Framework.AJAX.IsInstalled())
			{
				DotNetNuke.Framework.AJAX.RegisterScriptManager();
				// A file upload needs a full postback inside an UpdatePanel, so the upload link is
				// registered as a postback control.
				ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(_lnkStoreFields);
			}

			// Setup runs only on the first request; after that the controls keep their state
			// between postbacks.
			if (!IsPostBack)
			{
				bindTemplates();

				// Clears any header names left from an earlier visit so the page starts without
				// mapping choices.
				Session.Remove("DNNMUMS_MappingFieldsTemplate");
				//setup confirmation box to delete template
				DotNetNuke.UI.Utilities.ClientAPI.AddButtonConfirm(_cmdDeleteMappingTemplate, DotNetNuke.Services.Localization.Localization.GetString("DeleteItem"));
				//fill portals
				_ddlPortals.Items.Clear();
				PortalController pc = new PortalController();
				ArrayList arrPortals = pc.GetPortals();
				foreach (PortalInfo pi in arrPortals)
				{
					_ddlPortals.Items.Add(new ListItem(pi.PortalName, pi.PortalID.ToString()));
				}
				// Starts with the portal that hosts the module, so the profile properties listed
				// are that portal's definitions.
				_ddlPortals.SelectedValue = PortalId.ToString();
				//fill controls with profiles definitions
				refreshPrfiles();
			}
		}

		#endregion

		#region Private Mehtods

		/// <summary>
		/// Returns true only for a non-empty name that has none of the characters
		/// Path.GetInvalidFileNameChars reports, such as '/', so the name cannot point outside the
		/// templates folder.
		/// </summary>
		private static bool isPlainFileName(string name)
		{
			return !string.IsNullOrEmpty(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		/// <summary>
		/// Lists every .tpl file in the templates folder, using the name without its extension as
		/// both text and value. When the folder does not exist, the method returns before binding,
		/// and the list keeps its current items.
		/// </summary>
		private void bindTemplates()
		{
			ArrayList arrTemplatesNames = new ArrayList();
			string path = Server.MapPath(Consts._path_Templates_MappingEx);
			if (!Directory.Exists(path)) return;
			string[] templates = Directory.GetFiles(path);
			foreach (string templatePath in templates)
			{
				// The extension is lowered before comparing, so "A.TPL" is listed as "A".
				if (Path.GetExtension(templatePath).ToLower() == ".tpl")
				{
					arrTemplatesNames.Add(new ListItem(Path.GetFileNameWithoutExtension(templatePath),
						Path.GetFileNameWithoutExtension(templatePath)));
				}
			}
			_lbxMappingTemplates.DataSource = arrTemplatesNames;
			_lbxMappingTemplates.DataBind();
		}

		/// <summary>
		/// Starts a blank template: the name and header names are cleared, so the dropdowns stay
		/// empty until a file is uploaded.
		/// </summary>
		protected void _cmdNewMappingTemplate_Click(object sender, System.EventArgs e)
		{
			_txbTemplateName.Text = string.Empty;
			Session.Remove("DNNMUMS_MappingFieldsTemplate");
			//allows user to populate fields with the auxiliary file
			//and begin creation
			_pnlMappingTemplatesList.Visible = false;
			//fill the forms
			_pnlMappingTemplateEdit.Visible = true;
			// Clearing edit mode marks the edit panel as creating a new template rather than
			// changing a loaded one.
			editMode = false;
			refreshPrfiles();
		}

		protected void _cmdDeleteMappingTemplate_Click(object sender, System.EventArgs e)
		{
			// Does nothing without a selection or with a name that could not be a plain file name.
			if (_lbxMappingTemplates.SelectedIndex == -1 || !isPlainFileName(_lbxMappingTemplates.SelectedValue))
			{
				return;
			}
			// Builds the path the same way the template was saved: folder, then name, then ".tpl".
			string path = MapPath(Consts._path_Templates_MappingEx + _lbxMappingTemplates.SelectedValue + ".tpl");
			File.Delete(path);
			bindTemplates();
		}

		/// <summary>
		/// Validates the form, builds a new template from the visible sections only, saves it under
		/// the typed name, then returns to the list.
		/// </summary>
		protected void _lnkSaveTemplate_Click(object sender, System.EventArgs e)
		{
			if (!validateFields())
			{
				//invalid fields or insufficient data
				_valTemplate.IsValid = false;
				return;
			}
			// A new object is built on every save, so nothing from a template loaded for editing
			// is kept except what the form currently shows.
			MappingTemplateEx tpl = new MappingTemplateEx();
			//fill the template object
			//basic user data
			if (_tblBasicUserData.Visible)
			{
				// Each entry pairs a target field with the header text of the chosen column, not
				// with its index.
				tpl._usersSchema.AddItem("UserID", Utils.DdlGetSelectedText(_ddlMapUserId));
				tpl._usersSchema.AddItem("UserName", Utils.DdlGetSelectedText(_ddlMapUserName));
				tpl._usersSchema.AddItem("Email", Utils.DdlGetSelectedText(_ddlMapEmail));
				tpl._usersSchema.AddItem("DisplayName", Utils.DdlGetSelectedText(_ddlMapDisplayName));
				tpl._usersSchema.AddItem("Password", Utils.DdlGetSelectedText(_ddlMapPassword));
				//extended props
				foreach (DataListItem item in _dlMapProperties.Items)
				{
					// Each profile property is stored under its label text, which is also the key
					// bindEditTemplateSelectedFields looks up when the template is reopened.
					Label lblProp = item.FindControl("lblProp") as Label;
					DropDownList ddlMapField = item.FindControl("_ddlMapField") as DropDownList;
					if (ddlMapField != null && lblProp != null)
					{
						tpl._usersSchema.AddItem(lblProp.Text, Utils.DdlGetSelectedText(ddlMapField));
					}
				}
				//user roles
				if (_tblUserRoles.Visible && _dlMapUserRoles.Items.Count > 0)
				{
					//we must iterate
					foreach (DataListItem item in _dlMapUserRoles.Items)
					{
						// Rows whose three dropdowns are not all found are skipped.
						DropDownList _ddlMapUserRole = item.FindControl("_ddlMapUserRole") as DropDownList;
						DropDownList _ddlEffectiveDate = item.FindControl("_ddlEffectiveDate") as DropDownList;
						DropDownList _ddlExpiryDate = item.FindControl("_ddlExpiryDate") as DropDownList;
						//does it have sense?
						if (_ddlMapUserRole != null && _ddlEffectiveDate != null && _ddlExpiryDate != null)
						{
							// Each user-role row becomes its own item set holding the role,
							// effective date and expiry date columns.
							UsersRolesSchemaItems ur = new UsersRolesSchemaItems();
							ur.AddItem("UserRole", Utils.DdlGetSelectedText(_ddlMapUserRole));
							ur.AddItem("EffectiveDate", Utils.DdlGetSelectedText(_ddlEffectiveDate));
							ur.AddItem("ExpiryDate", Utils.DdlGetSelectedText(_ddlExpiryDate));
							tpl._usersRolesSchema.UserRoles.Add(ur);
						}
					}
				}
			}
			//roles data
			if (_tblRoleData.Visible)
			{
				tpl._rolesSchema.AddItem("RoleId", Utils.DdlGetSelectedText(_ddlMapRoleId));
				tpl._rolesSchema.AddItem("RoleName", Utils.DdlGetSelectedText(_ddlMapRoleName));
				tpl._rolesSchema.AddItem("RoleDesc", Utils.DdlGetSelectedText(_ddlMapRoleDesc));
				tpl._rolesSchema.AddItem("IsPublic", Utils.DdlGetSelectedText(_ddlMapRoleIsPublic));
				tpl._rolesSchema.AddItem("AutoAssignment", Utils.DdlGetSelectedText(_ddlMapRoleAutoAssignment));
			}
			// The header names are stored joined with commas; the edit action splits them on
			// commas to restore the array.
			tpl._readFirstRow = _chkReadFirst.Checked;
			//fields from file as a string of comma separed names
			tpl._fieldsFromFile = string.Join(",", ((string[])Session["DNNMUMS_MappingFieldsTemplate"]));
			// Saving under an existing name goes to the same .tpl path that the list and the
			// delete action use.
			tpl.SaveTemplate(_txbTemplateName.Text, Consts._path_Templates_MappingEx);
			Session.Remove("DNNMUMS_MappingFieldsTemplate"); //end of proccess
			_pnlMappingTemplatesList.Visible = true;
			_pnlMappingTemplateEdit.Visible = false;
			//refresh
			bindTemplates();
		}

		/// <summary>
		/// Reads only the header row of the uploaded file into the session, then rebuilds every
		/// mapping dropdown from it. Other extensions mark the file validator invalid.
		/// </summary>
		protected void _lnkStoreFields_Click(object sender, System.EventArgs e)
		{
			// The extension check ignores case, so "data.csv" and "DATA.CSV" both take this
			// branch.
			if (Path.GetExtension(_fuMappingFile.PostedFile.FileName).ToUpper() == ".CSV")
			{
				TextFieldParser csvParser = new TextFieldParser(_fuMappingFile.PostedFile.InputStream);
				csvParser.TextFieldType = FieldType.Delimited;
				csvParser.SetDelimiters(",");
				string[] fields;
				// A malformed first line is ignored, so the session keeps whatever header names it
				// held before.
				try
				{
					fields = csvParser.ReadFields();
					Session["DNNMUMS_MappingFieldsTemplate"] = fields;
				}
				catch (MalformedLineException)
				{
				}
			}
			else if (Path.GetExtension(_fuMappingFile.PostedFile.FileName).ToUpper() == ".XLSX")
			{
				// The upload stream is opened read-only, and only the first sheet listed in the
				// workbook is read.
				using (SpreadsheetDocument doc = SpreadsheetDocument.Open(_fuMappingFile.PostedFile.InputStream, false))
				{
					IEnumerable<DocumentFormat.OpenXml.Spreadsheet.Sheet> sheets = doc.WorkbookPart.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>();
					int sheetsCount = sheets.Count();
					// Sheet entries reference their worksheet part by relationship id, which is
					// resolved here.
					WorksheetPart worksheetPart = (WorksheetPart)doc.WorkbookPart.GetPartById(sheets.First().Id);
					IEnumerable<DocumentFormat.OpenXml.OpenXmlElement> rows = worksheetPart.Worksheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.SheetData>().Elements();
					SharedStringTablePart sstpart = doc.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
					DocumentFormat.OpenXml.Spreadsheet.SharedStringTable sst = sstpart != null ? sstpart.SharedStringTable : null;
					foreach (DocumentFormat.OpenXml.Spreadsheet.Row r in rows)
					{
						// The array gets one slot per child element of the row, and the header
						// cells fill it in order.
						string[] fields = new string[r.Elements().Count()];
						int fieldIndex = 0;
						foreach (DocumentFormat.OpenXml.Spreadsheet.Cell c in r.Elements())
						{
							//only do the header line
							if (r.RowIndex == 1)
							{
								string cellContent = string.Empty;
								if (c.DataType != null && c.DataType == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString)
								{
									// For a shared-string cell, the cell value is an index into
									// the shared string table, and the text is read from that
									// entry; other cells use their raw value, and cells without
									// one give an empty string.
									cellContent = sst.ChildElements[Convert.ToInt32(c.CellValue.Text)].InnerText;
								}
								else if (c.CellValue != null)
								{
									cellContent = c.CellValue.Text;
								}
								fields[fieldIndex] = cellContent;
								fieldIndex++;
							}
						}
						// Only the first row element is processed, and the loop ends after storing
						// it.
						Session["DNNMUMS_MappingFieldsTemplate"] = fields;
						break; //dont go further with other rows
					}
				}
			}
			else
			{
				//unsupported file type
				_valInvalidFile.IsValid = false;
			}
			// Runs for every outcome, including an unsupported file, so the dropdowns always
			// reflect the session's current header names.
			refreshPrfiles();
		}

		protected void _ddlPortals_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			refreshPrfiles();
		}

		/// <summary>
		/// Rebuilds every mapping dropdown from the stored header names. The basic user fields are
		/// handed their standard names for preselection. It then rebinds the selected portal's
		/// profile properties and the user-role rows, and both DataLists fill their own dropdowns
		/// in their ItemDataBound handlers.
		/// </summary>
		private void refreshPrfiles()
		{
			bindMapFieldsToDdl(_ddlMapUserId);
			bindMapFieldsToDdl(_ddlMapDisplayName);
			bindMapFieldsToDdl(_ddlMapPassword);
			bindMapFieldsToDdl(_ddlMapEmail);
			bindMapFieldsToDdl(_ddlMapUserName);
			Utils.ddlSelectItemByTextEx(_ddlMapUserId, "UserId");
			Utils.ddlSelectItemByTextEx(_ddlMapDisplayName, "DisplayName");
			Utils.ddlSelectItemByTextEx(_ddlMapPassword, "Password");
			Utils.ddlSelectItemByTextEx(_ddlMapEmail, "Email");
			Utils.ddlSelectItemByTextEx(_ddlMapUserName, "UserName");
			bindMapFieldsToDdl(_ddlMapRoleAutoAssignment);
			bindMapFieldsToDdl(_ddlMapRoleDesc);
			bindMapFieldsToDdl(_ddlMapRoleId);
			bindMapFieldsToDdl(_ddlMapRoleIsPublic);
			bindMapFieldsToDdl(_ddlMapRoleName);

			// The portal dropdown value is a portal id, set in Page_Load from PortalInfo.PortalID,
			// so it parses as an integer.
			ProfilePropertyDefinitionCollection props = ProfileController.GetPropertyDefinitionsByPortal(int.Parse(_ddlPortals.SelectedValue), false, false);
			_dlMapProperties.DataSource = props;
			_dlMapProperties.DataBind();
			//user roles
			_dlMapUserRoles.DataSource = Session["TemplateMapUserRoles"] as ArrayList ?? new ArrayList();
			_dlMapUserRoles.DataBind();
		}

		/// <summary>
		/// Clears the list and, when header names exist, adds a prompt item with value "-1"
		/// followed by one item per header, valued by its zero-based index. For example, headers
		/// "Name,Mail" give prompt(-1), Name(0), Mail(1).
		/// </summary>
		private void bindMapFieldsToDdl(ListControl ddl)
		{
			ddl.Items.Clear();
			// Without header names, the list stays empty rather than showing only the prompt.
			if (Session["DNNMUMS_MappingFieldsTemplate"] == null)
			{
				return;
			}
			string[] arrFields = (string[])Session["DNNMUMS_MappingFieldsTemplate"];
			int counter = 0;
			// The value "-1" marks that no column is chosen, which validateFields tests for.
			ddl.Items.Add(new ListItem(Utils.GetGlobalResource("DDLSelect"), "-1"));
			foreach (string field in arrFields)
			{
				ddl.Items.Add(new ListItem(field, counter.ToString()));
				counter++;
			}
		}

		#endregion

		/// <summary>
		/// Fills each profile-property row's dropdown with the header names and passes it the
		/// property name as the text to preselect.
		/// </summary>
		protected void _dlMapProperties_ItemDataBound(object sender, System.Web.UI.WebControls.DataListItemEventArgs e)
		{
			// Get the DataListItem before binding occurs 
			DropDownList ddlMapField = e.Item.FindControl("_ddlMapField") as DropDownList;

			if (ddlMapField != null)
			{
				bindMapFieldsToDdl(ddlMapField);
			}

			//preselect by property name
			Label lblProp = e.Item.FindControl("lblProp") as Label;

			if (lblProp != null)
			{
				Utils.ddlSelectItemByTextEx(ddlMapField, lblProp.Text);
			}

			//get UserPropertyDefinitionId
			string userPropertyDefinitionId = _dlMapProperties.DataKeys[e.Item.ItemIndex].ToString();


		}

		/// <summary>
		/// Choosing user roles also ticks users, because user-role rows are saved only inside the
		/// users section. Each table's visibility then follows its checkbox.
		/// </summary>
		protected void _cblImportModes_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			//roles include users

			if (_cblImportModes.Items.FindByValue("UR").Selected)
			{
				_cblImportModes.Items.FindByValue("U").Selected = true;
			}
			_tblRoleData.Visible = _cblImportModes.Items.FindByValue("R").Selected;
			_tblBasicUserData.Visible = _cblImportModes.Items.FindByValue("U").Selected;
			_tblUserRoles.Visible = _cblImportModes.Items.FindByValue("UR").Selected;
		}

		/// <summary>
		/// Records the current selections of every displayed user-role row, appends an empty row,
		/// stores the list in the session and rebinds, so earlier choices survive the rebind.
		/// </summary>
		protected void _cmdNewUserRole_Click(object sender, System.EventArgs e)
		{
			//add new record to the session for user roles
			ArrayList arr = new ArrayList();
			//based on displayed values
			foreach (DataListItem item in _dlMapUserRoles.Items)
			{
				DropDownList _ddlMapUserRole = item.FindControl("_ddlMapUserRole") as DropDownList;
				DropDownList _ddlEffectiveDate = item.FindControl("_ddlEffectiveDate") as DropDownList;
				DropDownList _ddlExpiryDate = item.FindControl("_ddlExpiryDate") as DropDownList;
				// Each row is encoded as "role|effective|expiry" using the column indexes; for
				// example, role column 2, effective 3 and no expiry give "2|3|-1".
				arr.Add(new ListItem("", _ddlMapUserRole.SelectedValue + "|" + _ddlEffectiveDate.SelectedValue + "|" + _ddlExpiryDate.SelectedValue));
			}
			// The new row has no column chosen in any of its three dropdowns.
			arr.Add(new ListItem("", "-1" + "|" + "-1" + "|" + "-1"));
			Session["TemplateMapUserRoles"] = arr;
			_dlMapUserRoles.DataSource = arr;
			_dlMapUserRoles.DataBind();
		}

		/// <summary>
		/// Fills the three dropdowns of a user-role row, then restores their selections from the
		/// session row at the same index, if there is one.
		/// </summary>
		protected void _dlMapUserRoles_ItemDataBound(object sender, DataListItemEventArgs e)
		{
			//bind dropdownlists
			DropDownList _ddlMapUserRole = e.Item.FindControl("_ddlMapUserRole") as DropDownList;
			DropDownList _ddlEffectiveDate = e.Item.FindControl("_ddlEffectiveDate") as DropDownList;
			DropDownList _ddlExpiryDate = e.Item.FindControl("_ddlExpiryDate") as DropDownList;
			bindMapFieldsToDdl(_ddlMapUserRole);
			bindMapFieldsToDdl(_ddlEffectiveDate);
			bindMapFieldsToDdl(_ddlExpiryDate);
			//preselect as is in session
			if (Session["TemplateMapUserRoles"] != null)
			{
				ArrayList arr = Session["TemplateMapUserRoles"] as ArrayList;
				if (arr != null)
				{
					if (arr.Count > e.Item.ItemIndex)
					{
						ListItem li = arr[e.Item.ItemIndex] as ListItem;
						if (li != null)
						{
							// Splits the "role|effective|expiry" value built by _cmdNewUserRole
							// back into the three column indexes.
							string[] values = li.Value.Split(new char[] { '|' });
							Utils.SelectDropDownValue(_ddlMapUserRole, values[0]);
							Utils.SelectDropDownValue(_ddlEffectiveDate, values[1]);
							Utils.SelectDropDownValue(_ddlExpiryDate, values[2]);
						}
					}
				}
			}

		}

		/// <summary>
		/// Returns false when the template name is empty or not a plain file name, or when no
		/// header has been loaded. For a visible users table, display name, email, user name and
		/// password each need a chosen column, while UserId may stay unmapped. For a visible roles
		/// table, the role name needs a chosen column.
		/// </summary>
		private bool validateFields()
		{
			//these fields are mandatory

			if (string.IsNullOrEmpty(_txbTemplateName.Text))
			{
				return false;
			}

			//the template name becomes a file name inside the templates folder
			if (!isPlainFileName(_txbTemplateName.Text))
			{
				return false;
			}

			//must have a file template already loaded
			if (Session["DNNMUMS_MappingFieldsTemplate"] == null)
			{
				return false;
			}

			if (_tblBasicUserData.Visible)
			{
				// A value of "-1" means the prompt item is still selected.
				if (_ddlMapDisplayName.SelectedValue == "-1" || _ddlMapEmail.SelectedValue == "-1" || _ddlMapUserName.SelectedValue == "-1"
					|| _ddlMapPassword.SelectedValue == "-1")
				{
					return false; //any of this can be stored from users list
				}

				foreach (DataListItem item in _dlMapProperties.Items)
				{
					//get UserPropertyDefinitionId
					string userPropertyDefinitionId = _dlMapProperties.DataKeys[item.ItemIndex].ToString();
				}
			}
			//role data
			if (_tblRoleData.Visible)
			{
				// Only the role name is required in the roles section; its other fields may stay
				// unmapped.
				if (_ddlMapRoleName.SelectedValue == "-1")
				{
					return false; //role is not optional as returnEntities
				}
			}

			return true;
		}
	}
}
