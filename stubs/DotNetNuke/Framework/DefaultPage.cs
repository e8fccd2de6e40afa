// Stand-in for DNN's Default.aspx page: lists the module instances of the portal and shows one module control
// (tabid, mid and ctl in the query, as DNN's URLs have them) with its module, page, portal and user set.
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Framework
{
    public class DefaultPage : CDefault
    {
        protected PlaceHolder ModuleList;
        protected PlaceHolder ContentPane;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            PortalSettings portal = (PortalSettings)Context.Items["PortalSettings"];
            if (portal == null)
            {
                ContentPane.Controls.Add(new LiteralControl("No portal has the alias " + HttpUtility.HtmlEncode(Request.Url.Authority) + "."));
                return;
            }
            DataTable modules = HostData.Query("SELECT t.TabID, t.TabName, tm.TabModuleID, tm.ModuleTitle, m.ModuleID, m.ModuleDefID, mc.ControlKey, mc.ControlSrc " +
                "FROM {databaseOwner}{objectQualifier}Tabs t JOIN {databaseOwner}{objectQualifier}TabModules tm ON tm.TabID = t.TabID " +
                "JOIN {databaseOwner}{objectQualifier}Modules m ON m.ModuleID = tm.ModuleID " +
                "JOIN {databaseOwner}{objectQualifier}ModuleControls mc ON mc.ModuleDefID = m.ModuleDefID " +
                "WHERE t.PortalID = @p0 ORDER BY t.TabID, tm.TabModuleID, mc.ModuleControlID", portal.PortalId);
            string key = Request.QueryString["ctl"] ?? "";
            int moduleId;
            bool byModule = int.TryParse(Request.QueryString["mid"], out moduleId);
            DataRow shown = null;
            foreach (DataRow row in modules.Rows)
            {
                int tabId = (int)row["TabID"];
                string controlKey = row["ControlKey"] as string ?? "";
                string url = "Default.aspx?tabid=" + tabId + (controlKey == "" ? "" : "&mid=" + row["ModuleID"] + "&ctl=" + HttpUtility.UrlEncode(controlKey));
                ModuleList.Controls.Add(new LiteralControl("<li><a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" +
                    HttpUtility.HtmlEncode(row["TabName"] + " / " + row["ModuleTitle"] + (controlKey == "" ? "" : " / " + controlKey)) + "</a></li>"));
                // Only one module control is shown: the first row on the active tab whose control
                // key equals ctl (an empty ctl picks the view control) and, when mid parses, whose
                // module matches. DNN's page renders every module on the tab in its skin panes.
                if (shown == null && portal.ActiveTab != null && tabId == portal.ActiveTab.TabID && controlKey == key
                    && (!byModule || (int)row["ModuleID"] == moduleId))
                {
                    shown = row;
                }
            }
            if (shown != null)
            {
                ShowModule(portal, shown);
            }
        }

        private void ShowModule(PortalSettings portal, DataRow row)
        {
            ModuleInfo configuration = ModuleController.Instance.GetTabModule((int)row["TabModuleID"]);
            Control control = LoadControl("~/" + (string)row["ControlSrc"]);
            PortalModuleBase module = control as PortalModuleBase;
            if (module != null)
            {
                module.ModuleConfiguration = configuration;
            }
            control.ID = "ctr" + configuration.ModuleID;
            ContentPane.Controls.Add(new LiteralControl("<h2>" + HttpUtility.HtmlEncode(configuration.ModuleTitle) + "</h2>"));
            // The module's messages (Skin.AddModuleMessage) go here, outside the module's own controls.
            PlaceHolder messages = new PlaceHolder();
            messages.ID = "MessagePlaceHolder";
            ContentPane.Controls.Add(messages);
            ContentPane.Controls.Add(control);
            IActionable actionable = control as IActionable;
            if (actionable != null)
            {
                // The module's actions menu, as links.
                foreach (ModuleAction action in actionable.ModuleActions)
                {
                    if (action.Visible && !string.IsNullOrEmpty(action.Url))
                    {
                        ContentPane.Controls.Add(new LiteralControl("<a class=\"ModuleAction\" href=\"" + HttpUtility.HtmlAttributeEncode(action.Url) + "\">" +
                            HttpUtility.HtmlEncode(action.Title) + "</a> "));
                    }
                }
            }
        }
    }
}
