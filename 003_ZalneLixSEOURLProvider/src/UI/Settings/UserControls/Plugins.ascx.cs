/*
 * A settings control that lists the module's plugins in a grid and lets the user enable or disable
 * them, open a plugin's own settings control, and save the DisablePluginAutomatically flag to the
 * plugin config file. Grid row commands look up the plugin by its id through PluginController.
 * Enabling or disabling updates the store, rebinds the grid and evicts the cached plugin
 * dictionary. Opening a plugin loads its .ascx into the placeholder and stores the path and
 * resource file in Session. page_Load uses those Session values to add the same control again on
 * each later request.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.IO;

using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils;
using ZalneLix.SEO.URLProvider.Utils.Plugins;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    /// <summary>
    /// Plugin management control. Its Session keys "ControlToLoad" and
    /// "ControlToLoadLocalResourceFile" are always set together and cleared together.
    /// </summary>
    public class Plugins : PortalModuleBase
    {
        protected DotNetNuke.UI.UserControls.SectionHeadControl _dshPlugins;
        protected GridView _grdPlugins;
        protected PlaceHolder _plhControls;
        protected CheckBox _chkDisablePluginAutomatically;
        protected LinkButton _lnkSave;

        #region Event Handlers

        /// <summary>
        /// The handlers are wired before base.OnInit, so the Load subscription is in place before
        /// the Load event runs.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            initializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void initializeComponent()
        {
			this.Load += new System.EventHandler(this.page_Load);
            _grdPlugins.RowCommand += new GridViewCommandEventHandler(grdPlugins_RowCommand);
            _lnkSave.Click += new EventHandler(_lnkSave_Click);
		}
		#endregion

        #region Event

        /// <summary>
        /// Writes a new PluginsConfig that holds only the checkbox value. Every other property
        /// keeps its constructor default and is overwritten in the file.
        /// </summary>
        private void _lnkSave_Click(object sender, EventArgs e)
        {
            PluginsConfig c = new PluginsConfig();
            c.DisablePluginAutomatically = _chkDisablePluginAutomatically.Checked;

            string file = UtilsConfig.ReturnPluginConfigFileName(Consts._c_MODULE_NAME);
            UtilsConfig.Serialize(file, c);
        }
        
        /// <summary>
        /// CommandArgument must be a plugin id in integer form. A non-numeric value throws in
        /// int.Parse, and the outer catch reports it like any other failure.
        /// </summary>
        private void grdPlugins_RowCommand(Object sender, GridViewCommandEventArgs e)
        {
            try
            {
                int Identifier = int.Parse(e.CommandArgument.ToString());
                PluginController objPlugins = new PluginController();
                ZalneLix.SEO.URLProvider.Data.PluginInfo objPlugin = objPlugins.GetItem(Identifier);
                switch (e.CommandName)
                {
                    case ("EditPlugin") :
                        // An unknown id loads nothing and leaves the placeholder as it was.
                        if (objPlugin == null)
                            break;
                       
                        try
                        {
                            // The control path is the plugins folder plus the plugin's
                            // ControlName. It is kept in Session so page_Load can add the control
                            // again on later requests.
                            Session["ControlToLoad"] = "~/DesktopModules/ZalneLix.SEO.URLProvider/Plugins/" + objPlugin.ControlName;
                            PortalModuleBase _control = (PortalModuleBase)this.Page.LoadControl(Session["ControlToLoad"].ToString());
                            string resourceFile = "";
                            // The resource file name comes from the path segment that contains
                            // ".ascx", with the extension removed. For example,
                            // "Foo/Settings.ascx" gives "Settings". Without a "/", resourceFile
                            // stays empty and only "/" is appended.
                            if (objPlugin.ControlName.Contains("/"))
                            {
                                string[] parts = objPlugin.ControlName.Split('/');
                                foreach (string s in parts)
                                    if (!string.IsNullOrEmpty(s))
                                        if (s.Contains(".ascx"))
                                            resourceFile = s.Replace(".ascx", "");
                            }
                            Session["ControlToLoadLocalResourceFile"] = _control.LocalResourceFile + "/" + resourceFile;
                            _control.LocalResourceFile = _control.LocalResourceFile + "/" + resourceFile;
                            _control.ModuleConfiguration = this.ModuleConfiguration;
                            // Clearing first removes any plugin control that page_Load added
                            // earlier in this request, so only the newly chosen one remains.
                            _plhControls.Controls.Clear();
                            _plhControls.Controls.Add(_control);
                        }
                        catch (Exception exc)
                        {
                            // Clearing the Session keys stops page_Load from loading the failing
                            // control again on the next request.
                            Session["ControlToLoad"] = null;
                            Session["ControlToLoadLocalResourceFile"] = null;
                            Exceptions.ProcessModuleLoadException(this, exc);
                        }
                        break;
                    case ("DisablePlugin"):
                        if (objPlugin != null)
                        {
                            objPlugins.Disable(Identifier);
                        }
                        // The grid is rebound and the cache evicted even when the id matched no
                        // plugin.
                        bindPlugins();
                        if (HttpContext.Current.Cache[Consts._c_PLUGINS_DICTIONARY_CACHE] != null)
                            HttpContext.Current.Cache.Remove(Consts._c_PLUGINS_DICTIONARY_CACHE);
                        break;
                    case ("EnablePlugin"):
                        if (objPlugin != null)
                        {
                            // If the global settings file is missing, the constructor defaults are
                            // used, including EncodeNationalCharacters.
                            GlobalConfiguration _globalSettings = new GlobalConfiguration();
                            string _fileGlobalSettings = UtilsConfig.ReturnGlobalSettingsFileName();
                            if (File.Exists(_fileGlobalSettings))
                                _globalSettings = (GlobalConfiguration)UtilsConfig.Deserialize(_fileGlobalSettings, _globalSettings);

                            string pageExtension = ".aspx";
                            Config.PortalConfiguration _portalSettings = new Config.PortalConfiguration();
                            Config.PortalDefaultConfiguration _portalDefaultSettings = new PortalDefaultConfiguration();

                            string _filePortalSettings = UtilsConfig.ReturnPortalSettingsFileName(Consts._c_MODULE_NAME, this.PortalId);
                            if (File.Exists(_filePortalSettings))
                                _portalSettings = (Config.PortalConfiguration)UtilsConfig.Deserialize(_filePortalSettings, _portalSettings);
                            else
                                _portalSettings = null;

                            // The page extension comes from the portal file if it exists.
                            // Otherwise it comes from the portal-default file, and if that is
                            // missing too, from a new PortalDefaultConfiguration. The ".aspx"
                            // initial value is always replaced.
                            if (_portalSettings == null)
                            {
                                string _filePortalDefaultSettings = UtilsConfig.ReturnPortalDefaultSettingsFileName(Consts._c_MODULE_NAME);
                                if (File.Exists(_filePortalDefaultSettings))
                                    _portalDefaultSettings = (PortalDefaultConfiguration)UtilsConfig.Deserialize(_filePortalDefaultSettings, _portalDefaultSettings);
                            }
                            if (_portalSettings != null)
                                pageExtension = _portalSettings.PageExtension;
                            else
                                pageExtension = _portalDefaultSettings.PageExtension;

                            // The plugin is marked enabled in the store only when Plugins.Enable
                            // returns true for its DLL, with "-" passed as the separator argument.
                            if(Utils.Plugins.Plugins.Enable(objPlugin.PluginDLL, pageExtension, "-", _globalSettings.EncodeNationalCharacters))
                                objPlugins.Enable(Identifier);
                        }
                        bindPlugins();
                        if(HttpContext.Current.Cache[Consts._c_PLUGINS_DICTIONARY_CACHE] != null)
                            HttpContext.Current.Cache.Remove(Consts._c_PLUGINS_DICTIONARY_CACHE);
                        break;
                }
            }
            catch(Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        
        private void page_Load(object sender, EventArgs e)
        {
            // Runs on every request, postbacks included. This is needed because a dynamically
            // added control has to be added again each time to exist and receive its events.
            if (Session["ControlToLoad"] != null)
            {
                PortalModuleBase _control = (PortalModuleBase)this.Page.LoadControl(Session["ControlToLoad"].ToString());
                // This relies on the resource-file key being set whenever "ControlToLoad" is set,
                // which the EditPlugin branch always does.
                _control.LocalResourceFile = Session["ControlToLoadLocalResourceFile"].ToString(); 
                _control.ModuleConfiguration = this.ModuleConfiguration;
                _plhControls.Controls.Add(_control);
            }
            // The grid and the checkbox are filled only on first load. On postbacks their state
            // comes back from the posted page.
            if (!Page.IsPostBack)
            {
                bindPlugins();

                PluginsConfig _pluginSettings = new PluginsConfig();
                string _filePluginSettings = UtilsConfig.ReturnPluginConfigFileName(Consts._c_MODULE_NAME);
                if (File.Exists(_filePluginSettings))
                {
                    _pluginSettings = (PluginsConfig)UtilsConfig.Deserialize(_filePluginSettings, _pluginSettings);

                    _chkDisablePluginAutomatically.Checked = _pluginSettings.DisablePluginAutomatically;
                }
            }
        }
        #endregion

        /// <summary>
        /// Binds every plugin returned by PluginController.GetAll, enabled or not.
        /// </summary>
        private void bindPlugins()
        {
            PluginController objPlugins = new PluginController();
            _grdPlugins.DataSource = objPlugins.GetAll();
            _grdPlugins.DataBind();
        }
	}
}
