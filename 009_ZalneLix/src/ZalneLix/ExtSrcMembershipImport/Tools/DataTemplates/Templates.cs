/*
 * Saves and restores the state of a page's form controls as named XML templates, stored in a
 * Templates folder beside the user control. CollectFormValues reads the comma-separated controls,
 * found as siblings through the user control's parent, into a FORM-DATA document held in
 * XmlTemplateDoc. SaveTemplate writes that document to a file, and LoadTemplate followed by
 * SetFormValues pushes a file's values back into the controls. Each control becomes an element
 * named after its runtime type, with a name attribute equal to its ID, which is how SetFormValues
 * finds it again. Other methods list, rename, delete and transform the stored files.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;

using ZalneLix.ExtSrcMembershipImport.Tools.DataTemplates;

namespace ZalneLix.ExtSrcMembershipImport.Tools.DataTemplates
{
	internal class Templates:ITemplates
	{
		private const string	TemplatesFolderName = "Templates";
		private string controlNames;
		private string TemplatesFolderPath;
		private XmlDocument XmlDataTemplate;
		private UserControl ucControl;
		/// <summary>
		/// Both flags start true and nothing here changes them. By default, then, only checked,
		/// filled or selected values are written, without labels. On load, the mere presence of an
		/// element means checked or selected.
		/// </summary>
		private bool leaveOutTextLabels = true;
		private bool leaveOutUnselected = true;

		// constructor
		internal Templates(System.Web.UI.UserControl ucControl, string controlNames)
		{
			this.ucControl = ucControl;
			this.controlNames = controlNames;
			// MapPath("") resolves the user control's own virtual folder to a physical path, so
			// templates sit in its Templates subfolder.
			this.TemplatesFolderPath = ucControl.MapPath("") + @"\"+TemplatesFolderName;
			this.XmlTemplateDoc = new XmlDocument();
		}

		// public properties
		public string ControlNames
		{
			get{return this.controlNames;}
			set{this.controlNames = value;}
		}

		public System.Data.DataTable FileListing
		{
			// Each read rescans the folder.
			get{return this.GetFileListing();}
		}

		public XmlDocument XmlTemplateDoc
		{
			get{return XmlDataTemplate;}
			set{XmlDataTemplate=value;}
		}

		public XmlDocument XmlDocumentSimple
		{
			// Each read reruns simple.xslt from the templates folder over the current template.
			get{return this.XmlSimpleTransform("simple.xslt");}
		}

		public void SetFormValues()
		{
			string[] aControlNames = controlNames.Split(",".ToCharArray());
			foreach (string ControlName in aControlNames)
			{ 
				// Names are trimmed, so "a, b" works. Names that match no control are skipped.
				System.Web.UI.Control srcControl = ucControl.Parent.FindControl(ControlName.Trim());
				if (srcControl == null)
					continue;  

				// Looks for a child of the root whose name attribute equals the control ID. A null
				// result makes each setter clear its control.
				XmlNode tgtControlData = XmlTemplateDoc.SelectSingleNode("*/*[@name='"+srcControl.ID+"']");
				// The dispatch compares the exact runtime type name, so a subclass of a supported
				// control is passed over.
				switch(srcControl.GetType().Name)
				{
					case "CheckBox":   SetCheckBoxData((System.Web.UI.WebControls.CheckBox)srcControl, tgtControlData);   break;
					case "TextBox":    SetTextBoxData((System.Web.UI.WebControls.TextBox)srcControl, tgtControlData);     break;
					case "DropDownList":SetDropDownListData((System.Web.UI.WebControls.DropDownList)srcControl, tgtControlData);    break;
					case "CheckBoxList": SetCheckBoxListData((System.Web.UI.WebControls.CheckBoxList)srcControl, tgtControlData);    break;
					case "HtmlInputFile": SetHtmlInputFileData((System.Web.UI.HtmlControls.HtmlInputFile)srcControl, tgtControlData);    break;
					case "RadioButtonList": SetRadioButtonListData((System.Web.UI.WebControls.RadioButtonList)srcControl, tgtControlData);    break;
					case "RadioButton": SetRadioButtonData((System.Web.UI.WebControls.RadioButton)srcControl, tgtControlData);    break;
				}
			}
		}

		public void CollectFormValues()
		{
			string sXml = "";
			StringBuilder sbXml = new StringBuilder();

			sbXml.Append("<FORM-DATA>");
			
			string[] aControlNames = controlNames.Split(",".ToCharArray());
			foreach (string ControlName in aControlNames)
			{ 
				// get the server control.
				object srcControl = ucControl.Parent.FindControl(ControlName.Trim());
				if (srcControl == null)
					continue;  

				// pull the content and return the XML node
				switch(srcControl.GetType().Name)
				{
					case "CheckBox":			sXml = this.GetCheckBoxData((System.Web.UI.WebControls.CheckBox)srcControl);	break;
					case "TextBox":				sXml = this.GetTextBoxData((System.Web.UI.WebControls.TextBox)srcControl);		break;
					case "DropDownList":		sXml = this.GetDropDownListData((System.Web.UI.WebControls.DropDownList)srcControl);	break;
					case "CheckBoxList":		sXml = this.GetCheckBoxListData((System.Web.UI.WebControls.CheckBoxList)srcControl);	break;
					case "HtmlInputFile":		sXml = this.GetHtmlInputFileData((System.Web.UI.HtmlControls.HtmlInputFile)srcControl);	break;
					case "RadioButtonList":		sXml = this.GetRadioButtonListData((System.Web.UI.WebControls.RadioButtonList)srcControl);	break;
					case "RadioButton":			sXml = this.GetRadioButtonData((System.Web.UI.WebControls.RadioButton)srcControl);	break;
					// An unsupported control adds this plain text inside FORM-DATA rather than an
					// element, so the document still loads.
					default: sXml = srcControl.GetType().Name + ": Missing type support!";		break;
				}
				
				sbXml.Append(sXml);
			}

			sbXml.Append("</FORM-DATA>");
			// Replaces the whole template document with the newly collected form data.
			XmlTemplateDoc.LoadXml(sbXml.ToString());
		}
		public void SaveTemplate(string sTemplateName)
		{
			// determine the default save as name
			string sXmlFullName = Path.Combine(TemplatesFolderPath, sTemplateName+".xml");
			if (!Directory.Exists(TemplatesFolderPath))
				Directory.CreateDirectory(TemplatesFolderPath);
			// Save overwrites any existing template of the same name.
			XmlTemplateDoc.Save(sXmlFullName);
		}

		public void LoadTemplate(string templateName)
		{
			XmlTemplateDoc = new XmlDocument();
			// A null resolver stops the load from fetching external DTDs or entities.
			XmlTemplateDoc.XmlResolver = null;
			string resourceFileFullName = Path.Combine(TemplatesFolderPath, templateName+".xml");
			if (File.Exists(resourceFileFullName))
				XmlTemplateDoc.Load(resourceFileFullName);
			else
				throw new Exception("Load failed: file name could not be found!");
		}		

		/// <summary>
		/// Deletes the named template. A missing file throws instead of being ignored.
		/// </summary>
		public void PurgeTemplate(string templateName)
		{
			// combine the folder path and file name
			string sFixedFileName = Path.Combine(TemplatesFolderPath, templateName+".xml");
			
			// verify and cleanup file before saving
			if (File.Exists(sFixedFileName))
                File.Delete(sFixedFileName);
			else
				throw new Exception("Delete failed: file name could not be found!");
		}		

		public void RenameTemplate(string sTemplateName, string sNewName)
		{
			// combine the folder path and file name
			string sExistingName = Path.Combine(TemplatesFolderPath, sTemplateName+".xml");
			// Both names get the folder and the .xml extension added, so callers pass bare names
			// as listed in FileName.
			sNewName = Path.Combine(TemplatesFolderPath, sNewName+".xml");

			// verify and cleanup file before saving
			if (sNewName == sExistingName)
				return;
			else if (File.Exists(sNewName))
				throw new Exception("Move failed: file name already exists!");
			else if (File.Exists(sExistingName))
			{
				// The move runs only after the checks above: the same name does nothing, and an
				// existing target or a missing source throws.
				File.Move(sExistingName, sNewName);
			}
			else
			{
				throw new Exception("Move failed: file name could not be found!");
			}
		}		

		private XmlDocument XmlSimpleTransform(string sTransformSource)
		{
			System.Web.UI.WebControls.Xml Transformer = null;
			XmlDocument XmlDocOut = new XmlDocument();
			XslTransform TransformDoc=null;
			StringWriter SWriter = new StringWriter();

			// Without the XSLT file the transform is skipped and an empty document is returned.
			if (File.Exists(Path.Combine(TemplatesFolderPath, sTransformSource)) && (XmlTemplateDoc.OuterXml != null))
			{
				try
				{
					Transformer = new Xml();
					TransformDoc = new XslTransform();
					sTransformSource = "file://" + Path.Combine(TemplatesFolderPath, sTransformSource);
					TransformDoc.Load(sTransformSource);
					// The template is copied through OuterXml, so the transform leaves
					// XmlTemplateDoc untouched.
					XmlDocOut.LoadXml(XmlTemplateDoc.OuterXml);
					TransformDoc.Transform(XmlDocOut, null, SWriter);
					Transformer.Document = XmlDocOut;
					// Transformer.Document is XmlDocOut, so this reloads that same document with
					// the transform's text output, and that document is what gets returned.
					Transformer.Document.LoadXml(SWriter.ToString());
				}
				catch (Exception ex)
				{
					// The new message carries the full text and stack trace of the original, which
					// also stays attached as the inner exception.
					throw new Exception(ex.ToString(), ex);
				}
			}
			return (Transformer != null ? Transformer.Document : XmlDocOut);
		}

		private DataTable GetFileListing()
		{
			string [] aFileElement;
			// If the folder is missing, this table is returned with no columns and no rows.
			DataTable Filelist = new DataTable();

			// verify that there is a desired folder
			if (!Directory.Exists(TemplatesFolderPath))
				return Filelist;

			aFileElement = Directory.GetFiles(TemplatesFolderPath, "*.xml");

			// provide enough columns to house the results...
			Filelist.Columns.Add("FileName", typeof(System.String));
			Filelist.Columns.Add("FilePath", typeof(System.String));
			Filelist.Columns.Add("Description", typeof(System.String));
			Filelist.Columns.Add("FileSize", typeof(System.Int64));
			Filelist.Columns.Add("CreatedDate", typeof(System.DateTime));
			Filelist.Columns.Add("ModifiedDate",typeof(System.DateTime));

			// for every matching file load into arrays
			DataRow newRow;
			foreach (string fileEntry in aFileElement)
			{
				FileInfo tempFileInfo = new System.IO.FileInfo(fileEntry);
				// place the data into the table
				newRow = Filelist.NewRow();
				// FileName drops the .xml extension so it can be passed straight back to
				// LoadTemplate, PurgeTemplate or RenameTemplate.
				newRow["FileName"] = Path.GetFileNameWithoutExtension(fileEntry);
				newRow["FilePath"] = fileEntry;
				newRow["Description"] = "";
				newRow["FileSize"] = tempFileInfo.Length;
				newRow["CreatedDate"] = tempFileInfo.CreationTime;
				newRow["ModifiedDate"] = tempFileInfo.LastWriteTime;
				Filelist.Rows.Add(newRow);
			}
			// AcceptChanges marks the new rows as unchanged, so the table reports no pending
			// edits.
			Filelist.AcceptChanges();

			return( Filelist );
		}

		private string GetCheckBoxData(System.Web.UI.WebControls.CheckBox srcControl)
		{
			StringBuilder sValue = new StringBuilder();
			// | is the non-short-circuit OR, but both sides are plain reads, so it acts like ||.
			// With the defaults, a checked box with ID chkA gives <CheckBox name="chkA"
			// ></CheckBox>, and an unchecked box gives an empty string.
			if ( (srcControl.Checked) | (!leaveOutUnselected) )
			{
				sValue.Append("<"+srcControl.GetType().Name);
				sValue.Append(" name=\""+srcControl.ID+"\"");
				if (!leaveOutUnselected)
				{
					// The checked attribute is written only when unselected boxes are kept, since
					// otherwise presence alone already means checked.
					sValue.Append(" checked=\""+srcControl.Checked.ToString()+"\"");
				}
				sValue.Append(" >");
				if (!leaveOutTextLabels) sValue.Append(srcControl.Text);
				sValue.Append("</"+srcControl.GetType().Name+">");
			}
			return sValue.ToString();
		}

		private string GetTextBoxData(System.Web.UI.WebControls.TextBox srcControl)
		{
			StringBuilder sValue = new StringBuilder();
			if ( (srcControl.Text.Length > 0) | (!leaveOutUnselected) )
			{
				sValue.Append("<"+srcControl.GetType().Name);
				sValue.Append(" name=\""+srcControl.ID+"\"");
				sValue.Append(" >");
				// The text is HTML-encoded so markup characters do not break the surrounding XML.
				// SetTextBoxData decodes it again on load.
				sValue.Append(HttpContext.Current.Server.HtmlEncode(srcControl.Text));
				sValue.Append("</"+srcControl.GetType().Name+">");
			}
			return sValue.ToString();
		}

		private string GetDropDownListData(System.Web.UI.WebControls.DropDownList srcControl)
		{
			StringBuilder sValue = new StringBuilder();
			sValue.Append("<"+srcControl.GetType().Name);
			sValue.Append(" name=\""+srcControl.ID+"\"");
			sValue.Append(" >");
			foreach (ListItem li in srcControl.Items)
			{
				// The list element is always written, even when nothing is selected. With the
				// defaults only selected items appear, for example <DropDownList name="d"
				// ><ListItem value="a" ></ListItem></DropDownList>.
				if( (leaveOutUnselected) && (!li.Selected))
				{
					continue;
				}
				else
				{
					sValue.Append("<"+li.GetType().Name);
					if (!leaveOutUnselected && li.Selected) sValue.Append(" selected=\""+li.Selected.ToString()+"\"");
					sValue.Append(" value=\""+li.Value+"\"");
					sValue.Append(" >");
					if (!leaveOutTextLabels) sValue.Append(li.Text);
					sValue.Append("</"+li.GetType().Name+">");
				}
			}
			sValue.Append("</"+srcControl.GetType().Name+">");
			return sValue.ToString();
		}

		private string GetCheckBoxListData(System.Web.UI.WebControls.CheckBoxList srcControl)
		{
			StringBuilder sValue = new StringBuilder();
			sValue.Append("<"+srcControl.GetType().Name);
			sValue.Append(" name=\""+srcControl.ID+"\"");
			sValue.Append(" >");

			foreach (ListItem li in srcControl.Items)
			{
				// Uses the same item format as the drop-down list, so several selected boxes give
				// several ListItem children.
				if( (leaveOutUnselected) && (!li.Selected))
				{
					continue;
				}
				else
				{
					sValue.Append("<"+li.GetType().Name);
					if (!leaveOutUnselected && li.Selected) sValue.Append(" selected=\""+li.Selected.ToString()+"\"");
					sValue.Append(" value=\""+li.Value+"\"");
					sValue.Append(" >");
					if (!leaveOutTextLabels) sValue.Append(li.Text);
					sValue.Append("</"+li.GetType().Name+">");
				}
			}
			sValue.Append("</"+srcControl.GetType().Name+">");
			return sValue.ToString();
		}
		
		private string GetHtmlInputFileData(System.Web.UI.HtmlControls.HtmlInputFile srcControl)
		{
			StringBuilder sValue = new StringBuilder();
			// Only the posted file's name is kept, HTML-encoded; the file's content is not stored.
			if ( (srcControl.PostedFile.FileName.Length > 0) | (!leaveOutUnselected) )
			{
				sValue.Append("<"+srcControl.GetType().Name);
				sValue.Append(" name=\""+srcControl.ID+"\"");
				sValue.Append(" >");
				sValue.Append(HttpContext.Current.Server.HtmlEncode(srcControl.PostedFile.FileName));
				sValue.Append("</"+srcControl.GetType().Name+">");
			}
			return sValue.ToString();
		}

		private string GetRadioButtonData(System.Web.UI.WebControls.RadioButton srcControl)
		{
			StringBuilder sValue = new StringBuilder();
			if ( (srcControl.Checked) | (!leaveOutUnselected) )
			{
				sValue.Append("<"+srcControl.GetType().Name);
				sValue.Append( " name=\""+srcControl.ID+"\"");
				if (!leaveOutUnselected)
				{
					sValue.Append(" checked=\""+srcControl.Checked.ToString()+"\"");
				}
				sValue.Append(" >");
				if (!leaveOutTextLabels) sValue.Append(srcControl.Text);
				sValue.Append("</"+srcControl.GetType().Name+">");
			}
			return sValue.ToString();
		}


		private string GetRadioButtonListData(System.Web.UI.WebControls.RadioButtonList srcControl)
		{
			StringBuilder sValue = new StringBuilder();
			sValue.Append("<"+srcControl.GetType().Name);
			sValue.Append(" name=\""+srcControl.ID+"\"");
			sValue.Append(" >");

			foreach (ListItem li in srcControl.Items)
			{
				// Uses the same item format as the other lists.
				if( (leaveOutUnselected) && (!li.Selected))
				{
					continue;
				}
				else
				{
					sValue.Append("<"+li.GetType().Name);
					if (!leaveOutUnselected && li.Selected) sValue.Append(" selected=\""+li.Selected.ToString()+"\"");
					sValue.Append(" value=\""+li.Value+"\"");
					sValue.Append(" >");
					if (!leaveOutTextLabels) sValue.Append(li.Text);
					sValue.Append("</"+li.GetType().Name+">");
				}
			}
			sValue.Append("</"+srcControl.GetType().Name+">");
			return sValue.ToString();
		}

		private void SetCheckBoxData(System.Web.UI.WebControls.CheckBox tgtControl, XmlNode xmlContent)
		{
			// The box is cleared first, so a missing element leaves it unchecked. Otherwise it is
			// checked when the checked attribute is "True" (the text Boolean.ToString writes), or
			// whenever the element exists while leaveOutUnselected is set.
			tgtControl.Checked = false;

			if (xmlContent == null)
				return;

			// determine if the web control is checked
			tgtControl.Checked = ((xmlContent.SelectSingleNode("@checked[.='True']") != null) || (leaveOutUnselected));
		}

		private void SetTextBoxData(System.Web.UI.WebControls.TextBox tgtControl, XmlNode xmlContent)
		{
			// The box is cleared first, so a missing element leaves it empty.
			tgtControl.Text = "";

			if (xmlContent == null)
				return;

			tgtControl.Text = HttpContext.Current.Server.HtmlDecode(xmlContent.InnerText);
		}

		private void SetDropDownListData(System.Web.UI.WebControls.DropDownList tgtControl, XmlNode xmlContent)
		{
			// reset the existing selections...
			tgtControl.ClearSelection();

			// verify for content in the serialized string
			if (xmlContent == null)
				return;

			// attempt to set the current selection...
			try
			{
				// A saved value that is no longer in the list makes FindByValue return null, and
				// the assignment then throws. The catch below writes the exception to debug
				// output, and any remaining children are not applied.
				foreach (XmlNode child in xmlContent.ChildNodes)
				{
					(tgtControl.Items.FindByValue(child.SelectSingleNode("@value").Value)).Selected = (  (child.SelectSingleNode( "@selected[.='True']" )!= null) || (leaveOutUnselected));
				}
			}
				// but if the value doesn't exist, just leave it alone....
			catch(Exception e)
			{
				System.Diagnostics.Debug.WriteLine(e);
			}

		}

		private void SetCheckBoxListData(System.Web.UI.WebControls.CheckBoxList tgtControl, XmlNode xmlContent)
		{
			// reset the existing selections...
			tgtControl.ClearSelection();

			// verify for content in the serialized string
			if (xmlContent == null)
				return;

			// attempt to set the current selection...
			foreach (XmlNode child in xmlContent.ChildNodes)
			{
				// Unlike in the drop-down list, a missing value here skips only that one item.
				ListItem currentItem = tgtControl.Items.FindByValue(child.SelectSingleNode("@value").Value);
				if (currentItem == null)
					continue;

				currentItem.Selected = ( (child.SelectSingleNode( "@selected[.='True']" )!= null) || (leaveOutUnselected));
			}
		}
		
		private void SetHtmlInputFileData(System.Web.UI.HtmlControls.HtmlInputFile tgtControl, XmlNode xmlContent)
		{
			string fileName = "";

			if (xmlContent != null)
			{
				fileName = xmlContent.InnerText;
			}
			// The saved file name is written into the rendered Value and text attributes; the
			// control's posted file is not touched.
			tgtControl.Attributes.Add("Value", fileName);
			tgtControl.Attributes.Add("text", fileName);
		}

		private void SetRadioButtonListData(System.Web.UI.WebControls.RadioButtonList tgtControl, XmlNode xmlContent)
		{
			// reset the existing selections...
			tgtControl.ClearSelection();

			// verify for content in the serialized string
			if (xmlContent == null)
				return;

			// attempt to set the current selection...
			foreach (XmlNode child in xmlContent.ChildNodes)
			{
				// Each saved item is matched by value, and unknown values are skipped.
				ListItem currentItem = tgtControl.Items.FindByValue(child.SelectSingleNode("@value").Value);
				if (currentItem == null)
					continue;

				currentItem.Selected = ( (child.SelectSingleNode( "@selected[.='True']" )!= null) || (leaveOutUnselected));
			}
			return;
		}

		private void SetRadioButtonData(System.Web.UI.WebControls.RadioButton tgtControl, XmlNode xmlContent)
		{
			// Follows the same rules as SetCheckBoxData: cleared first, then checked if the
			// element exists and either carries a "True" checked attribute or leaveOutUnselected
			// is set.
			tgtControl.Checked = false;

			if (xmlContent == null)
				return;

			// determine if the web control is checked
			tgtControl.Checked = ((xmlContent.SelectSingleNode("@checked[.='True']") != null) || (leaveOutUnselected));
			return;
		}

        private void ddlImportPortals_SelectedIndexChanged(DropDownList cmbObject)
        {
            DotNetNuke.Security.Roles.RoleController objRoles = new DotNetNuke.Security.Roles.RoleController();
            // The selected value is parsed as a portal id, so a non-numeric value throws a
            // FormatException.
            int portalId = int.Parse(cmbObject.SelectedValue);
            ArrayList roles=objRoles.GetPortalRoles(portalId );
            try
            {
                // The roles list is a sibling control found through the user control's parent. It
                // is bound with RoleName as the text and RoleID as the value.
                CheckBoxList cblAdditionalRoles = (CheckBoxList)ucControl.Parent.FindControl("cblImportAdditionalRoles");

                cblAdditionalRoles.DataTextField = "RoleName";
                cblAdditionalRoles.DataValueField = "RoleID";
                cblAdditionalRoles.DataSource = roles;
                cblAdditionalRoles.DataBind();

            }
            finally
            {
            }
        }
	}
}
