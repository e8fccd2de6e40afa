/*
 * Hosts the picture manager as a stand-alone portal module for the signed-in user, provided the
 * portal has a profile property of the MyPix data type. Page_Load resolves that data type through
 * the DataType list and looks for a profile property that uses it. If it finds one, it loads
 * ManageImages for the current user in module mode rather than profile mode; otherwise it shows
 * the alert label. ModuleActions exposes a single settings action that leads to the edit page.
 */
namespace ZalneLix.UserMediaComponents.MyVideo.MyPix
{
    using System;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Data;
    using DotNetNuke;
    using DotNetNuke.Common.Utilities;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities;
    using DotNetNuke.UI.Utilities;
    using DotNetNuke.Security.Membership;
    using DotNetNuke.Common.Lists;
    using DotNetNuke.Entities.Profile;
    using DotNetNuke.Entities.Users;
    using DotNetNuke.Entities.Modules.Actions;
    using DotNetNuke.Security;
    using DotNetNuke.Services.Localization;
    using DotNetNuke.Services.Exceptions;
    using ZalneLix.UserMediaComponents.MyPix;
 
    public class ViewMyPix : PortalModuleBase, IActionable
    {
        #region Controls

        protected Label _lblAlert;

        #endregion

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Errors from the lookup, the scan or loading the control are reported through the
            // portal's module-load exception handling.
            try
            {
                // Remains null when no property uses the type; with several, the last match wins.
                string propertyName = null;
                ListController ctrl = new ListController();
                ListEntryInfo entryinfo = ctrl.GetListEntryInfo("DataType", "MyPix");
                ProfilePropertyDefinitionCollection ppdc = ProfileController.GetPropertyDefinitionsByPortal(this.PortalId);

                foreach (ProfilePropertyDefinition ppd in ppdc)
                {
                    if (ppd.DataType == entryinfo.EntryID)
                    {
                        propertyName = ppd.PropertyName;
                    }
                }

                if (!string.IsNullOrEmpty(propertyName))
                {
                    ManageImages ctrlImages = (ManageImages)TemplateControl.LoadControl("~/DesktopModules/ZalneLix.UserMediaComponents/MyPix/ManageImages.ascx");
                    ctrlImages.Value = string.Empty;
                    ctrlImages.CurrentUser = this.UserInfo;
                    ctrlImages.ID = "ManageImages";
                    // False makes ManageImages show its upload panel by photo count alone and
                    // ignore the ProfileUpload setting.
                    ctrlImages.ProfileControl = false;
                    // Anonymous visitors (UserId -1) get neither the manager nor the alert, so the
                    // module shows nothing to them.
                    if (this.UserId != -1)
                    {
                        this.Controls.Add(ctrlImages);
                    }
                }
                else
                {
                    _lblAlert.Visible = true;
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        #endregion

        #region Optional Interfaces

        /// <summary>
        /// Registers the module actions required for interfacing with the portal framework
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                ModuleActionCollection Actions = new ModuleActionCollection();
                // Single action to the edit page, offered at edit access level and labelled from
                // this module's resource file.
                Actions.Add(GetNextActionID(), Localization.GetString("SettingsAction.Text", LocalResourceFile), "Edit", "", "", EditUrl(), false, SecurityAccessLevel.Edit, true, false);
                return Actions;
            }
        }

        #endregion
    }
}
