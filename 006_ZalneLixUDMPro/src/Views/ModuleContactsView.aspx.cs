/*
 * Shows either a user-edit panel or the module's contact list, and on postback carries the map API
 * key into the model. Page_Load picks the panel from the edituserid request value, then on first
 * load raises LoadModuleSettings and data-binds, or on postback calls BindModel. The save handler
 * stops on failed validation, raises SaveModuleSettings and redirects. Both events are raised
 * without a null check, so a handler must be attached before they fire.
 */
namespace ZalneLix.UDM_Pro.Views
{
    using DotNetNuke.Common;
    using DotNetNuke.Entities.Users;
    using ZalneLix.UDM_Pro.Components;
    using System;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using DotNetNuke.Framework;
    using DotNetNuke.Framework.JavaScriptLibraries;
    using DotNetNuke.Security;
    using WebFormsMvp;
    using DotNetNuke.Web.Mvp;
    using Presenters;
    using DotNetNuke.Entities.Tabs;
    using ZalneLix.UDM_Pro.Models;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;

    [PresenterBinding(typeof(ModuleContactsPresenter))]
    public class ModuleContactsView : ModuleView<ModuleContactsModel>, IModuleContactsView
    {
        protected HtmlGenericControl editUser;
        protected HtmlGenericControl moduleContacts;
        protected TextBox _txtGoogleApi;

        public event Action SaveModuleSettings;
        public event Action LoadModuleSettings;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Both panels are reset on every request, so the contact list is the default view.
            editUser.Visible = false; moduleContacts.Visible = true;
            // The HttpRequest indexer searches the query string, form, cookies and server
            // variables, so edituserid with any value in any of them switches to the edit panel.
            if (Request["edituserid"] != null)
            {
                editUser.Visible = true;
                moduleContacts.Visible = false;
            }
            if (!Page.IsPostBack)
            {
                this.LoadModuleSettings();
                this.DataBind();
            }
            else
            {
                this.BindModel();
            }
        }

        protected void OnSaveButtonClick(object sender, EventArgs eventArgs)
        {
            if (!Page.IsValid)
            {
                return;
            }

            this.SaveModuleSettings();

            // Redirecting after the save means a browser refresh requests the page again instead
            // of re-posting the form.
            Response.Redirect(Globals.NavigateURL());
        }

        protected void OnReturnButtonClick(object sender, EventArgs eventArgs)
        {
            Response.Redirect(Globals.NavigateURL());
        }

        private void bindDetailTemplates(DropDownList ddl)
        {
            // Clearing first keeps repeated calls from piling up items; the placeholder is
            // inserted at index 0 after the names, with an empty value, so leaving it selected
            // posts an empty string.
            ddl.Items.Clear();
            foreach (string template in SiteDetailTemplate.GetSiteDetailTemplates()) { ddl.Items.Add(template); };
            ddl.Items.Insert(0, new ListItem("Please select", ""));
        }

        private void bindSearchTemplates(DropDownList ddl)
        {
            ddl.Items.Clear();
            foreach (string template in PageTemplate.GetPageTemplates()) { ddl.Items.Add(template); };
            ddl.Items.Insert(0, new ListItem("Please select", ""));
        }

        /// <summary>
        /// Reads the posted map key into the model that the presenter saves.
        /// </summary>
        protected void BindModel()
        {
            Model.GoogleApi = _txtGoogleApi.Text;
        }
    }
}
