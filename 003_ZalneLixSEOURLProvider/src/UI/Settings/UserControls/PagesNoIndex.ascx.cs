/*
 * Shows a portal's pages as a checkable tree, marks the pages stored as noindex and lets an
 * administrator toggle them through client callbacks. page_Load fills the portal dropdown and
 * builds the tree only on first display. pagesCallback_Callback reads a marker plus an id from the
 * callback parameter, either switching portal or toggling a page, and always renders the
 * placeholder back as the callback output. Session carries the shared state between requests:
 * PORTAL_ID, the last selected tab under TREE_TAB_ID and RewriteToTabId, and the list of checked
 * tree values. Every place that picks a portal uses the module's own portal when PORTAL_ID is
 * unset, and otherwise the dropdown's selected value.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;

using ZalneLix.SEO.URLProvider.Config;

using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using ZalneLix.SEO.URLProvider.Utils.Tabs.Tree;
using TreeView = ZalneLix.UDM.ComponentArt.Web.UI.N2.TreeView;


namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    public class PagesNoindex : PortalModuleBase
    {
        /// <summary>
        /// Session key for the ArrayList of checked tree values, which TreeUtils.CheckNode updates
        /// on each toggle callback.
        /// </summary>
        const string _c_CheckedCategoriesValues = "CategoriesTree_CheckedValues";

        protected DropDownList _ddlPortals;
        protected DropDownList _ddlRuleHttpStatus;
        protected CallBack _pagesCallbackNI;
        protected PlaceHolder _phPages;
        protected TreeView _tvTabs;
        protected Panel _pnlError;
        protected Label _lblErrorMesage;
        protected System.Web.UI.WebControls.Image _imgInfoError;

        #region Event handlers
        override protected void OnInit(EventArgs e)
        {
            //
            // Required for Designer support.
            //
            InitializeComponent();
            base.OnInit(e);

            // The tree and the callback control get the same application key from Consts before
            // any load or callback handler runs.
            _tvTabs.AppKey = Consts.C_APP_KEY;
            _pagesCallbackNI.AppKey = Consts.C_APP_KEY;
        }

        private void InitializeComponent()
        {
          
            this.Load += new System.EventHandler(this.page_Load);
            _tvTabs.NodeSelected += new TreeView.NodeSelectedEventHandler(this.TvTabsNodeSelected);
            this._pagesCallbackNI.Callback += new ZalneLix.UDM.ComponentArt.Web.UI.N2.CallBack.CallbackEventHandler(this.pagesCallback_Callback);
        }

        
        /// <summary>
        /// Hides and clears the message panel on every request, so a message appears only in the
        /// response that set it.
        /// </summary>
        private void page_Load(object sender, System.EventArgs e)
        {
            try
            {
                _pnlError.Visible = false;
                _lblErrorMesage.Text = "";

                // Builds the tree only on a first GET; callbacks rebuild it themselves, and a
                // postback keeps it as it was.
                if (!this.Page.IsPostBack && !_pagesCallbackNI.IsCallback)
                {
                    string noindextabsString = "";
                    
                    bindPortals();
                    // bindPortals has already stored the module's portal in PORTAL_ID when the
                    // user may see it, so this branch runs only when that portal isn't listed. In
                    // the other two branches the dropdown value and the session value are either
                    // different, and the dropdown wins, or equal, so both load the dropdown's
                    // portal.
                    if (Session["PORTAL_ID"] == null)
                    {
                        // The noindex ids arrive as a colon-wrapped string such as ":5::7:" and
                        // are handed to the tree builder as the values to show as checked.
                        noindextabsString = getNoindexTabsByPortalId(PortalId);
                        TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(PortalId), "TabID", "ParentId", "TabName", noindextabsString);
                    }
                    else if ( Convert.ToInt32(Session["PORTAL_ID"]) != Convert.ToInt32(_ddlPortals.SelectedValue) )
                    {
                        noindextabsString = getNoindexTabsByPortalId(Convert.ToInt32(_ddlPortals.SelectedValue));
                        TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue)), "TabID", "ParentId", "TabName", noindextabsString);
                    }
                    else if (Convert.ToInt32(Session["PORTAL_ID"]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        noindextabsString = getNoindexTabsByPortalId(Convert.ToInt32(Session["PORTAL_ID"]));
                        TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session["PORTAL_ID"])), "TabID", "ParentId", "TabName", noindextabsString);
                    }
                }

                // Adds the ControlPath prefix only when the URL doesn't already contain it, so
                // repeated loads don't stack the prefix.
                if (_tvTabs.LineImagesFolderUrl.IndexOf(ControlPath) == -1)
                {
                    _tvTabs.LineImagesFolderUrl = ControlPath + _tvTabs.LineImagesFolderUrl;
                }
                _tvTabs.ExpandAll();
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }

        /// <summary>
        /// The parameter is a marker followed by an id, e.g. "PORTAL_ID3" or "TREENODE_ID42".
        /// Removing the marker leaves "3" or "42". The two checks are independent, so a parameter
        /// holding both markers runs both blocks.
        /// </summary>
        private void pagesCallback_Callback(object sender, ZalneLix.UDM.ComponentArt.Web.UI.N2.CallBackEventArgs e)
        {
            try
            {
                string noindextabsString = "";
                #region "Changes portal"
                if (e.Parameter.IndexOf("PORTAL_ID") != -1)
                {
                    string requestedPortalId = e.Parameter.Replace("PORTAL_ID", string.Empty);
                    bindPortals();
                    // Only portals that bindPortals listed for this user are accepted. Any other
                    // id throws, and the catch below shows the message in the panel.
                    ListItem requestedPortalItem = _ddlPortals.Items.FindByValue(requestedPortalId);
                    if (requestedPortalItem == null)
                    {
                        throw new ArgumentException("Invalid portal", "PORTAL_ID");
                    }
                    // Stores the string value of the list item; every reader goes through
                    // Convert.ToInt32.
                    Session["PORTAL_ID"] = requestedPortalItem.Value;
                    _ddlPortals.ClearSelection();
                    requestedPortalItem.Selected = true;
                    noindextabsString = getNoindexTabsByPortalId(Convert.ToInt32(Session["PORTAL_ID"]));
                    TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session["PORTAL_ID"].ToString())), "TabID", "ParentId", "TabName", noindextabsString);
                }

                
                #endregion

                #region "Selected node"
                // Toggling a page: select and expand the node, remember the tab in session,
                // rebuild the tree, let CheckNode change the checked list, then rebuild again from
                // stored data and drop the cached noindex list.
                if (e.Parameter.IndexOf("TREENODE_ID") != -1)
                {
                    string tabId = e.Parameter.Replace("TREENODE_ID", string.Empty);
                    TreeViewNode tvn = TreeUtils.FindTreeViewNode(_tvTabs.Nodes, tabId);
                    if (tvn != null)
                    {
                        _tvTabs.SelectedNode = tvn;
                        _tvTabs.SelectedNode.ExpandAll();
                    }

                    // An empty id skips the session update and the first rebuild. A non-numeric id
                    // makes Convert.ToInt32 throw, which the catch reports.
                    if (tabId != string.Empty)
                    {
                        int tabId2 = System.Convert.ToInt32(tabId);
                        Session["TREE_TAB_ID"] = tabId2;
                        Session["RewriteToTabId"] = tabId2;
                        // The node is looked up again after the rebuild, because BuildCATreeViewEx
                        // refills _tvTabs.Nodes and the node found earlier no longer belongs to
                        // the tree.
                        bindPortals();
                        if (Session["PORTAL_ID"] == null)
                        {
                            noindextabsString = getNoindexTabsByPortalId(PortalId);
                            TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(PortalId), "TabID", "ParentId", "TabName", noindextabsString);
                        }
                        else if (Convert.ToInt32(Session["PORTAL_ID"]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                        {
                            noindextabsString = getNoindexTabsByPortalId(Convert.ToInt32(_ddlPortals.SelectedValue));
                            TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue)), "TabID", "ParentId", "TabName", noindextabsString);
                        }
                        else if (Convert.ToInt32(Session["PORTAL_ID"]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                        {
                            noindextabsString = getNoindexTabsByPortalId(Convert.ToInt32(Session["PORTAL_ID"]));
                            TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session["PORTAL_ID"])), "TabID", "ParentId", "TabName", noindextabsString);
                        }
                        tvn = TreeUtils.FindTreeViewNode(_tvTabs.Nodes, tabId);
                        if (tvn != null)
                        {
                            _tvTabs.SelectedNode = tvn;
                            _tvTabs.SelectedNode.ExpandAll();
                        }
                    }

                   


                    // The checked list survives across callbacks in session and starts empty on
                    // the first toggle.
                    ArrayList checkedValues;
                    ArrayList firstNodes = new ArrayList();
                    if (Session[_c_CheckedCategoriesValues] != null)
                    {
                        checkedValues = (ArrayList)Session[_c_CheckedCategoriesValues];
                    }
                    else
                    {
                        checkedValues = new ArrayList();
                    }

                    // Resolves the portal by the same rule as the rebuilds, so CheckNode works on
                    // the portal the tree was built from.
                    int portalIdTree = -1;
                    if (Session["PORTAL_ID"] == null)
                    {
                        portalIdTree = this.PortalId;
                    }
                    else if (Convert.ToInt32(Session["PORTAL_ID"]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        portalIdTree = Convert.ToInt32(_ddlPortals.SelectedValue);
                    }
                    else if (Convert.ToInt32(Session["PORTAL_ID"]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        portalIdTree = Convert.ToInt32(Session["PORTAL_ID"]);
                    }
                    // CheckNode receives the checked list by ref. Whatever list it leaves there is
                    // stored back in session on the next line.
                    TreeUtils.CheckNode(ref checkedValues, _tvTabs.Nodes, e.Parameter.Replace("TREENODE_ID", string.Empty), true, true, true, false, ref firstNodes
                        , portalIdTree);
                    Session[_c_CheckedCategoriesValues] = checkedValues;

                    // Rebuilds after CheckNode from a fresh noindex query, so the checks shown
                    // come from the data provider rather than from the tree as it was before the
                    // toggle.
                    if (Session["PORTAL_ID"] == null)
                    {
                        noindextabsString = getNoindexTabsByPortalId(PortalId);
                        TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(PortalId), "TabID", "ParentId", "TabName", noindextabsString);
                    }
                    else if (Convert.ToInt32(Session["PORTAL_ID"]) != Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        noindextabsString = getNoindexTabsByPortalId(Convert.ToInt32(_ddlPortals.SelectedValue));
                        TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(_ddlPortals.SelectedValue)), "TabID", "ParentId", "TabName", noindextabsString);
                    }
                    else if (Convert.ToInt32(Session["PORTAL_ID"]) == Convert.ToInt32(_ddlPortals.SelectedValue))
                    {
                        noindextabsString = getNoindexTabsByPortalId(Convert.ToInt32(Session["PORTAL_ID"]));
                        TreeUtils.BuildCATreeViewEx(_tvTabs, TreeUtils.GetTabsOfPortal(Convert.ToInt32(Session["PORTAL_ID"])), "TabID", "ParentId", "TabName", noindextabsString);
                    }
                   
                    tvn = TreeUtils.FindTreeViewNode(_tvTabs.Nodes, tabId);
                    if (tvn != null)
                    {
                        _tvTabs.SelectedNode = tvn;
                    }
                    _tvTabs.ExpandAll();
                    _pnlError.Visible = true;
                    _lblErrorMesage.Text = "Process completed successfully";
                    _imgInfoError.ImageUrl = "~/images/green-ok.gif";
                    // Removes the cache entry under this key so it isn't served unchanged after
                    // the toggle.
                    if (HttpContext.Current.Cache["ZALNELIX_SEOEUP_tabNoindex_Cache"] != null)
                    {
                        HttpContext.Current.Cache.Remove("ZALNELIX_SEOEUP_tabNoindex_Cache");
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // A failure uses the same panel as success, but with the error text and the red
                // icon, and is also logged.
                _pnlError.Visible = true;
                _lblErrorMesage.Text = ex.Message;
                _imgInfoError.ImageUrl = "~/images/red-error.gif";
                Exceptions.LogException(ex);
            }
            finally
            {
                // Runs whether or not an error occurred, so the client always gets the
                // placeholder's markup, including the message panel.
                _phPages.RenderControl(e.Output);
            }
        }


        /// <summary>
        /// Handles a server-side node selection by expanding the node and storing its tab id under
        /// the same two session keys the callback uses. Nodes with an empty value are skipped.
        /// </summary>
        protected void TvTabsNodeSelected(object sender, TreeViewNodeEventArgs e)
        {
            e.Node.ExpandAll();
            if (e.Node.Value != string.Empty)
            {
                int tabId = System.Convert.ToInt32(e.Node.Value);
                Session["TREE_TAB_ID"] = tabId;
                Session["RewriteToTabId"] = tabId;
            }

        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Superusers see every portal from UtilsConfig.GetPortals. Other users see only the
        /// portals where GetUserRole finds them in that portal's administrator role. Items are
        /// added to the dropdown without clearing what it already holds.
        /// </summary>
        private void bindPortals()
        {
            PortalController pc = new PortalController();
            ArrayList alPortals = UtilsConfig.GetPortals();

            ArrayList alPortalsAux = new ArrayList();

            RoleController rc = new RoleController();
            if (!UserInfo.IsSuperUser)
            {
                foreach (PortalInfo objPortal in alPortals)
                {
                    UserRoleInfo objUserRole = rc.GetUserRole(objPortal.PortalID, UserId, objPortal.AdministratorRoleId);
                    if (objUserRole != null)
                    {
                        //user has admin rights
                        alPortalsAux.Add(objPortal);
                    }
                }
            }
            else
            {
                alPortalsAux = alPortals;
            }
            foreach (PortalInfo objPortal in alPortalsAux)
            {
                _ddlPortals.Items.Add(new ListItem(objPortal.PortalID + " - " + objPortal.PortalName, objPortal.PortalID.ToString()));
            }

            // A portal in session overrides the module's portal. If the session portal isn't in
            // the list, indexTabItem becomes null and no item is explicitly selected, even when
            // the module's portal is listed.
            ListItem indexTabItem = _ddlPortals.Items.FindByValue(PortalId.ToString());

            if (Session["PORTAL_ID"] != null)
            {
                indexTabItem = _ddlPortals.Items.FindByValue(Session["PORTAL_ID"].ToString());
            }


            if (indexTabItem != null)
            {
                indexTabItem.Selected = true;
                // PORTAL_ID is set only when it is still unset, and then to the module's own
                // portal, found above.
                if (Session["PORTAL_ID"] == null)
                {
                    Session["PORTAL_ID"] = indexTabItem.Value;
                }
            }

            // With exactly one portal listed, clicking the dropdown calls the client function
            // pagesPortalsChangeValue('a').
            if (alPortalsAux.Count == 1)
                _ddlPortals.Attributes.Add("onclick", "pagesPortalsChangeValue('a') ");
        }

      
        /// <summary>
        /// Get noindex tabs string of portal
        /// </summary>
        /// <param name="portalId"></param>
        /// <returns></returns>
        public static string getNoindexTabsByPortalId(int portalId)
        {
            // Wraps each TabId row in colons. Rows 5 and 7 give ":5::7:", and no rows give "". A
            // search for ":5:" then matches 5 but not 15 or 57.
            string noindextabsString = "";
            IDataReader dr = DataProvider.Instance().ZalneLix_SEOUP_TabsNoIndexGetByPortalId(portalId);
            DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dr);

            foreach (DataRow dRow in dt.Rows)
            {
                noindextabsString = noindextabsString + ":" + dRow["TabId"] + ":";
            }

            return noindextabsString;
        }

        #endregion



    }
}
