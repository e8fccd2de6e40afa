/*
 * Renders a DotNetNuke user directory search form with up to three criteria rows, each holding a
 * field dropdown, an operator dropdown, a value textbox, a value list and a calendar link.
 * Searches run in client script through the UDM_DirService.asmx web service, which Page_Load
 * registers with the ScriptManager. On the first request the dropdowns are filled, setUI decides
 * which rows show, and a license check can replace the form with an expiry message. Postbacks from
 * the field and value dropdowns rebind the calendar, value list or textbox of their own row.
 */
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;
using System;
using System.Data;
using System.Web.UI.WebControls;
using System.Web;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.IO;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.UserControls;
using DotNetNuke.UI.Utilities;
using Telerik.Web.UI;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common.Utilities;
using ZalneLix.UserMediaComponents.Utilities;
using ZalneLix.UserDirectoryManager.Utilities;
using ZalneLix.UserDirectoryManager.Utilities.Licensing;
// ZalneLix.UserMediaComponents.Utilities has a Utils too; bare "Utils" here is the directory's.
using Utils = ZalneLix.UserDirectoryManager.Utilities.Utils;

namespace ZalneLix.UserDirectoryManager
{
    public class UDM_DirectoryView : BasePage, IActionable
    {
        protected PlaceHolder _phRadWindow;
        protected TextBox _txtSearch1;
        protected TextBox _txtSearch2;
        protected TextBox _txtSearch3;
        protected PlaceHolder _placeholder1;
        protected DropDownList _ddOperator1;
        protected DropDownList _ddOperator2;
        protected DropDownList _ddOperator3;
        protected DropDownList _ddSearch1;
        protected DropDownList _ddSearch2;
        protected DropDownList _ddSearch3;
        protected HtmlTable _mainTable;
        protected HtmlTableRow _tr1;
        protected HtmlTableRow _tr2;
        protected HtmlTableRow _tr3;
        protected HtmlTableCell _tdSearch;
        protected HyperLink _cmdCalendar1;
        protected HyperLink _cmdCalendar2;
        protected HyperLink _cmdCalendar3;
        protected DropDownList _ddPropValue1;
        protected DropDownList _ddPropValue2;
        protected DropDownList _ddPropValue3;
        protected HyperLink _hyperLink1;
        protected HyperLink _hypSearch;
        /// <summary>
        /// Set on every load from the localized "Search.Text" resource, so it never keeps the empty
        /// initial value past Page_Load.
        /// </summary>
        protected string _search = "";
        protected Label _lblResult;
        protected CheckBoxList _chkRoles;
        protected Literal _litStyle;

        protected string GetFullControlPath()
        {
            // Strips the control's file name from its app-relative path, maps the rest to a
            // physical folder and converts it back with Utils.GetVirtualPath; for example
            // "~/DesktopModules/X/UDM_DirectoryView.ascx" with ID "UDM_DirectoryView" becomes the
            // folder "~/DesktopModules/X/". If ID differs from the file name, nothing is stripped.
            return Utils.GetVirtualPath(Server.MapPath(AppRelativeVirtualPath.Replace(ID + ".ascx", "")));
        }

        #region Inherited methods

        // Handles the Init event of the Page control.
        protected override void OnInit(EventArgs e)
        {
            // Each search box gets the same key handler, with ClientID passed as a quoted string
            // and the tab module, portal and user ids as bare numbers. These values are read in
            // OnInit, before base.OnInit runs.
            _txtSearch1.Attributes.Add("onkeydown", "javascript:searchOnEnter(event, '" + ClientID + "', " + TabModuleId + ", " + PortalId + ", " +  UserId + ");");
            _txtSearch2.Attributes.Add("onkeydown", "javascript:searchOnEnter(event, '" + ClientID + "', " + TabModuleId + ", " + PortalId + ", " + UserId + ");");
            _txtSearch3.Attributes.Add("onkeydown", "javascript:searchOnEnter(event, '" + ClientID + "', " + TabModuleId + ", " + PortalId + ", " + UserId + ");");

            // Page_Load must be attached to Load here, before the Load event fires; otherwise no
            // handler runs on load.
            InitializeComponent();
            base.OnInit(e);
        }
        #endregion
        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// The Page_Load server event handler on this page.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // The service reference is added only when AJAX is installed and a current
            // ScriptManager exists; otherwise client calls to the service have no generated proxy.
            if (AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
                ScriptManager sManager = ScriptManager.GetCurrent(Page);

                ServiceReference serviceReference = new ServiceReference();
                serviceReference.Path = ControlPath + "UDM_DirService.asmx";
                if (sManager != null)
                {
                    sManager.Services.Add(serviceReference);
                }
            }

