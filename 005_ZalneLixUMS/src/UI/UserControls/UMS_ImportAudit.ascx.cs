/*
 * Lists the records of a chosen import task in a grid, 25 rows per page, filtered as new, updated
 * or rejected records. On the first request it fills the task list, the portal list and the record
 * filter. After that, the search link and the paging control both call bindData. bindData queries
 * by the selected task and filter, copies only the current page's rows into a new table, leaving
 * out any column whose name contains FileData, and binds that table with the pager settings.
 * _pageIndex starts at 0 on each control instance and is set only by Paging_Click, so a search
 * shows the first page.
 */
using System;
using System.Data;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.Tools;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Host;
using System.Text.RegularExpressions;
using DotNetNuke.Services.Localization;
using System.Collections;
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework;
using System.ComponentModel;


namespace ZalneLix.UMS.UI.UserControls
{
    public class UMS_ImportAudit : PortalModuleBase
    {

        /// <summary>
        /// Zero-based, while the pager and its command arguments are one-based. bindData pulls it
        /// back to the last page when it points past the rows.
        /// </summary>
        public int _pageIndex = 0;

        #region protected Variables

        protected DataList _dlTasks;
        protected PagingControl _ctlPaging;
        #endregion

        #region Private Methods

        /// -----------------------------------------------------------------------------
        /// <summary>
        /// Page_Load runs when the control is loaded
        /// </summary>
        /// -----------------------------------------------------------------------------
        private void page_Load(System.Object sender, System.EventArgs e)
        {
            if (DotNetNuke.Framework.AJAX.IsInstalled())
                DotNetNuke.Framework.AJAX.RegisterScriptManager();

            // The lists are filled only on the first request; on postbacks the drop-downs keep
            // their items and selections through view state.
            if (!Page.IsPostBack)
            {
                bindTasks();
                bindPortals();
                bindUsersFilters();
            }
        }

        /// <summary>
        /// Binds the users filters.
        /// </summary>
        private void bindUsersFilters()
        {
            _ddlUsersFilter.Items.Clear();
            _ddlUsersFilter.Items.Add(new ListItem("New Records","N"));
            _ddlUsersFilter.Items.Add(new ListItem("Updated Records", "U"));
            _ddlUsersFilter.Items.Add(new ListItem("Rejected Records", "R"));
            // "R" is preselected, so a search without changing the filter shows rejected records.
            Utils.ddlSelectItem(_ddlUsersFilter, "R");

        }

        #endregion

        #region "Web Form Designer Generated Code"

        protected override void OnInit(EventArgs e)
        {

            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            Load += page_Load;
            _lnkSearch.Click += _lnkSearch_Click;
        }

        private void _lnkSearch_Click(object sender, EventArgs e)
        {
            Session["SelectedTab"] = "tabImportAudit";
            bindData();
        }

        public void Paging_Click(object sender, CommandEventArgs e)
        {
            // The argument is a one-based page number. For example, "3" gives _pageIndex 2, which
            // shows rows 50 to 74. Text that is not a number makes Convert.ToInt32 throw.
            string index = e.CommandArgument.ToString();
            _pageIndex = Convert.ToInt32(index) - 1;
            bindData();
        }
        #endregion

        protected UpdatePanel upImportAudit;
        protected UpdateProgress UpdateProgress1;
        protected Panel _pnlOptions;
        protected System.Web.UI.WebControls.Label lblAuditInfo;
        protected UserControl lblTasks;
        protected DropDownList _ddlTasks;
        protected UserControl lblPortals;
        protected DropDownList _ddlPortals;
        protected UserControl lblUsersFilter;
        protected DropDownList _ddlUsersFilter;
        protected LinkButton _lnkSearch;
        protected GridView _gdvItems;
        protected System.Web.UI.WebControls.Image imgLoader;

