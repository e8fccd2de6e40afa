using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Xsl;
using System.Security;
using System.IO;
using DotNetNuke.Security.Roles;


namespace ZalneLix.UMS.Tools.ImportExport
{
    class Templates : ITemplates
    {
        private const string folderName = "Templates";          // subFolder name

        private string subFolderName = "";                 // use a subfolder of the generic one to separate templates from files



        private System.Xml.XmlDocument XmlDataTemplate;
        private string controlNames;
        private string TemplatesFolderPath;
        private bool leaveOutTextLabels = true;     // if true, the text for controls is not saved (this was done to save work else)
        /// <summary>
        /// Both flags are set only here. Templates therefore hold only checked, selected or filled
        /// controls and no label texts, and the Set methods below rely on this.
        /// </summary>
        private bool leaveOutUnselected = true;     // if true, unselected controls are not saved but removed from output
        private System.Web.UI.UserControl ucControl;  // parent usercontrol for the ImportExportFacade control



        /// <summary>
        /// Constructor for the class ..
        /// </summary>
        /// <param name="ucControl">The usercontrol whose parent holds the controls to store in the template</param>
        /// <param name="controlNames">A semi-colon separated list (string) containing the ControlIDs in the sequence desired for the template.</param>
        internal Templates(UserControl ucControl, string controlNames)
        {
            this.ucControl = ucControl;
            this.controlNames = controlNames;
            this.TemplatesFolderPath = System.Web.HttpContext.Current.Server.MapPath(Consts._path_Templates_ImportExport);


            // check if we need to create a unique post for this ControlID the will be  used as a subfolder for the templates uploaded for this control!
            if (this.subFolderName.Length == 0)
            {
                // subFolderName is always empty at this point, so each user control gets its own
                // template folder named after its ID.
                this.subFolderName = this.ucControl.ID;
            }

            this.TemplatesFolderPath = Path.Combine(this.TemplatesFolderPath, this.subFolderName);

            this.XmlTemplateDoc = new System.Xml.XmlDocument();
        }



        #region Public members

        // property
        public string ControlNames
        {
            get { return this.controlNames; }
            set { controlNames = value; }
        }


        // property
        public DataTable FileListing
        {
            get
            {
                // The folder is read again on every access.
                return this.getFileListing();
            }

        }  // FileListing



        // property
        public System.Xml.XmlDocument XmlTemplateDoc
        {
            get
            {
                return this.XmlDataTemplate;
            }

            set
            {
                this.XmlDataTemplate = value;
            }

        }  // XmlDocument


        // property
        public XmlDocument XmlDocumentSimple
        {
            get
            {
                // The transformation runs on every access, with the stylesheet taken from the
                // storage folder.
                return this.XmlSimpleTransform("simple.xslt");
            }

        }  // XmlDocumentSimple


        /// <summary>
        /// property to fetch the value of the TemplatesFolderPath
        /// </summary>
        public string StorageFolderPath
        {
            get
            {
                return this.TemplatesFolderPath;
            }
        }


        public string SubFolderName
        {
            get { return subFolderName; }
            set { this.subFolderName = value; }
        }



        /// <summary>
        /// Populate / Binds the xmlData to the controls
        /// </summary>
        public void SetFormValues()
        {
            string[] ctrlNames = this.controlNames.Split(";".ToCharArray());

            foreach (string CtrlName in ctrlNames)
            {
                Control ctrl = this.ucControl.Parent.FindControl(CtrlName.Trim());
                if (ctrl != null)
                {
                    // find this control in the collection
                    XmlNode xmlContent = this.XmlTemplateDoc.SelectSingleNode("*/*[@name='" + ctrl.ID + "']");

                    // Dispatch is on the exact runtime type name, so subclasses of these controls
                    // are not restored. Unknown types are skipped here, while collecting writes a
                    // marker text for them.
                    switch (ctrl.GetType().Name)
                    {
                        case "CheckBox":
                            this.SetCheckBoxData((CheckBox)ctrl, xmlContent);
                            break;
                        case "TextBox":
                            this.SetTextBoxData((TextBox)ctrl, xmlContent);
                            break;
                        case "DropDownList":
                            this.SetDropDownListData((DropDownList)ctrl, xmlContent);
                            break;
                        case "CheckBoxList":
                            this.SetCheckBoxListData((CheckBoxList)ctrl, xmlContent);
                            break;
                        case "HtmlInputFile":
                            this.SetHtmlInputFileData((HtmlInputFile)ctrl, xmlContent);
                            break;
                        case "RadioButtonList":
                            this.SetRadioButtonListData((RadioButtonList)ctrl, xmlContent);
                            break;
                        case "RadioButton":
                            this.SetRadioButtonData((RadioButton)ctrl, xmlContent);
                            break;

                    } // endswitch
                }
            } // foreach controlName

        }  // SetFormValues()