            // Registered on every request, postbacks included; the "lightbox" key keeps the script
            // from being emitted twice on one page.
            Page.RegisterStartupScript("lightbox", "<script language='JavaScript'>SetLigntBox();</script>");

            _search = Localization.GetString("Search.Text", LocalResourceFile);
            _detailViewTabName = Localization.GetString("TabDetailName.Text", LocalResourceFile);

            // The template named in module settings is loaded before the dropdowns are built and
            // setUI runs.
            loadTemplateFromDisk();

            //get settings for video apply this 
            if (!string.IsNullOrEmpty(Utils.GetPropertyNameByDataType(PortalId, "MyVideo")) ||
               !string.IsNullOrEmpty(Utils.GetPropertyNameByDataType(PortalId, "MyAudio")))
            {
                // Built on every request, not only the first, because a control added at run time
                // must be added again on each postback to exist. Its size comes from the portal's
                // video configuration, and it is created only when a profile property of type
                // MyVideo or MyAudio exists.
                var videoConfig = VideoConfig.LoadConfig(PortalId);

                var radWindow = new RadWindowManager { ID = "VidWindow" };
                radWindow.VisibleOnPageLoad = true;
                radWindow.Width = videoConfig.WindowWidth;
                radWindow.Height = videoConfig.WindowHeight;
                radWindow.VisibleStatusbar = false;
                radWindow.DestroyOnClose = true;
                radWindow.ShowContentDuringLoad = true;
                radWindow.Skin = "Vista";
                radWindow.Behaviors = WindowBehaviors.Resize | WindowBehaviors.Close | WindowBehaviors.Maximize | WindowBehaviors.Move;

                _phRadWindow.Controls.Add(radWindow);
            }
            // The dropdowns are filled only on the first request; on postbacks they keep their
            // items and selections through view state.
            if (!IsPostBack)
            {
                buildOperator();
                // The number 1, 2 or 3 tells the builder which criteria row it fills.
                Utils.BuildProfileNames(_ddSearch1, 1, PortalId, Settings, HttpContext.Current);
                Utils.BuildProfileNames(_ddSearch2, 2, PortalId, Settings, HttpContext.Current);
                Utils.BuildProfileNames(_ddSearch3, 3, PortalId, Settings, HttpContext.Current);

                // setUI must follow the three BuildProfileNames calls because it hides rows and
                // picks default fields from the item counts.
                setUI();

                //check for license
                string rootUrl = Request.Url.AbsoluteUri;
                var alias = UserDirectoryManager.Utilities.Utils.ReturnAliasFromUrl(rootUrl, Request.Url.Scheme, true);
                // The evaluation check runs only when the alias is not registered, and the whole
                // check runs only on the first request. When the evaluation has expired, the form
                // table is hidden and the message is shown in its place.
                if (!LicenseTools.IsDomainRegistered(alias))
                {
                    if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                    {
                        string htmlLit =
                            "<table border=\"1\" bordercolor=\"#FFCC00\" style=\"background-color:#FFFFCC\" width=\"100%\" cellpadding=\"3\" cellspacing=\"3\">" +
                        "	<tr>" +
                        "		<td align=\"center\"><h1>ZalneLix.UDM license is expired. Please purchase license on <a href=\"{0}\" target=\"_blank\">www.zalnelix.com</a></h1></td>" +
                        "	</tr>" +
                        "</table>";
                        // The {0} placeholder inside the anchor's href is filled with the purchase
                        // link.
                        _litStyle.Text = string.Format(htmlLit, "http://www.zalnelix.com");
                        _mainTable.Visible = false;
                    }
                }
            }
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            base.OnPreRender(e);

