// Stand-in for DNN's ModuleSettingsBase: the base of a module's settings control, with the module's settings.
using System.Collections;

namespace DotNetNuke.Entities.Modules
{
    public class ModuleSettingsBase : PortalModuleBase
    {
        public Hashtable ModuleSettings
        {
            get { return ModuleConfiguration.ModuleSettings; }
        }
    }
}
