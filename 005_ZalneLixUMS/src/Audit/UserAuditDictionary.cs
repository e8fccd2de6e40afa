/*
 * Keeps the per-portal UserAuditSettings in the ASP.NET cache as one dictionary keyed by the
 * portal id as text, built by loading each portal's settings file. GetUserAuditSettings builds and
 * caches the dictionary on first use. It rebuilds the dictionary when asked for a portal that is
 * missing, so portals added later are picked up. The cache entry expires 60 minutes after it is
 * added, and the removal callback records this in static fields shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Web.Caching;
using System.Web;

namespace ZalneLix.UMS.Audit
{
    public class UserAuditDictionary
    {
        #region Private Fields
        /// <summary>
        /// Shared across all instances; set by the removal callback and reset each time the
        /// dictionary is added.
        /// </summary>
        private static bool _itemRemoved;
        private static CacheItemRemovedReason _reason;
        #endregion

        #region Private Properties
        private CacheItemRemovedCallback onRemove;
        #endregion

        #region Constructors
        public UserAuditDictionary()
        {
            onRemove = null;
        }
        #endregion

        #region Public Methods
        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }
        /// <summary>
        /// The add happens only when no entry exists under the key, so an existing dictionary is
        /// not replaced; to replace it, a caller must remove it first, as GetUserAuditSettings
        /// does.
        /// </summary>
        public void AddTabsDictionaryToCache(Dictionary<string, UserAuditSettings> settingsDictionary)
        {
            _itemRemoved = false;
            onRemove = new CacheItemRemovedCallback(RemovedTabsDictionaryCollectionCallback);
            DateTime absoluteExpiration = DateTime.Now.AddMinutes(60);

            if (HttpContext.Current.Cache[Tools.Consts._c_Cache_UsersAudit] == null)
            {
                HttpContext.Current.Cache.Add(Tools.Consts._c_Cache_UsersAudit,
                                    settingsDictionary,
                                    null,
                                    absoluteExpiration,
                                    System.Web.Caching.Cache.NoSlidingExpiration,
                                    System.Web.Caching.CacheItemPriority.High,
                                    onRemove);
            }

        }

        /// <summary>
        /// Called by the cache when the entry expires or is removed for any reason, including the
        /// explicit Remove in GetUserAuditSettings.
        /// </summary>
        public void RemovedTabsDictionaryCollectionCallback(String k, Object v, CacheItemRemovedReason r)
        {
            _itemRemoved = true;
            _reason = r;
        }
        #endregion

        public static Dictionary<string, Audit.UserAuditSettings> CreateDictionary()
        {
            Dictionary<string, Audit.UserAuditSettings> _userAuditSettingsDict = new Dictionary<string, Audit.UserAuditSettings>();

            DotNetNuke.Entities.Portals.PortalController _PortalController = new DotNetNuke.Entities.Portals.PortalController();

            Audit.UserAuditSettings _UserAuditSettings;

            foreach (DotNetNuke.Entities.Portals.PortalInfo val in _PortalController.GetPortals())
            {
                // Each portal reads a file named by the settings prefix plus its id, e.g. portal 3
                // uses the prefix followed by "3"; a missing file yields default settings.
                _UserAuditSettings = Audit.UserAuditSettings.LoadSettings(Tools.Consts._c_file_UsersAuditSettings + val.PortalID);
                // Guards Dictionary.Add, which would throw on a repeated portal id.
                if(!_userAuditSettingsDict.ContainsKey(val.PortalID.ToString()))
                _userAuditSettingsDict.Add(val.PortalID.ToString(), _UserAuditSettings);
            }
            return _userAuditSettingsDict;
        }

        public static Audit.UserAuditSettings GetUserAuditSettings(int pPortalId)
        {
            if (System.Web.HttpContext.Current.Cache[Tools.Consts._c_Cache_UsersAudit] == null)
            {
                UserAuditDictionary _ua = new UserAuditDictionary();
                _ua.AddTabsDictionaryToCache(UserAuditDictionary.CreateDictionary());
            }
            Dictionary<string, Audit.UserAuditSettings> _userAuditSettingsDict;
            _userAuditSettingsDict = (Dictionary<string, Audit.UserAuditSettings>)System.Web.HttpContext.Current.Cache[Tools.Consts._c_Cache_UsersAudit];
            // An id that is not in the cached dictionary makes it rebuild for all current portals;
            // an id that is still missing throws KeyNotFoundException.
            if (!_userAuditSettingsDict.ContainsKey(pPortalId.ToString()))
            {
                _userAuditSettingsDict = UserAuditDictionary.CreateDictionary();
                // The removal must come first because AddTabsDictionaryToCache skips the add while
                // an entry exists.
                System.Web.HttpContext.Current.Cache.Remove(Tools.Consts._c_Cache_UsersAudit);
                new UserAuditDictionary().AddTabsDictionaryToCache(_userAuditSettingsDict);
            }
            return _userAuditSettingsDict[pPortalId.ToString()];
        }
    }
}
