/*
 * Lets portal administrators edit each page's name, title, keywords, description and sitemap
 * priority in a client-side grid. The constructor subscribes to the base class events that supply
 * localized grid messages, a script descriptor carrying the selected portal id, and the grid
 * script references. The browser script then calls the ControlMethod-marked GetPortalTabs and
 * SaveGridRow. The selected portal is kept in the "SEOPSPortalID" session entry, which is shared
 * with the import/export control, and SaveGridRow looks up tabs with that stored id rather than
 * with an id sent from the grid.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Collections.Generic;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using ZalneLix.SEO.URLProvider.Utils.Keywords;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{

    /// <summary>
    /// The attribute's string equals the Descriptor.Type assigned below, so both refer to the same
    /// client type name.
    /// </summary>
    [DotNetNuke.UI.Utilities.ControlMethodClassAttribute("CytaTec.SEOKeywords")]
    public class SEOKeywords : KeywdPortalModuleBase
    {
        #region Private methods
        /// <summary>
        /// The client sees the fetch button texts under "bFetchData.*" keys, even though the
        /// resource entries are named "btnFetchData.*".
        /// </summary>
        protected void KeywdPortalModuleBase_AddLocalizedMessages(Dictionary<string, string> Messages)
        {
            Messages["bFetchData.Initial"] = Localization.GetString("btnFetchData.Initial", this.LocalResourceFile);
            Messages["bFetchData.Refresh"] = Localization.GetString("btnFetchData.Refresh", this.LocalResourceFile);

            //Grid
            Messages["Column.TabName"] = Localization.GetString("Column.TabName", this.LocalResourceFile);
            Messages["Column.Title"] = Localization.GetString("Column.Title", this.LocalResourceFile);
            Messages["Column.Keywords"] = Localization.GetString("Column.Keywords", this.LocalResourceFile);
            Messages["Column.Description"] = Localization.GetString("Column.Description", this.LocalResourceFile);
            Messages["Column.Priority"] = Localization.GetString("Column.Priority", this.LocalResourceFile);
            Messages["Grid.Title"] = Localization.GetString("Grid.Title", this.LocalResourceFile);
        }

        /// <summary>
        /// PortalId is read through selectedPortalID, so a portal stored in session overrides the
        /// dropdown's current selection.
        /// </summary>
        protected void KeywdPortalModuleBase_AddScriptComponentDescriptors(System.Web.UI.ScriptComponentDescriptor Descriptor)
        {
            Descriptor.Type = "CytaTec.SEOKeywords";

            Descriptor.AddScriptProperty("PortalId", this.selectedPortalID.ToString());
        }

        /// <summary>
        /// References are added in list order: the grid locale file, then the grid library, then
        /// this control's own script.
        /// </summary>
        protected void KeywdPortalModuleBase_AddScriptReferences(List<ScriptReference> References)
        {
            References.Add(new ScriptReference(ControlPath + "jqgrid/js/i18n/grid.locale-en.js"));
            References.Add(new ScriptReference(ControlPath + "jqgrid/js/jquery.jqGrid.min.js"));
            References.Add(new ScriptReference(ControlPath + "js/SEOKeywords.ascx.js"));
        }
        #endregion

        #region Web Methods

        #region Get tabs
        /// <summary>
        /// Gets the portal's pages, then removes the direct children of the admin tab so that pages
        /// under admin do not appear in the grid. Only rows is set on the result. On any exception
        /// the error is logged and a new empty KeywdPagedResult is returned, so the caller gets a
        /// result instead of a fault.
        /// </summary>
        [DotNetNuke.UI.Utilities.ControlMethod]
        public KeywdPagedResult<KeywdTabInfo> GetPortalTabs(int portalId)
        {
            try
            {
                int adminTabId = new PortalController().GetPortal(portalId).AdminTabId;
                List<TabInfo> tabs =
					TabController.GetPortalTabs(portalId, adminTabId, false, string.Empty, true, false, false, true, true);
                
                List<TabInfo> hiddenTabs = TabController.GetTabsByParent(adminTabId, portalId);

                foreach (TabInfo tab in hiddenTabs)
                {
                    tabs.Remove(tab);
                }

                // Only shrinks the list's capacity after the removals and does not change its
                // contents.
                tabs.TrimExcess();

                KeywdPagedResult<KeywdTabInfo> result = new KeywdPagedResult<KeywdTabInfo>();
                result.rows = new List<KeywdTabInfo>();

                foreach (TabInfo tab in tabs)
                {
                    result.rows.Add(new KeywdTabInfo(tab.TabID, tab.SiteMapPriority, tab.TabName, tab.Title, tab.KeyWords, tab.Description));
                }
                return result;
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                return new KeywdPagedResult<KeywdTabInfo>();
            }
        }
        #endregion

        #endregion
        protected override void OnInit(EventArgs e)
        {
            this.initializeComponent();
            base.OnInit(e);
        }

        private void initializeComponent()
        {
            this._ddlPortals.SelectedIndexChanged += new EventHandler(this._ddlPortals_SelectedIndexChanged);
        }

        /// <summary>
        /// An empty selection is ignored, so the stored portal id only changes when a real portal
        /// value is chosen.
        /// </summary>
        private void _ddlPortals_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this._ddlPortals.SelectedValue != "")
            {
                this.selectedPortalID = int.Parse(this._ddlPortals.SelectedValue);
            }
        }

        /// <summary>
        /// Portals are bound only on the first load, while jQuery registration is requested on
        /// every request, postbacks included. Load failures go through the module load exception
        /// handling.
        /// </summary>
        private void page_Load(object sender, System.EventArgs e)
        {
            try
            {
                if (!this.IsPostBack)
                {
                    this.bindPortals();
                }
                jQuery.RequestRegistration();
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Uses the same rule as the import/export control: superusers get every portal, and other
        /// users get only the portals whose administrator role they hold. If the current portal is
        /// in the list, it is preselected and stored in session.
        /// </summary>
        private void bindPortals()
        {

            PortalController pc = new PortalController();
            RoleController rc = new RoleController();
            ArrayList alPortals = ZalneLix.SEO.URLProvider.Config.UtilsConfig.GetPortals();
            ArrayList editorPortals = new ArrayList();
            if (!UserInfo.IsSuperUser)
            {
                foreach (PortalInfo portal in alPortals)
                {
                    DotNetNuke.Entities.Users.UserRoleInfo rInfo = rc.GetUserRole(portal.PortalID, base.UserId, portal.AdministratorRoleId);
                    if (rInfo != null)
                    {
                        editorPortals.Add(portal);
                    }
                }
            }
            else
            {
                editorPortals = alPortals;
            }

            this._ddlPortals.DataSource = editorPortals;
            this._ddlPortals.DataTextField = "PortalName";
            this._ddlPortals.DataValueField = "PortalId";
            this._ddlPortals.DataBind();
            ListItem item = _ddlPortals.Items.FindByValue(this.PortalId.ToString());
            if (item != null)
            {
                item.Selected = true;
                this.selectedPortalID = this.PortalId;
            }
        }
        #region Protected Properties


        /// <summary>
        /// Session takes precedence. The dropdown value is parsed only when no "SEOPSPortalID"
        /// entry exists. The setter removes any old entry before adding the new value as a string.
        /// </summary>
        public int selectedPortalID
        {
            get
            {
                if (Session["SEOPSPortalID"] == null)
                {
                    return int.Parse(_ddlPortals.SelectedValue);
                }
                else
                {

                    return int.Parse(Session["SEOPSPortalID"].ToString());
                }
               
            }
            set
            {
                if (Session["SEOPSPortalID"] != null)
                {

                    Session.Remove("SEOPSPortalID");
                }
                Session.Add("SEOPSPortalID", value.ToString());
            }
        }


        #endregion
        #region ControlBindings
        protected System.Web.UI.WebControls.DropDownList _ddlPortals;


        /// <summary>
        /// This and the following control properties wrap the private fields declared after the
        /// constructor. Their setters carry MethodImplOptions.Synchronized.
        /// </summary>
        protected virtual System.Web.UI.WebControls.Image imgAjax
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._imgAjax;
            }
            [System.Diagnostics.DebuggerNonUserCode(), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                this._imgAjax = value;
            }
        }

        protected virtual System.Web.UI.HtmlControls.HtmlTable jqgrid
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._jqgrid;
            }
            [System.Diagnostics.DebuggerNonUserCode(), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                this._jqgrid = value;
            }
        }

        protected virtual System.Web.UI.HtmlControls.HtmlGenericControl jqpager
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._jqpager;
            }
            [System.Diagnostics.DebuggerNonUserCode(), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                this._jqpager = value;
            }
        }

        protected virtual System.Web.UI.WebControls.Label lblResponse
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._lblResponse;
            }
            [System.Diagnostics.DebuggerNonUserCode(), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                this._lblResponse = value;
            }
        }

        protected virtual System.Web.UI.WebControls.Panel pnl
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return this._pnl;
            }
            [System.Diagnostics.DebuggerNonUserCode(), System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                this._pnl = value;
            }
        }

       

        #endregion

        /// <summary>
        /// Updates one page from a grid row and returns true only when the tab is found and
        /// updated. It returns false when the tab is missing or any step throws, and the exception
        /// is logged. The decimal priority is converted to float, for example 0.5m becomes 0.5f.
        /// </summary>
        [DotNetNuke.UI.Utilities.ControlMethod]
        public bool SaveGridRow(int tabId, string name, string title, string description, string keywords, decimal priority)
        {
            bool result = false;
            try
            {
                TabController tc = new TabController();
                TabInfo tab = tc.GetTab(tabId, this.selectedPortalID, true);
                if (tab != null)
                {
                    tab.TabName = name;
                    tab.Title = title;
                    tab.Description = description;
                    tab.KeyWords = keywords;
                    tab.SiteMapPriority = Convert.ToSingle(priority); 
                    tc.UpdateTab(tab);
                    result = true;

                }
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
                result = false;
            }
            return result;
        }


        /// <summary>
        /// The constructor subscribes page_Load and the three base class events before any
        /// lifecycle event runs, and it records each instance as a WeakReference in the static list
        /// while holding its lock. The backing fields for the control properties follow on this
        /// line.
        /// </summary>
        private static List<WeakReference> __ENCList = new List<WeakReference>(); [System.Diagnostics.DebuggerNonUserCode()] public SEOKeywords() { this.Load += new System.EventHandler(this.page_Load); AddScriptComponentDescriptorsEvent += new AddScriptComponentDescriptorsEventHandler(this.KeywdPortalModuleBase_AddScriptComponentDescriptors); AddLocalizedMessagesEvent += new AddLocalizedMessagesEventHandler(this.KeywdPortalModuleBase_AddLocalizedMessages); AddScriptReferencesEvent += new AddScriptReferencesEventHandler(this.KeywdPortalModuleBase_AddScriptReferences); lock (__ENCList) { __ENCList.Add(new WeakReference(this)); } } private System.Web.UI.WebControls.Image _imgAjax; private System.Web.UI.HtmlControls.HtmlTable _jqgrid; private System.Web.UI.HtmlControls.HtmlGenericControl _jqpager; private System.Web.UI.WebControls.Label _lblResponse; private System.Web.UI.WebControls.Panel _pnl;
	
    }
}
