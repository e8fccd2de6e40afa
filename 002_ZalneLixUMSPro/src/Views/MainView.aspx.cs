/*
 * Runs the module's main page. Each load hides the edit-user panel and requests jQuery, Knockout
 * and the services framework's AJAX and anti-forgery scripts; the panel is shown again only when
 * the request has an edituserid value. setLabelInfo then checks licensing, may show an evaluation
 * warning, and writes a trial flag to the page cache, which TrialInfo reads back. The module menu
 * offers two admin-level actions, for the settings and license controls.
 */
using System;
using ZalneLix.UMS_Pro.Models;
using ZalneLix.UMS_Pro.Presenters;
using WebFormsMvp;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Framework;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Web.Mvp;
using ZalneLix.UMS_Pro.Tools.Licensing;

namespace ZalneLix.UMS_Pro.Views
{   
    [PresenterBinding(typeof(MainViewPresenter))]
    public class MainView : ModuleView<MainViewModel>, IMainView, IActionable
    {
        protected System.Web.UI.UserControl txtFakeTextEditor;
        protected System.Web.UI.HtmlControls.HtmlGenericControl editUser;

        #region Event Handlers

        #region IActionable implementation

        public ModuleActionCollection ModuleActions
        {
            get
            {
                return GetModuleActions();
            }
        }

        #endregion

        #region Events

        protected void Page_Load(object sender, EventArgs e)
        {
            // Hidden first, so it stays hidden unless the edituserid check passes; a failure in
            // script registration also leaves it hidden.
            editUser.Visible = false;
            try
            {   
                JavaScript.RequestRegistration("jQuery");
                JavaScript.RequestRegistration("Knockout");
                ServicesFramework.Instance.RequestAjaxScriptSupport();
                ServicesFramework.Instance.RequestAjaxAntiForgerySupport();
                
                // Any edituserid value, even an empty one, shows the panel; the value itself is
                // not read here.
                if (Request["edituserid"] != null)
                {
                    editUser.Visible = true; 
                }
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                Skin.AddModuleMessage(this, exc.Message, ModuleMessage.ModuleMessageType.RedError);
            }

            // Sits outside the try block, so license messages appear even after a script
            // registration error, and its own exceptions are not caught here.
            setLabelInfo();
        }

        public int UserId
        {
            get { return ServiceLocator<DotNetNuke.Entities.Users.IUserController, DotNetNuke.Entities.Users.UserController>.Instance.GetCurrentUserInfo().UserID; }
        }

        public bool TrialInfo
        {
            get
            {
                // Reads the flag that setLabelInfo writes in Page_Load, so that write must happen
                // first: the cast needs the entry to be present.
                return (bool)Cache["DNNMUMSPRO_IsTrial"];
            }

        }
        #endregion

        #region Private Methods

        #region ModuleActions

        /// <summary>
        /// Gets the module actions.
        /// </summary>
        private ModuleActionCollection GetModuleActions()
        {
            // Each action takes a fresh ID from the module context; the two entries differ only in
            // control key and title.
            var returnCollection = new ModuleActionCollection();
            returnCollection.Add(GetModuleSettingsAction(ModuleContext.GetNextActionID(), ModuleContext.EditUrl("ModuleSettings"), "Module Settings"));
            returnCollection.Add(GetModuleSettingsAction(ModuleContext.GetNextActionID(), ModuleContext.EditUrl("ModuleLicense"), "License"));
            return returnCollection;
        }

        public static ModuleAction GetModuleSettingsAction(int actionId, string url, string actionName)
        {
            return new ModuleAction(actionId, actionName, ModuleActionType.ContentOptions, string.Empty,
                                    "edit.gif", url, string.Empty, false, SecurityAccessLevel.Admin, true,
                                    false);
        }

        #endregion

        /// <summary>
        /// No registered domain means trial mode, with an expiry or days-left message for the
        /// current host; otherwise the flag stays false and nothing is shown.
        /// </summary>
        private void setLabelInfo()
        {
            string request = Tools.Utils.ReturnProperAlias(Request);

            // Reset up front so a true from an earlier request does not linger once a domain is
            // registered.
            Cache["DNNMUMSPRO_IsTrial"] = false;

            if (!LicenseTools.IsAnyDomainRegistered())
            {
                string msgString = string.Empty;
                if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                {
                    msgString = string.Format("Evaluation has expired for domain: {0}", request);
                }
                else
                {
                    msgString = string.Format("Your evaluation will expire in {0} days for domain: {1}", LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host), request);
                }

                // Local requests never see the warning.
                if (!System.Web.HttpContext.Current.Request.IsLocal)
                {
                    // Admins see it for an active or expired evaluation; other users see it only
                    // when zero days are left.
                    if (LicenseTools.IsAdmin() || LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host) == 0)
                    {
                        Skin.AddModuleMessage(this, msgString, ModuleMessage.ModuleMessageType.YellowWarning);
                    }
                }
                
                // Set even when no message was shown, so TrialInfo reports trial mode for local
                // and non-admin requests too.
                Cache["DNNMUMSPRO_IsTrial"] = true;
                return;
            }

            Cache["DNNMUMSPRO_IsTrial"] = false;
        }

        #endregion Private Methods

        #endregion Event Handlers
    }
}
