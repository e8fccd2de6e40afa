/*
 * Lists every schedule in a Telerik-based DnnGrid. Page_Load creates the ASControl used for data
 * access and binds the grid on first display. After that the grid asks for data through
 * NeedDataSource, while paging rebinds explicitly. The module menu gets one entry, which leads to
 * the ASSettings control.
 */
using System;
using System.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Common;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Services.Search;
using DotNetNuke.Services.Localization;
using System.Collections;
using Telerik.Web.UI;
using DotNetNuke.Services.Exceptions;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Reflection;
using ZalneLix.QueryManager.Business;

namespace ZalneLix.AdvancedScheduler
{
	/// <summary>
	/// Shows the list of schedules in a grid
	/// </summary>
	public class ASView : PortalModuleBase, IActionable, IPortable, ISearchable
	{
		protected System.Web.UI.WebControls.Panel pnlMessage;
		protected DotNetNuke.Web.UI.WebControls.DnnGrid dgSchedules;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.LinkButton LinkButton1;

		Pair filterPair = null;
		string filterBox = null;

		#region Event Handlers
		/// <summary>
		/// Created on each load and used by bindSchedules, so bindSchedules depends on Page_Load
		/// having run first.
		/// </summary>
		private ASControl _ctl;

		/// <summary>
		/// Page_Load runs when the control is loaded
		/// </summary>
		private void Page_Load(System.Object sender, System.EventArgs e)
		{
			try
			{
				_ctl = new ASControl();

				if (!Page.IsPostBack)
				{
					bindSchedules(false);
				}
			}
			catch (Exception exc)		//Module failed to load
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}

		}

		#endregion

		#region GridHelpers
		/// <summary>
		/// bindSchedules updates the state of the grid
		/// </summary>
		private void bindSchedules(bool callFromNeedResource)
		{
			// Loads all schedules each time; VirtualItemCount is set to the full count, so the
			// grid pages over the whole list.
			ArrayList myAL = _ctl.GetAll();

			//query the data
			dgSchedules.DataSource = myAL;
			dgSchedules.VirtualItemCount = myAL.Count;

			//dont bind, we're doing ajax
			if (!callFromNeedResource) dgSchedules.DataBind();
		}

		#endregion

		#region Optional Interfaces


		public ModuleActionCollection ModuleActions
		{
			get
			{
				ModuleActionCollection Actions = new ModuleActionCollection();
				// An EditContent action, shown to users with Edit access, that opens the
				// ASSettings control for this module.
				Actions.Add(GetNextActionID(), Localization.GetString("ASSettings.Text", LocalResourceFile), ModuleActionType.EditContent, "", "", EditUrl("ASSettings"), false, SecurityAccessLevel.Edit, true, false);
				return Actions;
			}
		}

		public string ExportModule(int moduleID)
		{
			return null;
		}

		public void ImportModule(int moduleID, string content, string version, int userId)
		{
		}

		public SearchItemInfoCollection GetSearchItems(DotNetNuke.Entities.Modules.ModuleInfo modInfo)
		{
			return null;
		}

		#endregion

		#region Web Form Designer generated code

		/// <summary>
		/// OnInit runs when the control is initialized and sets up the event handler code
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//这个控件通过'ASP.net Web窗体设计器'控件被设计   
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// InitializeComponent inializes all the event handlers and inits the element states
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
			dgSchedules.PageIndexChanged += new GridPageChangedEventHandler(dgSchedules_PageIndexChanged);
			dgSchedules.NeedDataSource += new GridNeedDataSourceEventHandler(dgSchedules_NeedDataSource);
			dgSchedules.ItemCommand += new GridCommandEventHandler(dgSchedules_ItemCommand);
		}

		#endregion

		private void dgSchedules_ItemCommand(object sender, GridCommandEventArgs e) //for filtering
		{
			if (e.CommandName == "Filter")
			{
				filterPair = (Pair)e.CommandArgument;
				// The pair's second element names the filtered column, and the first control in
				// that column's filter cell is read as a TextBox.
				TextBox myTB = (e.Item as GridFilteringItem)[filterPair.Second.ToString()].Controls[0] as TextBox;

				filterBox = myTB.Text;

				// Kept in ViewState so the filter survives postbacks.
				ViewState.Add("filterUsersPair", filterPair);
				ViewState.Add("filterBoxUsers", filterBox);
			}

		}

		private void dgSchedules_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
		{
			// The current sort expressions are saved before rebinding; bindSchedules(true) only
			// sets the data source, since the grid binds itself in this event.
			ViewState["gridSortString"] = dgSchedules.MasterTableView.SortExpressions.GetSortString();
			bindSchedules(true);
		}

		private void dgSchedules_PageIndexChanged(object sender, GridPageChangedEventArgs e)
		{
			// The new page index is applied before rebinding so that DataBind shows the requested
			// page.
			dgSchedules.CurrentPageIndex = e.NewPageIndex;
			this.bindSchedules(false);
		}

	}
}
