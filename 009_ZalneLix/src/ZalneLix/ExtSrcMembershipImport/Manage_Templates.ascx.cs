/*
 * A web user control that lists saved form templates and lets the user pick, load, save, rename
 * and delete them, applying a loaded template through SetFormValues. A Templates object from the
 * DataTemplates tools is rebuilt in every Page_Load from this control and ControlNames, and all
 * template work goes through that object. Visibility of pnlTemplateList and pnlTemplateControl is
 * flipped by cmdViewToggle, and the grid is rebound only while pnlTemplateList is visible. The
 * grid's edit row index survives postbacks in session state. Subscribers to OnItemSelectChange are
 * notified after a template has been loaded and applied.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WCDataTemplates=ZalneLix.ExtSrcMembershipImport.Tools.DataTemplates;
using ZalneLix.ExtSrcMembershipImport.Tools.DataTemplates;

namespace ZalneLix.ExtSrcMembershipImport {
	public class ManageTemplatesESMDI : System.Web.UI.UserControl
	{
        protected System.Web.UI.WebControls.ImageButton cmdEditTemplate;
        /// <summary>
        /// Created anew in each Page_Load; the click and command handlers that run later in the
        /// same postback use that instance.
        /// </summary>
        private WCDataTemplates.Templates TemplateSet;
        protected System.Web.UI.WebControls.Panel pnlAddTemplate;
        protected System.Web.UI.WebControls.LinkButton cmdAddNewTemplate;
        protected System.Web.UI.WebControls.TextBox txtNewTemplate;
        protected System.Web.UI.WebControls.Panel pnlTemplateList;
        protected System.Web.UI.WebControls.LinkButton cmdTemplateMinimal;
        protected System.Web.UI.WebControls.Panel pnlTemplateControl;
        protected System.Web.UI.HtmlControls.HtmlTable tblTemplateEdit;
        protected System.Web.UI.HtmlControls.HtmlTable tblManageTemplates;
        protected System.Web.UI.WebControls.DropDownList cmbTemplateList;
        protected System.Web.UI.WebControls.LinkButton cmdManageTemplates;
        protected System.Web.UI.WebControls.RegularExpressionValidator revTxtNewName;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.DataGrid grdTemplateFiles;
        protected System.Web.UI.HtmlControls.HtmlTable tblDetails;
       



        #region private members

        public delegate void OnItemSelectChangeHandler(object sender, EventArgs e);

        /// <summary>
        /// Backing delegate for OnItemSelectChange; it stays null until someone subscribes, which
        /// is why every call site checks it first.
        /// </summary>
        private OnItemSelectChangeHandler _OnItemSelectChange;

        /// <summary>
        /// Set by the hosting page and may stay null, so the error handlers check it before
        /// logging.
        /// </summary>
        private ZalneLix.ExtSrcMembershipImportLogic.ImportLogic logic;
        /// <summary>
        /// Updated to match pnlTemplateList visibility after each view toggle.
        /// </summary>
        private bool listMode = false;
        /// <summary>
        /// Passed to the Templates constructor in Page_Load, so it must be assigned before the Load
        /// event.
        /// </summary>
        private string controlNames = "";

        #endregion

        #region properties

        public event ManageTemplatesESMDI.OnItemSelectChangeHandler OnItemSelectChange
        {
            add
            {
               _OnItemSelectChange += value;
            }
            remove
            {
               _OnItemSelectChange -= value;
            }
        }

        public ZalneLix.ExtSrcMembershipImportLogic.ImportLogic Logic
        {
            get { return logic; }                        
            set { logic = value; }                        
        } 

        public bool ListMode
        {
            get { return listMode; }
            set { listMode = value; }
        }

        public string ControlNames
        {
            get { return controlNames; }
            set { controlNames = value; }
        }
        #endregion


		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
            // Wires the grid, dropdown and minimal-view handlers during Init, before postback
            // events are raised.
            BindEvents();

			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.cmdManageTemplates.Click += new System.EventHandler(this.cmdManageTemplates_Click);
            this.cmdAddNewTemplate.Click += new System.EventHandler(this.cmdAddNewTemplate_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void BindEvents()
        {

            this.grdTemplateFiles.SelectedIndexChanged += new System.EventHandler(this.grdTemplateFiles_SelectedIndexChanged);
            this.grdTemplateFiles.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.grdTemplateFiles_ItemCommand);
            this.cmbTemplateList.SelectedIndexChanged += new System.EventHandler(this.cmbTemplateList_SelectedIndexChanged);
            this.cmdTemplateMinimal.Click += new System.EventHandler(this.cmdTemplateMinimal_Click);
        }
		#endregion

		#region EventHandlers


		private void Page_Load(Object sender, EventArgs e) {

            // Restores the row being edited from session, and selecting the same row keeps
            // SelectedItem on that row for the update and store commands.
            if (Session["grdTemplateFiles_EditItemIndex"] != null)
			{
                grdTemplateFiles.EditItemIndex = Convert.ToInt32(Session["grdTemplateFiles_EditItemIndex"]);
                grdTemplateFiles.SelectedIndex = grdTemplateFiles.EditItemIndex;
			}
			
			// Rebuilt on every request, including postbacks, before any click or command handler
			// runs.
			TemplateSet = new WCDataTemplates.Templates(this, controlNames);
			
			// With nothing picked (index 0 is the placeholder, -1 when the list is empty) the full
			// listing is bound; otherwise only the grid is rebound, leaving the dropdown's items
			// and selection intact.
			if ( cmbTemplateList.SelectedIndex < 1 ) BindFileListing( );
            else
            {
                DataView dv = TemplateSet.FileListing.DefaultView;
                if (pnlTemplateList.Visible) BindFileListingGrid(dv);
            }
		}


        private void grdTemplateFiles_ItemCommand(object sender, DataGridCommandEventArgs e)
        {
            // Selecting the clicked row first makes SelectedItem the row the command came from,
            // which the restore and delete paths rely on.
            grdTemplateFiles.SelectedIndex = e.Item.ItemIndex;
            
            string templateName;
            string templateFileName;
            switch (e.CommandName.ToLower())
            {
                case "restore":
                    // Loads that row's template, applies it and notifies subscribers.
                    grdTemplateFiles_SelectedIndexChanged(sender, e);
                    BindFileListingGrid(null);

                    break;
                case "edit":
                    grdTemplateFiles.EditItemIndex = e.Item.ItemIndex;
                    BindFileListingGrid(null);
                    // Stored as a string; Page_Load turns it back into an index with
                    // Convert.ToInt32.
                    Session["grdTemplateFiles_EditItemIndex"] = Convert.ToString(grdTemplateFiles.EditItemIndex);
                    break;

                case "update":
                    // The name as posted: Page_Load has bound the grid again, which put the old name in the text box.
                    templateName = Request.Form[((TextBox)e.Item.FindControl("txtTemplateFileName")).UniqueID];
                    // The file name comes from the row's lblFilePath label, stripped of directory
                    // and extension.
                    templateFileName = this.FindGridTextFileName(e.Item);

                    TemplateSet.RenameTemplate(templateFileName, templateName);

                    // Leaving edit mode clears both the grid index and the session copy, otherwise
                    // Page_Load would reopen the editor on the next request.
                    grdTemplateFiles.EditItemIndex = -1;

                    Session.Remove("grdTemplateFiles_EditItemIndex");
                    BindFileListingGrid(null);
                    break;

                case "cancel":
                    cmdEditCancelTemplate_Click(sender, e);
                    BindFileListingGrid(null);
                    break;

                case "store":
                    grdTemplateFiles.SelectedIndex = e.Item.ItemIndex;
                    cmdSaveTemplate_Click(sender, e);
                    BindFileListingGrid(null);

                    break;

                case "delete":
                    // Deletes the template of the row that was just selected from the clicked
                    // item.
                    cmdDeleteTemplate_Click(sender, new System.EventArgs());
                    BindFileListingGrid(null);
                    break;
            }

            // Shows the add panel whenever no row is being edited.
            if (grdTemplateFiles.EditItemIndex == -1) pnlAddTemplate.Visible = true;

        }

        private void cmbTemplateList_SelectedIndexChanged(object sender, EventArgs e)
        {
            try {
            	

                // Index 0 is the placeholder item inserted by BindFileListing, so picking it loads
                // nothing.
                if (cmbTemplateList.SelectedIndex < 1) return;

                
                LoadTemplate();
                SetFormValues();

                // Subscribers are notified only after the template has been loaded and its values
                // applied.
                if (_OnItemSelectChange != null) _OnItemSelectChange(sender, e);
            }
            catch ( Exception ex) {
            	// Errors are logged (when logic is set) and written to debug output, then
            	// swallowed, so the postback carries on.
            	if (logic!=null) logic.WriteStringWithDateToFile(ex.Message);
            	System.Diagnostics.Debug.WriteLine(ex); 
            }
         	
        }

        /// <summary>
        /// Loads by the dropdown's selected text when the dropdown is visible, otherwise by the
        /// grid's selected row; if neither is visible nothing is loaded. The dropdown text is the
        /// FileName field bound in BindFileListing, while the grid path takes the label's FilePath
        /// without its extension.
        /// </summary>
        public void LoadTemplate()
        {
            if (cmbTemplateList.Visible)
                TemplateSet.LoadTemplate(cmbTemplateList.SelectedItem.Text);
            else if (grdTemplateFiles.Visible)
            {
                string templateFileName = FindGridTextFileName(grdTemplateFiles.SelectedItem);
                TemplateSet.LoadTemplate(templateFileName);
            }
            
        }


        public void SetFormValues() {
            TemplateSet.SetFormValues( );
        }


        private void grdTemplateFiles_SelectedIndexChanged(object sender, EventArgs e)
        {

            try
            {
            // -1 means no row is selected, so there is nothing to load.
            if (grdTemplateFiles.SelectedIndex == -1) return;

                string templateFileName = FindGridTextFileName(grdTemplateFiles.SelectedItem);
                TemplateSet.LoadTemplate(templateFileName);

                TemplateSet.SetFormValues();


                if (_OnItemSelectChange != null) _OnItemSelectChange(sender, e);
            }
            catch (Exception error) {
            	 if (logic!=null) logic.WriteStringWithDateToFile(error.Message);
            	System.Diagnostics.Debug.WriteLine(error); 
            }
 

        }
        #endregion

        #region Click Events


        private void cmdAddNewTemplate_Click(object sender, System.EventArgs e) {
            // An empty name is ignored and nothing is saved.
            if (txtNewTemplate.Text.Length == 0) return;
 
		    	//Move the existing choices into the TemplateSet
				TemplateSet.CollectFormValues();
				
				//Save the TemplateSet to a file
				TemplateSet.SaveTemplate(txtNewTemplate.Text);
				            	
            	txtNewTemplate.Text = "";
            	BindFileListingGrid(null);
          
        }

        private void cmdEditCancelTemplate_Click(object sender, System.EventArgs e) {
            grdTemplateFiles.EditItemIndex = -1;
            Session.Remove("grdTemplateFiles_EditItemIndex");
        }

        private void cmdSaveTemplate_Click(object sender, System.EventArgs e) {
            // Without a selected row there is no file to overwrite.
            if (grdTemplateFiles.SelectedIndex < 0) return;

            string templateFileName = FindGridTextFileName(grdTemplateFiles.SelectedItem);
               // Collects the current form values first, so the file receives what is on screen
               // now.
               TemplateSet.CollectFormValues();
                
				TemplateSet.SaveTemplate(templateFileName);
              
         }

        private void cmdDeleteTemplate_Click(object sender, System.EventArgs e) {

            string templateFileName = FindGridTextFileName(grdTemplateFiles.SelectedItem);
            TemplateSet.PurgeTemplate(templateFileName);
            // Moves the selection to the previous row after a delete; deleting row 0 leaves -1,
            // meaning no selection.
            grdTemplateFiles.SelectedIndex -= 1;
        }
                

        private void cmdManageTemplates_Click(object sender, System.EventArgs e)
        {
            cmdViewToggle();
            BindFileListingGrid(null);
        }

        private void cmdTemplateMinimal_Click(object sender, System.EventArgs e)
        {
            cmdViewToggle();
            BindFileListing();
        }

        /// <summary>
        /// Flips both panels; if they end up equal, the list panel is set opposite to the control
        /// panel, so exactly one is visible. Example: both visible before the call, both hidden
        /// after the flip, then the list is shown and the control panel hidden.
        /// </summary>
        private void cmdViewToggle() {
            pnlTemplateList.Visible = !pnlTemplateList.Visible;
            pnlTemplateControl.Visible = !pnlTemplateControl.Visible;

            if ( pnlTemplateControl.Visible == pnlTemplateList.Visible ) pnlTemplateList.Visible = !pnlTemplateControl.Visible;
            ListMode = pnlTemplateList.Visible;
        }
     
        #endregion

        #region other methods
        private void BindFileListingGrid(DataView dvFileListing) {
            // Null means rebind from TemplateSet's current listing, which picks up renames, saves
            // and deletes just made.
            if (dvFileListing == null) dvFileListing = TemplateSet.FileListing.DefaultView;
            grdTemplateFiles.DataSource = dvFileListing;
            grdTemplateFiles.DataBind();
        }

        private void BindFileListing() {

            DataView dv = TemplateSet.FileListing.DefaultView;
            if (pnlTemplateList.Visible) BindFileListingGrid(dv);

            // The dropdown is left alone when its panel is hidden and it already has a selection;
            // otherwise it is rebuilt from the same view.
            if (!pnlTemplateControl.Visible && cmbTemplateList.SelectedIndex > -1) return;


            cmbTemplateList.DataSource = dv;
            cmbTemplateList.DataTextField = "FileName";
            cmbTemplateList.DataValueField = "FilePath";
            cmbTemplateList.DataBind();

            // Placeholder with an empty value at index 0; the selection checks treat an index
            // below 1 as nothing picked.
            cmbTemplateList.Items.Insert(0, new ListItem("<Select A Template>", ""));
            
            
        }
        
        /// <summary>
        /// Returns the row's lblFilePath text without directory and extension, e.g. a path ending
        /// in Staff.xml gives Staff; a missing label gives an empty string, and a null row raises
        /// an exception whose message starts with the grid name.
        /// </summary>
        private string FindGridTextFileName(DataGridItem itemRow) {
            string tempFileName = "";
            try {
                Label lblFilePath = (Label)itemRow.FindControl("lblFilePath");
                if (lblFilePath!=null) tempFileName = System.IO.Path.GetFileNameWithoutExtension(lblFilePath.Text);
            }
            catch ( Exception ex ) {
                throw new Exception("grdTempateFiles: " + ex.ToString(), ex.InnerException);
            }
            return tempFileName;
        }


        #endregion

        #region support functions

        /// <summary>
        /// Returns an empty string for null, otherwise the same text.
        /// </summary>
        public string null2str(string strIn) {
            string strOut = "";
            if (strIn != null) strOut = System.Convert.ToString(strIn);
            return strOut;
        }
      
        #endregion

    }
}
