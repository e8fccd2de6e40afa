// Stand-in for DNN's DataCache: DNN's items in the application cache, under DNN's key prefix, so that clearing DNN's
// cache leaves the application's other items.
using System.Collections;
using System.Web;

namespace DotNetNuke.Common.Utilities
{
    public class DataCache
    {
        private const string CachePrefix = "DNN_";

        public static object GetCache(string cacheKey)
        {
            return HttpRuntime.Cache[CachePrefix + cacheKey];
        }

        public static void SetCache(string cacheKey, object objObject)
        {
            HttpRuntime.Cache.Insert(CachePrefix + cacheKey, objObject);
        }

        public static void SetCache(string cacheKey, object objObject, System.Web.Caching.CacheDependency objDependency)
        {
            HttpRuntime.Cache.Insert(CachePrefix + cacheKey, objObject, objDependency);
        }

        public static void ClearCache()
        {
            ArrayList keys = new ArrayList();
            foreach (DictionaryEntry entry in HttpRuntime.Cache)
            {
                if (((string)entry.Key).StartsWith(CachePrefix))
                {
                    keys.Add(entry.Key);
                }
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
            System.Web.HttpRuntime.Cache.Remove(CachePrefix + cacheKey);
        }

        /// <summary>Drops the cached items of the portal (here: all of DNN's).</summary>
        public static void ClearPortalCache(int portalId, bool cascade)
        {
            ClearCache();
        }

        /// <summary>Drops what is cached of the portal's user.</summary>
        public static void ClearUserCache(int portalId, string username)
        {
            RemoveCache(string.Format("UserInfo|{0}|{1}", portalId, username));
        }
    }
}
