/*
 * Lists the current user's import and export tasks, with filters, in-memory paging and per-row
 * actions. Every load calls bindData, which first asks the data provider to refresh task statuses.
 * It then fetches tasks for the user, or with user id -1 for a superuser, filtered by the portal
 * and task-type drop-downs. The requested page is copied into a new table without any FileData
 * column and bound to the data list and paging control. The drop-downs are filled only on the
 * first request, and _pageIndex, set by Paging_Click, decides which slice is shown. Row buttons
 * delete a task with its files, toggle its enabled flag, stream an export file, or redirect to the
 * TaskExceptionInfo view.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.BLL;

using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System.Globalization;
using System.IO;
using DotNetNuke.Security.Permissions;
using System.Text;
using DotNetNuke.Entities.Users;
using System.Linq;
using DotNetNuke.Entities.Host;
using DotNetNuke.Framework;
using DotNetNuke.Framework.JavaScriptLibraries;

using System.Web.UI;
using DotNetNuke.Entities.Profile;


namespace ZalneLix.UMS.UI.UserControls
{
	public class UMS_Tasks : PortalModuleBase
    {
        /// <summary>
        /// Zero-based page shown by bindData. It is a plain field, so it starts at 0 on every
        /// request unless Paging_Click sets it.
        /// </summary>
        public int _pageIndex = 0;

        protected Panel _pnlOptions;
        protected DropDownList _ddlPortals;
        protected DropDownList _ddlPageSize;
        protected DropDownList _ddlTaskTypes;
        protected DataList _dlTasks;
        protected LinkButton btnRefresh;
        protected PagingControl _ctlPaging;

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.Load += new EventHandler(this.page_Load);
            _dlTasks.ItemCreated += new DataListItemEventHandler(_dlTasks_ItemCreated);
            _dlTasks.ItemCommand += new DataListCommandEventHandler(_dlTasks_ItemCommand);
            btnRefresh.Click += new EventHandler(btnRefresh_Click);
		}
        #endregion        
        
        #region Event Handlers
		private void page_Load(object sender, EventArgs e)
		{
            // Registering the data list as a postback control makes its buttons do full postbacks.
            // A file download written straight to the response needs that.
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
                var scriptManager = ScriptManager.GetCurrent(Page);
                scriptManager.RegisterPostBackControl(_dlTasks);
            }

            // The lists are filled only once, so selections made before a postback are kept.
            if (Page.IsPostBack == false)
            {
                bindPortals();
                bindPageSize();
                bindTaskTypes();
            }

            // Runs on every request, including postbacks whose click handlers call bindData again
            // afterwards.
            bindData();
		}

        /// <summary>
        /// Stores tabTasks as the selected tab in session, then reloads the list.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            Session["SelectedTab"] = "tabTasks";
            bindData();
        }

        private void _dlTasks_ItemCommand(object source, DataListCommandEventArgs e)
        {
            var commandName = ((LinkButton)e.CommandSource).CommandName;

        }

        /// <summary>
        /// Adds a browser confirm prompt to each row's delete and download buttons. The null checks
        /// skip rows that lack these controls.
        /// </summary>
        private void _dlTasks_ItemCreated(object sender, DataListItemEventArgs e)
        {
            var deleteBtn = (LinkButton) e.Item.FindControl("btnDelete");
            if(deleteBtn != null)
            {
                deleteBtn.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this task?');");
            }

            var downloadBtn = (LinkButton)e.Item.FindControl("btnDownload");
            if (downloadBtn != null)
            {
                downloadBtn.Attributes.Add("onclick", "return confirm('Are you sure you want to download this task?');");
            }

        }

        /// <summary>
        /// Removes the task's files before the task itself, passing the same id to both deletes.
        /// </summary>
        private static void deleteTask(int number)
        {
            var files = new UMS.BLL.ZalneLix_UMS_TasksFilesController();  
            files.Delete(number);
            var tasks = new UMS.BLL.ZalneLix_UMS_TasksController();
            tasks.Delete(number);
        }


        /// <summary>
        /// Streams the task's stored file as an attachment named from FileGuid plus FileExt, with
        /// Content-Length set to the byte count. Chunks of up to 10000 bytes are written and
        /// flushed until all bytes are sent or the client disconnects; 25000 bytes go out as 10000,
        /// 10000 and 5000. Any exception's message is written into the response. The stream and
        /// response are always closed and the list rebound.
        /// </summary>
        private void downloadFileTask(int taskId)
        {
            var files = new UMS.BLL.ZalneLix_UMS_TasksFilesController();  
            var item = files.GetItem(taskId);
            if (item == null)
                return;

            Stream fileStream = null;
            var byteBuffer = new byte[10000];
            try
            {
                fileStream = new MemoryStream(item.FileData);

                long dataToRead = fileStream.Length;
                int length;

                Response.ContentType = "application/octet-stream";
                Response.AddHeader("Content-Disposition", "attachment; filename=" + item.FileGuid + item.FileExt);
                Response.AddHeader("Content-Length", fileStream.Length.ToString());

                // Read the bytes.
                while (dataToRead > 0)
                {
                    // Verify that the client is connected.
                    if (!Response.IsClientConnected)
                    {
                        dataToRead = -1;
                    }
                    else
                    {
                        length = fileStream.Read(byteBuffer, 0, 10000);

                        //write the buffered output to response
                        this.Response.OutputStream.Write(byteBuffer, 0, length);
                        Response.Flush();

                        byteBuffer = new byte[10000];
                        dataToRead = dataToRead - length;

                    }
                }
            }
            catch (Exception ex)
            {
                Response.Write("Error : " + ex.Message);
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
                Response.Close();

                bindData();
            }
        }
 
        #endregion
        #region Paging Functions

        /// <summary>
        /// CommandArgument holds the 1-based page number from the paging control, so "3" sets
        /// _pageIndex to 2.
        /// </summary>
        public void Paging_Click(object sender, CommandEventArgs e)
        {

            string DN = e.CommandArgument.ToString();
            _pageIndex = Convert.ToInt32(DN) - 1;

            bindData();

        }

        #endregion

        #region Support Functions
        /// <summary>
        /// Builds the visible page from the full task list in memory and updates the paging control
        /// and data list.
        /// </summary>
        private void bindData()
        {
            // Statuses are refreshed before the read, so the rows reflect the refreshed state.
            DataProvider.Instance().ZalneLix_UMS_TasksRefreshStatuses();
            var userID = UserInfo.UserID;
            if (UserInfo.IsSuperUser)
                userID = -1;

            int portalId = -1;
            var taskType = "A";

            // The <All> entry has value -1, which leaves portalId at -1. A value that fails to
            // parse sets portalId to 0, because TryParse writes 0 on failure.
            if (_ddlPortals.SelectedValue != "-1")
                int.TryParse(_ddlPortals.SelectedValue, out portalId);
            taskType = _ddlTaskTypes.SelectedValue;

            var reader = DataProvider.Instance().ZalneLix_UMS_Tasks_ByUserId(userID, portalId, taskType, CultureInfo.CurrentCulture.Name);
            DataTable dtTasks = Globals.ConvertDataReaderToDataTable(reader);
            DataSet dsPaging = new DataSet();
            int totalCount = dtTasks.Rows.Count;
            int pagingSize = 10;
            // The selected size replaces the default of 10. bindPageSize only offers 20 to 50.
            int.TryParse(_ddlPageSize.SelectedValue, out pagingSize);
            // Page size 20 with _pageIndex 2 gives rows 40 to 59, cut short at the last row of
            // dtTasks.
            int startRow = _pageIndex * pagingSize;
            int endRow = startRow + pagingSize;
            for (var i = startRow; i < endRow; i++)
            {
                if (i >= dtTasks.Rows.Count)
                {
                    break;
                }

                // The output table and its columns are created on the first copied row only, so a
                // page with no rows leaves dsPaging without a table.
                if (i == startRow)
                {
                    dsPaging.Tables.Add();
                    for (var j = 0; j < dtTasks.Columns.Count; j++)
                    {
                        // Any column whose name contains FileData, in any case, is left out, so
                        // file contents are not copied into the page table. Every kept value is
                        // stored as a string.
                        if (!Regex.IsMatch(dtTasks.Columns[j].ColumnName, "FileData", RegexOptions.IgnoreCase))
                            dsPaging.Tables[0].Columns.Add(dtTasks.Columns[j].ColumnName);
                    }
                }

                var dr = dsPaging.Tables[0].NewRow();
                for (var j = 0; j < dtTasks.Columns.Count; j++)
                {
                    if (!Regex.IsMatch(dtTasks.Columns[j].ColumnName, "FileData", RegexOptions.IgnoreCase))
                        dr[dtTasks.Columns[j].ColumnName] = dtTasks.Rows[i][j].ToString();
                }

                dsPaging.Tables[0].Rows.Add(dr);
            }
            if (totalCount > 0)
                dsPaging.Tables[0].AcceptChanges();

            // The paging control gets the size, the total row count and the 1-based current page.
            // DataLoad then works out TotalPages, and the control is hidden when that is one or
            // fewer.
            _ctlPaging.PageSize = pagingSize;
            _ctlPaging.TotalRecord = totalCount;
            _ctlPaging.CurrentPage = _pageIndex + 1;
            _ctlPaging.DataLoad();

            int totalPages = _ctlPaging.TotalPages;
            _ctlPaging.Visible = true;
            if (totalPages <= 1)
                _ctlPaging.Visible = false;

            if (totalCount > 0)
            {
                _dlTasks.DataSource = dsPaging.Tables[0].DefaultView;
                _dlTasks.DataBind();
            }

            else
            {
                // Binding a null source clears the list when the query returned no tasks.
                _dlTasks.DataSource = null;
                _dlTasks.DataBind();
            }

        }

        /// <summary>
        /// Offers each portal where the user holds that portal's administrator role, or every
        /// portal if the user is a superuser. If none qualify, the current portal is listed alone.
        /// An &lt;All&gt; entry with value -1 is inserted at the top and selected.
        /// </summary>
        private void bindPortals()
        {
            var objPortalSettings = (PortalSettings)System.Web.HttpContext.Current.Items["PortalSettings"];
            var objPortals = new PortalController();
            var arrPortals = objPortals.GetPortals();

            var allowedPortals = new ArrayList();
            var rc = new RoleController();
            // The user is looked up by login name within the current portal. That user's id is
            // then checked against each portal's administrator role.
            var user = UserController.GetUserByName(objPortalSettings.PortalId, Context.User.Identity.Name);

            foreach (PortalInfo p in arrPortals)
            {
                var roles = rc.GetRoles(p.PortalID);
                foreach (RoleInfo r in roles)
                {
                    if (r.RoleID == p.AdministratorRoleId)
                    {
                        if (rc.GetUserRole(p.PortalID, user.UserID, r.RoleID) != null || Utils.UserIsSuperUser(objPortalSettings.PortalId, Context.User.Identity.Name))
                        {
                            allowedPortals.Add(p);
                            // Stops scanning this portal's roles once it has been added, so a
                            // portal appears only once.
                            break;
                        }
                    }
                }
            }
            if (allowedPortals.Count == 0)
                allowedPortals.Add(objPortals.GetPortal(PortalId));

            _ddlPortals.Items.Clear();
            _ddlPortals.DataTextField = "PortalName";
            _ddlPortals.DataValueField = "PortalID";
            _ddlPortals.DataSource = allowedPortals;
            _ddlPortals.DataBind();

            var lstPortal = new ListItem("<All>", "-1");
            _ddlPortals.Items.Insert(0, lstPortal);
            _ddlPortals.SelectedIndex = 0;
        }

        /// <summary>
        /// Only 20 to 50 are offered, so 20, the first item, is the initial selection.
        /// </summary>
        private void bindPageSize()
        {
            _ddlPageSize.Items.Add("20");
            _ddlPageSize.Items.Add("30");
            _ddlPageSize.Items.Add("40");
            _ddlPageSize.Items.Add("50");
        }

        private void bindTaskTypes()
        {
            _ddlTaskTypes.Items.Add(new ListItem("<All>", "A"));
            _ddlTaskTypes.Items.Add(new ListItem("Export", "E"));
            _ddlTaskTypes.Items.Add(new ListItem("Import", "I"));
        }

        /// <summary>
        /// Maps a task type name to an icon URL. Any unrecognized type falls back to the import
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
        /// Returns an inline CSS background colour per task type, with a separate colour for any
        /// other value.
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

        /// <summary>
        /// Builds an HTML block with one line per column of the bound row: the bold column name,
        /// then its HTML-encoded value. Column names themselves are not encoded.
        /// </summary>
        protected string GetPropertiesText(object obj)
        {
            var dataRowView = (DataRowView)obj;

            var result = new StringBuilder();

            for (int i = 0; i < dataRowView.DataView.Table.Columns.Count; i++)
                result.Append("<b>" + dataRowView.DataView.Table.Columns[i].ColumnName + "</b>: " + Server.HtmlEncode(dataRowView[i].ToString()) + "<br />");

            return result.ToString();
        }

        /// <summary>
        /// The download action shows only for Export tasks whose status is Successful and whose
        /// FileGuid is not DBNull.
        /// </summary>
        protected static bool TaskVisibility(string TaskType, object FileGuid, string TaskStatus)
        {
            if (TaskType == "Export" && FileGuid != DBNull.Value && TaskStatus == "Successful")
                return true;
            return false;
        }

        #endregion

        /// <summary>
        /// Rebinds even when the sender is not a LinkButton, so the list reflects the delete.
        /// </summary>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            var button = sender as LinkButton;
            if (button != null) {
                var number = Convert.ToInt32(button.CommandArgument);
                deleteTask(number);
            }
            bindData();
        }

        protected void btnDownload_Click(object sender, EventArgs e)
        {
            var button = sender as LinkButton;
            if (button != null) {
                var taskId = Convert.ToInt32(button.CommandArgument);
                downloadFileTask(taskId);
            }
            bindData();
        }

        /// <summary>
        /// Flips IsEnabled on the task and saves it. A task id that returns no item is ignored.
        /// </summary>
        protected void btnEnableDisable_Click(object sender, EventArgs e)
        {
            var button = sender as LinkButton;
            if (button != null)
            {
                var number = Convert.ToInt32(button.CommandArgument);
                var taskController = new BLL.ZalneLix_UMS_TasksController();
                var task = taskController.GetItem(number);
                if(task != null)
                {
                    task.IsEnabled = !task.IsEnabled;
                    taskController.Update(task);
                }  
            }
            bindData();
        }

        /// <summary>
        /// Builds the URL of the TaskExceptionInfo control with TaskId and mid. With friendly URLs
        /// the names and values go in as separate parameters, otherwise as name=value pairs. The
        /// redirect ends the current request.
        /// </summary>
        protected void btnShowExceptions_Click(object sender, EventArgs e)
        {
            var button = sender as LinkButton;
            if (button == null) return;
            var number = Convert.ToInt32(button.CommandArgument);
            string URL;

            if (Host.UseFriendlyUrls)
            {
                URL = Globals.NavigateURL("TaskExceptionInfo", "TaskId", number.ToString(), "mid", ModuleConfiguration.ModuleID.ToString());
            }
            else
            {
                URL = Globals.NavigateURL("TaskExceptionInfo", "TaskId=" + number, "mid=" + ModuleConfiguration.ModuleID);
            }
            Response.Redirect(URL, true);
        }


        /// <summary>
        /// The caption names the action the button will take: Enable for a disabled task, Disable
        /// for an enabled one.
        /// </summary>
        protected string ReturnDisableEnableCaption(bool isEnabled)
        {
            if (isEnabled == false)
                return "Enable";
            return "Disable";
        }
    }
}
