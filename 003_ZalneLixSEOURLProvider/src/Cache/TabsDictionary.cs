/*
 * Keeps three values in the ASP.NET application cache, each under its own key from Consts: a
 * string-to-string tab dictionary, a dictionary of RedirectRulesInfo, and a rebuild flag. Each has
 * an absolute expiry of CacheTimeout minutes from the portal settings. Every add method stores its
 * value only when the key is empty, and all of them register the same removal callback. That
 * callback raises a static flag and, when logging is on, writes a host alert event. Because the
 * flag and reason are static, all instances and all three keys share them: any add resets
 * ItemRemoved to false, and any removal sets it true.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;

using DotNetNuke.Services.Log.EventLog;

using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Data;

namespace ZalneLix.SEO.URLProvider.Cache
{
    public class TabsDictionary
    {
        #region Private Static Members

        /// <summary>
        /// Shared by every instance and every key; read from outside through ItemRemoved.
        /// </summary>
        private static bool _itemRemoved;
        private static CacheItemRemovedReason _reason;

        #endregion

        #region Constructors

        public TabsDictionary()
		{
			this._onRemove = null;
		}

        #endregion

        #region Private Members

        private CacheItemRemovedCallback _onRemove;

		#endregion
		
		#region Public Properties

        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }

		#endregion

		#region Public Methods

        public void AddTabsDictionaryToCache(Dictionary<string, string> tabsDictionary, DNNFriendlyUrl pSettings)
		{
			_itemRemoved = false;
			this._onRemove = new CacheItemRemovedCallback(this.RemovedTabsDictionaryCollectionCallback);

			// Absolute expiry: with CacheTimeout 20, an entry added at minute 0 leaves the cache
			// at minute 20 however often it is read, because the sliding window is TimeSpan.Zero.
			var expirationDate = System.DateTime.Now.AddMinutes(pSettings.CacheTimeout);
			// An entry already under the key is kept as it is, so the passed dictionary is not
			// stored and the callback built above is not attached to anything.
			if (HttpContext.Current.Cache[Consts._c_TABS_DICTIONARY_CACHE] == null)
			{
				HttpContext.Current.Cache.Add(
					Consts._c_TABS_DICTIONARY_CACHE,
					tabsDictionary,
					null,
					expirationDate,
					System.TimeSpan.Zero,
					CacheItemPriority.High,
					this._onRemove);
			}
		}

        public void AddTabsStatus200DictionaryToCache(Dictionary<string, RedirectRulesInfo> tabsDictionary, DNNFriendlyUrl pSettings)
        {
            _itemRemoved = false;
            this._onRemove = new CacheItemRemovedCallback(this.RemovedTabsDictionaryCollectionCallback);

            var expirationDate = System.DateTime.Now.AddMinutes(pSettings.CacheTimeout);

            if (HttpContext.Current.Cache[Consts._c_TABS_STATUS_200_DICTIONARY_CACHE] == null)
            {
                HttpContext.Current.Cache.Add(
                    Consts._c_TABS_STATUS_200_DICTIONARY_CACHE,
                    tabsDictionary,
                    null,
                    expirationDate,
                    System.TimeSpan.Zero,
                    CacheItemPriority.High,
                    this._onRemove);
            }
        }

        public void AddNeedRebuildToCache(bool needRebuild, DNNFriendlyUrl pSettings)
        {
            _itemRemoved = false;
            this._onRemove = new CacheItemRemovedCallback(this.RemovedTabsDictionaryCollectionCallback);

            var expirationDate = System.DateTime.Now.AddMinutes(pSettings.CacheTimeout);

            if (HttpContext.Current.Cache[Consts._c_NEED_REBUILD_CACHE] == null)
            {
                HttpContext.Current.Cache.Add(
                    Consts._c_NEED_REBUILD_CACHE,
                    needRebuild,
                    null,
                    expirationDate,
                    System.TimeSpan.Zero,
                    CacheItemPriority.High,
                    this._onRemove);
            }
        }

		#endregion

		#region Private Methods

        /// <summary>
        /// Runs when the entry leaves the cache for any reason, including expiry, explicit removal
        /// or memory pressure. The reason is kept in a static field and written into the log
        /// message, whichever of the three keys was removed.
        /// </summary>
        public void RemovedTabsDictionaryCollectionCallback(string k, object v, CacheItemRemovedReason r)
		{
			_itemRemoved = true;
			_reason = r;

			if (UtilsConfig.IsLoggingOn())
			{
				var logController = new EventLogController();
				var logInfo = new LogInfo {LogTypeKey = "HOST_ALERT"};
			    logInfo.AddProperty("ZalneLix.SEO.URLProvider.Message", "Tabs dictionary Removed.  Reason: " + _reason);
				logController.AddLog(logInfo);
			}
		}

		#endregion
	}
}
