// Stand-in for DNN's DataCache: the application cache.
using System.Collections;
using System.Web;

namespace DotNetNuke.Common.Utilities
{
    public class DataCache
    {
        public static object GetCache(string cacheKey)
        {
            return HttpRuntime.Cache[cacheKey];
        }

        public static void SetCache(string cacheKey, object objObject)
        {
            HttpRuntime.Cache.Insert(cacheKey, objObject);
        }

        public static void SetCache(string cacheKey, object objObject, System.Web.Caching.CacheDependency objDependency)
        {
            HttpRuntime.Cache.Insert(cacheKey, objObject, objDependency);
        }

        public static void ClearCache()
        {
            ArrayList keys = new ArrayList();
            foreach (DictionaryEntry entry in HttpRuntime.Cache)
            {
                keys.Add(entry.Key);
            }
            foreach (string key in keys)
            {
                HttpRuntime.Cache.Remove(key);
            }
        }

        public static void ClearModuleCache(int tabId)
        {
        }

        public static void RemoveCache(string cacheKey)
        {
            if (System.Web.HttpRuntime.Cache[cacheKey] != null)
            {
                System.Web.HttpRuntime.Cache.Remove(cacheKey);
            }
        }

        /// <summary>Drops the cached items of the portal (here: everything cached).</summary>
        public static void ClearPortalCache(int portalId, bool cascade)
        {
            ClearCache();
        }

        /// <summary>Drops what is cached of the portal's user.</summary>
        public static void ClearUserCache(int portalId, string username)
        {
            System.Web.HttpRuntime.Cache.Remove(string.Format("UserInfo|{0}|{1}", portalId, username));
        }
    }
}
