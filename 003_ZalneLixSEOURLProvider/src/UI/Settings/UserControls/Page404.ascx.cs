/*
 * Lets an administrator edit the page-not-found text for each portal they administer and each
 * language enabled on it, holding unsaved edits in view state until Save. View state records the
 * last shown portal and language under fixed keys, and keeps each edited text under a key built
 * from the portal id, "_SEO404Text_" and the language code, such as "0_SEO404Text_en-US". Changing
 * either dropdown first stashes the editor text under the previous pair, then rebinds the lists
 * and loads the new pair's text, from view state when stashed or else from Text404. Save stashes
 * the current text, then merges every stashed text into a fully loaded Text404 and saves it.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security;
using System.Web;
using System.Web.Caching;
using System.Web.UI.WebControls;
using System.Xml;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

using System.Web.UI.HtmlControls;

using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
	/// <summary>
	/// Settings control for editing the page-not-found text per portal and language.
	/// </summary>
	public partial class Page404 : DotNetNuke.Entities.Modules.PortalModuleBase
	{
		#region Web Form Designer generated code

		/// <summary>
		/// Raises <see cref="E:System.Web.UI.Control.Init"/> event.
		/// </summary>
		/// <param name="e"><see cref="T:System.EventArgs"/>.</param>
		protected override void OnInit(EventArgs e)
		{
			// Init wires the Load and change handlers; subscribing after Init would miss the Load
			// event.
			base.OnInit(e);

			
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			this.InitializeComponent();
		}
		
		/// <summary>
		/// Initializes the component.
		/// </summary>
		private void InitializeComponent()
		{    

			this.Load += new System.EventHandler(this.Page_Load);
			_cmdSave.Click += new EventHandler(this.CmdSaveClick);
            _ddlPortals.SelectedIndexChanged += new EventHandler(this.DdlPortalsSelectedIndexChanged);
            _ddLanguages.SelectedIndexChanged += new EventHandler(this.DdLanguagesSelectedIndexChanged);
		}
		#endregion

        #region "Private Methods"
        private void loadFromResources()
        {
            _cmdSave.Text = Localization.GetString("cmdSave", LocalResourceFile);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // With AJAX installed, the save button is registered for a full postback, so its
                // click posts the whole page instead of a partial update.
                if (AJAX.IsInstalled())
                {
                    AJAX.RegisterScriptManager();
                    System.Web.UI.ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(_cmdSave);
                }
                // Binding happens only on the first request. After that, the dropdown handlers and
                // view state carry the current portal, language and stashed texts.
                if (!Page.IsPostBack)
                {
                    loadFromResources();
                    bindPortals();
                    bind404Text();
                    setTextCode();
                }
            }
            catch (Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        
        protected void DdlPortalsSelectedIndexChanged(object sender, EventArgs e)
        {
            // The order matters: set404Text must run while view state still names the previous
            // portal and language, so the text is stashed under them. The final setTextCode
            // records the language chosen after bindLanguages has rebuilt the list.
            set404Text();
            bindLanguages();
            bind404Text();
            setTextCode();
        }
        protected void DdLanguagesSelectedIndexChanged(object sender, EventArgs e)
        {
            set404Text();
            bind404Text();
            setTextCode();
        }

        protected void CmdSaveClick(object sender, EventArgs e)
        {
            // setTextCode makes the displayed portal and language the last pair, so set404Text
            // stashes the current editor text under them before the merge.
            setTextCode();
            set404Text();
            Text404 txt404 = new Text404(ModuleConfiguration.DesktopModule.FolderName);
            txt404.LoadAll();
            // Every portal in the list is checked against each of its enabled locales, and only
            // pairs with a stashed text are passed to AddText; pairs that were never edited are
            // left as Text404 loaded them.
            foreach (ListItem li in _ddlPortals.Items)
            {
                LocaleCollection localeCollection = getEnabledLocalesByPortalId(int.Parse(li.Value));
                foreach (string langCode in localeCollection)
                {
                    string textKey = li.Value + "_SEO404Text_" + langCode;
                    if (ViewState[textKey] != null)
                    {
                        txt404.AddText(int.Parse(li.Value), langCode, ViewState[textKey].ToString());
                    }
                }

            }
            txt404.Save();
        }

        void bindPortals()
		{
            DotNetNuke.Entities.Portals.PortalController portals = new PortalController();
            RoleController rc = new RoleController();
            ArrayList portalArray = UtilsConfig.GetPortals();
            ArrayList resultArray = new ArrayList();
            // Superusers see every portal. Other users see only portals where GetUserRole returns
            // a role record for them in that portal's administrator role.
            if (!UserInfo.IsSuperUser)
            {
                foreach (PortalInfo p in portalArray)
                {
                    UserRoleInfo uri = rc.GetUserRole(p.PortalID, UserId, p.AdministratorRoleId);
                    if (uri != null)
                    {
                        resultArray.Add(p);
                    }
                }
            }
            else
            {
                resultArray = portalArray;
            }
			_ddlPortals.DataSource = resultArray;
			_ddlPortals.DataBind();
			
			// The current portal is preselected when it is in the list, and bindLanguages then
			// builds the language list for whichever portal ends up selected.
			ListItem thisPortal = _ddlPortals.Items.FindByValue(PortalId.ToString());
			if (thisPortal != null)
			{
				thisPortal.Selected = true;
			}

            bindLanguages();

		}
        void bindLanguages()
        {
            // Items are cleared first, so switching portals replaces the old portal's languages
            // instead of appending to them.
            _ddLanguages.Items.Clear();
            LocaleCollection localeCollection = getEnabledLocalesByPortalId(int.Parse(_ddlPortals.SelectedValue));

            foreach (string supportedLanguage in localeCollection)
            {
                CultureInfo ci = CultureInfo.CreateSpecificCulture(supportedLanguage);
                _ddLanguages.Items.Add(new ListItem(ci.DisplayName, ci.Name));
            }
            _ddLanguages.DataBind();
            // The language row is hidden when a portal has a single enabled locale, leaving that
            // one item selected.
            _trLanguages.Visible = (localeCollection.Count > 1);
        }
        void bind404Text()
        {
            string txtKey = _ddlPortals.SelectedValue + "_SEO404Text_" + _ddLanguages.SelectedValue;
            // A stashed, unsaved text for the selected pair takes precedence over the stored text
            // from Text404.
            if (ViewState[txtKey] != null)
            {
                _txe404Text.Text = ViewState[txtKey].ToString();
                return;
            }
            Text404 txt404 = new Text404(ModuleConfiguration.DesktopModule.FolderName);
            _txe404Text.Text = txt404.GetText(int.Parse(_ddlPortals.SelectedValue), _ddLanguages.SelectedValue);
        }
        /// <summary>
        /// When Locales.Portal-{id}.xml exists in the application resource directory, returns the
        /// supported locales minus those listed under locales/inactive, and caches the result with
        /// a dependency on that file so that editing the file drops the cache entry. Without the
        /// file, the host-wide supported locales are returned.
        /// </summary>
        private static LocaleCollection getEnabledLocalesByPortalId(int portalID)
        {
            string cacheKey = "";
            HttpServerUtility Server = HttpContext.Current.Server;
            string localePortalResourceFile = Server.MapPath(Localization.ApplicationResourceDirectory + "/Locales.Portal-" + portalID + ".xml");
            //checks, if there is locale file for portal. If so, the return value should be number of enabled languages
            if (File.Exists(localePortalResourceFile))
            {
                cacheKey = "dotnetnuke-enabledlocales" + portalID.ToString();
                LocaleCollection supportedLanguages = (LocaleCollection)DataCache.GetCache(cacheKey);

                if (supportedLanguages == null)
                {
                    //initialize resulting collection
                    supportedLanguages = new LocaleCollection();

                    //check, if there are any inactive cultures in file
                    XmlDocument xmlInactive = new XmlDocument();
                    bool containsInactivedLanguages = false;
                    // If this load fails, containsInactivedLanguages stays false and no locale is
                    // filtered out below.
                    try
                    {
                        xmlInactive.Load(localePortalResourceFile);
                        containsInactivedLanguages = true;
                    }
                    catch
                    {
                        //eat the ex.
                    }
                    CacheDependency dependency;

                    //create XmlDocument 
                    dependency = new CacheDependency(localePortalResourceFile);
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(localePortalResourceFile);

                    //get all supported languages
                    LocaleCollection allLanguages = Localization.GetSupportedLocales();

                    //loop thru keys and look up inactive languages
                    //when inactive language is not found, it is added to collection

                    foreach (string key in allLanguages)
                    {
                        // A locale is kept unless the file lists it by exact text. For example,
                        // "de-DE" is dropped when an element under locales/inactive contains
                        // de-DE.
                        if (!containsInactivedLanguages 
                            || xmlInactive.SelectSingleNode("//locales/inactive/locale[.='" + key + "']") == null)
                        {
                            Locale supportedLanguage = new Locale();
                            supportedLanguage.Text = allLanguages[key].Text;
                            supportedLanguage.Code = key;
                            supportedLanguage.Fallback = allLanguages[key].Fallback;
                            supportedLanguages.Add(key, supportedLanguage);
                        }
                    }

                    //cache locales
                    if (Host.PerformanceSetting != DotNetNuke.Common.Globals.PerformanceSettings.NoCaching)
                    {
                        DataCache.SetCache(cacheKey, supportedLanguages, dependency);
                    }
                }
                //supported languages are in cache
                return supportedLanguages;
            }
            //there are not localized portal resources, return data from host resources.
            return Localization.GetSupportedLocales();
        }
        void setTextCode()
        {
            // The two fixed keys record the pair that set404Text will stash under on the next
            // change or save.
            if (ViewState["SEO404TextPortalID"] != null)
            {
                ViewState.Remove("SEO404TextPortalID");
            }
            
            ViewState.Add("SEO404TextPortalID", _ddlPortals.SelectedValue);
            if (ViewState["SEO404TextLangCode"] != null)
            {
                ViewState.Remove("SEO404TextLangCode");
            }

            ViewState.Add("SEO404TextLangCode", _ddLanguages.SelectedValue);
        }
        int getLastPortalID()
        {
            if (ViewState["SEO404TextPortalID"] == null)
            {
                // -1 means no pair has been recorded yet; set404Text then builds a key starting
                // with "-1".
                return -1;
            }
            return int.Parse(ViewState["SEO404TextPortalID"].ToString());
        }
        string getLastLanguageCode()
        {
            if (ViewState["SEO404TextLangCode"] == null)
            {
                return string.Empty;
            }
            return ViewState["SEO404TextLangCode"].ToString();
        }
        void set404Text()
        {

            // Any earlier stash for the last pair is removed first, so clearing the editor also
            // discards a pending edit.
            string txtKey = getLastPortalID() + "_SEO404Text_" + getLastLanguageCode();
            if (ViewState[txtKey] != null)
            {
                ViewState.Remove(txtKey);
            }

            string defaultText404 = Localization.GetString("404TextDefault.Text", "~/DesktopModules/" +
                ModuleConfiguration.DesktopModule.FolderName + "/UI/PnF/App_LocalResources/SEOUP_404.ascx.resx");
            // Only non-empty text that differs from the default text in the page-not-found
            // resource file is stashed. Leaving the default in place therefore sends nothing to
            // Text404 for that pair on save.
            if (!string.IsNullOrEmpty(_txe404Text.Text) && _txe404Text.Text != defaultText404)
            {
                ViewState.Add(txtKey, _txe404Text.Text);
            }

            setTextCode();
        }
        #endregion
	}
}
