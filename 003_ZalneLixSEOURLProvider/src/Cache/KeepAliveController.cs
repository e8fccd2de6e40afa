using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Caching;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Utils.KeepAlive;
using DotNetNuke.Services.Log.EventLog;

namespace ZalneLix.SEO.URLProvider.Cache
{
    /// <summary>
    /// Uses a cache entry as a timer: each removal re-adds the entry and pings the site.
    /// </summary>
    public class KeepAliveController
    {
        private static bool _itemRemoved;
        private static CacheItemRemovedReason _reason;
        private CacheItemRemovedCallback _onRemove;
        // Removes the entry when it is due (see AddKeepAliveToCache).
        private static readonly Timer _expiry = new Timer(delegate { HttpRuntime.Cache.Remove(Consts._c_KEEPALIVE_CACHE); });

        public KeepAliveController()
        {
            _onRemove = null;
        }

        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }

        public void AddKeepAliveToCache()
        {
            _itemRemoved = false;
            _onRemove = RemovedKeepAliveCallback;

            // Ten minutes applies when no global settings file exists.
            int _cacheTimeout = 10;
            var _gc = new GlobalConfiguration();
            string _filename = UtilsConfig.ReturnGlobalSettingsFileName();
            if (File.Exists(_filename))
            {
                _gc = (GlobalConfiguration)UtilsConfig.Deserialize(_filename, _gc);
                _cacheTimeout = _gc.KeepAliveRequestMinutes;
            }


            // HttpRuntime.Cache, unlike HttpContext.Current.Cache, works in the removal callback
            // where there is no request. Mono's cache calls the callback of an expired entry inside
            // its lock, where adding to the cache breaks that lock, and may not start its expiry
            // timer again: the entry does not expire, the timer removes it when due, after a minute at the soonest (0 or
            // fewer minutes would make it due at once, again and again).
            if (HttpRuntime.Cache.Add(Consts._c_KEEPALIVE_CACHE, _cacheTimeout,
                                      null, System.Web.Caching.Cache.NoAbsoluteExpiration,
                                      TimeSpan.Zero, CacheItemPriority.High, _onRemove) == null)
            {
                _expiry.Change(TimeSpan.FromMinutes(Math.Max(_cacheTimeout, 1)), TimeSpan.FromMilliseconds(-1));
            }
        }

        public void RemovedKeepAliveCallback(string k,
                                                object v,
                                                CacheItemRemovedReason r)
        {
            _itemRemoved = true;
            _reason = r;
            if (UtilsConfig.IsLoggingOn())
            {
                var objEL = new EventLogController();
                var objEV = new LogInfo { LogTypeKey = "HOST_ALERT" };

                objEV.AddProperty("ZalneLix.SEO.URLProvider.Message", "KeepAlive Removed.  Reason: " + _reason);
                objEL.AddLog(objEV);
            }
            // Re-adding first restarts the timer even if the ping then throws.
            AddKeepAliveToCache();
            KeepAlive.DoKeepAlive("");

        }
    }

}
