/*
 * Backs an admin settings screen that loads the global provider settings from a serialized
 * settings file into form controls on the first request, saves them back on demand, and also edits
 * web.config directly. On every request, two helpers reopen web.config to set the captions of the
 * provider switch and of the runAllManagedModulesForAllRequests toggle. Both handlers that change
 * web.config call these helpers again afterwards, because Load has already run by the time a click
 * handler fires. The provider switch writes either the DotNetNuke module and provider type
 * constants or this provider's constants, depending on
 * UtilsConfig.CheckMelveTecFriendlyUrlEnabled. Other buttons delete redirect rules, clear cached
 * module items, and copy the current page with this module onto each other portal.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Security;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Framework.Providers;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils.Robots;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    /// <summary>
    /// Settings control for the global URL rewriting configuration.
    /// </summary>
    public partial class Globals : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        #region Web Form Designer generated code
        /// <summary>
        /// Raises <see cref="E:System.Web.UI.Control.Init"/> event.
        /// </summary>
        /// <param name="e"><see cref="T:System.EventArgs"/>.</param>
        protected override void OnInit(EventArgs e)
        {
            // The handlers are wired here, during Init, because Load fires after Init; subscribing
            // any later would mean Page_Load and the button clicks never run.
            base.OnInit(e);


            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            this.InitializeComponent();
        }

        private void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Captions and form values are filled only on the first request. On postbacks,
                // view state keeps them, and reloading the stored settings here would overwrite
                // what the user typed before CmdSaveClick reads it.
                if (!Page.IsPostBack)
                {
                    _cmdSave.Text = Localization.GetString("cmdSave", LocalResourceFile);
                    _cmdRebuildCache.Text = Localization.GetString("_cmdRebuildCache", LocalResourceFile);
                    _cmpCacheTimeout.Text = Localization.GetString("_cmpCacheTimeout", LocalResourceFile);
                    _cmpCacheTimeout.ErrorMessage = Localization.GetString("_cmpCacheTimeout.ErrorMessage", LocalResourceFile);
                    _cmpKeepAliveRequestMinutes.Text = Localization.GetString("_cmpKeepAliveRequestMinutes", LocalResourceFile);
                    _cmpKeepAliveRequestMinutes.ErrorMessage = Localization.GetString("_cmpKeepAliveRequestMinutes.ErrorMessage", LocalResourceFile);
                    _cmdDeleteRules.Text = Localization.GetString("_cmdDeleteRules", LocalResourceFile);
                    _cmdCreate404Pages.Text = Localization.GetString("_cmdCreate404Pages", LocalResourceFile);
                    readGlobalConfiguration();
                }
                // The caption helpers run on every request, postbacks included, because they
                // reflect the current contents of web.config rather than anything kept in view
                // state.
                setButtonCaption();
                setButtonIIS7Caption();
            }
            catch (Exception exc)
            {
                // Any failure is passed to the DNN module exception handler instead of escaping
                // the control. This includes a web.config that cannot be opened or parsed by the
                // caption helpers.
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }

        /// <summary>
        /// Initializes the component.
        /// </summary>
        private void InitializeComponent()
        {

            this.Load += new System.EventHandler(this.Page_Load);
            _cmdSave.Click += new EventHandler(this.CmdSaveClick);
            _cmdEnableDisableProvider.Click += new EventHandler(this.CmdEnableDisableProviderClick);
            _cmdRebuildCache.Click += new EventHandler(this.cmdRebuildCache_Click);
            _cmdDeleteRules.Click += new EventHandler(this.cmdDeleteRules_Click);
            _cmdCreate404Pages.Click += new EventHandler(this.cmdCreate404Pages_Click);
            _btnRunAllManagedModulesForAllRequests.Click += new EventHandler(this.btnRunAllManagedModulesForAllRequests_Click);
        }

        /// <summary>
        /// Flips runAllManagedModulesForAllRequests on the system.webServer modules element. An
        /// absent attribute becomes "true", "true" becomes "false", and any other value becomes
        /// "true". When the modules element is missing, the loaded document is written back
        /// unchanged.
        /// </summary>
        private void btnRunAllManagedModulesForAllRequests_Click(object sender, EventArgs e)
        {

            string webconfigFile = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            XmlDocument wcDocument = new XmlDocument();
            // The file is opened for both reading and writing so that the same stream can load the
            // document and then overwrite it in place.
            using (Stream fileStream = new FileStream(webconfigFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try
                {
                    wcDocument.Load(fileStream);
                    var modules = wcDocument.SelectSingleNode("//configuration/system.webServer/modules");
                    if (modules != null)
                    {

                        var att = modules.Attributes["runAllManagedModulesForAllRequests"];
                        if (att == null)
                        {
                            // The attribute is created with "true" because a missing attribute
                            // reads as off in setButtonIIS7Caption, so a click on that state turns
                            // it on.
                            att = wcDocument.CreateAttribute("runAllManagedModulesForAllRequests");
                            att.Value = "true";
                            modules.Attributes.Append(att);
                        }
                        else if (att.Value == "true")
                        {
                            // The comparison is case-sensitive. For example, "True" does not match
                            // here and falls through to the else branch, which writes "true".
                            att.Value = "false";
                        }
                        else
                        {
                            att.Value = "true";
                        }
                    }

                    // The stream is cut to zero length before saving; a shorter document would
                    // otherwise leave the tail of the old content. This runs only once loading has
                    // succeeded, so a failed load leaves the file as it was.
                    fileStream.Seek(0, SeekOrigin.Begin);
                    fileStream.SetLength(0);
                    wcDocument.Save(fileStream);
                }
                finally
                {
                    fileStream.Close();
                    fileStream.Dispose();

                    // Because this runs in finally, the caption is re-read from the file even when
                    // loading or saving throws.
                    setButtonIIS7Caption();
                }
            }
        }

        /// <summary>
        /// For every portal other than the current one, adds a page that takes its name, title,
        /// description, keywords and visibility from the active page, and then copies this module
        /// onto it.
        /// </summary>
        private void cmdCreate404Pages_Click(object sender, EventArgs e)
        {
            DotNetNuke.Entities.Portals.PortalController portals = new DotNetNuke.Entities.Portals.PortalController();
            DotNetNuke.Entities.Modules.ModuleController mc = new DotNetNuke.Entities.Modules.ModuleController();
            ArrayList portalArray = UtilsConfig.GetPortals();
            DotNetNuke.Entities.Tabs.TabController tabController = new DotNetNuke.Entities.Tabs.TabController();
            DotNetNuke.Entities.Tabs.TabInfo activeTab = PortalSettings.ActiveTab;
            foreach (DotNetNuke.Entities.Portals.PortalInfo portal in portalArray)
            {
                // The current portal is skipped, so only the other portals returned by
                // UtilsConfig.GetPortals receive a copy.
                if (portal.PortalID != PortalId)
                {
                    DotNetNuke.Entities.Tabs.TabInfo tab = new DotNetNuke.Entities.Tabs.TabInfo
                                                               {
                                                                   PortalID = portal.PortalID,
                                                                   TabName = activeTab.TabName,
                                                                   Title = activeTab.Title,
                                                                   Description = activeTab.Description,
                                                                   KeyWords = activeTab.KeyWords,
                                                                   IsDeleted = false,
                                                                   IsSuperTab = false,
                                                                   IsVisible = activeTab.IsVisible,
                                                                   DisableLink = false,
                                                                   IconFile = "",
                                                                   Url = ""
                                                               };
                    // TabPermissions is copied through reflection only when TabInfo has a property
                    // of that name with a setter; otherwise the new page is added without
                    // permissions taken from the active page.
                    Type tabType = tab.GetType();
                    System.Reflection.PropertyInfo tabPermin = tabType.GetProperty("TabPermissions");
                    if (tabPermin != null)
                    {
                        Type activeTabType = activeTab.GetType();
                        System.Reflection.PropertyInfo activeTabPermin = activeTabType.GetProperty("TabPermissions");
                        System.Reflection.MethodInfo activeTabSetter = tabPermin.GetSetMethod();
                        if (activeTabSetter != null)
                        {
                            tabPermin.SetValue(tab, activeTabPermin.GetValue(activeTab, null), null);
                        }
                    }
                    int tabId = tabController.AddTab(tab);
                    DataCache.ClearModuleCache(tab.TabID);
                    // The module is copied only when AddTab returned a real id rather than
                    // Null.NullInteger. The copy goes from this module's page (TabId) to the new
                    // page.
                    if (tabId != Null.NullInteger)
                    {
                        mc.CopyModule(ModuleId, TabId, tabId, "", true);
                    }
                }
            }
        }

        private void cmdDeleteRules_Click(object sender, EventArgs e)
        {
            // Only the values "All" and "Automatic" lead to a delete. With no selection, or any
            // other value, the click does nothing.
            if (_rblDeleteRules.SelectedValue == "All")
            {
                DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesDeleteAll();
            }
            else if (_rblDeleteRules.SelectedValue == "Automatic")
            {
                DataProvider.Instance().ZalneLix_SEOUP_RedirectRulesDeleteAutomatic();
            }
        }
        private void cmdRebuildCache_Click(object sender, EventArgs e)
        {
#pragma warning disable 612,618
            // The warnings suppressed around this call are the ones for obsolete members.
            ZalneLix.SEO.URLProvider.Utils.Tabs.TabUtils.RemoveCacheModuleItems();
#pragma warning restore 612,618
        }

        #endregion

        #region Private Methods
        protected void CmdSaveClick(object sender, EventArgs e)
        {
            // Nothing is saved unless all validators on the page pass, including the two compare
            // validators set up in Page_Load. saveGlobalConfiguration depends on this, because
            // Convert.ToInt32 throws on text that is not a whole number.
            if (Page.IsValid)
            {
                saveGlobalConfiguration();
            }

        }

        /// <summary>
        /// Switches the friendly URL provider in web.config. The settings file is read here only
        /// for its BackupWebConfig and ReplaceRobotstxtFile flags; when the file does not exist,
        /// the defaults of a new GlobalConfiguration apply.
        /// </summary>
        protected void CmdEnableDisableProviderClick(object sender, EventArgs e)
        {
            string webconfigFile = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            GlobalConfiguration globalConfiguration = new GlobalConfiguration();
            string globalConfigurationFileName = UtilsConfig.ReturnGlobalSettingsFileName();
            if (File.Exists(globalConfigurationFileName))
            {
                globalConfiguration =
                    (GlobalConfiguration)(UtilsConfig.Deserialize(globalConfigurationFileName, globalConfiguration));
            }

            //backup web.config file
            if (globalConfiguration.BackupWebConfig)
            {
                // The backup is taken before either branch below changes web.config.
                UtilsConfig.CreateSEOWebConfigBackup(webconfigFile);
            }

            RobotsWebConfigController robotsWebconfigController = new RobotsWebConfigController();
            WebConfigController webConfigController = new WebConfigController();

            ProviderConfiguration providerConfiguration =
				ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
			// The default provider of the friendlyUrl section is wrapped in DNNFriendlyUrl and
			// passed to SaveConfig in both branches. Its CapitalsURLToSmallLetters value also
			// feeds redirect rule generation.
			Provider defaultProvider =
				((Provider)(providerConfiguration.Providers[providerConfiguration.DefaultProvider]));

			DNNFriendlyUrl defaultFriendlyUrl = new DNNFriendlyUrl(defaultProvider);

            // When this check returns true, the robots settings are removed and the DotNetNuke
            // types are written. Otherwise, redirect rules are generated first, this provider's
            // types are written, and the robots settings are added only when ReplaceRobotstxtFile
            // is set.
            if (UtilsConfig.CheckMelveTecFriendlyUrlEnabled())
            {
                robotsWebconfigController.RemoveConfig();
                webConfigController.SaveConfig(Consts._c_DOTNETNUKE_HTTPMODULETYPE,
                                               Consts._c_DOTNETNUKE_FRIENDLYURL_TYPE, defaultFriendlyUrl);
            }
            else
            {
#pragma warning disable 612,618
                ZalneLix.SEO.URLProvider.Utils.Tabs.TabUtils.GenerateRedirectRules(defaultFriendlyUrl.CapitalsURLToSmallLetters);
#pragma warning restore 612,618
                webConfigController.SaveConfig(Consts._c_ZALNELIX_HTTPMODULETYPE,
                                               Consts._c_ZALNELIX_FRIENDLYURL_TYPE, defaultFriendlyUrl);
                if (globalConfiguration.ReplaceRobotstxtFile)
                {
                    robotsWebconfigController.SaveConfig();
                }
            }
            // Both captions are refreshed because Page_Load set them from web.config before this
            // click changed the file.
            setButtonCaption();
            setButtonIIS7Caption();
        }


        /// <summary>
        /// Shows the enabled caption only when dotnetnuke/friendlyUrl/providers contains an add
        /// element named DNNFriendlyUrl whose type attribute exactly equals this provider's type
        /// constant. A missing node at any level gives the disabled caption.
        /// </summary>
        private void setButtonCaption()
        {
            string webconfigFile = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            XmlDocument wcDocument = new XmlDocument();
            // The file is opened read-only, while FileShare.ReadWrite still allows other openers
            // to read and write it.
            using (Stream fileStream = new FileStream(webconfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    bool foundProvider = false;
                    wcDocument.Load(fileStream);
                    XmlNode nodeProvidersParent = wcDocument.SelectSingleNode("//configuration/dotnetnuke/friendlyUrl/providers");
                    if (nodeProvidersParent != null)
                    {
                        XmlNode nodeDNNFriendlyUrl = nodeProvidersParent.SelectSingleNode("add[@name='DNNFriendlyUrl']");
                        if (nodeDNNFriendlyUrl != null)
                        {
                            foreach (XmlAttribute attrib in nodeDNNFriendlyUrl.Attributes)
                            {
                                if (attrib.Name == "type" && attrib.Value == Consts._c_ZALNELIX_FRIENDLYURL_TYPE)
                                {
                                    foundProvider = true;
                                    break;
                                }
                            }
                        }
                    }

                    _cmdEnableDisableProvider.Text = foundProvider
                        ? Localization.GetString("cmdFriendlyURLsEnabled", LocalResourceFile)
                        : Localization.GetString("cmdFriendlyURLsDisabled", LocalResourceFile);
                }
                finally
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    wcDocument = null;
                }
            }
        }

        /// <summary>
        /// Shows the enabled caption only when the modules element carries
        /// runAllManagedModulesForAllRequests with exactly "true". A missing element, a missing
        /// attribute, or "True" all read as disabled; a click on "True" then writes "true", which
        /// reads as enabled.
        /// </summary>
        private void setButtonIIS7Caption()
        {
            string webconfigFile = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            XmlDocument wcDocument = new XmlDocument();
            using (Stream fileStream = new FileStream(webconfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    bool runAllManagedModulesForAllRequests = false;
                    wcDocument.Load(fileStream);
                    XmlNode modules = wcDocument.SelectSingleNode("//configuration/system.webServer/modules");
                    if (modules != null)
                    {
                        foreach (XmlAttribute attrib in modules.Attributes)
                        {
                            if (attrib.Name == "runAllManagedModulesForAllRequests")
                            {
                                runAllManagedModulesForAllRequests = attrib.Value == "true";
                            }
                        }
                    }

                    _btnRunAllManagedModulesForAllRequests.Text = runAllManagedModulesForAllRequests
                        ? Localization.GetString("RunAllManagedModulesForAllRequestsEnabled", LocalResourceFile)
                        : Localization.GetString("RunAllManagedModulesForAllRequestsDisabled", LocalResourceFile);
                }
                finally
                {
                    fileStream.Close();
                    fileStream.Dispose();
                    wcDocument = null;
                }
            }
        }
        /// <summary>
        /// Fills the form from the serialized settings file, or from a new GlobalConfiguration's
        /// defaults when no file exists.
        /// </summary>
        private void readGlobalConfiguration()
        {
            GlobalConfiguration globalConfiguration = new GlobalConfiguration();
            string globalConfigurationFileName = UtilsConfig.ReturnGlobalSettingsFileName();
            if (File.Exists(globalConfigurationFileName))
            {
                globalConfiguration =
                    (GlobalConfiguration)(UtilsConfig.Deserialize(globalConfigurationFileName, globalConfiguration));
            }

            _txtRegexFilters.Text = globalConfiguration.DoNotRewrite;
            _txtCacheTimeout.Text = globalConfiguration.CacheTimeout.ToString();
            _txtKeepAliveRequestMinutes.Text = globalConfiguration.KeepAliveRequestMinutes.ToString();
            _chbCapitalsURLToSmallLetters.Checked = globalConfiguration.CapitalsURLToSmallLetters;
            _chkGenerate301RulesAllPagesWithCapitals.Checked = globalConfiguration.Generate301RulesAllPagesWithCapitals;
            _chkLoggingOnOff.Checked = globalConfiguration.LoggingOnOff;
            _txtExcludeFileExt.Text = globalConfiguration.ExcludeFileExtensions;
            _chkWebconfigBackup.Checked = globalConfiguration.BackupWebConfig;
            _chkEncodeNationalChars.Checked = globalConfiguration.EncodeNationalCharacters;
            // The checkbox shows the inverse of ZalneLix_SEOUP_Check_TabsTG.
            // saveGlobalConfiguration relies on this inversion to detect a change.
            _chkAutoCacheRebuild.Checked = !(DataProvider.Instance().ZalneLix_SEOUP_Check_TabsTG());

            // The selection is cleared first, so a LocalizationSelect value outside the three
            // cases below leaves no item selected.
            _rblLocalizationSelector.ClearSelection();

            switch (globalConfiguration.LocalizationSelect)
            {
                case LocalizationSelector.None:
                    _rblLocalizationSelector.SelectedValue = LocalizationSelector.None.ToString();
                    break;
                case LocalizationSelector.Apollo:
                    _rblLocalizationSelector.SelectedValue = LocalizationSelector.Apollo.ToString();
                    break;
                case LocalizationSelector.Ealo:
                    _rblLocalizationSelector.SelectedValue = LocalizationSelector.Ealo.ToString();
                    break;
            }

            _chkRobotsReplaceEnabled.Checked = globalConfiguration.ReplaceRobotstxtFile;
            _chkAbsoluteRulesMatch.Checked = globalConfiguration.AbsoluteRulesMatch;

        }

        /// <summary>
        /// Builds a fresh GlobalConfiguration from the form. LocalizationSelect is set by the
        /// switch below and EnablePlugRules is taken from the stored file; any other property not
        /// assigned here keeps the default of a new instance when the object is serialized.
        /// </summary>
        private void saveGlobalConfiguration()
        {
            GlobalConfiguration globalConfiguration =
                new GlobalConfiguration
                    {
                        DoNotRewrite = _txtRegexFilters.Text,
                        CacheTimeout = Convert.ToInt32(_txtCacheTimeout.Text),
                        KeepAliveRequestMinutes = Convert.ToInt32(_txtKeepAliveRequestMinutes.Text),
                        CapitalsURLToSmallLetters = _chbCapitalsURLToSmallLetters.Checked,
                        Generate301RulesAllPagesWithCapitals = _chkGenerate301RulesAllPagesWithCapitals.Checked,
                        LoggingOnOff = _chkLoggingOnOff.Checked,
                        ExcludeFileExtensions = _txtExcludeFileExt.Text,
                        BackupWebConfig = _chkWebconfigBackup.Checked,
                        EncodeNationalCharacters = _chkEncodeNationalChars.Checked,
                        ReplaceRobotstxtFile = _chkRobotsReplaceEnabled.Checked
                        , AbsoluteRulesMatch = _chkAbsoluteRulesMatch.Checked
                    };
            // The robots settings in web.config are synced to the checkbox only when
            // CheckMelveTecFriendlyUrlEnabled returns true; otherwise web.config is not touched
            // here.
            if (UtilsConfig.CheckMelveTecFriendlyUrlEnabled())
            {
                RobotsWebConfigController robotsWebconfigController = new RobotsWebConfigController();
                if (globalConfiguration.ReplaceRobotstxtFile)
                {
                    robotsWebconfigController.SaveConfig();
                }
                else
                {
                    robotsWebconfigController.RemoveConfig();
                }
            }

            // An unselected list yields an empty value, which matches no case, so
            // LocalizationSelect keeps the default of a new instance.
            switch (_rblLocalizationSelector.SelectedValue)
            {
                case "None":
                    globalConfiguration.LocalizationSelect = LocalizationSelector.None;
                    break;
                case "Apollo":
                    globalConfiguration.LocalizationSelect = LocalizationSelector.Apollo;
                    break;
                case "Ealo":
                    globalConfiguration.LocalizationSelect = LocalizationSelector.Ealo;
                    break;
            }
            
            // Plug rules are switched on the plug rules screen: their flag is kept as saved there.
            if (File.Exists(UtilsConfig.ReturnGlobalSettingsFileName()))
            {
                globalConfiguration.EnablePlugRules = ((GlobalConfiguration)UtilsConfig.Deserialize(UtilsConfig.ReturnGlobalSettingsFileName(), new GlobalConfiguration())).EnablePlugRules;
            }
            UtilsConfig.Serialize(UtilsConfig.ReturnGlobalSettingsFileName(), globalConfiguration);

            // The toggle runs only when the checkbox and the check disagree with the inverse shown
            // at load. For example, if the check returned true, the box loaded unticked; ticking
            // it gives true == true, so ZalneLix_SEOUP_DisableEnable_TabsTG is called once.
            if (_chkAutoCacheRebuild.Checked == DataProvider.Instance().ZalneLix_SEOUP_Check_TabsTG())
            {
                DataProvider.Instance().ZalneLix_SEOUP_DisableEnable_TabsTG();
            }
        }
        #endregion
    }
}
