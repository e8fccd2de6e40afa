/*
 * Keeps each portal's role audit settings, read from XML files, in the ASP.NET cache and returns
 * them by portal id. On a cache miss, GetRoleAuditSettings builds a dictionary keyed by portal id
 * string by calling LoadSettings once per portal. It then caches that dictionary for sixty minutes
 * with a removal callback that sets a static flag. SaveSettings writes one settings object back to
 * XML but leaves the cached dictionary unchanged, so saved values appear only after the entry
 * expires or is removed.
 */
using System;
using System.Collections.Generic;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Roles;
using System.Web;
using System.IO;
using System.Xml.Serialization;
using System.Web.Caching;

namespace ZalneLix.UMS_Pro.Components.Audit
{
	public class RoleAuditDictionary
    {
        /// <summary>
        /// Static, so it is shared by every instance; the removal callback sets it and each call to
        /// AddTabsDictionaryToCache clears it.
        /// </summary>
        private static bool _itemRemoved = false;
        private static CacheItemRemovedReason _reason;
        private CacheItemRemovedCallback _onRemove = null;
        public RoleAuditDictionary()
        {
        }


        public static bool ItemRemoved
        {
            get { return _itemRemoved; }
        }


		
        public void AddTabsDictionaryToCache(Dictionary<string, RoleAuditSettings> settingsDictionary)
        {
            // The flag is cleared even when the entry already exists and nothing is added below.
            _itemRemoved = false;

            _onRemove = new CacheItemRemovedCallback(this.RemovedTabsDictionaryCollectionCallback);

            // This is an absolute expiry with no sliding renewal, so reads do not extend the
            // entry's lifetime.
            DateTime absoluteExpiration = DateTime.Now.AddMinutes(60);
            // Adds only when the key is absent, so an existing dictionary is never replaced here.
            if(HttpContext.Current.Cache[Consts._c_Cache_RolesAudit]==null)
            HttpContext.Current.Cache.Add(Consts._c_Cache_RolesAudit, settingsDictionary, null, absoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.High, _onRemove);
        }

        /// <summary>
        /// The ASP.NET cache calls this when the entry expires or is removed, passing the key, the
        /// value and the reason.
        /// </summary>
        public void RemovedTabsDictionaryCollectionCallback(String k, Object v, CacheItemRemovedReason r)
        {
            _itemRemoved = true;
            _reason = r;
        }

        public static Dictionary<string,RoleAuditSettings> CreateDictionary()
        {
            Dictionary<string, RoleAuditSettings> roleSettingsDic=new Dictionary<string, RoleAuditSettings>();
            PortalController pc=new PortalController();
            var portals=pc.GetPortals();
            foreach (DotNetNuke.Abstractions.Portals.IPortalInfo portal in portals)
            {
                // The file name is the constant followed by the portal id; for portal 3 that is
                // the constant plus "3".
                RoleAuditSettings settings = RoleAuditSettings.LoadSettings(Consts._c_file_RolesAuditSettings + portal.PortalId.ToString());
             // Skips a portal id that is already present, so duplicate ids do not throw on Add.
             if (!roleSettingsDic.ContainsKey(portal.PortalId.ToString()))
                roleSettingsDic.Add(portal.PortalId.ToString(), settings);   
            }

            return roleSettingsDic;
        }


		
        public static RoleAuditSettings GetRoleAuditSettings(int pPortalId)
        {
            if (HttpContext.Current.Cache[Consts._c_Cache_RolesAudit] == null)
            {
                RoleAuditDictionary roleAuditDictionary= new RoleAuditDictionary();
                roleAuditDictionary.AddTabsDictionaryToCache(RoleAuditDictionary.CreateDictionary());
            }

            // Looks up the portal id as a string; an id missing from the dictionary throws
            // KeyNotFoundException.
            return ((Dictionary<string,RoleAuditSettings>)HttpContext.Current.Cache[Consts._c_Cache_RolesAudit])[pPortalId.ToString ()];
        }
		
    }

	[Serializable]
    public class RoleAuditSettings
    {
        public int PortalId { get; set; }
        public bool EnableAddUserRole { get; set; }
        public bool EnableDeleteUserRole { get; set; }

        /// <summary>
        /// These defaults are also what LoadSettings returns when no file exists, so PortalId -1
        /// marks unsaved settings.
        /// </summary>
        public RoleAuditSettings()
        {
            this.PortalId = -1;
            this.EnableAddUserRole = false;
            this.EnableDeleteUserRole =false;
        }

        public static RoleAuditSettings LoadSettings(string fileName)
        {
            System.IO.FileStream xmlStream=null;
            string xmlPath =HttpContext.Current.Server.MapPath(Consts._c_path_RolesAuditSettings + "/" +fileName+ ".xml");

            if (File.Exists(xmlPath))
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(RoleAuditSettings));
                xmlStream = File.OpenRead(xmlPath);
                RoleAuditSettings  settings = (RoleAuditSettings)xmlSer.Deserialize(xmlStream);
                xmlStream.Close();
                return settings;
            }
            else//If it doesn't find a settings file returns default values
                return new RoleAuditSettings();
        }

        public void SaveSettings(string fileName)
        {
            System.IO.FileStream xmlStream=null;
            string xmlPath =HttpContext.Current.Server.MapPath(Consts._c_path_RolesAuditSettings + "/" +fileName+ ".xml");
            // Any existing file is deleted first, so the file is always rewritten from scratch.
            if (File.Exists(xmlPath))
                File.Delete(xmlPath);

            // Creates the folder when it is missing, so File.Create does not fail on a first save.
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(xmlPath)))
               Directory.CreateDirectory(System.IO.Path.GetDirectoryName(xmlPath));

            xmlStream = File.Create(xmlPath);
            XmlSerializer xmlSer = new XmlSerializer(typeof(RoleAuditSettings));
            xmlSer.Serialize(xmlStream, this);
            xmlStream.Close();
        }
    }
}
