/*
 * Edits, per portal and per language, which tabs serve as home, login, user, register, splash and
 * after-login, after-logout and after-registration pages, and toggles a localization extension
 * setting in web.config. On first display, bindPortals lists the portals the user may manage,
 * selects one, and cascades into bindPortalLanguages, which rebinds the eight tab lists and then
 * restores their selections from the stored configuration file. Changing the portal or language
 * repeats that cascade. Saving reads the stored configuration, updates the entry for the selected
 * language, serializes it to the portal's settings file, drops the cached copy and touches
 * web.config. The session key SEOLEPORTAL_ID carries the selected portal id between requests,
 * though readConfiguration and saveConfiguration let the dropdown override it.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.IO;
using System.Collections;
using System.Web;
using System.Collections.Generic;

using DotNetNuke;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Skins;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Users;
using DotNetNuke.Common.Utilities;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Utils.LocalExtens;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
	public class LocalExtension : PortalModuleBase
	{
        #region Controls
        /// <summary>
        /// Item values are portal ids as strings; readConfiguration and saveConfiguration parse
        /// them with int.Parse.
        /// </summary>
        protected DropDownList _ddlPortals;
        protected DropDownList _ddlPortalLang;
        protected Button _cmdEnableLocalization;
        protected LinkButton _cmdSave;
        protected Label _lblSettingsSaved;
        protected DropDownList _ddlHomeTabId;
        protected DropDownList _ddlLoginTabId;
        protected DropDownList _ddlUserTabId;
        protected DropDownList _ddlRegisterTabId;
        protected DropDownList _ddlSplashTabId;
        protected DropDownList _ddlAfterLoginTabId;
        protected DropDownList _ddlAfterLogoutTabId;
        protected DropDownList _ddlAfterRegistrationTabId;
        protected CheckBox _chkLEPortalEnabled;
        #endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Wires Load and all control event handlers before base.OnInit, so they are attached
		/// before Load and the postback events fire.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.Load += new System.EventHandler(this.page_Load);
            _cmdSave.Click += new EventHandler(_cmdSave_Click);
            _ddlPortals.SelectedIndexChanged += new EventHandler(_ddlPortals_SelectedIndexChanged);
            _ddlPortalLang.SelectedIndexChanged += new EventHandler(_ddlPortalLang_SelectedIndexChanged);
            _cmdEnableLocalization.Click += new EventHandler(_cmdEnableLocalization_Click);
		}
		#endregion

        #region Events
        private void _cmdEnableLocalization_Click(object sender, EventArgs e)
        {           
            string _WebConfig = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            // A copy of web.config is made before SaveConfig can change it.
            UtilsConfig.CreateLEWebConfigBackup(_WebConfig);

            LocalizeExtensionWebConfigController cController = new LocalizeExtensionWebConfigController();
            // Passes the current enabled state, read from the configuration, to SaveConfig; the
            // caption is then refreshed from the state read again afterwards.
            cController.SaveConfig(cController.IsLocalizeExtenEnabled());

            setButtonCaption();
        }

        private void _ddlPortalLang_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebinding clears all eight lists, so setTabsByConfiguration must run afterwards to
            // restore the selections saved for the new language.
            bindAllTabsConfig();
            setTabsByConfiguration();
        }

        private void _ddlPortals_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The session portal id is not updated here; readConfiguration uses the dropdown value
            // whenever it differs from the session value.
            bindPortalLanguages(Convert.ToInt32(_ddlPortals.SelectedValue));
        }

        private void _cmdSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The success text is set only when saveConfiguration completes; any exception is
                // logged and shown as a red module message instead.
                saveConfiguration();
                _lblSettingsSaved.Text = Localization.GetString("SettingsSavedOK.Text", this.LocalResourceFile);
            }
            catch (Exception exc)
            {
                Exceptions.LogException(exc);
                Skin.AddModuleMessage(this, exc.Message, ModuleMessage.ModuleMessageType.RedError);
            }
        }

        /// <summary>
        /// Handles the Load event of the page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void page_Load(object sender, EventArgs e)
        {
            try
            {
                // Cleared before the postback events run, so a successful save later in the same
                // request can still set it.
                _lblSettingsSaved.Text = "";
                localizeResources();

                // Binding only on first display keeps the posted dropdown selections; rebinding on
                // postback would reset them before the event handlers read them.
                if (!Page.IsPostBack)
                {
                    bindPortals();
                    setButtonCaption();
                }
            }
            catch (Exception exc)
            {
                // Errors during binding, such as int.Parse failing on an empty portal list, go to
                // ProcessModuleLoadException.
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        #endregion

        #region Methods
        private void localizeResources()
        {
            _cmdSave.Text = Localization.GetString("cmdSave.Text", this.LocalResourceFile);
        }

        /// <summary>
        /// Binds the Portal(s) to the Portal DropDown.
        /// </summary>
        /// <remarks>If one is superUser then the list is populated with all the Portals in the system, if not only the Portals where they are administrator are populated.</remarks>
        private void bindPortals()
        {
            PortalController _PortalController = new PortalController();
            RoleController YourRoles = new RoleController();

            ArrayList arrauListTemp = UtilsConfig.GetPortals();
            ArrayList arrauList = new ArrayList();

            // A non-superuser gets only the portals where GetUserRole finds them in that portal's
            // administrator role; a superuser gets every portal.
            if (!UserInfo.IsSuperUser)
            {
                foreach (PortalInfo pi in arrauListTemp)
                {
                    UserRoleInfo curUserRole = YourRoles.GetUserRole(pi.PortalID, this.UserId, pi.AdministratorRoleId);
                    if (curUserRole != null)
                    {
                        arrauList.Add(pi);
                    }
                }
            }
            else
            {
                arrauList = arrauListTemp;
            }

            foreach (PortalInfo pi in arrauList)
            {
                // "&amp;" is turned back into "&" because the item text is HTML-encoded again when
                // rendered. Example: item "0 - Smith &amp; Co" becomes "0 - Smith & Co".
                _ddlPortals.Items.Add(new ListItem(string.Concat(pi.PortalID, " - ", pi.PortalName.Replace("&amp;", "&")), pi.PortalID.ToString()));
            }

            // Defaults to the current portal, but a portal id already in the session takes
            // precedence; if that id is not listed, nothing is selected and no languages are
            // bound.
            ListItem lstItem = _ddlPortals.Items.FindByValue(this.PortalId.ToString());

            if (Session["SEOLEPORTAL_ID"] != null)
            {
                lstItem = _ddlPortals.Items.FindByValue(Session["SEOLEPORTAL_ID"].ToString());
            }

            if (lstItem != null)
            {
                lstItem.Selected = true;
                // The session value is only set when empty, so a portal chosen earlier in the
                // session stays in force.
                if (Session["SEOLEPORTAL_ID"] == null)
                {
                    Session["SEOLEPORTAL_ID"] = lstItem.Value;
                }
                bindPortalLanguages(Convert.ToInt32(lstItem.Value));
            }
            // The returned configuration is not used here.
            readConfiguration();
        }

        private void bindPortalLanguages(int pPortalId)
        {
            _ddlPortalLang.Items.Clear();

            Dictionary<string, Locale> portalLocales = Localization.GetLocales(pPortalId);
            foreach (KeyValuePair<string, Locale> locale in portalLocales)
            {   
                // Each item's value is the locale key, which saveConfiguration and
                // setTabsByConfiguration compare case-insensitively against stored languages.
                _ddlPortalLang.Items.Add(new ListItem(UtilsConfig.ReturnLangParam("xx", locale.Key), locale.Key));
            }

            bindAllTabsConfig();
            setTabsByConfiguration();
        }

        private void saveConfiguration()
        {
            // The portal id is resolved the same way as in readConfiguration: the session value is
            // overridden whenever the dropdown differs, so the dropdown always wins; with session
            // 2 and dropdown 0, the result is 0.
            int _optSiteIndexPortalID = -1;

            if (Session["SEOLEPORTAL_ID"] == null)
            {
                _optSiteIndexPortalID = int.Parse(_ddlPortals.SelectedValue);
            }
            else
            {
                _optSiteIndexPortalID = int.Parse(Session["SEOLEPORTAL_ID"].ToString());
            }

            if (int.Parse(_ddlPortals.SelectedValue) != _optSiteIndexPortalID)
            {
                _optSiteIndexPortalID = int.Parse(_ddlPortals.SelectedValue);
            }

            LocalizeExtensionConfiguration localExtenConf = readConfiguration();

            if (localExtenConf.PortalId == -1)
            {
                localExtenConf.PortalId = _optSiteIndexPortalID;
            }

            // A configuration with no languages is seeded with one entry per portal locale, with
            // only Language set, so the selected language has an entry to update below.
            if (localExtenConf.Languages.Count == 0)
            {
                Dictionary<string, Locale> locales = Localization.GetLocales(_optSiteIndexPortalID);
                foreach (KeyValuePair<string, Locale> item in locales)
                {
                    LocalizeExtensionConfigLanguage vi = new LocalizeExtensionConfigLanguage();
                    vi.Language = item.Key;
                    localExtenConf.Languages.Add(vi);
                }
            }

            // Only entries whose language equals the selected one, ignoring case, get the eight
            // tab ids; if none matches, no tab ids are stored for that language.
            for (int i = 0; i < localExtenConf.Languages.Count; i++)
            {
                if (localExtenConf.Languages[i].Language.ToLower() == _ddlPortalLang.SelectedValue.ToLower())
                {
                    localExtenConf.Languages[i].LoginTabId = Convert.ToInt32(_ddlLoginTabId.SelectedValue);
                    localExtenConf.Languages[i].HomeTabId = Convert.ToInt32(_ddlHomeTabId.SelectedValue);
                    localExtenConf.Languages[i].UserTabId = Convert.ToInt32(_ddlUserTabId.SelectedValue);
                    localExtenConf.Languages[i].RegisterTabId = Convert.ToInt32(_ddlRegisterTabId.SelectedValue);
                    localExtenConf.Languages[i].SplashTabId = Convert.ToInt32(_ddlSplashTabId.SelectedValue);
                    localExtenConf.Languages[i].AfterLoginTabId = Convert.ToInt32(_ddlAfterLoginTabId.SelectedValue);
                    localExtenConf.Languages[i].AfterLogoutTabId = Convert.ToInt32(_ddlAfterLogoutTabId.SelectedValue);
                    localExtenConf.Languages[i].AfterRegistrationTabId = Convert.ToInt32(_ddlAfterRegistrationTabId.SelectedValue);
                }
            }

            localExtenConf.EnableLocalizeExtension = _chkLEPortalEnabled.Checked;

            // The configuration is written to the portal-specific settings file, replacing its
            // previous contents with the whole configuration.
            UtilsConfig.Serialize(UtilsConfig.ReturnLocalizeExtensionSettingsFileName(_optSiteIndexPortalID), localExtenConf);

            // Removing the entry keyed by portal id, for example ZalneLix_SEOUP_LEConfig3 for
            // portal 3, keeps a cached copy from being served after the save.
            if (HttpContext.Current.Cache["ZalneLix_SEOUP_LEConfig" + _optSiteIndexPortalID] != null)
            {
                HttpContext.Current.Cache.Remove("ZalneLix_SEOUP_LEConfig" + _optSiteIndexPortalID);
            }

            DateTime _currentTime = DateTime.Now;
            // ASP.NET watches web.config for changes, so updating its write time makes the
            // application restart and start again from the saved file.
            File.SetLastWriteTime(DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config", _currentTime);
        }

        /// <summary>
        /// Returns the stored configuration for the dropdown's portal, or a new empty configuration
        /// when the file does not exist.
        /// </summary>
        private LocalizeExtensionConfiguration readConfiguration()
        {
            LocalizeExtensionConfiguration localExtenConf = new LocalizeExtensionConfiguration();

            int _optSiteIndexPortalID = -1;

            if (Session["SEOLEPORTAL_ID"] == null)
            {
                _optSiteIndexPortalID = int.Parse(_ddlPortals.SelectedValue); 
            }
            else
            {
                _optSiteIndexPortalID = int.Parse(Session["SEOLEPORTAL_ID"].ToString());
            }

            if (int.Parse(_ddlPortals.SelectedValue) != _optSiteIndexPortalID)
            {
                _optSiteIndexPortalID = int.Parse(_ddlPortals.SelectedValue);
            }

            // An id of -1 uses the view-state settings file name; any other id uses the
            // localization settings file for that portal.
            string filePath = UtilsConfig.ReturnViewStateSettingsFileName(_optSiteIndexPortalID);
            if (_optSiteIndexPortalID != -1)
            {
                filePath = UtilsConfig.ReturnLocalizeExtensionSettingsFileName(_optSiteIndexPortalID);
            }

            if (File.Exists(filePath))
            {
                localExtenConf = (LocalizeExtensionConfiguration)(UtilsConfig.Deserialize(filePath, localExtenConf));
            }
            return localExtenConf;
        }

        /// <summary>
        /// Clears the list and binds it to the portal's tabs for the selected language, with a
        /// "None specified" entry, showing the indented tab name and using TabId as the value.
        /// </summary>
        private void bindTabs(DropDownList ddl, int pPortalId)
        {
            ddl.Items.Clear();
            List<TabInfo> TabInfoList = TabController.GetPortalTabs(TabController
            .GetTabsBySortOrder(pPortalId, _ddlPortalLang.SelectedValue, true),
            Null.NullInteger, true, "<" + Localization.GetString("None_Specified") + ">",
            true, false, false, false, false);

            ddl.DataTextField = "IndentedTabName";
            ddl.DataValueField = "TabId";
            ddl.DataSource = TabInfoList;
            ddl.DataBind();
        }

        /// <summary>
        /// All eight lists come from the same portal and language, so they hold the same items;
        /// each call clears its list's current selection.
        /// </summary>
        private void bindAllTabsConfig()
        {
            bindTabs(_ddlHomeTabId, Convert.ToInt32(_ddlPortals.SelectedValue));
            bindTabs(_ddlLoginTabId, Convert.ToInt32(_ddlPortals.SelectedValue));
            bindTabs(_ddlUserTabId, Convert.ToInt32(_ddlPortals.SelectedValue));
            bindTabs(_ddlRegisterTabId, Convert.ToInt32(_ddlPortals.SelectedValue));
            bindTabs(_ddlSplashTabId, Convert.ToInt32(_ddlPortals.SelectedValue));
            bindTabs(_ddlAfterLoginTabId, Convert.ToInt32(_ddlPortals.SelectedValue));
            bindTabs(_ddlAfterLogoutTabId, Convert.ToInt32(_ddlPortals.SelectedValue));
            bindTabs(_ddlAfterRegistrationTabId, Convert.ToInt32(_ddlPortals.SelectedValue));
        }

        /// <summary>
        /// Sets the enable checkbox and selects each list's stored tab id for the selected
        /// language; without a matching language entry the lists keep their default selection.
        /// </summary>
        private void setTabsByConfiguration()
        {
            LocalizeExtensionConfiguration localZalneLixConf = readConfiguration();
            _chkLEPortalEnabled.Checked = localZalneLixConf.EnableLocalizeExtension;

            LocalizeExtensionConfigLanguage _store = null;
            // The loop does not stop at the first match, so with duplicate language entries the
            // last one decides.
            foreach (LocalizeExtensionConfigLanguage lang in localZalneLixConf.Languages)
            {
                if (lang.Language.ToLower() == _ddlPortalLang.SelectedValue.ToLower())
                {
                    _store = lang;
                }
            }

            if (_store != null)
            {
                UtilsConfig.DDLSelectItem(_ddlHomeTabId, _store.HomeTabId.ToString());
                UtilsConfig.DDLSelectItem(_ddlLoginTabId, _store.LoginTabId.ToString());
                UtilsConfig.DDLSelectItem(_ddlUserTabId, _store.UserTabId.ToString());
                UtilsConfig.DDLSelectItem(_ddlRegisterTabId, _store.RegisterTabId.ToString());
                UtilsConfig.DDLSelectItem(_ddlSplashTabId, _store.SplashTabId.ToString());
                UtilsConfig.DDLSelectItem(_ddlAfterLoginTabId, _store.AfterLoginTabId.ToString());
                UtilsConfig.DDLSelectItem(_ddlAfterLogoutTabId, _store.AfterLogoutTabId.ToString());
                UtilsConfig.DDLSelectItem(_ddlAfterRegistrationTabId, _store.AfterRegistrationTabId.ToString());
            }
        }

        /// <summary>
        /// Returns true only when the DNNFriendlyUrl provider in web.config has a type attribute
        /// equal to Consts._c_ZALNELIX_FRIENDLYURL_TYPE; a missing section, element or attribute
        /// gives false.
        /// </summary>
        private bool isSEOEnabled()
        {
            string _WebConfig = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";

            XmlDocument doc = new XmlDocument();
            FileStream _fileStreamWC = new FileStream(_WebConfig, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            bool _isProviderEnabled = false;

            try
            {
                doc.Load(_fileStreamWC);
                XmlNode friendlyUrlProvider = doc.SelectSingleNode("//configuration/dotnetnuke/friendlyUrl/providers");

                if (friendlyUrlProvider != null)
                {
                    XmlNode providN = friendlyUrlProvider.SelectSingleNode("add[@name='DNNFriendlyUrl']");

                    if (providN != null)
                    {
                        foreach (XmlAttribute item in providN.Attributes)
                        {
                            if (item.Name == "type"
                                &&
                                item.Value == Consts._c_ZALNELIX_FRIENDLYURL_TYPE)
                            {
                                _isProviderEnabled = true;
                                break;
                            }
                        }
                    }
                }
                // Returning from inside try still runs the finally block, so the stream is closed
                // on both success and failure.
                return _isProviderEnabled;
            }
            finally
            {
                _fileStreamWC.Close();
                _fileStreamWC.Dispose();
                doc = null;
            }
        }

        /// <summary>
        /// Chooses one of two localized captions depending on whether the localization extension is
        /// currently enabled.
        /// </summary>
        private void setButtonCaption()
        {
            LocalizeExtensionWebConfigController cController = new LocalizeExtensionWebConfigController();

            _cmdEnableLocalization.Text =
                cController.IsLocalizeExtenEnabled() ? Localization.GetString("_cmdEnableLocalizationEnabled", this.LocalResourceFile) : Localization.GetString("_cmdEnableLocalizationDisabled", this.LocalResourceFile);
        }
        #endregion
    }
}
