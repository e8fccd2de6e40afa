/*
 * Renders the module's main view and gives its admin menu a settings entry. Each Page_Load
 * requests AJAX and anti-forgery support for service calls plus the DNN plugins, Knockout, jQuery
 * and jQuery UI scripts, then scans the list template folder. ModuleActions holds one admin-only
 * Module Settings action pointing at the ModuleSettings control.
 */
namespace ZalneLix.UDM_Pro.Views
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Modules.Actions;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Security;
    using DotNetNuke.Security.Roles;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.Services.Social.Notifications;
    using DotNetNuke.Services.Social.Messaging;
    using DotNetNuke.UI.Skins.Controls;
    using DotNetNuke.UI.Skins.EventListeners;
    using DotNetNuke.UI.WebControls;
    using DotNetNuke.Web.Client.ClientResourceManagement;
    using DotNetNuke.Web.Client;
    using WebFormsMvp;
    using DotNetNuke.Web.Mvp;
    using DotNetNuke.Framework;
    using DotNetNuke.Framework.JavaScriptLibraries;
    using System.Web.Hosting;
    using DotNetNuke.Services.Exceptions;
    using System.Web.UI.HtmlControls;
    using System.IO;
    using ZalneLix.UDM_Pro.Domain;
    using DotNetNuke.Web.Client.ClientResourceManagement;
    using DotNetNuke.Common;

    using DotNetNuke.Common.Utilities;
    using ZalneLix.UDM_Pro.Components;
    using ZalneLix.UDM_Pro.Infrastructure;
    using ZalneLix.UDM_Pro.Models;
    using Newtonsoft.Json;
    using static ZalneLix.UDM_Pro.Components.Common;
    using Presenters;
    using DataFactory;
    using Tools;

    [PresenterBinding(typeof(UserProfileViewPresenter))]
    public class TEView : ModuleView<TEViewModel>, ITEView, IActionable
    {
        public string ListViewTemplate { get; set; }

        #region IActionable implementation
        public ModuleActionCollection ModuleActions
        {
            get
            {
                // A new collection is built on every read, so GetNextActionID is called each time.
                return GetModuleActions();
            }
        }

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            // These run on every request, postbacks included, so the scripts and support are
            // requested each time.
            ServicesFramework.Instance.RequestAjaxScriptSupport();
            ServicesFramework.Instance.RequestAjaxAntiForgerySupport();

            JavaScript.RequestRegistration(CommonJs.DnnPlugins);
            JavaScript.RequestRegistration(CommonJs.Knockout);
            JavaScript.RequestRegistration(CommonJs.jQuery);
            JavaScript.RequestRegistration(CommonJs.jQueryUI);
            this.bindListTemplates();
        }

        ///<summary>
        ///Gets the module actions
        ///</summary>
        private ModuleActionCollection GetModuleActions()
        {
            var actions = new ModuleActionCollection();
            actions.Add(
                GetModuleSettingsAction(ModuleContext.GetNextActionID(), ModuleContext.EditUrl("ModuleSettings"), "Module Settings"));

            return actions;
        }



        public static ModuleAction GetModuleSettingsAction(int actionId, string url, string actionName)
        {
            // Arguments in order: id, title, the ContentOptions command, an empty argument, the
            // edit.gif icon, the url, no client script, no action event, Admin access, visible,
            // and not in a new window.
            return new ModuleAction(actionId, actionName, ModuleActionType.ContentOptions,
                String.Empty, "edit.gif", url, String.Empty, false, SecurityAccessLevel.Admin,
                true, false);
        }

        private void bindListTemplates()
        {
            string templateListPath = HostingEnvironment.MapPath("~/DesktopModules/ZalneLix.UDM_Pro/Views/Templates/List/");
            string path = Path.GetDirectoryName(templateListPath);
            List<string> fileNames = new List<string>();
            // A missing folder leaves fileNames empty instead of throwing.
            if (Directory.Exists(path))
            {
                foreach (string f in Directory.GetFiles(path, "*.lpl"))
                {
                    // Each name is made by removing the mapped folder prefix and every .lpl
                    // occurrence, so a file Cards.lpl directly under that prefix gives Cards.
                    fileNames.Add(f.Replace(templateListPath, "").Replace(".lpl", ""));

                }
            }
        }

    }
}
