// Stand-in for DNN's ModuleInfo: a module instance on a page, with its settings and its desktop module.
using System.Collections;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Modules
{
    public class ModuleInfo
    {
        private Hashtable _moduleSettings;
        private Hashtable _tabModuleSettings;

        public int ModuleID { get; set; }

        public int TabID { get; set; }

        public int TabModuleID { get; set; }

        public int PortalID { get; set; }

        public int ModuleDefID { get; set; }

        public string ModuleTitle { get; set; }

        public bool IsDeleted { get; set; }

        public DesktopModuleInfo DesktopModule { get; set; }

        /// <summary>The module's settings (ModuleSettings table), read once.</summary>
        public Hashtable ModuleSettings
        {
            get
            {
                if (_moduleSettings == null)
                {
                    _moduleSettings = ModuleController.ReadSettings("ModuleSettings", "ModuleID", ModuleID);
                }
                return _moduleSettings;
            }
        }

        /// <summary>The settings of the module on its page (TabModuleSettings table), read once.</summary>
        public Hashtable TabModuleSettings
        {
            get
            {
                if (_tabModuleSettings == null)
                {
                    _tabModuleSettings = ModuleController.ReadSettings("TabModuleSettings", "TabModuleID", TabModuleID);
                }
                return _tabModuleSettings;
            }
        }

        public int DesktopModuleID
        {
            get { return DesktopModule == null ? -1 : DesktopModule.DesktopModuleID; }
        }

        /// <summary>The module's permissions: here a module has the permissions of its page.</summary>
        public DotNetNuke.Security.Permissions.TabPermissionCollection ModulePermissions
        {
            get { return DotNetNuke.Security.Permissions.TabPermissionController.GetTabPermissions(TabID, PortalID); }
        }
    }

    public class DesktopModuleInfo
    {
        public int DesktopModuleID { get; set; }

        public string ModuleName { get; set; }

        public string FriendlyName { get; set; }

        public string FolderName { get; set; }
    }
}
