/*
 * Puts the plugins dictionary into the current request's ASP.NET cache under one key with an
 * absolute expiry. On removal it sets a static flag and, when logging is on, writes a host alert
 * event naming the removal reason. The flag and reason are static, so all instances share them,
 * while the callback delegate is held per instance.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using ZalneLix.SEO.URLProvider.Config;
using DotNetNuke.Services.Log.EventLog;

namespace ZalneLix.SEO.URLProvider.Cache
{
    public class PluginsCacheController
    {
        private static bool _itemRemoved;
        private static CacheItemRemovedReason _reason;
        private CacheItemRemovedCallback _onRemove;

        public PluginsCacheController()
        {
            _onRemove = null;
        }

        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }

        public void AddPluginsCollectionToCache(Dictionary<string, object> dictPlugins, int cacheTimeout)
        {
            _itemRemoved = false;
            _onRemove = RemovedPluginsCollectionCallback;
            // Example: cacheTimeout 15 at 09:00 gives an absolute expiry of 09:15; reads do not
            // extend it, since sliding expiration is TimeSpan.Zero.
            DateTime dt = DateTime.Now.AddMinutes(cacheTimeout);

            if (HttpContext.Current.Cache[Consts._c_PLUGINS_DICTIONARY_CACHE] == null)
            {
                HttpContext.Current.Cache.Add(Consts._c_PLUGINS_DICTIONARY_CACHE, dictPlugins,
                                          null, dt,
                                          TimeSpan.Zero, CacheItemPriority.High, _onRemove);
            }
        }

        public void RemovedPluginsCollectionCallback(string k,
                                                    object v,
                                                    CacheItemRemovedReason r)
        {
            _itemRemoved = true;
            _reason = r;
            // The reason logged tells expiry apart from removal, replacement or memory pressure,
            // as CacheItemRemovedReason defines.
            if (UtilsConfig.IsLoggingOn())
            {
                var objEL = new EventLogController();
                var objEV = new LogInfo {LogTypeKey = "HOST_ALERT"};

                objEV.AddProperty("ZalneLix.SEO.URLProvider.Message", string.Format("Plugins collection Removed.  Reason: {0}", _reason));
                objEL.AddLog(objEV);
            }
        }
    }
}
