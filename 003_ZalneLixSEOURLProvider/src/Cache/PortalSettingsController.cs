/*
 * Caches the portal settings dictionary in the current request's ASP.NET cache until a fixed time
 * after the call. When the cache drops it, a static flag and reason are set and, with logging on,
 * a host alert event records the reason. High priority makes the entry less likely to be evicted
 * under memory pressure than lower-priority entries.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using ZalneLix.SEO.URLProvider.Config;
using DotNetNuke.Services.Log.EventLog;

namespace ZalneLix.SEO.URLProvider.Cache
{
    public class PortalSettingsController
    {
        private static bool _itemRemoved;
        private static CacheItemRemovedReason _reason;
        private CacheItemRemovedCallback _onRemove;

        public PortalSettingsController()
        {
            _onRemove = null;
        }

        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }

        public void AddPortalSettingsCollectionToCache(Dictionary<string, object> dictPortalSettings, int cacheTimeout)
        {
            _itemRemoved = false;
            _onRemove = RemovedPortalSettingsCollectionCallback;
            // cacheTimeout counts minutes from the call; for example, 60 keeps the entry for one
            // hour at most.
            DateTime dt = DateTime.Now.AddMinutes(cacheTimeout);

            // If the key already holds an entry, the new dictionary is dropped and no callback is
            // attached, though the flag was still reset above.
            if (HttpContext.Current.Cache[Consts._c_PORTAL_SETTINGS_DICTIONARY_CACHE] == null)
            {
                HttpContext.Current.Cache.Add(Consts._c_PORTAL_SETTINGS_DICTIONARY_CACHE, dictPortalSettings,
                                          null, dt,
                                          TimeSpan.Zero, CacheItemPriority.High, _onRemove);
            }
        }
        public void RemovedPortalSettingsCollectionCallback(string k,
                                                    object v,
                                                    CacheItemRemovedReason r)
        {
            _itemRemoved = true;
            _reason = r;
            if (UtilsConfig.IsLoggingOn())
            {
                var objEL = new EventLogController();
                var objEV = new LogInfo {LogTypeKey = "HOST_ALERT"};

                objEV.AddProperty("ZalneLix.SEO.URLProvider.Message", string.Format("Portals Settings collection Removed.  Reason: {0}", _reason));
                objEL.AddLog(objEV);
            }
        }
    }
}
