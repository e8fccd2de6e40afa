// Stand-in for DNN's PortalModuleBase: the base of module controls, with the module, page, portal and user
// that the host sets before the control loads.
using System.Collections;
using System.IO;
using System.Web;
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Modules
{
    public class PortalModuleBase : UserControl
    {
        private ModuleInfo _moduleConfiguration = new ModuleInfo();
        private Hashtable _settings;
        private string _localResourceFile;
        private int _nextActionId = -1;

        public ModuleInfo ModuleConfiguration
        {
            get { return _moduleConfiguration; }
            set { _moduleConfiguration = value; }
        }

        public int ModuleId
        {
            get { return _moduleConfiguration.ModuleID; }
        }

        public int TabId
        {
            get { return _moduleConfiguration.TabID; }
        }

        public int TabModuleId
        {
            get { return _moduleConfiguration.TabModuleID; }
        }

        /// <summary>The portal of the request (DNN's module context), else the module's.</summary>
        public int PortalId
        {
            get { return PortalSettings != null ? PortalSettings.PortalId : _moduleConfiguration.PortalID; }
        }

        public PortalSettings PortalSettings
        {
            get { return (PortalSettings)HttpContext.Current.Items["PortalSettings"]; }
        }

        public UserInfo UserInfo
        {
            get { return UserController.GetCurrentUserInfo(); }
        }

        public int UserId
        {
            get { return UserInfo.UserID; }
        }

        /// <summary>The module's settings with the settings of the module on this page over them.</summary>
        public Hashtable Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new Hashtable(_moduleConfiguration.ModuleSettings);
                    foreach (DictionaryEntry setting in _moduleConfiguration.TabModuleSettings)
                    {
                        _settings[setting.Key] = setting.Value;
                    }
                }
                return _settings;
            }
        }

        /// <summary>The control's folder, ending with '/'.</summary>
        public string ControlPath
        {
            get { return TemplateSourceDirectory + "/"; }
        }

        /// <summary>The control's resource file: App_LocalResources beside it, named after it.</summary>
        public string LocalResourceFile
        {
            get
            {
                if (_localResourceFile == null)
                {
                    _localResourceFile = TemplateSourceDirectory + "/App_LocalResources/" + Path.GetFileName(AppRelativeVirtualPath);
                }
                return _localResourceFile;
            }
            set { _localResourceFile = value; }
        }

        public string EditUrl()
        {
            return EditUrl("Edit");
        }

        public string EditUrl(string controlKey)
        {
            return DotNetNuke.Common.Globals.NavigateURL(TabId, controlKey, "mid=" + ModuleId);
        }

        public int GetNextActionID()
        {
            _nextActionId++;
            return _nextActionId;
        }

        /// <summary>The control's module, page, portal and settings as one context.</summary>
        public ModuleInstanceContext ModuleContext
        {
            get { return new ModuleInstanceContext(this); }
        }

        /// <summary>The module's folder (DNN 4 API), ending with '/': the control's folder.</summary>
        public string ModulePath
        {
            get { return ControlPath; }
        }

        public string EditUrl(string keyName, string keyValue, string controlKey)
        {
            return DotNetNuke.Common.Globals.NavigateURL(TabId, controlKey, "mid=" + ModuleId, keyName + "=" + keyValue);
        }

        /// <summary>The alias of the request's portal.</summary>
        public DotNetNuke.Entities.Portals.PortalAliasInfo PortalAlias
        {
            get { return PortalSettings.PortalAlias; }
        }

        /// <summary>DNN's navigation service, from the application's services.</summary>
        protected DotNetNuke.Abstractions.INavigationManager NavigationManager
        {
            get { return (DotNetNuke.Abstractions.INavigationManager)DotNetNuke.Web.Common.Internal.DotNetNukeHttpApplication.DependencyProvider.GetService(typeof(DotNetNuke.Abstractions.INavigationManager)); }
        }
    }
}
