/*
 * Abstract data-access contract for the sitemap module. Each abstract member returns a reader, id
 * or string for a content source, for license-domain records, or for the tab-to-alias map.
 * Instance() resolves the concrete SqlDataProvider by reflection and caches its parameterless
 * constructor in DNN's DataCache. It then invokes that constructor on every call, so each caller
 * gets a new provider object. UtilsConfig and the license-domain controller call Instance() once
 * per operation.
 */
using System;
using System.Data;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace ZalneLix.SEO.SiteMap.Data
{
    public abstract class DataProvider
    {

        #region Private Members
        /// <summary>
        /// Provider type name used to read the "data" provider configuration from DNN.
        /// </summary>
        private const string MDATAPROVIDERTYPE = "data";
        /// <summary>
        /// Also the prefix of the DataCache key under which the resolved constructor is stored.
        /// </summary>
        private const string MDATANAMESPACE = "ZalneLix.SEO.SiteMap.Data";
        private const string MDATAASSEMBLYNAME = "ZalneLix.SEO.SiteMap.Data";
        #endregion

        #region norderel

        public abstract IDataReader ZalneLix_SiteMap_NorderelGetAllProducts(int portalID, object includeOnlyActive);

        #endregion

        public abstract int ZalneLix_SiteMap_GetTabModuleId_ByPortal(int portalID);

        #region forums

        public abstract IDataReader ZalneLix_SiteMap_GetActiveForumsTopics(int portalID);

        #endregion

        #region vantrian

        public abstract IDataReader ZalneLix_SiteMap_GetVantrianProperites(int portalID);

        #endregion

        #region UVG
        public abstract IDataReader ZalneLix_SiteMap_UVGGetAllVideos();

        #endregion

        #region CB

       public abstract IDataReader ZalneLix_CB_Admin_FullView_GetTabId(int ArticleID, int PortalId);
        public abstract IDataReader ZalneLix_SiteMap_CB_GetArticlesByPortal(int PortalId);

        #endregion

        #region SEOUP

        public abstract IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByTabId_Status200(int tabId);

        #endregion

        #region NewsArticles

        public abstract string ZalneLix_SiteMap_NewsArticles_GetSEOShorternID(int tabId);

        #endregion

        #region Norderel Urls

        public abstract string ZalneLix_SiteMap_NorderelGetProductUrl(int productId);

        public abstract IDataReader ZalneLix_SiteMap_NorderelGetCategories();

        #endregion


        public abstract IDataReader ZalneLix_SiteMap_GetActiveSocialUserVanityNames(int portalID);

        public abstract IDataReader ZalneLix_SiteMap_GetActiveSocialGroupVanityNames(int portalID);

        #region LicenseDomains

        /// <summary>
        /// The returned int is passed back by the controller's Add.
        /// </summary>
        public abstract int ZalneLix_SiteMap_LicenseDomainsAdd(string Domain, string LastCheck, string DomainStatus);
        public abstract void ZalneLix_SiteMap_LicenseDomainsUpdate(int DomainLicId, string Domain, string LastCheck, string DomainStatus);
        public abstract void ZalneLix_SiteMap_LicenseDomainsDelete(int DomainLicId);
        public abstract IDataReader ZalneLix_SiteMap_LicenseDomainsGet(int DomainLicId);
        public abstract int ZalneLix_SiteMap_LicenseDomainsCountAll();
        public abstract IDataReader ZalneLix_SiteMap_LicenseDomainsGetAll();
        public abstract void ZalneLix_SiteMap_LicenseDomainsDeleteAll();

        #endregion

        /// <summary>
        /// UtilsConfig.ReturnPortalAliasByTabId reads the TabID and DomainAlias columns from this
        /// reader, so an implementation must supply both.
        /// </summary>
        public abstract IDataReader ZalneLix_SiteMap_GetDomainAliasByTabs();

        public abstract IDataReader ZalneLix_SiteMap_GetLiveBlogPosts(int portalID);


        #region Sunfrog Blog

        public abstract IDataReader ZalneLix_SiteMap_GetSunBlogEntries(int portalID);

        #endregion

        #region EasyDNN
        public abstract IDataReader ZalneLix_SiteMap_EasyDNNNewEntries(int portalID);
        #endregion
        #region NBStore products
        public abstract IDataReader ZalneLix_SiteMap_GetNBStoreProductDetailsTab(int portalID);
        #endregion

        #region NBStore categories
        public abstract IDataReader ZalneLix_SiteMap_NBStore_GetCategories(int portalID);
        #endregion
        #region NBStore products
        public abstract IDataReader ZalneLix_SiteMap_NBStore_GetProducts(int portalID);
        #endregion



        #region Shared methods

        public static DataProvider Instance()
        {
            // The cache holds a ConstructorInfo, not a provider instance, hence the cast.
            var objProvider = (System.Reflection.ConstructorInfo)DataCache.GetCache(MDATANAMESPACE + ".dataprovider");
            if (objProvider == null)
            {
                var providerConfiguration = ProviderConfiguration.GetProviderConfiguration(MDATAPROVIDERTYPE);
                string typeName = null;
                try
                {
                    // If the provider configuration could not be read this line throws, and the
                    // catch below wraps that like any other load failure.
                    typeName = MDATANAMESPACE + "." + providerConfiguration.DefaultProvider + ", " + MDATAASSEMBLYNAME + "." + providerConfiguration.DefaultProvider;
                    // The type that gets loaded is always SqlDataProvider in the
                    // ZalneLix.SEO.SiteMap assembly.
                    typeName = MDATANAMESPACE + ".SqlDataProvider, ZalneLix.SEO.SiteMap";
                    // throwOnError is true, so an unresolvable name raises an exception into the
                    // catch instead of returning null.
                    var t = Type.GetType(typeName, true);
                    // Only the constructor is cached, which means later calls skip type resolution
                    // but still construct a new object each time.
                    objProvider = t.GetConstructor(Type.EmptyTypes);
                    DataCache.SetCache(MDATANAMESPACE + ".dataprovider", objProvider);
                }
                catch (Exception ex)
                {
                    // The message carries the type name that was being resolved, and the original
                    // exception is kept as the inner exception.
                    throw new ApplicationException("Could not load data provider " + typeName, ex);
                }
            }

            // Invoke with null arguments calls the parameterless constructor and returns a new
            // provider.
            return (DataProvider)objProvider.Invoke(null);
        }

        #endregion

    }
}
