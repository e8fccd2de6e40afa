/*
 * Renders a skin search form of up to three rows, each with a field list, an operator list, a text
 * box and a calendar link, and sends the chosen criteria to a results page. OnInit attaches the
 * Load and Click handlers and sets the localized texts. On the first request, Page_Load fills the
 * operator lists, then fills the field lists from fixed user columns and the portal's profile
 * properties, and then setUI hides unused rows and sets default selections. The field change
 * handlers rebind each row's calendar through Utils.BindCalendar. On click, the three rows are
 * packed into one string, URL-encoded as the req parameter, and the browser is redirected to the
 * result tab.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Resources;
using DotNetNuke.UI.Skins;
using DotNetNuke.Services.Localization;
using DotNetNuke.Framework;
using DotNetNuke.Common;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Common.Utilities;
using ZalneLix.UserDirectoryManager.Utilities;

namespace ZalneLix.UDM.SearchSkinObject 
{
    // Here "Utils" would name part 004's namespace ZalneLix.UDM.Utils; the helpers are the directory's.
    using Utils = ZalneLix.UserDirectoryManager.Utilities.Utils;

    public abstract class UDM_Search_SO : SkinObjectBase
    {
        /// <summary>
        /// Row n of the form is made of _trn, _ddSearchn, _ddOperatorn, _txtSearchn and
        /// _cmdCalendarn, and the methods below handle the three rows with the same calls.
        /// </summary>
        protected HtmlTable _mainTable;
        protected HtmlTableRow _tr1;
        protected HtmlTableRow _tr2;
        protected HtmlTableRow _tr3;
        protected DropDownList _ddSearch1;
        protected DropDownList _ddOperator1;
        protected TextBox _txtSearch1;
        protected DropDownList _ddSearch2;
        protected DropDownList _ddOperator2;
        protected TextBox _txtSearch2;
        protected DropDownList _ddSearch3;
        protected DropDownList _ddOperator3;
        protected TextBox _txtSearch3;
        protected HyperLink _cmdCalendar1;
        protected HyperLink _cmdCalendar2;
        protected HyperLink _cmdCalendar3;
        protected Button _lnkSearch;   
        protected Panel _pnlAlert;        
        protected Label _lblAlert;        
        
        private const string LOCALRESOURCEFILE = "~/DesktopModules/ZalneLix.UDM.Search/App_LocalResources/UDM_Search.ascx.resx";
		   
        /// <summary>
        /// A value of -1 means no result tab is set, and setUI then hides the search button because
        /// the redirect would have no target.
        /// </summary>
        private int _resulTabID = -1;
        /// <summary>
        /// Rows beyond this count are hidden, so 1 shows only row 1, 2 shows rows 1 and 2, and 3 or
        /// more shows every row that has fields.
        /// </summary>
        private int _numberOfSearch = 3;
        
        /// <summary>
        /// Comma list of the field names offered in row 1; buildProfileNames tests it by substring,
        /// so the names matter and the commas do not.
        /// </summary>
        private string _search1Fields = "User Name,Display Name,Email,Create Date,LastLogin Date,FirstName,MiddleName,LastName," +
                      "Suffix,Unit,Street,City,Region,Country,PostalCode,Telephone,Cell,Fax,Website," +
                      "IM,Biography,TimeZone,PreferredLocale";
        
        private string _search2Fields = "User Name,Display Name,Email,Create Date,LastLogin Date,FirstName,MiddleName,LastName," +
                      "Suffix,Unit,Street,City,Region,Country,PostalCode,Telephone,Cell,Fax,Website," +
                      "IM,Biography,TimeZone,PreferredLocale";
        
        private string _search3Fields = "User Name,Display Name,Email,Create Date,LastLogin Date,FirstName,MiddleName,LastName," +
                      "Suffix,Unit,Street,City,Region,Country,PostalCode,Telephone,Cell,Fax,Website," +
                      "IM,Biography,TimeZone,PreferredLocale";

        //Properties 
        public int ResultTabID
        {
            get
            {
                return _resulTabID;
            }
            set
            {
                _resulTabID = value;
            }
        }

        /// <summary>
        /// Sets how many rows setUI may show, as described for _numberOfSearch.
        /// </summary>
        public int NumberOfSearch
        {
            get
            {
                return _numberOfSearch;
            }
            set
            {
                _numberOfSearch = value;
            }
        }

        /// <summary>
        /// The three field lists can be set separately so each row offers different fields, and
        /// each one defaults to the full list.
        /// </summary>
        public string Search1Fields
        {
            get
            {
                return _search1Fields;
            }
            set
            {
                _search1Fields = value;
            }
        }

        public string Search2Fields
        {
            get
            {
                return _search2Fields;
            }
            set
            {
                _search2Fields = value;
            }
        }

        public string Search3Fields
        {
            get
            {
                return _search3Fields;
            }
            set
            {
                _search3Fields = value;
            }
        }



        //Init method
        protected override void OnInit( EventArgs e )
        {
            // Handlers are attached here, before the Load phase, so Page_Load runs on this same
            // request.
            initializeComponent();
            base.OnInit( e );
        }

        private void initializeComponent()
        {
            //Register event handles
            this.Load += new EventHandler( Page_Load );
            _lnkSearch.Click += new System.EventHandler( this.lnkSearch_Click );
            //set buttons text
            _lnkSearch.Text = Localization.GetString( "Search.Text", LOCALRESOURCEFILE );
            _lblAlert.Text = Localization.GetString( "_lblAlert.Text", LOCALRESOURCEFILE );
        }
       


        //Events Handlers
        private void Page_Load( object sender, EventArgs e )
        {
            // The lists are filled only on the first request because buildProfileNames adds items
            // without clearing them, so running it on every postback would add each field again.
            if ( IsPostBack )
               return;

            //Initialize ajax if needed
            if ( DotNetNuke.Framework.AJAX.IsInstalled() )
            {
                AJAX.RegisterScriptManager();
            }

            // Operators and fields are built first because setUI checks the item counts and moves
            // the selections that those two builders produce.
            buildOperator();
            buildProfiles();            
            setUI();
        }
        
        
        private void buildProfiles()
        {
            buildProfileNames( _ddSearch1, _search1Fields );
            buildProfileNames( _ddSearch2, _search2Fields );
            buildProfileNames( _ddSearch3, _search3Fields );            
        }

        /// <summary>
        /// Adds the five fixed user columns first, in a fixed order, and then the portal profile
        /// properties in the order the portal returns them. Each item shows the localized name and
        /// keeps the raw name as its value, which is what buildSearchRequest sends.
        /// </summary>
        private void buildProfileNames( ListControl ddSearch, string fields )
        {
            System.Web.UI.WebControls.ListItem item;


            ProfilePropertyDefinitionCollection profileProperties = ProfileController.GetPropertyDefinitionsByPortal( PortalSettings.PortalId, false, false );


            // Contains is a substring test over the whole list, not a per-entry compare; with the
            // defaults "Email" matches, and so would any name found inside another entry, such as
            // "Name" inside "User Name".
            if ( fields.Contains( "User Name" ) )
            {
                item = new System.Web.UI.WebControls.ListItem( Utils.GetColumnLocalized( "User Name", PortalSettings.PortalId, Context ), "User Name" );
                ddSearch.Items.Add( item );
            }

            if ( fields.Contains( "Display Name" ) )
            {
                item = new System.Web.UI.WebControls.ListItem( Utils.GetColumnLocalized( "Display Name", PortalSettings.PortalId, Context ), "Display Name" );
                ddSearch.Items.Add( item );
            }

            if ( fields.Contains( "Email" ) )
            {
                item = new System.Web.UI.WebControls.ListItem( Utils.GetColumnLocalized( "Email", PortalSettings.PortalId, Context ), "Email" );
                ddSearch.Items.Add( item );
            }

            if ( fields.Contains( "Create Date" ) )
            {
                item = new System.Web.UI.WebControls.ListItem( Utils.GetColumnLocalized( "Create Date", PortalSettings.PortalId, Context ), "Create Date" );
                ddSearch.Items.Add( item );
            }

            if ( fields.Contains( "LastLogin Date" ) )
            {
                item = new System.Web.UI.WebControls.ListItem( Utils.GetColumnLocalized( "LastLogin Date", PortalSettings.PortalId, Context ), "LastLogin Date" );
                ddSearch.Items.Add( item );
            }

            // Profile fields come from the portal's definitions, so a name in the list with no
            // matching definition adds nothing.
            foreach( ProfilePropertyDefinition ppd in profileProperties )
            {

                if ( fields.Contains( ppd.PropertyName ) == false ) continue;

                item = new System.Web.UI.WebControls.ListItem( Utils.GetColumnLocalized( ppd.PropertyName, PortalSettings.PortalId, Context ), ppd.PropertyName );
                ddSearch.Items.Add( item );
            }

        }

        private void buildOperator()
        {
            // One empty table is shared by all three calls, and the row number tells each call
            // which row it fills.
            Hashtable columnsType = new Hashtable();

            Utils.BuildOperators( _ddOperator1, "null", columnsType, 1 );
            Utils.BuildOperators( _ddOperator2, "null", columnsType, 2 );
            Utils.BuildOperators( _ddOperator3, "null", columnsType, 3 );
        }

        private void setUI()
        {
            //Hide the search control if the results tab ID is not set by user
            if ( _resulTabID == -1 )
                _lnkSearch.Visible = false;
            //Calendar popups
            _cmdCalendar1.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal( _txtSearch1 );
            _cmdCalendar2.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal( _txtSearch2 );
            _cmdCalendar3.NavigateUrl = DotNetNuke.Common.Utilities.Calendar.InvokePopupCal( _txtSearch3 );
            _cmdCalendar1.Text = "<img src='" + ResolveUrl( "~/images/calendar.png" ) + "' border='0' alt='Open calendar'>";
            _cmdCalendar2.Text = "<img src='" + ResolveUrl( "~/images/calendar.png" ) + "' border='0' alt='Open calendar'>";
            _cmdCalendar3.Text = "<img src='" + ResolveUrl( "~/images/calendar.png" ) + "' border='0' alt='Open calendar'>";
            // A row with no fields is hidden, and rows 2 and 3 are also hidden when NumberOfSearch
            // is below their number; for example, NumberOfSearch 2 with the default fields shows
            // rows 1 and 2 only.
            if ( _ddSearch1.Items.Count < 1 ) _tr1.Visible = false;
            if ( _ddSearch2.Items.Count < 1 || _numberOfSearch < 2 ) _tr2.Visible = false;
            if ( _ddSearch3.Items.Count < 1 || _numberOfSearch < 3 ) _tr3.Visible = false;
            // Rows 2 and 3 start on their second and third field so the rows differ, and with the
            // default lists row 1 shows User Name, row 2 Display Name and row 3 Email.
            if ( _ddSearch2.Items.Count > 1 )
                _ddSearch2.SelectedIndex = 1;
            if ( _ddSearch3.Items.Count > 2 )
                _ddSearch3.SelectedIndex = 2;
            // Calendars are bound after the default selections are made so that each row is set up
            // for the field it actually shows.
            Utils.BindCalendar( _ddSearch1, _ddOperator1, _txtSearch1, _cmdCalendar1, LOCALRESOURCEFILE );
            Utils.BindCalendar( _ddSearch2, _ddOperator2, _txtSearch2, _cmdCalendar2, LOCALRESOURCEFILE );
            Utils.BindCalendar( _ddSearch3, _ddOperator3, _txtSearch3, _cmdCalendar3, LOCALRESOURCEFILE );
        }


        //Change Handlers
        protected void ddSearch1_SelectedIndexChanged( object sender, EventArgs e )
        {
            // This repeats the setUI call when the user picks another field, so the row follows
            // the new choice.
            Utils.BindCalendar(_ddSearch1, _ddOperator1, _txtSearch1, _cmdCalendar1, LOCALRESOURCEFILE );
        }

        protected void ddSearch2_SelectedIndexChanged( object sender, EventArgs e )
        {
            Utils.BindCalendar(_ddSearch2, _ddOperator2, _txtSearch2, _cmdCalendar2, LOCALRESOURCEFILE );
        }

        protected void ddSearch3_SelectedIndexChanged( object sender, EventArgs e )
        {
            Utils.BindCalendar(_ddSearch3, _ddOperator3, _txtSearch3, _cmdCalendar3, LOCALRESOURCEFILE );
        }

        //Search
        private string buildSearchRequest()
        {
            // Packs each row as field;operator;text| in row order, where Text of a list control is
            // its selected value, here the raw field name. An empty text box adds _#CLEAR#_ with
            // no trailing bar. For example, City with operator value X and text Paris in row 1,
            // and Email with operator value Y and no text in row 2, give
            // "City;X;Paris|Email;Y;_#CLEAR#_" before row 3. All three rows are packed even when
            // setUI has hidden them.
            string search;
            search = _ddSearch1.Text + ";" + _ddOperator1.SelectedValue + ";";
            search += ( string.IsNullOrEmpty( _txtSearch1.Text ) ? "_#CLEAR#_" : _txtSearch1.Text + "|" );
            search += _ddSearch2.Text + ";" + _ddOperator2.SelectedValue + ";";
            search += (string.IsNullOrEmpty( _txtSearch2.Text ) ? "_#CLEAR#_" : _txtSearch2.Text + "|" );
            search += _ddSearch3.Text + ";" + _ddOperator3.SelectedValue + ";";
            search += (string.IsNullOrEmpty( _txtSearch3.Text ) ? "_#CLEAR#_" : _txtSearch3.Text + "|" );
            return search;
        }
        
        
        
        protected void lnkSearch_Click( object sender, EventArgs e )
        {
            // UrlEncode is needed because the packed string holds ';', '|' and free text typed by
            // the user.
            string req = "req=" + Server.UrlEncode(buildSearchRequest());

            string url =  Globals.NavigateURL( _resulTabID, "", req);
            
            // Redirect ends the current request by default, so nothing after it runs.
            Response.Redirect(url);

        }

    }
}