        /// <summary>
        /// Read the content of the controls based on their order and type (needs to be configurable!)
        /// Overview:
        /// for each control grab the value (or context) 
        /// append it to an xmlOutput (string builder)
        /// </summary>
        public void CollectFormValues()
        {
            // determine initial values
            string controlData;
            StringBuilder xmlOutput = new StringBuilder();

            // create an array with controls based on the input in the constructor
            string[] ctrlNames = this.controlNames.Split(";".ToCharArray());

            // Elements are written in controlNames order. IDs not found next to the user control
            // are skipped.
            foreach (string CtrlName in ctrlNames)
            {
                Control ctrl = this.ucControl.Parent.FindControl(CtrlName.Trim());
                if (ctrl != null)
                {
                    switch (ctrl.GetType().Name)
                    {
                        case "CheckBox":
                            controlData = this.GetCheckBoxData((CheckBox)ctrl);
                            break;
                        case "TextBox":
                            controlData = this.GetTextBoxData((TextBox)ctrl);
                            break;
                        case "DropDownList":
                            controlData = this.GetDropDownListData((DropDownList)ctrl);
                            break;
                        case "CheckBoxList":
                            controlData = this.GetCheckBoxListData((CheckBoxList)ctrl);
                            break;
                        case "HtmlInputFile":
                            controlData = this.GetHtmlInputFileData((HtmlInputFile)ctrl);
                            break;
                        case "RadioButtonList":
                            controlData = this.GetRadioButtonListData((RadioButtonList)ctrl);
                            break;
                        case "RadioButton":
                            controlData = this.GetRadioButtonData((RadioButton)ctrl);
                            break;

                        default:
                            // This text ends up as a text node under the root. Loading never reads
                            // it, because the lookup in SetFormValues matches elements only.
                            controlData = ctrl.GetType().Name + ": Missing type support!";
                            break;
                    } // endswitch

                    xmlOutput.Append(controlData);

                }
            } // foreach

            // The collected fragments are parsed as the root's inner XML, so a single malformed
            // fragment makes InnerXml throw XmlException. When no listed control is found, the
            // result is just <FORM-DATA />.
            this.XmlTemplateDoc.LoadXml("<FORM-DATA />");
            this.XmlTemplateDoc.DocumentElement.InnerXml = xmlOutput.ToString();

        }  // CollectFormValues()


        /// <summary>
        /// Save the current xmlDocument under the given template name
        /// </summary>
        /// <param name="sTemplateName">Name of the template to save</param>
        public void SaveTemplate(string sTemplateName)
        {
            // An existing template of the same name is overwritten without warning.
            string targetFileName = this.GetTemplateFilePath(sTemplateName);

            // create the path if needed
            if (!System.IO.Directory.Exists(this.StorageFolderPath))
            {
                // CreateDirectory also creates any missing parent folders.
                System.IO.Directory.CreateDirectory(this.StorageFolderPath);
            }

            // save the file
            this.XmlTemplateDoc.Save(targetFileName);
        }


