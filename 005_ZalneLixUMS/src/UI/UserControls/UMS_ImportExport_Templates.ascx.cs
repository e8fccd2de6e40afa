/*
 * Manages saved templates through a Templates helper rebuilt on each load. Files are listed in a
 * paged grid with restore, edit/rename, store and delete commands, and in a dropdown that loads a
 * template into the form. The grid's edit row and page index are kept in Session between
 * postbacks. Every handler rebinds the grid after changing files, and cmdViewToggle switches
 * between the grid panel and the dropdown panel.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;

using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;


using ZalneLix.UMS;

using ZalneLix.UMS.BLL;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.Tools.ImportExport;


namespace ZalneLix.UMS.UI.UserControls
{
    ///<summary>
    /// Import Export control to be used as ModuleControl for TemplateEditor
    ///     can be passed a list of controls to show/describe
    ///     these controls are NOT bundled with this control
    ///     they are generic controls for display
    ///     if not passed a list uses the all
    /// </summary>
    public class UMS_ManageTemplates : PortalModuleBase
    {

        /// <summary>
        /// Built in Page_Load from this control and ControlNames; the handlers depend on it, and
        /// they run after Load in the page lifecycle.
        /// </summary>
        Templates _templateSet;

        protected HtmlTable _tblDetails;
        protected HtmlTable _table1;
        protected HtmlTable _tblTemplateEdit;
        protected HtmlTable _tblManageTemplates;
        protected Panel _pnlAddTemplate;
        protected Panel _pnlTemplateList;
        protected Panel _pnlTemplateControl;
        protected TextBox _txtNewTemplate;
        protected TextBox _txtTemplateFileName;
        protected RegularExpressionValidator _revTxtNewName;
        protected LinkButton _cmdEditSaveTemplate;
        protected LinkButton _cmdAddNewTemplate;
        protected LinkButton _cmdTemplateMinimal;
        protected ImageButton _cmdEditTemplate;
        protected DropDownList _cmbTemplateList;
        protected LinkButton _cmdManageTemplates;
        protected DataGrid _grdTemplateFiles;


        public UMS_ManageTemplates()
        {
            //basic desc
            this.ControlNames = "";
        }

        /// <summary>
        /// Compared with the list panel's visibility in cmdViewToggle to decide when the dropdown
        /// is reset to its first item.
        /// </summary>
        public bool ListMode { get; set; }
        public string ControlNames { get; set; }


        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            ///
            /// CODEGEN: This call is required by the ASP.NET Web Form Designer.
            /// 
            InitializeComponent();
            // Handlers are attached in OnInit so they exist before postback events are raised.
            BindEvents();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private void BindEvents()
        {
            _grdTemplateFiles.SelectedIndexChanged += new System.EventHandler(grdTemplateFiles_SelectedIndexChanged);
            _grdTemplateFiles.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(grdTemplateFiles_ItemCommand);
            _cmbTemplateList.SelectedIndexChanged += new System.EventHandler(cmbTemplateList_SelectedIndexChanged);
            _cmdManageTemplates.Click += new System.EventHandler(cmdManageTemplates_Click);
            _cmdAddNewTemplate.Click += new System.EventHandler(cmdAddNewTemplate_Click);
            _cmdTemplateMinimal.Click += new System.EventHandler(cmdTemplateMinimal_Click);
            _grdTemplateFiles.PageIndexChanged += new
                            System.Web.UI.WebControls.DataGridPageChangedEventHandler(grdTemplateFiles_PageIndexChanged);
        }

        #endregion
        private void Page_Load(object sender, System.EventArgs e)
        {
            // Restores the row being edited; the index is stored as a string, and the selected row
            // is set to match it.
            if (Session["grdTemplateFiles_EditItemIndex"] != null)
            {
                _grdTemplateFiles.EditItemIndex = Convert.ToInt32(Session["grdTemplateFiles_EditItemIndex"]);
                _grdTemplateFiles.SelectedIndex = _grdTemplateFiles.EditItemIndex;
            }

            _templateSet = new Templates(this, ControlNames);
            // The file listing is rebound only while no template is picked in the dropdown (index
            // 0 is the "<Select Template>" item), since rebinding would replace its items and
            // selection.
            if (_cmbTemplateList.SelectedIndex < 1)
            {
                bindFileListing();
            }
        }

        private void grdTemplateFiles_PageIndexChanged(object Source,
                              System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
        {
            // The new page is stored in Session as well, so later loads and bindFileListingGrid go
            // back to it.
            Session["TemplatesPageIndex"] = _grdTemplateFiles.CurrentPageIndex
                = e.NewPageIndex;

            bindFileListingGrid(null);
        }



        private void grdTemplateFiles_ItemCommand(object Sender, System.Web.UI.WebControls.DataGridCommandEventArgs oArgs)
        {
            // Selects the clicked row first, so store, delete and restore act on that row.
            _grdTemplateFiles.SelectedIndex = oArgs.Item.ItemIndex;

            // Command names are matched in lower case; an unknown command changes nothing but
            // still runs the column-visibility step below.
            switch (oArgs.CommandName.ToLower())
            {

                case ("restore"):
                    grdTemplateFiles_SelectedIndexChanged(Sender, oArgs);
                    bindFileListingGrid(null);
                    break;
                case ("edit"):
                    _grdTemplateFiles.EditItemIndex = oArgs.Item.ItemIndex;
                    bindFileListingGrid(null);
                    Session["grdTemplateFiles_EditItemIndex"] = Convert.ToString(_grdTemplateFiles.EditItemIndex);
                    break;
                case ("update"):

                    string newName = ((TextBox)oArgs.Item.FindControl("_txtTemplateFileName")).Text;
                    // The old name is read from the row's label and the new one from its edit
                    // textbox before the rename.
                    string itemName = findGridTextFileName(oArgs.Item);
                    _templateSet.RenameTemplate(itemName, newName);
                    _grdTemplateFiles.EditItemIndex = -1;
                    Session.Remove("grdTemplateFiles_EditItemIndex");
                    bindFileListingGrid(null);
                    break;
                case ("cancel"):

                    cmdEditCancelTemplate_Click(Sender, oArgs);
                    bindFileListingGrid(null);
                    break;
                case ("store"):
                    cmdSaveTemplate_Click(Sender, oArgs);
                    bindFileListingGrid(null);
                    break;

                case ("delete"):
                    cmdDeleteTemplate_Click(Sender, new EventArgs());
                    bindFileListingGrid(null);
                    break;

            }

            // While a row is being edited, the add panel and the last, third-last and fourth-last
            // columns are hidden; all of them come back once EditItemIndex returns to -1.
            _pnlAddTemplate.Visible = (_grdTemplateFiles.EditItemIndex == -1);
            _grdTemplateFiles.Columns[_grdTemplateFiles.Columns.Count - 1].Visible = (_grdTemplateFiles.EditItemIndex == -1);
            _grdTemplateFiles.Columns[_grdTemplateFiles.Columns.Count - 3].Visible = (_grdTemplateFiles.EditItemIndex == -1);
            _grdTemplateFiles.Columns[_grdTemplateFiles.Columns.Count - 4].Visible = (_grdTemplateFiles.EditItemIndex == -1);
        }



        private void cmbTemplateList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Index 0 is the placeholder item, so it loads nothing.
            if (_cmbTemplateList.SelectedIndex < 1) return;
            _templateSet.LoadTemplate(_cmbTemplateList.SelectedItem.Text);
            _templateSet.SetFormValues();
        }


        private void grdTemplateFiles_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (_grdTemplateFiles.SelectedIndex == -1) return;

            string sName = findGridTextFileName(_grdTemplateFiles.SelectedItem);

            _templateSet.LoadTemplate(sName);
            _templateSet.SetFormValues();
        }


        private void cmdAddNewTemplate_Click(object sender, System.EventArgs e)
        {
            if (_txtNewTemplate.Text.Length == 0) return;

            // A name that already exists as an .xml file in the storage folder marks the validator
            // invalid and nothing is saved.
            if (File.Exists(Path.Combine(_templateSet.StorageFolderPath, _txtNewTemplate.Text + ".xml")))
            {
                _revTxtNewName.ErrorMessage = Localization.GetString("revTxtNewName_duplicateFileName", LocalResourceFile);
                _revTxtNewName.IsValid = false;
                bindFileListingGrid(null);
                return;
            }

            // Form values are collected before saving, so the new file holds the current form
            // state.
            _templateSet.CollectFormValues();
            _templateSet.SaveTemplate(_txtNewTemplate.Text);
            _txtNewTemplate.Text = "";
            bindFileListingGrid(null);
        }

        private void cmdEditCancelTemplate_Click(object sender, System.EventArgs e)
        {
            _grdTemplateFiles.EditItemIndex = -1;
            Session.Remove("grdTemplateFiles_EditItemIndex");
        }

        private void cmdSaveTemplate_Click(object sender, System.EventArgs e)
        {
            // Does nothing when no grid row is selected; otherwise it overwrites that row's
            // template with the current form values.
            if (_grdTemplateFiles.SelectedIndex < 0) return;

            string sName = findGridTextFileName(_grdTemplateFiles.SelectedItem);
            _templateSet.CollectFormValues();
            _templateSet.SaveTemplate(sName);
        }


        /// <summary>
        /// Deletes the selected row's template. Stepping the index back by one makes it negative
        /// only when the first row of a page was deleted, and then the grid moves to the previous
        /// page. For example, deleting row 0 on page index 2 stores page index 1. The selection is
        /// cleared afterwards.
        /// </summary>
        private void cmdDeleteTemplate_Click(object sender, System.EventArgs e)
        {
            string sName = findGridTextFileName(_grdTemplateFiles.SelectedItem);
            _templateSet.PurgeTemplate(sName);
            _grdTemplateFiles.SelectedIndex--;

            if (_grdTemplateFiles.SelectedIndex < 0 && _grdTemplateFiles.CurrentPageIndex > 0)
            {
                Session["TemplatesPageIndex"] = _grdTemplateFiles.CurrentPageIndex
                    = (_grdTemplateFiles.CurrentPageIndex - 1);
            }
            _grdTemplateFiles.SelectedIndex = -1;
        }

        private void cmdManageTemplates_Click(object sender, System.EventArgs e)
        {
            cmdViewToggle();
            bindFileListingGrid(null);
        }

        private void cmdTemplateMinimal_Click(object sender, System.EventArgs e)
        {
            cmdViewToggle();
            bindFileListing();
        }

        /// <summary>
        /// Flips both panels. If they end up equal, the list panel is forced to the opposite of the
        /// control panel. The dropdown is then reset to its placeholder when the list's visibility
        /// equals ListMode.
        /// </summary>
        private void cmdViewToggle()
        {
            _pnlTemplateList.Visible = !_pnlTemplateList.Visible;
            _pnlTemplateControl.Visible = !_pnlTemplateControl.Visible;
            if (_pnlTemplateControl.Visible == _pnlTemplateList.Visible)
            {
                _pnlTemplateList.Visible = !_pnlTemplateControl.Visible;
            }
            if (ListMode == _pnlTemplateList.Visible)
                _cmbTemplateList.SelectedIndex = 0;
        }

        private void bindFileListingGrid(DataView dvFileListing)
        {
            // A page index stored in Session overrides the grid's current one before binding.
            if (Session["TemplatesPageIndex"] != null)
            {
                _grdTemplateFiles.CurrentPageIndex = Convert.ToInt32(Session["TemplatesPageIndex"]);
            }
            // A null view means the full file listing from the template set.
            if (dvFileListing == null)
            {
                dvFileListing = _templateSet.FileListing.DefaultView;
            }

            // Clamps a stored page beyond the end to the last page before binding, and stores it.
            // For example, with 3 pages and a stored 5, the index becomes 2.
            int pageCount = (dvFileListing.Count + _grdTemplateFiles.PageSize - 1) / _grdTemplateFiles.PageSize;
            if (_grdTemplateFiles.CurrentPageIndex > 0 && _grdTemplateFiles.CurrentPageIndex >= pageCount)
            {
                Session["TemplatesPageIndex"] = _grdTemplateFiles.CurrentPageIndex = Math.Max(pageCount - 1, 0);
            }
            _grdTemplateFiles.DataSource = dvFileListing;
            _grdTemplateFiles.DataBind();

            // The pager is shown only when there is more than one page.
            _grdTemplateFiles.PagerStyle.Visible = (_grdTemplateFiles.PageCount > 1);

            // Delete confirmations are attached after DataBind, because the rows exist only then.
            foreach (DataGridItem myitem in _grdTemplateFiles.Items)
            {
                LinkButton c = (LinkButton)myitem.FindControl("cmdDeleteTemplate");
                if (c != null)
                {
                    c.Attributes.Add("OnClick", "javascript:return(confirm('Are you sure you want to delete this template ?'))");
                }
            }
        }

        /// <summary>
        /// Binds the grid only while the list panel is visible, and refills the dropdown when the
        /// control panel is visible or the dropdown has no selection.
        /// </summary>
        private void bindFileListing()
        {
            try
            {
                DataView dvFileListing = _templateSet.FileListing.DefaultView;
                if (_pnlTemplateList.Visible)
                {
                    bindFileListingGrid(dvFileListing);
                }
                if (_pnlTemplateControl.Visible || _cmbTemplateList.SelectedIndex < 0)
                {
                    _cmbTemplateList.DataTextField = "FileName";
                    _cmbTemplateList.DataValueField = "FilePath";
                    _cmbTemplateList.DataSource = dvFileListing;
                    _cmbTemplateList.DataBind();

                    // The placeholder is inserted after binding so it stays at index 0, which the
                    // < 1 checks elsewhere rely on.
                    _cmbTemplateList.Items.Insert(0, new ListItem("<Select Template>", ""));
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Takes the row's lblFilePath text and returns the file name without folder or extension,
        /// for example "Templates/Basic.xml" gives "Basic". Failures are rethrown with a
        /// "grdTempateFiles: " prefix.
        /// </summary>
        private static string findGridTextFileName(DataGridItem itemRow)
        {
            string sName = "";
            try
            {
                sName = Path.GetFileNameWithoutExtension(((Label)itemRow.FindControl("lblFilePath")).Text);
            }
            catch (Exception ex)
            {
                throw new Exception("grdTempateFiles: " + ex, ex.InnerException);
            }
            return sName;
        }
    }
}
