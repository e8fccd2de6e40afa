// Stand-in for DNN's PortalSettings: the portal of the current request, as the host resolves it from the alias.
using DotNetNuke.Entities.Tabs;

namespace DotNetNuke.Entities.Portals
{
    public class PortalSettings
    {
        public int PortalId { get; set; }

        public string PortalName { get; set; }

        public string HomeDirectory { get; set; }

        public int AdministratorId { get; set; }

        public PortalAliasInfo PortalAlias { get; set; }

        public TabInfo ActiveTab { get; set; }
    }

    public class PortalAliasInfo
    {
        public int PortalAliasID { get; set; }

        public int PortalID { get; set; }

        public string HTTPAlias { get; set; }
    }
}
