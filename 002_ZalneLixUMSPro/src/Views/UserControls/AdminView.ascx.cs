/*
 * Admin container control that, on each load, passes its own module configuration to four child
 * controls for templates, permissions, scheduler and global settings, so every child works against
 * the same module instance as its host.
 */
using DotNetNuke.Entities.Modules;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace ZalneLix.UMS_Pro.Views.UserControls
{
    public class AdminView : PortalModuleBase
    {
        protected AdminViewControl.ATemplatesView _ctlATemplatesView;
        protected AdminViewControl.APermissionsView _ctlAPermissionsView;
        protected AdminViewControl.ASchedulerView _ctlASchedulerView;
        protected AdminViewControl.AGlobalSettingsView _ctlAGlobalSettingsView;

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included, and before the children's Load events,
            // since ASP.NET raises Load on a parent first.
            _ctlATemplatesView.ModuleConfiguration = ModuleConfiguration;
            _ctlAPermissionsView.ModuleConfiguration = ModuleConfiguration;
            _ctlASchedulerView.ModuleConfiguration = ModuleConfiguration;
            _ctlAGlobalSettingsView.ModuleConfiguration = ModuleConfiguration;
        }

        #endregion Event Handlers
    }
}
