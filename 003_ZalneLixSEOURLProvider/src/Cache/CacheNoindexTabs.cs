using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;

namespace ZalneLix.SEO.URLProvider.Cache
{
    /// <summary>
    /// The pages marked noindex on the noindex settings screen (table ZalneLix_SEOUP_TabsNoIndex),
    /// kept in the cache under Consts._c_ZALNELIX_SEOEUP_tabNoindex_Cache. The screen removes that
    /// entry when the marks change, so the next request reads them again.
    /// </summary>
    public class CacheNoindexTabs
    {
        // Minutes that the set stays cached when nothing removes it.
        private const int _c_CacheTimeout = 60;

        public static bool IsTabNoindexed(int tabId)
        {
            if (tabId < 0)
            {
                return false;
            }
            return getNoindexTabs().ContainsKey(tabId);
        }

        /// <summary>
        /// Tab ids of every portal whose row has IsNoindex set.
        /// </summary>
        private static Dictionary<int, bool> getNoindexTabs()
        {
            Dictionary<int, bool> noindexTabs = HttpRuntime.Cache[Consts._c_ZALNELIX_SEOEUP_tabNoindex_Cache] as Dictionary<int, bool>;
            if (noindexTabs != null)
            {
                return noindexTabs;
            }

            noindexTabs = new Dictionary<int, bool>();
            TabsNoIndexController controller = new TabsNoIndexController();
            foreach (TabsNoIndexInfo tab in controller.GetAll())
            {
                if (tab.IsNoindex && !noindexTabs.ContainsKey(tab.TabID))
                {
                    noindexTabs.Add(tab.TabID, true);
                }
            }

            HttpRuntime.Cache.Insert(Consts._c_ZALNELIX_SEOEUP_tabNoindex_Cache, noindexTabs, null,
                                     DateTime.Now.AddMinutes(_c_CacheTimeout), System.Web.Caching.Cache.NoSlidingExpiration);
            return noindexTabs;
        }
    }
}
