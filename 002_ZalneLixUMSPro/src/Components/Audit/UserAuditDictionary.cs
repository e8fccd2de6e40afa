/*
 * Keeps each portal's audit settings in the ASP.NET cache as one dictionary, stored under a single
 * cache key and keyed by portal id as a string. GetUserAuditSettings removes the cached entry when
 * the current request carries a parameter whose name equals that key. It then builds a dictionary
 * from each portal's XML settings file and caches it only if the key is empty. Finally it indexes
 * the cached dictionary by portal id. UserAuditSettings reads and writes its own XML file and
 * falls back to all-false defaults when the file is missing. The static ItemRemoved flag reports
 * whether the cache has dropped the entry.
 */
using DotNetNuke.Entities.Portals;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DotNetNuke.Abstractions.Portals;
using System.IO;
using System.Web;
using System.Web.Caching;
// ReSharper disable RedundantBlankLines

namespace ZalneLix.UMS_Pro.Components.Audit
{
    public class UserAuditDictionary
    {
        /// <summary>
        /// Static, so every instance and request shares it. It is reset to false on each
        /// AddTabsDictionaryToCache call and set to true by the removal callback.
        /// </summary>
        private static bool _itemRemoved;
        // ReSharper disable once NotAccessedField.Local
        private static CacheItemRemovedReason _reason;
        /// <summary>
        /// Assigned in AddTabsDictionaryToCache and handed to the cache so eviction can reach
        /// RemovedTabsDictionaryCollectionCallback.
        /// </summary>
        private CacheItemRemovedCallback _onRemove;

        public UserAuditDictionary()
        {
            _onRemove = null;
        }

        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }

        /// <summary>
        /// Stores the dictionary only when nothing is cached under the key; otherwise the argument
        /// is discarded. The entry uses a 60-minute absolute expiry, no sliding expiry and high
        /// priority. The flag is reset before the HttpContext check, so it is cleared even when
        /// there is no request and nothing gets cached.
        /// </summary>
        public void AddTabsDictionaryToCache(Dictionary<string, UserAuditSettings> settingsDictionary)
        {
            _itemRemoved = false;
            _onRemove = RemovedTabsDictionaryCollectionCallback;
            var absExpire = DateTime.Now.AddMinutes(60);

            if (HttpContext.Current == null) return;

            if (HttpContext.Current.Cache[Consts._c_Cache_UsersAudit] == null)
            {
                HttpContext.Current.Cache.Add(
                    Consts._c_Cache_UsersAudit,
                    settingsDictionary,
                    null,
                    absExpire,
                    System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.High,
                    _onRemove
                    );
            }
        }

        /// <summary>
        /// The ASP.NET cache calls this when the entry is removed, expires or is evicted; it
        /// records that this happened and why.
        /// </summary>
        public void RemovedTabsDictionaryCollectionCallback(
            string k,
            object v,
            CacheItemRemovedReason r)
        {
            _itemRemoved = true;
            _reason = r;
        }

        /// <summary>
        /// Makes one entry per portal returned by the portal controller. For portal 0 the key is
        /// "0", and the file name is the settings-file constant followed by "0". If a portal id
        /// repeats, the first loaded settings are kept.
        /// </summary>
        public static Dictionary<string, UserAuditSettings> CreateDictionary()
        {
            Dictionary<string, UserAuditSettings> dictionary = new Dictionary<string, UserAuditSettings>();
            IPortalController portalController = new PortalController();

            foreach (IPortalInfo pi in portalController.GetPortals())
            {
                UserAuditSettings settings = UserAuditSettings.LoadSettings(
                Consts._c_file_UsersAuditSettings + pi.PortalId);

                if (!dictionary.ContainsKey(pi.PortalId.ToString()))
                {
                    dictionary.Add(pi.PortalId.ToString(), settings);
                }
            }
            return dictionary;
        }

        /// <summary>
        /// CreateDictionary reads every portal's file on each call, but its result is cached only
        /// when no entry exists. The lookup uses pPortalId.ToString(), so an id with no entry makes
        /// the Dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public static UserAuditSettings GetUserAuditSettings(int pPortalId)
        {
            bool isItemRemoved = false;
            // check whether the request asks for the cached settings to be refreshed
            if (HttpContext.Current != null)
            {
                // Request.Params merges query string, form, cookie and server variables; only the
                // parameter's presence matters, not its value.
                isItemRemoved = HttpContext.Current.Request.Params[Consts._c_Cache_UsersAudit] != null;
            }

            if (isItemRemoved)
            {
                HttpContext.Current.Cache.Remove(Consts._c_Cache_UsersAudit);
            }

            UserAuditDictionary userAuditDictionaries = new UserAuditDictionary();
            userAuditDictionaries.AddTabsDictionaryToCache(CreateDictionary());

            return ((Dictionary<string, UserAuditSettings>)HttpContext.Current.Cache[Consts._c_Cache_UsersAudit])[pPortalId.ToString()];

        }
    }

    /// <summary>
    /// XmlSerializer needs the public parameterless constructor and public read/write properties
    /// defined below.
    /// </summary>
    [Serializable]
    public class UserAuditSettings
    {
        public int PortalId { get; set; }
        public bool EnableFirstName { get; set; }
        public bool EnableLastName { get; set; }
        public bool EnableDisplayName { get; set; }
        public bool EnableEmail { get; set; }

        /// <summary>
        /// These are the values LoadSettings returns when no settings file exists.
        /// </summary>
        public UserAuditSettings()
        {
            PortalId = -1;
            EnableFirstName = false;
            EnableLastName = false;
            EnableDisplayName = false;
            EnableEmail = false;
        }

        /// <summary>
        /// Maps the settings folder constant + "/" + fileName + ".xml" to a physical path and
        /// deserializes it, or returns defaults when the file is absent.
        /// </summary>
        public static UserAuditSettings LoadSettings(string fileName)
        {
            string path = HttpContext.Current.Server.MapPath(Consts._c_path_UsersAuditSettings + "/" + fileName + ".xml");
            if (File.Exists(path))
            {
                XmlSerializer xs = new XmlSerializer(typeof(UserAuditSettings));
                FileStream sr = File.OpenRead(path);
                UserAuditSettings obj = (UserAuditSettings)xs.Deserialize(sr);
                sr.Close();
                return obj;
            }

            return new UserAuditSettings();
        }

        /// <summary>
        /// Writes to the same path LoadSettings reads: it deletes any old file, creates the folder
        /// if needed, then serializes this instance.
        /// </summary>
        public void SaveSettings(string fileName)
        {
            string path = HttpContext.Current.Server.MapPath(Consts._c_path_UsersAuditSettings + "/" + fileName + ".xml");
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            FileStream sw = File.Create(path);
            XmlSerializer xs = new XmlSerializer(typeof(UserAuditSettings));
            xs.Serialize(sw, this);
            sw.Close();
        }
    }
}
