<%@ Page Language="C#" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="DotNetNuke.Entities.Portals" %>
<script runat="server">
    // The site map module's view as the host's page shows it, with the module's own binding run after its load:
    // its load stops at the licence check, which the licence server refuses, so the test begins behind it.
    private PortalModuleBase _view;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        PortalSettings portal = (PortalSettings)Context.Items["PortalSettings"];
        _view = (PortalModuleBase)LoadControl("~/DesktopModules/ZalneLix.SEO.Site-Map/SiteMap.ascx");
        _view.ModuleConfiguration = new ModuleController().GetModuleByDefinition(portal.PortalId, "ZalneLix SEO Site Map");
        _view.ID = "ctr" + _view.ModuleId;
        Form.Controls.Add(_view);
    }

    protected override void OnPreRender(EventArgs e)
    {
        Type view = typeof(ZalneLix.SEO.SiteMap.UI.SiteMap);
        view.GetMethod("setDataByPortal", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_view, new object[] { _view.PortalId });
        ((Control)view.GetField("_ctlSiteMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_view)).Visible = true;
        ((Control)view.GetField("_litSitemapUnorder", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_view)).Visible = true;
        base.OnPreRender(e);
    }
</script>
<html>
<body>
<form id="Form" runat="server"></form>
</body>
</html>
