// Stand-in for DNN's TabInfo: a page of the portal.
namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo
    {
        public int TabID { get; set; }

        public int PortalID { get; set; }

        public string TabName { get; set; }
    }
}
