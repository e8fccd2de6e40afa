/*
 * Code-behind for a DNN module that serves as a 404 page. On the first, non-postback load it shows
 * the portal's 404 text for the page culture, records the current tab id in the portal settings
 * file and marks the page noindex,nofollow. On every load it labels two superuser-only buttons by
 * reading web.config. One button switches the friendly-URL provider and HTTP module registration
 * between the DNN types and this module's own types. The other calls the localization-extension
 * controller, and both relabel the buttons afterwards. Event handlers are attached in OnInit,
 * before Load runs.
 */
#region

using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ZalneLix.SEO.URLProvider.Config;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Search;
using ZalneLix.SEO.URLProvider.Utils.Tabs;
using Microsoft.ApplicationBlocks.Data;
using ZalneLix.SEO.URLProvider.Utils.Robots;
using ZalneLix.SEO.URLProvider.Utils.LocalExtens;
using System.IO;
using System.Xml;

#endregion

namespace ZalneLix.SEO.URLProvider.UI.PnF
{
    public class SEOUP_404 : PortalModuleBase, IActionable, IPortable, ISearchable
    {
        /// <summary>
        /// Assigned by ASP.NET from controls with matching IDs in the markup; InitializeComponent
        /// needs both buttons to be present.
        /// </summary>
        protected Literal _lit404Text;
        protected Literal _litBR;
        protected Button _btnDisableEnableSEOUP;
        protected Button _cmdEnableLocalization;

        #region IActionable Members

