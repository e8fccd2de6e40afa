/*
 * Looks up a DotNetNuke tab by id through a dictionary of all tabs kept in the ASP.NET cache,
 * loading every tab from TabController when the cache entry is missing.
 */
using System;

using DotNetNuke.Entities.Tabs;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.Caching;

namespace ZalneLix.CB.SEOUP.Plugin.Utils
{
    public abstract class CacheUtils
    {

        public static DotNetNuke.Entities.Tabs.TabInfo GetTab(int tabId)
        {
            Dictionary<string, TabInfo> localcache_Tabs = new Dictionary<string, TabInfo>();
            string keyTabId = tabId.ToString();
            // When the dictionary is already cached, a missing id does not trigger a reload; it
            // falls through to the blank TabInfo at the end until the entry expires.
            if (HttpContext.Current.Cache[Consts._c_ZALNELIX_CB_CacheTabs] != null)
            {
                localcache_Tabs = (Dictionary<string, TabInfo>)HttpContext.Current.Cache[Consts._c_ZALNELIX_CB_CacheTabs];
                if (localcache_Tabs.ContainsKey(keyTabId))
                {
                    return localcache_Tabs[keyTabId];
                }
            }
            else
            {
                TabController tabCtrl = new DotNetNuke.Entities.Tabs.TabController();
                foreach (TabInfo i in tabCtrl.GetAllTabs())
                {
                    localcache_Tabs.Add(i.TabID.ToString(), i);
                }

                DateTime dtCacheExpire = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[Consts._c_ZALNELIX_CB_CacheTabs] == null)
                {
                    // Absolute expiry 60 minutes from now, no sliding expiry (TimeSpan.Zero), and
                    // high priority against eviction.
                    HttpContext.Current.Cache.Add(Consts._c_ZALNELIX_CB_CacheTabs, localcache_Tabs, null,
                        dtCacheExpire, TimeSpan.Zero, CacheItemPriority.High, null);
                }
                if (localcache_Tabs.ContainsKey(keyTabId))
                {
                    return localcache_Tabs[keyTabId];
                }
            }
            // An unknown id yields an empty TabInfo rather than null.
            return new TabInfo();
        }
    }
}
