/*
 * Builds the module's main view in OnInit. It records the current request context in session,
 * draws one link per tab, and loads the sub-controls of the selected tab only. The selected tab
 * comes from the tab query-string value and is remembered in session, so postbacks and visits
 * without the value keep it. The sub-controls are added during Init with fixed IDs, so ASP.NET can
 * restore their view state and route their postback events when they are rebuilt the same way on
 * every request.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.Tools.Licensing;

namespace ZalneLix.UMS.UI.UserControls
{
    /// <summary>
    /// The module's main view: sets the session state that the sub-controls and services read (trial, portal, page,
    /// user, locale, available portals) and shows the sub-controls of the selected tab.
    /// </summary>
    public class UMS_Main : PortalModuleBase
    {
        protected PlaceHolder _phTabLinks;
        protected Panel _pnlTab;
        protected PlaceHolder _phTab;

        /// <summary>
        /// The tabs: their name, then the sub-controls they show (paths under the module folder).
        /// </summary>
        private static readonly string[][] _tabs = new string[][]
        {
            new string[] { "tabUsers", "UI/UserControls/UMS_Users.ascx", "UI/UserControls/UMS_Actions.ascx" },
            new string[] { "tabRoles", "UI/UserControls/UMS_Roles.ascx" },
            new string[] { "tabImport", "UI/UserControls/UMS_Import.ascx", "UI/UserControls/UMS.SqlImport.ascx" },
            new string[] { "tabExport", "UI/UserControls/UMS_Export.ascx", "UI/UserControls/UMS_ExportTemplates.ascx" },
            new string[] { "tabTasks", "UI/UserControls/UMS_Tasks.ascx" },
            new string[] { "tabImportAudit", "UI/UserControls/UMS_ImportAudit.ascx" },
            new string[] { "tabQueries", "UI/UserControls/QueryActions/UMS_QM_Queries.ascx", "UI/UserControls/QueryActions/UMS_Queries_2.ascx" },
            new string[] { "tabScheduler", "UI/UserControls/UMS_AdvScheduleLog.ascx" },
            new string[] { "tabAdmin", "UI/UserControls/UMS_Globals.ascx", "UI/UserControls/UMS_Security.ascx", "UI/UserControls/UMS_AuditSettings.ascx" },
            new string[] { "tabMappingTemplates", "UI/UserControls/UMS_MappingTemplates.ascx", "UI/UserControls/UMS_MappingTemplatesEx.ascx" },
            new string[] { "tabLicence", "UI/UILicence.ascx" }
        };

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The session counts as a trial whenever no stored domain is Registered. This reads
            // the cached map, so it can lag a change by up to 15 minutes.
            Session[Consts.SESSKEY_IS_TRIAL] = !LicenseTools.IsAnyDomainRegistered();
            // The portal id is set only when the session has none, so a value already in session
            // is kept rather than reset to this page's portal.
            if (Session[Consts.SESSKEY_CURRENT_PORTAL_ID] == null)
            {
                Session[Consts.SESSKEY_CURRENT_PORTAL_ID] = PortalId.ToString();
            }
            Session[Consts.SESSKEY_CURRENT_TAB_ID] = TabId.ToString();
            Session[Consts.SESSKEY_CURRENT_USER_ID] = UserId.ToString();
            Session[Consts.SESSKEY_CURRENT_LOCALE] = Localization.GetPageLocale(PortalSettings).Name;
            // Superusers get "ALL", and everyone else gets only the current portal id.
            Session[Consts._sess_Available_Portals] = UserInfo.IsSuperUser ? "ALL" : PortalId.ToString();

            if (!string.IsNullOrEmpty(Request.QueryString["tab"]))
            {
                Session["SelectedTab"] = Request.QueryString["tab"];
            }
            // With nothing in session, the first tab (tabUsers) is shown. A value that matches no
            // tab name highlights no link and loads no sub-controls.
            string selectedTab = Session["SelectedTab"] as string ?? _tabs[0][0];

            foreach (string[] tab in _tabs)
            {
                HyperLink link = new HyperLink();
                link.Text = tab[0];
                link.NavigateUrl = Globals.NavigateURL(TabId, "", "tab=" + tab[0]);
                link.CssClass = tab[0] == selectedTab ? "SelectedTab" : "Tab";
                _phTabLinks.Controls.Add(link);
                _phTabLinks.Controls.Add(new LiteralControl(" "));
                // Every tab gets a link, but only the selected one loads controls.
                if (tab[0] != selectedTab)
                {
                    continue;
                }
                for (int i = 1; i < tab.Length; i++)
                {
                    // Paths in _tabs are relative to the module folder. The cast throws if a
                    // control does not derive from PortalModuleBase.
                    PortalModuleBase subControl = (PortalModuleBase)LoadControl(ControlPath + tab[i]);
                    // The sub-control gets this module's configuration so that it works with the
                    // same module instance and its settings.
                    subControl.ModuleConfiguration = ModuleConfiguration;
                    // The ID is built from the file name. For example, UMS_Users.ascx gives
                    // ctlUsers and UMS.SqlImport.ascx gives ctlSqlImport, the same on every
                    // request.
                    subControl.ID = "ctl" + System.IO.Path.GetFileNameWithoutExtension(tab[i]).Replace("UMS_", "").Replace("UMS.", "");
                    _phTab.Controls.Add(subControl);
                }
            }
        }
    }
}
