/*
 * Renders a sitemap of a DotNetNuke portal's pages inside a module, either as nodes of the
 * embedded sitemap control or as nested ul/li markup written into a literal. page_Load first runs
 * a license check, then setDataByPortal calls getSettings to copy tab module settings into fields
 * and picks bindData or bindDataForUnorderedList from the "type" setting. Both binders walk
 * GetTabsByPortal, apply the same language, visibility and hierarchy filters to choose root tabs,
 * and then recurse into children through addNode or recurseTabs. Fields such as _childTabs,
 * _hierarchyOnOff and _myTC are per-request state that getSettings and the binders must set before
 * any recursion reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Common;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Security;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Permissions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using System.IO;
using System.Reflection;
using System.Data;
using ZalneLix.SEO.SiteMap.Config;
using ZalneLix.SEO.SiteMap.Utils.Templates;
using ZalneLix.SEO.SiteMap.Utils;
using System.Diagnostics;
using DotNetNuke.Framework;
using System.Linq;
using System.Threading;
using ZalneLix.SEO.SiteMap.Utils.Licensing;
using SiteMapNode = ZalneLix.UDM.ComponentArt.Web.UI.N2.SiteMapNode;
using SiteMapNodeCollection = ZalneLix.UDM.ComponentArt.Web.UI.N2.SiteMapNodeCollection;

namespace ZalneLix.SEO.SiteMap.UI
{
	/// <summary>
	///		Summary description for SiteMap.
	/// </summary>
	public abstract class SiteMap : PortalModuleBase,IActionable
	{
		#region Private Members
	    /// <summary>
	    /// Read from the "showHiddenTabs" setting only in the first-load branch of page_Load, where
	    /// "1" gives true; on a postback this new control instance keeps the default false.
	    /// </summary>
	    private bool _showHiddenTabs;
	    /// <summary>
	    /// Tab filter mode from the "_childTabs" setting: 1 keeps only children of the current page
	    /// (or the page itself when _showAlsoCurrentTab is set), 2 keeps only its siblings, and any
	    /// other value shows every level 0 tab as a root.
	    /// </summary>
	    private int _childTabs;
		protected ZalneLix.UDM.ComponentArt.Web.UI.N2.SiteMap _ctlSiteMap;
		protected DropDownList _ddlPortals ;

		/// <summary>
		/// When true, roots are chosen relative to _hierarchyStartLevel instead of _childTabs: the
		/// current page is walked up until it is at most one level below the start level, and only
		/// start-level tabs that are that page, its siblings or its parent become roots.
		/// </summary>
		private bool _hierarchyOnOff;
		private int _hierarchyStartLevel;
		/// <summary>
		/// "All" by default; "CurrentLang" turns on the language-root filtering in the binders,
		/// where tabs whose first path segment names another language are skipped and level 1 tabs
		/// are also taken as roots.
		/// </summary>
		private string _localizationExt;
		/// <summary>
		/// Tab id, kept as a string, of the root language tab; "-1" means no fixed tab, so
		/// isRootLanguageTab falls back to matching two-letter or xx-XX tab names at level 0.
		/// </summary>
		private string _localizationExtTootTabId;

		/// <summary>
		/// Set only for type "-100"; it makes addNode give each node a ServerTemplateId of
		/// "TitleTemplate" or "NodeTemplate".
		/// </summary>
		private bool _isTemplate;
		private string _multiPortal;
		/// <summary>
		/// Tab source the recursive methods use for child lookups; each binder assigns it before
		/// its first call to addNode, recurseTabs or recurseTabsJStree, and it has to stay that
		/// way.
		/// </summary>
		private TabController _myTC;
		private XmlDocument _myTemplate;
		/// <summary>
		/// Title and node server templates; loadTemplate sets their IDs to the exact strings
		/// addNode assigns as ServerTemplateId, so the two places must stay in step.
		/// </summary>
		private NavigationCustomTemplate _myTH;
		private NavigationCustomTemplate _myTN;
		private bool _showAlsoCurrentTab;
		protected Literal _litStyle;
		protected Literal _litSitemapUnorder;
		protected HtmlTableRow _trPortals ;
		protected Literal _litJSTreeData;
		/// <summary>
		/// Loaded per tab module in page_Load; addNode and recurseTabs read UseTabTitle from it, so
		/// binding may only happen after it is loaded.
		/// </summary>
		SiteMapSettingsInfo _smInfo;
		/// <summary>
		/// Lets ddlPortals_SelectedIndexChanged bind only once per request, although page_Load
		/// calls the handler directly and the dropdown event can fire it again later in the same
		/// request.
		/// </summary>
		private bool _portalDataBound;

		/// <summary>
		/// Markup pieces for the unordered-list output. _c_Headerdiv takes three pre-formatted
		/// attribute strings: the div attributes, the root ul id and the root ul class, each either
		/// empty or padded with spaces. _c_HeaderdivEnd closes both tags, while nested child lists
		/// use the plain _c_listStart and _c_listStop.
		/// </summary>
		private static string _c_Header = "";
		private static string _c_Headerdiv = "<div {0}><ul {1} {2}>";
		private static string _c_HeaderdivEnd = "</ul></div>";
		private static string _c_listStart = "<ul>";
		private static string _c_listStop = "</ul>";
		private static string _c_listItemStart = "<li>";
		private static string _c_listItemStop = "</li>";
		private static string _c_listHrefStart = "<a href=\"";
		private static string _c_listHrefLinkEnd = "\">";
		private static string _c_listHrefStop = "</a>";
		#endregion



        #region Events
        /// <summary>
        /// Attaches page_Load through InitializeComponent before the base initialisation runs, then
        /// assigns the sitemap control's AppKey.
        /// </summary>
        protected override void OnInit(EventArgs e)
		{
            //
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			_ctlSiteMap.AppKey = "YOUR_APP_KEY";
		}

		private void InitializeComponent()
		{
			Load += (page_Load);
		}
        #endregion

        #region Optional Interfaces
        /// <summary>
		/// Registers the module actions required for interfacing with the portal framework
		/// </summary>
		public ModuleActionCollection ModuleActions
		{
            // Builds the add-content and licence actions. When the request's alias is not
            // registered and the evaluation for the host has expired, the list is rebuilt with the
            // licence action alone.
            get
            {
                var	Actions = new ModuleActionCollection
				{
                    {
                        GetNextActionID(), 
                        Localization.GetString("AddContent.Action", LocalResourceFile),
                        "AddContent.Action", null, null, EditUrl(), false, SecurityAccessLevel.Edit, true, false
                    },
                    {
                        GetNextActionID(),
                        Localization.GetString("UILicence.Text", LocalResourceFile), "Licence", null, null, EditUrl("UILicence"), false, SecurityAccessLevel.Edit,
                        true, false
                    }
                };
				// The alias test uses the full request URL and the scheme, while the evaluation
				// test uses only the host; page_Load makes the same pair of tests.
				var urlAbsoluteUri = Request.Url.AbsoluteUri;
				var aliasName = UtilsConfig.ReturnAliasFromUrl(urlAbsoluteUri, Request.Url.Scheme, true);

				if (!LicenseTools.IsDomainRegistered(aliasName) && LicenseTools.IsEvaluationExpired(Request.Url.Host))
				{
                    Actions.Clear();
                    Actions = new ModuleActionCollection
					{
                        {
                            GetNextActionID(), 
                            Localization.GetString("UILicence.Text", LocalResourceFile), "Licence", null, null, EditUrl("UILicence"), false, SecurityAccessLevel.Edit,
                            true, false
                        }
                    };
				}
                
				return Actions;
			}
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Handles the Load event of the page control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void page_Load(object sender, EventArgs e)
		{
            // Script and AJAX support are requested before the try block, so they are registered
            // even when the license check below ends the load early.
            ServicesFramework.Instance.RequestAjaxScriptSupport();
			ServicesFramework.Instance.RequestAjaxAntiForgerySupport();

            JavaScript.RequestRegistration(CommonJs.DnnPlugins);
			JavaScript.RequestRegistration(CommonJs.Knockout);
			JavaScript.RequestRegistration(CommonJs.jQuery);
			JavaScript.RequestRegistration(CommonJs.jQueryUI);

			try
			{
                // Loaded before the license check, so _smInfo is set on every path that goes on to
                // binding.
                _smInfo = SiteMapSettingsController.LoadTabModuleSettings(TabModuleId);
				var urlAbsoluteUri = Request.Url.AbsoluteUri;
				var aliasName = UtilsConfig.ReturnAliasFromUrl(urlAbsoluteUri, Request.Url.Scheme, true);

				// On an unregistered alias with an expired evaluation, the notice replaces the
				// style literal, the sitemap outputs are hidden, and the method returns before any
				// settings are read or data is bound.
				if (!LicenseTools.IsDomainRegistered(aliasName) && LicenseTools.IsEvaluationExpired(Request.Url.Host))
				{
					const string strAlert = "<table border=\"1\" bordercolor=\"#FFCC00\" style=\"background-color:#FFFFCC\" width=\"100%\" cellpadding=\"3\" cellspacing=\"3\">" +
					"\t<tr>" +
                    "\t\t<td align=\"center\"><h1>ZalneLix SEO Sitemap license is expired. Please purchase license on <a href=\"{0}\" target=\"_blank\">www.zalnelix.com</a></h1></td>" +
					"\t</tr>" +
					"</table>";
                  

					_litStyle.Text = strAlert;

					blockAllOptions();
					return;
				}

				// The handler has to be attached on every request because event wiring is not kept
				// between postbacks; _portalDataBound keeps it from binding twice.
				initEvents();

				if (!IsPostBack)
				{
					// In template mode getSettings returns before its own setCss call, so for type
					// "-100" the CSS class names are set only here, and only on the first load.
					if (Settings["type"] !=null && Settings["type"].ToString().Equals("-100"))
					{
						setCss();
					}
					if (Settings["showHiddenTabs"] != null)
					{
                        _showHiddenTabs = (Settings["showHiddenTabs"].ToString() == "1");
                    }
					// The portal list is filled only on the first load; on postbacks the list
					// relies on view state for its items and selection.
					bindPortal(_ddlPortals);

					// The first load always shows the module's own portal; the dropdown selection
					// is used only on later postbacks.
					setDataByPortal(PortalId);
				}
				else
				{
					// Calling the handler directly makes postbacks rebind from the selected portal
					// during Load; when the real SelectedIndexChanged event fires later in the
					// page cycle, _portalDataBound makes it return at once.
					ddlPortals_SelectedIndexChanged(null, null);
				}
				// Must run after setDataByPortal, because setUI reads _multiPortal and only
				// getSettings assigns it.
				setUI();
			}
			catch (Exception exc)			///Module failed to load
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		/// <summary>
		/// Blocks all options on license expired
		/// </summary>
		private void blockAllOptions()
		{
			// Hides the portal selector, the sitemap control and the unordered-list literal, so
			// only the licence notice in _litStyle remains.
			_trPortals.Visible = false;
			_ctlSiteMap.Visible = false;
			_litSitemapUnorder.Visible = false;
			
			var objFileController = new WebConfigController();

			// The configuration is removed only when UtilsConfig reports the web service as
			// enabled.
			if (UtilsConfig.CheckMelveTecWebServiceEnabled())
			{
				objFileController.RemoveConfig();
			}
		}

		/// <summary>
		/// Settings the UI.
		/// </summary>
		private void setUI()
		{
			// The selector row shows only when there are at least two portals and the
			// "multiportal" setting is "1"; with a single portal there is nothing to choose.
			if (_ddlPortals.Items.Count > 1 && _multiPortal == "1")
			{
				_trPortals.Visible = true;
			}
			else
			{
				_trPortals.Visible = false;
			}
		}

		/// <summary>
		/// Initiates the events.
		/// </summary>
		private void initEvents()
		{
			_ddlPortals.SelectedIndexChanged += ddlPortals_SelectedIndexChanged;
        }

		/// <summary>
		/// Settings the data by portal.
		/// </summary>
		/// <param name="portalId">The portal id.</param>
		private void setDataByPortal(int portalId)
		{
			// currLng starts from the thread culture, is replaced by the "language" cookie, and
			// then by the five characters after "/lang/" in the path, e.g. "/lang/de-DE/home"
			// gives "de-DE". Fewer than five characters after "/lang/" make Substring throw, which
			// page_Load's handler catches.
			var currLng = Thread.CurrentThread.CurrentCulture.Name;
			if (Request.Cookies["language"] != null)
			{
				currLng = Request.Cookies["language"].Value;
			}
			if (Request.Url.AbsolutePath.Contains("/lang/"))
			{
                var lng = Request.Url.AbsolutePath.Substring(Request.Url.AbsolutePath.IndexOf("/lang/") + 6, 5);
				if (lng != null && lng != currLng)
				{
                    currLng = lng;
                }
            }
			
			// Session entries are cleared and the settings re-read before binding, since both
			// binders depend on the fields getSettings fills.
			sessionRemove();
			getSettings();
            Utils.Utils.SetComboByVal(_ddlPortals, portalId.ToString());

			// Type "-5" (jump menu) and type "-6" (compact list) render as unordered-list markup;
			// a missing type or any other value fills the sitemap control.
			if (Settings["type"] == null)
			{
                bindData(portalId);
			}
			else if ( (!Settings["type"].ToString().Equals("-5")) && ( !Settings["type"].ToString().Equals("-6")))
			{
				bindData(portalId);
			}
			else
			{
				if (Settings["type"].ToString().Equals("-5"))
				{
					bindDataForUnorderedList(portalId, true); //Jump Menu
				}

				if (Settings["type"].ToString().Equals("-6"))
				{
					bindDataForUnorderedList(portalId, false); //Compact List
                }
			}
		}

		/// <summary>
		/// Settings the CSS.
		/// </summary>
		private void setCss()
		{
			// The same class names are applied at the end of getSettings for the non-template
			// layouts; page_Load calls this directly only for template mode.
			_ctlSiteMap.RootNodeCssClass = "RootNode";
			_ctlSiteMap.ParentNodeCssClass = "ParentNode";
			_ctlSiteMap.LeafNodeCssClass = "LeafNode";
			_ctlSiteMap.CssClass = "SiteMap";
			_ctlSiteMap.DropDownCssClass = "DropDownCssClass";
		}

		/// <summary>
		/// Shows the excluded hidden tab.
		/// </summary>
		/// <param name="pTabID">The p tab ID.</param>
		private bool showExcludedHiddenTab(int pTabID)
		{
		    // The "ExcludedHiddenTabs" setting holds ids wrapped in colons, and the search looks
		    // for ":id:". So ":12:34:" matches tabs 12 and 34, while "12:34" matches neither.
		    var showExcludedTab = false;
		    if (Settings["ExcludedHiddenTabs"] != null)
			{
			    var excludedTabs = Settings["ExcludedHiddenTabs"].ToString();
			    showExcludedTab = (excludedTabs.IndexOf(":" + pTabID + ":") != -1);
			}

            return showExcludedTab;
		}

		/// <summary>
		/// Binds the data for compact and jump lists.
		/// </summary>
		/// <param name="portalId">The portal id.</param>
		/// <param name="isUnorderedListMode">if set to <c>true</c> [Jump list]; otherwise</param>
		private void bindDataForUnorderedList(int portalId, bool isUnorderedListMode)
		{
			// _myTC must be set before the first recurseTabs call, which uses it to list children;
			// pTC serves the root selection below.
			_myTC = new TabController();

            _litSitemapUnorder.Text = "";

            var pTC = new TabController();
			var curTabInfo = pTC.GetTab(TabId, portalId, false);
			
			// Example with start level 1 and the current page at level 4: 4-1=3 and 3-1=2 both
			// exceed 1, so two parents are taken and the walk stops at level 2, where 2-1=1. The
			// level 1 ancestor then becomes the only root through the TabID == ParentId test
			// below. A page above the start level is not moved, and then no tab passes the tests
			// below.
			if (_hierarchyOnOff)
			{
				while ((curTabInfo.Level - _hierarchyStartLevel) > 1)
				{
					var pInt = curTabInfo.ParentId;
					curTabInfo = pTC.GetTab(pInt, portalId, false);
				}
			}
			var strCurrentLanguage = "";
			// The current language is the first part of the request's "language" item, or of the
			// portal culture when that item is missing, lowercased, so "de-DE" gives "de". It
			// stays empty unless the mode is "CurrentLang", and an empty value turns off the
			// language block in the loop.
			if (_localizationExt == "CurrentLang" && HttpContext.Current.Items["language"] != null)
			{
				strCurrentLanguage = returnLangParam("xx", HttpContext.Current.Items["language"].ToString()).ToLower();
			}

			if (_localizationExt == "CurrentLang" && strCurrentLanguage == "")
			{
				strCurrentLanguage = returnLangParam("xx", PortalSettings.CultureCode).ToLower();
			}
			var outerStringBuilder = new StringBuilder();
			var isFirstRootLanguageTabFound = false;

			
			// Tabs are taken in the order GetTabsByPortal returns them, and the language logic
			// depends on that order, since curTabInfo and isFirstRootLanguageTabFound change as
			// the loop passes the root language tab.
			foreach (var pTabEx in pTC.GetTabsByPortal(portalId))
            {
				var currentTab = pTabEx.Value;
				// With content localization on, tabs whose culture differs from the portal's are
				// skipped; tabs without a culture code pass.
				if (PortalSettings.ContentLocalizationEnabled && !string.IsNullOrEmpty(currentTab.CultureCode) && currentTab.CultureCode != PortalSettings.CultureCode)
                {
                    continue;
                }

                if (_localizationExt == "CurrentLang" && strCurrentLanguage != "")
                {
					var currentLanguageCode = getLanguageCode(currentTab);

					// && binds tighter than ||, so a tab is skipped either when it has no language
					// code, a language root was already found and its parent is not that root, or
					// when its code differs from the current language. With current language "de",
					// a tab at "//En//About" has code "en" and is skipped.
					if (string.IsNullOrEmpty(currentLanguageCode) && isFirstRootLanguageTabFound && curTabInfo.TabID != currentTab.ParentId || !string.IsNullOrEmpty(currentLanguageCode) && strCurrentLanguage != currentLanguageCode.ToLower())
					{
						continue;
					}

					// The language root itself is never emitted; it becomes curTabInfo, so the
					// sibling and hierarchy tests below work relative to it, and its level 1
					// children are taken as roots further down in CurrentLang mode.
					if (isRootLanguageTab(currentTab))
					{
						curTabInfo = currentTab;
						isFirstRootLanguageTabFound = true;
						continue;  // jump this tab, it has to be last
					}

					if (currentTab.ParentId == Null.NullInteger && isFirstRootLanguageTabFound)
					{
						continue;  // don't add second root language tab
					}
					// When no tab matched as a root by name or id, the first parentless tab the
					// loop meets stands in as the language root; later parentless tabs are dropped
					// by the test above.
					if (currentTab.ParentId == Null.NullInteger && !isFirstRootLanguageTabFound)
					{
						curTabInfo = currentTab;
						isFirstRootLanguageTabFound = true;
						continue; // jump this tab, it has to be last
					}
				}

                if (currentTab.IsDeleted) continue; //skip section
                // A hidden tab becomes a root only when hidden tabs are on and its id is not in
                // ExcludedHiddenTabs; a deleted tab never does.
                if (currentTab.IsVisible || (!currentTab.IsVisible && _showHiddenTabs && !showExcludedHiddenTab(currentTab.TabID)))
                {
                    if (!_hierarchyOnOff)
                    {
						// Child and sibling modes compare against the current page's portal id, so
						// when another portal is selected their tests fail and the loop falls
						// through to the level tests, which make that portal's level 0 tabs the
						// roots.
						if (_childTabs == 1 && currentTab.PortalID == PortalId)
                        {
                            //Only child tabs
							if (_showAlsoCurrentTab && currentTab.TabID == TabId)
                            {
                                outerStringBuilder.Append(recurseTabs(currentTab));
                            }
                            // With _showAlsoCurrentTab the current page is emitted as a single
                            // root with its children nested under it; without it, each direct
                            // child becomes a root.
                            if (!_showAlsoCurrentTab && currentTab.ParentId == TabId)
                            {
                                outerStringBuilder.Append(recurseTabs(currentTab));
                            }
						}
						else if (_childTabs == 2 && currentTab.PortalID == PortalId)
                        {
                            //Only siblings
							if (currentTab.ParentId == curTabInfo.ParentId)
                            {
                                outerStringBuilder.Append(recurseTabs(currentTab));
                            }
						}
						else if ((currentTab.Level == 0))
						{
                            outerStringBuilder.Append(recurseTabs(currentTab));
                        }
						else if ((currentTab.Level == 1 & _localizationExt == "CurrentLang"))
						{
                            outerStringBuilder.Append(recurseTabs(currentTab));
                        }
					}
					else
                    {
                        //Custom Hierarchy Show
						if (currentTab.Level == _hierarchyStartLevel)
                        {
							if (currentTab.Level == curTabInfo.Level)
                            {
								// Inside this branch curTabInfo.Level equals _hierarchyStartLevel,
								// so the second clause always holds and the test keeps curTabInfo
								// itself plus its siblings whose shared parent is not -1. At start
								// level 0 this leaves only curTabInfo.
								if ((currentTab.TabID == curTabInfo.TabID || (currentTab.ParentId == curTabInfo.ParentId && curTabInfo.ParentId != -1)) && (currentTab.TabID != curTabInfo.TabID || curTabInfo.Level >= _hierarchyStartLevel))
                                {
                                    outerStringBuilder.Append(recurseTabs(currentTab));
                                }
                            }
							else if ((currentTab.TabID == curTabInfo.ParentId))
                            {
                                outerStringBuilder.Append(recurseTabs(currentTab));
                            }
                        }
                    }
                }
            }

			//Footer
            outerStringBuilder.Append(_c_HeaderdivEnd);

			var rootDivCss = "";
			var rootUlId = "";
			var rootUlCss = "";

			if (Settings["TemplateUnorderedList"] != null)
            {
				var ulTemplate = new UnorderedListTemplate();
                // The template file is named by the setting and read from the control's templates
                // folder; its root div class, ul id and ul class fill the _c_Headerdiv
                // placeholders.
                ulTemplate = (UnorderedListTemplate) UnorderedListTemplate.Deserialize(Server.MapPath(ResolveUrl("templates") + "/" + Settings["TemplateUnorderedList"]), ulTemplate);
                
				rootDivCss = ulTemplate.RootDivClass;
				rootUlId = ulTemplate.RootULId;
				rootUlCss = ulTemplate.RootULClass;
            }

			// Each non-empty value is wrapped as a padded attribute, e.g. RootULClass "menu"
			// becomes ' class="menu" '; empty values add nothing.
			rootDivCss = rootDivCss != "" ? string.Format(" class=\"{0}\" ", rootDivCss) : "";
			rootUlId = rootUlId != "" ? string.Format(" id=\"{0}\" ", rootUlId) : "";
			rootUlCss = rootUlCss != "" ? string.Format(" class=\"{0}\" ", rootUlCss) : "";
			// For the compact list (type "-6") the root ul id is always "primaryNav", which
			// overrides any template id.
			if (!isUnorderedListMode)
			{
				rootUlId = string.Format(" id=\"{0}\" ", "primaryNav");
            }

			var newHeader = _c_Header + string.Format(_c_Headerdiv, rootDivCss, rootUlId, rootUlCss);
			// The StringBuilder is turned into a string when it is concatenated, so the full
			// markup, header first and closing tags last, lands in the literal.
			_litSitemapUnorder.Text = newHeader + outerStringBuilder;
		}

		/// <summary>
		/// Recurses the tabs.
		/// </summary>
		/// <param name="pTab">The p tab.</param>
		private string recurseTabs(TabInfo pTab)
		{
			try
            {
                // A hidden tab passes when hidden tabs are on, or when they are off but its id is
                // in ExcludedHiddenTabs; deleted tabs return "" next.
                if (!(pTab.IsVisible || (!pTab.IsVisible && _showHiddenTabs) || (!pTab.IsVisible && !_showHiddenTabs && showExcludedHiddenTab(pTab.TabID))))
                    return "";

                if (pTab.IsDeleted) return "";
                // An unset end date is written back onto pTab as DateTime.MaxValue, so the date
                // window below treats it as open-ended; the change stays on the TabInfo object
                // passed in.
                if (pTab.EndDate == DateTime.MinValue)
                {
                    pTab.EndDate = DateTime.MaxValue;
                }
				var mSb = new StringBuilder();
				mSb.Append(_c_listItemStart);
				// The opening li and a tags are written before the checks below, but mSb is
				// returned only on success, so a tab outside its date window or without view
				// permission yields "".
				mSb.Append(_c_listHrefStart);

				if ((pTab.StartDate < DateTime.Now && pTab.EndDate > DateTime.Now))
                {
					var pPC = new PortalController();
					// Permission is checked against settings built for the tab's own portal from
					// its home tab and the first alias in its alias list; a portal without aliases
					// makes pPAIAC[0] throw, which the catch logs before returning "".
					var pPI = pPC.GetPortal(pTab.PortalID);
					var pPAIAC = DotNetNuke.Framework.ServiceLocator<IPortalAliasController, PortalAliasController>.Instance.GetPortalAliasesByPortalId(pTab.PortalID).ToList();
            		var pPSA = new PortalSettings(pPI.HomeTabId, pPAIAC[0]);

                    var mPTPC = TabPermissionController.GetTabPermissions(pTab.TabID, pTab.PortalID);
                    if (Utils.Utils.IsInRoles(mPTPC.ToString("VIEW"), pPSA))
                    {
                        // The link uses the default alias when it can be found and the plain tab
                        // and portal settings otherwise, and the tab culture is passed as the
                        // locale only when content localization is on.
                        var pStr = Globals.ApplicationURL(pTab.TabID);
						var portalSettings = new PortalSettings(pTab.TabID, pTab.PortalID);
						var portalAliasController = new PortalAliasController();
						var a = portalAliasController.GetPortalAlias(portalSettings.DefaultPortalAlias, pTab.PortalID);
                        // if alias not found for tabid and portalid then use the default portal alias
						if (a != null)
						{
							portalSettings = new PortalSettings(pTab.TabID, a);
                        }
                        // Here we decide on using the Portal Locale for TabCulture
						var locale = portalSettings.ContentLocalizationEnabled ? pTab.CultureCode : "";
						pStr = Globals.NavigateURL(pTab.TabID, pTab.IsSuperTab, portalSettings, string.Empty, locale);
						if (!pStr.Contains("http://") & !pStr.Contains("https"))
						{
							pStr = "http://" + pStr;
						}
                        mSb.Append(pStr);
						// The text comes from the localized tab; its Title replaces TabName only
						// when UseTabTitle is set and the title is non-empty.
						var curTab = GetLocalizedTab(pTab);
                        mSb.Append(_c_listHrefLinkEnd);

						var menuTitle = curTab.TabName; 

						if (_smInfo.UseTabTitle && !string.IsNullOrEmpty(curTab.Title))
                        {
							menuTitle = curTab.Title;
                        }
                        mSb.Append(menuTitle);
						mSb.Append(_c_listHrefStop);
                        var iSb = new StringBuilder();
						// Children are found by scanning every tab of the portal for a matching
						// ParentId and recursing into each, so every level scans the whole tab
						// list; a nested ul is written only when at least one child produced
						// markup.
						foreach (var pTabEx in _myTC.GetTabsByPortal(pTab.PortalID))
                        {
							if (pTabEx.Value.ParentId == pTab.TabID)
                            {
                                if (showExcludedHiddenTab(pTabEx.Value.TabID)) continue;
                                iSb.Append(recurseTabs(pTabEx.Value));
                            }
                        }
                        if (iSb.ToString() != "")
                        {
                            mSb.Append(_c_listStart);
                            mSb.Append(iSb.ToString());
                            mSb.Append(_c_listStop);
                        }
                        mSb.Append(_c_listItemStop);

						return mSb.ToString();
                    }
				}
            }
            catch (Exception exc)
			{
				// Any failure, such as a missing alias, is logged and the tab adds nothing to the
				// output.
				Exceptions.LogException(exc);
			}

		    return "";
		}

		/// <summary>
		/// Binds the data.
		/// </summary>
		/// <param name="portalId">The portal id.</param>
		private void bindData(int portalId)
		{
            // The nodes are cleared through the same collection reference that is later passed to
            // addNode as the list of roots.
            _myTC = new TabController();
            var pNodes = _ctlSiteMap.Nodes;
            _ctlSiteMap.Nodes.Clear();
			var pTC = new TabController();
			// Root selection follows bindDataForUnorderedList, with two changes for a configured
			// root language tab in the tests on _localizationExtTootTabId below.
			var curTab = pTC.GetTab(TabId, portalId, false);
			if (_hierarchyOnOff)
			{
				while ((curTab.Level - _hierarchyStartLevel) > 1)
				{
					var pInt = curTab.ParentId;
					curTab = pTC.GetTab(pInt, portalId, false);
				}
			}
			var strCurrentLanguage = "";
			if (_localizationExt == "CurrentLang" && HttpContext.Current.Items["language"] != null)
			{
				strCurrentLanguage = returnLangParam("xx", HttpContext.Current.Items["language"].ToString()).ToLower();
			}

			if (_localizationExt == "CurrentLang" && strCurrentLanguage == "")
            {
                strCurrentLanguage = returnLangParam("xx", PortalSettings.CultureCode).ToLower();
            }
			var isFirstRootLanguageTabFound = false;
            
			var tabs = pTC.GetTabsByPortal(portalId)	;
			foreach (var pTabEx in tabs)
            {
				var pTab = pTabEx.Value;
				if (PortalSettings.ContentLocalizationEnabled && !string.IsNullOrEmpty(pTab.CultureCode) && pTab.CultureCode != PortalSettings.CultureCode)
                {
                    continue;
                }

                if (_localizationExt == "CurrentLang" && strCurrentLanguage != "")
                {
					var currentLanguageCode = getLanguageCode(pTab);

                    if (string.IsNullOrEmpty(currentLanguageCode) && isFirstRootLanguageTabFound && curTab.TabID != pTab.ParentId || !string.IsNullOrEmpty(currentLanguageCode) && strCurrentLanguage != currentLanguageCode.ToLower())
                    {
                        continue;
                    }

                    if (isRootLanguageTab(pTab))
                    {
                        curTab = pTab;
                        isFirstRootLanguageTabFound = true;
                        continue;  // jump this tab, it has to be last
                    }
                    if (pTab.ParentId == Null.NullInteger && isFirstRootLanguageTabFound)
                    {
                        continue;  // don't add second root language tab
                    }
                    // The first parentless tab stands in as the language root only when no root
                    // tab id is configured.
                    if (pTab.ParentId == Null.NullInteger && !isFirstRootLanguageTabFound && _localizationExtTootTabId == "-1")
                    {
						curTab = pTab;
						isFirstRootLanguageTabFound = true;
                        continue; // jump this tab, it has to be last
                    }
                }

                if (_localizationExt == "CurrentLang" && strCurrentLanguage != "")
                {
					// With a configured root tab id, every tab the loop meets before that root is
					// skipped, so only tabs listed after it can become nodes.
					if (!isFirstRootLanguageTabFound && _localizationExtTootTabId != "-1")
                    {
                        continue;
                    }

                }

                if (pTab.IsDeleted) continue; //skip section
                if (pTab.IsVisible || (!pTab.IsVisible && _showHiddenTabs && !showExcludedHiddenTab(pTab.TabID)))
                {
                    if (!_hierarchyOnOff)
                    {
						if (_childTabs == 1 && pTab.PortalID == PortalId)
                        {
                            //Only child tabs
							if (_showAlsoCurrentTab && pTab.TabID == TabId)
                            {
                                addNode(pNodes, pTab, portalId);
                            }
                            if (!_showAlsoCurrentTab && pTab.ParentId == TabId)
                            {
                                addNode(pNodes, pTab, portalId);
                            }
						}
						else if (_childTabs == 2 && pTab.PortalID == PortalId)
                        {
                            //Only siblings
							if (pTab.ParentId == curTab.ParentId)
                            {
                                addNode(pNodes, pTab, portalId);
                            }
						}
						else if ((pTab.Level == 0))
						{
                            addNode(pNodes, pTab, portalId);
                        }
						else if ((pTab.Level == 1 & _localizationExt == "CurrentLang"))
						{
                            addNode(pNodes, pTab, portalId);
                        }
					}
					else
                    {
                        //Custom Hierarchy Show
						if (pTab.Level == _hierarchyStartLevel)
                        {
							if (pTab.Level == curTab.Level)
                            {
								if ((pTab.TabID == curTab.TabID || (pTab.ParentId == curTab.ParentId && curTab.ParentId != -1)) && (pTab.TabID != curTab.TabID || curTab.Level >= _hierarchyStartLevel))
                                {
                                    addNode(pNodes, pTab, portalId);
                                }
                            }
							else if ((pTab.TabID == curTab.ParentId))
                            {
                                addNode(pNodes, pTab, portalId);
                            }
                        }
                    }
                }
            }
            _ctlSiteMap.ReloadTemplates();
        }
		
		/// <summary>
		/// Binds the portal.
		/// </summary>
		/// <param name="cboPortal">The cbo portal.</param>
		private static void bindPortal(DropDownList cboPortal)
		{
		    // A null list is ignored; otherwise the items are replaced with one entry per portal,
		    // the name as text and the id as value, which is the value
		    // ddlPortals_SelectedIndexChanged parses.
		    if (cboPortal == null)
			{
                return;
            }
		    cboPortal.Items.Clear();
			var pAc = new PortalController();

		    foreach (var pPI in pAc.GetPortals())
		    {
		        var portInfo = (PortalInfo) pPI;

		        var li = new ListItem(portInfo.PortalName, portInfo.PortalID.ToString());
		        cboPortal.Items.Add(li);
		    }
		}

		/// <summary>
		/// Adds the node.
		/// </summary>
		/// <param name="pNodes">The p nodes.</param>
		/// <param name="pTab">The p tab.</param>
		/// <param name="portalId">The portal id.</param>
		private void addNode(SiteMapNodeCollection pNodes, TabInfo pTab, int portalId)
		{
			try
			{
                // The visibility, deletion and date window tests are the same as in recurseTabs,
                // but the view permission below goes through PortalSecurity.IsInRoles without the
                // per-portal settings that recurseTabs builds.
                if (!(pTab.IsVisible || (!pTab.IsVisible && _showHiddenTabs) || (!pTab.IsVisible && !_showHiddenTabs && showExcludedHiddenTab(pTab.TabID))))
                    return;

                if (pTab.IsDeleted) return;
                if (pTab.EndDate == DateTime.MinValue)
                {
                    pTab.EndDate = DateTime.MaxValue;
                }
                if ((pTab.StartDate < DateTime.Now && pTab.EndDate > DateTime.Now))
                {
                    var mPTPC = TabPermissionController.GetTabPermissions(pTab.TabID, pTab.PortalID);
                    if (PortalSecurity.IsInRoles(mPTPC.ToString("VIEW")))
                    {
                        var pStr = Globals.ApplicationURL(pTab.TabID);
						var portalSettings = new PortalSettings(pTab.TabID, pTab.PortalID);
						
				    
						var portalAliasController = new PortalAliasController();
				        var portalAlias = portalAliasController.GetPortalAlias(portalSettings.DefaultPortalAlias, pTab.PortalID);
				        if (portalAlias != null)
						{
							portalSettings = new PortalSettings(pTab.TabID, portalAlias);
						}

				    	// Here we decide on using the Portal Locale for TabCulture
						var locale = portalSettings.ContentLocalizationEnabled ? pTab.CultureCode : "";

				    	pStr = Globals.NavigateURL(pTab.TabID, pTab.IsSuperTab, portalSettings, string.Empty, locale);
				    	
						if (pStr.Contains("LinkClick"))
                        {
                            pStr = PortalSettings.PortalAlias.HTTPAlias + pStr;
                            if (!pStr.Contains("http:"))
                            {
                                pStr = "http://" + pStr;
                            }
                        }

                        // Everything from "target=" on is cut off and trimmed, e.g. "/docs.aspx
                        // target=_blank" becomes "/docs.aspx".
                        if (pStr.Contains("target="))
                        {
                            pStr = pStr.Substring(0, pStr.IndexOf("target="));
                            pStr = pStr.Trim();
                        }
                        var pItem = new SiteMapNode {NavigateUrl = pStr};
						if (pTab.PortalID != PortalId)
						{
							var pPC = new PortalController();
							var pPAIAC = DotNetNuke.Framework.ServiceLocator<IPortalAliasController, PortalAliasController>.Instance.GetPortalAliasesByPortalId(portalId).ToList();
							var pPSA = new PortalSettings(pPC.GetPortal(portalId).HomeTabId, pPAIAC[0]);
							
							var urlHost = Globals.GetPortalDomainName(PortalSettings.PortalAlias.HTTPAlias, Request, false);
							if (pPSA.PortalAlias.HTTPAlias.IndexOf(urlHost) == -1)
							{
							    var pStr2 = string.Empty;
								if (DotNetNuke.Entities.Host.Host.UseFriendlyUrls)
								{
									pStr2 = pTab.TabPath.Replace(" ", "-") + ".aspx";
									pStr2 = pPSA.PortalAlias.HTTPAlias + pStr2.Replace("//", "/");
								}
								else
								{
									// Without friendly URLs the first character of the application
									// URL is dropped before it is joined to the alias.
									pStr2 = Globals.ApplicationURL(pTab.TabID);
									pStr2 = pPSA.PortalAlias.HTTPAlias + pStr2.Substring(1);
								}
								pItem.NavigateUrl = "http://" + pStr2;
							}
						}
						var curTab = GetLocalizedTab(pTab);

						pItem.Text = curTab.TabName;
						if (_smInfo.UseTabTitle && !string.IsNullOrEmpty(curTab.Title))
                        {
							pItem.Text = curTab.Title;
                        }
						// Level icons are set only for a type that is present and is none of the
						// fixed layouts "-2", "-3" and "-4"; a missing type gets no icon.
						if (Settings["type"] != null && !Settings["type"].ToString().Equals("-2") && !Settings["type"].ToString().Equals("-3") && !Settings["type"].ToString().Equals("-4"))
						{
							pItem.ImageUrl = getIcon(pTab.Level);
                        }
                        // pTabLevel stays 0 in child-only mode, so there the title template goes
                        // to tabs exactly one level below the active page. With the active page at
                        // level 2, a level 3 child gives 3-2-1=0 and TitleTemplate, and a level 4
                        // grandchild gives 1 and NodeTemplate.
                        int pTabLevel = 0;
                        pItem.Attributes.Add("level", pTab.Level.ToString());
						// Disabled tabs become an alert link only outside the List and Table
						// layouts; in those two layouts they keep their URL.
						if (pTab.DisableLink &&
                            _ctlSiteMap.SiteMapLayout != SiteMapLayoutType.List &&
                            _ctlSiteMap.SiteMapLayout != SiteMapLayoutType.Table)
                        {
                            //works only for jquery-treeview
                            pItem.Enabled = false;
                            pItem.NavigateUrl = "javascript:alert('" + Localization.GetString("TabDisabled.Text", LocalResourceFile) + "')";
                        }

						if (_isTemplate)
						{
							if (_childTabs == 1 && pTab.PortalID == PortalId)
                            {
                                //Only child tabs
								pItem.ServerTemplateId = (pTabLevel == (pTab.Level - (PortalSettings.ActiveTab.Level) - 1)) ? "TitleTemplate" : "NodeTemplate";
							}
							else if (_childTabs == 2 && pTab.PortalID == PortalId)
                            {
                                //Only siblings
                                pTabLevel = pTab.Level - (PortalSettings.ActiveTab.Level) - 1;
                                if (pTabLevel == 0)
                                {
                                    pItem.ServerTemplateId = "NodeTemplate";
                                }
								else
								{
                                    pItem.ServerTemplateId = pTabLevel < 0 ? "TitleTemplate" : "NodeTemplate";
								}
							}
							else
							{
                                // In all other modes, top-level tabs (ParentId -1) get the title
                                // template and the rest get the node template.
                                pItem.ServerTemplateId = pTab.ParentId > -1 ? "NodeTemplate" : "TitleTemplate";
							}
						}
                        pItem.ToolTip = pTab.Description;
                        // The node is added before its children so each child can go into
                        // pItem.Nodes; the recursion lists candidate children from portalId, the
                        // portal being bound.
                        pNodes.Add(pItem);
						foreach (var pTabEx in _myTC.GetTabsByPortal(portalId))
                        {
							if (pTabEx.Value.ParentId == pTab.TabID)
                            {
                                if (showExcludedHiddenTab(pTabEx.Value.TabID)) continue;
                                addNode(pItem.Nodes, pTabEx.Value, portalId);
                            }
                        }
                    }
				}
			}
			catch (Exception exc)
			{
				// The failure is logged and also shown as a red module message with the tab's
				// FullUrl, the exception message and the stack trace; a failure before pNodes.Add
				// leaves out the node and its subtree.
				Exceptions.LogException(exc);
				Skin.AddModuleMessage(this, "pTab.FullUrl: " + pTab.FullUrl + ". Error message: " + exc.Message + exc.StackTrace, ModuleMessage.ModuleMessageType.RedError);
			}
		}
        
		/// <summary>
		/// Gets the localized tab.
		/// </summary>
		/// <param name="tabInfo">The tab info.</param>
		private TabInfo GetLocalizedTab(TabInfo tabInfo)
		{
			// LocalizationSelector.Apollo is the default, and a "LocalizatorSelect" value that
			// matches none of the three names leaves it in place.
			var localizator = LocalizationSelector.Apollo; 

			if (Settings["LocalizatorSelect"] != null)
			{
				var strSelector = Settings["LocalizatorSelect"].ToString();

				if (strSelector == LocalizationSelector.None.ToString())
				{
					localizator = LocalizationSelector.None;
				}
				else if (strSelector == LocalizationSelector.Apollo.ToString())
				{
					localizator = LocalizationSelector.Apollo;
				}
				else if (strSelector == LocalizationSelector.Ealo.ToString())
				{
					localizator = LocalizationSelector.Ealo;
				}
			}
            var langStr = Thread.CurrentThread.CurrentCulture.Name;

			if (Request.Cookies["language"] != null)
            {
                langStr = Request.Cookies["language"].Value;
            }
			// Special case to check if a language was selected
			// using one of the SimpleLocalize language selectors
			// based on the URL.
			if (Request.Url.AbsolutePath.Contains("/lang/"))
            {
                var lng = Request.Url.AbsolutePath.Substring(Request.Url.AbsolutePath.IndexOf("/lang/") + 6, 5);
                if (lng != null && lng != langStr)
                {
                    langStr = lng;
                }
            }

			// Whatever the cookie or URL gave, langStr is replaced here by the current thread
			// culture's string, and that is the value the LocalizationSelector.Ealo branch
			// receives.
			langStr = Thread.CurrentThread.CurrentCulture.ToString();

            // None returns the tab unchanged; the default case is reached only by enum values
            // other than the three listed.
            switch (localizator)
			{
				case LocalizationSelector.None: 
					return tabInfo;
				case LocalizationSelector.Apollo:
					return getLocalizedTabApollo(tabInfo);
				case LocalizationSelector.Ealo:
				    return getLocalizedTabEalo(tabInfo, langStr);
				default:
					return tabInfo;
			}
		}

		/// <summary>
		/// Gets the localized tab apollo.
		/// </summary>
		/// <param name="tabInfo">The tab info.</param>
        private TabInfo getLocalizedTabApollo(TabInfo tabInfo)
        {
            // The localizer type is created by assembly and type name at run time, so no
            // compile-time reference is needed; a missing assembly or any failing reflective call
            // lands in the empty catch, which keeps the original tab.
            TabInfo localizeTab = tabInfo;
            try
            {
                var strAssemblyLink = @"Apollo.LocalizationApi";
                var strClass = new StringBuilder();
                strClass.Append("Apollo.DNN_Localization.");
                strClass.Append("LocalizeTab");

                var myAssemblyInstance = Activator.CreateInstance(strAssemblyLink, strClass.ToString());

                var strLocTabInfo = myAssemblyInstance.Unwrap();
                // Alias (parameter) class to pass in
                if (strLocTabInfo != null)
                {
                    var objType = strLocTabInfo.GetType();
                    var objTabArgument = objType.InvokeMember(null,
                        BindingFlags.CreateInstance | BindingFlags.Instance |
                        BindingFlags.Public, null, new Type[] { typeof(TabInfo) }, null);

                    if (objTabArgument != null)
                    {
                        // The result is cast to TabInfo, so a call that returns another type also
                        // ends in the catch and the tab passed in is returned.
                        localizeTab = (TabInfo)objType.InvokeMember("getLocalizedTab", BindingFlags.InvokeMethod, null, objTabArgument, new object[] { tabInfo });
                    }
                }
            }
            catch (Exception)
            {
            }
            return localizeTab;
        }

		/// <summary>
		/// Gets the localized tab Elao.
		/// </summary>
		/// <param name="tab">The tab info.</param>
        private TabInfo getLocalizedTabEalo(TabInfo tab, string pLocale)
		{
			// The controller is asked for the "Tab" qualifier, the tab id and pLocale; the
			// localized name is used only when StringTextIsNull is false and StringText is
			// non-empty, and otherwise the tab passed in comes back.
			TabInfo localizeTab = tab;

			try
			{
				var strAssemblyLink = "effority.ealo";
				var strClass = new StringBuilder();
				strClass.Append("effority.Ealo.Controller");

				var myAssemblyInstance = Activator.CreateInstance(strAssemblyLink, strClass.ToString());
				var controller = myAssemblyInstance.Unwrap();
				if (controller != null)
				{
				    var type = controller.GetType();
				    var objArgument = type.InvokeMember(null,
				                                        BindingFlags.CreateInstance | BindingFlags.Instance |
				                                        BindingFlags.Public, null,
				                                        new Type[] {typeof (String), typeof (String), typeof (String), typeof (Boolean)}, null);


				    var lst = type.InvokeMember("GetStringByQualifierAndStringName",
				                                BindingFlags.InvokeMethod, null, objArgument,
				                                new object[] {"Tab", tab.TabID.ToString(), pLocale, true});

				    if (lst != null)
				    {
				        var info = lst.GetType().GetProperty("StringTextIsNull");
				        if (info != null)
				        {
				            if (!(bool) info.GetValue(lst, null))
				            {
				                var prop = lst.GetType().GetProperty("StringText");
				                if (prop != null)
				                {
				                    if (!string.IsNullOrEmpty((string) prop.GetValue(lst, null)))
				                    {
				                        // The name is written onto a copy of the passed TabInfo, so
				                        // the shared instance keeps its original name.
				                        localizeTab = tab.Clone();
				                        localizeTab.TabName = (string) prop.GetValue(lst, null);
				                    }
				                    // When the text is empty, localizeTab is still the tab passed
				                    // in, so this returns it unchanged.
				                    return localizeTab;
				                }
				            }
				        }
				    }
				}
				// Reached when the controller, the lookup result, its StringTextIsNull or
				// StringText property is missing, or when the text is marked null.
				return tab;
			}
			catch
			{
				return tab;
			}
		}

		/// <summary>
		/// Generates the XML doc.
		/// </summary>
		private XmlDocument generateXMLDoc()
		{
            // Builds a template document with fixed defaults: Tree layout, picture_loc 0, one
            // table cell and an empty rootPerCell. After them come the session's picture entries.
            var doc = new XmlDocument();
            var xRoot = XmlUtils.CreateElement(doc, "template", null);
            doc.AppendChild(xRoot);
            xRoot.AppendChild(XmlUtils.CreateElement(doc, "layout", "Tree"));
            xRoot.AppendChild(XmlUtils.CreateElement(doc, "picture_loc", "0"));

            xRoot.AppendChild(XmlUtils.CreateElement(doc, "tableCell", "1"));
            xRoot.AppendChild(XmlUtils.CreateElement(doc, "rootPerCell", ""));

            IDictionaryEnumerator myEnumerator;
            if (Session["SiteMapPicsTab"] != null)
            {
                // Each "SiteMapPicsTab" key becomes a child element of that name under template,
                // with the value as its text; Hashtable enumeration order is not fixed, so element
                // order can vary.
                myEnumerator = ((Hashtable) Session["SiteMapPicsTab"]).GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    xRoot.AppendChild(XmlUtils.CreateElement(doc, myEnumerator.Key.ToString(), myEnumerator.Value.ToString()));
                }
            }
			var xLP = XmlUtils.CreateElement(doc, "levelpicture", null);
			xRoot.AppendChild(xLP);
			if (Session["SiteMapPicsLevel"] != null)
            {
                // Each "SiteMapPicsLevel" entry becomes a level element under levelpicture, with
                // the value as its text and the key as its nr attribute.
                myEnumerator = ((Hashtable) Session["SiteMapPicsLevel"]).GetEnumerator();
                while (myEnumerator.MoveNext())
                {
                    var xL = XmlUtils.CreateElement(doc, "level", myEnumerator.Value.ToString());
                    xLP.AppendChild(xL);
					xL.Attributes.Append(XmlUtils.CreateAttribute(doc, "nr", myEnumerator.Key.ToString()));
                }
            }
            return doc;
		}

		/// <summary>
		/// Loads the template.
		/// </summary>
		private void loadTemplate()
		{
			// With no "template" setting nothing is loaded and no server templates or table rows
			// are added.
			if (Settings["template"] == null || Settings["template"].ToString().Equals(""))
			{
                return;
            }
			_myTemplate = new XmlDocument();
				
			try
			{
				// The setting is a file name resolved under the control's templates folder; a
				// missing or malformed file shows the localized error and returns before any
				// template or table is set up.
				var filePath = Server.MapPath(ResolveUrl("templates\\" + Settings["template"]));
				_myTemplate.Load(filePath);
			}
			catch
			{
                var szMessage = Localization.GetString("ErrorOnLoadTemplate", LocalResourceFile);
                Skin.AddModuleMessage(this, szMessage, ModuleMessage.ModuleMessageType.RedError);
                return;
            }
            _myTH.ID = "TitleTemplate";
            _myTN.ID = "NodeTemplate";

			var node = _myTemplate.SelectSingleNode("template");
			
            // Both template objects read the same template node, the images and home directory
            // URLs, the _childTabs mode and the active page level; _childTabs is already set
            // because getSettings reads it before calling loadTemplate.
            var xT = new HeaderTemplate(node, ResolveUrl("images"), ResolveUrl(PortalSettings.HomeDirectory),
                                        _childTabs, PortalSettings.ActiveTab.Level)
            {
                _portalId = PortalId,
                _server = Server,
				_mySiteMap = _ctlSiteMap
            };
			xT.SetMainTable();
			_myTH.Template = xT;

            var tN = new NodeTemplate(node, ResolveUrl("images"), ResolveUrl(PortalSettings.HomeDirectory), _childTabs,
                                      PortalSettings.ActiveTab.Level)
            {
                _tabDisabled =
                    "javascript:alert('" + Localization.GetString("TabDisabled.Text", LocalResourceFile) + "')",
                _childTabs = _childTabs,
				_activeTabLevel = PortalSettings.ActiveTab.Level
            };
			_myTN.Template = tN;
                
			_ctlSiteMap.ServerTemplates.Add(_myTH);
			_ctlSiteMap.ServerTemplates.Add(_myTN);

			// The layout name comes from the template's layout element, defaulting to "Tree"; a
			// name that is not a SiteMapLayoutType member makes Enum.Parse throw, which ends in
			// page_Load's module load exception handling.
			_ctlSiteMap.SiteMapLayout = (SiteMapLayoutType) Enum.Parse(typeof (SiteMapLayoutType), XmlUtils.GetNodeValue(node, "layout", "Tree"));

			// A non-empty tableCell creates one row with that many top-aligned cells, each showing
			// rootPerCell root nodes (-1 when absent); tableCell "3" with rootPerCell 2 gives
			// three cells of two roots each. A non-numeric tableCell makes int.Parse throw.
			var tableCell = XmlUtils.GetNodeValue(node, "tableCell", "");
			var rootPerCell = XmlUtils.GetNodeValueInt(node,"rootPerCell",-1);
		    SiteMapTable pT;
		    if (tableCell != "")
			{
				pT = new SiteMapTable();
                var pTR = new SiteMapTableRow();
				pT.Rows.Add(pTR);
                for (var i = 0; i < int.Parse(tableCell); i++)
                {
                    var p = new SiteMapTableCell {RootNodes = rootPerCell, VerticalAlign = VerticalAlign.Top};
                    pTR.Cells.Add(p);
                }
                _ctlSiteMap.Table.Controls.Add(pTR);
			}
		}

		/// <summary>
		/// Sessions the remove.
		/// </summary>
		private void sessionRemove()
		{
			// Session state can be off for the request, in which case HttpContext.Current.Session
			// is null and nothing is removed.
			if (HttpContext.Current.Session == null)
			{
                return;
            }
			HttpContext.Current.Session.Remove("ZalneLix_LevelIconsT");
			HttpContext.Current.Session.Remove("ZalneLix_TableIconsT");
			HttpContext.Current.Session.Remove("ZalneLix_LevelIcons");
		}

		/// <summary>
		/// Gets the icon for given template level
		/// </summary>
		/// <param name="pLevel">The p level.</param>
		private string getIcon(int pLevel)
        {
            // An icon is returned only when "parentIconOn" is "1" and a non-empty "level_N"
            // setting exists for this level. With "IconSource" "0" the result is the resolved URL
            // under the control's images folder, e.g. level_2 "dot.gif" gives the resolved
            // "images/dot.gif"; otherwise Utils.GetFileName resolves the setting for the current
            // portal.
            var localFile = false;

			if (Settings["IconSource"] != null && Settings["IconSource"].ToString().Equals("0"))
			{
                localFile = true;
            }
            var parentIconOn = false;
            if (Settings["parentIconOn"] != null )
            {
                parentIconOn = (Settings["parentIconOn"].ToString() == "1" );
            }

			if (parentIconOn )
			{
				if (Settings["level_" + pLevel] != null && !Settings["level_" + pLevel].ToString().Equals(""))
				{
					return (localFile ? ResolveUrl("images/" + Settings["level_" + pLevel]) : Utils.Utils.GetFileName(Settings["level_" + pLevel].ToString(), PortalId));
				}
			}
			return "";
		}

		/// <summary>
		/// Gets the settings for current tab module
		/// </summary>
		private void getSettings()
		{
			// Default line image folder; the typed branches below replace it with "images/lines",
			// while types "-100" and "-5" keep this value.
			_ctlSiteMap.TreeLineImagesFolderUrl = ResolveUrl("images");

			if (Settings["multiportal"] != null && Settings["multiportal"].ToString() != "")
			{
				_multiPortal = Settings["multiportal"].ToString();
			}
			else
			{
				_multiPortal = "0";
			}
			// A non-numeric "_childTabs" setting makes int.Parse throw; a missing or empty one
			// means 0, every top-level tab.
			if (Settings["_childTabs"] != null && Settings["_childTabs"].ToString() != "")
			{
				_childTabs = int.Parse(Settings["_childTabs"].ToString());
			}
			else
			{
				_childTabs = 0;
			}

			// ShowAlsoCurrentTab is read only in child-only mode; Convert.ToBoolean accepts only
			// "True" or "False" in any letter case and throws on other text.
			if (_childTabs == 1 && Settings["ShowAlsoCurrentTab"] !=null && Settings["ShowAlsoCurrentTab"].ToString() != "")
            {
                _showAlsoCurrentTab = Convert.ToBoolean(Settings["ShowAlsoCurrentTab"].ToString());
            }

			// Both are reset on each call so that a rebind starts from the defaults; hierarchy
			// mode turns on only for the exact text "True".
			_hierarchyStartLevel = 0;
			_hierarchyOnOff = false;
            if (Settings["C_HIERARCHY_ON_OFF"] != null)
            {
                _hierarchyOnOff = (Settings["C_HIERARCHY_ON_OFF"].ToString() == "True");
            }
			
			if (Settings["HierarchyStartLevel"] != null && Settings["HierarchyStartLevel"].ToString() != "")
            {
                _hierarchyStartLevel = Convert.ToInt32(Settings["HierarchyStartLevel"]);
            }
			// Defaults used when the settings are absent: every language, and no fixed root
			// language tab.
			_localizationExt = "All";
			_localizationExtTootTabId = "-1";
			if (Settings["LocalizationExtension"] !=null)
            {
				_localizationExt = Settings["LocalizationExtension"].ToString();
            }
			if (Settings["LocalizationExtRootTabId"] != null)
			{
				_localizationExtTootTabId = Settings["LocalizationExtRootTabId"].ToString();
			}


			// Type "-100" is template mode: it creates both templates, loads them and returns,
			// which skips the line, icon and CSS handling at the end of this method.
			if (Settings["type"] != null && Settings["type"].ToString() != "")
			{
				if (Settings["type"].ToString().Equals("-100"))
				{
					_myTH = new NavigationCustomTemplate();
					_myTN = new NavigationCustomTemplate();
					loadTemplate();
					_isTemplate = true;
					return;
				}
				else
				{
                    //main
					_ctlSiteMap.TreeShowLines = true;
					_ctlSiteMap.ImagesBaseUrl = ResolveUrl("images");
					_ctlSiteMap.TreeLineImagesFolderUrl = ResolveUrl("images/lines");
					_ctlSiteMap.ParentNodeImageUrl = "folder.gif";
					_ctlSiteMap.LeafNodeImageUrl = "file.gif";
					_ctlSiteMap.DefaultImageWidth = 16;
					_ctlSiteMap.DefaultImageHeight = 16;
					_ctlSiteMap.TreeLineImageWidth = 19;
					_ctlSiteMap.TreeLineImageHeight = 20;
					_ctlSiteMap.CssClass = "SiteMap";
					_ctlSiteMap.RootNodeCssClass = "RootNode";
					_ctlSiteMap.ParentNodeCssClass = "ParentNode";
					_ctlSiteMap.LeafNodeCssClass = "LeafNode";
					_ctlSiteMap.DirectoryFooterString = "<br /><img src=\"" + ResolveUrl("images") + "/separator_line.gif\" alt=\"\" width=\"360\" height=\"8\" /><br /><br /><br />";

					var strT1 = Settings["type"].ToString();
                    if (strT1.Equals("-2"))
                    {
                        //double list
                        _ctlSiteMap.SiteMapLayout = SiteMapLayoutType.Tree;

                        // "-2" builds one row with a tree cell that holds one root node at width
                        // 160 and a directory-layout cell for the remaining roots.
                        var tableRow = new SiteMapTableRow();

                        var leftHeader = new SiteMapTableCell
                            {SiteMapLayout = SiteMapLayoutType.Tree, RootNodes = 1, Width = 160, CssClass = "SiteMapTableCell"};

                        tableRow.Cells.Add(leftHeader);

                        var rightHeader = new SiteMapTableCell {SiteMapLayout = SiteMapLayoutType.Directory};
                        rightHeader.Style.Add("valign", "top");

                        tableRow.Cells.Add(rightHeader);

                        _ctlSiteMap.Table.Controls.Add(tableRow);

                        //main
                        _ctlSiteMap.TreeShowLines = true;
                        _ctlSiteMap.ImagesBaseUrl = ResolveUrl("images");
                        _ctlSiteMap.TreeLineImagesFolderUrl = ResolveUrl("images/lines");
                        _ctlSiteMap.ParentNodeImageUrl = "folder.gif";
                        _ctlSiteMap.LeafNodeImageUrl = "file.gif";
                        _ctlSiteMap.DefaultImageWidth = 16;
                        _ctlSiteMap.DefaultImageHeight = 16;
                        _ctlSiteMap.TreeLineImageWidth = 19;
                        _ctlSiteMap.TreeLineImageHeight = 20;
                        _ctlSiteMap.CssClass = "SiteMap";
                        _ctlSiteMap.RootNodeCssClass = "RootNode";
                        _ctlSiteMap.ParentNodeCssClass = "ParentNode";
                        _ctlSiteMap.LeafNodeCssClass = "LeafNode";
                        _ctlSiteMap.DirectoryFooterString = "<br /><img src=\"" + ResolveUrl("images") + "/separator_line.gif\" alt=\"\" width=\"360\" height=\"8\" /><br /><br /><br />";
                        // Returning here skips the showLines, icon and setCss handling at the end;
                        // the "-3", "-4" and "-5" branches return the same way.
                        return;
					}
                    else if (strT1.Equals("-3"))
                    {
                        //4pack
                        _ctlSiteMap.SiteMapLayout = SiteMapLayoutType.Tree;

                        _ctlSiteMap.ImagesBaseUrl = ResolveUrl("images");
                        _ctlSiteMap.LeafNodeImageUrl = "bullet.gif";
                        _ctlSiteMap.NodeIndent = 1;
                        _ctlSiteMap.CssClass = "SiteMap";
                        _ctlSiteMap.RootNodeCssClass = "RootNode";
                        // "-3" builds a header row of four cells with one root each and a content
                        // row of four cells holding 2, 3, 4 and 4 root nodes, each cell with its
                        // own CSS class.
                        var tableRow1 = new SiteMapTableRow();

                        for (var i = 0; i < 4; i++)
                        {
                            var pHeader = new SiteMapTableCell {RootNodes = 1};

                            var cssClass = "";
                            switch (i)
                            {
                                case 0:
                                    cssClass = "HeaderSearch";
                                    break;
                                case 1:
                                    cssClass = "HeaderCompany";
                                    break;
                                case 2:
                                    cssClass = "HeaderMore";
                                    break;
                                case 3:
                                    cssClass = "HeaderSiteOwners";
                                    break;
                            }
                            pHeader.CssClass = cssClass;
                            tableRow1.Cells.Add(pHeader);
                        }

                        var tableRow2 = new SiteMapTableRow();

                        for (var i = 0; i < 4; i++)
                        {
                            var pContent = new SiteMapTableCell();

                            var cssClass = "";
                            // The default of 2 is replaced in every case of the switch, since i
                            // runs from 0 to 3.
                            var rootNodes = 2; //default

                            switch (i)
                            {
                                case 0:
                                    cssClass = "ContentSearch";
                                    rootNodes = 2;
                                    break;
                                case 1:
                                    cssClass = "ContentCompany";
                                    rootNodes = 3;
                                    break;
                                case 2:
                                    cssClass = "ContentMore";
                                    rootNodes = 4;
                                    break;
                                case 3:
                                    cssClass = "ContentSiteOwners";
                                    rootNodes = 4;
                                    break;
                            }

                            pContent.RootNodes = rootNodes;

                            pContent.CssClass = cssClass;
                            tableRow2.Cells.Add(pContent);
                        }

                        //header
                        _ctlSiteMap.Table.Controls.Add(tableRow1);
                        _ctlSiteMap.Table.Controls.Add(tableRow2);
                        return;
                    }
                    else if (strT1.Equals("-4"))
                    {
                        //4multi
                        _ctlSiteMap.SiteMapLayout = SiteMapLayoutType.Tree;

                        _ctlSiteMap.TreeShowLines = true;
                        _ctlSiteMap.TreeLineImagesFolderUrl = ResolveUrl("images/lines/");
                        _ctlSiteMap.TreeLineImageWidth = 19;
                        _ctlSiteMap.TreeLineImageHeight = 20;
                    
                        _ctlSiteMap.RootNodeCssClass = "RootNode";
                        _ctlSiteMap.ParentNodeCssClass = "ParentNode";
                        _ctlSiteMap.LeafNodeCssClass = "LeafNode";

                        //header
                        var tableRow = new SiteMapTableRow();

                        // "-4" builds one row of three top-aligned cells: one root node, then
                        // three root nodes, then a cell with default settings.
                        var pHeader = new SiteMapTableCell {RootNodes = 1};

                        pHeader.Style.Add("valign", "top");
                        tableRow.Cells.Add(pHeader);

                        var pContent = new SiteMapTableCell {RootNodes = 3};
                        pContent.Style.Add("valign", "top");
                        tableRow.Cells.Add(pContent);

                        var pFooter = new SiteMapTableCell();

                        pFooter.Style.Add("valign", "top");
                        tableRow.Cells.Add(pFooter);

                        _ctlSiteMap.Table.Controls.Add(tableRow);
                        return;
                    }
                    else if (strT1.Equals("-5"))
                    {
                        //jump menu
                        var cssFileName = "default_unorder.css";

                        // For the jump menu the sitemap control is hidden, and the literal gets a
                        // stylesheet link under the control's templates folder
                        // ("default_unorder.css" unless the unordered-list template names another)
                        // plus a script tag when the template names a script file.
                        // bindDataForUnorderedList writes the list markup later.
                        var jQueryJavascriptFileName = "";

                        if (Settings["TemplateUnorderedList"] != null)
                        {
                            var ulTemplate = new UnorderedListTemplate();
                            ulTemplate = (UnorderedListTemplate)UnorderedListTemplate.Deserialize(Server.MapPath(ResolveUrl("templates") + "/" + Settings["TemplateUnorderedList"]), ulTemplate);
                            cssFileName = ulTemplate.CssClassFileName;
                            jQueryJavascriptFileName = ulTemplate.JavascriptFileName;
                        }

                        _ctlSiteMap.Visible = false;

                        _litStyle.Text = "<LINK runat=\"server\" href=\"" + ControlPath + @"templates/" + cssFileName + "\" type=\"text/css\" rel=\"stylesheet\"></LINK>";
                        if (!string.IsNullOrEmpty(jQueryJavascriptFileName))
                        {
                            _litStyle.Text += "\r\n<script src=\"" + ControlPath + @"templates/" + jQueryJavascriptFileName + "\" type=\"text/javascript\"></script>";
                        }
                        return;
					}
                    else
                    {
                        // Any other type is parsed as a SiteMapLayoutType after the templates and
                        // table rows are cleared; Enum.Parse also accepts numeric strings, so "-6"
                        // becomes a layout value without throwing, while a name that is not a
                        // member throws.
                        _ctlSiteMap.ServerTemplates.Clear();
                        _ctlSiteMap.Table.Rows.Clear();
                        _ctlSiteMap.SiteMapLayout = (SiteMapLayoutType) Enum.Parse(typeof (SiteMapLayoutType), Settings["type"].ToString());

                    }
				}
			}
			else
			{
				// A missing or empty type falls back to the tree layout.
				_ctlSiteMap.SiteMapLayout = SiteMapLayoutType.Tree; //"Tree";
			}
			// showLines "1" turns tree lines on, any other non-empty value turns them off, and a
			// missing value leaves them on.
			if (Settings["showLines"] != null && Settings["showLines"].ToString() != "")
            {
                _ctlSiteMap.TreeShowLines = (Settings["showLines"].ToString() == "1");
            }
			else
            {
                _ctlSiteMap.TreeShowLines = true;
            }
			// With parent icons on, a configured parentIcon changes the image base URL (portal
			// home directory when IconSource is "1", empty otherwise); without one, the parent
			// node image is cleared.
			if (Settings["parentIconOn"] != null && Settings["parentIconOn"].ToString() == "1")
			{
				if (Settings["IconSource"] != null && Settings["IconSource"].ToString().Equals("1"))
				{
					if (Settings["parentIcon"] != null && Settings["parentIcon"].ToString() != "")
					{
						_ctlSiteMap.ImagesBaseUrl = PortalSettings.HomeDirectory;
					}
					else
					{
						_ctlSiteMap.ParentNodeImageUrl = "";
					}
				}
				else
				{
					if (Settings["parentIcon"] != null && Settings["parentIcon"].ToString() != "")
					{
						_ctlSiteMap.ImagesBaseUrl = "";
					}
					else
					{
						_ctlSiteMap.ParentNodeImageUrl = "";
					}
				}
			}
			setCss();
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event the ddlPortals control.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void ddlPortals_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_portalDataBound)
			{
				return;
			}
			_portalDataBound = true;
			// int.TryParse sets portalId to 0 when parsing fails, so an empty selection binds
			// portal 0, not -1.
			var portalId = -1;
			int.TryParse(_ddlPortals.SelectedValue, out portalId);
			setDataByPortal(portalId);
		}
		
		/// <summary>
		/// Gets the path of css file for template
		/// </summary>
		public string GetCssPath()
		{
			// Only template mode with a template setting looks for a stylesheet tied to that
			// template: "blue.xml" gives "templates/blue_stylesheet.css" if that file exists, and
			// every other case gets "templates/default.css".
			if (Settings["type"] !=null  && Settings["type"].ToString().Equals("-100") &&  Settings["template"] != null)
			{
				var fileName =  Settings["template"].ToString();
				var filePath =  ResolveUrl("templates") + "/" + Path.GetFileNameWithoutExtension(fileName) + "_stylesheet.css";

				if (File.Exists(Server.MapPath(filePath)))
				{
					return filePath;
				}

				return  ResolveUrl("templates") + "/default.css";
			}
			
			return  ResolveUrl("templates") + "/default.css";
		}

		#endregion

		private string getLanguageCode(TabInfo tab)
		{
			// The first path segment is read as a language code: "//De//Home" gives "de" and
			// "//EnUS//Home" gives "en-us"; any other segment length, or an empty path, gives
			// null.
			var pathArr = tab.TabPath.Split(new [] { @"//" }, StringSplitOptions.RemoveEmptyEntries);
			if (pathArr.Length == 0)
			{
                return null;
            }
			if (pathArr[0].Length == 2)
            {
                return pathArr[0].ToLowerInvariant();
            }
			if (pathArr[0].Length == 4)
			{
				return pathArr[0].Substring(0, 2).ToLowerInvariant() + "-" + pathArr[0].Substring(2, 2).ToLowerInvariant();
			}
			return null;
		}

		/// <summary>
		/// Culture parts are assigned by position among the non-empty pieces of a '-' split. The
		/// format is lowercased at each replacement, so "xx-zz" with "en-US" gives "en-zz" and then
		/// "en-US"; the binders pass "xx", which yields just the language, e.g. "de-DE" gives "de".
		/// An empty culture gives an empty string.
		/// </summary>
		private string returnLangParam(string langFormat, string culture)
		{
			if (string.IsNullOrEmpty(culture))
			{
                return string.Empty;
			}
			var lng = "";
			var cou = "";
			var con = "";
			var strArr = culture.Split('-');
			var i = 0;
			foreach (var s in strArr)
			{
				if (!string.IsNullOrEmpty(s))
				{
					switch (i)
					{
						case 0:
							lng = s;
							break;
						case 1:
							cou = s;
							break;
						case 2:
							con = s;
							break;
					}
                    i++;
                }
			}
			if (langFormat.ToLower().Contains("xx"))
			{
				langFormat = langFormat.ToLower().Replace("xx", lng);
			}
			if (langFormat.ToLower().Contains("zz"))
			{
				langFormat = langFormat.ToLower().Replace("zz", cou);
			}
			if (langFormat.ToLower().Contains("yyyy"))
			{
				// When there is no third part, the "-yyyy" placeholder is removed together with
				// its hyphen.
				langFormat = langFormat.ToLower().Replace(string.IsNullOrEmpty(con) ? @"-yyyy" : "yyyy", con);
			}
			return langFormat;
		}

		private bool isRootLanguageTab(TabInfo tab)
		{
			// A configured root id is compared as a string with TabID; without one, a level 0 tab
			// named like "de" or "en-US" counts as a language root.
			if (_localizationExtTootTabId != "-1")
				return tab.TabID.ToString() == _localizationExtTootTabId;

			return tab.Level == 0 && (tab.TabName.Length == 2 || (tab.TabName.Length == 5 && tab.TabName[2] == '-'));
		}

		/// <summary>
		/// Binds the data for the JS tree.
		/// </summary>
		/// <param name="portalId">The portal id.</param>
		private void bindDataForJSTree(int portalId)
		{
			// Root selection follows bindDataForUnorderedList, but each chosen tab adds node
			// entries to _litJSTreeData in place of list markup, with no header or footer around
			// them.
			_myTC = new TabController();

			_litJSTreeData.Text = "";

			var pTC = new TabController();
			var curTabInfo = pTC.GetTab(TabId, portalId, false);

			if (_hierarchyOnOff)
			{
				while ((curTabInfo.Level - _hierarchyStartLevel) > 1)
				{
					var pInt = curTabInfo.ParentId;
					curTabInfo = pTC.GetTab(pInt, portalId, false);
				}
			}
			var strCurrentLanguage = "";
			if (_localizationExt == "CurrentLang" && HttpContext.Current.Items["language"] != null)
			{
				strCurrentLanguage = returnLangParam("xx", HttpContext.Current.Items["language"].ToString()).ToLower();
			}

			if (_localizationExt == "CurrentLang" && strCurrentLanguage == "")
			{
				strCurrentLanguage = returnLangParam("xx", PortalSettings.CultureCode).ToLower();
			}
			var outerStringBuilder = new StringBuilder();
			var isFirstRootLanguageTabFound = false;


			foreach (var pTabEx in pTC.GetTabsByPortal(portalId))
			{
				var currentTab = pTabEx.Value;
				if (PortalSettings.ContentLocalizationEnabled && !string.IsNullOrEmpty(currentTab.CultureCode) && currentTab.CultureCode != PortalSettings.CultureCode)
				{
					continue;
				}

				if (_localizationExt == "CurrentLang" && strCurrentLanguage != "")
				{
					var currentLanguageCode = getLanguageCode(currentTab);

					if (string.IsNullOrEmpty(currentLanguageCode) && isFirstRootLanguageTabFound && curTabInfo.TabID != currentTab.ParentId || !string.IsNullOrEmpty(currentLanguageCode) && strCurrentLanguage != currentLanguageCode.ToLower())
					{
						continue;
					}

					if (isRootLanguageTab(currentTab))
					{
						curTabInfo = currentTab;
						isFirstRootLanguageTabFound = true;
						continue;  // jump this tab, it has to be last
					}

					if (currentTab.ParentId == Null.NullInteger && isFirstRootLanguageTabFound)
					{
						continue;  // don't add second root language tab
					}
					if (currentTab.ParentId == Null.NullInteger && !isFirstRootLanguageTabFound)
					{
						curTabInfo = currentTab;
						isFirstRootLanguageTabFound = true;
						continue; // jump this tab, it has to be last
					}
				}

				if (currentTab.IsDeleted) continue; //skip section
				if (currentTab.IsVisible || (!currentTab.IsVisible && _showHiddenTabs && !showExcludedHiddenTab(currentTab.TabID)))
				{
					if (!_hierarchyOnOff)
					{
						if (_childTabs == 1 && currentTab.PortalID == PortalId)
						{
							//Only child tabs
							if (_showAlsoCurrentTab && currentTab.TabID == TabId)
							{
								outerStringBuilder.Append(recurseTabsJStree(currentTab));
							}
							if (!_showAlsoCurrentTab && currentTab.ParentId == TabId)
							{
								outerStringBuilder.Append(recurseTabsJStree(currentTab));
							}
						}
						else if (_childTabs == 2 && currentTab.PortalID == PortalId)
						{
							//Only siblings
							if (currentTab.ParentId == curTabInfo.ParentId)
							{
								outerStringBuilder.Append(recurseTabsJStree(currentTab));
							}
						}
						else if ((currentTab.Level == 0))
						{
							outerStringBuilder.Append(recurseTabsJStree(currentTab));
						}
						else if ((currentTab.Level == 1 & _localizationExt == "CurrentLang"))
						{
							outerStringBuilder.Append(recurseTabsJStree(currentTab));
						}
					}
					else
					{
						//Custom Hierarchy Show
						if (currentTab.Level == _hierarchyStartLevel)
						{
							if (currentTab.Level == curTabInfo.Level)
							{
								if ((currentTab.TabID == curTabInfo.TabID || (currentTab.ParentId == curTabInfo.ParentId && curTabInfo.ParentId != -1)) && (currentTab.TabID != curTabInfo.TabID || curTabInfo.Level >= _hierarchyStartLevel))
								{
									outerStringBuilder.Append(recurseTabsJStree(currentTab));
								}
							}
							else if ((currentTab.TabID == curTabInfo.ParentId))
							{
								outerStringBuilder.Append(recurseTabsJStree(currentTab));
							}
						}
					}
				}
			}

			_litJSTreeData.Text = outerStringBuilder.ToString();
		}

		/// <summary>
		/// Emits one object per visible, permitted tab in its date window: id, parent ("#" when
		/// ParentId is 0 or less), text from the localized TabName, and the URL in a_attr.href.
		/// Each entry ends with a comma and a line break, and children follow their parent as flat
		/// entries linked only through the parent field.
		/// </summary>
		private string recurseTabsJStree(TabInfo pTab)
		{
			try
			{
				if (!(pTab.IsVisible || (!pTab.IsVisible && _showHiddenTabs) || (!pTab.IsVisible && !_showHiddenTabs && showExcludedHiddenTab(pTab.TabID))))
					return "";

				if (pTab.IsDeleted) return "";
				if (pTab.EndDate == DateTime.MinValue)
				{
					pTab.EndDate = DateTime.MaxValue;
				}
				var mSb = new StringBuilder();

				if ((pTab.StartDate < DateTime.Now && pTab.EndDate > DateTime.Now))
				{
					var pPC = new PortalController();
					var pPI = pPC.GetPortal(pTab.PortalID);
					var pPAIAC = DotNetNuke.Framework.ServiceLocator<IPortalAliasController, PortalAliasController>.Instance.GetPortalAliasesByPortalId(pTab.PortalID).ToList();
					var pPSA = new PortalSettings(pPI.HomeTabId, pPAIAC[0]);

					var mPTPC = TabPermissionController.GetTabPermissions(pTab.TabID, pTab.PortalID);
					if (Utils.Utils.IsInRoles(mPTPC.ToString("VIEW"), pPSA))
					{
						var pStr = Globals.ApplicationURL(pTab.TabID);
						var portalSettings = new PortalSettings(pTab.TabID, pTab.PortalID);
						var portalAliasController = new PortalAliasController();
						var a = portalAliasController.GetPortalAlias(portalSettings.DefaultPortalAlias, pTab.PortalID);
						// if alias not found for tabid and portalid then use the default portal alias
						if (a != null)
						{
							portalSettings = new PortalSettings(pTab.TabID, a);
						}
						// Here we decide on using the Portal Locale for TabCulture
						var locale = portalSettings.ContentLocalizationEnabled ? pTab.CultureCode : "";
						pStr = Globals.NavigateURL(pTab.TabID, pTab.IsSuperTab, portalSettings, string.Empty, locale);
						if (!pStr.Contains("http://"))
						{
							pStr = "http://" + pStr;
						}
						var curTab = GetLocalizedTab(pTab);

						// The parent field lets the tree widget nest the entries, so the subtree
						// is appended flat after the parent, with no wrapping element.
						mSb.Append(string.Format("{{ \"id\": \"{0}\", \"parent\": \"{1}\", \"text\": \"{2}\", a_attr: {{ \"href\": \"{3}\"}} }},\r\n", pTab.TabID, pTab.ParentId > 0 ? pTab.ParentId.ToString() : "#", curTab.TabName, pStr));
						var iSb = new StringBuilder();
						foreach (var pTabEx in _myTC.GetTabsByPortal(pTab.PortalID))
						{
							if (pTabEx.Value.ParentId == pTab.TabID)
							{
								if (showExcludedHiddenTab(pTabEx.Value.TabID)) continue;
								iSb.Append(recurseTabsJStree(pTabEx.Value));
							}
						}
						if (iSb.ToString() != "")
						{
							mSb.Append(iSb.ToString());
						}
					}
					
					// When the permission check fails, mSb is still empty, so the tab and its
					// subtree add nothing; outside the date window the method falls through to "".
					return mSb.ToString();
				}
			}
			catch (Exception exc)
			{
				Exceptions.LogException(exc);
			}

			return "";
		}
	}
}