        /// <summary>
        /// Offers one menu action, shown to users with Edit access, that links to the module's edit
        /// control via EditUrl().
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                var actions = new ModuleActionCollection
                {
                    {
                        GetNextActionID(),
                        Localization.GetString("AddContent.Action", LocalResourceFile),
                        "AddContent.Action",
                        "",
                        "",
                        EditUrl(),
                        false,
                        DotNetNuke.Security.SecurityAccessLevel.Edit,
                        true,
                        false
                    }
                };
                return actions;
            }
        }

        #region Not-implemented methods

        /// <summary>
        /// Returns null, so the module exports no content; GetSearchItems below likewise yields no
        /// search items.
        /// </summary>
        public string ExportModule(int moduleID)
        {
            return null;
        }

        public SearchItemInfoCollection GetSearchItems(ModuleInfo modInfo)
        {
            return null;
        }

        public void ImportModule(int moduleID, string content, string version, int userId)
        {
        }

        #endregion

        #endregion

        #region Event Handlers
        /// <summary>
        /// Handlers must be wired here, after base initialization and before the Load event, or
        /// page_Load would not run.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            InitializeComponent();
        }

        #endregion

        #region Private Function

        /// <summary>
        /// Makes the portal settings file record the tab this module sits on. It loads that file;
        /// when the file is missing, it builds a configuration from the portal-default file,
        /// copying only the portal id, replace character, page extension, friendly-URL flag, 404
        /// redirect flag and link-click flag. The file is written only when the stored ModuleTabID
        /// differs from TabId, so repeat loads on the same tab write nothing.
        /// </summary>
        private void checkTabIDinSettings()
        {
            var finalPortalConfig = new PortalConfiguration();
            string settingPath = UtilsConfig.ReturnPortalSettingsFileName(ModuleConfiguration.DesktopModule.FolderName,
                                                                          PortalId);
            if (File.Exists(settingPath))
            {
                finalPortalConfig =
                    (PortalConfiguration) UtilsConfig.Deserialize(settingPath, finalPortalConfig);
            }
            else
            {
                var portalDefaultConfig = new PortalDefaultConfiguration();
                settingPath = UtilsConfig.ReturnPortalDefaultSettingsFileName(ModuleConfiguration.DesktopModule.FolderName);
                if (File.Exists(settingPath))
                {
                    portalDefaultConfig =
                        (PortalDefaultConfiguration) UtilsConfig.Deserialize(settingPath, portalDefaultConfig);
                }
                var portalConfig = new PortalConfiguration
                                       {
                                           PortalId = PortalId,
                                           ReplaceSpaceWithChar = portalDefaultConfig.ReplaceSpaceWithChar,
                                           PageExtension = portalDefaultConfig.PageExtension,
                                           EnableFriendlyURLs = portalDefaultConfig.EnableFriendlyURLs,
                                           Enable404Redirect = portalDefaultConfig.Enable404Redirect,
                                           EnableRewriteLinkClick = portalDefaultConfig.EnableRewriteLinkClick
                                       };
                finalPortalConfig = portalConfig;
            }
            if (finalPortalConfig.ModuleTabID != TabId)
            {
                finalPortalConfig.ModuleTabID = TabId;
                UtilsConfig.Serialize(UtilsConfig.ReturnPortalSettingsFileName(ModuleConfiguration.DesktopModule.FolderName, PortalId), finalPortalConfig);    
            }
        }

        #endregion

        #region Web Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += page_Load;
		    _btnDisableEnableSEOUP.Click += btnDisableEnableSEOUP_Click;
		    _cmdEnableLocalization.Click += _cmdEnableLocalization_Click;
        }

        /// <summary>
        /// Backs up web.config, passes the current state from IsLocalizeExtenEnabled to SaveConfig,
        /// then relabels the buttons from the updated file.
        /// </summary>
        void _cmdEnableLocalization_Click(object sender, EventArgs e)
	    {
            string strBackPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
	        UtilsConfig.CreateLEWebConfigBackup(strBackPath);
	        var localExtensController  = new LocalizeExtensionWebConfigController();
	        localExtensController.SaveConfig(localExtensController.IsLocalizeExtenEnabled());
            setButtonCaption();
	    }

	    /// <summary>
	    /// Switches URL rewriting. A web.config backup is made only if the global BackupWebConfig
	    /// setting is on. If the enabled check returns true, robots entries are removed and the DNN
	    /// module and provider types are written. Otherwise redirect rules are generated with the
	    /// CapitalsURLToSmallLetters setting and this module's types are written; robots handling
	    /// is added only when ReplaceRobotstxtFile is set.
	    /// </summary>
	    void btnDisableEnableSEOUP_Click(object sender, EventArgs e)
	    {
            string strBackPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";

			var globalConfig = new GlobalConfiguration();
	        string globalSettingsPath = UtilsConfig.ReturnGlobalSettingsFileName();
			if (File.Exists(globalSettingsPath))
			{
				globalConfig = (GlobalConfiguration)UtilsConfig.Deserialize(globalSettingsPath, globalConfig);
			}
			if (globalConfig.BackupWebConfig)
				UtilsConfig.CreateSEOWebConfigBackup(strBackPath);
            var robotsConfigController = new RobotsWebConfigController();
            var configController = new WebConfigController();
            var pc = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
            // The default friendlyUrl provider feeds a DNNFriendlyUrl, and SaveConfig receives its
            // settings.
            var dnnProvider = (Provider) pc.Providers[pc.DefaultProvider]; 
            var url = new DNNFriendlyUrl(dnnProvider);
            if (UtilsConfig.CheckMelveTecFriendlyUrlEnabled())
            {
                robotsConfigController.RemoveConfig();
                configController.SaveConfig(Consts._c_DOTNETNUKE_HTTPMODULETYPE,
                                            Consts._c_DOTNETNUKE_FRIENDLYURL_TYPE,
                                            url);
            }else
            {
                TabUtils.GenerateRedirectRules(url.CapitalsURLToSmallLetters);
                configController.SaveConfig(Consts._c_ZALNELIX_HTTPMODULETYPE,
                                            Consts._c_ZALNELIX_FRIENDLYURL_TYPE,
                                            url);
                if (globalConfig.ReplaceRobotstxtFile)
                {
                    robotsConfigController.SaveConfig();
                }
            }
		    setButtonCaption();
            
	    }
        #endregion

	    /// <summary>
	    /// Text, tab id and robots meta are set only on the first request; captions and superuser
	    /// visibility are refreshed on every request, including postbacks. Any exception goes to
	    /// DNN's module load exception handling instead of failing the page.
	    /// </summary>
	    private void page_Load(object sender, EventArgs e)
	    {
			try
			{
                    if (!Page.IsPostBack)
                    {
                        var text404 = new Text404(ModuleConfiguration.DesktopModule.FolderName);
                        // The stored text is HTML-decoded so the Literal renders it as markup; the
                        // page culture selects which text is read.
                        _lit404Text.Text = Server.HtmlDecode(text404.GetText(PortalId, ((PageBase)Page).PageCulture.Name));
											checkTabIDinSettings(); 
                        // Applied only if the header contains a control with ID MetaRobots.
                        var metaRobots = Page.Header.FindControl("MetaRobots");
                        if (metaRobots != null)
                        {
                            (metaRobots as HtmlMeta).Content = "noindex,nofollow";
                        }
                    }
		                setButtonCaption();	
				// Both buttons and the separator literal are visible only to superusers.
				_btnDisableEnableSEOUP.Visible = UserInfo.IsSuperUser;
						_cmdEnableLocalization.Visible = UserInfo.IsSuperUser;
						_litBR.Visible = UserInfo.IsSuperUser;
			}
			catch (Exception ex)
			{
				Exceptions.ProcessModuleLoadException(this, ex);
			}
	    }

		/// <summary>
		/// Labels both buttons from the current configuration. web.config is opened read-only with
		/// FileShare.ReadWrite so it can be read while another handle has it open, and XmlResolver
		/// is null so parsing fetches no external resources. The rewrite button shows the enabled
		/// caption only when the providers list has an add element named DNNFriendlyUrl whose type
		/// equals this module's provider type. A missing node at any level gives the disabled
		/// caption.
		/// </summary>
		private void setButtonCaption()
		{
			string strBackPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
			var webConfig = new XmlDocument();
			webConfig.XmlResolver = null;
			using (var sSource = new FileStream(strBackPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				bool found404Redirect = false;
				webConfig.Load(sSource);
                XmlNode rootNode = webConfig.SelectSingleNode("//configuration/dotnetnuke/friendlyUrl/providers");
				if (rootNode != null)
				{
                    XmlNode httpTypeProvider = rootNode.SelectSingleNode("add[@name='DNNFriendlyUrl']");
					if (httpTypeProvider != null)
					{
						foreach (XmlAttribute node in httpTypeProvider.Attributes)
						{
							if (node.Name == "type" &&
								node.Value == Consts._c_ZALNELIX_FRIENDLYURL_TYPE)
							{
								found404Redirect = true;
                                break;
							}

						}
					}
				}
				_btnDisableEnableSEOUP.Text = !found404Redirect
											  ? Localization.GetString("cmdFriendlyURLsDisabled", LocalResourceFile)
											  : Localization.GetString("cmdFriendlyURLsEnabled", LocalResourceFile);

			}
			var localConfigCtrl = new LocalizeExtensionWebConfigController();
			_cmdEnableLocalization.Text = !localConfigCtrl.IsLocalizeExtenEnabled()
				  ? Localization.GetString("_cmdEnableLocalizationDisabled", LocalResourceFile)
				  : Localization.GetString("_cmdEnableLocalizationEnabled", LocalResourceFile);
		}
	}
}
