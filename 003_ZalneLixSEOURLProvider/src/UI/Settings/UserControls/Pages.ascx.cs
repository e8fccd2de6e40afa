/*
 * Lets a portal administrator manage page redirect rules: choose a portal and a language, pick a
 * page in a tree of that portal's tabs, and list, add, edit or delete the rules for that page in a
 * grid. The selection lives in session state: PORTAL_ID holds the portal, TREE_TAB_ID holds the
 * page (also copied to RewriteToTabId), and SEOUP_LANG holds the chosen language. Most actions
 * arrive through the callback control as a keyword string, and each one ends by rendering the
 * placeholder back to the browser. Grid insert, update and delete events go through updateDb. Call
 * order matters: bindPortals sets the portal dropdown before the locale lists, the tree and the
 * grid are built from it, and buildGrid only assigns the data source, so DataBind must follow it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils.Tabs;
using ZalneLix.SEO.URLProvider.Utils.Tabs.Tree;

using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

using ZalneLix.UDM.ComponentArt.Web.UI.N2;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    /// <summary>
    /// A DotNetNuke module control. Its handlers are wired in InitializeComponent, which OnInit
    /// calls before Load runs.
    /// </summary>
    public class Pages : PortalModuleBase
    {
        protected string callBackError = "";

        #region Private Controls Constants

        /// <summary>
        /// Used both as a session key and as the marker that a callback parameter carries a portal
        /// id.
        /// </summary>
        private const string c_PORTAL_ID = "PORTAL_ID";
        /// <summary>
        /// Session key for the language the user picked. It is written by the PORTAL_ID callback
        /// and read by bindLanguages and returnSelectedLang.
        /// </summary>
        private const string c_SEOUP_LANG = "SEOUP_LANG";

        #endregion

        #region Controls

        /// <summary>
        /// Shows the inverse of the Active flag on the page's status-200 rule. CmdSaveClick writes
        /// the negation of this checkbox back.
        /// </summary>
        protected CheckBox _chbExcludePageRewrite;
        protected CheckBox _chkActive;
        protected CheckBox _chkPartlyUrl;
        protected LinkButton _cmdSave;
        protected DropDownList _ddlPortals;
        protected DropDownList _ddlRuleHttpStatus;
        protected Grid _grdRedirectRules;
        protected CallBack _pagesCallback;
        protected PlaceHolder _phPages;
        protected Panel _pnlInsertRule;
        protected ZalneLix.UDM.ComponentArt.Web.UI.N2.TreeView _tvTabs;
        protected TextBox _txtUrl;
        protected DropDownList _ddlLocale;
        protected DropDownList _ddlLanguages;

        #endregion

        protected void DropDownList1_SelectedIndexChanged(object sender, EventArgs e)
        {
            var caller = (DropDownList)sender;
        }

        #region Methods
        /// <summary>
        /// The base class runs first. InitializeComponent must run here, before Load, so that
        /// page_Load and the grid, tree and callback events are hooked up for the current request.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            base.OnInit(e);
            InitializeComponent();
            _tvTabs.AppKey = Consts.C_APP_KEY;
            _pagesCallback.AppKey = Consts.C_APP_KEY;
        }

        /// <summary>
        /// Server-side node selection. The whole branch is expanded, and only a node with a
        /// non-empty value is treated as a tab. Its value must be numeric, or Convert.ToInt32
        /// throws. The tab id goes into both session keys, and then the grid is rebuilt and bound
        /// for that tab.
        /// </summary>
        protected void TvTabsNodeSelected(object sender, TreeViewNodeEventArgs e)
        {
            e.Node.ExpandAll();
            if (e.Node.Value != string.Empty)
            {
                int intTabID = Convert.ToInt32(e.Node.Value);
                Session["TREE_TAB_ID"] = intTabID;
                Session["RewriteToTabId"] = intTabID;
                buildGrid();
                _grdRedirectRules.DataBind();
            }
        }

        /// <summary>
        /// Builds the list of portals the user may manage. Super users get every portal from
        /// UtilsConfig.GetPortals. Other users only get portals where GetUserRole finds them in
        /// that portal's administrator role.
        /// </summary>
        private void bindPortals()
        {
            var portalController = new PortalController();
            var roleController = new RoleController();
            var portal = new ArrayList();
            var _allPortals = UtilsConfig.GetPortals();
            //check if admin is super user, add to portal list
            if (UserInfo.IsSuperUser == false)
            {
                foreach (PortalInfo p in _allPortals)
                {
                   
                    var _uri = roleController.GetUserRole(p.PortalID, this.UserId, p.AdministratorRoleId);
                    if (_uri != null)
                    {
                        portal.Add(p);
                    }
                }
            }
            else
            {
                portal = _allPortals;
            }

            _ddlPortals.DataSource = portal;
            _ddlPortals.DataTextField = "PortalName";
            _ddlPortals.DataValueField = "PortalId";
            _ddlPortals.DataBind();
            // The session portal takes precedence over the portal the module runs in. For example,
            // with PortalId 0 and session "3", item "3" is selected if it is listed. If it is not
            // listed, nothing is marked selected and the session keeps "3".
            var _liPortalItem = _ddlPortals.Items.FindByValue(this.PortalId.ToString());
            if (Session[c_PORTAL_ID] != null)
            {
                _liPortalItem = _ddlPortals.Items.FindByValue(Session[c_PORTAL_ID].ToString());
            }
            if (_liPortalItem != null)
            {
                _liPortalItem.Selected = true;
                // On the first bind, the session is seeded with the selected portal. Later code
                // relies on this, for example the PORTAL_ID callback, which calls ToString on the
                // session value.
                if (Session[c_PORTAL_ID] == null)
                {
                    Session[c_PORTAL_ID] = _liPortalItem.Value;
                }
            }

            // A dropdown with one item never changes its selection, so a click handler calls the
            // client-side pagesPortalsChangeValue('a') instead.
            if (portal.Count == 1)
            {
                _ddlPortals.Attributes.Add("onclick", "pagesPortalsChangeValue('a') ");
            }
        }

        /// <summary>
        /// Only assigns the data source, so callers must call DataBind afterwards. With no
        /// TREE_TAB_ID in session, the grid's existing data source is left untouched.
        /// </summary>
        private void buildGrid()
        {
            var rrC = new RedirectRulesController();
            var domRedC = new DomainRedirectController();
            if (Session["TREE_TAB_ID"] != null)
            {
                int intTabID = Convert.ToInt32(Session["TREE_TAB_ID"]);
                ArrayList alTarget = rrC.GetByTabId(intTabID);

                _grdRedirectRules.DataSource = alTarget;
            }
        }

        #region Designer

        /// <summary>
        /// Wires every event handler for the control. It must run before Load so that page_Load is
        /// attached and the grid's NeedDataSource and NeedRebind requests reach buildGrid and
        /// DataBind.
        /// </summary>
        private void InitializeComponent() 
        {
            this.Load += new System.EventHandler(this.page_Load);
            this._grdRedirectRules.AppKey = Consts.C_APP_KEY;
            this._grdRedirectRules.NeedRebind += new Grid.NeedRebindEventHandler(OnNeedRebind);
            this._grdRedirectRules.NeedDataSource += new Grid.NeedDataSourceEventHandler(OnNeedDataSource);
            this._grdRedirectRules.PageIndexChanged += new Grid.PageIndexChangedEventHandler(OnPageChanged);
            this._grdRedirectRules.SortCommand += new Grid.SortCommandEventHandler(OnSort);
            this._grdRedirectRules.UpdateCommand += new Grid.GridItemEventHandler(this.grid1_UpdateCommand);
            this._grdRedirectRules.DeleteCommand += new Grid.GridItemEventHandler(this.grid1_DeleteCommand);
            this._grdRedirectRules.InsertCommand += new Grid.GridItemEventHandler(this.grid1_InsertCommand);
            this._grdRedirectRules.PageIndexChanged += new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.PageIndexChangedEventHandler(this._grdRedirectRules_PageIndexChanged);
            this._cmdSave.Click += new System.EventHandler(this.CmdSaveClick);
            this._ddlPortals.SelectedIndexChanged += new System.EventHandler(this.DdlPortalsSelectedIndexChanged);
            _tvTabs.NodeSelected += new ZalneLix.UDM.ComponentArt.Web.UI.N2.TreeView.NodeSelectedEventHandler(TvTabsNodeSelected);
            _grdRedirectRules.ItemContentCreated +=new ZalneLix.UDM.ComponentArt.Web.UI.N2.Grid.ItemContentCreatedEventHandler(GrdRedirectRules_ItemContentCreated);
            _pagesCallback.Callback += new ZalneLix.UDM.ComponentArt.Web.UI.N2.CallBack.CallbackEventHandler(pagesCallback_Callback);
        }

        private void _grdRedirectRules_PageIndexChanged(object sender, GridPageIndexChangedEventArgs e)
        {
            _grdRedirectRules.CurrentPageIndex = e.NewIndex;
        }

        /// <summary>
        /// Applies one grid row edit. The command string picks the branch, and any other string
        /// does nothing. Portal and tab ids come from session, not from the row. Convert.ToInt32
        /// turns a missing session value into 0.
        /// </summary>
        private void updateDb(GridItem item, string command)
        {
            var rrC = new RedirectRulesController();
            var objItem = new RedirectRulesInfo();
            var objDomRedirect = new DomainRedirectController();
            // Looks up DotNetNuke's default friendlyUrl provider and wraps it, so the UPDATE
            // branch can set its portal id.
            ProviderConfiguration _objProviderConfiguration = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
            Provider _objProvider = (Provider)_objProviderConfiguration.Providers[_objProviderConfiguration.DefaultProvider];
            var _ffUrl = new DNNFriendlyUrl(_objProvider);
            var subrules = new ZalneLix_SEOUP_SubRedirectRulesController();
            switch (command)
            {

                case "INSERT":
                    // An insert needs a selected page, so the method returns at once without one.
                    if (Session["TREE_TAB_ID"] == null)
                        return;

                    bool _validUrl = false;
                    if (_validUrl == true)
                    {
                        objItem.PortalId = Convert.ToInt32(Session[c_PORTAL_ID]);
                        objItem.TabId = Convert.ToInt32(Session["TREE_TAB_ID"]);                       
                        if (item["HttpStatus"].ToString() == string.Empty)
                        {
                            return;
                        }
                        objItem.HttpStatus = Convert.ToInt32(item["HttpStatus"]);
                        objItem.Active = Convert.ToBoolean(item["Active"]);
                        objItem.Url = item["Url"].ToString();
                        objItem.Auto = false;
                        objItem.Manual = true;
                        objItem.IsDeleted = Convert.ToBoolean(item["IsDeleted"]);
                        objItem.Hidden = Convert.ToBoolean(item["Hidden"]);
                        objItem.Disabled = Convert.ToBoolean(item["Disabled"]);

                        rrC.Add(objItem,false,"");
                        // Tree source choice, repeated throughout this control. With no session
                        // portal the tree uses the module's own portal. When session and dropdown
                        // differ, the dropdown wins, for example session "2" and dropdown "5" give
                        // portal 5's tabs. Otherwise the session portal is used. An empty dropdown
                        // value makes Convert.ToInt32 throw.
                        if (Session[c_PORTAL_ID] == null)
                        {
                            TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(this.PortalId,returnSelectedLang()), "TabID", "ParentId", "TabName");
                        }
                        else if (Convert.ToInt32(Session[c_PORTAL_ID]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                        {
                            TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue), returnSelectedLang()), "TabID", "ParentId", "TabName");
                        }
                        else if (Convert.ToInt32(Session[c_PORTAL_ID]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                        {
                            TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID]), returnSelectedLang()), "TabID", "ParentId", "TabName");
                        }
                        buildGrid();
                        _grdRedirectRules.DataBind();
                    }
                    break;
                case "UPDATE":
                    _ffUrl.PortalId = Convert.ToInt32(Session[c_PORTAL_ID]);

                    // The stored rule is loaded first, so fields the grid does not carry keep
                    // their saved values.
                    objItem = rrC.GetItem(Convert.ToInt32(item["RedirectId"]));
                    objItem.RedirectId = Convert.ToInt32(item["RedirectId"]);
                    objItem.PortalId = Convert.ToInt32(Session[c_PORTAL_ID]);
                    objItem.TabId = Convert.ToInt32(Session["TREE_TAB_ID"]);
                    objItem.HttpStatus = Convert.ToInt32(item["HttpStatus"]);
                    objItem.Active = Convert.ToBoolean(item["Active"]);
                    // A page keeps at most one status-200 rule. The current 200 rule for the tab
                    // is demoted to 301 before this one is saved. If the rule being edited was
                    // already that 200 rule, it is demoted and then overwritten with 200 by the
                    // Update that follows.
                    if (objItem.HttpStatus == 200)
                    {
                        //means that there is another entry in the list with the same tabid, status has to go to 301 onupdate.
                        var oldRedirect = rrC.GetByTabId_Status200(objItem.TabId);
                        if (oldRedirect != null)
                        {
                            oldRedirect.HttpStatus = 301;
                            rrC.Update(oldRedirect);
                        }
                    }
                    objItem.Url = item["Url"].ToString();
                    objItem.Auto = false;
                    objItem.Manual = true;
                    objItem.IsDeleted = Convert.ToBoolean(item["IsDeleted"]);
                    objItem.Hidden = Convert.ToBoolean(item["Hidden"]);
                    objItem.Disabled = Convert.ToBoolean(item["Disabled"]);

                   
                       rrC.Update(objItem);
                    


                    //this part takes care of updating child tabs
                    TabUtils.ReGenerateSubTabs(objItem.TabId,objItem.PortalId, false);

                    //Lets delete the subrule if it exists
                    subrules.Delete_ByRedirectId(objItem.RedirectId);
                    if (!string.IsNullOrEmpty(Convert.ToString(item["SubRuleUrl"])))
                    {
                        var subrule = new ZalneLix_SEOUP_SubRedirectRulesInfo();
                        subrule.RedirectId = objItem.RedirectId;
                        subrule.Url = item["SubRuleUrl"].ToString();
                        subrules.Add(subrule); //then create a sub rule
                    }

                    break;
                case "DELETE":
                    // Sub-rules are removed before their parent rule so that none is left pointing
                    // at a deleted RedirectId.
                    subrules.Delete_ByRedirectId( Convert.ToInt32(item["RedirectId"]));
                    rrC.Delete(Convert.ToInt32(item["RedirectId"]));
                    if (Session[c_PORTAL_ID] == null)
                    {
                        TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(this.PortalId, returnSelectedLang()), "TabID", "ParentId", "TabName");
                    }
                    else if (Convert.ToInt32(Session[c_PORTAL_ID]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue), returnSelectedLang()), "TabID", "ParentId", "TabName");
                    }
                    else if (Convert.ToInt32(Session[c_PORTAL_ID]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID]), returnSelectedLang()), "TabID", "ParentId", "TabName");
                    }
                    buildGrid();
                    _grdRedirectRules.DataBind();
                    break;

            }
        }

        /// <summary>
        /// Called when the grid asks for data. It only assigns the source; binding happens in
        /// OnNeedRebind.
        /// </summary>
        public void OnNeedDataSource(object sender, EventArgs oArgs)
        {
            buildGrid();
        }

        public void OnNeedRebind(object sender, EventArgs oArgs)
        {
            _grdRedirectRules.DataBind();
        }

        public void OnPageChanged(object sender, GridPageIndexChangedEventArgs oArgs)
        {
            _grdRedirectRules.CurrentPageIndex = oArgs.NewIndex;
        }

        /// <summary>
        /// Stores the sort expression on the grid. The rows are ordered on the next bind.
        /// </summary>
        public void OnSort(object sender, GridSortCommandEventArgs oArgs)
        {
            _grdRedirectRules.Sort = oArgs.SortExpression;
        }
        #endregion

        /// <summary>
        /// Passes the selected tab id and the negated exclude checkbox to SetActive. A checked box
        /// therefore sends false. Nothing happens when no page is selected.
        /// </summary>
        protected void CmdSaveClick(object sender, EventArgs e)
        {
            //added for treeview
            if (Session["TREE_TAB_ID"] != null)
            {
                int intTabId = Convert.ToInt32(Session["TREE_TAB_ID"]);
                DataProvider.Instance().ZalneLix_SEOUP_RedirectRules_SetActive(intTabId, !_chbExcludePageRewrite.Checked);              
            }
        }

        protected void DdlPortalsSelectedIndexChanged(object sender, EventArgs e)
        {
            // The session is written before the tree is built, so the session portal and the
            // dropdown agree.
            Session[c_PORTAL_ID] = _ddlPortals.SelectedValue;
            if (Session[c_PORTAL_ID] != null)
            {
                TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID].ToString()), returnSelectedLang()), "TabID", "ParentId", "TabName");
            }
        }

        protected void GrdRedirectRules_ItemContentCreated(object sender, GridItemContentCreatedEventArgs e)
        {
        }

        void grid1_DeleteCommand(object sender, GridItemEventArgs e)
        {
            updateDb(e.Item, "DELETE");
        }

        void grid1_InsertCommand(object sender, GridItemEventArgs e)
        {
            updateDb(e.Item, "INSERT");
        }

        /// <summary>
        /// After the row is saved, the portal list, tree and grid are rebuilt and the edited page's
        /// node is reselected. TREE_TAB_ID must be in session, or the ToString call on the node
        /// lookup throws.
        /// </summary>
        void grid1_UpdateCommand(object sender, GridItemEventArgs e)
        {
            updateDb(e.Item, "UPDATE");
            bindPortals();
            if (Session[c_PORTAL_ID] == null)
            {
                TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(this.PortalId, returnSelectedLang()), "TabID", "ParentId", "TabName");
            }
            else if (Convert.ToInt32(Session[c_PORTAL_ID]) != Convert.ToInt32(_ddlPortals.SelectedValue))
            {
                TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue), returnSelectedLang()), "TabID", "ParentId", "TabName");
            }
            else if (Convert.ToInt32(Session[c_PORTAL_ID]) == Convert.ToInt32(_ddlPortals.SelectedValue))
            {
                TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID]), returnSelectedLang()), "TabID", "ParentId", "TabName");
            }
            TreeViewNode _tvn = TreeUtils.FindTreeViewNode(_tvTabs.Nodes, Session["TREE_TAB_ID"].ToString());
            if (_tvn != null)
            {
                _tvTabs.SelectedNode = _tvn;
                _tvTabs.SelectedNode.ExpandAll();
            }
            buildGrid();
            _grdRedirectRules.DataBind();
        }


        
        /// <summary>
        /// Runs on every request. Any exception goes to DotNetNuke's module load exception handler,
        /// so the page does not fail.
        /// </summary>
        private void page_Load(object sender, EventArgs e)
        {
            try
            {
                _grdRedirectRules.ImagesBaseUrl = ResolveUrl("images/grid");
                _grdRedirectRules.PagerImagesFolderUrl = ResolveUrl("images/grid/pager");
                
                    _cmdSave.Text = Localization.GetString("cmdUpdate", this.LocalResourceFile);

                // The full bind only happens on the first request. Postbacks and callbacks rebuild
                // only what their own handlers need. bindPortals goes first because bindLocale,
                // bindLanguages and the tree choice all read the portal dropdown's selection.
                if (this.Page.IsPostBack == false && _pagesCallback.IsCallback == false)
                {
                    bindPortals();
                    bindLocale();
                    bindLanguages();
                    if (Session[c_PORTAL_ID] == null)
                    {
                        TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(this.PortalId, returnSelectedLang()), "TabID", "ParentId", "TabName");
                    }
                    else if (Convert.ToInt32(Session[c_PORTAL_ID]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue), returnSelectedLang()), "TabID", "ParentId", "TabName");
                    }
                    else if (Convert.ToInt32(Session[c_PORTAL_ID]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID]), returnSelectedLang()), "TabID", "ParentId", "TabName");
                    }
                    buildGrid();
                    _grdRedirectRules.DataBind();
                }
                // ControlPath is prepended only when it is missing, so repeated loads do not
                // prefix it twice.
                if (_tvTabs.LineImagesFolderUrl.IndexOf(this.ControlPath) == -1)
                {
                    _tvTabs.LineImagesFolderUrl = this.ControlPath + _tvTabs.LineImagesFolderUrl;
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Fills the locale list with the selected portal's enabled locales, showing the display
        /// text and using the locale key as the value. No item is selected here. It needs
        /// bindPortals first, or the empty SelectedValue makes Convert.ToInt32 throw.
        /// </summary>
        private void bindLocale()
        {
            _ddlLocale.Items.Clear();
            _ddlLocale.ClearSelection();
            var enabledlanguages = Localization.GetLocales(Convert.ToInt32(_ddlPortals.SelectedValue));
            foreach (KeyValuePair<string, Locale> key in enabledlanguages)
            {
                _ddlLocale.Items.Add(new ListItem(key.Value.Text, key.Key));
            }
        }

        /// <summary>
        /// Works like bindLocale, then restores the user's earlier language choice from session so
        /// that returnSelectedLang reads it back from the dropdown.
        /// </summary>
        private void bindLanguages()
        {
            _ddlLanguages.Items.Clear();
            _ddlLanguages.ClearSelection();
            var enabledlanguages = Localization.GetLocales(Convert.ToInt32(_ddlPortals.SelectedValue));
            foreach (KeyValuePair<string, Locale> key in enabledlanguages)
            {
                _ddlLanguages.Items.Add(new ListItem(key.Value.Text, key.Key));
            }

            if (Session[c_SEOUP_LANG] != null) // testing if language has been chosen by the user
            {
                UtilsConfig.DDLSelectItem(_ddlLanguages, Session[c_SEOUP_LANG].ToString());
            }
        }

        /// <summary>
        /// Each keyword is tested with IndexOf against the whole parameter rather than as one
        /// exclusive choice. Every block whose keyword occurs anywhere in the string runs, in the
        /// order written, and the placeholder is then rendered into the callback output.
        /// </summary>
        private void pagesCallback_Callback(object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.CallBackEventArgs e)
        {
            if (e.Parameter.IndexOf(c_PORTAL_ID) != -1)
            {
                // Expected form is "PORTAL_ID3|LANG:de-DE". That gives requestedPortalId "3" and
                // session language "de-DE". A portal id the user does not administer is ignored,
                // and the previous session portal stays.
                String[] idAndLanguage = e.Parameter.Split('|');
                string requestedPortalId = idAndLanguage[0].Replace(c_PORTAL_ID, string.Empty);
                if (isAdministeredPortal(requestedPortalId))
                {
                    Session[c_PORTAL_ID] = requestedPortalId;
                }
                if(idAndLanguage.Length > 1)
                {
                    Session[c_SEOUP_LANG] = idAndLanguage[1].Replace("LANG:", string.Empty); }
                
                // bindPortals runs before the tree so that a null session portal gets seeded. The
                // next line calls ToString on it.
                bindPortals();
                TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID].ToString()), returnSelectedLang()), "TabID", "ParentId", "TabName");
                bindLanguages();
            }
            if (e.Parameter.IndexOf("TREENODE_ID") != -1)
            {
                // For example, "TREENODE_ID42" gives "42". The node is selected in the existing
                // tree first. Because the tree is rebuilt below, the node is looked up and
                // selected again afterwards.
                string strTabId = e.Parameter.Replace("TREENODE_ID", string.Empty);
                TreeViewNode _tvn = TreeUtils.FindTreeViewNode(_tvTabs.Nodes, strTabId);
                if (_tvn != null)
                {
                    _tvTabs.SelectedNode = _tvn;
                    _tvTabs.SelectedNode.ExpandAll();
                }
                if (strTabId != string.Empty)
                {
                    int intTabId = Convert.ToInt32(strTabId);
                    Session["TREE_TAB_ID"] = intTabId;
                    Session["RewriteToTabId"] = intTabId;                    
                    bindPortals();
                    if (Session[c_PORTAL_ID] == null)
                    {
                        TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(this.PortalId, returnSelectedLang()), "TabID", "ParentId", "TabName");
                    }
                    else if (Convert.ToInt32(Session[c_PORTAL_ID]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue), returnSelectedLang()), "TabID", "ParentId", "TabName");
                    }
                    else if (Convert.ToInt32(Session[c_PORTAL_ID]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID]), returnSelectedLang()), "TabID", "ParentId", "TabName");
                    }
                    _tvn = TreeUtils.FindTreeViewNode(_tvTabs.Nodes, strTabId);
                    if (_tvn != null)
                    {
                        _tvTabs.SelectedNode = _tvn;
                        _tvTabs.SelectedNode.ExpandAll();
                        //updateexcludeBox 
                        RedirectRulesInfo _rri = new RedirectRulesController().GetByTabId_Status200(intTabId);
                        if (_rri != null)
                        {
                            _chbExcludePageRewrite.Checked = !_rri.Active;
                        }


                    }
                    buildGrid();
                    _grdRedirectRules.DataBind();
                    bindLanguages();
                }
            }
            // Refreshes the portals, tree, selected node and grid after grid changes on the
            // client. TREE_TAB_ID must be in session, or the node lookup's ToString call throws.
            if (e.Parameter.IndexOf("GRID") != -1)
            {
                
                bindPortals();
                if (Session[c_PORTAL_ID] == null)
                {
                    TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(this.PortalId, returnSelectedLang()), "TabID", "ParentId", "TabName");
                }
                else if (Convert.ToInt32(Session[c_PORTAL_ID]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                {
                    TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue), returnSelectedLang()), "TabID", "ParentId", "TabName");
                }
                else if (Convert.ToInt32(Session[c_PORTAL_ID]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                {
                    TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID]), returnSelectedLang()), "TabID", "ParentId", "TabName");
                }
                TreeViewNode _tvn = TreeUtils.FindTreeViewNode(_tvTabs.Nodes, Session["TREE_TAB_ID"].ToString());
                if (_tvn != null)
                {
                    _tvTabs.SelectedNode = _tvn;
                    _tvTabs.SelectedNode.ExpandAll();
                }
                buildGrid();
                _grdRedirectRules.DataBind();
                bindLanguages();
                
               
            }
            // Like GRID, but it also fills the locale list and shows the insert panel, which the
            // INSERT block hides again.
            if (e.Parameter.IndexOf("SHOW") != -1)
            {
                bindPortals();
                bindLocale(); // we need locals here
                if (Session[c_PORTAL_ID] == null)
                {
                    TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(this.PortalId, returnSelectedLang()), "TabID", "ParentId", "TabName");
                }
                else if (Convert.ToInt32(Session[c_PORTAL_ID]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                {
                    TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue), returnSelectedLang()), "TabID", "ParentId", "TabName");
                }
                else if (Convert.ToInt32(Session[c_PORTAL_ID]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                {
                    TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID]), returnSelectedLang()), "TabID", "ParentId", "TabName");
                }
                TreeViewNode _tvn = TreeUtils.FindTreeViewNode(_tvTabs.Nodes, Session["TREE_TAB_ID"].ToString());
                if (_tvn != null)
                {
                    _tvTabs.SelectedNode = _tvn;
                    _tvTabs.SelectedNode.ExpandAll();
                }
                buildGrid();
                _grdRedirectRules.DataBind();
                _pnlInsertRule.Visible = true;
                bindLanguages();

            }
            if (e.Parameter.IndexOf("INSERT") != -1)
            {

                // The payload is pipe-separated, and each part holds a control name followed by
                // its value. For example, "_txtUrl/old-page;" gives "/old-page". Every semicolon
                // in the part is removed, not only a trailing one. Parts that are missing keep
                // their defaults of empty or false, and the boolean parts must be "true" or
                // "false", or Convert.ToBoolean throws.
                var a_Params = e.Parameter.Replace("INSERT", string.Empty).Split("|".ToCharArray());
                string _locale = string.Empty;
                string _Url = string.Empty;
                string _HttpStatus = string.Empty;
                bool _Active = false;
                bool _isRegex = false;
                string _SubRuleUrl = string.Empty;
                foreach (string part in a_Params)
                {
                    if (part != string.Empty)
                    {
                        if (part.IndexOf("_ddlLocale") != -1)
                        {
                            _locale = part.Replace("_ddlLocale", string.Empty).Replace(";",string.Empty);
                        }
                        else if (part.IndexOf("_txtUrl") != -1)
                        {
                            _Url = part.Replace("_txtUrl", string.Empty).Replace(";", string.Empty);
                        }
                        else if (part.IndexOf("_txtSubRuleUrl") != -1)
                        {
                            _SubRuleUrl = part.Replace("_txtSubRuleUrl", string.Empty).Replace(";", string.Empty);
                        }
                        else if (part.IndexOf("_ddlRuleHttpStatus") != -1)
                        {
                            _HttpStatus = part.Replace("_ddlRuleHttpStatus", string.Empty).Replace(";", string.Empty);
                        }
                        else if (part.IndexOf("_chkActive") != -1)
                        {
                            _Active = Convert.ToBoolean(part.Replace("_chkActive", string.Empty).Replace(";", string.Empty));
                        }
                        else if (part.IndexOf("_chkPartlyUrl") != -1)
                        {
                            // The partly-URL checkbox value is what gets stored as the rule's
                            // regex flag.
                            _isRegex = Convert.ToBoolean(part.Replace("_chkPartlyUrl", string.Empty).Replace(";", string.Empty));
                        }
                    }
                }
                var _ruleController = new RedirectRulesController();
                var _newRule = new RedirectRulesInfo();
                _newRule.PortalId = Convert.ToInt32(Session[c_PORTAL_ID]);
                _newRule.TabId = Convert.ToInt32(Session["TREE_TAB_ID"]);
                // A rule is only created when an HTTP status was sent. Otherwise the block is
                // skipped and only the view is refreshed.
                if (_HttpStatus != string.Empty)
                {
                    var _PortalConfiguration = new ZalneLix.SEO.URLProvider.Config.PortalConfiguration();
                    var portalDefaultConfiguration = new PortalDefaultConfiguration();
                    var settingsFileName = UtilsConfig.ReturnPortalSettingsFileName(ZalneLix.SEO.URLProvider.Config.Consts._c_MODULE_NAME, _newRule.PortalId);
                    // The language format comes from the portal's settings file when it exists.
                    // Otherwise it comes from the module's default settings file. If neither file
                    // exists, a new PortalDefaultConfiguration supplies its own value.
                    if (File.Exists(settingsFileName) == true)
                    {
                        _PortalConfiguration =
                            (PortalConfiguration) UtilsConfig.Deserialize(settingsFileName, _PortalConfiguration);
                    }
                    else
                    {
                        _PortalConfiguration = null;
                    }
                    //Setting LANG param if configuration file is empty
                    if (_PortalConfiguration == null)
                    {
                        settingsFileName =
                            UtilsConfig.ReturnPortalDefaultSettingsFileName(Consts._c_MODULE_NAME);
                        if (File.Exists(settingsFileName) == true)
                        {
                            portalDefaultConfiguration = (PortalDefaultConfiguration) UtilsConfig.Deserialize(settingsFileName, portalDefaultConfiguration);
                        }
                    }
                    string defaultLanguageString = "";
                    if (_PortalConfiguration != null)
                    {
                        defaultLanguageString = _PortalConfiguration.FormatOfLanguageStringInURL;}
                    else
                    {
                        defaultLanguageString = portalDefaultConfiguration.FormatOfLanguageStringInURL;
                    }

                    _newRule.HttpStatus = Convert.ToInt32(_HttpStatus);
                    _newRule.Active = _Active;
                    _newRule.Url = _Url;
                    _newRule.Auto = false;
                    _newRule.Manual = true;
                    _newRule.IsDeleted = false;
                    _newRule.Hidden = false;
                    _newRule.Disabled =false;
                    _newRule.Locale = _locale;


                    //redirect url added!
                    int intReWriteRuleId = _ruleController.Add(_newRule, false, UtilsConfig.ReturnLangParam(defaultLanguageString, _locale)); //Rule ID

                    // The regex flag, sub-rule and child-page regeneration only run once the rule
                    // exists, because each one needs its id or its saved state.
                    if (intReWriteRuleId != -1)
                    {
                        //also update regex if it is
                        if (_isRegex == true)
                        {
                            // Only a true value is written, so a rule without the checkbox keeps
                            // whatever regex value Add stored.
                            DataProvider.Instance().ZalneLix_SEOUP_RedirectRules_SetIsRegex(intReWriteRuleId, _isRegex);
                        }

                        //and add the subrule
                        if (!string.IsNullOrEmpty(_SubRuleUrl))
                        {
                            var _subRuleController = new ZalneLix_SEOUP_SubRedirectRulesController();
                            var _subRule = new ZalneLix_SEOUP_SubRedirectRulesInfo();
                            _subRule.RedirectId = intReWriteRuleId;
                            _subRule.Url = _SubRuleUrl;
                            _subRuleController.Add(_subRule);
                        }
                        TabUtils.ReGenerateSubTabs(_newRule.TabId, _newRule.PortalId, false);
                    }
                }
                bindPortals();



                if (Session[c_PORTAL_ID] == null)
                {
                    TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(this.PortalId, returnSelectedLang()), "TabID", "ParentId", "TabName");
                }
                else if (Convert.ToInt32(Session[c_PORTAL_ID]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                {
                    TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue), returnSelectedLang()), "TabID", "ParentId", "TabName");
                }
                else if (Convert.ToInt32(Session[c_PORTAL_ID]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                {
                    TreeUtils.BuildCATreeView(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session[c_PORTAL_ID]), returnSelectedLang()), "TabID", "ParentId", "TabName");
                }
                TreeViewNode _tvn = TreeUtils.FindTreeViewNode(_tvTabs.Nodes, Session["TREE_TAB_ID"].ToString());
                if (_tvn != null)
                {
                    _tvTabs.SelectedNode = _tvn;
                    _tvTabs.SelectedNode.ExpandAll();
                }
                buildGrid();
                _grdRedirectRules.DataBind();
                _pnlInsertRule.Visible = false;
            }
            // Every callback renders the placeholder back, even when the parameter matches no
            // keyword.
            _phPages.RenderControl(e.Output);
        }

        /// <summary>
        /// Uses the same rule as bindPortals, so a callback can only select a portal the dropdown
        /// would list. A non-numeric id or an id not in the portal list gives false. Super users
        /// pass for any listed portal, and others need the portal's administrator role.
        /// </summary>
        private bool isAdministeredPortal(string portalId)
        {
            int intPortalId;
            if (!int.TryParse(portalId, out intPortalId))
            {
                return false;
            }
            var roleController = new RoleController();
            foreach (PortalInfo p in UtilsConfig.GetPortals())
            {
                if (p.PortalID == intPortalId)
                {
                    return UserInfo.IsSuperUser || roleController.GetUserRole(p.PortalID, this.UserId, p.AdministratorRoleId) != null;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the language used to filter the tree's tabs. With content localization off it
        /// returns an empty string. Otherwise the priority is the dropdown, then the session, then
        /// the thread culture. For example, with culture en-US, session "de-DE" and an empty
        /// dropdown, the result is "de-DE"; a dropdown value of "fr-FR" would win instead.
        /// </summary>
        private string returnSelectedLang()
        {
            if(!Host.EnableContentLocalization)
            {
                return String.Empty;
            }
            string strLocale = Thread.CurrentThread.CurrentCulture.Name;
            if (Session[c_SEOUP_LANG] != null) // testing if language has been chosen by the user
            {
                strLocale = Session[c_SEOUP_LANG].ToString();
            }
            if(!string.IsNullOrEmpty(_ddlLanguages.SelectedValue))
            {
                //default value setted again in dropdown
                strLocale = _ddlLanguages.SelectedValue;
            }
            return strLocale;
        }
        #endregion
    }
}
