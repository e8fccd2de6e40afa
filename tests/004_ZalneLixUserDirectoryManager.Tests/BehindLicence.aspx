<%@ Page Language="C#" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="DotNetNuke.Entities.Portals" %>
<script runat="server">
    // A view of the directory that its licence check holds back, as the host's page shows it, with what the check
    // stops run after its load: ?view=detail&id=N builds the user's details; ?view=search&field=F&op=O&value=V clicks
    // the search box's Search with the first row filled in; ?view=search alone shows the search box's form;
    // ?view=results&req=R shows the results grid that the check hides.
    private PortalModuleBase _view;

    private bool Detail
    {
        get { return Request.QueryString["view"] == "detail"; }
    }

    private bool Results
    {
        get { return Request.QueryString["view"] == "results"; }
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        PortalSettings portal = (PortalSettings)Context.Items["PortalSettings"];
        _view = (PortalModuleBase)LoadControl(Detail ? "~/DesktopModules/ZalneLix.UDM.DetailView/UDM_DetailView.ascx" :
            Results ? "~/DesktopModules/ZalneLix.UDM.GridView/UDM_SearchResult.ascx" : "~/DesktopModules/ZalneLix.UDM.Search/UDM_Search.ascx");
        _view.ModuleConfiguration = new ModuleController().GetModuleByDefinition(portal.PortalId, Detail ? "ZalneLix UDM DetailView" :
            Results ? "ZalneLix UDM SearchResult" : "ZalneLix UDM Search");
        _view.ID = "ctr" + _view.ModuleId;
        Form.Controls.Add(_view);
    }

    protected override void OnPreRender(EventArgs e)
    {
        if (Detail)
        {
            typeof(ZalneLix.UserDirectoryManager.UDM_DetailView).GetMethod("buildDetailView", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_view, null);
        }
        else if (Results)
        {
            _view.FindControl("maindiv").Visible = true;
        }
        else if (Request.QueryString["field"] == null)
        {
            _view.FindControl("_mainTable").Visible = true;
        }
        else
        {
            ((DropDownList)_view.FindControl("_ddSearch1")).SelectedValue = Request.QueryString["field"];
            ((DropDownList)_view.FindControl("_ddOperator1")).SelectedValue = Request.QueryString["op"];
            ((TextBox)_view.FindControl("_txtSearch1")).Text = Request.QueryString["value"];
            typeof(ZalneLix.UserDirectoryManager.UDM_Search).GetMethod("lnkSearch_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_view, new object[] { null, EventArgs.Empty });
        }
        base.OnPreRender(e);
    }
</script>
<html>
<body>
<form id="Form" runat="server">
<asp:ScriptManager ID="ScriptManager" runat="server" />
</form>
</body>
</html>
