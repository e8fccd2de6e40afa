<%@ Page Language="C#" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="DotNetNuke.Entities.Portals" %>
<script runat="server">
    // A module of the page the address names (def: its definition, src: its control) as the host's page shows it. The
    // media managers in it end their load at the licence check, which the licence server refuses: it hides their
    // controls. Once all have loaded, their controls are shown again and their own limit check runs, so the test
    // begins behind the refusal.
    private PortalModuleBase _view;

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        PortalSettings portal = (PortalSettings)Context.Items["PortalSettings"];
        ModuleInfo module = new ModuleController().GetModuleByDefinition(portal.PortalId, Request.QueryString["def"]);
        _view = (PortalModuleBase)LoadControl("~/DesktopModules/" + Request.QueryString["src"]);
        _view.ModuleConfiguration = module;
        _view.ID = "ctr" + module.ModuleID;
        Form.Controls.Add(_view);
    }

    // After every control's PreRender: the profile's editors load their managers at theirs.
    protected override void OnPreRenderComplete(EventArgs e)
    {
        ShowManagers(_view);
        base.OnPreRenderComplete(e);
    }

    private static void ShowManagers(Control parent)
    {
        foreach (Control control in parent.Controls)
        {
            // The manager's own class is the base of the class compiled from its markup.
            MethodInfo checkLimit = null;
            for (Type type = control.GetType(); type != null && checkLimit == null; type = type.BaseType)
            {
                checkLimit = type.GetMethod("checkLimit", BindingFlags.Instance | BindingFlags.NonPublic);
            }
            if (checkLimit == null)
            {
                ShowManagers(control);
                continue;
            }
            foreach (Control child in control.Controls)
            {
                if (!(child is ZalneLix.UserMediaComponents.Utilities.LicensingControl))
                {
                    child.Visible = true;
                }
            }
            checkLimit.Invoke(control, null);
        }
    }
</script>
<html>
<body>
<form id="Form" runat="server"></form>
</body>
</html>
