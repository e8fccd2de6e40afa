/*
 * Renders a three-row user search form for a DotNetNuke portal module and sends the entered
 * criteria to a configured result page. On the first request, Page_Load fills each row's property,
 * operator and value lists from module settings through the Utils helpers. It then hides unused
 * rows, wires the calendar links and may hide the whole form after a license check. On search
 * click, the three rows are packed into one encoded "req" query value and the browser is
 * redirected to the result tab. On every request, pre-render parses a pipe-separated filter string
 * from session and republishes its first three name/operator/value triples as an ArrayList under
 * "UDM_Parameters".
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security;
using DotNetNuke.Security.Membership;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Framework;
using DotNetNuke.Services.FileSystem;
using System.Threading;
using System.Globalization;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;

using ZalneLix.UserDirectoryManager.Utilities;
using ZalneLix.UserDirectoryManager.Utilities.Licensing;

namespace ZalneLix.UserDirectoryManager
{
    public abstract class UDM_Search : PortalModuleBase, IActionable
    {
        protected System.Web.UI.HtmlControls.HtmlTable _mainTable;
        protected System.Web.UI.HtmlControls.HtmlTableRow _tr1;
        protected System.Web.UI.HtmlControls.HtmlTableRow _tr2;
        protected System.Web.UI.HtmlControls.HtmlTableRow _tr3;
        protected System.Web.UI.WebControls.DropDownList _ddSearch1;
        protected System.Web.UI.WebControls.DropDownList _ddOperator1;
        protected System.Web.UI.WebControls.TextBox _txtSearch1;
        protected System.Web.UI.WebControls.DropDownList _ddSearch2;
        protected System.Web.UI.WebControls.DropDownList _ddOperator2;
        protected System.Web.UI.WebControls.TextBox _txtSearch2;
        protected System.Web.UI.WebControls.DropDownList _ddSearch3;
        protected System.Web.UI.WebControls.DropDownList _ddOperator3;
        protected System.Web.UI.WebControls.TextBox _txtSearch3;
        protected System.Web.UI.WebControls.HyperLink _cmdCalendar1;
        protected System.Web.UI.WebControls.HyperLink _cmdCalendar2;
        protected System.Web.UI.WebControls.HyperLink _cmdCalendar3;
        protected System.Web.UI.WebControls.DropDownList _ddPropValue1;
        protected System.Web.UI.WebControls.DropDownList _ddPropValue2;
        protected System.Web.UI.WebControls.DropDownList _ddPropValue3;
        protected System.Web.UI.WebControls.LinkButton _lnkSearch;
        protected System.Web.UI.WebControls.Literal _litStyle;
        /// <summary>
        /// Session key for the pipe-separated filter string that setSessionByUI reads; this control
        /// only reads it and never writes it.
        /// </summary>
        private const string ZALNELIX_MDPRO_MD_FILTER = "ZALNELIX_MDPRO_MD_FILTER";

        #region Event Handlers
        
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // Each search box calls the client-side SearchOnEnter function on key down, so
            // pressing Enter in any of the three rows can start the search.
            _txtSearch1.Attributes.Add("onkeydown", "javascript:SearchOnEnter(event);");
            _txtSearch2.Attributes.Add("onkeydown", "javascript:SearchOnEnter(event);");
            _txtSearch3.Attributes.Add("onkeydown", "javascript:SearchOnEnter(event);");
            base.OnInit(e);
        }



        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            this.Load += new System.EventHandler(this.Page_Load);
            _lnkSearch.Click += new System.EventHandler(lnkSearch_Click);
        }

        #endregion

        private void Page_Load(object sender, System.EventArgs e)
        {
            // Lists are built only on the first request; on postbacks the controls keep their
            // items and selections from view state, and rebuilding them would reset the user's
            // choices.
            if (IsPostBack) return;
            _lnkSearch.Text = Localization.GetString("Search.Text", LocalResourceFile);
            // The script manager is registered only when the framework reports AJAX as installed.
            if (DotNetNuke.Framework.AJAX.IsInstalled())
            {
                AJAX.RegisterScriptManager();
            }
            
            // Operators and profile names must be filled before setUI, because setUI hides empty
            // rows and selects defaults based on the item counts of these lists.
            buildOperator();
            buildProfiles();
            setUI();

            // Check license and display error messages + revoke access to modules
            string strEnteredUrl = Request.Url.AbsoluteUri;
            string strPortalAlias = Utils.ReturnAliasFromUrl(strEnteredUrl, Request.Url.Scheme, true);
            // Only an unregistered alias whose evaluation has expired loses access; an
            // unregistered alias still inside its evaluation falls through and works normally.
            if (!LicenseTools.IsDomainRegistered(strPortalAlias))
            {
                // If is expire -> block access
                if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                {
                    string strMessage = @"<table border=""1"" bordercolor=""#FFCC00"" style=""background-color:#FFFFCC"" width=""100%"" cellpadding=""3"" cellspacing=""3"">" +
                        "\t<tr>" +
                        "\t\t<td align=\"center\"><h1>ZalneLix.UDM license is expired. Please purchase license on <a href=\"{0}\" target=\"_blank\">www.zalnelix.com</a></h1></td>" +
                        "\t</tr></table>";

                    // The notice goes into the style literal, and the search table is then hidden
                    // so that only the notice remains usable.
                    _litStyle.Text = strMessage;
                    blockAllOptions();
                }
                else
                {
                    // No action required -> User should buy license, otherwise will be blocked
                }
            }
        }

        private void blockAllOptions()
        {
            // Hiding the outer table also hides every search row it contains.
            _mainTable.Visible = false;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Runs after the base pre-render on every request, including postbacks, so
            // "UDM_Parameters" is refreshed from the session filter each time the control renders.
            setSessionByUI();
        }

        protected void ddSearch1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // When a row's property changes, only that row is rebound: the calendar and operator
            // are adjusted for the new property, and the value list is reloaded for it.
            Utils.BindCalendar(_ddSearch1, _ddOperator1, _txtSearch1, _cmdCalendar1, LocalResourceFile);
            Utils.BindPropValues(_ddPropValue1, _ddSearch1.SelectedValue, Settings);
        }

        protected void ddSearch2_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Utils.BindCalendar(_ddSearch2, _ddOperator2, _txtSearch2, _cmdCalendar2, LocalResourceFile);
            Utils.BindPropValues(_ddPropValue2, _ddSearch2.SelectedValue, Settings);
        }

        protected void ddSearch3_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            Utils.BindCalendar(_ddSearch3, _ddOperator3, _txtSearch3, _cmdCalendar3, LocalResourceFile);
            Utils.BindPropValues(_ddPropValue3, _ddSearch3.SelectedValue, Settings);
        }


        protected void ddPropValue1_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // The prompt entry is never copied; any other picked value replaces the row's text box
            // content, so the box always holds the value that gets searched.
            if (_ddPropValue1.SelectedValue != "Select value...") _txtSearch1.Text = _ddPropValue1.SelectedValue;
        }

        protected void ddPropValue2_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ddPropValue2.SelectedValue != "Select value...") _txtSearch2.Text = _ddPropValue2.SelectedValue;
        }

        protected void ddPropValue3_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_ddPropValue3.SelectedValue != "Select value...") _txtSearch3.Text = _ddPropValue3.SelectedValue;
        }

        protected void lnkSearch_Click(object sender, System.EventArgs e)
        {
            // Without a configured result tab the click does nothing; a non-numeric setting makes
            // Int32.Parse throw.
            if (Settings["SearchResultTab"] == null) return;
            Int32 resultTab = Int32.Parse(Settings["SearchResultTab"].ToString());

            // The request contains ';' and '|' separators, so it is URL-encoded into one query
            // parameter named "req" on the result tab's URL.
            string searchRequest = "req=" + Server.UrlEncode(buildSearchRequest());
            string strURL = Globals.NavigateURL(resultTab, "", searchRequest);
            Response.Redirect(strURL);
        }

        private void setUI()
        {
            // Disabled rows are hidden first; the empty-list checks below can hide further rows,
            // but neither step makes a row visible again.
            setSearchVisibilitiy();

            // Each calendar link gets a popup URL that writes the picked date into its own row's
            // text box.
            _cmdCalendar1.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txtSearch1);
            _cmdCalendar2.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txtSearch2);
            _cmdCalendar3.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal(_txtSearch3);
            _cmdCalendar1.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";
            _cmdCalendar2.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";
            _cmdCalendar3.Text = "<img src='" + ResolveUrl("~/images/calendar.png") + "' border='0' alt='Open calendar'>";

            // A row whose property list is empty cannot build a request segment, so it is hidden.
            if (_ddSearch1.Items.Count < 1) _tr1.Visible = false;
            if (_ddSearch2.Items.Count < 1) _tr2.Visible = false;
            if (_ddSearch3.Items.Count < 1) _tr3.Visible = false;

            // Set selected values on dropdown
            if (_ddSearch2.Items.Count > 1) _ddSearch2.SelectedIndex = 1;
            if (_ddSearch3.Items.Count > 2) _ddSearch3.SelectedIndex = 2;

            // Binding runs after the default selections above, so each row's calendar and value
            // list match the property that row will show.
            Utils.BindCalendar(_ddSearch1, _ddOperator1, _txtSearch1, _cmdCalendar1, LocalResourceFile);
            Utils.BindCalendar(_ddSearch2, _ddOperator2, _txtSearch2, _cmdCalendar2, LocalResourceFile);
            Utils.BindCalendar(_ddSearch3, _ddOperator3, _txtSearch3, _cmdCalendar3, LocalResourceFile);

            Utils.BindPropValues(_ddPropValue1, _ddSearch1.SelectedValue, Settings);
            Utils.BindPropValues(_ddPropValue2, _ddSearch2.SelectedValue, Settings);
            Utils.BindPropValues(_ddPropValue3, _ddSearch3.SelectedValue, Settings);
        }

        private void buildOperator()
        {
            // The row number (1 to 3) is passed so each operator list can be read from its own
            // row's settings.
            Utils.BuildOperators(_ddOperator1, "Search", Settings, 1);
            Utils.BuildOperators(_ddOperator2, "Search", Settings, 2);
            Utils.BuildOperators(_ddOperator3, "Search", Settings, 3);
        }

        private void buildProfiles()
        {
            // Property names are loaded per row for this portal, using the row number to pick that
            // row's settings.
            Utils.BuildProfileNames(_ddSearch1, 1, PortalId, Settings, HttpContext.Current);
            Utils.BuildProfileNames(_ddSearch2, 2, PortalId, Settings, HttpContext.Current);
            Utils.BuildProfileNames(_ddSearch3, 3, PortalId, Settings, HttpContext.Current);
        }
        /// <summary>
        /// There is exists session key. If user do another search and use paging in the grid - this data must be saved
        /// because after postback fires, the control visibilitesetting fires again and will set incorrect settings
        /// </summary>
        /// <remarks>
        /// So session will store all settings
        /// </remarks>
        private void setSessionByUI()
        {
            ArrayList objValues = new ArrayList();

            //ZALNELIX_MDPRO_MD_FILTER	|Age;gt;50|Address;eq;___|FirstName;eq;ccc|
            string strOldData = "";
            // With no stored filter the string stays empty; Split then yields one empty segment,
            // which is passed to the parser as row 1.
            if (Session[ZALNELIX_MDPRO_MD_FILTER] != null) strOldData = Session[ZALNELIX_MDPRO_MD_FILTER].ToString();

            string search1name, search2name, search3name, search1value, search2value, search3value, search1operator, search2operator, search3operator;
            search1name = search2name = search3name = search1value = search2value = search3value = search1operator = search2operator = search3operator = string.Empty;
            int search1profile = 0, search2profile = 0, search3profile = 0;

            string[] tmpArr = strOldData.Split('|');

            // Only segments 0 to 2 are parsed, into rows 1 to 3; any further segments, such as the
            // empty one after a trailing '|', are ignored. Example: "A|B|C|" gives A, B and C to
            // rows 1, 2 and 3.
            for (int i = 0; i < tmpArr.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        // The current thread culture name is passed so the parser can read the
                        // stored value with culture in mind, such as a date entered in the user's
                        // format.
                        Utils.SetSearchVariables(tmpArr[i], ref search1name, ref search1value, ref search1operator, ref search1profile, Thread.CurrentThread.CurrentCulture.ToString());
                        break;
                    case 1:
                        Utils.SetSearchVariables(tmpArr[i], ref search2name, ref search2value, ref search2operator, ref search2profile, Thread.CurrentThread.CurrentCulture.ToString());
                        break;
                    case 2:
                        Utils.SetSearchVariables(tmpArr[i], ref search3name, ref search3value, ref search3operator, ref search3profile, Thread.CurrentThread.CurrentCulture.ToString());
                        break;
                }
            }

            // The list layout is fixed: indexes 0 to 2 hold the names, 3 to 5 the operators and 6
            // to 8 the values. Any reader of "UDM_Parameters" depends on this order.
            objValues.Add(search1name);
            objValues.Add(search2name);
            objValues.Add(search3name);
            objValues.Add(search1operator);
            objValues.Add(search2operator);
            objValues.Add(search3operator);
            objValues.Add(search1value);
            objValues.Add(search2value);
            objValues.Add(search3value);

            // The list replaces whatever was stored before, and rows missing from the filter are
            // stored as empty strings.
            Session["UDM_Parameters"] = objValues;
        }

        private void setSearchVisibilitiy()
        {
            // A row is hidden only when its setting exists and parses as false; a missing setting
            // leaves it visible, and text that is not a boolean makes bool.Parse throw.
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

        private string buildSearchRequest()
        {
            // Name;gt;___Surname;eq;___City;eq;rostovon don
            string strResult = _ddSearch1.Text + ";" + _ddOperator1.SelectedValue + ";";
            // Each row adds "property;operator;" and then its text followed by '|'. For example,
            // City, eq and Paris give "City;eq;Paris|". An empty box adds the "_#CLEAR#_" marker
            // in place of a value.
            strResult += (string.IsNullOrEmpty(_txtSearch1.Text)) ? "_#CLEAR#_" : _txtSearch1.Text + "|";

            // Rows 2 and 3 are appended in the same way, even when a row is hidden, so the request
            // always carries three segments in row order.
            strResult += _ddSearch2.Text + ";" + _ddOperator2.SelectedValue + ";";
            strResult += (string.IsNullOrEmpty(_txtSearch2.Text)) ? "_#CLEAR#_" : _txtSearch2.Text + "|";

            strResult += _ddSearch3.Text + ";" + _ddOperator3.SelectedValue + ";";
            strResult += (string.IsNullOrEmpty(_txtSearch3.Text)) ? "_#CLEAR#_" : _txtSearch3.Text + "|";

            return strResult;
        }

        /// <summary>
        /// Builds the module menu on each access. Normally it holds the settings editor and the
        /// licence page, both requiring edit rights.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection Actions = new ModuleActionCollection(); 

                Actions.Add(GetNextActionID(), Localization.GetString("SettingsAction.Text", this.LocalResourceFile), ModuleActionType.EditContent, "", "", EditUrl("UDM_SearchSettings"), false, SecurityAccessLevel.Edit, true, false);
                Actions.Add(GetNextActionID(), Localization.GetString("UILicence.Text", LocalResourceFile), "Licence", null, null, EditUrl("UILicence"), false, SecurityAccessLevel.Edit, true, false);

                // Check license and display error messages + revoke access to modules
                string strEnteredUrl = Request.Url.AbsoluteUri;
                string strPortalAlias = Utils.ReturnAliasFromUrl(strEnteredUrl, Request.Url.Scheme, true);
                if (!LicenseTools.IsDomainRegistered(strPortalAlias))
                {
                    // If is expire -> block access
                    if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                    {
                        // After an expired evaluation the menu is rebuilt with only the licence
                        // entry, so editors can still reach the licence page while the search form
                        // itself is blocked.
                        Actions.Clear();
                        // Only show Licence edit
                        Actions = new ModuleActionCollection();
                        Actions.Add(GetNextActionID(), Localization.GetString("UILicence.Text", LocalResourceFile), "Licence", null, null, EditUrl("UILicence"), false, SecurityAccessLevel.Edit, true, false);
                    }
                }

                return Actions;
            }
        }
    }
}
