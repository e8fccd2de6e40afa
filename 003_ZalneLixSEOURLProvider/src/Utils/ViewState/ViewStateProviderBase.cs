/*
 * Picks one view-state provider per portal and keeps it in the runtime cache. Instance loads the
 * portal's settings file when it exists and otherwise keeps a default configuration.
 * GetProviderInstance then looks up a provider under a key built from a constant plus the portal
 * id, and creates a cache or XML provider only on a miss. The base LoadPageState and SavePageState
 * return null and an empty string, so subclasses must override them.
 */
using System;
using System.Collections;
using System.Xml;
using System.Web;
using System.IO;
using ZalneLix.SEO.URLProvider.Entities;
using ZalneLix.SEO.URLProvider.Config;
using DotNetNuke.Entities.Portals;

namespace ZalneLix.SEO.URLProvider.Utils.ViewState
{
    public abstract  class ViewStateProviderBase  
    {
        public virtual ArrayList LoadPageState(string sViewState)
        {
            return null;
        }
        public virtual string SavePageState(string sViewState)
        {
            return "";
        }


        public static ViewStateProviderBase Instance(int portalId)
        {
            ViewStateConfiguration providerConfiguration = new ViewStateConfiguration();
            string st = UtilsConfig.ReturnViewStateSettingsFileName(portalId);
            if (File.Exists(st))
            {
                // The deserialized object is cast, so a settings file of another type throws here.
                providerConfiguration = (ViewStateConfiguration)UtilsConfig.Deserialize(st, providerConfiguration);
            }

            

                //this is a singleton object which we 
                //will cache. We check the cache here and 
                //return it if found
            return GetProviderInstance(Consts._c_ZALNELIX_ViewState_CacheProviderType + portalId, providerConfiguration);

        }

        private static ViewStateProviderBase GetProviderInstance(string sCacheKey, ViewStateConfiguration oProviderConfiguration)
        {
            System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;

            //has this module instance's provider been cached?
            if (cache[sCacheKey] == null)
            {
                //no so dynamically instantiate and cache the correct type
                try
                {
                    if (oProviderConfiguration.ViewStateProvider == ViewStateProviderType.Cache)
                    {
                        cache.Insert(sCacheKey, new CacheViewStateProvider());
                    }
                    else if (oProviderConfiguration.ViewStateProvider == ViewStateProviderType.Xml)
                    {
                        // The XML provider takes its timeouts as strings, and its third argument
                        // is the literal "False".
                        cache.Insert(sCacheKey, new XmlViewStateProvider(oProviderConfiguration.XmlProviderFileCacheTimeout.ToString(), oProviderConfiguration.XmlProviderRecordCacheTimeout.ToString(), "False", oProviderConfiguration.PortalId));
                    }  

                }
                catch (System.Exception ex)
                {
                    // Any failure while building a provider is rethrown with the original kept as
                    // the inner exception.
                    throw new System.Exception("Unable to load the ViewState Provider", ex);

                }
            }

            // If the configured type is neither Cache nor Xml, nothing was inserted and this
            // returns null.
            return (ViewStateProviderBase)cache[sCacheKey];
        }
    }
}
