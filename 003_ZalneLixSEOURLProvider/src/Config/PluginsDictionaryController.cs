/*
 * Builds a dictionary of the enabled plugins from PluginController, keyed by plugin name, and
 * caches it through PluginsCacheController. GetPluginsDictionary serves the cached dictionary
 * until the cache drops it, then builds and caches a new one.
 */
using System.Collections.Generic;
using System.Web;
using ZalneLix.SEO.URLProvider.Cache;
using ZalneLix.SEO.URLProvider.Data;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.SEO.URLProvider.Config
{
    internal static class PluginsDictionaryController
    {
        internal static Dictionary<string, object> CreatePluginsDictionary()
        {
            var colDict = new Dictionary<string, object>();

            var pluginController = new PluginController();
            foreach (PluginInfo pluginData in pluginController.GetAll())
            {
                // Disabled plugins are left out, so a lookup by their name misses.
                if (pluginData.IsEnabled)
                {
                    // Dictionary.Add throws ArgumentException if two enabled plugins share a
                    // PluginName.
                    colDict.Add(pluginData.PluginName,pluginData);
                }
            }
           
            return colDict;
        }
        internal static Dictionary<string, object> GetPluginsDictionary(int cacheTimeout)
        {
            Dictionary<string, object> colPluginDictionary;
            // On a miss, the new dictionary is both cached and returned, so this caller does not
            // read the cache again.
            if (HttpContext.Current.Cache[Consts._c_PLUGINS_DICTIONARY_CACHE] == null)
            {
                colPluginDictionary = CreatePluginsDictionary();
                var pluginsCacheController = new PluginsCacheController();
                pluginsCacheController.AddPluginsCollectionToCache(colPluginDictionary, cacheTimeout);
            }
            else
            {
                colPluginDictionary = (Dictionary<string, object>)HttpContext.Current.Cache[Consts._c_PLUGINS_DICTIONARY_CACHE];
            }

            return colPluginDictionary;
        }
    }
}
