// Stand-in for DNN's ModuleInfo: a module instance on a page.
namespace DotNetNuke.Entities.Modules
{
    public class ModuleInfo
    {
        public int ModuleID { get; set; }

        public int TabID { get; set; }

        public int TabModuleID { get; set; }

        public int PortalID { get; set; }

        public int ModuleDefID { get; set; }

        public string ModuleTitle { get; set; }
    }
}
