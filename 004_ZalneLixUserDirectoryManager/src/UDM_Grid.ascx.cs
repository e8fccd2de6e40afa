/*
 * Lists portal users in a client-side grid and lets the visitor narrow them with up to three
 * search criteria. It also offers a print view, an Excel download and a zipped vCard download of
 * the matching users. The criteria sit in session as a '|'-separated string, one part per
 * criterion. buildSearchRequest parses that string and hands it to buildDataSource, which runs the
 * provider's user query and builds one string column per visible field, ordered by the module's
 * "txt" settings. Page_Load builds the search controls and grid columns on the first request and
 * copies portal, module and user ids into session. OnPreRender saves the parsed criteria, page
 * index and sort under "UDM_Parameters", so a later request coming back from the detail tab can
 * restore the form through setUIBySession.
 */
namespace ZalneLix.UserDirectoryManager
{
    using ZalneLix.UDM.ComponentArt.Web.UI.N2;
    using ZalneLix.UDM.Utils;
    using ZalneLix.UserDirectoryManager.Utilities;
    using ZalneLix.UserDirectoryManager.Utilities.Licensing;
    using DotNetNuke.Common.Lists;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Modules.Actions;
    using DotNetNuke.Entities.Profile;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Framework;
    using DotNetNuke.Security;
    using DotNetNuke.Security.Membership;
    using DotNetNuke.Services.Localization;
    using ICSharpCode.SharpZipLib.Zip;
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public abstract class UDM_Grid : BasePage, IActionable
    {
        /// <summary>
        /// Main grid control. Its single level's columns are rebuilt by bindColumns, and its page
        /// index and sort are saved to and restored from session.
        /// </summary>
        protected Grid _grdMD;

        protected string search = "";
        protected string _callBackError = string.Empty;
        /// <summary>
        /// Localized name of the detail tab. checkRequest looks for it, with spaces removed, in the
        /// referrer URL.
        /// </summary>
        private string _tabName = string.Empty;
        private UserController _usrCtrl = new UserController();
        protected LinkButton _lnkExport;
        protected LinkButton lnkVCExport;
        protected LinkButton lnkVCard;
        protected HyperLink _hypExportHtml;
        protected HyperLink _hypExportHtmlUserData;
        protected ListBox lstColumns;
        protected Label lblName;
        protected DropDownList ddSearch1;
        protected DropDownList ddOperator1;
        protected DropDownList ddPropValue1;
        protected TextBox txtSearch1;
        protected DropDownList ddSearch2;
        protected DropDownList ddOperator2;
        protected DropDownList ddPropValue2;
        protected TextBox txtSearch2;
        protected DropDownList ddSearch3;
        protected DropDownList ddOperator3;
        protected DropDownList ddPropValue3;
        protected TextBox txtSearch3;
        protected Panel maindiv;
        protected HyperLink cmdCalendar1;
        protected HyperLink cmdCalendar2;
        protected HyperLink cmdCalendar3;
        protected Label _lblLoading;
        protected HtmlTable mainTable;
        protected HtmlTableRow tr1;
        protected HtmlTableRow tr2;
        protected HtmlTableRow tr3;
        protected HtmlTableCell tdSearch;
        protected PlaceHolder _phRadWindow;




        protected HyperLink _hypReset;
        protected Literal _litStyle;
        /// <summary>
        /// Set in OnInit when the query string has dnnprintmode=true; switches the page to a plain
        /// DataGrid printout.
        /// </summary>
        private bool _printMode;
        private int _recordCount;
        /// <summary>
        /// Plain server-side grid, created only in print mode. It is bound directly to the search
        /// results instead of the client-side grid.
        /// </summary>
        private DataGrid _grdPrint;
        /// <summary>
        /// Column name of the visible profile property whose list type is "MyVideo", with spaces
        /// turned into "___" to match the DataTable column name; set while buildDataSource fills
        /// rows.
        /// </summary>
        private string _videoColumnName;
        public string videoColumnName => _videoColumnName;


        /// <summary>
        /// Sets up resources, the Load handler, print mode and the export handlers before the page
        /// lifecycle reaches Page_Load.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            _grdMD.AppKey = "YOUR_GRID_APP_KEY";

            // Must run before anything reads search, _callBackError or _tabName, because it is
            // what sets them from the resource file.
            LoadFromResource();

            // Hooks Page_Load onto Load; without it none of the first-request setup below runs.
            InitializeComponent();

            base.OnInit(e);
            // Print mode is decided per request from the query string and is compared
            // case-insensitively, so "True" and "TRUE" also count. The print grid is added to
            // maindiv here so it exists before Page_Load binds it.
            if ((Request["dnnprintmode"] != null) && (Request["dnnprintmode"].ToLower() == "true"))
            {
                _printMode = true;
                _grdPrint = new DataGrid();
                _grdPrint.CssClass = "grid";
                _grdPrint.HeaderStyle.CssClass = "GridHeaderPrint";
                _grdPrint.ItemStyle.CssClass = "ItemPrint";
                _grdPrint.AlternatingItemStyle.CssClass = "ItemPrint";
                maindiv.Controls.Add(_grdPrint);
            }
            // Export handlers are wired in code rather than markup, so both links post back to the
            // server.
            _lnkExport.Click += new EventHandler(lnkExport_Click);
            lnkVCExport.Click += new EventHandler(lnkVCExport_Click);
            // Each search box calls the client-side SearchOnEnter function on key down, so
            // pressing Enter can start a search.
            txtSearch1.Attributes.Add("onkeydown", "javascript:SearchOnEnter(event);");
            txtSearch2.Attributes.Add("onkeydown", "javascript:SearchOnEnter(event);");
            txtSearch3.Attributes.Add("onkeydown", "javascript:SearchOnEnter(event);");

            base.OnInit(e);
        }

        /// <summary>
        /// Reads the localized texts this control needs from its local resource file and blanks the
        /// grid's grouping notice.
        /// </summary>
        private void LoadFromResource()
        {
            _grdMD.GroupingNotificationText = "";

            search = Localization.GetString("Search.Text", LocalResourceFile);
            _callBackError = Localization.GetString("CallBackError.Text", LocalResourceFile);
            _tabName = Localization.GetString("TabDetailName.Text", LocalResourceFile);
            _lblLoading.Text = Localization.GetString("_lblLoading.Text", LocalResourceFile);
        }

        private void InitEvents()
        {
        }



        /// <summary>
        /// Only attaches Page_Load to the Load event.
        /// </summary>
        private void InitializeComponent()
        {
            Load += new EventHandler(Page_Load);
        }

        /// <summary>
        /// Applies per-render settings: script includes, session snapshot, visibility of the search
        /// rows and export links, pager style and the print layout.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Includes the two client-side lightbox scripts; Page_Load registers a startup call to
            // SetLigntBox that depends on them.
            Page.ClientScript.RegisterClientScriptInclude("slimbox", ResolveUrl(ControlPath + "tools/slimbox/js/slimbox2.js"));
            Page.ClientScript.RegisterClientScriptInclude("highslide", ResolveUrl(ControlPath + "tools/highslide/highslide-full.packed.js"));


            // Saves the current criteria, page index and sort into session on every render, so
            // returning from the detail tab can restore them.
            setSessionByUI();
            // With admin search on, the criteria come from the module setting "SearchAdmin", so
            // the visitor's three search rows are hidden. When search-on-load is also on, the
            // whole search cell goes too.
            if (Utils.GetSettings(Const._sett_Allow_AdminSearch, Settings) == "1")
            {

                tr1.Visible = false;
                tr2.Visible = false;
                tr3.Visible = false;

                // The search cell is only hidden when admin search and search-on-load are both
                // "1".
                if (Utils.GetSettings(Const._sett_Grid_SearchOnLoad, Settings) == "1")
                    tdSearch.Visible = false;
            }

