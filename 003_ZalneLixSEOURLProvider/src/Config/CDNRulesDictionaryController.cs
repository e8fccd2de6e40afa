/*
 * Builds and caches a per-portal lookup of CDN rules. Each portal returned by
 * UtilsConfig.GetPortals becomes a key, which is its id as a string, mapped to the rule list that
 * the data controller returns for that id. GetCDNDictionary is the entry point. It reads the
 * dictionary from the ASP.NET application cache. Only when that entry is missing does it rebuild
 * the dictionary through CreateCDNRulesDictionary and pass it to CDNRulesController for caching.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using ZalneLix.SEO.URLProvider.Cache;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Utils.CDN;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.SEO.URLProvider.Config
{
    internal static class CDNRulesDictionaryController
    {

        /// <summary>
        /// Creates the CDN rules dictionary.
        /// </summary>
        /// <returns></returns>
        internal static Dictionary<string, ArrayList> CreateCDNRulesDictionary()
        {
            var results = new Dictionary<string, ArrayList>();
            var pc = new DotNetNuke.Entities.Portals.PortalController();
            var portals = UtilsConfig.GetPortals();
            foreach (DotNetNuke.Entities.Portals.PortalInfo portal in portals)
            {
                int portalId = portal.PortalID; 
                // Keys are the portal id as text, so portal 0 becomes "0". The helper converts the
                // key back to an int for the query.
                addCDNRulesDictionary(results, portalId.ToString());
            }
            return results;
        }

        /// <summary>
        /// Gets the CDN dictionary.
        /// </summary>
        /// <param name="cacheTimeout">The cache timeout.</param>
        /// <returns></returns>
        internal static Dictionary<string, ArrayList> GetCDNDictionary(int cacheTimeout)
        {
            var results = new Dictionary<string, ArrayList>();
            // HttpContext.Current is dereferenced directly, so this only works while a web request
            // is in progress.
            if (System.Web.HttpContext.Current.Cache[Consts._c_CDN_DICTIONARY_CACHE] == null)
           {
               results = CreateCDNRulesDictionary();
               CDNRulesController cdnController = new CDNRulesController();
               cdnController.AddCDNRulesCollectionToCache(results, cacheTimeout);
           }
           else {
               results = (Dictionary<string, ArrayList>)System.Web.HttpContext.Current.Cache[Consts._c_CDN_DICTIONARY_CACHE];
           }
            return results;
        }

        /// <summary>
        /// Adds the CDN rules dictionary.
        /// </summary>
        /// <param name="prtCDNRulesDictionary">The portal CDN rules dictionary.</param>
        /// <param name="portalId">The portal id.</param>
        private static void addCDNRulesDictionary(Dictionary<string, ArrayList> prtCDNRulesDictionary, string portalId)
        {
            // An empty key is rejected before it reaches the dictionary or the int conversion.
            if (portalId == string.Empty)
            {
                throw new ArgumentNullException("portalId");
            }

            
            var controller = new ZalneLix_SEOUP_CDNRulesController();

            // Dictionary.Add throws if the same portal id appears twice in the portal list,
            // instead of overwriting the earlier entry.
            prtCDNRulesDictionary.Add(portalId, controller.GetAll_ByPortalId(Convert.ToInt32(portalId)));
        }
    }
}