        /// <summary>
        /// Save the current xmlDocument under a new name
        /// </summary>
        /// <param name="sTemplateName">Name of the current file to rename</param>
        /// <param name="sNewName">Name to save the file as</param>
        public void RenameTemplate(string sTemplateName, string sNewName)
        {
            // concatenate path  and filename for the template to load
            string Source = this.GetTemplateFilePath(sTemplateName);
            sNewName = this.GetTemplateFilePath(sNewName);

            #region Validate template file name
            // procedure:
            // 1) check if file already exists
            // if identical - OK
            if (sNewName == Source)
            {
                // Both paths are normalized by GetTemplateFilePath, so two names that resolve to
                // the same string count as no change.
                return;
            }


            // check if the file exists
            if (File.Exists(sNewName))
            {
                // The target is checked before the source, so a name clash is reported even when
                // the source is missing.
                throw new Exception("Move failed: file name already exists!");
            }
            #endregion


            // [a] .. rename it
            if (File.Exists(Source))
            {
                File.Move(Source, sNewName);
            }
            else
            {
                throw new Exception("Move failed: file name could not be found!");
            }
        } // Rename


        /// <summary>
        /// Loads a template from the storage folder
        /// </summary>
        /// <param name="templateName">Name of the template to load</param>
        public void LoadTemplate(string templateName)
        {
            // create a new XmlDocument
            this.XmlTemplateDoc = new XmlDocument();

            // Concenate path & filename from a source path
            string sTarget = this.GetTemplateFilePath(templateName);

            // The document was already replaced above. A missing file therefore leaves
            // XmlTemplateDoc empty rather than holding the previous template.
            if (System.IO.File.Exists(sTarget))
            {
                this.XmlTemplateDoc.Load(sTarget);
            }
            else
            {
                throw new Exception("Load failed: file name could not be found!");
            }

        } // loadTemplate()


        /// <summary>
        /// Delete an existing XML file
        /// </summary>
        /// <param name="templateName">Name of the template to delete</param>
        public void PurgeTemplate(string templateName)
        {
            // concatenate path & filename to check target
            string sTarget = this.GetTemplateFilePath(templateName);

            // check if the file exists
            if (System.IO.File.Exists(sTarget))
            {
                // delete!
                System.IO.File.Delete(sTarget);
            }
            else
            {
                // A missing template is an error here, not a silent no-op.
                throw new Exception("Delete failed: file name could not be found!");
            }
        }  // Delete


        #endregion




        #region Private members