            // These two links are shown only when their setting is exactly "1"; a missing setting
            // hides them.
            _lnkExport.Visible = Settings["AllowExport"] != null && Settings["AllowExport"].ToString() == "1";
            lnkVCExport.Visible = Settings["AllowExportVcard"] != null && Settings["AllowExportVcard"].ToString() == "1";
            // setUI may already have hidden these links when the HTML template file is missing.
            // This line runs later and shows or hides them from the settings alone.
            _hypExportHtml.Visible = Utils.GetSettings(Const._sett_Grid_HTML_Export, Settings) == "1";

            _hypExportHtmlUserData.Visible = Utils.GetSettings(Const._sett_Grid_HTML_UserExport, Settings) == "1";

            // Any value other than these three leaves the grid's pager style as it already is.
            switch (Utils.GetSettings("UDM_Pager_Style", Settings))
            {
                case "Slider":
                    _grdMD.PagerStyle = GridPagerStyle.Slider;
                    break;
                case "Numbered":
                    _grdMD.PagerStyle = GridPagerStyle.Numbered;
                    break;
                case "Buttons":
                    _grdMD.PagerStyle = GridPagerStyle.Buttons;
                    break;
            }

            // In print mode every interactive part is hidden and only the print grid is shown. The
            // script written into the response opens the browser's print dialog.
            if (_printMode)
            {
                tr1.Visible = false;
                tr2.Visible = false;
                tr3.Visible = false;
                _lnkExport.Visible = false;
                lnkVCExport.Visible = false;
                _hypExportHtmlUserData.Visible = false;
                _hypExportHtml.Visible = false;
                tdSearch.Visible = false;
                _grdMD.Visible = false;
                _grdPrint.Visible = true;
                Response.Write("<script>window.print()</script>");
            }
            else
            {
                _grdMD.Visible = true;
            }
        }

        /// <summary>
        /// Streams the full search result, with no paging, to the browser as an .xlsx download. The
        /// file is first written to the folder returned by Utils.ReturnFolderPath, under a
        /// timestamped name, and then read back.
        /// </summary>
        private void lnkExport_Click(object sender, EventArgs e)
        {

            // ScriptTimeout is in seconds; it is raised for the export and the old value is kept
            // so it can be put back afterwards.
            int scriptTimeout = Server.ScriptTimeout;
            Server.ScriptTimeout = 50000;

            DataGrid grd = new DataGrid();
            // The grid's Sort holds "column direction". For example, "Email DESC" gives args[1] =
            // "DESC". An empty or one-word sort has no second word, so ascending is used.
            string[] args = _grdMD.Sort.Split(' ');
            DataTable dt = args.Length > 1 ? buildSearchRequest(args[1], true, false) : buildSearchRequest("asc", true, false);
            // Turns the "___" column names back into readable headers. Only these four columns are
            // renamed; any other name keeps its "___" form in the workbook.
            foreach (DataColumn c in dt.Columns)
            {
                if (c.ColumnName == "User___Name") c.ColumnName = "User Name";
                if (c.ColumnName == "Display___Name") c.ColumnName = "Display Name";
                if (c.ColumnName == "LastLogin___Date") c.ColumnName = "Last Login Date";
                if (c.ColumnName == "Create___Date") c.ColumnName = "Create Date";
            }
            // The "id" column only serves row lookups and is left out of the file.
            dt.Columns.Remove("id");
            // Video, picture and audio property columns are dropped from the file. Each lookup is
            // wrapped on its own, so a failure for one media type leaves the others to be tried.
            try
            {
                var columnName = ZalneLix.UserMediaComponents.Utilities.Utils.GetPropertyName(PortalId, ZalneLix.UserMediaComponents.Utilities.Constants.MediaType.MyVideo);
                if (dt.Columns[columnName] != null) dt.Columns.Remove(columnName);
            }
            catch (Exception)
            {
                // ignored
            }
            try
            {
                var columnName = ZalneLix.UserMediaComponents.Utilities.Utils.GetPropertyName(PortalId, ZalneLix.UserMediaComponents.Utilities.Constants.MediaType.MyPix);
                if (dt.Columns[columnName] != null) dt.Columns.Remove(columnName);
            }
            catch (Exception)
            {
                // ignored
            }
            try
            {
                var columnName = ZalneLix.UserMediaComponents.Utilities.Utils.GetPropertyName(PortalId, ZalneLix.UserMediaComponents.Utilities.Constants.MediaType.MyAudio);
                if (dt.Columns[columnName] != null) dt.Columns.Remove(columnName);
            }
            catch (Exception)
            {
                // ignored
            }


            grd.DataSource = dt;
            grd.DataBind();
            var filename = "";
            string[] str = null;
            object[] arr = new object[1];
            str = new string[1];
            // filename is always empty at this point, so the export always goes to a new file
            // named udmexport_yyyyMMdd_HHmmss.xlsx.
            if (string.IsNullOrEmpty(filename))
                filename = Utils.ReturnFolderPath("") + "udmexport_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx";

            // ExcelUtils writes the table to filename; the arrays it returns are not used here.
            ExcelUtils excel = new ExcelUtils();
            excel.ExportDataTable(filename, dt, out arr, out str);



            // The whole workbook is loaded into memory so its length is known for the
            // Content-Length header.
            var data = default(Byte[]);
            var fs = File.OpenRead(filename);
            data = new Byte[fs.Length];
            fs.Read(data, 0, data.Length);
            fs.Close();


            // Clears anything already buffered so the response holds only the workbook bytes. The
            // download name comes from DateTime.Now.Ticks, not from the file on disk.
            Response.Clear();
            Response.ContentType = "application/xlsx";
            Response.AddHeader("Cache-Control", "");
            Response.Cache.SetCacheability(HttpCacheability.Private);
            Response.CacheControl = "no-cache";
            Response.AddHeader("Pragma", "no-cache");
            var _length = data.Length;
            Response.AddHeader("Accept-Header", _length.ToString());
            _length = data.Length;
            Response.AddHeader("Content-Length", _length.ToString());
            Response.AddHeader("content-disposition", string.Format("attachment; filename=" + DateTime.Now.Ticks + ".xlsx"));
            Response.OutputStream.Write(data, 0, data.Length);
            Response.Flush();
            Response.End();

            Server.ScriptTimeout = scriptTimeout;
        }

        /// <summary>
        /// Builds a zip with one .vcf file per user in the current search result and sends it as
        /// vCards.zip. Each vCard is made from the module's vCard template.
        /// </summary>
        protected void lnkVCExport_Click(object sender, EventArgs e)
        {
           
            int scriptTimeout = Server.ScriptTimeout;
            Server.ScriptTimeout = 50000;

            // Empties the portal's vCard folder, creating it if needed, so the zip is written into
            // an existing and otherwise empty folder.
            clearVCardDir();
            // vCard text is encoded as ASCII, so any character outside ASCII is written as '?' in
            // the file.
            ASCIIEncoding encoding = new ASCIIEncoding();
            // Zip path is Portals/{PortalId}/UDM/vCard/vCards.zip, resolved against the page URL.
            String vCardFile = Server.MapPath(Page.ResolveUrl("Portals/" + PortalId + "/UDM/vCard/" + "vCards.zip"));
            string template = Utils.GetSettings(Const._sett_VCard_Template, Settings);

            // Same direction rule as the Excel export: the second word of Sort, or "asc".
            string[] args = _grdMD.Sort.Split(' ');
            DataTable dt = args.Length > 1 ? buildSearchRequest(args[1], true, false) : buildSearchRequest("asc", true, false);

            // SharpZipLib levels run from 0 (store) to 9 (smallest); 5 is a middle setting.
            ZipOutputStream s = new ZipOutputStream(File.Create(vCardFile));
            s.SetLevel(5);
            foreach (DataRow dr in dt.Rows)
            {
                // "id" holds the UserID that buildDataSource wrote as a string; each row's user is
                // loaded again to build the vCard.
                int _userid = int.Parse(dr["id"].ToString());
                UserInfo _user = _usrCtrl.GetUser(PortalId, _userid);
                var vCard = Utils.GenerateVcard(_user, template, Settings);
                var Buffer = encoding.GetBytes(vCard);
                // Each entry is named after the username, for example jsmith.vcf.
                ZipEntry entry = new ZipEntry(_user.Username + ".vcf");
                s.PutNextEntry(entry);
                s.Write(Buffer, 0, Buffer.Length);
            }

            // Finish writes the zip's central directory; the file is not a readable archive until
            // this has run.
            s.Finish();
            s.Dispose();
            s.Close();

            var filePath = vCardFile;
            string fileName = "vCards.zip";
            FileInfo file = new FileInfo(filePath);

            // Sends the finished file from disk with its size as Content-Length; Response.End
            // stops the request there.
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
            Response.AddHeader("Content-Length", file.Length.ToString());
            Response.ContentType = "application/octet-stream";
            Response.WriteFile(filePath);
            Response.End();

            Server.ScriptTimeout = scriptTimeout;

        }

        /// <summary>
        /// Makes sure Portals/{PortalId}/UDM/vCard exists and deletes every file directly inside
        /// it. Subfolders are not touched.
        /// </summary>
        private void clearVCardDir()
        {
            string path = Page.Server.MapPath(Page.ResolveUrl("~/Portals/" + PortalId + "/UDM/vCard/"));
            
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            
            string[] files = Directory.GetFiles(path);
            foreach (string item in files)
                File.Delete(item);
        }

        /// <summary>
        /// Sets up AJAX services, media popups and scripts on every request. On the first request
        /// it also stores ids in session, builds the search controls and columns, restores saved
        /// criteria and binds the print grid.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            InitEvents();
            // Loading, slider and pager templates are added on every request, postbacks included.
            addClientTemplate();

            // Registers the grid's web service with the page's ScriptManager. The two export links
            // are made full postbacks so their file responses are not sent through a partial
            // update.
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();

                ScriptManager sc = ScriptManager.GetCurrent(Page);
                ServiceReference sv = new ServiceReference { Path = ControlPath + "UDM_GridService.asmx" };

                if (sc != null)
                {
                    sc.Services.Add(sv);
                    sc.RegisterPostBackControl(_lnkExport);
                    sc.RegisterPostBackControl(lnkVCExport);
                }
            }

            // The media popup window is added only when the portal has a profile property of data
            // type MyVideo or MyAudio. Its size comes from that portal's video configuration.
            if (!string.IsNullOrEmpty(Utils.GetPropertyNameByDataType(PortalId, "MyVideo")) ||
                !string.IsNullOrEmpty(Utils.GetPropertyNameByDataType(PortalId, "MyAudio")))
            {
                ZalneLix.UserMediaComponents.Utilities.VideoConfig videoConfig = ZalneLix.UserMediaComponents.Utilities.VideoConfig.LoadConfig(PortalId);
                Telerik.Web.UI.RadWindowManager addWindow = new Telerik.Web.UI.RadWindowManager
                {
                    ID = "VidWindow",
                    VisibleOnPageLoad = true,
                    Width = videoConfig.WindowWidth,
                    Height = videoConfig.WindowHeight,
                    VisibleStatusbar = false,
                    DestroyOnClose = true,
                    ShowContentDuringLoad = true,
                    Skin = "Vista",
                    Behaviors = Telerik.Web.UI.WindowBehaviors.Close | Telerik.Web.UI.WindowBehaviors.Move | Telerik.Web.UI.WindowBehaviors.Maximize | Telerik.Web.UI.WindowBehaviors.Resize
                };
                _phRadWindow.Controls.Add(addWindow);
            }

            // Calls the client-side SetLigntBox function once the page has loaded.
            Page.RegisterStartupScript("lightbox", "<script language='JavaScript'>SetLigntBox();</script>");

            if (!IsPostBack)
            {

                // A "req" query value, or a module whose friendly name marks it as the
                // search-result module, hides the search form. The req value is passed to the
                // grid's web service as its custom parameter.
                string req = Request.QueryString["req"];
                if (req != null || ModuleConfiguration.DesktopModule.FriendlyName == "ZalneLix UDM SearchResult")
                {
                    mainTable.Visible = false;
                    _grdMD.WebServiceCustomParameter = req;
                }

                // Portal, module, user, administrator role and current culture are put in session
                // here, once per first request, and stay there for later callbacks and requests.
                Session[Const._sess_Grid_PortalID] = PortalId;
                Session[Const._sess_Grid_TabModuleID] = TabModuleId;
                Session[Const._sess_Grid_ModuleID] = ModuleId;
                Session[Const._sess_Grid_UserID] = UserId;
                Session[Const._sess_Grid_AdministratorRoleName] = PortalSettings.AdministratorRoleName;
                Session[Const._sess_Current_Locale] = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();

                _grdMD.Debug = false;
                _grdMD.AllowEditing = false;

                // Stored criteria are dropped unless this request comes back from the detail tab
                // or is a printout; a fresh visit starts with an empty search.
                if (!checkRequest() && !_printMode)
                    Session.Remove(Const._sess_Grid_Params);

                // Order matters: operators and field names must fill the dropdowns before setUI,
                // because setUI hides rows whose dropdown is empty and picks default selections.
                loadSettings();
                buildOperator();
                buildProfiles();

                setUI();
                // Columns are built on the first request only.
                bindColumns();

                _grdMD.ImagesBaseUrl = ResolveUrl("images/");
                _grdMD.PagerImagesFolderUrl = ResolveUrl("images/pager/");

                // When coming back from the detail tab, or when printing, the form is restored
                // from "UDM_Parameters" before any data is bound.
                if (checkRequest() || _printMode)
                {
                    setUIBySession();
                    if (_printMode)
                    {
                        // The grid gets its rows from its web service; the printout binds the search's rows itself.
                        _grdMD.DataSource = buildSearchRequest("asc", true, false);
                        _grdPrint.DataSource = _grdMD.DataSource;
                        // Only the user-name and display-name columns get readable headers in the
                        // printout.
                        foreach (DataColumn c in ((DataTable)_grdPrint.DataSource).Columns)
                        {
                            if (c.ColumnName == "User___Name") c.ColumnName = "User Name";
                            if (c.ColumnName == "Display___Name") c.ColumnName = "Display Name";
                        }
                        ((DataTable)_grdPrint.DataSource).Columns.Remove("id");

                        _grdPrint.DataBind();
                    }
                }
                else
                {
                    // In this branch setUIBySession runs only when the grid itself is in a
                    // callback; search-on-load alone changes nothing here.
                    if (checkAllowSearchOnLoad() || _grdMD.IsCallback)
                    {
                        if (_grdMD.IsCallback)
                            setUIBySession();
                    }
                }
            }

            // The host alias is taken from the full request URL. If it is not registered and the
            // evaluation period for the host has ended, the main table is replaced by the notice
            // in _litStyle.
            string url = Request.Url.AbsoluteUri;
            string aliasUrl = Utils.ReturnAliasFromUrl(url, Request.Url.Scheme, true);

            if (!LicenseTools.IsDomainRegistered(aliasUrl))
            {
                if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                {
                    string msg = "<table border=\"1\" bordercolor=\"#FFCC00\" style=\"background-color:#FFFFCC\" width=\"100%\" cellpadding=\"3\" cellspacing=\"3\">" +
                        "\t<tr>\t\t<td align=\"center\"><h1>ZalneLix.UDM license is expired. Please purchase license on <a href=\"{0}\" target=\"_blank\">www.zalnelix.com</a></h1></td>" +
                        "\t</tr></table>";

                    _litStyle.Text = msg;
                    mainTable.Visible = false;
                }
            }
        } 

        /// <summary>
        /// Turns the criteria in session into a DataTable by way of buildDataSource. allData asks
        /// for every match in one page (size -1, page 1). Otherwise the page size comes from
        /// settings and the page number is the grid's zero-based index plus one. noData replaces
        /// criterion one with userid = -1.
        /// </summary>
        private DataTable buildSearchRequest(string sortDir, bool allData, bool noData)
        {
            string param = "";
            // With admin search on, the setting "SearchAdmin" overwrites the visitor's stored
            // criteria in session before they are read. This assumes the setting exists.
            if (Utils.GetSettings(Const._sett_Allow_AdminSearch, Settings) == "1")
                Session[Const._sess_Grid_Params] = Settings["SearchAdmin"].ToString();

            // No stored criteria gives an empty string, which splits into a single empty part for
            // criterion one.
            if (Session[Const._sess_Grid_Params] != null)
                param = Session[Const._sess_Grid_Params].ToString();

            string search1name = null;
            string search2name = null;
            string search3name = null;
            string search1value = null;
            string search2value = null;
            string search3value = null;
            string search1operator = null;
            string search2operator = null;
            string search3operator = null;
            int search1profile = 0;
            int search2profile = 0;
            int search3profile = 0;

            string mainOperator = Utils.GetSettings(Const._sett_Grid_SearchOperator, Settings);

            int pageSize = -1;
            int pageIndex = 1;
            if (!allData)
            {
                pageSize = int.Parse(Utils.GetSettings(Const._sett_Grid_PageSize, Settings));
                pageIndex = _grdMD.CurrentPageIndex + 1;
            }
            // Criteria are separated by '|'. Only the first three parts are read; any further
            // parts are ignored. Each part is parsed by Utils.SetSearchVariables into a name,
            // value, operator and profile flag, using the current culture.
            string[] args = param.Split('|');
            for (int i = 0; i < args.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        Utils.SetSearchVariables(args[i], ref search1name, ref search1value, ref search1operator, ref search1profile, System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                        break;
                    case 1:
                        Utils.SetSearchVariables(args[i], ref search2name, ref search2value, ref search2operator, ref search2profile, System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                        break;
                    case 2:
                        Utils.SetSearchVariables(args[i], ref search3name, ref search3value, ref search3operator, ref search3profile, System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                        break;
                }
            }

            // Criterion one becomes userid = -1, which asks the query for the user with id -1;
            // criteria two and three stay as parsed.
            if (noData)
            {
                search1name = "userid";
                search1profile = 0;
                search1value = "-1";
                search1operator = "=";
            }

            return buildDataSource(search1name, search1value, search1operator, search1profile,
                                   search2name, search2value, search2operator, search2profile,
                                   search3name, search3value, search3operator, search3profile,
                                   mainOperator, pageSize, sortDir, pageIndex);
        }

        /// <summary>
        /// Runs the provider's user query and returns a table of string columns. It contains only
        /// the visible fields, ordered by the sorted "txt" settings, with "id" last. Column names
        /// replace spaces with "___", for example "Create Date" becomes "Create___Date".
        /// </summary>
        private DataTable buildDataSource(string search1name, string search1value, string search1operator, int search1profile,
                                         string search2name, string search2value, string search2operator, int search2profile,
                                         string search3name, string search3value, string search3operator, int search3profile,
                                         string mainOperator, int pageSize, string sortDir, int pageIndex)
        {
            IDataReader dr;

            DataProvider ds = DataProvider.Instance();
            // The three sort columns and their types come from the module settings; sortDir
            // applies on top of them. TabModuleId is passed so the query can use this module
            // instance's settings.
            dr = ds.MDPro_GetUsersQuick(PortalId, search1name, search1value, search1profile, search1operator
                                                , search2name, search2value, search2profile, search2operator
                                                , search3name, search3value, search3profile, search3operator
                                                , mainOperator
                                                , pageIndex, pageSize, TabModuleId
                                                , getDataOrder(1), getDataOrder(2), getDataOrder(3), sortDir, ref _recordCount, getDataOrderType(1), getDataOrderType(2), getDataOrderType(3));

            // The reader is only used for user IDs; each user's fields are loaded separately
            // below.
            ArrayList userList = Utils.GetUserIDsFromDataReader(dr);
            dr.Close();
            // ADO.NET fills output parameters only after the reader is closed, which is why the
            // count is read after dr.Close().
            _recordCount = Convert.ToInt32(ds.Command().Parameters["@recordcount"].Value);
            DataTable tbl = new DataTable("");
            ProfilePropertyDefinitionCollection profilePropertyDefinitionCols = ProfileController.GetPropertyDefinitionsByPortal(PortalId, false, false);
            GridLevel level = _grdMD.Levels[0];
            MembershipProvider member = MembershipProvider.Instance();

            // Built-in fields are visible by default (defaultReturn true). Profile properties
            // further down are hidden unless their "chk" setting is on.
            if (checkVisibility("UserID", true)) tbl.Columns.Add(addColumns("UserID"));
            if (checkVisibility("User Name", true)) tbl.Columns.Add(addColumns("User Name"));
            if (checkVisibility("Display Name", true)) tbl.Columns.Add(addColumns("Display Name"));
            if (checkVisibility("Email", true)) tbl.Columns.Add(addColumns("Email"));
            if (checkVisibility("Create Date", true)) tbl.Columns.Add(addColumns("Create Date"));
            if (checkVisibility("LastLogin Date", true)) tbl.Columns.Add(addColumns("LastLogin Date"));
            // "id" is always added; later code reads it to find each row's user again.
            tbl.Columns.Add(addColumns("id"));

            foreach (ProfilePropertyDefinition prop in profilePropertyDefinitionCols)
            {
                if (checkVisibility(prop.PropertyName, false))
                    tbl.Columns.Add(addColumns(prop.PropertyName));
            }

            // Questions are read here and again per user, and only when Utils.IsDRIntegrate() is
            // not 0. Their columns are named "DR_" plus the question text with spaces turned into
            // "_".
            if (Utils.IsDRIntegrate() != 0)
            {
                QuestionController ctrlQuestion = new QuestionController();
                ArrayList questionList = ctrlQuestion.GetQuestions();
                foreach (QuestionInfo ques in questionList)
                {
                    if (checkVisibility("DR_" + ques.Question.Replace(" ", "_"), true))
                        tbl.Columns.Add(addColumns("DR_" + ques.Question.Replace(" ", "_")));
                }
            }

            ListController listController = new ListController();
            // Users are added in the order the query returned their IDs; an ID with no user found
            // is skipped, so the row count can be less than the ID count.
            for (int i = 0; i < userList.Count; i++)
            {
                UserInfo userInfo = member.GetUser(PortalId, Convert.ToInt32(userList[i]));
                if (userInfo == null) continue;

                DataRow row = tbl.NewRow();

                // Every row gets its user ID in "id", whether or not the visible UserID column is
                // shown.
                row["id"] = userInfo.UserID.ToString();
                if (checkVisibility("UserID", true)) row["UserID"] = userInfo.UserID;

                if (checkVisibility("User Name", true)) row["User___Name"] = userInfo.Username;

                if (checkVisibility("Display Name", true)) row["Display___Name"] = userInfo.DisplayName;

                if (checkVisibility("Email", true)) row["Email"] = userInfo.Email;

                if (checkVisibility("Create Date", true)) row["Create___Date"] = userInfo.Membership.CreatedDate.ToString("yyyy-MM-dd HH:mm");

                if (checkVisibility("LastLogin Date", true)) row["LastLogin___Date"] = userInfo.Membership.LastLoginDate.ToString("yyyy-MM-dd HH:mm");

                // Each property's data type is looked up in the list controller to find which
                // property holds video; this runs for every property and every user.
                foreach (ProfilePropertyDefinition prop in profilePropertyDefinitionCols)
                {
                    ListEntryInfo entry = listController.GetListEntryInfo(prop.DataType);

                    if (entry != null && entry.Value == "MyVideo")
                    {
                        if (checkVisibility(prop.PropertyName, false))
                        {
                            _videoColumnName = prop.PropertyName.Replace(" ", "___");
                        }
                    }
                    if (!checkVisibility(prop.PropertyName, false))
                        continue;

                    // The value is filled when the property is visible to the current viewer, or
                    // when the profile view permission setting is anything but "1". Otherwise the
                    // cell is set to an empty string.
                    if (Utils.CheckSecurityVisible(prop.PropertyName, userInfo, UserInfo, PortalSettings.AdministratorRoleName) ||
                        Utils.GetSettings(Const._sett_Profile_View_Perm, Settings) != "1")
                        row[prop.PropertyName.Replace(" ", "___")] = userInfo.Profile.GetPropertyValue(prop.PropertyName);
                    else
                        row[prop.PropertyName.Replace(" ", "___")] = "";
                }

                if (Utils.IsDRIntegrate() != 0)
                {
                    QuestionController ctrlQuestion = new QuestionController();
                    ArrayList questionList = ctrlQuestion.GetQuestions();
                    foreach (QuestionInfo ques in questionList)
                    {
                        if (!checkVisibility("DR_" + ques.Question.Replace(" ", "_"), true))
                            continue;

                        // A question with no stored answer for this user, or an empty answer,
                        // leaves the cell empty.
                        QuestionInfo ques2 = ctrlQuestion.GetQuestionValue(ques.DynamicQuestionID, userInfo.UserID);

                        if (ques2 == null)
                        {
                            continue;
                        }

                        if (!string.IsNullOrEmpty(ques2.Response))
                        {
                            row["DR_" + ques.Question.Replace(" ", "_")] = ques2.Response;
                        }
                    }
                }

                tbl.Rows.Add(row);
            }

            // tbl2 receives the same columns in display order; Utils.AddNewColumn copies each one
            // from tbl.
            DataTable tbl2 = new DataTable();

            ArrayList settingsList = new ArrayList();

            IDictionaryEnumerator enm = Settings.GetEnumerator();
            while (enm.MoveNext())
            {
                // Only keys beginning with "txt" count, and the rest of the key is the column
                // name; for example "txtEmail" gives "Email". A key is kept only when that field
                // is visible and tbl really has the column.
                if (enm.Key.ToString().Substring(0, 3) != "txt")
                    continue;

                string key = enm.Key.ToString().Substring(3);
                if (!checkVisibility(key, false) || (tbl.Columns[key.Replace(" ", "___")] == null))
                    continue;
                SettingsObject setObj = new SettingsObject(enm.Key.ToString(), enm.Value.ToString());
                settingsList.Add(setObj);
            }

            // SettingsComparer decides the column order; each entry holds the full key and its
            // value.
            if (settingsList.Count > 0)
            {
                SettingsComparer settingsComparer = new SettingsComparer();
                settingsList.Sort(settingsComparer);
            }

            // Adds a hidden "id" column to the grid's first level each time data is built.
            GridColumn gc = addColumnsToGrid("id", level, 0);
            gc.Visible = false;

            for (int i = 0; i < settingsList.Count; i++)
            {
                string key = ((SettingsObject)settingsList[i]).Key.Substring(3);
                Utils.AddNewColumn(key, tbl2, tbl);
            }

            // "id" is copied last, after the ordered visible columns.
            Utils.AddNewColumn("id", tbl2, tbl);

            return tbl2;
        }

        /// <summary>
        /// Returns the column named by the "order" setting, with spaces as "___", and makes it the
        /// grid's sort. Returns "userid" when the setting is missing or names a hidden field.
        /// </summary>
        private string getOrder()
        {
            if (Settings["order"] != null)
            {
                if (checkVisibility(Settings["order"].ToString(), false))
                {
                    var val = Settings["order"].ToString().Replace(" ", "___");
                    _grdMD.Sort = val;
                    return val;
                }
                return "userid";
            }
            return "userid";
        }

        /// <summary>
        /// Maps 1 to 3 to the three sort-column settings; any other number gives an empty string.
        /// </summary>
        private string getDataOrder(int orderNo)
        {
            switch (orderNo)
            {
                case 1:
                    return Utils.GetSettings(Const._sett_Grid_Order1, Settings);
                case 2:
                    return Utils.GetSettings(Const._sett_Grid_Order2, Settings);
                case 3:
                    return Utils.GetSettings(Const._sett_Grid_Order3, Settings);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same mapping as getDataOrder, for the sort-type settings.
        /// </summary>
        private string getDataOrderType(int orderNo)
        {
            switch (orderNo)
            {
                case 1:
                    return Utils.GetSettings(Const._sett_Grid_Order1Type, Settings);
                case 2:
                    return Utils.GetSettings(Const._sett_Grid_Order2Type, Settings);
                case 3:
                    return Utils.GetSettings(Const._sett_Grid_Order3Type, Settings);
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the "chk"+name setting. A missing setting returns defaultReturn; "True" means
        /// visible; any other value means hidden. For example, "chkEmail" = "False" hides Email
        /// even though built-in fields default to visible.
        /// </summary>
        private bool checkVisibility(string name, bool defaultReturn)
        {
            if (Settings["chk" + name] != null)
            {
                if (Settings["chk" + name].ToString() == true.ToString())
                {
                    // A visible name that contains "DR_" still counts as hidden when question
                    // integration is off.
                    return Utils.IsDRIntegrate() != 0 || !name.Contains("DR_");
                }
                return false;
            }
            return defaultReturn;
        }

        /// <summary>
        /// Builds a string column whose name has spaces turned into "___" and whose caption comes
        /// from getColumnName.
        /// </summary>
        private DataColumn addColumns(string colName)
        {
            string cName = colName.Replace(" ", "___");
            return new DataColumn(cName, typeof(string)) { Caption = getColumnName(colName) };
        }

        /// <summary>
        /// A non-empty "txtLoc"+name setting overrides the caption; otherwise the localized caption
        /// for the column is looked up.
        /// </summary>
        private string getColumnName(string colName)
        {
            string val;
            if ((Settings["txtLoc" + colName] != null) && (!string.IsNullOrEmpty(Settings["txtLoc" + colName].ToString())))
                val = Settings["txtLoc" + colName].ToString();
            else
                val = Utils.GetColumnLocalized(colName, PortalId, System.Web.HttpContext.Current);
            return val;
        }

        /// <summary>
        /// Reads "txtColWidth"+name; a missing, empty or non-numeric value gives 0, which means
        /// "use the grid's default width".
        /// </summary>
        private int getColumnWidth(string colName)
        {
            int width = 0;
            if ((Settings["txtColWidth" + colName] != null) && (!string.IsNullOrEmpty(Settings["txtColWidth" + colName].ToString())))
                int.TryParse(Settings["txtColWidth" + colName].ToString(), out width);
            return width;
        }

        /// <summary>
        /// Adds a searchable, groupable, text-only column to the given level and returns it. A
        /// width of 0 falls back to the column's width setting; a width that is still 0 is left
        /// unset.
        /// </summary>
        private GridColumn addColumnsToGrid(string colName, GridLevel level, int width)
        {
            string cName = colName.Replace(" ", "___");
            GridColumn gtemp = new GridColumn { DataField = cName, HeadingText = getColumnName(colName), TextWrap = true };

            if (width == 0)
                width = getColumnWidth(colName);

            if (width > 0)
                gtemp.Width = width;
            gtemp.AllowGrouping = InheritBool.True;
            gtemp.IsSearchable = true;
            gtemp.AllowHtmlContent = InheritBool.False;
            level.Columns.Add(gtemp);

            return gtemp;
        }

        /// <summary>
        /// Rebuilds the grid's columns on the first request. It also stores the ordered list of
        /// visible column keys in session under _sess_Grid_Columns. The special columns added here
        /// are listed by their Const markers, not by their names.
        /// </summary>
        private void bindColumns()
        {
            // Only the first level is kept and its columns are cleared, so repeated calls do not
            // pile up columns.
            GridLevel level = _grdMD.Levels[0];
            _grdMD.Levels.Clear();
            _grdMD.Levels.Add(level);

            level.Columns.Clear();

            ArrayList sessVar = new ArrayList();

            // The hidden "id" column comes first.
            GridColumn gc = addColumnsToGrid("id", level, 0);
            gc.Visible = false;

            // Each optional action column has a fixed width (22, 34, 58, 36). The detail,
            // profile-link and vCard columns have no data field, so they show no value from the
            // row.
            if (Utils.IsEditEnabled(Settings))
            {
                // The edit column's data field is the localized "Edit" text with spaces turned
                // into "___", because addColumnsToGrid derives it from the name it is given.
                GridColumn gedit = addColumnsToGrid(Localization.GetString("Edit.Text", LocalResourceFile), level, 22);
                gedit.AllowSorting = InheritBool.True;

                sessVar.Add(Const._col_Edit);
            }

            // These columns are added when the setting exists and is anything other than "0".
            if (Settings["detailview"] != null && Settings["detailview"].ToString() != "0")
            {
                GridColumn gdet = addColumnsToGrid(Localization.GetString("Detail.Text", LocalResourceFile), level, 34);
                gdet.DataField = "";
                gdet.AllowSorting = InheritBool.True;
                sessVar.Add(Const._col_Detail);
            }

            if (Settings["DNNFusionLinks"] != null && Settings["DNNFusionLinks"].ToString() != "0")
            {
                GridColumn ggoto = addColumnsToGrid(Localization.GetString("MyProfile.Text", LocalResourceFile), level, 58);
                ggoto.DataField = "";
                ggoto.AllowSorting = InheritBool.True;
                sessVar.Add(Const._col_FusionLink);
            }

            if (Settings["AllowExportVcard"] != null && Settings["AllowExportVcard"].ToString() != "0")
            {
                GridColumn gcard = addColumnsToGrid(Localization.GetString("vCard.Text", LocalResourceFile), level, 36);
                gcard.DataField = "";
                gcard.AllowHtmlContent = InheritBool.False;
                gcard.AllowSorting = InheritBool.True;
                sessVar.Add(Const._col_VCard);
            }

            // Same "txt" key selection and sort as in buildDataSource, without the check that the
            // data table has the column.
            ArrayList settingsList = new ArrayList();

            IDictionaryEnumerator enm = Settings.GetEnumerator();
            while (enm.MoveNext())
            {
                if (enm.Key.ToString().Substring(0, 3) != "txt")
                    continue;

                string key = enm.Key.ToString().Substring(3);
                if (!checkVisibility(key, false))
                    continue;
                SettingsObject setObj = new SettingsObject(enm.Key.ToString(), enm.Value.ToString());
                settingsList.Add(setObj);
            }
            if (settingsList.Count > 0)
            {
                SettingsComparer settingsComparer = new SettingsComparer();
                settingsList.Sort(settingsComparer);
            }

            // Grid columns and the session list are added in the same sorted order, after the
            // action columns.
            for (int i = 0; i < settingsList.Count; i++)
            {
                string key = ((SettingsObject)settingsList[i]).Key.Substring(3);
                addColumnsToGrid(key, level, 0);
                sessVar.Add(key);
            }


            Session[Const._sess_Grid_Columns] = sessVar;
        }

        /// <summary>
        /// Sets up the search form and export links. It relies on the dropdowns already being
        /// filled by buildOperator and buildProfiles.
        /// </summary>
        private void setUI()
        {


            // The HTML export template defaults to "default.hlt" and is looked up in this
            // control's templates folder; if the file is missing, both HTML export links are
            // hidden.
            string template = Utils.GetSettings("UDMGVHtmlTemplate", "default.hlt", Settings).ToString();
            if (!File.Exists(Server.MapPath(ResolveUrl("templates/") + template)))
            {
                _hypExportHtml.Visible = false;
                _hypExportHtmlUserData.Visible = false;
            }
            else
            {
                // The second link also passes the tab module and module IDs.
                _hypExportHtml.NavigateUrl = ResolveUrl("~/DesktopModules/" + ModuleConfiguration.DesktopModule.FolderName + "/HtmlExport.aspx?template=" + template + "&portalid=" + PortalId);
                _hypExportHtmlUserData.NavigateUrl = ResolveUrl("~/DesktopModules/" + ModuleConfiguration.DesktopModule.FolderName + "/HtmlExport.aspx?template=" + template + "&portalid=" + PortalId + "&tabmoduleid=" + TabModuleId + "&moduleid=" + ModuleId);
            }

            cmdCalendar1.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtSearch1);
            cmdCalendar2.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtSearch2);
            cmdCalendar3.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(txtSearch3);

            // Called once per search row to set up its calendar link, operator list and text box.
            Utils.BindCalendar(ddSearch1, ddOperator1, txtSearch1, cmdCalendar1, LocalResourceFile);
            Utils.BindCalendar(ddSearch2, ddOperator2, txtSearch2, cmdCalendar2, LocalResourceFile);
            Utils.BindCalendar(ddSearch3, ddOperator3, txtSearch3, cmdCalendar3, LocalResourceFile);

            cmdCalendar1.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";
            cmdCalendar2.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";
            cmdCalendar3.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";

            // A search row with no field choices is hidden.
            if (ddSearch1.Items.Count < 1)
                tr1.Visible = false;

            if (ddSearch2.Items.Count < 1)
                tr2.Visible = false;

            if (ddSearch3.Items.Count < 1)
                tr3.Visible = false;

            // The second and third rows start on the second and third field, so the three rows do
            // not all open on the same field.
            if (ddSearch2.Items.Count > 1)
                ddSearch2.SelectedIndex = 1;

            if (ddSearch3.Items.Count > 2)
                ddSearch3.SelectedIndex = 2;

            // Each value dropdown is filled for the field currently selected in its row.
            Utils.BindPropValues(ddPropValue1, ddSearch1.SelectedValue, Settings);
            Utils.BindPropValues(ddPropValue2, ddSearch2.SelectedValue, Settings);
            Utils.BindPropValues(ddPropValue3, ddSearch3.SelectedValue, Settings);

            // The search cell's visibility is worked out before setSearchVisibilitiy, so rows it
            // turns off do not change the cell's visibility here.
            tdSearch.Visible = tr1.Visible || tr2.Visible || tr3.Visible;
            setSearchVisibilitiy();

            // "DNNDisplayReset" must be "True" or "False" (any case) for Boolean.Parse.
            if (Settings["DNNDisplayReset"] != null)
            {
                _hypReset.Visible = Boolean.Parse(Settings["DNNDisplayReset"].ToString());
            }
        }

        /// <summary>
        /// Puts the saved criteria back into the form and the grid from the "UDM_Parameters" list.
        /// Slots 0-2 hold the field names, 3-5 the operators, 6-8 the values, 9 the page index and
        /// 10 the sort. A name or operator with no matching dropdown item leaves that dropdown as
        /// it was.
        /// </summary>
        private void setUIBySession()
        {
            if ((Session["UDM_Parameters"] != null))
            {
                ArrayList sessionParams = Session["UDM_Parameters"] as ArrayList;
                ListItem listItem;
                // checkField maps the stored field names UserName and DisplayName to the dropdown
                // values "User Name" and "Display Name".
                if (sessionParams[0] != null)
                {
                    listItem = ddSearch1.Items.FindByValue(checkField(sessionParams[0].ToString()));
                    if (listItem != null)
                    {
                        ddSearch1.SelectedIndex = -1;
                        listItem.Selected = true;
                    }
                }
                if (sessionParams[1] != null)
                {
                    listItem = ddSearch2.Items.FindByValue(checkField(sessionParams[1].ToString()));
                    if (listItem != null)
                    {
                        ddSearch2.SelectedIndex = -1;
                        listItem.Selected = true;
                    }
                }
                if (sessionParams[2] != null)
                {
                    listItem = ddSearch3.Items.FindByValue(checkField(sessionParams[2].ToString()));
                    if (listItem != null)
                    {
                        ddSearch3.SelectedIndex = -1;
                        listItem.Selected = true;
                    }
                }
                // Stored operators are mapped to dropdown values before lookup, and the mapped
                // value is written back into the session list.
                if (sessionParams[3] != null)
                {
                    sessionParams[3] = changeOperator(sessionParams[3].ToString());
                    listItem = ddOperator1.Items.FindByValue(sessionParams[3].ToString());
                    if (listItem != null)
                    {
                        ddOperator1.SelectedIndex = -1;
                        listItem.Selected = true;
                    }
                }
                if (sessionParams[4] != null)
                {
                    sessionParams[4] = changeOperator(sessionParams[4].ToString());
                    listItem = ddOperator2.Items.FindByValue(sessionParams[4].ToString());
                    if (listItem != null)
                    {
                        ddOperator2.SelectedIndex = -1;
                        listItem.Selected = true;
                    }
                }
                if (sessionParams[5] != null)
                {
                    sessionParams[5] = changeOperator(sessionParams[5].ToString());
                    listItem = ddOperator3.Items.FindByValue(sessionParams[5].ToString());
                    if (listItem != null)
                    {
                        ddOperator3.SelectedIndex = -1;
                        listItem.Selected = true;
                    }
                }
                if (sessionParams[6] != null)
                    txtSearch1.Text = sessionParams[6].ToString();
                if (sessionParams[7] != null)
                    txtSearch2.Text = sessionParams[7].ToString();
                if (sessionParams[8] != null)
                    txtSearch3.Text = sessionParams[8].ToString();

                // Page index and sort are restored even when they are empty; Convert.ToInt32 gives
                // 0 for null.
                _grdMD.CurrentPageIndex = Convert.ToInt32(sessionParams[9]);
                _grdMD.Sort = sessionParams[10].ToString();
            }
        }

        /// <summary>
        /// Parses the stored criteria string the same way buildSearchRequest does and saves the
        /// result, with the grid's page index and sort, as the 11-slot list that setUIBySession
        /// reads.
        /// </summary>
        private void setSessionByUI()
        {
            // Unlike buildSearchRequest, unset criteria start as empty strings, so restoring an
            // empty operator maps it to "contains".
            ArrayList sessionParams = new ArrayList();
            string param = "";
            if (Session[Const._sess_Grid_Params] != null)
                param = Session[Const._sess_Grid_Params].ToString();

            string search1name = string.Empty;
            string search2name = string.Empty;
            string search3name = string.Empty;
            string search1value = string.Empty;
            string search2value = string.Empty;
            string search3value = string.Empty;
            string search1operator = string.Empty;
            string search2operator = string.Empty;
            string search3operator = string.Empty;
            int search1profile = 0;
            int search2profile = 0;
            int search3profile = 0;


            string[] args = param.Split('|');
            for (int i = 0; i < args.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        Utils.SetSearchVariables(args[i], ref search1name, ref search1value, ref search1operator, ref search1profile, System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                        break;
                    case 1:
                        Utils.SetSearchVariables(args[i], ref search2name, ref search2value, ref search2operator, ref search2profile, System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                        break;
                    case 2:
                        Utils.SetSearchVariables(args[i], ref search3name, ref search3value, ref search3operator, ref search3profile, System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
                        break;
                }
            }
            // The order of these Add calls sets the slot layout: names, then operators, then
            // values, then page index and sort.
            sessionParams.Add(search1name);
            sessionParams.Add(search2name);
            sessionParams.Add(search3name);
            sessionParams.Add(search1operator);
            sessionParams.Add(search2operator);
            sessionParams.Add(search3operator);
            sessionParams.Add(search1value);
            sessionParams.Add(search2value);
            sessionParams.Add(search3value);
            sessionParams.Add(_grdMD.CurrentPageIndex);
            sessionParams.Add(_grdMD.Sort);

            Session["UDM_Parameters"] = sessionParams;
        }

        /// <summary>
        /// "like" and empty become "contains"; every other operator becomes "is equal".
        /// </summary>
        private static string changeOperator(string oper)
        {
            return ((oper == "like") || (oper == string.Empty)) ? "contains" : "is equal";
        }

        /// <summary>
        /// Maps "UserName" to "User Name" and "DisplayName" to "Display Name"; any other text is
        /// returned unchanged.
        /// </summary>
        private static string checkField(string text)
        {
            return text.Equals("UserName") ? "User Name" : text.Equals("DisplayName") ? "Display Name" : text;
        }

        /// <summary>
        /// True only when the search-on-load setting is exactly "1".
        /// </summary>
        private bool checkAllowSearchOnLoad()
        {
            return Utils.GetSettings(Const._sett_Grid_SearchOnLoad, Settings) == "1";
        }

        /// <summary>
        /// True when saved UI state exists and the referring URL contains the detail tab name with
        /// spaces removed; for example, "User Details" is matched as "UserDetails". A request with
        /// no referrer gives false.
        /// </summary>
        private bool checkRequest()
        {
            return (Session["UDM_Parameters"] != null) && (Request.UrlReferrer != null) && Request.UrlReferrer.ToString().Contains(_tabName.Replace(" ", ""));
        }

        /// <summary>
        /// Applies page size, width and height from settings. Width defaults to 700 and height to
        /// 300 when missing or unparsable. A bad page size jumps to the outer catch, so only the
        /// width is set in that case.
        /// </summary>
        private void loadSettings()
        {
            try
            {
                _grdMD.PageSize = int.Parse(Utils.GetSettings(Const._sett_Grid_PageSize, Settings));

                try
                {
                    // A width setting such as "100%" or "800px" is parsed by Unit; a value Unit
                    // cannot parse falls back to 700.
                    _grdMD.Width = Settings["width"] != null ? new Unit((string)Settings["width"]) : new Unit(700);
                }
                catch
                {
                    _grdMD.Width = new Unit(700);
                }

                try
                {
                    if (Settings["height"] != null)
                    {
                        _grdMD.Height = new Unit((string)Settings["height"]);
                    }
                    else
                    {
                        _grdMD.Height = new Unit(300);
                    }

                }
                catch
                {
                    _grdMD.Height = new Unit(300);
                }
                // When no "operator" setting exists, the tab-module setting "role_Registered
                // Users" is written as "True".
                if (!(Settings["operator"] != null))
                {
                    ModuleController objModules = new ModuleController();
                    objModules.UpdateTabModuleSetting(TabModuleId, "role_Registered Users", Boolean.TrueString);
                }
            }
            catch
            {
                _grdMD.Width = new Unit(700);
            }
        }

        /// <summary>
        /// Registers three client templates by ID. The slider template shows "page N of M", with
        /// the parts between ## worked out in the browser: PageIndex is zero-based, so +1 gives the
        /// shown page number.
        /// </summary>
        private void addClientTemplate()
        {
            ClientTemplate loaderTemplate = new ClientTemplate { ID = "LoadingFeedbackTemplate", Text = Localization.GetString("Loading.Text", LocalResourceFile) };
            _grdMD.ClientTemplates.Add(loaderTemplate);

            ClientTemplate sliderTemplate = new ClientTemplate
            {
                ID = "SliderTemplate",
                Text = "<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\"><tr><td class=\"SliderPopup\" align=\"center\">" +
                Localization.GetString("Page.Text", LocalResourceFile) +
                " <b>## DataItem.PageIndex + 1 ##</b> " +
                Localization.GetString("Of.Text", LocalResourceFile) +
                " <b>## grid.PageCount ##</b></td></tr></table>"
            };
            _grdMD.ClientTemplates.Add(sliderTemplate);

            // The pager template holds a single space.
            ClientTemplate PagerTemplate = new ClientTemplate { ID = "PagerTemplate", Text = " " };
            _grdMD.ClientTemplates.Add(PagerTemplate);
        }

        /// <summary>
        /// Swaps the "ZalneLix.UDM.GridView" folder segment of ControlPath for "ZalneLix_MyPix"; a
        /// path without that segment is returned unchanged.
        /// </summary>
        public string ScriptPath() { return ControlPath.Replace("ZalneLix.UDM.GridView", "ZalneLix_MyPix"); }


        /// <summary>
        /// Changing a row's search field rebinds that row's calendar setup and value list for the
        /// new field.
        /// </summary>
        protected void ddSearch1_SelectedIndexChanged(Object sender, EventArgs e)
        {
            Utils.BindCalendar(ddSearch1, ddOperator1, txtSearch1, cmdCalendar1, LocalResourceFile);
            Utils.BindPropValues(ddPropValue1, ddSearch1.SelectedValue, Settings);
        }

        protected void ddSearch2_SelectedIndexChanged(Object sender, EventArgs e)
        {
            Utils.BindCalendar(ddSearch2, ddOperator2, txtSearch2, cmdCalendar2, LocalResourceFile);
            Utils.BindPropValues(ddPropValue2, ddSearch2.SelectedValue, Settings);
        }

        protected void ddSearch3_SelectedIndexChanged(Object sender, EventArgs e)
        {
            Utils.BindCalendar(ddSearch3, ddOperator3, txtSearch3, cmdCalendar3, LocalResourceFile);
            Utils.BindPropValues(ddPropValue3, ddSearch3.SelectedValue, Settings);
        }

        /// <summary>
        /// Choosing a value copies it into the row's text box; the "Select value..." entry leaves
        /// the text unchanged.
        /// </summary>
        protected void ddPropValue1_OnSelectedIndexChanged(Object sender, EventArgs e)
        {
            if (ddPropValue1.SelectedValue != "Select value...")
                txtSearch1.Text = ddPropValue1.SelectedValue;
        }

        protected void ddPropValue2_OnSelectedIndexChanged(Object sender, EventArgs e)
        {
            if (ddPropValue2.SelectedValue != "Select value...")
                txtSearch2.Text = ddPropValue2.SelectedValue;
        }

        protected void ddPropValue3_OnSelectedIndexChanged(Object sender, EventArgs e)
        {
            if (ddPropValue3.SelectedValue != "Select value...")
                txtSearch3.Text = ddPropValue3.SelectedValue;
        }

        /// <summary>
        /// A "SearchActiveN" setting of "False" hides row N; a missing setting leaves the row as
        /// setUI left it.
        /// </summary>
        private void setSearchVisibilitiy()
        {
            if (Settings["SearchActive1"] != null && !Boolean.Parse(Settings["SearchActive1"].ToString()))
            {
                tr1.Visible = false;
            }

            if (Settings["SearchActive2"] != null && !Boolean.Parse(Settings["SearchActive2"].ToString()))
            {
                tr2.Visible = false;
            }

            if (Settings["SearchActive3"] != null && !Boolean.Parse(Settings["SearchActive3"].ToString()))
            {
                tr3.Visible = false;
            }
        }

        /// <summary>
        /// Fills the three field dropdowns; the number passed tells Utils.BuildProfileNames which
        /// search row it is filling.
        /// </summary>
        private void buildProfiles()
        {
            Utils.BuildProfileNames(ddSearch1, 1, PortalId, Settings, HttpContext.Current);
            Utils.BuildProfileNames(ddSearch2, 2, PortalId, Settings, HttpContext.Current);
            Utils.BuildProfileNames(ddSearch3, 3, PortalId, Settings, HttpContext.Current);
        }

        /// <summary>
        /// Fills the three operator dropdowns for the "Grid" view, one row number each.
        /// </summary>
        private void buildOperator()
        {
            Utils.BuildOperators(ddOperator1, "Grid", Settings, 1);
            Utils.BuildOperators(ddOperator2, "Grid", Settings, 2);
            Utils.BuildOperators(ddOperator3, "Grid", Settings, 3);
        }


        #region IActionable Members
        /// <summary>
        /// Offers a settings action and a licence action to editors. When the domain is not
        /// registered and the evaluation has expired, only the licence action is left.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection actions = new ModuleActionCollection
                                { { GetNextActionID(), Localization.GetString("SettingsAction.Text", LocalResourceFile), ModuleActionType.Edit, "", "", this.EditUrl("ModuleOptions"), false, SecurityAccessLevel.Edit, true, false }, 
                                   {GetNextActionID(),Localization.GetString("UILicence.Text", LocalResourceFile),"Licence",null, null,this.EditUrl("UILicence"),false,SecurityAccessLevel.Edit,true,false
                                }};
                string url = Request.Url.AbsoluteUri;
                string aliasUrl = Utils.ReturnAliasFromUrl(url, Request.Url.Scheme, true);
                if (!LicenseTools.IsDomainRegistered(aliasUrl))
                {
                    if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                    {
                        actions.Clear();
                        actions = new ModuleActionCollection
                                   {{GetNextActionID(),Localization.GetString("UILicence.Text", LocalResourceFile),"Licence",null, null,this.EditUrl("UILicence"),false,SecurityAccessLevel.Edit,true,false}};
                    }
                }
                return actions;
            }
        }
        #endregion

        /// <summary>
        /// Finds the non-public, explicitly implemented RegisterUpdatePanel method of ScriptManager
        /// by reflection and calls it for the unloading UpdatePanel on this page's ScriptManager.
        /// </summary>
        protected void UpdatePanel_Unload(object sender, EventArgs e)
        {
            // First() throws when no method with this name is found.
            MethodInfo methodInfo = typeof(ScriptManager).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).Where(i => i.Name.Equals("System.Web.UI.IScriptManagerInternal.RegisterUpdatePanel")).First();
            methodInfo.Invoke(ScriptManager.GetCurrent(Page), new object[] { sender as UpdatePanel });
        }
    }
}
