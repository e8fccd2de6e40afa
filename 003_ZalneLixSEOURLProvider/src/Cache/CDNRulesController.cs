/*
 * Caches a dictionary of CDN rule lists in the current request's ASP.NET cache under one fixed key
 * with an absolute expiry, and records in static fields when the cache drops it. ItemRemoved
 * exposes that flag to any caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.Cache
{
    public class CDNRulesController
    {
        /// <summary>
        /// Shared by every instance: cleared on each add attempt and set by the removal callback.
        /// </summary>
        private static bool _itemRemoved;
        private static CacheItemRemovedReason _reason;
        private CacheItemRemovedCallback _onRemove;

        public CDNRulesController()
        {
            _onRemove = null;
        }

        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }

        public void AddCDNRulesCollectionToCache(Dictionary<string, ArrayList> dictCDNRules, int cacheTimeout)
        {
            _itemRemoved = false;
            _onRemove = RemovedCDNRulesCollectionCallback;
            // Example: cacheTimeout 30 at 10:00 expires the entry at 10:30; TimeSpan.Zero below
            // means reads never push the expiry back.
            DateTime dt = DateTime.Now.AddMinutes(cacheTimeout);

            // Cache.Add never replaces an existing entry, so when one is present nothing is added
            // and this callback is not attached to it.
            if (HttpContext.Current.Cache[Consts._c_CDN_DICTIONARY_CACHE] == null)
            {
                HttpContext.Current.Cache.Add(Consts._c_CDN_DICTIONARY_CACHE, dictCDNRules,
                                          null, dt,
                                          TimeSpan.Zero, CacheItemPriority.High, _onRemove);
            }
        }

        public void RemovedCDNRulesCollectionCallback(string k,
                                                     object v,
                                                     CacheItemRemovedReason r)
        {
            _itemRemoved = true;
            _reason = r;
            bool _LogOn = UtilsConfig.IsLoggingOn();
        }
    }
}
