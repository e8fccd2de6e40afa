/*
 * Renders a portal module's user search results in a paged grid. The "req" query string carries up
 * to three pipe-separated search criteria. buildSearchRequest parses them and passes them to
 * buildDataSource, which fetches one page of matching user IDs and loads each user. It builds a
 * DataTable whose columns and column order come from module settings. Page_Load binds the first
 * page. Paging, sorting and filtering come back through the grid's NeedDataSource and NeedRebind
 * events, which rebuild the table with the current sort and page. OnPreRender stores the grid
 * state in session and handles print mode, and the export link sends every matching row as an .xls
 * attachment.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Framework;
using DotNetNuke.Common.Lists;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Common;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Membership;
using ZalneLix.UserDirectoryManager.Utilities;
using ZalneLix.UserDirectoryManager.Utilities.Licensing;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using System.IO;


namespace ZalneLix.UserDirectoryManager
{
	/// <summary>
	/// Module control that also supplies its own action menu through IActionable.ModuleActions.
	/// </summary>
	public abstract class UDM_SearchResult : PortalModuleBase, IActionable
	{
	
	#region Constants
	/// <summary>
	/// Session key for the grid's last filter expression; grdMD_FilterCommand writes it and
	/// setSessionByUI reads it on every render.
	/// </summary>
	private const string ZalneLix_MDPro_MD_Filter = "ZalneLix_MDPro_MD_Filter";
	#endregion

	#region Variables
	protected string search = "";
	protected Grid grdMD;
	protected LinkButton lnkExport;
	protected System.Web.UI.WebControls.Label lblName;
	protected ListBox lstColumns;
	protected System.Web.UI.WebControls.Panel maindiv;
	protected HyperLink HyperLink1;
	protected Literal _litStyle;
	
	/// <summary>
	/// Created only in print mode in OnInit; it stays null otherwise, so code outside the print
	/// branch must not touch it.
	/// </summary>
	private DataGrid grdPrint;
	private bool _printMode;
	private bool _detailView;
	
	/// <summary>
	/// Both tab names are filled from the resource file in LoadFromResource; GetUserProfileLink
	/// finds the edit page by matching _tabEditName against tab names.
	/// </summary>
	private string _tabName=""; //tab detail
	private string _tabEditName="";  //tab edit
	/// <summary>
	/// Raw "req" query string, copied on every request so postback handlers rebuild the same
	/// search; it stays empty when the parameter is absent.
	/// </summary>
	private string reqParam="";
    /// <summary>
    /// Operator that checkRoles uses to combine selected roles; LoadSettings replaces it with the
    /// "operator" setting, but only on a first load.
    /// </summary>
    private string _oper="AND";
	/// <summary>
	/// Total match count of the last query, filled by buildDataSource; assigning it to
	/// grdMD.RecordCount lets the pager count all pages, not just the rows bound.
	/// </summary>
	private int _recordCount=0; 
	
	#endregion
	
	#region "Public Members"
	public bool detailView {get{return _detailView;}}
	/// <summary>
	/// Set by buildDataSource to the visible profile property whose list type value is "MyPix",
	/// with spaces as "___"; GetPhotoLink returns null until a build has found one.
	/// </summary>
	public string photoColumnName=null;
	public string videoColumnName=null;
	#endregion
	#region Event Handlers
	#region Init event
	/// <summary>
	/// Resources are loaded before InitializeComponent wires Page_Load, and in print mode the print
	/// grid joins maindiv here so it is in the control tree before load.
	/// </summary>
	protected override void OnInit(EventArgs e)
		{
			grdMD.AppKey="YOUR_COMPONENTART_APP_KEY";
			LoadFromResource();
			InitializeComponent();
			base.OnInit(e);
			
			// Print mode is on only when dnnprintmode equals "true", compared case-insensitively.
			if(Request["dnnprintmode"]!=null&&Request["dnnprintmode"].ToLower()=="true")
			{
				_printMode=true;
				grdPrint = new DataGrid();
				grdPrint.CssClass="grid";
				grdPrint.HeaderStyle.CssClass="GridHeaderPrint";
				grdPrint.ItemStyle.CssClass="ItemPrint";
				grdPrint.AlternatingItemStyle.CssClass="ItemPrint";
				maindiv.Controls.Add(grdPrint);
			}

		}
		
		/// <summary>
		/// Page_Load calls this on every request, including postbacks, so the grid's server events
		/// reach these handlers each time they fire.
		/// </summary>
		private void InitEvents()
		{
			grdMD.NeedDataSource +=new Grid.NeedDataSourceEventHandler(grdMD_NeedDataSource);
			grdMD.NeedRebind +=new Grid.NeedRebindEventHandler(grdMD_NeedRebind);
			grdMD.SortCommand +=new Grid.SortCommandEventHandler(grdMD_SortCommand);
			grdMD.PageIndexChanged +=new Grid.PageIndexChangedEventHandler(grdMD_PageIndexChanged);
			grdMD.FilterCommand +=new Grid.FilterCommandEventHandler(grdMD_FilterCommand);
			
			lnkExport.Click+=new EventHandler (lnkExport_Click);
			
		}
		
		
		
		#endregion
		
		/// <summary>
		/// Runs after the postback event handlers, so the session snapshot below already holds the
		/// page index and sort they set.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			setSessionByUI();
			//check external export
			if(Settings["AllowExport"]!=null && Settings["AllowExport"].ToString()=="1")
				lnkExport.Visible=true;
			else
				lnkExport.Visible=false;
			//set page style of grid
			switch (Utils.GetSettings("UDM_Pager_Style", Settings))
			{
				case "Slider":
					grdMD.PagerStyle=GridPagerStyle.Slider;
					break;
				case "Numbered":
					grdMD.PagerStyle=GridPagerStyle.Numbered;
					break;
				case "Buttons":
					grdMD.PagerStyle=GridPagerStyle.Buttons;
					break;
			}
			//check printmode
			if(_printMode)
			{
				lnkExport.Visible=false;
				grdMD.Visible=false;
				// Print output binds every matching row (allData true) in ascending order of the
				// configured column, bypassing the paged grid.
				grdPrint.DataSource=buildSearchRequest(reqParam,getOrder(),"asc",true,false);
				grdPrint.DataBind();
				grdPrint.Visible=true;
				// Written straight into the response so the browser opens its print dialog when
				// the page loads.
				Response.Write("<script>window.print()</script>");
			}
			else
			{
				if(_printMode && grdPrint!=null)
					grdPrint.Visible=false;
				grdMD.Visible=true;
			}
		}

		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
        #region Load event
		/// <summary>
		/// Binds data only on a first request; on postbacks the grid asks for data through
		/// NeedDataSource and NeedRebind instead.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e) {
			grdMD.Debug=false;
			grdMD.AllowEditing=false;
			InitEvents();
			addClientTemplate();
			// Read on every request so reqParam also holds the search during postbacks.
			string req=Request.QueryString["req"];
			if(req!=null)
				reqParam=req;
			if(!IsPostBack)
			{
				LoadSettings();
				
				grdMD.ImagesBaseUrl=ResolveUrl("images/");
				grdMD.PagerImagesFolderUrl=ResolveUrl("images/pager/");
				//fill data
				if(req!=null)
				{
					// buildSearchRequest has already updated _recordCount, so the RecordCount
					// assignment after DataBind uses this query's total.
					grdMD.DataSource=buildSearchRequest(req,getOrder(),"asc",false,false);
					grdMD.DataBind();
					grdMD.RecordCount=_recordCount; //from query
				}
				else
				{
					// With no search request the whole results panel is hidden.
					maindiv.Visible=false;
				}
				
				string url=this.Request.Url.AbsoluteUri;
				string strPortalAlias=ZalneLix.UserDirectoryManager.Utilities.Utils.ReturnAliasFromUrl(url,Request.Url.Scheme,true);
				// When the portal alias is not registered and the evaluation has expired, the
				// message is shown and the results panel is hidden.
				if(!LicenseTools.IsDomainRegistered(strPortalAlias))
				{
					if(LicenseTools.IsEvaluationExpired(Request.Url.Host))
					{
						//Evaluation is expired, message will be displayed
						string strStyle="<table border=\"1\" bordercolor=\"#FFCC00\" style=\"background-color:#FFFFCC\" width=\"100%\" cellpadding=\"3\" cellspacing=\"3\">"+
						"\t<tr>"+
						"\t\t<td align=\"center\"><h1>ZalneLix.UDM license is expired. Please purchase license on <a href=\"{0}\" target=\"_blank\">www.zalnelix.com</a></h1></td>"+
						"\t</tr>"+
						"</table>";			
					
						_litStyle.Text=strStyle;
						blockAllOptions();
					}
				}
				
			}
		}
	#endregion
		#region UI events
	/// <summary>
	/// Hides the results panel that holds the grid.
	/// </summary>
	private void blockAllOptions()
		{
			maindiv.Visible=false;	
		}
		
		/// <summary>
		/// Load module settings
		/// </summary>
		private void LoadSettings()
		{
			// Called only on the first request. Each grid setting falls back to a default when it
			// is missing or fails to parse: page size 15, width 700, height 300.
			try
			{
				
				// Detail view stays on unless the setting is exactly "0".
				if(Settings["detailview"]!=null && Settings["detailview"].ToString()=="0")
				{
					_detailView = false;
				}
				else
				{
					_detailView=true;
				}
				
				//set pagesize
				try
				{
					if(Settings["pagesize"]!=null)
					{
						// A value such as "abc" throws while parsing, and the catch below sets 15.
						grdMD.PageSize=int.Parse(Settings["pagesize"].ToString());
					}
					else
					{
						grdMD.PageSize=15;
					}
				}
				catch
				{grdMD.PageSize=15;}
				//set width
				try
				{
					if(Settings["width"]!=null)
					{
						// Parsed as a Unit string such as "650px" or "100%"; an invalid format
						// throws and falls back to 700.
						grdMD.Width=new Unit((string)Settings["width"]);
					}
					else
					{
						grdMD.Width=new Unit(700);
					}
				}
				catch
				{grdMD.Width=new Unit(700);
				}
				//set height
				try
				{
					if(Settings["height"]!=null)
					{
						grdMD.Height=new Unit((string)Settings["height"]);
					}
					else
					{
						grdMD.Height=new Unit(300);
					}
				}
				catch
				{grdMD.Height=new Unit(300);
				}
				
				if(Settings["operator"]!=null)
				{
					// Without an "operator" setting, _oper keeps its "AND" default.
					_oper=Settings["operator"].ToString();
				}
				else
				{
					//An issue in some DNN versions in the module is located on page, when creating it - no roles in settings are set, so we set registered users here as default and check setting on load.
					DotNetNuke.Entities.Modules.ModuleController mc=new ModuleController();
					// The "role_" prefix on this key is the same one checkRoles uses to find
					// selected roles.
					mc.UpdateTabModuleSetting(TabModuleId, "role_Registered Users", true.ToString());
				}
				
			}
			catch
			{
				// Catches any other failure in this method and sets only the width; the remaining
				// settings keep whatever was applied before the failure.
				grdMD.Width=new Unit(700);
			}
		}
		
		
		/// <summary>
		/// Load custom resource files
		/// </summary>
		private void LoadFromResource()
		{
			// Empty text leaves the grid with no grouping prompt.
			grdMD.GroupingNotificationText="";
			_tabName=Localization.GetString("TabDetailName.Text", LocalResourceFile);
			_tabEditName=Localization.GetString("TabEditName.Text", LocalResourceFile);
		}
		

       		/// <summary>
		/// Get user input value form UDM powered controls. It is required for Excel export
		/// </summary>
		private void setSessionByUI()
		{
			// Takes the session filter apart into up to three criteria and stores them as
			// Session["UDM_Parameters"] in a fixed order: 0–2 names, 3–5 operators, 6–8 values, 9
			// page index, 10 sort. Readers index by position, so that order must stay as it is.
			ArrayList alOut=new ArrayList();

			string s=string.Empty;
			if(Session[ZalneLix_MDPro_MD_Filter]!=null) s=Session[ZalneLix_MDPro_MD_Filter].ToString();
			string search=string.Empty;//first search
			string search2=string.Empty;//second search
			string search3=string.Empty;//third search
			string searchExp=string.Empty;//first search expression
			string searchExp2=string.Empty;//second search expression
			string searchExp3=string.Empty;//third search expression
			string searchOper=string.Empty;//first search operator
			string searchOper2=string.Empty;//second search operator
			string searchOper3=string.Empty;//third search operator
			// Profile numbers are filled by parsing but are not stored in the list.
			int searchProf=0;//first search profile
			int searchProf2=0;//second search profile
			int searchProf3=0;//third search profile

			// "|"[0] is the char '|'; only segments 0 to 2 are read, and any extra segments are
			// ignored.
			string[] values=s.Split("|"[0]);
			for(int i=0;i<values.Length;i++)
			{
				switch (i)
				{
					case 0:
						// Uses the same argument order as buildSearchRequest: segment, name,
						// value, operator, profile, culture name.
						Utils.SetSearchVariables(values[i],ref search,ref searchExp,ref searchOper,ref searchProf,System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
						break;
					case 1:
						Utils.SetSearchVariables(values[i],ref search2,ref searchExp2,ref searchOper2,ref searchProf2,System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
						break;
					case 2:
						Utils.SetSearchVariables(values[i],ref search3,ref searchExp3,ref searchOper3,ref searchProf3,System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
						break;
				}
			}			
			alOut.Add(search);
			alOut.Add(search2);
			alOut.Add(search3);
			alOut.Add(searchOper);
			alOut.Add(searchOper2);
			alOut.Add(searchOper3);
			alOut.Add(searchExp);
			alOut.Add(searchExp2);
			alOut.Add(searchExp3);
			
			//pager and order
			alOut.Add(grdMD.CurrentPageIndex);
			alOut.Add(grdMD.Sort);

			Session["UDM_Parameters"]=alOut;

		}

		#endregion
    	#endregion
		#region Event Handlers
		private void grdMD_NeedDataSource(Object sender, EventArgs e)
		{
			// Grid sort text looks like "Create___Date DESC". The first token gets its spaces back
			// ("Create Date") and the second gives the direction. A single token, as set by
			// getOrder, falls back to the configured order ascending.
			string[] sortAr=grdMD.Sort.Split(' ');
			if(sortAr.Length>1)
				grdMD.DataSource=buildSearchRequest(reqParam,sortAr[0].Replace("___"," "),sortAr[1],false,false);
			else
				grdMD.DataSource=buildSearchRequest(reqParam,getOrder(),"asc",false,false);
		}
		
		private void grdMD_NeedRebind(Object sender, EventArgs e)
		{
			// On a first request Page_Load has already bound the grid, so only postbacks rebind
			// here.
			if(!IsPostBack)return;
			grdMD.DataBind();
			grdMD.RecordCount = _recordCount;
		
		}
		private void grdMD_SortCommand(Object sender, GridSortCommandEventArgs e)
		{
			// Only records the new sort; the data is rebuilt when the grid asks for its source.
			grdMD.Sort=e.SortExpression;
		}
		private void grdMD_PageIndexChanged(Object sender, GridPageIndexChangedEventArgs e)
		{
			grdMD.CurrentPageIndex=e.NewIndex;
		}
		private void grdMD_FilterCommand(Object sender, GridFilterCommandEventArgs e)
		{
			// The filter is kept in session so setSessionByUI can include it in the parameters
			// stored for export.
			Session[ZalneLix_MDPro_MD_Filter]=e.FilterExpression;
			buildSearchRequest(reqParam,getOrder(),"asc",false,false);
		}

        #endregion
		/// <summary>
		/// parses input parameter of search query strings and builds user list
		/// </summary>
		/// <param name="param">request query string</param>
		/// <returns>datatable with user data</returns>
		private DataTable buildSearchRequest(string param,string sortName,string sortDir,bool allData,bool noData)
		{
			
			//variables
			string search1name=null;
			// Each criterion has a name, value, operator and profile number. Criteria missing from
			// the request stay null, or 0 for the profile.
			string search2name=null;
			string search3name=null;
			string search1value=null;
			string search2value=null;
			string search3value=null;
			string search1operator=null;
			string search2operator=null;
			string search3operator=null;
			int search1prof=0;
			int search2prof=0;
			int search3prof=0;
			// Combines the three criteria with each other, using the "searchoperator" setting or
			// "OR".
			string mainOperator=getOperator();
			// Used as-is when allData is true, as in print and export; otherwise the values below
			// replace them.
			int pageSize=-1;
			int pageIndex=1;
			
			if(!allData)
			{
				pageSize=getPageSize();
				// The grid counts pages from zero and the provider from one, so grid page 0 is
				// requested as page 1.
				pageIndex=grdMD.CurrentPageIndex+1;
			}

			//get search parameters
			//parse string 

			string[] values=param.Split("|"[0]);
			// For example "a|b" fills criteria 1 and 2 and leaves criterion 3 unset; each segment
			// is decoded with the current thread culture.
			for(int i=0;i<values.Length;i++)
			{
				switch (i)
				{
					case 0:
						Utils.SetSearchVariables(values[i],ref search1name,ref search1value,ref search1operator,ref search1prof,System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
						break;
					case 1:
						Utils.SetSearchVariables(values[i],ref search2name,ref search2value,ref search2operator,ref search2prof,System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
						break;
					case 2:
						Utils.SetSearchVariables(values[i],ref search3name,ref search3value,ref search3operator,ref search3prof,System.Threading.Thread.CurrentThread.CurrentCulture.ToString());
						break;
				}
			}
			// noData overwrites the first criterion with userid = -1, whatever the request
			// carried.
			if (noData)
			{
				search1name="userid";
				search1prof=0;
				search1value="-1";
				search1operator="=";


			}
			return buildDataSource(search1name,search1value,search1operator,search1prof,search2name,search2value,search2operator,search2prof,search3name,search3value,search3operator,search3prof,mainOperator,pageSize,sortName,sortDir,pageIndex);
		}
		
		/// <summary>
		/// client templates for grid
		/// </summary>
		private void addClientTemplate()
		{
			//loading template
			ClientTemplate LoadingFeedbackTemplate = new ClientTemplate();
			// Templates are registered by ID on every Page_Load, and the grid refers to them by
			// those IDs.
			LoadingFeedbackTemplate.ID = "LoadingFeedbackTemplate";
			LoadingFeedbackTemplate.Text = Localization.GetString("Loading.Text", LocalResourceFile);
			grdMD.ClientTemplates.Add(LoadingFeedbackTemplate);
			
			//Slider template
			ClientTemplate SliderTemplate = new ClientTemplate();
			SliderTemplate.ID="SliderTemplate";
			// The "## ... ##" parts are grid client expressions; PageIndex is zero-based, hence
			// the + 1 to show "Page 1 of N".
			SliderTemplate.Text = 
				"<table cellspacing=\"0\" cellpadding=\"0\" border=\"0\">" +
				"<tr>" +
				"<td class=\"SliderPopup\" align=\"center\">" + Localization.GetString("Page.Text", LocalResourceFile)+" <b>## DataItem.PageIndex + 1 ##</b> "+Localization.GetString("Of.Text", LocalResourceFile)+" <b>## grid.PageCount ##</b></td>"+
				"</tr>" +
				"</table>"; 	
			grdMD.ClientTemplates.Add(SliderTemplate);
						
			ClientTemplate PagerTemplate = new ClientTemplate();
			PagerTemplate.ID = "PagerTemplate";
			// A single space gives the pager template almost no content.
			PagerTemplate.Text=" ";
			grdMD.ClientTemplates.Add(PagerTemplate);
		}
		
		#region Service methods
        /// <summary>
        /// A missing setting makes ToString throw, and the catch returns the same default of 15
        /// that LoadSettings uses.
        /// </summary>
        private int getPageSize()
		{
			try
			{
				return int.Parse(Settings["pagesize"].ToString());
			}
			catch
			{return 15;}
		}
		/// <summary>
		/// Distinct from _oper: this operator joins the search criteria, while _oper joins role
		/// filters.
		/// </summary>
		private string getOperator()
		{
			return (Settings["searchoperator"]!=null)?Settings["searchoperator"].ToString():"OR";
		}
		#endregion
		
		/// <summary>
		/// the main source builder routine
		/// </summary>
		private DataTable buildDataSource(string search1name,string search1value,string search1operator,int search1profile,string search2name,string search2value,string search2operator,int search2profile,
			string search3name,string search3value,string search3operator,int search3profile,string mainOperator,int pageSize,string sortName,string sortDir,int pageIndex)
		{
			
			// Fetches one page of user IDs and loads each user into a table of string columns. It
			// then rebuilds the grid's first level and copies the columns named in "txt" settings
			// into dtOut in their sorted order, so only those columns, plus the hidden id column,
			// are returned.
			DataProvider dp=DataProvider.Instance();
			
			

			//get SqlDataReader
			IDataReader dr=dp.MDPro_GetUsersQuick(PortalId,search1name,search1value,search1profile,search1operator,search2name,search2value,
				search2profile,search2operator,search3name,search3value,search3profile,search3operator,mainOperator,pageIndex,
				pageSize,TabModuleId,sortName,search2name,search3name,sortDir,ref _recordCount,"A","A","A");

			//read userids from datasource
			ArrayList userIDs=Utils.GetUserIDsFromDataReader(dr);
			// The reader is closed before the output parameter is read, because ADO.NET fills
			// output parameters only after the reader closes.
			dr.Close();
			
			// This read from the provider's command replaces the count passed back by ref.
			_recordCount=Convert.ToInt32(dp.Command().Parameters["@recordcount"].Value);
			
			DataTable dt=new DataTable("");

						//Init properties
			UserInfo user;
			ProfilePropertyDefinitionCollection cols=ProfileController.GetPropertyDefinitionsByPortal(PortalId,false,false);
			// Level 0 is kept here so it can be re-added once Levels is cleared further down.
			GridLevel gridLevel=grdMD.Levels[0];
			DotNetNuke.Security.Membership.MembershipProvider _membershipProv=DotNetNuke.Security.Membership.MembershipProvider.Instance();
			
			
			int idx=0;

			// Built-in user fields are visible by default (defaultReturn true), while profile
			// properties below are hidden unless enabled. AddColumns turns "User Name" into
			// "User___Name", which matches the row assignments further down.
			if(checkVisibility("UserID",true))
				dt.Columns.Add(AddColumns("UserID"));
			if(checkVisibility("User Name",true))
				dt.Columns.Add(AddColumns("User Name"));
			if(checkVisibility("Display Name",true))
				dt.Columns.Add(AddColumns("Display Name"));
			if(checkVisibility("Email",true))
				dt.Columns.Add(AddColumns("Email"));
			if(checkVisibility("Create Date",true))
				dt.Columns.Add(AddColumns("Create Date"));
			if(checkVisibility("LastLogin Date",true))
				dt.Columns.Add(AddColumns("LastLogin Date"));
			// The id column is always present and serves as the row key for the link helpers.
			dt.Columns.Add(AddColumns("id"));
			foreach(ProfilePropertyDefinition profileProperty in cols)
			{
				if(checkVisibility(profileProperty.PropertyName,false))
					dt.Columns.Add(AddColumns(profileProperty.PropertyName));
			}
			
			// Each question column is named "DR_" plus the question with spaces turned into
			// underscores, and the same name is used when rows are filled.
			if(Utils.IsDRIntegrate()!=0)
			{
				QuestionController obj=new QuestionController();
				ArrayList aList= obj.GetQuestions();
				foreach(QuestionInfo item in aList)
				{
					if(checkVisibility("DR_"+item.Question.Replace(" ","_"),true))
						dt.Columns.Add(AddColumns("DR_"+item.Question.Replace(" ","_")));
				}
			}
			
			ListController objctlListController=new ListController();
			
			// Each ID is loaded separately, and IDs that no longer resolve to a user are skipped.
			for(int idxU=0;idxU<userIDs.Count;idxU++)
			{
				user = _membershipProv.GetUser(PortalId,Convert.ToInt32(userIDs[idxU]));

				if(user!=null)
				{
					DataRow dr1 = dt.NewRow();
					dr1["id"] = user.UserID.ToString();
					if(checkVisibility("UserID",true))
						dr1["UserID"]=user.UserID;
					if(checkVisibility("User Name",true))
						dr1["User___Name"]=user.Username;
					if(checkVisibility("Display Name",true))
						dr1["Display___Name"]=user.DisplayName;
					if(checkVisibility("Email",true))
						dr1["Email"]=user.Email;
					if(checkVisibility("Create Date",true))
						dr1["Create___Date"]=user.Membership.CreatedDate.ToString("yyyy-MM-dd HH:mm");
					if(checkVisibility("LastLogin Date",true))
						dr1["LastLogin___Date"]=user.Membership.LastLoginDate.ToString("yyyy-MM-dd HH:mm");
					
					foreach(ProfilePropertyDefinition profileProperty in cols)
					{
						
						// The data type is looked up for every property of every user. When
						// several visible properties have the photo or video type, the last one
						// wins.
						ListEntryInfo objlstEntryInfo=objctlListController.GetListEntryInfo(profileProperty.DataType);
						//lets also check if it is required fields for photo gallery functionality
						if(objlstEntryInfo!=null)
							if(objlstEntryInfo.Value=="MyPix")
							{
								if(checkVisibility(profileProperty.PropertyName,false))
								{
									photoColumnName=profileProperty.PropertyName.Replace(" ","___");
								}
							}

						if(objlstEntryInfo!=null)
							if(objlstEntryInfo.Value=="MyVideo")
							{
								if(checkVisibility(profileProperty.PropertyName,false))
								{
									videoColumnName=profileProperty.PropertyName.Replace(" ","___");	
								}
							}
						if(checkVisibility(profileProperty.PropertyName,false))
						{
							//check role if this property will be displayed and check if property should be visible for current user 
							if(Utils.CheckSecurityVisible(profileProperty.PropertyName,user,UserInfo,PortalSettings.AdministratorRoleName) || Utils.GetSettings(Const._sett_Profile_View_Perm,Settings)!="1")
								dr1[profileProperty.PropertyName.Replace(" ","___")]=user.Profile.GetPropertyValue(profileProperty.PropertyName);
							else
								dr1[profileProperty.PropertyName.Replace(" ","___")]="";
						}
					}
					// Answers are fetched per user and per visible question; an empty response
					// leaves the cell null.
					if(Utils.IsDRIntegrate()!=0)
					{
						QuestionController obj=new QuestionController();
						ArrayList aList= obj.GetQuestions();
						foreach(QuestionInfo item in aList)
						{
							if(checkVisibility("DR_"+item.Question.Replace(" ","_"),true))
							{//name will be displayed for this question
								QuestionController objQCtrl=new QuestionController();
								QuestionInfo objQInfo=new QuestionInfo();
								objQInfo=objQCtrl.GetQuestionValue(item.DynamicQuestionID,user.UserID);
								if(objQInfo!=null)
								{
									if(objQInfo.Response.ToString()!="")
									dr1["DR_"+item.Question.Replace(" ","_")]=objQInfo.Response;	
								}
								
							}
						}	
					}
					
					dt.Rows.Add(dr1);
				}
			}

			//clear existing levels and columns
			grdMD.Levels.Clear();
			// Columns are rebuilt from scratch on every build, so level 0 ends up with only the
			// columns added below.
			grdMD.Levels.Add(gridLevel);
			gridLevel.Columns.Clear();

			DataTable dtOut=new DataTable();
			//now check and sort columns
			ArrayList attrs=new ArrayList();
			// Settings keys beginning "txt" name columns: "txtEmail" refers to column "Email".
			// Only visible ones are kept, then sorted by SettingsComparer.
			IDictionaryEnumerator myEnumerator = Settings.GetEnumerator();

			while ( myEnumerator.MoveNext() )
			{
				if (myEnumerator.Key.ToString().Substring(0,3)=="txt")
				{
					string colName=myEnumerator.Key.ToString().Substring(3);
					if(checkVisibility(colName,false))
					{
						SettingsObject item=new SettingsObject(myEnumerator.Key.ToString(),myEnumerator.Value.ToString());
						attrs.Add(item);
					
					}
				}
			}
			if(attrs.Count>0)
			{
				SettingsComparer cp=new SettingsComparer();
				attrs.Sort(cp);
			}
			
			//then list of userids
			GridColumn col=AddColumnsToGrid("id",gridLevel,0);
			// The id column goes first in the grid but stays hidden.
			col.Visible=false;

			//check if edit is visible
			if(Utils.IsEditEnabled(Settings))
			{
				// Action columns get fixed widths of 22, 34 and 58 pixels; passing 0 would make
				// AddColumnsToGrid read the width from settings instead.
				GridColumn action=AddColumnsToGrid(Localization.GetString("Edit.Text", LocalResourceFile),gridLevel,22);
				action.DataField="";
				action.AllowSorting=InheritBool.True;
				action.DataCellServerTemplateId="edittemplate";
			}
			if(Settings["detailview"]!=null)
			{
				if(Settings["detailview"].ToString()!="0")
				{
					GridColumn action=AddColumnsToGrid(Localization.GetString("Detail.Text", LocalResourceFile),gridLevel,34);
					action.DataField="";
					action.AllowSorting=InheritBool.True;
					action.DataCellServerTemplateId="detailtemplate";
				}
			}

			//add profile here
			if(Settings["DNNFusionLinks"]!=null)
			{
				if(Settings["DNNFusionLinks"].ToString()!="0")
				{
					GridColumn action=AddColumnsToGrid(Localization.GetString("MyProfile.Text", LocalResourceFile),gridLevel,58);
					action.DataField="";
					action.AllowSorting=InheritBool.True;
					action.DataCellServerTemplateId="DNNFusionLink";
				}
			}
			
			
			// Only columns with a "txt" setting reach dtOut, in sorted order, and each one gets a
			// matching grid column.
			for (idx=0; idx < attrs.Count; idx++)
			{
				string colName=((SettingsObject)attrs[idx]).Key.Substring(3);
				Utils.AddNewColumn(colName,dtOut,dt);
				GridColumn column=AddColumnsToGrid(colName,gridLevel,0);
				// Photo, video and Email columns render through their own server templates instead
				// of plain text.
				if(colName==photoColumnName)
				{
					column.DataCellServerTemplateId="photo";
				}
				else if(colName==videoColumnName)
				{
					column.DataCellServerTemplateId="video";
				}
				else if(colName=="Email")
				{
					column.DataCellServerTemplateId="myemail";
				}
			
			}
			
			//At the end add hidden columns
			Utils.AddNewColumn("id",dtOut,dt);
			
			// The id column added just above is always the last column of dtOut.
			return dtOut;
		}	
		
		#region UI Methods
		/// <summary>
		/// Scans the portal's tabs and keeps the last non-deleted tab named _tabEditName. It
		/// returns a link to that tab with UserId set when CheckEdit allows, or an empty string
		/// when it does not.
		/// </summary>
		public string GetUserProfileLink(string userId)
		{
			//check if a tab exists
			TabController objtab=new TabController();
			TabInfo objtabinfo=new TabInfo();
			TabCollection objtabs=objtab.GetTabsByPortal(PortalId);
			foreach(KeyValuePair<int,TabInfo> item in objtabs)
			{
				TabInfo itemContent=item.Value;
				if(itemContent.TabName==_tabEditName && !itemContent.IsDeleted)
					objtabinfo=itemContent;
			}
			if(!objtabinfo.IsDeleted)
			{
				string lnk="";
				if(Utils.CheckEdit(userId,UserInfo,PortalSettings.AdministratorRoleName,Settings))
					lnk=Globals.NavigateURL(objtabinfo.TabID,"","UserId="+userId);
				return lnk;

			}


			return null;
		}
		
		/// <summary>
		/// Returns the edit icon markup only when CheckEdit allows editing that user, and an empty
		/// string otherwise.
		/// </summary>
		public string GetIco(string userId)
		{
			if(Utils.CheckEdit(userId,UserInfo,PortalSettings.AdministratorRoleName,Settings))
				return "<img alt=\""+Localization.GetString("EditUser.Text", LocalResourceFile)+"\" border=\"0\" src=\""+ResolveUrl("images/edit.gif")+"\"/></a>";
			else
				return "";
		}
		public string getDetailIco(string userId)
		{
			return "<img alt=\""+Localization.GetString("UserDetail.Text", LocalResourceFile)+"\" border=\"0\" src=\""+ResolveUrl("images/user.gif")+"\"/></a>";
		}
		#endregion
		
		/// <summary>
		/// Reads the "chk" plus name setting. The text "True" makes a column visible, except "DR_"
		/// columns while integration is off. Any other value hides it, and a missing setting
		/// returns defaultReturn. For example, chkEmail="False" gives false.
		/// </summary>
		private bool checkVisibility(string name,bool defaultReturn)
		{
			
			if(Settings["chk"+name]!=null)
			{
				if(Settings["chk"+name].ToString()==true.ToString())
				{
					//check DR_ for DR attributes
					if( (Utils.IsDRIntegrate()==0) && name.Contains("DR_")  )
					{
						return false;
					}
					else
						return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return defaultReturn;
			}
				
		}
		/// <summary>
		/// checks if user is member of selected roles in module settings
		/// </summary>
		/// <param name="userId"></param>
		/// <returns>true or false</returns>
		private bool checkRoles(int userId)
		{
			// With AND the result starts true and each selected role must hold; with OR it starts
			// false and any selected role suffices. A matching "excluderole_" role returns false
			// regardless. For example, OR with no roles selected gives false.
			bool show=true;
			
			if(_oper=="OR")
				show=false;
				

			RoleController rc=new RoleController(); 
			IList<RoleInfo> roles=rc.GetRoles(PortalId);
			for(int i=0;i<roles.Count;i++)
			{
				if(Settings["role_"+roles[i].RoleName]!=null && Settings["role_"+roles[i].RoleName].ToString().ToUpper()==bool.TrueString.ToUpper())
				{
					if(_oper=="AND")
						show=show && IsInRole(userId,roles[i].RoleName,rc);
					else
						show=show || IsInRole(userId,roles[i].RoleName,rc);
				}
			}
			for(int i=0;i<roles.Count;i++)
			{
				if(Settings["excluderole_"+roles[i].RoleName]!=null && Settings["excluderole_"+roles[i].RoleName].ToString().ToUpper()==bool.TrueString.ToUpper())
				{
					if(IsInRole(userId,roles[i].RoleName,rc))
						return false;
				}
			}
			
			return show;
		}
		private bool IsInRole(int userId,string role,RoleController roleCtrl)
		{
			
			// Loads the user again from the controller on every call.
			UserInfo userInfo=UserController.GetUserById(PortalId,userId);
			return userInfo.IsInRole(role);
			
		}

		/// <summary>
		/// The column name uses "___" for spaces so it matches grid DataField names, and the
		/// caption is the localized name.
		/// </summary>
		private DataColumn AddColumns(string colName)
		{
			string name=colName.Replace(" ","___");
			DataColumn col= new DataColumn(name,typeof(string));
			col.Caption=getColumnName(colName);
			return col;
		}
		private string getColumnName(string colName)
		{
			return Utils.GetColumnLocalized(colName,PortalId,HttpContext.Current);
		}
		/// <summary>
		/// Returns 0 when the "txtColWidth" setting is missing, empty or not an integer, which
		/// leaves the width unset.
		/// </summary>
		private int getColumnWidth(string colName)
		{
			int width=0;
			if(Settings["txtColWidth"+colName]!=null)
				if(!string.IsNullOrEmpty(Settings["txtColWidth"+colName].ToString()))
					int.TryParse(Settings["txtColWidth"+colName].ToString(), out width);
			return width;
		}
		/// <summary>
		/// A positive width passed in wins; 0 falls back to the setting, and a result that is still
		/// 0 leaves the grid's own width. HTML content is disabled for the column.
		/// </summary>
		private GridColumn AddColumnsToGrid(string colName,GridLevel level,int width)
		{
			string name=colName.Replace(" ","___");
			GridColumn colGrid = new GridColumn();

			colGrid.DataField=name;
			colGrid.HeadingText=getColumnName(colName);
			colGrid.TextWrap=true;
			if(width==0)
				width=getColumnWidth(colName);
			if(width>0)
				colGrid.Width=width;
			colGrid.AllowGrouping=InheritBool.True;
			colGrid.IsSearchable=true;
			colGrid.AllowHtmlContent=InheritBool.False;
			level.Columns.Add(colGrid);
			return colGrid;
		}
		
		/// <summary>
		/// int.Parse throws on a non-numeric id.
		/// </summary>
		public string GetDetailLink(string id)
		{
			return global::ZalneLix.UserDirectoryManager.Utilities.Utils.GetDetailLink(int.Parse(id),this.PortalId,this.Settings,true,string.Empty);
		}
		public string GetMyProfileLink(string id)
		{
				return global::ZalneLix.UserDirectoryManager.Utilities.Utils.GetMyProfileLink(id);
		}
		
		/// <summary>
		/// Also sets grdMD.Sort to the column with no direction, so NeedDataSource later sees a
		/// single token and falls back here. A missing or hidden order column gives "userid".
		/// </summary>
		private string getOrder()
		{
			if(Settings["order"]!=null)
			{
				if(checkVisibility(Settings["order"].ToString(),false))
				{
					string orderByColumn=Settings["order"].ToString().Replace(" ","___");
					grdMD.Sort=orderByColumn;//settings setting as default value
					return orderByColumn;
				}
				else return "userid";
				
			}else return "userid";
		}

		/// <summary>
		/// Returns null when no photo column exists, the nophoto image tag when the property is
		/// empty, and the bare nophoto URL when the user is not found.
		/// </summary>
		public string GetPhotoLink(string userId)
		{
			if(photoColumnName==null)
				return null;
			else
			{
			
				UserController objuserCtrl=new UserController();
				UserInfo user=objuserCtrl.GetUser(PortalId,Int32.Parse(userId));
				string fullOutpt="";
				if(user!=null)
				{

					string link=user.Profile.GetPropertyValue(photoColumnName);
					if(!string.IsNullOrEmpty(link))
					{
						// Several photos separated by ';' become an openGallery function named
						// after the user id that passes every non-blank entry to Lightbox.open.
						// "Thumbnail" is removed from each entry to get the full-size path, and
						// the first non-blank entry becomes the shown image.
						if(link.Contains(";"))
						{
							char[] delimiter=new char[1] {';'};
							string[] photos=link.Split(delimiter);
							
							fullOutpt=fullOutpt + "<script type=\"text/javascript\">"+
							"function openGallery"+userId+"() {"+
							"return Lightbox.open([";
							int i=0;
							string firstPhoto="";
							foreach(string photo in photos)
							{
								if(photo==""||photo==" ")
								{
									continue;
								}
								if(i==0)
									firstPhoto=photo;
								fullOutpt=fullOutpt + "['"+HttpUtility.JavaScriptStringEncode(photo.Replace("Thumbnail",""))+"', '"+HttpUtility.JavaScriptStringEncode(Path.GetFileNameWithoutExtension(photo))+"'],";
								i=i+1;
							
							}
							// Drops the comma left after the last array entry.
							fullOutpt=fullOutpt.Remove(fullOutpt.Length-1);
							fullOutpt=fullOutpt + "], 0);"+
							"}"+
							"</script>"+
							"<a href=\"#\" onclick=\"return openGallery"+userId+"()\"><img src=\""+HttpUtility.HtmlAttributeEncode(firstPhoto)+"\"></a>";

						}
						else
						{
							//replace image name with thumbnails if it is there		
							string linkback=link.Replace(Path.GetFileName(link),"")+"Thumbnail/"+Path.GetFileName(link);
							fullOutpt=fullOutpt + "<script type=\"text/javascript\">"+
							"function openGallery"+userId+"() {"+
							"return Lightbox.open([['"+HttpUtility.JavaScriptStringEncode(link)+"', '"+HttpUtility.JavaScriptStringEncode(Path.GetFileNameWithoutExtension(link))+"']], 0);"+
							"}"+
							"</script>"+
							"<a href=\"#\" onclick=\"return openGallery"+userId+"()\"><img src=\""+HttpUtility.HtmlAttributeEncode(linkback)+"\"></a>";


						}
						return fullOutpt;
					}
					else
					{
						return "<img src=\""+ResolveUrl("images/nophoto.gif")+"\">";
					}
				}
				else return ResolveUrl("images/nophoto.gif");
			}
		}

		/// <summary>
		/// Returns null until buildDataSource has found a video column.
		/// </summary>
		public string GetVideoLinks(string userId)
		{
			if(videoColumnName==null)
				return null;
			else
			{
			
				UserController objuserCtrl=new UserController();
				UserInfo user=objuserCtrl.GetUser(PortalId,Int32.Parse(userId));
				return Utils.GetVidLinks(user);
			}
		}
		public string GetAudioLinks(string userId)
		{
			// Gated on videoColumnName, exactly like GetVideoLinks.
			if(videoColumnName==null)
				return null;
			else
			{
			
				UserController objuserCtrl=new UserController();
				UserInfo user=objuserCtrl.GetUser(PortalId,Int32.Parse(userId));
				return Utils.GetAudLinks(user);
			}
		}
		
		//script path
		public string ScriptPath()
		{
			// Swaps one module folder name for the other within this control's path.
			return ControlPath.Replace("ZalneLix.UDM.GridView","ZalneLix_MyPix");
		}
		#region lnkExport event
		
		/// <summary>
		/// Rebuilds every matching row with the grid's current sort, defaulting to "userid"
		/// ascending. It renders the rows as an HTML table and sends them as an .xls attachment
		/// named by the current tick count.
		/// </summary>
		private void lnkExport_Click(Object sender, EventArgs e)
		{
			DataGrid grdExport=new DataGrid();
			DataTable dt=null;
			
				string[] sortAr=grdMD.Sort.Split(' ');
				if(sortAr.Length>1)
					dt=buildSearchRequest(reqParam,sortAr[0].Replace("___"," "),sortAr[1],true,false);
				else
					dt=buildSearchRequest(reqParam,"userid","asc",true,false);
			foreach(DataColumn dc in dt.Columns)
			{
				// Only the built-in columns get their readable names back; profile columns keep
				// "___" in their headers.
				if(dc.ColumnName=="User___Name")
					dc.ColumnName="User Name";
				if(dc.ColumnName=="Display___Name")
					dc.ColumnName="Display Name";
				if(dc.ColumnName=="LastLogin___Date")
					dc.ColumnName="Last Login Date";
				if(dc.ColumnName=="Create___Date")
					dc.ColumnName="Create Date";
			}
			//remove id column
			dt.Columns.Remove("id");
			grdExport.DataSource=dt;
			grdExport.DataBind();
		
			Response.Clear();
			Response.AddHeader("content-disposition","attachment;filename="+DateTime.Now.Ticks+".xls");
			Response.Charset="";
			Response.Cache.SetCacheability(HttpCacheability.NoCache);
			Response.ContentType="application/vnd.xls";
			StringWriter stringWrite = new StringWriter();
			HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
			grdExport.RenderControl(htmlWrite);
			Response.Write(stringWrite.ToString());
			// Ending the response keeps the rest of the page from being rendered into the
			// download.
			Response.End();

		}
		#endregion
		#region IActionable Members

		/// <summary>
		/// Users with edit rights see settings and license actions. For an unregistered alias with
		/// an expired evaluation, the list is rebuilt to hold only the license action.
		/// </summary>
		public DotNetNuke.Entities.Modules.Actions.ModuleActionCollection ModuleActions
		{
			get
			{
				ModuleActionCollection actions = new ModuleActionCollection();
                actions.Add(GetNextActionID(), Localization.GetString("SettingsAction.Text", LocalResourceFile), "Edit", "", "", EditUrl("UDM_SearchResultSettings"), false, SecurityAccessLevel.Edit, true, false);
                actions.Add(GetNextActionID(), Localization.GetString("UILicence.Text", LocalResourceFile), "Licence", null, null, EditUrl("UILicence"), false, DotNetNuke.Security.SecurityAccessLevel.Edit, true, false);
				
				string url=this.Request.Url.AbsoluteUri;
				string strPortalAlias=ZalneLix.UserDirectoryManager.Utilities.Utils.ReturnAliasFromUrl(url,Request.Url.Scheme,true);
				if(!LicenseTools.IsDomainRegistered(strPortalAlias))
				{
					if(LicenseTools.IsEvaluationExpired(Request.Url.Host))
					{
						actions.Clear();
						actions = new ModuleActionCollection();
						actions.Add(GetNextActionID(), Localization.GetString("UILicence.Text", LocalResourceFile), "Licence", null, null, EditUrl("UILicence"), false, DotNetNuke.Security.SecurityAccessLevel.Edit, true, false);
						
					}
				}
				return actions;
				
				
			}
		}
		#endregion



	}
}
