/*
 * Keeps each portal's profile audit settings in one shared ASP.NET cache entry, and reads and
 * writes them as per-portal XML files. GetProfileAuditSettings is the entry point. When the cache
 * entry is absent, it calls CreateDictionary, which loads one ProfileAuditSettings per portal
 * through LoadSettings, and passes the result to AddTabsDictionaryToCache, which stores it for an
 * hour. Lookups then read the cached dictionary by the portal id as a string. SaveSettings writes
 * a file but does not touch the cache, so GetProfileAuditSettings shows a saved change only after
 * the entry expires or is removed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.IO;
using DotNetNuke.Entities.Portals;
using System.Xml.Serialization;

namespace ZalneLix.UMS.Audit
{
    public class ProfileAuditDictionary
    {
        /// <summary>
        /// This flag is static and so shared by all instances: AddTabsDictionaryToCache sets it
        /// false and the removal callback sets it true.
        /// </summary>
        private static bool _itemRemoved;
        private static CacheItemRemovedReason _reason;
        private CacheItemRemovedCallback _onRemove;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public ProfileAuditDictionary()
        {
            _onRemove = null;
        }
        
        /// <summary>
        /// ItemRemoved
        /// </summary>
        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }
        
        /// <summary>
        /// AddTabsDictionaryToCache
        /// </summary>
        /// <param name="settingsDictionary"></param>
        public void AddTabsDictionaryToCache(Dictionary<string, ProfileAuditSettings> settingsDictionary)
        {
            // This reset runs on every call, even when the entry below already exists and nothing
            // is added.
            _itemRemoved = false;
            // The callback is bound to this instance but writes only the static fields, so a
            // removal seen through any instance changes what ItemRemoved reports.
            _onRemove = new CacheItemRemovedCallback(RemovedTabsDictionaryCollectionCallback);

            //Expire in 1 hour
            DateTime absoluteExpiration = DateTime.Now.AddMinutes(60.0);
            if (HttpContext.Current.Cache[Tools.Consts._c_Cache_ProfileAudit] == null)
            {
                // TimeSpan.Zero means no sliding expiration: the entry is dropped 60 minutes after
                // it is added, however often it is read, and the cache then invokes _onRemove.
                HttpContext.Current.Cache.Add(Tools.Consts._c_Cache_ProfileAudit, settingsDictionary, null,
                                              absoluteExpiration, TimeSpan.Zero, CacheItemPriority.High, _onRemove);
            }
        }

        /// <summary>
        /// RemovedTabsDictionaryCollectionCallback
        /// </summary>
        /// <param name="k"></param>
        /// <param name="v"></param>
        /// <param name="r"></param>
        public void RemovedTabsDictionaryCollectionCallback(String k, Object v, CacheItemRemovedReason r)
        {
            // The ASP.NET cache calls this when the entry leaves it, through expiry, explicit
            // removal or memory pressure; r says which.
            _itemRemoved = true;
            _reason = r;
        }

        /// <summary>
        /// Get all portals settings and store in a dictionary
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, ProfileAuditSettings> CreateDictionary()
        {
            var dicProfileAudits = new Dictionary<string, ProfileAuditSettings>();

            ProfileAuditSettings settings;
            var portalController = new PortalController();
            // Every portal returned gets an entry: one without a settings file still gets a
            // default object, because LoadSettings returns a fresh instance when the file is
            // missing.
            foreach (PortalInfo _portal in portalController.GetPortals())
            {
                // The file name is the settings prefix followed by the portal id; for portal 3 it
                // is the prefix plus "3". SaveSettings must be given that same name for the file
                // to be found here.
                settings = ProfileAuditSettings.LoadSettings(Tools.Consts._c_file_ProfileAuditSettings + _portal.PortalID);
                // Keys are portal ids as strings, which matches the pPortalId.ToString() lookup;
                // if an id repeats, the settings loaded first are kept.
                if (!dicProfileAudits.ContainsKey(_portal.PortalID.ToString()))
                    dicProfileAudits.Add(_portal.PortalID.ToString(), settings);
            }

            return dicProfileAudits;
        }

        /// <summary>
        /// GetProfileAuditSettings
        /// </summary>
        /// <param name="pPortalId"></param>
        /// <returns></returns>
        public static ProfileAuditSettings GetProfileAuditSettings(int pPortalId)
        {
            //Cache not exists
            if (HttpContext.Current.Cache[Tools.Consts._c_Cache_ProfileAudit] == null)
            {
                var profileAuditDictionary = new ProfileAuditDictionary();
                // The new instance exists only to register the removal callback; the dictionary is
                // reached afterwards through the cache.
                profileAuditDictionary.AddTabsDictionaryToCache(CreateDictionary());
            }

            // The dictionary is read back from the cache, so every request gets the same settings
            // objects until the entry expires, and a change made to a returned object is seen by
            // all of them.
            var _settings = (Dictionary<string, ProfileAuditSettings>)HttpContext.Current.Cache[Tools.Consts._c_Cache_ProfileAudit];

            // A portal id not in the dictionary when it was built is loaded from its file
            // until the entry expires and is rebuilt.
            ProfileAuditSettings found;
            if (_settings.TryGetValue(pPortalId.ToString(), out found))
                return found;
            return ProfileAuditSettings.LoadSettings(Tools.Consts._c_file_ProfileAuditSettings + pPortalId);
        }
    }

    [Serializable()]
    public class ProfileAuditSettings
    {
        /// <summary>
        /// PortalId
        /// </summary>
        public int PortalId { get; set; }

        /// <summary>
        /// EnableProfileList
        /// </summary>
        public string EnableProfileList { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProfileAuditSettings()
        {
            // These defaults apply when no file exists and for any element a file lacks, because
            // XmlSerializer builds the object through this constructor before setting the
            // properties it finds.
            PortalId = -1;
            EnableProfileList = string.Empty;
        }

        /// <summary>
        /// LoadSettings
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static ProfileAuditSettings LoadSettings(string fileName)
        {
            // Server.MapPath turns the virtual settings folder plus fileName + ".xml" into a
            // physical path, which needs a current HTTP request.
            var filePath = HttpContext.Current.Server.MapPath(Tools.Consts._c_path_ProfileAuditSettings + "/" + fileName + ".xml");

            if (File.Exists(filePath))
            {
                var serializer = new XmlSerializer(typeof(ProfileAuditSettings));
                var stream = File.OpenRead(filePath);
                var _profileAuditSettings = (ProfileAuditSettings)serializer.Deserialize(stream);
                stream.Close();

                return _profileAuditSettings;
            }

            // A missing file gives default settings rather than null.
            return new ProfileAuditSettings();
        }

        /// <summary>
        /// SaveSettings
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveSettings(string fileName)
        {
            var filePath = HttpContext.Current.Server.MapPath(Tools.Consts._c_path_ProfileAuditSettings + "/" + fileName + ".xml");

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            // File.Create needs the folder to exist, so the first save into a new folder creates
            // it here.
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            var stream = File.Create(filePath);
            var serializer = new XmlSerializer(typeof(ProfileAuditSettings));
            // This writes the public PortalId and EnableProfileList properties, which LoadSettings
            // reads back with the same serializer type.
            serializer.Serialize(stream, this);
            stream.Close();
        }
    }
}
