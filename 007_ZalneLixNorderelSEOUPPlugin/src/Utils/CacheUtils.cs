/*
 * Serves the plugin's lookups from the ASP.NET application cache. Each cached set is backed by a
 * database query, the DotNetNuke tab list or per-portal XML files. Most getters follow one
 * pattern: read the cache entry, and on a miss load the whole set into a dictionary keyed by a
 * string id, store it with an absolute expiry and answer from that fresh dictionary. Cached
 * dictionaries are shared by all requests and read in place. GetNorderelRebuildCache runs before
 * the product, category and resource lookups and may drop those entries when the database flags a
 * rebuild, while RemoveCacheModuleItems clears a wider set on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using ZalneLix.Norderel.SEOUP.Plugin.Data;
using System.Web;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DotNetNuke.Entities.Portals;

namespace ZalneLix.Norderel.SEOUP.Plugin.Utils
{
    /// <summary>
    /// Holds only static methods, and all state lives in HttpContext.Current.Cache. Every method
    /// therefore needs HttpContext.Current to be set, or its first cache access throws a
    /// NullReferenceException.
    /// </summary>
    public abstract class CacheUtils
    {
        public static int GetUrlStructureType()
        {
            // The 0 is only a starting value: both branches overwrite it before the return.
            int SettingUrlStructureType = 0;
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_UrlStructureType_Cache] != null)
                SettingUrlStructureType = Convert.ToInt32(HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_UrlStructureType_Cache]);
            else
            {
                SettingUrlStructureType = DataProvider.Instance().ZalneLix_Norderel_GetUrlStructureType();

                // The expiry is absolute, 60 minutes from now. Passing TimeSpan.Zero as the
                // sliding expiration means reads never extend it, so the value is reloaded at most
                // an hour after it was stored.
                DateTime expireDate = DateTime.Now.AddMinutes(60);
                // The entry is re-checked just before Add because another request may have filled
                // it since the first read. Cache.Add never replaces an existing entry, so the
                // first writer wins, and this call still returns the value it loaded itself.
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_UrlStructureType_Cache] == null)
                        HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NORDEREL_UrlStructureType_Cache, SettingUrlStructureType, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
            }
            return SettingUrlStructureType;
        }

        public static string GetProductName(int productId)
        {
            // The rebuild check runs first so that, when the database has flagged a rebuild, a
            // stale product names entry is removed before it is read below.
            GetNorderelRebuildCache();
            Dictionary<string, string> dictProductNames = new Dictionary<string, string>();
            // Keys are the decimal string of the id, which matches ProductID.ToString() from the
            // query; for example, product 17 is looked up as "17".
            string productIdString = productId.ToString();
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_ProductsNames_Cache] != null)
            {
                dictProductNames = (Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_ProductsNames_Cache];
                // On a cache hit an unknown id is not reloaded. It falls through to the empty
                // string at the end until the entry expires or is removed.
                if (dictProductNames.ContainsKey(productIdString))
                {
                    return dictProductNames[productIdString];
                }
            }
            else
            {
                IDataReader ProductsNames = DataProvider.Instance().ZalneLix_Norderel_GetProductsNames();
                DataTable dtProductsNames = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(ProductsNames);

                foreach (DataRow dr in dtProductsNames.Rows)
                {
                    // Add throws ArgumentException if the query returns the same ProductID twice,
                    // and then nothing is cached.
                    dictProductNames.Add(dr["ProductID"].ToString(), dr["ProductName"].ToString());
                }

                DateTime expireDate = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_ProductsNames_Cache] == null)
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NORDEREL_ProductsNames_Cache, dictProductNames, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                if (dictProductNames.ContainsKey(productIdString))
                {
                    return dictProductNames[productIdString];
                }
            }
            // An empty string means not found, so a caller cannot tell a missing product from one
            // whose stored name is empty.
            return "";
        }

        /// <summary>
        /// Each setting is cached under its own key, the settings prefix followed by pSettingName.
        /// The default is only handed to the provider on a miss. Once a setting is cached, a later
        /// call with a different pDefaultValue gets the cached value, not its own default.
        /// </summary>
        public static string GetModuleSettings(string pSettingName, string pDefaultValue)
        {
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_ModuleSettings_Cache + pSettingName] != null)
            {
                return HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_ModuleSettings_Cache + pSettingName].ToString();
            }
            else
            {
                // Whatever the provider returns, including the default it was given, is cached for
                // 60 minutes under this setting's key.
                string SettingValue = DataProvider.Instance().ZalneLix_Norderel_GetModuleSetting(pSettingName, pDefaultValue);
                DateTime expireDate = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_ModuleSettings_Cache + pSettingName] == null)
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NORDEREL_ModuleSettings_Cache + pSettingName, SettingValue, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                return SettingValue;
            }
        }

        /// <summary>
        /// Maps a tab id to its domain alias, loaded from a single query covering all tabs. Unlike
        /// the product and category lookups it runs no rebuild check, so its data refreshes only on
        /// expiry or through RemoveCacheModuleItems.
        /// </summary>
        public static string ReturnPortalAliasByTabId(int tabId)
        {
            Dictionary<string, string> dictTabsProtalAliases = new Dictionary<string, string>();
            string tabIdString = tabId.ToString();
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_TabsProtalAlias_Cache] != null)
            {
                dictTabsProtalAliases = (Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_TabsProtalAlias_Cache];
                if (dictTabsProtalAliases.ContainsKey(tabIdString))
                {
                    return dictTabsProtalAliases[tabIdString];
                }
            }
            else
            {
                IDataReader TabsProtalAliases = DataProvider.Instance().ZalneLix_Norderel_GetDomainAliasByTabs();
                DataTable dtTabsProtalAliases = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(TabsProtalAliases);

                foreach (DataRow dr in dtTabsProtalAliases.Rows)
                {
                    // A TabID that appears twice in the query result makes Add throw, leaving the
                    // entry uncached.
                    dictTabsProtalAliases.Add(dr["TabID"].ToString(), dr["DomainAlias"].ToString());
                }

                DateTime expireDate = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_TabsProtalAlias_Cache] == null)
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NORDEREL_TabsProtalAlias_Cache, dictTabsProtalAliases, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                if (dictTabsProtalAliases.ContainsKey(tabIdString))
                {
                    return dictTabsProtalAliases[tabIdString];
                }
            }
            // A tab with no alias row, or an unknown id on a cache hit, yields an empty string.
            return "";
        }

        /// <summary>
        /// There are three outcomes. On a cache hit with an unknown id, this returns an empty
        /// NorderelCategory. On a fresh load it also tries the other category source, and returns
        /// null only when neither source has the id. Callers must handle both the empty object and
        /// null.
        /// </summary>
        public static NorderelCategory GetCategoryName(int categoryId)
        {
            // The rebuild check runs first so that a flagged rebuild drops the primary category
            // entry before it is read.
            GetNorderelRebuildCache();
            Dictionary<string, NorderelCategory> dictCategoryNames = new Dictionary<string, NorderelCategory>();
            string categoryIdString = categoryId.ToString();
            
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_CategoryNames_Cache] != null)
            {
                dictCategoryNames = (Dictionary<string, NorderelCategory>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_CategoryNames_Cache];
                if (dictCategoryNames.ContainsKey(categoryIdString))
                {
                    return dictCategoryNames[categoryIdString];
                }
                return new NorderelCategory();
            }
            else
            {
                // The primary load passes DBNull.Value. The fallback below instead passes an
                // explicit "0" or "1" string derived from the module setting.
                IDataReader CategoriesNames = DataProvider.Instance().ZalneLix_Norderel_GetCategoriesNames(DBNull.Value);
                DataTable dtCategoriesNames = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(CategoriesNames);

                foreach (DataRow dr in dtCategoriesNames.Rows)
                {
                    // Each value keeps CategoryPathIDs and CategoryName as strings. A CategoryId
                    // that appears twice makes Add throw.
                    dictCategoryNames.Add(dr["CategoryId"].ToString(), new NorderelCategory { CategoryIds = dr["CategoryPathIDs"].ToString(), CategoryName = dr["CategoryName"].ToString() });
                }

                DateTime expireDate = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_CategoryNames_Cache] == null)
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NORDEREL_CategoryNames_Cache, dictCategoryNames, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                if (dictCategoryNames.ContainsKey(categoryIdString))
                {
                    return dictCategoryNames[categoryIdString];
                }
                else
                {
                    // The categories source setting, with default "0", is read only when the id is
                    // missing from a freshly loaded primary set.
                    string overloadSetting = CacheUtils.GetModuleSettings(Consts._c_ZALNELIX_NORDEREL_CATEGORIES_SOURCE, "0");
                    Dictionary<string, NorderelCategory> dictCategoryNamesOpposite = new Dictionary<string, NorderelCategory>();
                    // The opposite set has its own cache entry and lifetime. If it is already
                    // cached but lacks the id, no reload happens and the method ends with null.
                    if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_CategoryNames_CacheOpposite] != null)
                    {
                        dictCategoryNamesOpposite = (Dictionary<string, NorderelCategory>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_CategoryNames_CacheOpposite];
                        if (dictCategoryNamesOpposite.ContainsKey(categoryIdString))
                        {
                            return dictCategoryNamesOpposite[categoryIdString];
                        }
                    }
                    else
                    {
                        // The setting is flipped to pick the other source: "0" becomes "1", and
                        // any other value, including "1", becomes "0". So a setting of "1" queries
                        // source "0".
                        overloadSetting = overloadSetting == "0" ? "1" : "0";

                        IDataReader CategoriesNamesOpposite = DataProvider.Instance().ZalneLix_Norderel_GetCategoriesNames(overloadSetting);
                        DataTable dtCategoriesNamesOpposite = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(CategoriesNamesOpposite);

                        foreach (DataRow dr in dtCategoriesNamesOpposite.Rows)
                        {
                            dictCategoryNamesOpposite.Add(dr["CategoryId"].ToString(), new NorderelCategory { CategoryIds = dr["CategoryPathIDs"].ToString(), CategoryName = dr["CategoryName"].ToString() });
                        }

                        DateTime expireDateOpposite = DateTime.Now.AddMinutes(60);
                        if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_CategoryNames_CacheOpposite] == null)
                            HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NORDEREL_CategoryNames_CacheOpposite, dictCategoryNamesOpposite, null, expireDateOpposite, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                        if (dictCategoryNamesOpposite.ContainsKey(categoryIdString))
                        {
                            return dictCategoryNamesOpposite[categoryIdString];
                        }
                    }
                }
            }
            // Reached only on the fresh-load path, when neither the primary nor the opposite set
            // holds the id.
            return null;
        }

        /// <summary>
        /// Tells whether pUrl already has a free URL rule that points to some other rewrite. Only
        /// pUrl is lowercased; stored keys are used exactly as loaded from the Url column, so the
        /// key match itself is case-sensitive against them.
        /// </summary>
        public static bool FreeUrlExists(string pUrl, string pUrlRewrite)
        {
            pUrl = pUrl.ToLower();
            Dictionary<string, string> dictFreeUrlList = new Dictionary<string, string>();
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache] != null)
            {
                dictFreeUrlList = (Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache];
                // On a cache hit, this returns true only when the address exists and maps to a
                // different rewrite, compared without case. For example, asking for "shoes" with
                // its own rewrite gives false. The load path below answers the same way.
                if (dictFreeUrlList.ContainsKey(pUrl))
                    return (dictFreeUrlList.ContainsKey(pUrl) && dictFreeUrlList[pUrl].ToLower() != pUrlRewrite.ToLower());
                else
                    return (dictFreeUrlList.ContainsKey(pUrl));
            }
            else
            {
                IDataReader dtFreeUrlList = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesGetAll();
                DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dtFreeUrlList);

                foreach (DataRow dr in dt.Rows)
                {
                    // Rows with an empty Url or an empty UrlRewrite are skipped. The single &
                    // evaluates both tests, which only costs an extra check. Two rows with the
                    // same non-empty Url make Add throw.
                    if (!string.IsNullOrEmpty(dr["Url"].ToString()) & !string.IsNullOrEmpty(dr["UrlRewrite"].ToString()))
                        dictFreeUrlList.Add(dr["Url"].ToString(), dr["UrlRewrite"].ToString());
                }

                DateTime expireDate = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache] == null)
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache, dictFreeUrlList, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                // For example, with "shoes" stored against "/cat/1", asking ("shoes", "/cat/2")
                // gives true, while a URL that is not stored at all gives false.
                return (dictFreeUrlList.ContainsKey(pUrl) && dictFreeUrlList[pUrl].ToLower() != pUrlRewrite.ToLower());
            }
        }

        /// <summary>
        /// Adds a rule only when the free URL list is already cached. With no entry it does
        /// nothing, and the next FreeUrlExists call loads the rule from the database instead.
        /// </summary>
        public static void FreeUrlAdd(string pUrl, string pUrlRewrite)
        {
            Dictionary<string, string> dictFreeUrlList = new Dictionary<string, string>();
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache] == null)
                return;
            else
            {
                // The cached dictionary is copied and the copy is changed. Requests already
                // reading the old dictionary see no change; the copy then replaces the cache
                // entry.
                dictFreeUrlList = new Dictionary<string, string>((Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache]);
                // A URL that already exists keeps its old rewrite. The key is pUrl as given, not
                // lowercased.
                if (dictFreeUrlList.ContainsKey(pUrl))
                    return;
                dictFreeUrlList.Add(pUrl, pUrlRewrite);
                // Assigning through the indexer inserts the entry without the 60-minute expiry
                // that the load path sets, so it stays until it is removed or evicted.
                HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache] = dictFreeUrlList;
            }
        }

        /// <summary>
        /// A reverse index keyed by rewrite. It is built from the same query as the free URL list
        /// but kept under its own cache entry, and the lookup is an exact key match.
        /// </summary>
        public static bool FreeUrlRewriteExists(string pUrlRewrite)
        {
            Dictionary<string, string> dictFreeUrlRewriteList = new Dictionary<string, string>();
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache] != null)
            {
                dictFreeUrlRewriteList = (Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache];
                return (dictFreeUrlRewriteList.ContainsKey(pUrlRewrite));
            }
            else
            {
                IDataReader dtFreeUrlRewriteList = DataProvider.Instance().ZalneLix_Norderel_FreeUrlRulesGetAll();
                DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dtFreeUrlRewriteList);

                foreach (DataRow dr in dt.Rows)
                {
                    // Unlike the forward list, empty values are not filtered here. Two rules
                    // sharing one rewrite make Add throw.
                    dictFreeUrlRewriteList.Add(dr["UrlRewrite"].ToString(), dr["Url"].ToString());
                }

                DateTime expireDate = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache] == null)
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache, dictFreeUrlRewriteList, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                return dictFreeUrlRewriteList.ContainsKey(pUrlRewrite);
            }
        }

        /// <summary>
        /// Like FreeUrlAdd, it does nothing when the list isn't cached, and a rewrite that is
        /// already present keeps its URL.
        /// </summary>
        public static void FreeUrlRewriteAdd(string pUrl, string pUrlRewrite)
        {
            Dictionary<string, string> dictFreeUrlRewriteList = new Dictionary<string, string>();
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache] == null)
                return;
            else
            {
                // This works on the cached dictionary object itself rather than a copy. It then
                // stores the same object back through the indexer, which drops its expiry as in
                // FreeUrlAdd.
                dictFreeUrlRewriteList = (Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache];
                if (dictFreeUrlRewriteList.ContainsKey(pUrlRewrite))
                    return;
                dictFreeUrlRewriteList.Add(pUrlRewrite, pUrl);
                HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache] = dictFreeUrlRewriteList;
            }
        }

        /// <summary>
        /// Caches every non-deleted tab from TabController.GetAllTabs, keyed by TabID, for 60
        /// minutes. Deleted or unknown ids give null on both paths. The TabInfo objects in the
        /// dictionary are shared by all callers.
        /// </summary>
        public static DotNetNuke.Entities.Tabs.TabInfo GetTab(int tabId)
        {
            Dictionary<string, DotNetNuke.Entities.Tabs.TabInfo> dictTabs = new Dictionary<string, DotNetNuke.Entities.Tabs.TabInfo>();
            string tabIdString = tabId.ToString();
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NorderelPlugin_CacheTabs] != null)
            {
                dictTabs = (Dictionary<string, DotNetNuke.Entities.Tabs.TabInfo>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NorderelPlugin_CacheTabs];
                if (dictTabs.ContainsKey(tabIdString))
                {
                    return dictTabs[tabIdString];
                }
                else
                    return null;
            }
            else
            {
                DotNetNuke.Entities.Tabs.TabController tabController = new DotNetNuke.Entities.Tabs.TabController();

                var results = from DotNetNuke.Entities.Tabs.TabInfo tabInfo in tabController.GetAllTabs()
                              where !tabInfo.IsDeleted
                              select tabInfo;

                foreach (DotNetNuke.Entities.Tabs.TabInfo tab in results.ToList())
                {
                    // Tab ids are unique in the list, but a repeated TabID would make Add throw
                    // and leave the entry uncached.
                    dictTabs.Add(tab.TabID.ToString(), tab);
                }

                DateTime expireDate = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NorderelPlugin_CacheTabs] == null)
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NorderelPlugin_CacheTabs, dictTabs, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                if (dictTabs.ContainsKey(tabIdString))
                {
                    return dictTabs[tabIdString];
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Clears the tabs, both free URL lists, the URL structure type, product names, tab
        /// aliases, the opposite category set and every module setting. It leaves in place the
        /// primary category set, the resources, the localized tab names, the rewrite params, both
        /// portal language entries and the rebuild flag.
        /// </summary>
        public static void RemoveCacheModuleItems()
        {
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NorderelPlugin_CacheTabs] != null)
            {
                HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NorderelPlugin_CacheTabs);
            }
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache] != null)
            {
                HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NORDEREL_FreeUrlRewriteList_Cache);
            }
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_UrlStructureType_Cache] != null)
            {
                HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NORDEREL_UrlStructureType_Cache);
            }
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_ProductsNames_Cache] != null)
            {
                HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NORDEREL_ProductsNames_Cache);
            }
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_TabsProtalAlias_Cache] != null)
            {
                HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NORDEREL_TabsProtalAlias_Cache);
            }
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_CategoryNames_CacheOpposite] != null)
            {
                HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NORDEREL_CategoryNames_CacheOpposite);
            }
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache] != null)
            {
                HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NORDEREL_FreeUrlList_Cache);
            }
            // Module settings sit under per-name keys, so they are found by scanning the whole
            // cache for the shared prefix with a case-sensitive ordinal match.
            List<string> settingKeys = new List<string>();
            foreach (System.Collections.DictionaryEntry entry in HttpContext.Current.Cache)
            {
                string entryKey = entry.Key.ToString();
                if (entryKey.StartsWith(Consts._c_ZALNELIX_NORDEREL_ModuleSettings_Cache, StringComparison.Ordinal))
                    settingKeys.Add(entryKey);
            }
            // Keys are removed in a second pass over the collected list, so the cache is not
            // changed while it is being enumerated.
            foreach (string settingKey in settingKeys)
            {
                HttpContext.Current.Cache.Remove(settingKey);
            }
        }

        /// <summary>
        /// Looks up a resource value by name without regard to case, because both the stored names
        /// and pName are lowercased. The rebuild check runs before the empty-name test, so even a
        /// call with an empty name can trigger it.
        /// </summary>
        public static string GetCatResource(string pName)
        {
            try
            {
                GetNorderelRebuildCache();
                if (String.IsNullOrEmpty(pName))
                    return string.Empty;

                pName = pName.ToLower();

                Dictionary<string, string> dictNorderelResources = new Dictionary<string, string>();

                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NorderelPlugin_CacheResources] != null)
                {
                    dictNorderelResources = (Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_ZALNELIX_NorderelPlugin_CacheResources];
                    if (dictNorderelResources.ContainsKey(pName))
                    {
                        return dictNorderelResources[pName];
                    }
                }
                else
                {
                    IDataReader ResourcesNorderel = DataProvider.Instance().CAT_GetResource();
                    DataTable dtNorderelResources = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(ResourcesNorderel);
                    foreach (DataRow dr in dtNorderelResources.Rows)
                    {
                        // Names that collide after lowercasing keep the first row's value; for
                        // example, "Title" and "TITLE" collapse to whichever row came first.
                        if (!dictNorderelResources.ContainsKey(dr["name"].ToString().ToLower()))
                            dictNorderelResources.Add(dr["name"].ToString().ToLower(), dr["value"].ToString());
                    }

                    DateTime expireDate = DateTime.Now.AddMinutes(60);
                    if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NorderelPlugin_CacheResources] == null)
                        HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NorderelPlugin_CacheResources, dictNorderelResources, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                    if (dictNorderelResources.ContainsKey(pName))
                    {
                        return dictNorderelResources[pName];
                    }
                }
                // An empty string is returned for empty names and for names that are not found.
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Keys are TabID, "::" and Locale joined; for example, tab 42 with locale "en-US" is
        /// "42::en-US". pName must match exactly, with no case folding.
        /// </summary>
        public static string GetApolloResource(string pName)
        {
            Dictionary<string, string> dictApolloResources = new Dictionary<string, string>();
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_Plugin_Apollo_Resources] != null)
            {
                dictApolloResources = (Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_ZALNELIX_Plugin_Apollo_Resources];
                if (dictApolloResources.ContainsKey(pName))
                {
                    return dictApolloResources[pName];
                }
                else
                {
                    // A miss discards the cached set and reloads everything from the database, so
                    // every lookup of an absent key costs a full query. A new dictionary is
                    // filled, so other requests holding the old one are not affected.
                    HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_Plugin_Apollo_Resources);
                    dictApolloResources = new Dictionary<string, string>();

                    IDataReader dtApolloResources = DataProvider.Instance().Apollo_GetLocalizedTabNames();
                    DataTable dtApolloResourcesTable = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dtApolloResources);
                    foreach (DataRow dr in dtApolloResourcesTable.Rows)
                    {
                        // A repeated (TabID, Locale) pair makes Add throw, leaving the cache entry
                        // absent.
                        dictApolloResources.Add(dr["TabID"] + "::" + dr["Locale"], dr["TabName"].ToString());
                    }

                    DateTime expireDate = DateTime.Now.AddMinutes(60);
                    if (HttpContext.Current.Cache[Consts._c_ZALNELIX_Plugin_Apollo_Resources] == null)
                        HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_Plugin_Apollo_Resources, dictApolloResources, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                    // The answer comes from this request's fresh dictionary, whether or not it was
                    // the one stored.
                    if (dictApolloResources.ContainsKey(pName))
                    {
                        return dictApolloResources[pName];
                    }
                }
            }
            else
            {
                // This is the same load as the miss path above, used when no entry exists yet.
                IDataReader dtApolloResources = DataProvider.Instance().Apollo_GetLocalizedTabNames();
                DataTable dtApolloResourcesTable = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dtApolloResources);
                foreach (DataRow dr in dtApolloResourcesTable.Rows)
                {
                    dictApolloResources.Add(dr["TabID"] + "::" + dr["Locale"], dr["TabName"].ToString());
                }

                DateTime expireDate = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_Plugin_Apollo_Resources] == null)
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_Plugin_Apollo_Resources, dictApolloResources, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                if (dictApolloResources.ContainsKey(pName))
                {
                    return dictApolloResources[pName];
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the extra parameters recorded for a parsed URL by AddAdditionalUrlRewriteParams.
        /// Both methods use the same fixed cache key. With no entry, or no match for the URL, it
        /// returns "".
        /// </summary>
        public static string GetAdditionalUrlRewriteParams(string parsedUrl)
        {
            Dictionary<string, string> dictAdditionalUrlRewriteParams = new Dictionary<string, string>();
            string key = parsedUrl;
            if (HttpContext.Current.Cache["test_test_test"] != null)
            {
                dictAdditionalUrlRewriteParams = (Dictionary<string, string>)HttpContext.Current.Cache["test_test_test"];
                // The add method writes to this dictionary in place, so reads lock the same object
                // to avoid seeing it mid-update.
                lock (dictAdditionalUrlRewriteParams)
                {
                    if (dictAdditionalUrlRewriteParams.ContainsKey(key))
                    {
                        return dictAdditionalUrlRewriteParams[key];
                    }
                    else
                        return "";
                }
            }
            else
                return "";
        }

        /// <summary>
        /// Records or replaces the parameters for a parsed URL. The first call creates the
        /// dictionary and caches it for 15 minutes. Later adds do not extend that time, so all
        /// entries vanish together when it expires.
        /// </summary>
        public static void AddAdditionalUrlRewriteParams(string parsedUrl, string additionalParams)
        {
            Dictionary<string, string> dictAdditionalUrlRewriteParams = new Dictionary<string, string>();
            string key = parsedUrl;
            if (HttpContext.Current.Cache["test_test_test"] != null)
            {
                dictAdditionalUrlRewriteParams = (Dictionary<string, string>)HttpContext.Current.Cache["test_test_test"];
                lock (dictAdditionalUrlRewriteParams)
                {
                    if (!dictAdditionalUrlRewriteParams.ContainsKey(key))
                    {
                        dictAdditionalUrlRewriteParams.Add(parsedUrl, additionalParams);
                    }
                    else
                    {
                        // Remove followed by Add overwrites the value: storing "x" and then "y"
                        // for one URL leaves "y".
                        dictAdditionalUrlRewriteParams.Remove(key);
                        dictAdditionalUrlRewriteParams.Add(parsedUrl, additionalParams);
                    }
                }
            }
            else
            {
                // The new dictionary holds only this entry. If another request cached a dictionary
                // first, Add keeps that one and this dictionary is not stored.
                dictAdditionalUrlRewriteParams.Add(parsedUrl, additionalParams);
                DateTime expireDate = DateTime.Now.AddMinutes(15);
                if (HttpContext.Current.Cache["test_test_test"] == null)
                    HttpContext.Current.Cache.Add("test_test_test", dictAdditionalUrlRewriteParams, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
            }
        }

        /// <summary>
        /// Builds a flag for every portal saying whether the language parameter goes into URLs,
        /// read from that portal's settings XML file. Portals without a file default to true. On a
        /// fresh load an id absent from the portal list gives true, but on a cache hit the same id
        /// falls through and gives false.
        /// </summary>
        public static bool ReturnAddLangParamForPortal(int portalId)
        {
            Dictionary<string, bool> dictPortalAddLangSettings = new Dictionary<string, bool>();
            string key = portalId.ToString();
            if (HttpContext.Current.Cache["Norderel_Plugin_Lang_Portal_Settings"] != null)
            {
                dictPortalAddLangSettings = (Dictionary<string, bool>)HttpContext.Current.Cache["Norderel_Plugin_Lang_Portal_Settings"];
                if (dictPortalAddLangSettings.ContainsKey(key))
                {
                    return dictPortalAddLangSettings[key];
                }
            }
            else
            {
                bool addLangToURL = true;
                PortalController pc = new PortalController();
                foreach (PortalInfo pi in pc.GetPortals())
                {
                    bool portalAddLangToURL = true;
                    // The path is under the application root; for example, portal 3 reads
                    // Config\portal_settings_3.xml in that folder.
                    string url = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + pi.PortalID + ".xml";
                    if (File.Exists(url))
                    {
                        PortalConfiguration conf = new PortalConfiguration();
                        // Each file is deserialized once per load. A file that cannot be
                        // deserialized throws, and nothing is cached.
                        conf = (PortalConfiguration)deserialize(url, conf);
                        portalAddLangToURL = conf.EnableLanguageParameterInUrls;
                    }
                    string portalKey = pi.PortalID.ToString();
                    // This guard keeps the first value if a portal id appears twice in the list.
                    if (!dictPortalAddLangSettings.ContainsKey(portalKey))
                        dictPortalAddLangSettings.Add(portalKey, portalAddLangToURL);
                }

                // With a 15-minute expiry, changes to the XML files are picked up within that
                // window.
                DateTime expireDate = DateTime.Now.AddMinutes(15);
                if (HttpContext.Current.Cache["Norderel_Plugin_Lang_Portal_Settings"] == null)
                    HttpContext.Current.Cache.Add("Norderel_Plugin_Lang_Portal_Settings", dictPortalAddLangSettings, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                if (dictPortalAddLangSettings.ContainsKey(key))
                    addLangToURL = dictPortalAddLangSettings[key];
                return addLangToURL;
            }
            return false;
        }

        /// <summary>
        /// Uses o only for its runtime type and returns a new object read from the file. DTDs are
        /// ignored and no XML resolver is set, so no external resources are fetched while reading.
        /// </summary>
        private static object deserialize(string file, object o)
        {
            XmlSerializer x = new XmlSerializer(o.GetType());
            StreamReader sr = File.OpenText(file);
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            o = x.Deserialize(XmlReader.Create(sr, settings));
            sr.Close();
            return o;
        }

        /// <summary>
        /// Runs the same per-portal file scan as ReturnAddLangParamForPortal, but reads
        /// FormatOfLanguageStringInURL and defaults to "" for portals without a file. It uses its
        /// own cache entry, and an unknown id returns "" on both paths.
        /// </summary>
        public static string ReturnFormatOfLanguageStringInURL(int portalId)
        {
            Dictionary<string, string> dictPortalLanguageUrlStringFormat = new Dictionary<string, string>();
            string key = portalId.ToString();
            if (HttpContext.Current.Cache["Norderel_Plugin_FormatOfLanguageStringInURL"] != null)
            {
                dictPortalLanguageUrlStringFormat = (Dictionary<string, string>)HttpContext.Current.Cache["Norderel_Plugin_FormatOfLanguageStringInURL"];
                if (dictPortalLanguageUrlStringFormat.ContainsKey(key))
                {
                    return dictPortalLanguageUrlStringFormat[key];
                }
            }
            else
            {
                string languageUrlStringFormat = "";
                PortalController pc = new PortalController();
                foreach (PortalInfo pi in pc.GetPortals())
                {
                    string portalLanguageUrlStringFormat = "";
                    string url = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\portal_settings_" + pi.PortalID + ".xml";
                    if (File.Exists(url))
                    {
                        PortalConfiguration conf = new PortalConfiguration();
                        conf = (PortalConfiguration)deserialize(url, conf);
                        portalLanguageUrlStringFormat = conf.FormatOfLanguageStringInURL;
                    }
                    string portalKey = pi.PortalID.ToString();
                    if (!dictPortalLanguageUrlStringFormat.ContainsKey(portalKey))
                        dictPortalLanguageUrlStringFormat.Add(portalKey, portalLanguageUrlStringFormat);
                }

                DateTime expireDate = DateTime.Now.AddMinutes(15);
                if (HttpContext.Current.Cache["Norderel_Plugin_FormatOfLanguageStringInURL"] == null)
                    HttpContext.Current.Cache.Add("Norderel_Plugin_FormatOfLanguageStringInURL", dictPortalLanguageUrlStringFormat, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);

                if (dictPortalLanguageUrlStringFormat.ContainsKey(key))
                    languageUrlStringFormat = dictPortalLanguageUrlStringFormat[key];
                return languageUrlStringFormat;
            }
            return "";
        }

        /// <summary>
        /// Limits the database rebuild check by caching a flag for 30 seconds; while the flag
        /// exists, nothing is queried. Once it expires, the next call asks the database, and a true
        /// answer drops the category names, product names and resources entries so their next
        /// lookups reload. Requests arriving together while the flag is absent may each query.
        /// </summary>
        public static bool GetNorderelRebuildCache()
        {
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_RebuildCache_Cache] != null)
            {
                return Convert.ToBoolean(HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_RebuildCache_Cache]);
            }
            else
            {
                //Rebuilding cache...
                if (DataProvider.Instance().ZalneLix_Norderel_Update_RebuildCache())
                {
                    HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NORDEREL_CategoryNames_Cache);
                    HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NORDEREL_ProductsNames_Cache);
                    HttpContext.Current.Cache.Remove(Consts._c_ZALNELIX_NorderelPlugin_CacheResources);
                }

                // Thirty seconds is far shorter than the 60-minute data entries, so a flagged
                // rebuild reaches those cached sets within about half a minute.
                DateTime expireDate = DateTime.Now.AddSeconds(30);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_NORDEREL_RebuildCache_Cache] == null)
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_NORDEREL_RebuildCache_Cache, false, null, expireDate, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.High, null);
            }
            return false;
        }
    }
}