        private void bindData()
        {
       
                // "-1" is the "Select" placeholder added by bindTasks. No query runs then, and the
                // grid and pager keep whatever they showed before.
                if (_ddlTasks.SelectedValue == "-1")
                {
                    return;
                }

                IDataReader drTasks = DataProvider.Instance().ZalneLix_UMS_ImportUsers_Search(Convert.ToInt32(_ddlTasks.SelectedValue), _ddlUsersFilter.SelectedValue);

                // The whole result is loaded into memory and paging happens here, so the query
                // cost does not shrink with the page size.
                DataTable dt = Globals.ConvertDataReaderToDataTable(drTasks);
                DataSet dsPaging = new DataSet();

                var totalRecordCount = dt.Rows.Count;

                //Selecting the page size of 25
                var pageSize = 25;
                // A page index past the last row (e.g. after the result shrank) moves to the last page.
                if (totalRecordCount > 0 && _pageIndex * pageSize >= totalRecordCount)
                    _pageIndex = (totalRecordCount - 1) / pageSize;
                // With _pageIndex 2, curPage is 50 and maxCount is 75, so the loop copies rows 50
                // to 74, or fewer if the result ends sooner.
                var curPage = Convert.ToInt32(Convert.ToInt32(_pageIndex)) * pageSize; // this index gets changed when users press on the page number
                var maxCount = curPage + pageSize;
                // loop though the items you need for this page
                for (var i = curPage; i < maxCount && i < dt.Rows.Count; i++)
                {
                    // The page table and its columns are created once, at the first copied row, so
                    // Tables[0] exists only if the page has at least one row.
                    if (i == curPage)
                    {
                        dsPaging.Tables.Add();
                        for (int j = 0; j < dt.Columns.Count; j++)
                        {
                            // IsMatch finds the pattern anywhere in the name, ignoring case, so
                            // columns such as "filedata" or "ImportFileData" are all left out.
                            // Added columns default to string type.
                            if (!System.Text.RegularExpressions.Regex.IsMatch(dt.Columns[j].ColumnName, "FileData",RegexOptions.IgnoreCase))
                            {
                                dsPaging.Tables[0].Columns.Add(dt.Columns[j].ColumnName);
                            }

                        }

                    }
                    DataRow drr = dsPaging.Tables[0].NewRow();

                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        if (!System.Text.RegularExpressions.Regex.IsMatch(dt.Columns[j].ColumnName, "FileData",RegexOptions.IgnoreCase))
                        {
                            // Values are copied as text, so a DBNull value becomes an empty
                            // string. Both loops skip the same columns, so every name used here
                            // exists in the page table.
                            drr[dt.Columns[j].ColumnName] = dt.Rows[i][j].ToString();
                        }
                    }
                    dsPaging.Tables[0].Rows.Add(drr);
                }
                // Tables[0] exists only when the current page copied at least one row; the page
                // index was kept within the rows above, so a non-zero total always has it.
                if (totalRecordCount > 0)
                    dsPaging.Tables[0].AcceptChanges();

                _ctlPaging.PageSize = pageSize;
                _ctlPaging.TotalRecord = totalRecordCount;
                // The pager takes a one-based current page, so 1 is added back to the zero-based
                // index.
                _ctlPaging.CurrentPage = (_pageIndex + 1);
                _ctlPaging.DataLoad();

                int _TotalPages = _ctlPaging.TotalPages;
                _ctlPaging.Visible = true;

                // The pager is hidden when the result fits on one page or is empty.
                if (_TotalPages <= 1)
                {
                    _ctlPaging.Visible = false;
                }

                if (totalRecordCount > 0)
                {
                    _gdvItems.DataSource = dsPaging.Tables[0].DefaultView;
                    _gdvItems.DataBind();
                }
                else
                {
                    // Binding null clears the grid, so rows from an earlier search don't stay on
                    // screen.
                    _gdvItems.DataSource = null;
                    _gdvItems.DataBind();
                }
            

        }

        #region Load Inital Data

        private void bindTasks()
        {
            _ddlTasks.Items.Clear();

            int userId = UserInfo.UserID;
            // A super user passes -1 instead of their own user id to the task query.
            if (UserInfo.IsSuperUser)
                userId = -1;
            int taskId = -1;
            // The task id of -1 and type "I" are passed with the current culture name to the task
            // query.
            string taskType = "I"; // Import only

            IDataReader drTasks = DataProvider.Instance().ZalneLix_UMS_Tasks_ByUserId(userId, taskId, taskType, Thread.CurrentThread.CurrentCulture.Name);
            DataTable dt = Globals.ConvertDataReaderToDataTable(drTasks);
            foreach (DataRow dr in dt.Rows)
            {
                // Each item shows "TaskName - TaskCreatedDate" and carries the TaskId as its
                // value, which bindData later converts with Convert.ToInt32.
                _ddlTasks.Items.Add(new ListItem(dr["TaskName"] + " - " + dr["TaskCreatedDate"], dr["TaskId"].ToString()));
            }
            // Inserting the placeholder at index 0 after filling the list makes it the first item
            // and the default selection.
            _ddlTasks.Items.Insert(0, new ListItem("Select", "-1"));
        }

