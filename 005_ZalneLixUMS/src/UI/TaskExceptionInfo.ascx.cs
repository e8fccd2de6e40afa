/*
 * Shows why one task failed. On each load the task id is read from the query string, the exception
 * files recorded for that task are bound to a data list, and the task's stored exception text is
 * shown HTML-encoded in a panel. Each file row can be streamed to the browser as an attachment
 * through btnDownload_Click. The return button sends the user back to the module's default view
 * with the tasks tab preselected. All data calls share the _itemID field, so page_Load must set it
 * before bindData and bindExceptionMessage run.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI.WebControls;
using ZalneLix.UMS.DAL;
using DotNetNuke.Common;
using System.IO;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

namespace ZalneLix.UMS.UI
{
    public class UMS_TaskExceptionInfo : PortalModuleBase
    {

        #region Fields

        /// <summary>
        /// Task id taken from the TaskId query value. It stays -1 when the value is absent, and
        /// that -1 is still passed to both data calls.
        /// </summary>
        int _itemID = -1;

        protected LinkButton _btnReturn;
        protected DataList _dlExceptions;
        protected Label _lblTaskException;
        protected Panel _pnlException;

        #endregion

        #region Event Handlers

        #region Page Event Handlers

        private void page_Load(Object sender, EventArgs e)
        {
            // Any failure here is routed to DotNetNuke's module load exception handling instead of
            // ending the request, including a non-numeric TaskId that makes Convert.ToInt32 throw.
            try
            {
                if (Request["TaskId"] != null)
                    _itemID = Convert.ToInt32(Request["TaskId"]);

                bindData();
                bindExceptionMessage();
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }


        /// <summary>
        /// Fills and reveals the exception panel only when the task exists and its exception text
        /// is non-empty. Otherwise the panel's visibility is left unchanged.
        /// </summary>
        private void bindExceptionMessage()
        {
           var tasksController = new BLL.ZalneLix_UMS_TasksController();
           var item = tasksController.GetItem(_itemID);
           if(item != null && !string.IsNullOrEmpty(item.Exception))
           {
               // Encoding keeps the stored exception text from being rendered as markup.
               _lblTaskException.Text = Server.HtmlEncode(item.Exception);
               _pnlException.Visible = true;
           }
        }
        #endregion

        #region Optional Interfaces

        /// <summary>
        /// Export returns null, import ignores its arguments and search returns null.
        /// </summary>
        public string ExportModule(int moduleID)
        {
            return null;
        }

        public void ImportModule(int moduleID, string content, string version, int userId)
        {
        }

        public DotNetNuke.Services.Search.SearchItemInfoCollection GetSearchItems(ModuleInfo modInfo)
        {
            return null;
        }
        #endregion

        #endregion
        #region Web Form Designer generated code
        void initializeComponent()
        {
            Load += new EventHandler(this.page_Load);
            _btnReturn.Click += new EventHandler(_btnReturn_Click);
        }

        void _btnReturn_Click(object sender, EventArgs e)
        {
            // Records tabTasks as the selected tab in session before redirecting to the module's
            // default URL. Passing true ends processing of the current request.
            Session["SelectedTab"] = "tabTasks";
            Response.Redirect(Globals.NavigateURL(), true);
        }
        /// <summary>
        /// Handlers are wired here, before the Load event fires, so page_Load is subscribed in
        /// time.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            initializeComponent();
        }
        #endregion
        #region Private Page Methods


        #endregion

        /// <summary>
        /// Reads the exception files for _itemID through the data provider and converts the reader
        /// to a DataTable for binding. The list is hidden when the table has no rows.
        /// </summary>
        private void bindData()
        {
            var Reader = DataProvider.Instance().ZalneLix_UMS_PackageExceptionFilesGet_ByTaskId(_itemID);
            DataTable ObjDataTable = Globals.ConvertDataReaderToDataTable(Reader);

            _dlExceptions.DataSource = ObjDataTable;
            _dlExceptions.DataBind();
            _dlExceptions.Visible = (ObjDataTable.Rows.Count > 0);
        }


        /// <summary>
        /// Builds an HTML block with one line per column of the bound row: the column name in bold,
        /// then its HTML-encoded value. Column names themselves are not encoded. A row with columns
        /// FileName and TaskId gives two lines, such as FileName: x.log and TaskId: 7.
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
        /// Keeps only the last path segment for the download header, so C:\logs\a.txt becomes
        /// a.txt.
        /// </summary>
        protected static string GetShortName(string fullPath)
        {
            return Path.GetFileName(fullPath);
        
        }

        /// <summary>
        /// The row button's CommandArgument carries the id used to fetch the file. A sender that is
        /// not a LinkButton is ignored.
        /// </summary>
        protected void btnDownload_Click(object sender, EventArgs e)
        {
            var button = sender as LinkButton;
            if (button != null) {
                var taskId = Convert.ToInt32(button.CommandArgument);
                downloadFileTask(taskId);
            }

        }

        /// <summary>
        /// Copies the stored bytes into a MemoryStream and writes them to the response in
        /// 10000-byte chunks, flushing after each one. A client disconnect ends the loop by forcing
        /// dataToRead to -1. Any exception's message is written into the response as text. The
        /// finally block always closes the stream and the response, then rebinds the list.
        /// </summary>
        private void downloadFileTask(int taskId)
        {
            var files = new UMS.BLL.ZalneLix_UMS_PackageExceptionFilesController();  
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
                Response.AddHeader("Content-Disposition", "attachment; filename=" + GetShortName(item.FileName));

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
 
    }
}
