/*
 * Code-behind for a DotNetNuke module settings control that edits how a sitemap is displayed and
 * how a search-engine sitemap is produced. On the first request page_Load binds every list from
 * the portal, resource files and folders. LoadSettings then copies the stored SiteMapSettingsInfo
 * into the controls, and setVisibility shows only the rows that fit the chosen layout type; on
 * postbacks the change handlers rerun that visibility logic. Per-level parent icons picked with
 * the accept link are held in a session hashtable until UpdateSettings saves them with every other
 * control value, rebuilds the cached sitemap file and redirects. Other handlers ping a search
 * engine with the sitemap URL, toggle the sitemap handler in web.config and add a scheduled
 * sitemap job.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Reflection;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Scheduling;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using ZalneLix.SEO.SiteMap.Utils;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Data;
namespace ZalneLix.SEO.SiteMap.UI {
    /// <summary>
    ///	The EditSiteMap class manages Module Settings
    /// </summary>
    public class EditSiteMap : PortalModuleBase
    {
        protected Literal _litSubmitSiteMapResults;
        /// <summary>
        /// Working table of level icons kept in Session under the LevelIconsT key; page_Load
        /// restores it on every request and fillLevelIcons writes it back after each change.
        /// </summary>
        private Hashtable _levelIconsT;
        /// <summary>
        /// Per-level icons accepted in this session, keyed "level_&lt;n&gt;". accept writes them,
        /// readIcoForLevel prefers them over the saved module Settings, and UpdateSettings copies
        /// them into LevelIcons before the key is dropped from Session.
        /// </summary>
        private Hashtable _levelIcons;
        /// <summary>
        /// Restored from Session on every page_Load; sessionRemove and the cancel handler clear its
        /// key.
        /// </summary>
        private Hashtable _tableIconsT;
        protected System.Web.UI.WebControls.RadioButtonList _rblUseTitleName;
        /// <summary>
        /// Settings for TabModuleId, reloaded on each page_Load; LoadSettings and setVisibility
        /// read it, while UpdateSettings and saveCache each load their own copy.
        /// </summary>
        private ZalneLix.SEO.SiteMap.Config.SiteMapSettingsInfo _smInfo;
        protected DropDownList _cboDefaultParentIco;
        protected DropDownList _cboLevel;
        protected DropDownList _cboTemplate;
        protected DropDownList _cboType;
        protected LinkButton _lnkAccept2;
        protected LinkButton _lnkCancel2;
        protected LinkButton _lnkUpdate2;
        protected RadioButtonList _rbChildOnly;
        protected RadioButtonList _rbGoogleHideTabs;
        protected RadioButtonList _rbIconSource;
        protected RadioButtonList _rbParentIco;
        protected RadioButtonList _rbShowHideTabs;
        protected RadioButtonList _rbShowLines;
        protected RadioButtonList _rbOrgChartStartCollapsed;
        protected HtmlTableRow _trAccept;
        protected HtmlTableRow _trChildOnly;
        protected HtmlTableRow _trDefaultParentIco;
        protected HtmlTableRow _trGoogle;
        protected HtmlTableRow _trGoogleHideTabs;
        protected HtmlTableRow _trLevel;
        protected HtmlTableRow _trParentIco;
        protected HtmlTableRow _trParentIcoFile;
        protected HtmlTableRow _trShowHideTabs;
        protected HtmlTableRow _trShowHideTabsSub;
        protected HtmlTableRow _trOrgChartStartCollapsed;
        protected HtmlTableRow _trShowLines;
        protected HtmlTableRow _trSourceIco;
        protected HtmlTableRow _trTemplate;
        protected HtmlTableRow _trType;
        protected TextBox _txtName;
        protected DotNetNuke.UI.UserControls.UrlControl _urlParentIco;
        protected CheckBox _checkBox1;
        protected CheckBox _chkActiveForumsEntries;
        protected CheckBox _chkBlogEntries;
        protected CheckBox _chkForumEntries;
        protected CheckBox _chkMyProfileEntries;
        protected CheckBox _chkNewsArticlesEntries;
        protected CheckBox _chkPropertyAgentEntries;
        protected CheckBox _chkShowAlsoCurrentTab;
        protected CheckBox _chkUvgEntries;
        protected DropDownList _ddlAliases;
        protected DropDownList _ddlAttachToEvent;
        protected DropDownList _ddlHierarchy;
        protected DropDownList _ddlFrequency;
        protected DropDownList _ddlPriority;
        protected DropDownList _ddlRetainHistoryNum;
        protected DropDownList _ddlRetryTimeLapseMeasurement;
        protected DropDownList _ddlTimeLapseMeasurement;
        protected GridView _gvExcludeTabs;
        protected GridView _gvGoogleExcludeTabs;
        protected DotNetNuke.UI.UserControls.LabelControl _plStartAtLevel;
        protected HtmlTableRow _property;
        protected RadioButtonList _rbHierarchy;
        protected RadioButtonList _rbMultiPortal;
        protected HtmlTable _tblGoogleSiteMap;
        protected HtmlTableRow _trGoogleHideTabsSub;
        protected HtmlTableRow _trMultiPortal;
        protected TextBox _txtRetryTimeLapse;
        protected TextBox _txtTimeLapse;
        protected CheckBox _chkNorderelEntries;
        protected Button _cmdEnableWebService;
        protected TextBox _txtSiteMapUrl;
        protected LinkButton _lnkSubmitSiteMap;
        protected CheckBox _chkCBEntries;
        protected CheckBox _chkUseCache;
        protected LinkButton _lnkManageTemplates;
        protected CheckBox _chkIncludeOnlyActiveProducts;
        protected CheckBox _chkPackSitemapFiles;
        protected TextBox txtTimeLapseI;
        protected DropDownList ddlTimeLapseMeasurementI;
        protected TextBox txtRetryTimeLapseI;
        protected DropDownList ddlRetryTimeLapseMeasurementI;
        protected DropDownList ddlRetainHistoryNumI;
        protected DropDownList ddlAttachToEventI;
        protected LinkButton cmdAddImportToSchedule;
        protected DotNetNuke.UI.UserControls.LabelControl lblAddImportToScheduleError;
        protected RadioButtonList _rblPlaceSitemap;
        protected RadioButtonList _rblLocalizationSelector;
        protected RadioButtonList _rblLocalizationExtension;
        protected DropDownList _ddlDefaultLanguage;
        protected CheckBox _chkASEntries;
        protected DropDownList _ddlLocalizationExtRootTabId;
        protected HtmlTableRow _trLocalizationExtRootTabId;
        protected CheckBox _chkLiveBlogEntries;
        protected CheckBox _chkSunBlogEntrie;
        protected CheckBox _chkEasyNewsEntries;
        protected CheckBox _chkNBStoreEntries;

        /// <summary>
        /// Wires the remaining change and click handlers. page_Load calls it on every request
        /// because handlers added in code are not kept across postbacks, and attaching them during
        /// Load still works since ASP.NET raises postback change and click events after Load. Three
        /// lists share cboType_SelectedIndexChanged: changing the layout type, turning parent icons
        /// on or off, or changing the icon source all rerun setVisibility.
        /// </summary>
        private void initEvents()
        {
            _lnkCancel2.Click += new EventHandler(lnkCancel_Click);
            _cboType.SelectedIndexChanged += new EventHandler(this.cboType_SelectedIndexChanged);
            _rbParentIco.SelectedIndexChanged += new EventHandler(this.cboType_SelectedIndexChanged);
            _rbIconSource.SelectedIndexChanged += new EventHandler(this.cboType_SelectedIndexChanged);
            _lnkAccept2.Click += new EventHandler(lnkAccept2_Click);
            _cboLevel.SelectedIndexChanged += new EventHandler(this.cboLevel_SelectedIndexChanged);
            _lnkUpdate2.Click += new EventHandler(lnkUpdate2_Click);
            _rbChildOnly.SelectedIndexChanged += new EventHandler(this.rbChildOnly_SelectedIndexChanged);
            _rbHierarchy.SelectedIndexChanged += new EventHandler(this.rbHierarchy_SelectedIndexChanged);
            _rbGoogleHideTabs.SelectedIndexChanged += new EventHandler(this.rbGoogleHideTabs_SelectedIndexChanged);
            _rbShowHideTabs.SelectedIndexChanged += new EventHandler(this.rbShowHideTabs_SelectedIndexChanged);
        }
        /// <summary>
        /// Replaces the caller's table with the session entry under pLiteral, or with a new empty
        /// Hashtable when the key is missing or holds another type, so callers never see null
        /// afterwards. The new empty table is not put into Session here; it is stored only once
        /// accept or fillLevelIcons writes it back.
        /// </summary>
        private void getDataFromSession(ref Hashtable pHashTable, string pLiteral) {
            var tempObject = Session[pLiteral] as Hashtable;
            pHashTable = tempObject ?? (new Hashtable());
        }

        /// <summary>
        /// LoadSettings loads the settings from the Database and displays them
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                // Copies only on the first request; on postbacks the controls keep user edits
                // through view state, and reloading here would overwrite them. It needs _smInfo
                // already loaded by page_Load and every list already bound, since FindByValue and
                // SelectedValue look for existing items.
                if ((!Page.IsPostBack))
                {
                    // Setting SelectedValue on a list to a value it does not contain throws
                    // ArgumentOutOfRangeException, which ends the whole copy through the catch
                    // below and leaves every later control at its markup default.
                    this._rbMultiPortal.SelectedValue = this._smInfo.MultiPortal;
                    this._rbShowHideTabs.SelectedValue = ZalneLix.SEO.SiteMap.Utils.Utils.Iif(this._smInfo.ShowHiddenTabs, "1", "0");
                    this._rbGoogleHideTabs.SelectedValue = this._smInfo.GoogleIncludeHiddenTabs;
                    Utils.Utils.SetComboByVal(this._cboType, this._smInfo.Type);
                    this._rbShowLines.SelectedValue = this._smInfo.ShowLines;
                    _rbOrgChartStartCollapsed.SelectedValue = _smInfo.OrgChartStartCollapsed;
                    this._rbParentIco.SelectedValue = this._smInfo.ParentIconOn;
                    this._rbIconSource.SelectedValue = this._smInfo.IconSource;
                    this._rbChildOnly.SelectedValue = this._smInfo.ChildOnly;
                    // These first seven flags go straight to bool.Parse, which throws on null,
                    // empty or anything but True/False in any casing; that exception also lands in
                    // the catch. The flags further down are guarded with IsNullOrEmpty, so a
                    // missing setting just leaves that checkbox as it was.
                    this._chkBlogEntries.Checked = bool.Parse(this._smInfo.BlogEntries);
                    this._chkForumEntries.Checked = bool.Parse(this._smInfo.ForumEntries);
                    this._chkMyProfileEntries.Checked = bool.Parse(this._smInfo.MyProfileEntries);
                    this._chkUvgEntries.Checked = bool.Parse(this._smInfo.UVgEntries);
                    this._chkNewsArticlesEntries.Checked = bool.Parse(this._smInfo.NewsArticlesEntries);
                    this._chkPropertyAgentEntries.Checked = bool.Parse(this._smInfo.PropertyAgentEntries);
                    this._chkActiveForumsEntries.Checked = bool.Parse(this._smInfo.ActiveForumsEntries);
                    // Dropdowns are matched with FindByValue instead of SelectedValue, so a stored
                    // value that no longer exists, such as the id of a removed alias, is skipped
                    // and the list keeps its default first item.
                    ListItem _itmFnd = _ddlAliases.Items.FindByValue(this._smInfo.PortalAliasId);
                    if (_itmFnd != null)
                    {
                        _itmFnd.Selected = true;
                    }
                    _itmFnd = _ddlFrequency.Items.FindByValue(this._smInfo.GoogleFrequency);
                    if (_itmFnd != null)
                    {
                        _itmFnd.Selected = true;
                    }
                    _itmFnd = _ddlPriority.Items.FindByValue(this._smInfo.GooglePriority);
                    if (_itmFnd != null)
                    {
                        _itmFnd.Selected = true;
                    }
                    this._chkShowAlsoCurrentTab.Checked = bool.Parse(this._smInfo.ShowAlsoCurrentTab);
                    _itmFnd = _ddlHierarchy.Items.FindByValue(this._smInfo.HierarchyStartLevel);
                    if (_itmFnd != null)
                    {
                        _itmFnd.Selected = true;
                    }
                    this._rbHierarchy.SelectedValue = this._smInfo.ShowCurrentHierarchy;
                    // The start-level list and its label show only when the stored flag is exactly
                    // "True"; the comparison is case-sensitive, the same test
                    // rbHierarchy_SelectedIndexChanged uses.
                    _ddlHierarchy.Visible = this._rbHierarchy.SelectedValue == "True";
                    _plStartAtLevel.Visible = this._rbHierarchy.SelectedValue == "True";
                    if (!string.IsNullOrEmpty(_smInfo.NorderelEntries))
                    {
                        _chkNorderelEntries.Checked = bool.Parse(_smInfo.NorderelEntries);
                    }
                    if (!string.IsNullOrEmpty(_smInfo.CBEntries))
                    {
                        _chkCBEntries.Checked = bool.Parse(_smInfo.CBEntries);
                    }
                    if (!string.IsNullOrEmpty(_smInfo.UseCache))
                    {
                        _chkUseCache.Checked = bool.Parse(_smInfo.UseCache);
                    }
                    // Set to checked before the guard, so an empty stored value means only active
                    // products are included; the other guarded flags fall back to the markup
                    // default instead.
                    _chkIncludeOnlyActiveProducts.Checked = true;
                    if (!string.IsNullOrEmpty(_smInfo.IncludeOnlyActiveProducts))
                    {
                        _chkIncludeOnlyActiveProducts.Checked = bool.Parse(_smInfo.IncludeOnlyActiveProducts);
                    }
                    
                    if (!string.IsNullOrEmpty(_smInfo.PackSitemapFiles))
                    {
                        _chkPackSitemapFiles.Checked = bool.Parse(_smInfo.PackSitemapFiles);
                    }
                    if (!string.IsNullOrEmpty(_smInfo.StorePlaceSitemapFiles))
                    {
                        _rblPlaceSitemap.SelectedValue = _smInfo.StorePlaceSitemapFiles;
                    }
                    // Cleared first so a selector value outside the three cases leaves nothing
                    // selected rather than an earlier choice. UpdateSettings maps back by
                    // comparing the selected value with the same enum names.
                    this._rblLocalizationSelector.ClearSelection();
                    switch (_smInfo.LocalizationSelector)
                    {
                        case LocalizationSelector.None: 
                            this._rblLocalizationSelector.SelectedValue = LocalizationSelector.None.ToString(); 
                            break;
                        case LocalizationSelector.Apollo: 
                            this._rblLocalizationSelector.SelectedValue = LocalizationSelector.Apollo.ToString(); 
                            break;
                        case LocalizationSelector.Ealo: 
                            this._rblLocalizationSelector.SelectedValue = LocalizationSelector.Ealo.ToString(); 
                            break;
                    }
                    this._rblLocalizationExtension.ClearSelection();
                    _rblLocalizationExtension.SelectedValue = _smInfo.LocalizationExtension;
                    this._ddlDefaultLanguage.ClearSelection();
                    this._ddlDefaultLanguage.SelectedValue = _smInfo.DefaultLanguage;
                    if (!string.IsNullOrEmpty(_smInfo.ASEntries))
                    {
                        _chkASEntries.Checked = bool.Parse(_smInfo.ASEntries);
                    }
                    _itmFnd = _ddlLocalizationExtRootTabId.Items.FindByValue(_smInfo.LocalizationExtRootTabId);
                    if (_itmFnd != null)
                    {
                        _itmFnd.Selected = true;
                    }
                    if (!string.IsNullOrEmpty(_smInfo.LiveBlogEntries))
                    {
                        _chkLiveBlogEntries.Checked = bool.Parse(_smInfo.LiveBlogEntries);
                    }
                    if (!string.IsNullOrEmpty(_smInfo.SunBlogEntries))
                    {
                        _chkSunBlogEntrie.Checked = bool.Parse(_smInfo.SunBlogEntries);
                    }
                    if (!string.IsNullOrEmpty(_smInfo.EasyNewsEntries))
                    {
                        _chkEasyNewsEntries.Checked = bool.Parse(_smInfo.EasyNewsEntries);
                    }
                    if (!string.IsNullOrEmpty(_smInfo.NBStoreEntries))
                    {
                        _chkNBStoreEntries.Checked = bool.Parse(_smInfo.NBStoreEntries);
                    }
                    // UseTabTitle is a bool, so ToString gives "True" or "False"; the list items
                    // must carry those values because UpdateSettings passes the selection to
                    // Convert.ToBoolean.
                    this._rblUseTitleName.SelectedValue = _smInfo.UseTabTitle.ToString();
                    // Runs after the extension list is set so the root-tab row matches the stored
                    // extension choice.
                    setLocalizationExtRootTabSelectionVisibility();
                }
            }
            catch (Exception exc)
            {
                //Module failed to load
                Exceptions.ProcessModuleLoadException(this, exc);
            }

        }

        /// <summary>
        /// UpdateSettings saves the modified settings to the Database
        /// </summary>
        public void UpdateSettings()
        {
            try
            {
                // Loads a fresh settings object into a local that hides the _smInfo field, so
                // every property not set below keeps its stored value rather than what page_Load
                // read earlier in the request.
                SiteMapSettingsInfo _smInfo = SiteMapSettingsController.LoadTabModuleSettings(TabModuleId);
                // Template and TemplateUnorderedList share one combo: the unordered-list layout
                // ("-5") writes the combo into TemplateUnorderedList, every other type into
                // Template. Clearing TemplateUnorderedList first makes it non-empty only when "-5"
                // is saved, while Template keeps its previous value in that case.
                _smInfo.TemplateUnorderedList = "";
                _smInfo.Type = _cboType.SelectedValue;
                if (_smInfo.Type != "-5")
                {
                    _smInfo.Template = _cboTemplate.SelectedValue;
                }
                else
                {
                    _smInfo.TemplateUnorderedList = _cboTemplate.SelectedValue;
                }
                _smInfo.ShowLines = _rbShowLines.SelectedValue;
                _smInfo.OrgChartStartCollapsed = _rbOrgChartStartCollapsed.SelectedValue;
                _smInfo.ParentIconOn = _rbParentIco.SelectedValue;
                _smInfo.IconSource = _rbIconSource.SelectedValue;
                _smInfo.ChildOnly = this._rbChildOnly.SelectedValue;
                // ShowHiddenTabs is stored as a real bool, true only for the value "1"; the other
                // radio lists are stored as their raw string values.
                _smInfo.ShowHiddenTabs = this._rbShowHideTabs.SelectedValue == "1";
                _smInfo.MultiPortal = this._rbMultiPortal.SelectedValue;
                _smInfo.GoogleIncludeHiddenTabs = this._rbGoogleHideTabs.SelectedValue;
                _smInfo.BlogEntries = this._chkBlogEntries.Checked.ToString();
                _smInfo.ForumEntries = this._chkForumEntries.Checked.ToString();
                _smInfo.MyProfileEntries = this._chkMyProfileEntries.Checked.ToString();
                _smInfo.UVgEntries = this._chkUvgEntries.Checked.ToString();
                _smInfo.NewsArticlesEntries = this._chkNewsArticlesEntries.Checked.ToString();
                _smInfo.PropertyAgentEntries = this._chkPropertyAgentEntries.Checked.ToString();
                _smInfo.ActiveForumsEntries = this._chkActiveForumsEntries.Checked.ToString();
                _smInfo.PortalAliasId = _ddlAliases.SelectedValue;
                _smInfo.GooglePriority = _ddlPriority.SelectedValue;
                _smInfo.GoogleFrequency = _ddlFrequency.SelectedValue;
                // Excluded tabs are packed as ":id:" strings, see getSelectedTabs; getHiddenTabs
                // decodes the same format when the page is next opened.
                _smInfo.ExcludedHiddenTabs = getSelectedTabs();
                _smInfo.ExcludedGoogleHiddenTabs = getGoogleSelectedTabs();
                _smInfo.ShowAlsoCurrentTab = this._chkShowAlsoCurrentTab.Checked.ToString();
                // Icon source "0" means the built-in image combo; any other value takes the file
                // chosen in the URL control.
                _smInfo.ParentIcon = _rbIconSource.SelectedValue == "0" ? _cboDefaultParentIco.SelectedValue : _urlParentIco.Url;
                _smInfo.HierarchyStartLevel = this._ddlHierarchy.SelectedValue;
                _smInfo.ShowCurrentHierarchy = this._rbHierarchy.SelectedValue;
                _smInfo.NorderelEntries = this._chkNorderelEntries.Checked.ToString();
                _smInfo.CBEntries = this._chkCBEntries.Checked.ToString();
                _smInfo.UseCache = this._chkUseCache.Checked.ToString();
                _smInfo.IncludeOnlyActiveProducts = this._chkIncludeOnlyActiveProducts.Checked.ToString();
                _smInfo.PackSitemapFiles = this._chkPackSitemapFiles.Checked.ToString();
                _smInfo.StorePlaceSitemapFiles = this._rblPlaceSitemap.SelectedValue;
                // If no item is selected or the value matches none of the three enum names, the
                // selector loaded from storage is kept unchanged.
                if (_rblLocalizationSelector.SelectedValue == LocalizationSelector.None.ToString())
                {
                    _smInfo.LocalizationSelector = LocalizationSelector.None;
                }
                else if (_rblLocalizationSelector.SelectedValue == LocalizationSelector.Apollo.ToString())
                {
                    _smInfo.LocalizationSelector = LocalizationSelector.Apollo;
                }
                else if (_rblLocalizationSelector.SelectedValue == LocalizationSelector.Ealo.ToString())
                {
                    _smInfo.LocalizationSelector = LocalizationSelector.Ealo;
                }
                _smInfo.LocalizationExtension = _rblLocalizationExtension.SelectedValue;
                _smInfo.DefaultLanguage = this._ddlDefaultLanguage.SelectedValue;
                _smInfo.ASEntries = this._chkASEntries.Checked.ToString();
                _smInfo.LiveBlogEntries = this._chkLiveBlogEntries.Checked.ToString();
                _smInfo.SunBlogEntries = this._chkSunBlogEntrie.Checked.ToString();
                _smInfo.EasyNewsEntries = this._chkEasyNewsEntries.Checked.ToString();
                _smInfo.NBStoreEntries = this._chkNBStoreEntries.Checked.ToString();

                // Hands over the session table of per-level icons collected by accept; it is an
                // empty table when nothing was accepted in this session.
                _smInfo.LevelIcons = _levelIcons;
                _smInfo.LocalizationExtRootTabId = _ddlLocalizationExtRootTabId.SelectedValue;

                // Convert.ToBoolean accepts only "True" or "False" in any casing; any other value
                // throws here and goes to the catch before anything is saved.
                _smInfo.UseTabTitle = Convert.ToBoolean(this._rblUseTitleName.SelectedValue);

                // Order matters: the settings are saved first because saveCache reads them back
                // through the data provider, and only then are the pending level icons dropped
                // from Session, since they are now stored.
                SiteMapSettingsController.UpdateTabModuleSettings(TabModuleId, _smInfo, TabId);
                saveCache();
                Session.Remove("ZalneLix_LevelIcons");
                Response.Redirect(Globals.NavigateURL());
            }
            catch (Exception exc) //Module failed to load
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }

        }
        #region Event Handlers

        /// <summary>
        /// Page_Load runs when the control is loaded
        /// </summary>
        private void page_Load(object sender, System.EventArgs e)
        {
            // Reloaded on every request, postbacks included, because change handlers such as
            // cboType_SelectedIndexChanged pass it to setVisibility.
            _smInfo = SiteMapSettingsController.LoadTabModuleSettings(TabModuleId);

            initEvents();
            // The session tables are fetched before any event handler runs, so accept and
            // fillLevelIcons always have a non-null table to update.
            getDataFromSession(ref _levelIconsT,"ZalneLix_LevelIconsT");
            getDataFromSession(ref _tableIconsT,"ZalneLix_TableIconsT");
            getDataFromSession(ref _levelIcons,"ZalneLix_LevelIcons");
            
            // First-request order matters: lists are bound before LoadSettings so it can select
            // stored values; LoadSettings sets _rbChildOnly before
            // rbChildOnly_SelectedIndexChanged fills the level combo from it; the level combo is
            // filled before readIcoForLevel; and setVisibility needs the layout type already
            // selected.
            if ((!Page.IsPostBack))
            {
                this.bindTabs(this._ddlLocalizationExtRootTabId, PortalId);
                readFromRes();
                BindLayoutCbo(_cboType, true);
                Utils.Utils.SetCtlUrls(_urlParentIco);
                BindPortalAliases(_ddlAliases);
                BindFrequency(_ddlFrequency);
                BindPriority(_ddlPriority);
                bindLanguages();
                Utils.Utils.BindDataFromFolder(_cboTemplate, Server.MapPath(ResolveUrl("templates")), "tpl", false);
                Utils.Utils.BindDataFromFolder(_cboDefaultParentIco, Server.MapPath(ResolveUrl("images")), "jpg,gif,png", true);

                populateHierarchyLevel();
                LoadSettings();
                rbChildOnly_SelectedIndexChanged(null, null);
                readIcoForLevel();
                setVisibility(_smInfo);
                getHiddenTabs(_smInfo);
                _chkShowAlsoCurrentTab.Visible = this._rbChildOnly.SelectedValue == "1";
                PortalAliasInfo objAlias = PortalSettings.PortalAlias;
                    // The sitemap address is the current portal alias followed by the handler file
                    // name, always using plain http; lnkSubmitSiteMap_Click sends whatever the box
                    // holds at click time.
                    this._txtSiteMapUrl.Text = "http://" + objAlias.HTTPAlias + "/ZalneLixGoogleSiteMap.axd";

            }
            // Runs on every request; this only forces the sub rows visible, and the change
            // handlers hide them again when "0" is picked.
            if (_rbGoogleHideTabs.SelectedValue == "1")
            {
                _trGoogleHideTabsSub.Visible = true;
            }
            if (_rbShowHideTabs.SelectedValue == "1")
            {
                _trShowHideTabsSub.Visible = true;
            }
        }

        /// <summary>
        /// Adds one item per locale enabled for the portal, with the locale code as both text and
        /// value, so DefaultLanguage is stored as a code. Items are appended without clearing,
        /// which is why it is called only on the first request.
        /// </summary>
        private void bindLanguages()
        {
            Dictionary<string, DotNetNuke.Services.Localization.Locale> _locales = LocaleController.Instance.GetLocales(PortalId);
            foreach (KeyValuePair<string, DotNetNuke.Services.Localization.Locale> _loc in _locales)
            {
                _ddlDefaultLanguage.Items.Add(_loc.Value.Code);
            }
        }
        /// <summary>
        /// Fills a combo with three localized choices whose values are the fixed keys
        /// _headerpicture, _contentpicture and _footerpicture; a null combo is ignored.
        /// </summary>
        private void bindTabElem(DropDownList pCombo){
            if (pCombo != null)
            {
                ListItem _li = new ListItem(DotNetNuke.Services.Localization.Localization.GetString("Header.Text", LocalResourceFile),"_headerpicture");
                pCombo.Items.Add(_li);
                _li = new ListItem(DotNetNuke.Services.Localization.Localization.GetString("Content.Text", LocalResourceFile),"_contentpicture");
                pCombo.Items.Add(_li);
                _li = new ListItem(DotNetNuke.Services.Localization.Localization.GetString("Footer.Text", LocalResourceFile),"_footerpicture");
                pCombo.Items.Add(_li);
            }
        }

        /// <summary>
        /// Adds a blank item, then the numbers 1 to 9, ten items in all; the loop bound is
        /// exclusive, so 10 is not included. A null combo is ignored.
        /// </summary>
        private static void bindCells(DropDownList pCombo)
        {
            if (pCombo != null)
            {
                ListItem _li = new ListItem("","");
                pCombo.Items.Add(_li);
                for (int i = 1; i < 10; i++)
                {
                    _li = new ListItem(i.ToString(), i.ToString());
                    pCombo.Items.Add(_li);
                }
            }
        }

        /// <summary>
        /// Inserts or replaces pIconName under pKey in the working table and writes the table back
        /// to Session so it survives the next postback. The Contains check is needed because
        /// Hashtable.Add throws on a duplicate key.
        /// </summary>
        private void fillLevelIcons(string pKey, string pIconName){
            if (_levelIconsT != null)
            {
                if (_levelIconsT.Contains(pKey))
                {
                    _levelIconsT[pKey] = pIconName;
                }
                else
                {
                    _levelIconsT.Add(pKey, pIconName);
                }
                Session["ZalneLix_LevelIconsT"] = _levelIconsT;
            }
        }

        /// <summary>
        /// Drops all three icon tables from Session, so the next visit starts from the stored
        /// settings alone.
        /// </summary>
        private void sessionRemove(){
            Session.Remove("ZalneLix_LevelIconsT");
            Session.Remove("ZalneLix_TableIconsT");
            Session.Remove("ZalneLix_LevelIcons");
        }

        /// <summary>
        /// Cancel keeps ZalneLix_LevelIcons in Session, so pending level icons carry over to the
        /// next visit in the same session.
        /// </summary>
        private void lnkCancel_Click(object sender, EventArgs e)
        {
            Session.Remove("ZalneLix_LevelIconsT");
            Session.Remove("ZalneLix_TableIconsT");
            Response.Redirect(Globals.NavigateURL());
        }
        /// <summary>
        /// Overwrites item texts by position, so the markup must hold at least two items in each of
        /// these radio lists and three in _rbChildOnly, or the indexer throws. It ends with
        /// setButtonCaption, which reads web.config each time; setVisibility calls this method too,
        /// so the first request reads that file twice.
        /// </summary>
        private void readFromRes()
        {
            _lnkAccept2.Text = DotNetNuke.Services.Localization.Localization.GetString("_lnkAccept.Text", LocalResourceFile);
            _lnkUpdate2.Text = DotNetNuke.Services.Localization.Localization.GetString("_lnkUpdate.Text", LocalResourceFile);
            _lnkCancel2.Text = DotNetNuke.Services.Localization.Localization.GetString("_lnkCancel.Text", LocalResourceFile);
            _rbIconSource.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("rcIconSourceLoc.Text", LocalResourceFile);
            _rbIconSource.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("rcIconSourceOther.Text", LocalResourceFile);
            _rbShowLines.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("rbShowLinesYes.Text", LocalResourceFile);
            _rbShowLines.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("rbShowLinesNo.Text", LocalResourceFile);
            _rbParentIco.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("rbParentIcoYes.Text", LocalResourceFile);
            _rbParentIco.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("rbParentIcoNo.Text", LocalResourceFile);
            _rbChildOnly.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("rbChildOnlyYes.Text", LocalResourceFile);
            _rbChildOnly.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("rbChildOnlyNo.Text", LocalResourceFile);
            _rbChildOnly.Items[2].Text = DotNetNuke.Services.Localization.Localization.GetString("CurrentLevel.Text", LocalResourceFile);
            _chkShowAlsoCurrentTab.Text = DotNetNuke.Services.Localization.Localization.GetString("ShowAlsoCurrentTab.Text", LocalResourceFile);
            _rbShowHideTabs.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("rbShowHiddenTabsYes.Text", LocalResourceFile);
            _rbShowHideTabs.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("rbShowHiddenTabsNo.Text", LocalResourceFile);
            _rbGoogleHideTabs.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("rbGoogleHiddenTabsYes.Text", LocalResourceFile);
            _rbGoogleHideTabs.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("rbGoogleHiddenTabsNo.Text", LocalResourceFile);
            _rbMultiPortal.Items[0].Text = DotNetNuke.Services.Localization.Localization.GetString("rbMultiPortalYes.Text", LocalResourceFile);
            _rbMultiPortal.Items[1].Text = DotNetNuke.Services.Localization.Localization.GetString("rbMultiPortalNo.Text", LocalResourceFile);
            _lnkSubmitSiteMap.Text = DotNetNuke.Services.Localization.Localization.GetString("_lnkSubmitSiteMap", LocalResourceFile);
            setButtonCaption();
        }
        /// <summary>
        /// Resets the type and org-chart rows, then sets the remaining rows from the selected
        /// layout type; with nothing selected it returns after the reset.
        /// </summary>
        private void setVisibility(ZalneLix.SEO.SiteMap.Config.SiteMapSettingsInfo smInfo)
        {
            _trType.Visible = true;
            _trOrgChartStartCollapsed.Visible = false;
            readFromRes();
            _lnkAccept2.Visible = true;
            if (_cboType.SelectedItem == null)
            {
                return;
            }
            // Enum.Parse accepts both member names and numeric strings, so the negative codes
            // added by BindLayoutCbo, for example "-5", parse to an undefined enum value instead
            // of throwing and fall through to the branches below. A string that is neither a
            // member name nor a number would throw here.
            if ((SiteMapLayoutType)Enum.Parse(typeof(SiteMapLayoutType), _cboType.SelectedValue) == SiteMapLayoutType.TreeView)
            {
                _trLevel.Visible = true;
                _trShowLines.Visible = true;
                _trParentIco.Visible = true;
                _trSourceIco.Visible = false;
                _trTemplate.Visible = false;
                // In the tree view the icon rows need parent icons switched on ("1"); source "0"
                // then shows the built-in image combo, any other source the file picker. With
                // parent icons off, the accept link and level selector are hidden as well, since
                // there is nothing to assign per level.
                if (_rbParentIco.SelectedValue == "1")
                {
                    _trSourceIco.Visible = true;
                    _trLevel.Visible = true;
                    if (_rbIconSource.SelectedValue == "0")
                    {
                        _trDefaultParentIco.Visible = true;
                        _trParentIcoFile.Visible = false;
                    }
                    else
                    {
                        _trDefaultParentIco.Visible = false;
                        _trParentIcoFile.Visible = true;
                    }
                }
                else
                {
                    _lnkAccept2.Visible = false;
                    _trParentIcoFile.Visible = false;
                    _trSourceIco.Visible = false;
                    _trDefaultParentIco.Visible = false;
                    _trLevel.Visible = false;
                }
            }
            else if(_cboType.SelectedValue == "-100")
            {
                _trShowLines.Visible = false;
                _trParentIco.Visible = false;
                _trParentIcoFile.Visible = false;
                _trDefaultParentIco.Visible = false;
                _trSourceIco.Visible = false;
                _trLevel.Visible = false;
                _trTemplate.Visible = true;
                Utils.Utils.BindDataFromFolder(_cboTemplate, Server.MapPath(ResolveUrl("templates")), "tpl", false);
                if (!Page.IsPostBack)
                {
                    Utils.Utils.SetComboByVal(_cboTemplate, smInfo.Template);
                }
            }
            else if (_cboType.SelectedValue == "-5")
            {
                _trShowLines.Visible = false;
                _trParentIco.Visible = false;
                _trParentIcoFile.Visible = false;
                _trDefaultParentIco.Visible = false;
                _trSourceIco.Visible = false;
                _trLevel.Visible = false;
                _trTemplate.Visible = true;
                Utils.Utils.BindDataFromFolder(_cboTemplate, Server.MapPath(ResolveUrl("templates")), "upl", false);
                if (!Page.IsPostBack)
                {
                    Utils.Utils.SetComboByVal(_cboTemplate, smInfo.TemplateUnorderedList);
                }
            }
            else {
                // Every other type hides all icon and template rows; only the org chart ("-6")
                // gains its start-collapsed option.
                if (_cboType.SelectedValue == "-6")
                {
                    _trOrgChartStartCollapsed.Visible = true;
                }
                this._trShowLines.Visible = false;
                this._trParentIco.Visible = false;
                this._lnkAccept2.Visible = false;
                this._trParentIcoFile.Visible = false;
                this._trLevel.Visible = false;
                this._trDefaultParentIco.Visible = false;
                this._trSourceIco.Visible = false;
                this._trTemplate.Visible = false;
            }
        }
        /// <summary>
        /// Shared by the layout, parent-icon and icon-source lists; it uses the _smInfo loaded in
        /// this request's page_Load.
        /// </summary>
        private void cboType_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            setVisibility(_smInfo);
        }
        private void cboLevel_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            readIcoForLevel();
        }
        /// <summary>
        /// Shows the icon assigned to the level selected in _cboLevel. The key is "level_" plus the
        /// level value, so level 2 reads "level_2". An icon accepted in this session wins over the
        /// one in the module Settings; with neither, the name stays null and no item matches.
        /// </summary>
        private void readIcoForLevel()
        {
            if (_cboLevel.SelectedItem == null)
            {
                return;
            }
            string _key = "level_" + _cboLevel.SelectedValue;
            string _iconName = null;
            if (_levelIcons != null && _levelIcons.ContainsKey(_key))
            {
                _iconName = (string)_levelIcons[_key];
            }
            else if (Settings[_key] != null)
            {
                _iconName = (string)Settings[_key];
            }
            // ClearSelection comes first because a DropDownList may have only one selected item.
            // When the name is not among the items, the "-100" entry is selected if the list has
            // one; otherwise nothing is.
            if (_rbIconSource.SelectedValue == "0")
            {
                _cboDefaultParentIco.ClearSelection();
                ListItem _itmFnd = _cboDefaultParentIco.Items.FindByValue(_iconName);
                if (_itmFnd != null)
                {
                    _itmFnd.Selected = true;
                }
                else
                {
                    _itmFnd = _cboDefaultParentIco.Items.FindByValue("-100");
                    if (_itmFnd != null)
                    {
                        _itmFnd.Selected = true;
                    }
                }
            }
            else
            {
                // For a custom source the selection goes into the file list nested inside the URL
                // control, found by the id cboFiles and matched on the value Utils.GetFileId
                // returns for the icon name, with the same "-100" fallback.
                DropDownList _cboFiles = (DropDownList)_urlParentIco.FindControl("cboFiles");
                if (_cboFiles != null)
                {
                    ListItem _itmFnd = _cboFiles.Items.FindByValue(Utils.Utils.GetFileId(_iconName));
                    _cboFiles.ClearSelection();
                    if (_itmFnd != null)
                    {
                        _itmFnd.Selected = true;
                    }
                    else
                    {
                        _itmFnd = _cboFiles.Items.FindByValue("-100");
                        if (_itmFnd != null)
                        {
                            _itmFnd.Selected = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Records pIconName for the selected level in the pending table and stores the table in
        /// Session, replacing any earlier choice for that level. Nothing reaches the settings until
        /// UpdateSettings copies the table into LevelIcons; after page_Load the table is never
        /// null, so the first guard matters only if this runs earlier.
        /// </summary>
        private void accept(string pIconName)
        {
            if (_levelIcons == null)
            {
                return;
            }
            if (_cboLevel.SelectedItem == null)
            {
                return;
            }
            string _key = "level_" + _cboLevel.SelectedValue;
            if (_levelIcons.Contains(_key))
            {
                _levelIcons[_key] = pIconName;
            }
            else
            {
                _levelIcons.Add(_key, pIconName);
            }
            Session["ZalneLix_LevelIcons"] = _levelIcons;
        }

        /// <summary>
        /// Takes the icon from whichever source is active: the built-in combo's value, skipped when
        /// nothing is selected, or the URL control's Url.
        /// </summary>
        private void lnkAccept2_Click(object sender, EventArgs e)
        {
            if (_rbIconSource.SelectedValue == "0")
            {
                if (_cboDefaultParentIco.SelectedItem == null)
                {
                    return;
                }
                accept(_cboDefaultParentIco.SelectedValue);
            }
            else
            {
                accept(_urlParentIco.Url);
            }
        }

        /// <summary>
        /// UpdateSettings saves the settings and then rebuilds the cache from them. It redirects on
        /// success, and that redirect ends the request, so the sessionRemove and Redirect after it
        /// only run when UpdateSettings caught an exception.
        /// </summary>
        private void lnkUpdate2_Click(object sender, EventArgs e)
        {
            UpdateSettings();
            sessionRemove();
            Response.Redirect(Globals.NavigateURL());
        }
        /// <summary>
        /// page_Load calls this directly with null arguments, so it must not use sender or e.
        /// Unchecking the hidden checkbox keeps it from being saved as true when child-only mode is
        /// off.
        /// </summary>
        private void rbChildOnly_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this._chkShowAlsoCurrentTab.Visible = this._rbChildOnly.SelectedValue == "1";

            if (!this._chkShowAlsoCurrentTab.Visible)
            {
                this._chkShowAlsoCurrentTab.Checked = false;
            }
            // In child-only mode ("1") the level list is bound with the active tab's level;
            // otherwise -1 is passed in that position.
            if(this._rbChildOnly.SelectedValue == "1"){
                Utils.Utils.BindCboLevel(_cboLevel, TabController.Instance.GetTabsByPortal(PortalSettings.PortalId), true, PortalSettings.ActiveTab.Level, false);
            }else{
                Utils.Utils.BindCboLevel(_cboLevel, TabController.Instance.GetTabsByPortal(PortalSettings.PortalId), true, -1, false);
            }
        }
        /// <summary>
        /// Any value other than "0" shows the excluded-tab grid row for the search-engine sitemap.
        /// </summary>
        private void rbGoogleHideTabs_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            _trGoogleHideTabsSub.Visible = this._rbGoogleHideTabs.SelectedValue != "0";
        }
        /// <summary>
        /// Any value other than "0" shows the excluded-tab grid row for the displayed sitemap.
        /// </summary>
        private void rbShowHideTabs_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            _trShowHideTabsSub.Visible = this._rbShowHideTabs.SelectedValue != "0";
        }
        /// <summary>
        /// Case-sensitive match on "True", the same test LoadSettings uses when restoring the flag.
        /// </summary>
        private void rbHierarchy_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this._ddlHierarchy.Visible = this._rbHierarchy.SelectedValue == "True";
            this._plStartAtLevel.Visible = this._rbHierarchy.SelectedValue == "True";
        }

        /// <summary>
        /// Deletes the template file named by the selected item's trimmed text from the templates
        /// folder, then rebinds the .tpl list. File.Delete does nothing when the file is missing;
        /// any other failure is shown as a red module message and the list is left as it was.
        /// </summary>
        private void lnkDelete_Click(object sender, EventArgs e)
        {
            ListItem _li = _cboTemplate.SelectedItem;
            if (_li != null)
            {
                //Delete template
                try
                {
                    string _templatePath = Server.MapPath(ResolveUrl("templates") + "\\" + _li.Text.Trim());
                    File.Delete(_templatePath);//Will delete the file if exists
                    Utils.Utils.BindDataFromFolder(_cboTemplate, Server.MapPath(ResolveUrl("templates")), "tpl", false);
                }
                catch (Exception exc)
                {
                    Skin.AddModuleMessage(this, exc.Message, ModuleMessage.ModuleMessageType.RedError);
                    return;
                }
            }
        }

        #endregion
        #region "commom"
        /// <summary>
        /// Binds the Layout combo
        /// </summary>
        public void BindLayoutCbo(DropDownList pCombo, bool withTemplate)
        {
            // Each enum name becomes an item whose value is the name itself and whose text comes
            // from the "<name>.Text" resource; the breadcrumbs member is skipped in any casing.
            // The fixed items that follow use negative codes, which is why setVisibility and
            // UpdateSettings compare against strings such as "-5".
            string[] _types = Enum.GetNames(typeof(SiteMapLayoutType));
            string _text = null;
            ListItem _li;
            for(int x=0; x < _types.Length; x++){
                if (_types[x].ToLower() != "breadcrumbs"){
                    _text = Localization.GetString (_types[x] + ".Text",LocalResourceFile);
                    
                    _li = new ListItem(_text,_types[x]);
                    pCombo.Items.Add(_li);
                }
            }

            
            _li = new ListItem("Mixed layouts", "-2");
            pCombo.Items.Add(_li);

            _li = new ListItem("Customized Table Cells", "-3");
            pCombo.Items.Add(_li);

            _li = new ListItem("Basic Tree Layout", "-4");
            pCombo.Items.Add(_li);

            _li = new ListItem("Unordered List", "-5");
            pCombo.Items.Add(_li);

            _li = new ListItem("Org Chart", "-6");
            pCombo.Items.Add(_li);

            // The "-100" template entry is added only when withTemplate is true; page_Load passes
            // true.
            if (withTemplate)
            {
                _li = new ListItem(Localization.GetString("Template.Text", LocalResourceFile), "-100");
                pCombo.Items.Add(_li);
            }
        }
        #region portalAlias const
        /// <summary>
        /// Binds the portal aliases of the current portal
        /// </summary>
        public void BindPortalAliases(DropDownList ddlAliases)
        {
            // Each alias adds an item with the host alias as text and the numeric alias id as
            // value, which is what PortalAliasId stores and LoadSettings matches.
            if (ddlAliases==null){
                return;
            }
            IEnumerable<PortalAliasInfo> _pAliases = PortalAliasController.Instance.GetPortalAliasesByPortalId(PortalId);
            foreach (PortalAliasInfo _cAlias in _pAliases)
            {
                ddlAliases.Items.Add(new ListItem(_cAlias.HTTPAlias, _cAlias.PortalAliasID.ToString()));

            }
        }
        #endregion
        #region Frequency consts

        /// <summary>
        /// Binds the combo with the change frequency constants
        /// </summary>
        public void BindFrequency(DropDownList ddlFreq)
        {
            // Seven entries whose text and value both come from the resource file, so a saved
            // GoogleFrequency is re-selected only if it still equals one of the .Val resources.
            ddlFreq.Items.Add(new ListItem(Localization.GetString("FreqAlways.Text", LocalResourceFile), Localization.GetString("FreqAlways.Val", LocalResourceFile)));
            ddlFreq.Items.Add(new ListItem(Localization.GetString("FreqHourly.Text", LocalResourceFile), Localization.GetString("FreqHourly.Val", LocalResourceFile)));
            ddlFreq.Items.Add(new ListItem(Localization.GetString("FreqDaily.Text", LocalResourceFile), Localization.GetString("FreqDaily.Val", LocalResourceFile)));
            ddlFreq.Items.Add(new ListItem(Localization.GetString("FreqWeekly.Text", LocalResourceFile), Localization.GetString("FreqWeekly.Val", LocalResourceFile)));
            ddlFreq.Items.Add(new ListItem(Localization.GetString("FreqMonthly.Text", LocalResourceFile), Localization.GetString("FreqMonthly.Val", LocalResourceFile)));
            ddlFreq.Items.Add(new ListItem(Localization.GetString("FreqYearly.Text", LocalResourceFile), Localization.GetString("FreqYearly.Val", LocalResourceFile)));
            ddlFreq.Items.Add(new ListItem(Localization.GetString("FreqNever.Text", LocalResourceFile), Localization.GetString("FreqNever.Val", LocalResourceFile)));

        }
        #endregion
        #region Priority Combo

        /// <summary>
        /// Binds the Priority combo
        /// </summary>
        public void BindPriority(DropDownList ddlPrio)
        {
            // Adds 11 items from 0 to 1 in steps of 0.1. Formatting with en-US keeps a dot as the
            // decimal separator on any server culture: x = 5 gives 0.5f, written "0.5"; x = 0
            // gives "0" and x = 10 gives "1".
            for (int x = 0; x <= 10; x++)
            {
                float pri = ((float)x) / 10;
                var _cultureinfo = new System.Globalization.CultureInfo("en-US");
                string priSt = pri.ToString(_cultureinfo);
                ddlPrio.Items.Add(new ListItem(priSt, priSt));
            }
        }

        #endregion
        /// <summary>
        /// Joins the data key of each checked row as ":id:", so tabs 12 and 40 give ":12::40:" and
        /// no checked rows give an empty string. Wrapping each id in colons lets getHiddenTabs
        /// search for ":1:" without also matching ":12:".
        /// </summary>
        private string getSelectedTabs(){
            string _ret = string.Empty;
            foreach (GridViewRow _row in _gvExcludeTabs.Rows)
            {
                CheckBox _cbChild = (CheckBox) _row.FindControl("chkSelectedTab");
                if (_cbChild != null && _cbChild.Checked && _gvExcludeTabs.DataKeys != null)
                {
                    if (_gvExcludeTabs != null) _ret += ":" + _gvExcludeTabs.DataKeys[_row.RowIndex].Value + ":";
                }   
            }
            return _ret;
		}

        /// <summary>
        /// Same ":id:" encoding for the search-engine grid, whose row checkboxes use the id
        /// chkGoogleSelectedTab.
        /// </summary>
        private string getGoogleSelectedTabs()
        {
            string _ret = string.Empty;
            foreach (GridViewRow _row in _gvGoogleExcludeTabs.Rows)
            {
                CheckBox _cbChild = (CheckBox)_row.FindControl("chkGoogleSelectedTab");
                if (_cbChild != null && _cbChild.Checked)
                {
                    if (_gvGoogleExcludeTabs != null) _ret += ":" + _gvGoogleExcludeTabs.DataKeys[_row.RowIndex].Value + ":";
                }
            }
            return _ret;
        }

        /// <summary>
        /// Lists every portal tab whose IsVisible is false, binds both grids to that same list,
        /// then ticks the rows whose tab id appears in the stored string. It is called only on the
        /// first request; on postbacks the grids keep their rows and checks through view state.
        /// </summary>
        private void getHiddenTabs(ZalneLix.SEO.SiteMap.Config.SiteMapSettingsInfo smInfo)
        {
            TabController _tabContr = new TabController();
            TabCollection _tabsInPortal = _tabContr.GetTabsByPortal(PortalId);
            ArrayList _hiddenTabs = new ArrayList();
            foreach (KeyValuePair<int, TabInfo> pairTab in _tabsInPortal)
            {
                if (pairTab.Value.IsVisible == false)
                {
                    _hiddenTabs.Add(pairTab.Value);
                }

            }

            _gvExcludeTabs.DataSource = _hiddenTabs;
            _gvExcludeTabs.DataBind();
            _gvGoogleExcludeTabs.DataSource = _hiddenTabs;
            _gvGoogleExcludeTabs.DataBind();
            // Example: a stored ":12::40:" ticks the rows keyed 12 and 40, while tab 4 is tested
            // as ":4:" and stays unticked.
            if (smInfo.ExcludedHiddenTabs != "")
            {
                string _list = smInfo.ExcludedHiddenTabs;
                foreach (GridViewRow _row in _gvExcludeTabs.Rows)
                {
                    CheckBox _check = (CheckBox)_row.FindControl("chkSelectedTab");
                    if (_check != null && _gvExcludeTabs != null)
                    {
                        _check.Checked = (_list.IndexOf(":" + _gvExcludeTabs.DataKeys[_row.RowIndex].Value + ":") != -1);
                    }
                }
            }
            if (smInfo.ExcludedGoogleHiddenTabs != "")
            {
                string _list = smInfo.ExcludedGoogleHiddenTabs;
                foreach (GridViewRow _row in _gvGoogleExcludeTabs.Rows)
                {
                    CheckBox _check = (CheckBox)_row.FindControl("chkGoogleSelectedTab");
                    if (_check != null && _gvGoogleExcludeTabs.DataKeys != null && _gvGoogleExcludeTabs != null)
                    {
                        _check.Checked = (_list.IndexOf(":" + _gvGoogleExcludeTabs.DataKeys[_row.RowIndex].Value + ":") != -1);
                    }
                }
            }
        }
        /// <summary>
        /// Offers levels 0 through the current tab's Level inclusive, so a tab at level 2 yields
        /// "0", "1" and "2". The list is cleared first; if the tab is not found it stays empty and
        /// the stored HierarchyStartLevel cannot be selected.
        /// </summary>
        private void populateHierarchyLevel()
        {
            _ddlHierarchy.Items.Clear();
            TabController _tabContr = new TabController();
            TabInfo _ti = _tabContr.GetTab (TabId,PortalId,true);
            if (_ti != null)
            {
                for (int i = 0; i <= _ti.Level; i++)
                {
                    ListItem  _levelItem = new ListItem (i.ToString(),i.ToString());
                    _ddlHierarchy.Items.Add (_levelItem);
                }
            }
        }
        #endregion
        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Load handler and the button handlers
        /// are attached before the control reaches its Load phase.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            // 
            // CODEGEN: This call is required by the ASP+ Web Form Designer.
            // 
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the Code Editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.page_Load);
            this._cmdEnableWebService.Click += new System.EventHandler(this.cmdEnableWebService_Click);
            this._lnkSubmitSiteMap.Click += new EventHandler(this.lnkSubmitSiteMap_Click);
            _lnkManageTemplates.Click += new EventHandler(_lnkManageTemplates_Click);
            cmdAddImportToSchedule.Click += new EventHandler(cmdAddImportToSchedule_Click);
            _rblLocalizationExtension.SelectedIndexChanged += new EventHandler(_rblLocalizationExtension_SelectedIndexChanged);
        }

        /// <summary>
        /// Keeps the root-tab row in step with the extension choice on postback.
        /// </summary>
        void _rblLocalizationExtension_SelectedIndexChanged(object sender, EventArgs e)
        {
            setLocalizationExtRootTabSelectionVisibility();
        }

        /// <summary>
        /// The root-tab selector row is shown only for the extension value "CurrentLang".
        /// </summary>
        private void setLocalizationExtRootTabSelectionVisibility()
        {
            this._trLocalizationExtRootTabId.Visible = _rblLocalizationExtension.SelectedValue == "CurrentLang";
        }
        #endregion

        /// <summary>
        /// Rebuilds the whole sitemap for this portal and writes it to
        /// Cache\sitemap_&lt;PortalId&gt;.xml under the control folder. For portal 3 the file is
        /// Cache\sitemap_3.xml. The settings come from the tab module that the data provider
        /// reports for the portal, not from TabModuleId, so the cached file follows that module's
        /// saved settings. UpdateSettings runs it after the save, so the file reflects the settings
        /// just saved.
        /// </summary>
        private void saveCache()
        {
            int tabModuleId = DataProvider.Instance().ZalneLix_SiteMap_GetTabModuleId_ByPortal(PortalId);
            ZalneLix.SEO.SiteMap.Config.SiteMapSettingsInfo _smInfo = ZalneLix.SEO.SiteMap.Config.SiteMapSettingsController.LoadTabModuleSettings(tabModuleId);
            // The original UseCache string is kept so the finally block can restore it on this
            // local copy even if generation or writing throws; setting it to "False" first hands
            // SaveFullSiteMap the settings with caching off.
            string _useCache = _smInfo.UseCache;
            try
            {
                _smInfo.UseCache = false.ToString();
                // Each flag goes through Convert.ToBoolean, which returns false for null but
                // throws on an empty or non-boolean string; such an exception reaches the catch in
                // UpdateSettings after the settings have already been saved.
                string _sm = Utils.Utils.SaveFullSiteMap(PortalId, _smInfo, null,
                        Convert.ToBoolean(_smInfo.BlogEntries),
                        Convert.ToBoolean(_smInfo.ForumEntries),
                        Convert.ToBoolean(_smInfo.MyProfileEntries),
                        Convert.ToBoolean(_smInfo.UVgEntries),
                        Convert.ToBoolean(_smInfo.NewsArticlesEntries),
                        Convert.ToBoolean(_smInfo.PropertyAgentEntries),
                        Convert.ToBoolean(_smInfo.ActiveForumsEntries),
                        Convert.ToBoolean(_smInfo.NorderelEntries),
                        Convert.ToBoolean(_smInfo.CBEntries), Request, true, false,
                        Convert.ToBoolean(_smInfo.ASEntries),
                        Convert.ToBoolean(_smInfo.LiveBlogEntries),
                        Convert.ToBoolean(_smInfo.SunBlogEntries),
                        Convert.ToBoolean(_smInfo.EasyNewsEntries),
                        Convert.ToBoolean(_smInfo.NBStoreEntries)
                        );
                // Creates the Cache folder on demand; StreamWriter then overwrites any earlier
                // file for this portal, and WriteLine adds a trailing line break.
                string _folder = Server.MapPath(ControlPath + "\\Cache");
                if (!Directory.Exists(_folder))
                {
                    Directory.CreateDirectory(_folder);
                }
                _folder = _folder + "\\sitemap_" + PortalId + ".xml";
                TextWriter _textw = new StreamWriter(_folder);
                _textw.WriteLine(_sm);
                _textw.Close();
            }
            finally
            {
                _smInfo.UseCache = _useCache;

            }
        }

        /// <summary>
        /// Pings the search engine's sitemap endpoint with the URL-encoded address from the text
        /// box. Any response counts as success; GetResponse throws WebException for error status
        /// codes and network failures, and that message is shown in red and as a warning. Other
        /// exception types are not caught here.
        /// </summary>
        private void lnkSubmitSiteMap_Click(object sender, EventArgs e)
        {
            try
            {
                WebRequest _wr = WebRequest.Create("http://www.google.com/webmasters/tools/ping?sitemap=" +
                        HttpUtility.UrlEncode (_txtSiteMapUrl.Text));
                _wr.GetResponse();
                _litSubmitSiteMapResults.Text = "<br/>" + "<font style='color:green;'>Sitemap has been submitted successfully</font>";
                Skin.AddModuleMessage(Page, "Sitemap has been submitted successfully", ModuleMessage.ModuleMessageType.GreenSuccess);
            }
            catch (WebException ex)
            {
                _litSubmitSiteMapResults.Text = "<br/>" + "<font style='color:red;'>" + ex.Message + "</font>";
                Skin.AddModuleMessage(Page, ex.Message, ModuleMessage.ModuleMessageType.YellowWarning);
            }
        }
        #region WebServices

        /// <summary>
        /// Reads the site's web.config to pick the enable button's caption: it reads enabled only
        /// when system.web/httpHandlers holds an add element whose type is the sitemap handler.
        /// FileShare.ReadWrite lets the read succeed while another process has the file open for
        /// writing, and the null XmlResolver stops the loader from resolving external resources.
        /// </summary>
        private void setButtonCaption(){
            string _configFile = Globals.ApplicationMapPath + "\\web.config";
            XmlDocument _xDoc = new XmlDocument();
            _xDoc.XmlResolver = null;
            FileStream _fileStr = new FileStream(_configFile, FileMode.Open, FileAccess.Read,FileShare.ReadWrite);  
            try
            {
                bool _found = false;
                _xDoc.Load(_fileStr);
                XmlNode _xn = _xDoc.SelectSingleNode("//configuration/system.web/httpHandlers");
                if (_xn != null)
                {
                    XmlNode _xnWeb = _xn.SelectSingleNode("add[@type='ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap']");
                    if (_xnWeb != null)
                    {
                        foreach (XmlAttribute _attr in _xnWeb.Attributes)
                        {
                            if (_attr.Name == "type" && _attr.Value == "ZalneLix.SEO.SiteMap.GoogleSiteMap.Handler.GoogleSiteMapHandler, ZalneLix.SEO.SiteMap")
                            {
                                _found = true;
                                break;
                            }
                        }
                    }
                }
                _cmdEnableWebService.Text = _found ? Localization.GetString("cmdEnableWebServiceEnabled", LocalResourceFile) : 
                    Localization.GetString("cmdEnableWebServiceDisabled", LocalResourceFile);
            }
            finally
            {
                // Closes the stream even when loading or the XPath query throws.
                _fileStr.Close();
                _fileStr.Dispose();
                _xDoc = null;
            }
        }

        /// <summary>
        /// Toggles the handler registration: removes it when the check reports it enabled, adds it
        /// otherwise, then rereads web.config so the caption reflects the new state.
        /// </summary>
        private void cmdEnableWebService_Click(object sender, EventArgs e)
        {
            ZalneLix.SEO.SiteMap.Config.WebConfigController _webConfig = new ZalneLix.SEO.SiteMap.Config.WebConfigController();
            if (ZalneLix.SEO.SiteMap.Config.UtilsConfig.CheckMelveTecWebServiceEnabled())
            {
                _webConfig.RemoveConfig();
            }
            else
            {
                _webConfig.SaveConfig();
            }
            setButtonCaption();
        }
        #endregion

        /// <summary>
        /// The unordered-list layout opens the unordered template manager. Response.Redirect with
        /// one argument ends the response, so the second redirect is reached only for other types.
        /// </summary>
        protected void _lnkManageTemplates_Click(object sender, EventArgs e)
        {
            if (_cboType.SelectedValue == "-5")
            {
                Response.Redirect(Globals.NavigateURL("ManageUnorderedTemplates", "mid=" + ModuleId));
            }
            Response.Redirect(Globals.NavigateURL("ManageTemplates", "mid=" + ModuleId));
        }

        /// <summary>
        /// Builds an enabled schedule entry for the sitemap scheduler type from the I-suffixed
        /// inputs and adds it through the scheduling provider. Any failure, such as a non-numeric
        /// interval or a dropdown with nothing selected, is shown in lblAddImportToScheduleError
        /// instead of being thrown.
        /// </summary>
        private void cmdAddImportToSchedule_Click(object sender, EventArgs e)
        {
            try
            {
                //Populate a ScheduleItem object with the scheduling data needed
                ScheduleItem scItem = new ScheduleItem();
                scItem.TypeFullName = "ZalneLix.SEO.SiteMap.Utils.SchedulerCreateSitemap,ZalneLix.SEO.SiteMap";
                // The empty check comes first so Convert.ToInt32 never sees an empty string; "",
                // "0" and negative numbers all give 0, for example "-3" gives 0 and "15" gives 15,
                // while "abc" throws FormatException into the catch.
                if (this.txtTimeLapseI.Text == "" || this.txtTimeLapseI.Text == "0" || Convert.ToInt32(this.txtTimeLapseI.Text) < 1)
                {
                    scItem.TimeLapse = 0;
                }
                else
                {
                    scItem.TimeLapse = Convert.ToInt32(this.txtTimeLapseI.Text);
                }
                scItem.TimeLapseMeasurement = this.ddlTimeLapseMeasurementI.SelectedItem.Value;
                // The retry interval maps only "" and "0" to 0; a negative number is passed
                // through as entered.
                if (this.txtRetryTimeLapseI.Text == "" || this.txtRetryTimeLapseI.Text == "0")
                {
                    scItem.RetryTimeLapse = 0;
                }
                else
                {
                    scItem.RetryTimeLapse = Convert.ToInt32(this.txtRetryTimeLapseI.Text);
                }
                scItem.RetryTimeLapseMeasurement = this.ddlRetryTimeLapseMeasurementI.SelectedItem.Value;
                scItem.RetainHistoryNum = Convert.ToInt32(this.ddlRetainHistoryNumI.SelectedItem.Value);
                scItem.AttachToEvent = this.ddlAttachToEventI.SelectedItem.Value;
                scItem.Enabled = true;

                // FriendlyName is set by reflection, and only when the platform assembly in bin
                // has major version 5 or higher and the property exists, so the same code runs
                // against ScheduleItem types with and without that property.
                const string dnnManglePath = @"\bin\DotNetNuke.dll";
                string dnnPath = Globals.ApplicationMapPath + dnnManglePath;
                if (File.Exists(dnnPath))
                {
                    Assembly asm = Assembly.LoadFrom(dnnPath);
                    Version dnnAsemVersion = asm.GetName().Version;
                    if (dnnAsemVersion.Major >= 5)
                    {
                        Type t = scItem.GetType();
                        PropertyInfo propertyInfo = t.GetProperty("FriendlyName");
                        if (propertyInfo != null)
                        {
                            propertyInfo.SetValue(scItem, "ZalneLix.SEO.SiteMap Sitemap Create", null);
                        }

                    }
                }
                //Save new scheduling item to database
                SchedulingProvider scheduler = SchedulingProvider.Instance();
                scheduler.AddSchedule(scItem);
            }
            catch (Exception exc)
            {
                this.lblAddImportToScheduleError.Text = exc.Message;
                this.lblAddImportToScheduleError.Visible = true;
            }
        }

        /// <summary>
        /// Fills ddl with the portal's tabs in sort order, showing IndentedTabName and storing
        /// TabId, which is what LocalizationExtRootTabId saves. page_Load runs it before
        /// LoadSettings so FindByValue can match the stored id; a null list throws at once.
        /// </summary>
        private void bindTabs(DropDownList ddl, int pPortalId)
        {
            if (ddl == null)
            {
                throw new NullReferenceException("ddl is null");
            }
            ddl.Items.Clear();

            List<TabInfo> _listTab = TabController.GetPortalTabs(TabController.GetTabsBySortOrder(pPortalId, "", true), Null.NullInteger, true,
                    "<" + Localization.GetString("None_Specified") + ">", true, false, false, false, false);
            ddl.DataTextField = "IndentedTabName";
            ddl.DataValueField = "TabId";
            ddl.DataSource = _listTab;
            ddl.DataBind();
        }
    }
}
