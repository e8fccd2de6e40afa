/*
 * Edits the per-portal view-state caching settings, which are kept as a serialized
 * ViewStateConfiguration in the file UtilsConfig.ReturnViewStateSettingsFileName gives for a
 * portal id. The portal id is taken from the session key SEOPSPortalID when it is set, otherwise
 * from the dropdown. bindPortals seeds that key with the current portal, and changing the dropdown
 * overwrites it. readViewConfiguration copies the file's values, or the defaults when the file is
 * missing, into the controls. saveViewStateConfiguration builds a new object from the controls,
 * writes it, and updates web.config's timestamp.
 */
using System;
using System.IO;
using System.Collections;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Roles;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Entities;
using ZalneLix.SEO.URLProvider.Utils.ViewState;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
  /// <summary>
  ///		Summary description for ViewState.
  /// </summary>
  public partial class ViewState :  DotNetNuke.Entities.Modules.PortalModuleBase
  {
    #region Controls
    protected System.Web.UI.WebControls.DropDownList _ddlPortals;
		protected System.Web.UI.WebControls.CheckBox _chbEnableViewState;
		/// <summary>
		/// The item value "Cache" maps to the Memory provider type and "Xml" to the Xml type, in
		/// both directions.
		/// </summary>
		protected System.Web.UI.WebControls.RadioButtonList _rblViewStateProvider;
		protected System.Web.UI.WebControls.LinkButton _cmdSave;
		protected System.Web.UI.WebControls.Label _lblSettingsSaved;
		protected System.Web.UI.WebControls.TextBox _txtCacheTimeout;
		protected System.Web.UI.WebControls.TextBox _txtFileCacheTimeout;
		protected System.Web.UI.WebControls.TextBox _txtRecordCacheTimeout;
    /// <summary>
    /// Saved unchanged as ExcludedUrls.
    /// </summary>
    protected System.Web.UI.WebControls.TextBox _txtRegexFilters;
    #endregion

    #region Event Handlers

    /// <summary>
    /// OnInit event handler.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    override protected void OnInit(EventArgs e)
    {
      // 
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }
		
    /// <summary>
    /// Sets up event handlers for the user control.
    /// </summary>
    private void InitializeComponent()
    {
      this.Load				+= new System.EventHandler(this.page_Load);
      this._ddlPortals.SelectedIndexChanged +=new System.EventHandler(this.DdlPortalsSelectedIndexChanged);
      this._cmdSave.Click += new System.EventHandler(this._cmdSave_Click);
    }
    #endregion

    /// <summary>
    /// If a timeout box is empty or not a whole number, Convert.ToInt32 throws during save, so the
    /// saved message is not set.
    /// </summary>
    private void _cmdSave_Click(object sender, System.EventArgs e)
    {
      saveViewStateConfiguration();
      _lblSettingsSaved.Text = Localization.GetString("SettingsSaved", this.LocalResourceFile); 
    }

    private void page_Load(object sender, System.EventArgs e)
    {
      // Clearing the label on every load means the saved message appears only in the response to
      // the Save click.
      _lblSettingsSaved.Text = "";
      if (!Page.IsPostBack)
      {
        // bindPortals has to run first because readViewConfiguration reads the portal id from the
        // session value or the selected item that binding sets.
        bindPortals();
        readViewConfiguration();
        localizeControls();
      }
    }

    private void localizeControls()
    {
      _cmdSave.Text = Localization.GetString("cmdSave", this.LocalResourceFile);
    }

    #region Bind
    
    /// <summary>
    /// Superusers see every portal; other users see only the portals where they hold the
    /// administrator role. The current portal is preselected and stored in the session.
    /// </summary>
    private void bindPortals()
    {
      PortalController controller		    = new PortalController();
      RoleController roleController       = new RoleController();

      ArrayList portalList = UtilsConfig.GetPortals();
      ArrayList userPortalList = new ArrayList();

      if (!this.UserInfo.IsSuperUser)
      {
        foreach (PortalInfo portal in portalList)
        {
          DotNetNuke.Entities.Users.UserRoleInfo userPortalRole = roleController.GetUserRole(portal.PortalID, UserId, portal.AdministratorRoleId);
          if (userPortalRole != null)
          {
            userPortalList.Add(portal);
          }
        }
      }
      else
      {
        userPortalList = portalList;
      }

      _ddlPortals.DataSource	    = userPortalList;
      _ddlPortals.DataTextField	  = "PortalName";
      _ddlPortals.DataValueField	= "PortalId";
      _ddlPortals.DataBind();
      
      var portalLi = _ddlPortals.Items.FindByValue(PortalId.ToString());
      if (portalLi != null)
      {
          portalLi.Selected	= true;
          selectedPortalID = PortalId;
      }
    }
    #endregion

    #region IDs

   /// <summary>
   /// Prefers the session value over the dropdown; the setter replaces the stored string.
   /// </summary>
   private int selectedPortalID
    {
      get 
      {
        if(Session["SEOPSPortalID"] == null) 
        {
          return int.Parse(_ddlPortals.SelectedValue); 
        }
        else 
        {
          return int.Parse(Session["SEOPSPortalID"].ToString()); 
        }
      }
      set 
      { 
        if(Session["SEOPSPortalID"] != null) 
        {
          Session.Remove("SEOPSPortalID"); 
        }
        Session.Add("SEOPSPortalID", value.ToString());
      }
    }
    #endregion

    /// <summary>
    /// An empty selection leaves the session value as it was. The form is then reloaded for
    /// whichever portal id is in effect.
    /// </summary>
    protected void DdlPortalsSelectedIndexChanged(object sender, EventArgs e)
		{
			if (_ddlPortals.SelectedValue != "")
			{
				selectedPortalID = int.Parse(_ddlPortals.SelectedValue);
			}
			readViewConfiguration();
		}

		private void readViewConfiguration()
		{
			var viewStateConfiguration = new ViewStateConfiguration();
			
			// The session value wins. For example, a session value of "2" loads portal 2's file
			// even if the dropdown shows another portal.
			int portalId = (Session["SEOPSPortalID"] == null) ? int.Parse(_ddlPortals.SelectedValue) : int.Parse(Session["SEOPSPortalID"].ToString());
			
			string configFile = UtilsConfig.ReturnViewStateSettingsFileName(portalId);

			if (portalId != -1)
			{
				configFile = UtilsConfig.ReturnViewStateSettingsFileName(portalId);
			}			

			// With no file, the new object's defaults fill the controls.
			if (File.Exists(configFile))
			{
				viewStateConfiguration = (ViewStateConfiguration) ZalneLix.SEO.URLProvider.Config.UtilsConfig.Deserialize(configFile, viewStateConfiguration);				
			}
			
			_chbEnableViewState.Checked = viewStateConfiguration.EnableViewStateCache;
			_txtCacheTimeout.Text = viewStateConfiguration.CacheProviderTimeout.ToString(); 
			_txtFileCacheTimeout.Text = viewStateConfiguration.XmlProviderFileCacheTimeout.ToString();
			_txtRecordCacheTimeout.Text = viewStateConfiguration.XmlProviderRecordCacheTimeout.ToString();
			// Any provider other than Memory is shown as "Xml".
			_rblViewStateProvider.SelectedValue = (viewStateConfiguration.ViewStateProvider == ViewStateProviderType.Memory) ? "Cache" : "Xml"; 
			_txtRegexFilters.Text = viewStateConfiguration.ExcludedUrls; 
		}

		private void saveViewStateConfiguration()
		{
			// Uses the same session-first rule as readViewConfiguration, so a save goes to the
			// portal that was last loaded.
			int portalId = (Session["SEOPSPortalID"] == null) ? int.Parse(_ddlPortals.SelectedValue) : int.Parse(Session["SEOPSPortalID"].ToString());
			
			string configFile = UtilsConfig.ReturnViewStateSettingsFileName(portalId);

			if (portalId != -1)
			{
				configFile = UtilsConfig.ReturnViewStateSettingsFileName(portalId);
			}
		
			// Every field comes from the controls, so values not shown on the form are not carried
			// over from the existing file.
			var vsc = new ViewStateConfiguration
			          	{
			          		PortalId = portalId,
			          		EnableViewStateCache = _chbEnableViewState.Checked,
			          		CacheProviderTimeout = Convert.ToInt32(_txtCacheTimeout.Text),
			          		XmlProviderFileCacheTimeout = Convert.ToInt32(_txtFileCacheTimeout.Text),
			          		XmlProviderRecordCacheTimeout = Convert.ToInt32(_txtRecordCacheTimeout.Text),
			          		ViewStateProvider = (_rblViewStateProvider.SelectedValue == "Cache") ? ViewStateProviderType.Memory : ViewStateProviderType.Xml,
			          		ExcludedUrls = _txtRegexFilters.Text
			          	};

			ZalneLix.SEO.URLProvider.Config.UtilsConfig.Serialize(UtilsConfig.ReturnViewStateSettingsFileName(portalId), vsc);

			// Updating web.config's last write time counts as a configuration change to ASP.NET,
			// which restarts the application.
			File.SetLastWriteTime(DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config", DateTime.Now);
		}
	}
}
