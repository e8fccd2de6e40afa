/*
 * Abstract data-access contract for URL rules, product and category names, module settings and
 * cache rebuilds, plus a static factory that builds the concrete provider. Instance() resolves the
 * provider type once through reflection. It keeps that type's parameterless constructor in the
 * DotNetNuke data cache under a fixed key and invokes it on every call, so each caller gets a new
 * provider object. The type lookup only runs while that cache entry is absent. The rules
 * controller, the web service and the settings control all obtain their provider through
 * Instance().
 */
using System;
using System.Data;
using System.Reflection;
using DotNetNuke.Framework.Providers;

namespace ZalneLix.Norderel.SEOUP.Plugin.Data
{
	/// <summary>
	/// Class definition
	///		DataProvider
	/// </summary>
	public abstract class DataProvider
	{
        /// <summary>
        /// Provider section name passed to DotNetNuke's provider configuration lookup in
        /// Instance().
        /// </summary>
        private const string Mdataprovidertype = "data";
        private const string Mdatanamespace = "ZalneLix.Norderel.SEOUP.Plugin.Data";
        private const string Mdataassemblyname = "ZalneLix.Norderel.SEOUP.Plugin.Data";

        public abstract string ZalneLix_Norderel_GetProductName(int productId);
        public abstract string ZalneLix_Norderel_GetCategoryName(int categoryId);
        public abstract string ZalneLix_Norderel_GetCategoryNameEx(int categoryId);
        public abstract bool ZalneLix_Norderel_Update_RebuildCache();

        /// <summary>
        /// Inserts one rule row; the rules controller's Add returns this integer to its caller
        /// unchanged.
        /// </summary>
        public abstract int ZalneLix_Norderel_FreeUrlRulesAdd(string url, string urlRewrite, int tabId, int pStruct, int productId, int categoryId, string pLocale);
        public abstract void ZalneLix_Norderel_FreeUrlRulesUpdate(int catRuleId, string url, string urlRewrite, int tabId);
        public abstract void ZalneLix_Norderel_FreeUrlRulesDelete(int catRuleId);
        /// <summary>
        /// Methods that return IDataReader hand an open reader to the caller, who must close it;
        /// the rules controller does so in finally blocks.
        /// </summary>
        public abstract IDataReader ZalneLix_Norderel_FreeUrlRulesGet(int catRuleId);
        public abstract int ZalneLix_Norderel_FreeUrlRulesCountAll();
        public abstract IDataReader ZalneLix_Norderel_FreeUrlRulesGetAll();
        public abstract void ZalneLix_Norderel_FreeUrlRulesDeleteAll();
        public abstract IDataReader ZalneLix_Norderel_FreeUrlRules_GetByUrlRewrite(string urlRewrite);
        public abstract IDataReader ZalneLix_Norderel_FreeUrlRules_GetByUrl(string url, int PortalId);
        public abstract IDataReader ZalneLix_Norderel_GetDomainAliasByTabID(int tabId);

        public abstract bool ZalneLix_Norderel_FreeUrlRules_UrlExists(string pUrl, string pUrlRewrite);

        public abstract int ZalneLix_Norderel_GetUrlStructureType();

        public abstract string ZalneLix_Norderel_GetModuleSetting(string pSettingName, string pDefaultValue);

        public abstract void ZalneLix_Norderel_FreeUrlRulesDelete_ByUrlRewrite(string urlRewrite);

        public abstract void ZalneLix_Norderel_Delete_txtSearch();
        public abstract IDataReader ZalneLix_Norderel_GetProductsNames();
        public abstract IDataReader ZalneLix_Norderel_GetDomainAliasByTabs();
        public abstract IDataReader ZalneLix_Norderel_GetCategoriesNames(object source);
        public abstract IDataReader ZalneLix_Norderel_NorderelGetAllProducts(int portalId);
        public abstract IDataReader ZalneLix_Norderel_FreeUrlRules_Get200ByCatRuleId(int catRuleId);

        public abstract IDataReader CAT_GetResource();
        public abstract IDataReader Apollo_GetLocalizedTabNames();
        public abstract IDataReader ZalneLix_Norderel_NorderelGetCategories();

        /// <summary>
        /// The cached value is the ConstructorInfo, not an instance, so each call creates a fresh
        /// provider and no provider object is shared between callers.
        /// </summary>
        public static DataProvider Instance()
        {
            var providerConstructor = (ConstructorInfo)DotNetNuke.Common.Utilities.DataCache.GetCache("ZalneLix.Norderel.SEOUP.Plugin.Data.dataprovider");

            if (providerConstructor == null)
            {
                var providerConfiguration = ProviderConfiguration.GetProviderConfiguration(Mdataprovidertype);
                string assemblyName = null;

                try
                {
                    assemblyName = "ZalneLix.Norderel.SEOUP.Plugin.Data." + providerConfiguration.DefaultProvider + ", ZalneLix.Norderel.SEOUP.Plugin.Data." + providerConfiguration.DefaultProvider;
                    assemblyName = "ZalneLix.Norderel.SEOUP.Plugin.Data.SqlDataProvider, ZalneLix.Norderel.SEOUP.Plugin";
                    // Passing true makes Type.GetType throw when the type cannot be resolved, so a
                    // bad name reaches the catch below instead of yielding a null type.
                    var t = Type.GetType(assemblyName, true);
                    // The provider type needs a public parameterless constructor, because Invoke
                    // below is called with no arguments.
                    providerConstructor = t.GetConstructor(Type.EmptyTypes);
                    DotNetNuke.Common.Utilities.DataCache.SetCache("ZalneLix.Norderel.SEOUP.Plugin.Data.dataprovider", providerConstructor);
                }
                catch (Exception ex)
                {
                    // The wrapped exception names the type that was attempted and keeps the
                    // original failure as its inner exception.
                    throw new ApplicationException("Could not load data provider " + assemblyName, ex);
                }
            }

            return (DataProvider)providerConstructor.Invoke(null);
        }
	}
}
