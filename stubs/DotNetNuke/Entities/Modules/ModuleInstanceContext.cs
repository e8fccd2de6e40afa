// Stand-in for DNN's ModuleInstanceContext: a module control's module, page, portal and settings as one context.
using System.Collections;

namespace DotNetNuke.Entities.Modules
{
    public class ModuleInstanceContext
    {
        private readonly PortalModuleBase _control;

        public ModuleInstanceContext(PortalModuleBase control)
        {
            _control = control;
        }

        public ModuleInfo Configuration
        {
            get { return _control.ModuleConfiguration; }
        }

        public int ModuleId
        {
            get { return _control.ModuleId; }
        }

        public int TabId
        {
            get { return _control.TabId; }
        }

        public int TabModuleId
        {
            get { return _control.TabModuleId; }
        }

        /// <summary>The portal of the request, as DNN's context gives it (a child control has no module of its own).</summary>
        public int PortalId
        {
            get
            {
                DotNetNuke.Entities.Portals.PortalSettings portal = DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings();
                return portal == null ? _control.PortalId : portal.PortalId;
            }
        }

        public Hashtable Settings
        {
            get { return _control.Settings; }
        }

        public string EditUrl()
        {
            return _control.EditUrl();
        }

        public string EditUrl(string controlKey)
        {
            return _control.EditUrl(controlKey);
        }

        public int GetNextActionID()
        {
            return _control.GetNextActionID();
        }
    }
}
