/*
 * Holds each portal's role audit settings, whether adding and deleting user roles is audited, in a
 * single ASP.NET cache entry built from per-portal XML files. On a request with no cache entry,
 * GetRoleAuditSettings has CreateDictionary read one settings file per portal through
 * LoadSettings. It then caches that dictionary for an absolute hour through
 * AddTabsDictionaryToCache, whose callback records when the entry is removed. Later calls use the
 * cached dictionary keyed by portal id text. SaveSettings only rewrites the XML file, so cached
 * readers keep the earlier values until the entry is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.IO;
using System.Xml.Serialization;
using DotNetNuke.Entities.Portals;

namespace ZalneLix.UMS.Audit
{
    public class RoleAuditDictionary
    {
        /// <summary>
        /// This static flag is common to every instance: cleared when an add is attempted, set by
        /// the removal callback.
        /// </summary>
        private static bool _itemRemoved;
        private static CacheItemRemovedReason _reason;
        private CacheItemRemovedCallback _onRemove;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public RoleAuditDictionary()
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
        public void AddTabsDictionaryToCache(Dictionary<string, RoleAuditSettings> settingsDictionary)
        {
            // This flag is cleared even if the cache already holds the entry and the add below is
            // skipped.
            _itemRemoved = false;
            // A fresh delegate bound to this instance is made on each call; it updates only the
            // static fields.
            _onRemove = new CacheItemRemovedCallback(RemovedTabsDictionaryCollectionCallback);

            //Expire in 1 hour
            DateTime absoluteExpiration = DateTime.Now.AddMinutes(60.0);
            if (HttpContext.Current.Cache[Tools.Consts._c_Cache_RolesAudit] == null)
            {
                // The expiry is absolute, since TimeSpan.Zero disables sliding. High priority
                // makes the cache less eager to evict this entry under memory pressure than
                // lower-priority items.
                HttpContext.Current.Cache.Add(Tools.Consts._c_Cache_RolesAudit, settingsDictionary, null,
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
            // The cache invokes this on expiry, explicit removal or eviction, passing the cause in
            // r.
            _itemRemoved = true;
            _reason = r;
        }

        /// <summary>
        /// Get all portals settings and store in a dictionary
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, RoleAuditSettings> CreateDictionary()
        {
            var dicRoleAudits = new Dictionary<string, RoleAuditSettings>();

            RoleAuditSettings settings;
            var portalController = new PortalController();
            // A portal without a settings file is still added, with the default flags from the
            // RoleAuditSettings constructor.
            foreach (PortalInfo _portal in portalController.GetPortals())
            {
                // The file name joins the roles prefix and the portal id; portal 0 reads the
                // prefix plus "0", so SaveSettings callers must use the same form.
                settings = RoleAuditSettings.LoadSettings(Tools.Consts._c_file_RolesAuditSettings + _portal.PortalID);
                // The key is the portal id converted to text, the form GetRoleAuditSettings looks
                // up; a repeated id keeps its first settings.
                if (!dicRoleAudits.ContainsKey(_portal.PortalID.ToString()))
                    dicRoleAudits.Add(_portal.PortalID.ToString(), settings);
            }

            return dicRoleAudits;
        }

        /// <summary>
        /// GetRoleAuditSettings
        /// </summary>
        /// <param name="pPortalId"></param>
        /// <returns></returns>
        public static RoleAuditSettings GetRoleAuditSettings(int pPortalId)
        {
            //Cache not exists
            if (HttpContext.Current.Cache[Tools.Consts._c_Cache_RolesAudit] == null)
            {
                var roleAuditDictionary = new RoleAuditDictionary();
                // This instance is used only to add the entry with its removal callback; callers
                // reach the data through the cache.
                roleAuditDictionary.AddTabsDictionaryToCache(CreateDictionary());
            }

            // The cast assumes the cache key holds this dictionary type. The objects inside are
            // shared by every caller until expiry.
            var _settings = (Dictionary<string, RoleAuditSettings>)HttpContext.Current.Cache[Tools.Consts._c_Cache_RolesAudit];

            // A portal that did not exist when the dictionary was built is read from its settings
            // file directly, until the entry expires.
            RoleAuditSettings portalSettings;
            if (_settings.TryGetValue(pPortalId.ToString(), out portalSettings))
                return portalSettings;
            return RoleAuditSettings.LoadSettings(Tools.Consts._c_file_RolesAuditSettings + pPortalId);
        }
    }

    [Serializable()]
    public class RoleAuditSettings
    {
        /// <summary>
        /// PortalId
        /// </summary>
        public int PortalId { get; set; }//-1

        /// <summary>
        /// EnableAddUserRole
        /// </summary>
        public bool EnableAddUserRole { get; set; }//true

        /// <summary>
        /// EnableDeleteUserRole
        /// </summary>
        public bool EnableDeleteUserRole { get; set; }//true

        /// <summary>
        /// Constructor
        /// </summary>
        public RoleAuditSettings()
        {
            // XmlSerializer calls this constructor before applying file values, so an absent
            // element leaves both audits enabled.
            PortalId = -1;
            EnableAddUserRole = true;
            EnableDeleteUserRole = true;
        }

        /// <summary>
        /// LoadSettings
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static RoleAuditSettings LoadSettings(string fileName)
        {
            // MapPath resolves the virtual roles settings folder and fileName + ".xml" to a
            // physical path; it requires HttpContext.Current.
            var filePath = HttpContext.Current.Server.MapPath(Tools.Consts._c_path_RolesAuditSettings + "/" + fileName + ".xml");

            if (File.Exists(filePath))
            {
                var serializer = new XmlSerializer(typeof(RoleAuditSettings));
                var stream = File.OpenRead(filePath);
                var _roleAuditSettings = (RoleAuditSettings)serializer.Deserialize(stream);
                stream.Close();

                return _roleAuditSettings;
            }

            // When no file exists, the result is a new instance with both audits enabled, not
            // null.
            return new RoleAuditSettings();
        }

        /// <summary>
        /// SaveSettings
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveSettings(string fileName)
        {
            var filePath = HttpContext.Current.Server.MapPath(Tools.Consts._c_path_RolesAuditSettings + "/" + fileName + ".xml");

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            // The directory is made before File.Create, which fails if the folder is missing.
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            var stream = File.Create(filePath);
            var serializer = new XmlSerializer(typeof(RoleAuditSettings));
            // All three public properties are written, in the layout LoadSettings expects when it
            // reads them back.
            serializer.Serialize(stream, this);
            stream.Close();
        }
    }
}
