/*
 * Declares the abstract data-access contract for the URL provider's stored data: redirect rules,
 * domain redirects, plugins, no-index tabs, tabs to rebuild, license domains, CDN rules, sub-rules
 * and plug rules. The controllers in this namespace reach the concrete implementation through the
 * static Instance factory. Instance resolves a provider type by reflection and caches that type's
 * parameterless constructor in the DotNetNuke DataCache under a key built from the namespace. It
 * then invokes that constructor on every call. Read methods hand back IDataReader objects, so the
 * caller must close and dispose them once the rows are mapped.
 */
using System;
using System.Reflection;
using System.Data;
using System.Data.OleDb;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace ZalneLix.SEO.URLProvider.Data
{
	/// -----------------------------------------------------------------------------
	/// <summary>
	/// Summary description for DataProvider.
	/// </summary>
	/// -----------------------------------------------------------------------------
	public abstract class DataProvider
	{
        /// <summary>
        /// Section name given to ProviderConfiguration.GetProviderConfiguration when Instance reads
        /// the provider settings.
        /// </summary>
        private const string MDATAPROVIDERTYPE = "data";
        /// <summary>
        /// Prefix for the provider type name and for the DataCache key that holds the cached
        /// constructor.
        /// </summary>
        private const string MDATANAMESPACE = "ZalneLix.SEO.URLProvider.Data";
        /// <summary>
        /// Joined with the configured default provider name to form the assembly part of the first
        /// type string that Instance builds.
        /// </summary>
        private const string MDATAASSEMBLYNAME = "ZalneLix.SEO.URLProvider.Data";


		/// <summary>
		/// Protected, so only derived providers can be built; Instance can only reach a concrete
		/// type that has a public parameterless constructor.
		/// </summary>
		protected DataProvider()
		{
		}
		#region ZalneLix_SEOUP_RedirectRules
		/// <summary>
		/// Takes the rule's fields plus DeleteOldHttpStatus200 and two locale values.
		/// RedirectRulesController.Add passes the rule's Locale as pLocale and its own argument as
		/// pFormattedLocale, then returns the int result.
		/// </summary>
		public abstract int ZalneLix_SEOUP_RedirectRulesAdd(int PortalId, int TabId, int HttpStatus, bool Active, string Url, bool Auto, bool Manual, bool IsDeleted, bool Hidden, bool Disabled, bool DeleteOldHttpStatus200, string pLocale, string pFormattedLocale);
	    /// <summary>
	    /// Unlike Add, this takes RedirectId as the key and has no locale or DeleteOldHttpStatus200
	    /// parameters.
	    /// </summary>
	    public abstract void ZalneLix_SEOUP_RedirectRulesUpdate(int RedirectId, int PortalId, int TabId, int HttpStatus, bool Active, string Url, bool Auto, bool Manual, bool IsDeleted, bool Hidden, bool Disabled);
	    public abstract void ZalneLix_SEOUP_RedirectRulesDelete(int RedirectId);
	    public abstract IDataReader ZalneLix_SEOUP_RedirectRulesGet(int redirectId);
	    public abstract int ZalneLix_SEOUP_RedirectRulesCountAll();
	    public abstract IDataReader ZalneLix_SEOUP_RedirectRulesGetAll();
	    public abstract void ZalneLix_SEOUP_RedirectRulesDeleteAll();
	    /// <summary>
	    /// Returns any number of rows for the tab, which the controller maps to a list.
	    /// </summary>
	    public abstract IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByTabId(int tabId);
	    /// <summary>
	    /// The controller reads this result with FillObject as a single rule rather than as a list.
	    /// </summary>
	    public abstract IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByTabId_Status200(int tabId);
        /// <summary>
        /// The only caller shown always passes false for rulesWithCapitals; notAllowedPortals
        /// arrives as a single string.
        /// </summary>
        public abstract void ZalneLix_SEOUP_GenerateRedirectRules(int portalId, bool rulesWithCapitals, string notAllowedPortals);
        /// <summary>
        /// Lookup combines the URL with locale and current alias values; the controller maps every
        /// returned row.
        /// </summary>
        public abstract IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByUrl(string Url, string pLocale, string pCurrAlias);
        public abstract IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByUrlRegex(string Url);
        public abstract IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByTabIdAlias(int tabId);
        /// <summary>
        /// RedirectRulesController.NeedRebuild returns this boolean result unchanged.
        /// </summary>
        public abstract bool ZalneLix_SEOUP_Update_RebuildCache();
	    public abstract void ZalneLix_SEOUP_RedirectRulesDeleteAutomatic();
        public abstract void ZalneLix_SEOUP_RedirectRules_SetActive(int tabId, bool active);
        public abstract IDataReader ZalneLix_SEOUP_RedirectRulesGetAll_ByStatus200();
		#endregion
		#region ZalneLix_SEOUP_Domains
		/// <summary>
		/// Domain redirect members key on a portal id and a DNN portal alias id and carry an HTTP
		/// status per domain alias.
		/// </summary>
		public abstract IDataReader ZalneLix_SEOUP_DomainRedirectGetAll(int portalID);
        public abstract IDataReader ZalneLix_SEOUP_DomainRedirectGetByDNNPortalAliasID(int dNNPortalAliasId);
		public abstract int ZalneLix_SEOUP_DomainRedirectAdd(string domainAlias, int portalId, int dNnPortalAliasId, int httpStatus);
        public abstract void ZalneLix_SEOUP_DomainRedirectUpdate(int domainId, int portalId, int dNNPortalAliasId, string domainAlias, int httpStatus);
		public abstract void ZalneLix_SEOUP_DomainRedirectDelete(int domainID);
		public abstract void ZalneLix_SEOUP_DomainRedirectSet301(int domainID, int portalID);
		#endregion
		
        /// <summary>
        /// Returns a file path as a string built from tab, module, file and portal values.
        /// </summary>
        public abstract string ZalneLix_SEOUP_LinkClickMediaGetFilePath(int TabId, int Mid, string File, int PortalId);

        public abstract IDbConnection GetConnection();

        /// <summary>
        /// Takes XML text and returns a DataTable; the counts come back through the ref parameters
        /// total and excluded.
        /// </summary>
        public abstract DataTable ZalneLix_SEOUP_TabRewrite_Import(string xmlLists, ref int total, ref int excluded);

        /// <summary>
        /// Same shape as the tab import, with an added page extension argument.
        /// </summary>
        public abstract DataTable ZalneLix_SEOUP_Rewrite_Import(string xmlLists, ref int total, ref int excluded, string pageExtension);
        /// <summary>
        /// The plugin members are used by PluginController, which maps the readers to PluginInfo.
        /// </summary>
        public abstract IDataReader ZalneLix_SEOUP_PluginsGetAll();
        public abstract void ZalneLix_SEOUP_PluginsDisable(int PluginId);
        public abstract IDataReader ZalneLix_SEOUP_PluginsGet(int PluginId);
        public abstract void ZalneLix_SEOUP_PluginsEnable(int PluginId);
        public abstract bool ZalneLix_SEOUP_Check_TabsTG();

        public abstract void ZalneLix_SEOUP_DisableEnable_TabsTG();

        public abstract void ZalneLix_SEOUP_RedirectRules_SetIsRegex(int redirectId, bool isRegex);

        public abstract IDataReader ZalneLix_SEOUP_RedirectRules_GetSubTabs(int RootTabId);

        public abstract void ZalneLix_SEOUP_RedirectRulesDelete_ByPortal(int portalId, bool deleteAll);

        public abstract IDataReader Apollo_GetLocalizedTabNames();
        public abstract IDataReader Ealo_GetLocalizedTabNames();

        public abstract IDataReader ZalneLix_SEOUP_RedirectRules_GetManuals(int portalId);

        /// <summary>
        /// Reports counts through total and excluded like the other imports but returns no table.
        /// </summary>
        public abstract void ZalneLix_SEOUP_ManualRules_Import(string xmlLists, ref int total, ref int excluded);

        #region ZalneLix_SEOUP_TabsNoIndex
        /// <summary>
        /// No-index entries are keyed by TabID and carry a portal id and an IsNoindex flag.
        /// </summary>
        public abstract void ZalneLix_SEOUP_TabsNoIndexAdd(int TabID, int PortalId, bool IsNoindex);
        public abstract void ZalneLix_SEOUP_TabsNoIndexUpdate(int TabID, int PortalId, bool IsNoindex);
        public abstract void ZalneLix_SEOUP_TabsNoIndexDelete(int TabID);
        public abstract IDataReader ZalneLix_SEOUP_TabsNoIndexGet(int TabID);
        public abstract int ZalneLix_SEOUP_TabsNoIndexCountAll();
        public abstract IDataReader ZalneLix_SEOUP_TabsNoIndexGetAll();
        public abstract void ZalneLix_SEOUP_TabsNoIndexDeleteAll();
        public abstract IDataReader ZalneLix_SEOUP_TabsNoIndexGetByPortalId(int portalId);
        #endregion
        #region ZalneLix_SEOUP_TabsToRebuild
        /// <summary>
        /// Tabs to rebuild are identified by tab id alone.
        /// </summary>
        public abstract void ZalneLix_SEOUP_TabsToRebuildAdd(int TabId);
        public abstract void ZalneLix_SEOUP_TabsToRebuildDelete(int TabId);
        public abstract IDataReader ZalneLix_SEOUP_TabsToRebuildGet(int TabId);
        public abstract int ZalneLix_SEOUP_TabsToRebuildCountAll();
        public abstract IDataReader ZalneLix_SEOUP_TabsToRebuildGetAll();
        public abstract void ZalneLix_SEOUP_TabsToRebuildDeleteAll();
        #endregion
        #region ZalneLix_SEOUP_LicenseDomains
        /// <summary>
        /// LastCheck and DomainStatus are passed as strings, not as typed values.
        /// </summary>
        public abstract int ZalneLix_SEOUP_LicenseDomainsAdd(string Domain,string LastCheck,string DomainStatus);
        public abstract void ZalneLix_SEOUP_LicenseDomainsUpdate(int DomainLicId,string Domain,string LastCheck,string DomainStatus);
        public abstract void ZalneLix_SEOUP_LicenseDomainsDelete(int DomainLicId);
        public abstract IDataReader ZalneLix_SEOUP_LicenseDomainsGet(int DomainLicId);
        public abstract int ZalneLix_SEOUP_LicenseDomainsCountAll();
        public abstract IDataReader ZalneLix_SEOUP_LicenseDomainsGetAll();
        public abstract void ZalneLix_SEOUP_LicenseDomainsDeleteAll();
        public abstract IDataReader ZalneLix_SEOUP_GetDomainAliasByTabs();
        #endregion
        #region ZalneLix_SEOUP_CDNRules
        /// <summary>
        /// Each CDN rule pairs a LookFor value with a SendTo value within a portal.
        /// </summary>
        public abstract int ZalneLix_SEOUP_CDNRulesAdd(int PortalId,string LookFor,string SendTo);
        public abstract void ZalneLix_SEOUP_CDNRulesUpdate(int CDNRuleId,int PortalId,string LookFor,string SendTo);
        public abstract void ZalneLix_SEOUP_CDNRulesDelete(int CDNRuleId);
        public abstract IDataReader ZalneLix_SEOUP_CDNRulesGet(int CDNRuleId);
        public abstract int ZalneLix_SEOUP_CDNRulesCountAll();
        public abstract IDataReader ZalneLix_SEOUP_CDNRulesGetAll();
        public abstract void ZalneLix_SEOUP_CDNRulesDeleteAll();
        public abstract IDataReader ZalneLix_SEOUP_CDNRulesGetAll_ByPortalId(int PortalId);
        #endregion
        #region ZalneLix_SEOUP_SubRedirectRules
        /// <summary>
        /// Sub-rules hang off a RedirectId, and the last member in this group deletes them by that
        /// parent id.
        /// </summary>
        public abstract int ZalneLix_SEOUP_SubRedirectRulesAdd(int RedirectId,string Url);
        public abstract void ZalneLix_SEOUP_SubRedirectRulesUpdate(int SubRuleId,int RedirectId,string Url);
        public abstract void ZalneLix_SEOUP_SubRedirectRulesDelete(int SubRuleId);
        public abstract IDataReader ZalneLix_SEOUP_SubRedirectRulesGet(int SubRuleId);
        public abstract int ZalneLix_SEOUP_SubRedirectRulesCountAll();
        public abstract IDataReader ZalneLix_SEOUP_SubRedirectRulesGetAll();
        public abstract void ZalneLix_SEOUP_SubRedirectRulesDeleteAll();
        public abstract void ZalneLix_SEOUP_SubRedirectRulesDelete_ByRedirectId(int RedirectId);
        #endregion

        public abstract int ZalneLix_SEOUP_Import_CheckUrl(int PortalID, string FieldSearchTabValue);

        public abstract void ZalneLix_SEOUP_ContentLocalizationEnabled_DeleteRules(int portalId);

        #region ZalneLix_SEOUP_PlugRules
	    /// <summary>
	    /// Plug rules carry only a URL and a rewrite URL; ZalneLix_SEOUP_PlugRulesController maps
	    /// these members.
	    /// </summary>
	    public abstract int ZalneLix_SEOUP_PlugRulesAdd(string Url, string UrlRewrite);
	    public abstract void ZalneLix_SEOUP_PlugRulesUpdate(int PlgRuleId, string Url, string UrlRewrite);
	    public abstract void ZalneLix_SEOUP_PlugRulesDelete(int PlgRuleId);
	    public abstract IDataReader ZalneLix_SEOUP_PlugRulesGet(int PlgRuleId);
	    public abstract int ZalneLix_SEOUP_PlugRulesCountAll();
	    public abstract IDataReader ZalneLix_SEOUP_PlugRulesGetAll();
	    public abstract void ZalneLix_SEOUP_PlugRulesDeleteAll();
        #endregion
		// singleton pattern - To create only one instance of the object.
        public static DataProvider Instance()
        {
            //data
            const string mname = MDATAPROVIDERTYPE;
            // Also the first part of the cache key, so every Instance call shares one cache entry.
            const string mnamespace = MDATANAMESPACE;
            const string massemblyname = MDATAASSEMBLYNAME;

            // The cache holds the ConstructorInfo and not a provider object. A cache hit skips
            // configuration and type resolution, but a new provider is still constructed below.
            ConstructorInfo objMethod = (ConstructorInfo)DataCache.GetCache(mnamespace + ".dataprovider");

            if (objMethod == null)
            {
                // Read before the try, so only the steps from building the type name onward are
                // wrapped in ApplicationException.
                ProviderConfiguration objProviderConfiguration = ProviderConfiguration.GetProviderConfiguration(mname);
                // Starts empty so the exception message has a value even when building the name
                // fails.
                string objProviderTypeFullName = "";
                try
                {
                    //We need to use reflection to create an instance of the Data provider
                    //Using this technique we do not need to reference the actual dataprovider assembly
                    //Which create a dependency which may not exist
                    objProviderTypeFullName = mnamespace + "." + objProviderConfiguration.DefaultProvider + ", " + massemblyname + "." + objProviderConfiguration.DefaultProvider;
                    // This replaces the string computed just above. The type loaded is therefore
                    // SqlDataProvider in this namespace from the ZalneLix.SEO.URLProvider
                    // assembly, whatever the configured default provider is.
                    objProviderTypeFullName = mnamespace + ".SqlDataProvider, ZalneLix.SEO.URLProvider";
                    // Passing true makes Type.GetType throw when the type cannot be found, so a
                    // missing assembly ends up in the catch below.
                    Type t = Type.GetType(objProviderTypeFullName, true);
                    // The empty type array selects the public parameterless constructor.
                    objMethod = t.GetConstructor(new Type[] { });
                    // Only stored after the name resolves, so a failed resolution is tried again
                    // on the next call.
                    DataCache.SetCache(mnamespace + ".dataprovider", objMethod);
                }
                catch (Exception ex)
                {
                    // Keeps the original exception as the inner exception; the name in the message
                    // is empty if the failure came before it was assigned.
                    throw new ApplicationException("Could not load data provider " + objProviderTypeFullName, ex);
                }
            }
            // Invoking with null passes no arguments, so each call returns a new provider object
            // built by the cached constructor.
            return (DataProvider)objMethod.Invoke(null);
        }
	}
}