        private void bindPortals()
        {
            PortalSettings _portalSettings = (PortalSettings)HttpContext.Current.Items["PortalSettings"];
            PortalController pc = new PortalController();
            ArrayList arrPortals = pc.GetPortals();

            ArrayList arrPortalsTemp = new ArrayList();
            RoleController rc = new RoleController();
            UserInfo _UserInfo = UserController.GetUserByName(_portalSettings.PortalId, this.Context.User.Identity.Name);

   
            //Only Admin or Super User
            foreach (PortalInfo portal in arrPortals)
            {
                // Each portal's roles are scanned for its administrator role. The portal is kept
                // if the user holds that role or is a super user, and break stops the scan so each
                // portal is added at most once.
                IList<RoleInfo> Roles = rc.GetRoles(portal.PortalID);
                foreach (RoleInfo Role in Roles)
                {
                    if (portal.AdministratorRoleId == Role.RoleID)
                    {
                        if (rc.GetUserRole(portal.PortalID, _UserInfo.UserID, Role.RoleID) != null || Utils.UserIsSuperUser(_portalSettings.PortalId, Context.User.Identity.Name))
                        {
                            arrPortalsTemp.Add(portal);
                            break;

                        }
                    }
                }
            }

            //No prtals ? means that the user is a portal module admin so we need to return only the current portal not all portals
            if (arrPortalsTemp.Count == 0)
                arrPortalsTemp.Add(pc.GetPortal(PortalId));


            _ddlPortals.Items.Clear();
            _ddlPortals.DataTextField = "PortalName";
            _ddlPortals.DataValueField = "PortalID";


            _ddlPortals.DataSource = arrPortalsTemp;
            _ddlPortals.DataBind();

            // "<All>" with value "-1" is placed before the bound portals and selected by default.
            ListItem item = new ListItem("<All>", "-1");
            _ddlPortals.Items.Insert(0, item);

            _ddlPortals.SelectedIndex = 0;
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// Maps a task type to its 16-pixel icon; any unrecognised type falls back to the import
        /// icon.
        /// </summary>
        protected static string ReturnValidIcon(string TaskType)
        {
            switch (TaskType)
            {
                case "Export":
                    return Utils.FormatImageURL("images/file-export-icon16.png"); 
                case "Import":
                    return Utils.FormatImageURL("images/file-import-icon16.png");
                case "Delete":
                    return Utils.FormatImageURL("images/file-delete-icon16.png");
                default: 
                    return Utils.FormatImageURL("images/file-import-icon16.png"); 
            }
        }

        /// <summary>
        /// Returns inline style text, a background colour, rather than a class name; unrecognised
        /// types get the last colour.
        /// </summary>
        protected static string ReturnClass(string TaskType)
        {
            switch (TaskType)
            {
                case "Export":
                    return "background-color:#46ff87;";
                case "Import":
                    return "background-color:#ffffe6;";
                case "Delete":
                    return "background-color:#ffa6a6;";
                default:
                    return "background-color:#66bbd4;";
            }
        }

        protected string GetPropertiesText(object obj)
        {
            // The object must be a DataRowView, such as a grid row's data item, or the cast
            // throws.
            DataRowView dr = (DataRowView)obj;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i <dr.DataView.Table.Columns.Count; i++)
            {
                // Writes one line per column, with the name in bold and the value HTML-encoded, in
                // the table's column order.
                sb.Append("<b>" + dr.DataView.Table.Columns[i].ColumnName + "</b>: " + Server.HtmlEncode(dr[i].ToString()) + "<br />");
            }

            return sb.ToString();
        }

        /// <summary>
        /// True only when all three hold: an Export task, a non-null file GUID and the status
        /// "Successful". Every other combination returns false.
        /// </summary>
        protected static bool TaskVisibility(string TaskType, object FileGuid, string TaskStatus)
        {
            if (TaskType == "Export")
                if (FileGuid != DBNull.Value)
                    if (TaskStatus == "Successful")
                        return true;

            return false;

        }

        #endregion

      
    }
}
