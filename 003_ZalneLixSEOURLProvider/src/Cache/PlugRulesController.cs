/*
 * Stores a dictionary of string-to-string plug rules in the current request's ASP.NET cache under
 * a fixed key until an absolute time, and notes its removal in static fields that all instances
 * share.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.Cache
{
    public class PlugRulesController
    {
        private static bool _itemRemoved;
        private static CacheItemRemovedReason _reason;
        private CacheItemRemovedCallback _onRemove;

        public PlugRulesController()
        {
            _onRemove = null;
        }

        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }

        public void AddPlugRulesCollectionToCache(Dictionary<string, string> dictPlugRules, int cacheTimeout)
        {
            // Reset before adding so ItemRemoved reads false until the cache next drops the entry,
            // even when no add happens below.
            _itemRemoved = false;
            _onRemove = RemovedPlugRulesCollectionCallback;
            // cacheTimeout is in minutes; a value of 0 or less puts the expiry at the moment of
            // the call or before it.
            DateTime dt = DateTime.Now.AddMinutes(cacheTimeout);

            // An existing entry is left alone, so a newer dictionary passed while one is cached is
            // not stored.
            if (HttpContext.Current.Cache[Consts._c_Plug_DICTIONARY_CACHE] == null)
            {
                HttpContext.Current.Cache.Add(Consts._c_Plug_DICTIONARY_CACHE, dictPlugRules,
                                          null, dt,
                                          TimeSpan.Zero, CacheItemPriority.High, _onRemove);
            }
        }

        public void RemovedPlugRulesCollectionCallback(string k,
                                                    object v,
                                                    CacheItemRemovedReason r)
        {
            _itemRemoved = true;
            _reason = r;
            bool _LogOn = UtilsConfig.IsLoggingOn();
        }
    }
}