        /// <summary>
        /// Builds the full file path of a template, which must lie directly in the storage folder
        /// </summary>
        /// <param name="templateName">Name of the template</param>
        /// <returns>The full path of the template file</returns>
        private string GetTemplateFilePath(string templateName)
        {
            // Template names may only resolve to files directly inside the storage folder. The
            // trailing separator is trimmed because Path.GetDirectoryName never returns one, and
            // the comparison below would otherwise fail for every name.
            string folder = Path.GetFullPath(this.StorageFolderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string target = Path.GetFullPath(Path.Combine(folder, templateName + ".xml"));

            // Example with folder C:\T\ctl: "a" gives C:\T\ctl\a.xml and passes. "..\a" gives
            // C:\T\a.xml and "sub\a" gives C:\T\ctl\sub\a.xml, and both are rejected. Case is
            // ignored because Windows paths are case-insensitive. Save, load, rename and delete
            // all resolve names here, so an invalid name throws before any file is touched.
            if (!string.Equals(Path.GetDirectoryName(target), folder, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid template name.", "templateName");
            }

            return target;
        }


        /// <summary>
        /// Performs an XSL Transformation using the given stylesheet from the storage folder
        /// </summary>
        /// <param name="sTransformSource">File name of the stylesheet</param>
        /// <returns>The transformation output</returns>
        private XmlDocument XmlSimpleTransform(string sTransformSource)
        {
            Xml xmlBinder = null;
            XmlDocument outputContent = new XmlDocument ();

            // Create the required objects
            // - input, 
            //          (xmlTemplateDoc.OuterXml)
            // - param, 
            //          null
            // - output, 
            //          use xml ctrl to grab output
            // - transformSource, 
            //          "fixed" as "simple.xslt" but not with a full path..
            
            if ((File.Exists(Path.Combine(this.StorageFolderPath, sTransformSource))) && (this.XmlTemplateDoc.OuterXml != null))
            {
                try
                {
                    xmlBinder = new Xml();

                    XslTransform xslTran = new XslTransform();


                    // change parameter to file (path)name
                    sTransformSource = @"file://" + Path.Combine(this.StorageFolderPath, sTransformSource);

                    // load the file into the controller
                    xslTran.Load(sTransformSource);

                    
                    // provide input to the controller
                    if (xmlBinder.Document != null)
                    {
                        xmlBinder.Document.LoadXml(this.XmlTemplateDoc.OuterXml.ToString());
                    }


                    // setup output file/contentTarget
                    XmlResolver outputFileTarget = new XmlUrlResolver();


                    TextWriter textWriter2 = new StringWriter();
                    xslTran.Transform(this.XmlTemplateDoc, null, textWriter2, outputFileTarget);
                    outputContent.LoadXml(textWriter2.ToString());

                    
                    // assign the transformation output data to the Xml-Control
                    xmlBinder.Document = outputContent;

                }
                catch (Exception ex)
                {
                    // Rethrown with the full exception text as message, keeping the original as
                    // inner exception.
                    throw new Exception(ex.ToString(), ex);
                }

            }

            // return the transformation
            return (xmlBinder != null) ? xmlBinder.Document : outputContent;


        } // transform method 


        /// <summary>
        /// Retrieves a listing of xmlFiles in a certain folder
        /// </summary>
        /// <returns>A table with one row per template file</returns>
        private DataTable getFileListing()
        {
            string[] fileListing;

            // create datatable
            DataTable dt = new DataTable();

            //return empty datatable
            if (Directory.Exists(this.StorageFolderPath) == false)
            {
                // A missing folder returns a table without columns, while an existing empty folder
                // gives the columns and no rows.
                return dt;
            }

            fileListing = Directory.GetFiles(this.StorageFolderPath, "*.xml");

            // create columns
            dt.Columns.Add("FileName", typeof(string));
            dt.Columns.Add("FilePath", typeof(string));
            dt.Columns.Add("Description", typeof(string));
            dt.Columns.Add("FileSize", typeof(long));
            dt.Columns.Add("CreatedDate", typeof(DateTime));
            dt.Columns.Add("ModifiedDate", typeof(DateTime));


            //fill content
            DataRow dr;
            System.IO.FileInfo fileInfo;
            foreach (string _file in fileListing)
            {
                fileInfo = new System.IO.FileInfo(_file);

                //create new row
                dr = dt.NewRow();
                // The extension is dropped so the name can be passed straight back to Load, Rename
                // or Purge.
                dr["FileName"] = System.IO.Path.GetFileNameWithoutExtension(_file);
                dr["FilePath"] = _file;
                dr["Description"] = "";
                dr["FileSize"] = fileInfo.Length;
                dr["CreatedDate"] = fileInfo.CreationTime;
                dr["ModifiedDate"] = fileInfo.LastWriteTime;

                //add row to table
                dt.Rows.Add(dr);
            }

            //accept the changes
            dt.AcceptChanges();

            return dt;

        }  // getFileListing


        private string GetCheckBoxData(CheckBox srcControl)
        {
            StringBuilder sbControl = new StringBuilder();

            // create a new entry in this doument with the concerned data
            if ((srcControl.Checked == true) || (this.leaveOutUnselected == false))
            {
                sbControl.Append("<" + srcControl.GetType().Name);              // controlType
                sbControl.Append(" name=\"" + srcControl.ID + "\"");            // id
                if (this.leaveOutUnselected == false)
                { 
                    sbControl.Append(" checked=\"" + srcControl.Checked.ToString() + "\""); 
                }
                sbControl.Append(" >");

                if (this.leaveOutTextLabels == false)
                {
                    sbControl.Append(SecurityElement.Escape(srcControl.Text));
                }

                // Add closing tag
                sbControl.Append("</" + srcControl.GetType().Name + ">");
            }
            return sbControl.ToString();

        }  // GetCheckBoxData


        private string GetTextBoxData(TextBox srcControl)
        {
            StringBuilder sbControl = new StringBuilder();

            // With unselected controls left out, an empty TextBox writes nothing and loads back as
            // an empty string.
            if ((srcControl.Text.Length  > 0) || (this.leaveOutUnselected == false))
            {
                sbControl.Append("<" + srcControl.GetType().Name);
                sbControl.Append(" name=\"" + srcControl.ID + "\"");
                sbControl.Append(" >");
                // Escaped so that &, <, > and quotes in the text keep the fragment valid XML.
                sbControl.Append(SecurityElement.Escape(srcControl.Text));

                // Add closing tag
                sbControl.Append("</" + srcControl.GetType().Name + ">");
            }
            return sbControl.ToString();

        }  // GetTextBoxData


        private string GetDropDownListData(DropDownList srcControl)
        {
            StringBuilder sbControl = new StringBuilder();

            // Append opening tag
            sbControl.Append("<" + srcControl.GetType().Name);
            sbControl.Append(" name=\"" + srcControl.ID + "\"");
            sbControl.Append(" >");

            foreach (ListItem item in srcControl.Items)
            {
                // create a new entry in this document with the concerned data
                if ((this.leaveOutUnselected == false) || (item.Selected == true))
                {
                    // assume the incoming node is an ListItem node
                    sbControl.Append("<" + item.GetType().Name);

                    if (this.leaveOutUnselected == false)
                    {
                        if (item.Selected == true)
                        {
                            sbControl.Append(" selected=\"" + item.Selected.ToString() + "\"");
                        }

                    }

                    sbControl.Append(" value=\"" + item.Value + "\"");
                    sbControl.Append(" >");

                    if (this.leaveOutTextLabels == false)
                    {
                        sbControl.Append(SecurityElement.Escape(item.Text));
                    }

                    // Add closing tag
                    sbControl.Append("</" + item.GetType().Name + ">");

                }

            }   // #foreach listItem

            // Add closing tag
            sbControl.Append("</" + srcControl.GetType().Name + ">");


            return sbControl.ToString();

        }  // GetDropDownListData


        private string GetCheckBoxListData(CheckBoxList srcControl)
        {
            StringBuilder sbControl = new StringBuilder();

            // Append opening tag
            sbControl.Append("<" + srcControl.GetType().Name);
            sbControl.Append(" name=\"" + srcControl.ID + "\"");
            sbControl.Append(" >");

            foreach (ListItem item in srcControl.Items)
            {
                // create a new entry in this document with the concerned data
                if ((this.leaveOutUnselected == false) || (item.Selected == true))
                {

                    // assume the incoming node is an ListItem node 
                    sbControl.Append("<" + item.GetType().Name);

                    if (this.leaveOutUnselected == false)
                    {
                        if (item.Selected == true)
                        {
                            sbControl.Append(" selected=\"" + item.Selected.ToString() + "\"");
                        }
                    }

                    sbControl.Append(" value=\"" + item.Value + "\"");
                    sbControl.Append(" >");

                    if (this.leaveOutTextLabels == false)
                    {
                        sbControl.Append(SecurityElement.Escape(item.Text));
                    }

                    // Add closing tag
                    sbControl.Append("</" + item.GetType().Name + ">");

                }

            }   // #foreach listItem

            // Add closing tag
            sbControl.Append("</" + srcControl.GetType().Name + ">");


            return sbControl.ToString();

        }  // GetCheckBoxListData


        private string GetHtmlInputFileData(HtmlInputFile srcControl)
        {
            StringBuilder sbControl = new StringBuilder();

            // The logic is simple:
            // - if the control contains data, create new entry in xmlDocument, and store its data
            if (((srcControl.PostedFile != null) && (srcControl.PostedFile.FileName.Length > 0)) || (this.leaveOutUnselected == false))
            {
                sbControl.Append("<" + srcControl.GetType().Name);
                sbControl.Append(" name=\"" + srcControl.ID + "\"");
                sbControl.Append(" >");
                sbControl.Append(SecurityElement.Escape(srcControl.PostedFile.FileName));

                // Add closing tag
                sbControl.Append("</" + srcControl.GetType().Name + ">");
            }
            return sbControl.ToString();

        }  // GetFileUploadData


        private string GetRadioButtonData(RadioButton srcControl)
        {
            StringBuilder sbControl = new StringBuilder();

            // create a new entry in this doument with the concerned data
            if ((srcControl.Checked == true) || (this.leaveOutUnselected == false))
            {
                sbControl.Append("<" + srcControl.GetType().Name);              // controlType
                sbControl.Append(" name=\"" + srcControl.ID + "\"");            // id
                if (this.leaveOutUnselected == false)
                {
                    sbControl.Append(" checked=\"" + srcControl.Checked.ToString() + "\"");
                }
                sbControl.Append(" >");

                if (this.leaveOutTextLabels == false)
                {
                    sbControl.Append(SecurityElement.Escape(srcControl.Text));
                }

                // Add closing tag
                sbControl.Append("</" + srcControl.GetType().Name + ">");
            }
            return sbControl.ToString();

        }  // GetRadioButtonData


        private string GetRadioButtonListData(RadioButtonList srcControl)
        {
            StringBuilder sbControl = new StringBuilder();

            // Append the opening tag for this node
            sbControl.Append("<" + srcControl.GetType().Name);
            sbControl.Append(" name=\"" + srcControl.ID + "\"");
            sbControl.Append(" >");


            foreach (ListItem item in srcControl.Items)
            {
                // create a new entry in this document with the concerned data
                if ((this.leaveOutUnselected == false) || (item.Selected == true))
                {

                    // assume the incoming node is an ListItem node 
                    sbControl.Append("<" + item.GetType().Name);

                    if (this.leaveOutUnselected == false)
                    {
                        if (item.Selected == true)
                        {
                            sbControl.Append(" selected=\"" + item.Selected.ToString() + "\"");
                        }
                    }

                    sbControl.Append(" value=\"" + item.Value + "\"");
                    sbControl.Append(" >");

                    if (this.leaveOutTextLabels == false)
                    {
                        sbControl.Append(SecurityElement.Escape(item.Text));
                    }

                    // Add closing tag
                    sbControl.Append("</" + item.GetType().Name + ">");

                }

            }   // #foreach listItem

            // Add closing tag
            sbControl.Append("</" + srcControl.GetType().Name + ">");


            return sbControl.ToString();

        }  // GetRadioButtonListData




        private void SetCheckBoxData(CheckBox tgtControl, XmlNode xmlContent)
        {
            // first reset control
            tgtControl.Checked = false;

            if (xmlContent == null)
            {
                return;
            }


            // attribute checked has a value member set to either True or False (string)
            if (xmlContent.SelectSingleNode("@checked[.='True']") != null)
            {
                tgtControl.Checked = true;
            }
            else
            {
                // With unselected controls left out, a CheckBox element is only stored when the
                // box was checked. Its presence alone therefore means checked, even without a
                // checked attribute.
                if (this.leaveOutUnselected == true)
                {
                    tgtControl.Checked = true;
                }
                else
                {
                    tgtControl.Checked = false;
                }
            }


        }  // SetCheckBoxData


        private void SetTextBoxData(TextBox tgtControl, XmlNode xmlContent)
        {
            tgtControl.Text = "";

            if (xmlContent == null)
            {
                return;
            }


            tgtControl.Text = xmlContent.InnerText;

        }  // SetTextBoxData


        private void SetDropDownListData(DropDownList tgtControl, XmlNode xmlContent)
        {
            // first reset control
            tgtControl.ClearSelection();

            if (xmlContent == null)
            {
                return;
            }

            foreach (XmlNode item in xmlContent.ChildNodes)
            {
                // each item needs to be addressed by its Value ..ouch ..
                ListItem li = tgtControl.Items.FindByValue(item.SelectSingleNode("@value").Value);
                if (li != null)
                {
                    // With unselected items left out, every stored ListItem was selected, so a
                    // match is selected even without a selected attribute.
                    li.Selected = (item.SelectSingleNode("@selected[.='True']") != null) || (this.leaveOutUnselected == true);
                }
            }


            // The portal list is handled after its own selection is restored, so the roles bound
            // next belong to the loaded portal. DataBind replaces the items of
            // cblImportAdditionalRoles, so that list must come after ddlImportPortals in
            // controlNames. If it comes first, the selection restored into it is lost.
            if (tgtControl.ID == "ddlImportPortals")
            {
                this.ddlImportPortals_SelectedIndexChanged(tgtControl);
            }
        } // SetDropDownListData



        private void SetCheckBoxListData(CheckBoxList tgtControl, XmlNode xmlContent)
        {
            // first reset control
            tgtControl.ClearSelection();

            if (xmlContent == null)
            {
                return;
            }




            foreach (XmlNode item in xmlContent.ChildNodes)
            {
                // each item needs to be addressed by its Value ..ouch ..
                ListItem li = tgtControl.Items.FindByValue(item.SelectSingleNode("@value").Value);
                if (li != null)
                {
                    li.Selected = ((item.SelectSingleNode("@selected[.='True']") != null) || (this.leaveOutUnselected == true));
                }
            }
        } // SetCheckBoxListData



        private void SetHtmlInputFileData(HtmlInputFile tgtControl, XmlNode xmlContent)
        {
            string sContent = "";

            if (xmlContent != null)
            {
                sContent = xmlContent.InnerText;
            }

            // The attributes are written even without a stored node, and then get an empty value.
            tgtControl.Attributes.Add("Value", sContent);
            tgtControl.Attributes.Add("text", sContent);

        }  // SetFileUploadData


        private void SetRadioButtonListData(RadioButtonList tgtControl, XmlNode xmlContent)
        {
            tgtControl.ClearSelection();

            if (xmlContent == null)
            {
                return;
            }

            foreach (XmlNode item in xmlContent.ChildNodes)
            {
                // each item needs to be addressed by its Value ..ouch ..
                int lngIndex = Convert.ToInt32(item.SelectSingleNode("@value").Value);
                ListItem li = tgtControl.Items.FindByValue(lngIndex.ToString());
                if (li != null)
                {
                    li.Selected = ((item.SelectSingleNode("@selected[.='True']") != null) || (this.leaveOutUnselected == true));
                }
            }

        }  // SetRadioButtonListData


        private void SetRadioButtonData(RadioButton tgtControl, XmlNode xmlContent)
        {
            // first reset control
            tgtControl.Checked = false;

            if (xmlContent == null)
            {
                return;
            }


            // attribute checked has a value member set to either True or False (string)
            if (xmlContent.SelectSingleNode("@checked[.='True']") != null)
            {
                tgtControl.Checked = true;
            }
            else
            {
                // Same rule as for CheckBox: with unselected controls left out, a stored
                // RadioButton element means it was checked.
                if (this.leaveOutUnselected == true)
                {
                    tgtControl.Checked = true;
                }
                else
                {
                    tgtControl.Checked = false;
                }
            }

        }  // SetRadioButtonData

        #endregion

        /// <summary>
        /// Reloads the additional roles for the portal selected in the dropdown
        /// </summary>
        /// <param name="cmbObject">The portal dropdown</param>
        private void ddlImportPortals_SelectedIndexChanged(object cmbObject)
        {
            ListControl src = (ListControl)cmbObject;
            // A portal must be selected, because an empty SelectedValue makes int.Parse throw
            // FormatException.
            int iPortalId = int.Parse(src.SelectedValue);
            RoleController _roleController = new RoleController();

            // get roles from current portal
            IList<RoleInfo> addRoles = _roleController.GetRoles(iPortalId);

            // The role list is looked up next to the user control and must exist there as a
            // CheckBoxList with this ID.
            CheckBoxList chkImportAdditionalRoles = (CheckBoxList)this.ucControl.Parent.FindControl("cblImportAdditionalRoles");

            chkImportAdditionalRoles.DataTextField = "RoleName";
            chkImportAdditionalRoles.DataValueField = "RoleID";
            chkImportAdditionalRoles.DataSource = addRoles;
            chkImportAdditionalRoles.DataBind();
        }
    }
}
