/*
 * Settings page whose attribute-bound presenter loads settings on the first request and saves them
 * when the save handler raises SaveModuleSettings; both save and return then go back to the
 * module's default page.
 */
using ZalneLix.UMS_Pro.Models;
using System;
using ZalneLix.UMS_Pro.Presenters;
using WebFormsMvp;
using DotNetNuke.Web.Mvp;

namespace ZalneLix.UMS_Pro.Views
{
    [PresenterBinding(typeof(ModuleSettingsPresenter))]
    public class ModuleSettingsView : ModuleView<ModuleSettingsModel>, IModuleSettingsView
    {
        protected System.Web.UI.WebControls.LinkButton lnkSave;

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                LoadModuleSettings();
                DataBind();
            }
            else
            {
                BindModel();
            }
        }

        protected void OnSaveButtonClick(object sender, EventArgs eventArgs)
        {
            if (!Page.IsValid)
            {
                return;
            }

            // Saves before redirecting, because Response.Redirect ends the request and nothing
            // placed after it would run.
            SaveModuleSettings();
            Response.Redirect(NavigationManager.NavigateURL());
        }

        protected void OnReturnButtonClick(object sender, EventArgs eventArgs)
        {
            Response.Redirect(NavigationManager.NavigateURL());
        }

        #endregion Event Handlers

        #region IModuleSettingsView Members

        public event Action SaveModuleSettings;

        public event Action LoadModuleSettings;

        /// <summary>
        /// Empty, so postbacks do no model binding here.
        /// </summary>
        protected void BindModel()
        {
        }

        #endregion
    }
}