            // Both script files are loaded from the GridView module's tools folder, not from this
            // control's folder.
            Page.ClientScript.RegisterClientScriptInclude("slimbox", ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/tools/") + "slimbox/js/slimbox2.js");
            Page.ClientScript.RegisterClientScriptInclude("highslide", ResolveUrl("~/DesktopModules/ZalneLix.UDM.GridView/tools/") + "highslide/highslide-full.packed.js");
        }
        /// <summary>
        /// Gets the module actions.
        /// </summary>
        /// <value>The module actions.</value>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                // Holds a single settings action that opens the "ModuleOptions" edit control and
                // is offered only to users with Edit access.
                var actions = new ModuleActionCollection
                               {
                                   {
                                       GetNextActionID(), Localization.GetString("SettingsAction.Text", LocalResourceFile), "Edit", "", "",
                                       EditUrl("ModuleOptions"), false, SecurityAccessLevel.Edit,
                                       true, false
                                   }
                               };
                return actions;
            }
        }

        /// <summary>
        /// Ddls the search1_ selected index changed.
        /// </summary>
        protected void ddSearch1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The three field handlers match row for row: each rebinds its own row's calendar link
            // and its value list for the newly chosen field.
            Utils.BindCalendar(_ddSearch1, _ddOperator1, _txtSearch1, _cmdCalendar1, LocalResourceFile);
            Utils.BindPropValues(_ddPropValue1, _ddSearch1.SelectedValue, Settings);
        }
        /// <summary>
        /// Ddls the search2_ selected index changed.
        /// </summary>
        protected void ddSearch2_SelectedIndexChanged(object sender, EventArgs e)
        {
            Utils.BindCalendar(_ddSearch2, _ddOperator2, _txtSearch2, _cmdCalendar2, LocalResourceFile);
            Utils.BindPropValues(_ddPropValue2, _ddSearch2.SelectedValue, Settings);
        }
        /// <summary>
        /// Ddls the search3_ selected index changed.
        /// </summary>
        protected void ddSearch3_SelectedIndexChanged(object sender, EventArgs e)
        {
            Utils.BindCalendar(_ddSearch3, _ddOperator3, _txtSearch3, _cmdCalendar3, LocalResourceFile);
            Utils.BindPropValues(_ddPropValue3, _ddSearch3.SelectedValue, Settings);
        }

        /// <summary>
        /// Ddls the prop value1_ on selected index changed.
        /// </summary>
        protected void ddPropValue1_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // A real selection is copied into the search box. The placeholder item is matched by
            // its literal text, so choosing it leaves the box unchanged.
            if (_ddPropValue1.SelectedValue != "Select value...")
                _txtSearch1.Text = _ddPropValue1.SelectedValue;
        }

        /// <summary>
        /// Ddls the prop value2_ on selected index changed.
        /// </summary>
        protected void ddPropValue2_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ddPropValue2.SelectedValue != "Select value...")
                _txtSearch2.Text = _ddPropValue2.SelectedValue;
        }
        /// <summary>
        /// Ddls the prop value3_ on selected index changed.
        /// </summary>
        protected void ddPropValue3_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ddPropValue3.SelectedValue != "Select value...")
                _txtSearch3.Text = _ddPropValue3.SelectedValue;
        }

        private void setSearchVisibilitiy()
        {
            // A row is hidden only when its setting exists and parses to false. A missing setting
            // leaves the row visible, and text that is not "True" or "False" makes bool.Parse
            // throw.
            if (Settings["SearchActive1"] != null && !bool.Parse(Settings["SearchActive1"].ToString()))
            {
                _tr1.Visible = false;
            }
            if (Settings["SearchActive2"] != null && !bool.Parse(Settings["SearchActive2"].ToString()))
            {
                _tr2.Visible = false;
            }
            if (Settings["SearchActive3"] != null && !bool.Parse(Settings["SearchActive3"].ToString()))
            {
                _tr3.Visible = false;
            }
        }
        /// <summary>
        /// Builds the operator.
        /// </summary>
        private void buildOperator()
        {
            // Each row gets operators for the "Dir" context, built from the settings for that
            // row's index.
            Utils.BuildOperators(_ddOperator1, "Dir", Settings, 1);
            Utils.BuildOperators(_ddOperator2, "Dir", Settings, 2);
            Utils.BuildOperators(_ddOperator3, "Dir", Settings, 3);
        }

        /// <summary>
        /// Checks the allow search on load.
        /// </summary>
        /// <returns></returns>
        private bool checkAllowSearchOnLoad()
        {
            // True only when the setting is exactly "1"; any other value, including none, means
            // false.
            return Utils.GetSettings(Const._sett_Grid_SearchOnLoad, Settings) == "1";
        }
        /// <summary>
        /// Scripts the path.
        /// </summary>
        /// <returns></returns>
        public string ScriptPath()
        {
            // Points at the sibling GridView folder, e.g. ".../ZalneLix.UDM.DirectoryView/"
            // becomes ".../ZalneLix.UDM.GridView/", where the shared scripts live.
            return ControlPath.Replace("ZalneLix.UDM.DirectoryView", "ZalneLix.UDM.GridView");
        }
        /// <summary>
        /// Sets the UI.
        /// </summary>
        private void setUI()
        {
            // When admin search is on, all three rows are hidden, and the search cell shows only
            // when search-on-load is off.
            if (Utils.GetSettings(Const._sett_Allow_AdminSearch, Settings) == "1")
            {
                _tr1.Visible = false;
                _tr2.Visible = false;
                _tr3.Visible = false;
                if (Utils.GetSettings(Const._sett_Grid_SearchOnLoad, Settings) == "1") _tdSearch.Visible = false;
                else _tdSearch.Visible = true;
            }
            // The per-row settings and then empty dropdowns can hide more rows, but none of these
            // steps makes a hidden row visible again.
            setSearchVisibilitiy();
            if (_ddSearch1.Items.Count < 1) _tr1.Visible = false;
            if (_ddSearch2.Items.Count < 1) _tr2.Visible = false;
            if (_ddSearch3.Items.Count < 1) _tr3.Visible = false;
            // Rows 2 and 3 start on different fields. With three or more fields, row 1 gets index
            // 0, row 2 index 1 and row 3 index 2. With two fields, row 3 stays on index 0.
            if (_ddSearch2.Items.Count > 1) _ddSearch2.SelectedIndex = 1;
            if (_ddSearch3.Items.Count > 2) _ddSearch3.SelectedIndex = 2;
            // This runs after the admin branch, so it hides the search cell when no rows remain,
            // even if that branch made the cell visible.
            if (!_tr1.Visible && !_tr2.Visible && !_tr3.Visible) _tdSearch.Visible = false;

            _cmdCalendar1.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txtSearch1);
            _cmdCalendar2.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txtSearch2);
            _cmdCalendar3.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txtSearch3);

            _cmdCalendar1.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";
            _cmdCalendar2.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";
            _cmdCalendar3.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";

            // Value lists are bound after the default selections, so rows 2 and 3 list values for
            // their preselected fields.
            Utils.BindPropValues(_ddPropValue1, _ddSearch1.SelectedValue, Settings);
            Utils.BindPropValues(_ddPropValue2, _ddSearch2.SelectedValue, Settings);
            Utils.BindPropValues(_ddPropValue3, _ddSearch3.SelectedValue, Settings);

            // The search link passes an empty first argument plus the same ids the key handler
            // uses.
            string script = "runCallBack('', '" + ClientID + "', " + TabModuleId + ", " + PortalId + ", " + UserId + ");";
            _hypSearch.Attributes.Add("onclick", script);

            //load data if option is turn on, "Search On Load"
            if (Utils.GetSettings(Const._sett_Grid_SearchOnLoad, Settings) == "1")
            {
                // Search-on-load calls the service class directly on the server with an empty
                // search string. Element 1 of the returned array is written into the result label
                // as its text.
                ZalneLix.UDM.DirectoryView.UDM_DirService dirService = new ZalneLix.UDM.DirectoryView.UDM_DirService();
                _lblResult.Text = dirService.GetData("", TabModuleId, PortalId, UserId, ClientID)[1];
            }
        }

        #region Private methos.

        /// <summary>
        /// Loads the template from disk.
        /// </summary>
        private void loadTemplateFromDisk()
        {
            // A template loads only when the setting exists and is non-empty; otherwise the
            // default markup stays.
            if (Settings["UDMTemplate"] != null)
                if (!string.IsNullOrEmpty(Settings["UDMTemplate"].ToString()))
                    LoadMyTemplate(Settings["UDMTemplate"].ToString());
        }
        /// <summary>
        /// Updates the panel_ unload.
        /// </summary>
        protected void UpdatePanel_Unload(object sender, EventArgs e)
        {
            // Finds ScriptManager's non-public explicit RegisterUpdatePanel method by its full
            // interface name and invokes it on the page's current ScriptManager for the unloading
            // panel. First() throws if the loaded System.Web.Extensions has no method by that
            // name, and a sender that is not an UpdatePanel is passed as null.
            MethodInfo methodInfo = typeof(ScriptManager).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).
                Where(i => i.Name.Equals("System.Web.UI.IScriptManagerInternal.RegisterUpdatePanel")).First();
            methodInfo.Invoke(ScriptManager.GetCurrent(Page), new object[] { sender as UpdatePanel });
        }

        #endregion
    }
}
