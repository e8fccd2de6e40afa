/*
 * Defines the abstract data-access contract for the URL rewrite rules table and related lookups,
 * plus a static factory that builds the concrete provider through reflection. Instance() resolves
 * the provider type once, stores its parameterless constructor in the DotNetNuke data cache, and
 * invokes that constructor on every call. Callers therefore get a new provider object each time,
 * while the type lookup runs only when the cache entry is missing. The rest of the plugin reaches
 * the database through Instance().
 */
using System;
using System.Data;
using System.Reflection;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace ZalneLix.CB.SEOUP.Plugin.Data
{
    /// <summary>
    /// Summary description for DataProvider
    /// </summary>
    public abstract class DataProvider
    {

        #region "Constructors"

        /// <summary>
        /// Protected so that only derived providers can be created; Instance() reaches the derived
        /// type's constructor through reflection.
        /// </summary>
        protected DataProvider()
        {
        }

        #endregion

        #region "Abstract Methods"

        public abstract string ZalneLix_CB_GetCategoryNameEx(int categoryId);
        public abstract int ZalneLix_CB_FreeUrlRulesAdd(string Url, string UrlRewrite, int TabId);
        public abstract void ZalneLix_CB_FreeUrlRulesUpdate(
            int CatRuleId, string Url, string UrlRewrite, int TabId);
        public abstract void ZalneLix_CB_FreeUrlRulesDelete(int CatRuleId);
        /// <summary>
        /// Methods returning IDataReader hand back an open reader that the caller must dispose, as
        /// the controller does with using blocks.
        /// </summary>
        public abstract IDataReader ZalneLix_CB_FreeUrlRulesGet(int CatRuleId);
        public abstract int ZalneLix_CB_FreeUrlRulesCountAll();
        public abstract IDataReader ZalneLix_CB_FreeUrlRulesGetAll();
        public abstract void ZalneLix_CB_FreeUrlRulesDeleteAll();
        public abstract IDataReader ZalneLix_CB_FreeUrlRules_GetByUrlRewrite(string UrlRewrite);
        public abstract IDataReader ZalneLix_CB_FreeUrlRules_GetByUrl(string Url);
        public abstract IDataReader ZalneLix_CB_GetDomainAliasByTabID(int tabId);
        public abstract bool ZalneLix_CB_FreeUrlRules_UrlExists(string pUrl, string pUrlRewrite);
        public abstract int ZalneLix_CB_GetUrlStructureType();
        public abstract string ZalneLix_CB_GetModuleSetting(string pSettingName, string pDefaultValue);
        public abstract void ZalneLix_CB_FreeUrlRulesDelete_ByUrlRewrite(string urlRewrite);
        public abstract string ZalneLix_CB_GetArticleTitle(int articleId);
        public abstract IDataReader ZalneLix_CB_FreeUrlRules_GetByArticle(string articleId);
        #endregion

        #region "Shared Methods"

        private const string MDATAPROVIDERTYPE = "data";
        private const string MDATANAMESPACE = "ZalneLix.CB.SEOUP.Plugin.Data";
        private const string MDATAASSEMBLYNAME = "ZalneLix.CB.SEOUP.Plugin.Data";

        public static DataProvider Instance()
        {
            const string ckey = "ZalneLix.CB.SEOUP.Plugin.Data.dataprovider";

            // The cache holds the ConstructorInfo, not a provider instance, so after the entry is
            // evicted the type is resolved again.
            ConstructorInfo objProvider = (ConstructorInfo)DataCache.GetCache(ckey);
            if (objProvider == null)
            {
                ProviderConfiguration _objProviderConfiguration = ProviderConfiguration.GetProviderConfiguration(MDATAPROVIDERTYPE);
                string _objProviderQualifiedTypeName = null;
                try
                {
                    _objProviderQualifiedTypeName = MDATANAMESPACE + "." + _objProviderConfiguration.DefaultProvider + ", " + MDATANAMESPACE + "." +
                        _objProviderConfiguration.DefaultProvider;
                    // This line replaces the name built from configuration just above, so the type
                    // is always SqlDataProvider in the ZalneLix.CB.SEOUP.Plugin assembly.
                    _objProviderQualifiedTypeName = MDATANAMESPACE + ".SqlDataProvider, ZalneLix.CB.SEOUP.Plugin";
                    // Passing true makes Type.GetType throw when the type or assembly cannot be
                    // found instead of returning null, so a bad name ends up in the catch below.
                    Type _objType = Type.GetType(_objProviderQualifiedTypeName, true);

                    objProvider = _objType.GetConstructor(Type.EmptyTypes);
                    DataCache.SetCache(ckey, objProvider);
                }
                catch (Exception ex)
                {
                    // Wraps any load failure together with the attempted type name; the cache is
                    // left unset, so the next call tries again.
                    throw new ApplicationException("Could not load data provider " + _objProviderQualifiedTypeName, ex);
                }
            }

            // ConstructorInfo.Invoke with null arguments calls the parameterless constructor,
            // creating a new provider on each call.
            return (DataProvider)objProvider.Invoke(null);
        }
        #endregion
    }
}
