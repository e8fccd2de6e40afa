using DotNetNuke.Entities.Modules;

namespace ZalneLix.UMS_Pro.Views.UserControls.AdminViewControl
{
    /// <summary>
    /// The admin tab's panes (templates, permissions, scheduler, global settings): markup that the page's script
    /// fills through the services.
    /// </summary>
    public class ATemplatesView : PortalModuleBase
    {
    }

    public class APermissionsView : PortalModuleBase
    {
    }

    public class ASchedulerView : PortalModuleBase
    {
    }

    public class AGlobalSettingsView : PortalModuleBase
    {
    }
}
