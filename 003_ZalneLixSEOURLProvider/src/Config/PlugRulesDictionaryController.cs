/*
 * Builds a map from normalized source URLs to rewrite targets out of the stored plug rules and
 * serves it through the ASP.NET cache. GetPlugDictionary looks under a fixed cache key; on a miss
 * it builds a fresh map and passes it, with the timeout, to
 * PlugRulesController.AddPlugRulesCollectionToCache. A current HttpContext is required.
 */
using System.Web;
using System.Collections.Generic;
using ZalneLix.SEO.URLProvider.Data;
using ZalneLix.SEO.URLProvider.Cache;

namespace ZalneLix.SEO.URLProvider.Config
{
    internal static class PlugRulesDictionaryController
    {
        internal static Dictionary<string, string> CreatePlugRulesDictionary()
        {
            var toReturn = new Dictionary<string, string>();
            addPlugRulesDictionary(toReturn);
            return toReturn;
        }



        internal static Dictionary<string, string> GetPlugDictionary(int cacheTimeout)
        {
            Dictionary<string, string> _PlugDictionary;

            if (HttpContext.Current.Cache[Consts._c_Plug_DICTIONARY_CACHE] == null)
            {
                _PlugDictionary = CreatePlugRulesDictionary();
  
                var plugRulesController = new PlugRulesController();
                plugRulesController.AddPlugRulesCollectionToCache(_PlugDictionary, cacheTimeout);
            }
            else
                _PlugDictionary = (Dictionary<string, string>)HttpContext.Current.Cache[Consts._c_Plug_DICTIONARY_CACHE];
            return _PlugDictionary;
        }

        private static void addPlugRulesDictionary(Dictionary<string, string> prtPlugRulesDictionary)
        {
            var ctrl = new ZalneLix_SEOUP_PlugRulesController();
            foreach (ZalneLix_SEOUP_PlugRulesInfo PlugRules in ctrl.GetAll())
            {
                // Both sides are lowercased and given a leading slash, so a rule "About" rewriting
                // to "Info" is stored as "/about" to "/info".
                string url = PlugRules.Url.ToLower();
                string replacement = PlugRules.UrlRewrite.ToLower();
                if (!url.StartsWith("/"))
                    url = "/" + url;
                if (!replacement.StartsWith("/"))
                    replacement = "/" + replacement;
                // The first rule per normalized URL wins: "About" and "/about" collide, and the
                // later one is skipped rather than making Add throw.
                if (!prtPlugRulesDictionary.ContainsKey(url))
                    prtPlugRulesDictionary.Add(url, replacement);
            }
        }
    }
}
