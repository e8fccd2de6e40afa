using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Utils.ViewState;

namespace ZalneLix.SEO.URLProvider.Entities
{
    /// <summary>
    /// View state settings of one portal, kept in Config/viewstate_settings_N.xml and read and
    /// written through UtilsConfig.Deserialize/Serialize. The constructor sets the defaults that
    /// apply when the file is missing or lacks an element.
    /// </summary>
    [Serializable]
    public class ViewStateConfiguration
    {
        #region Constructors

        public ViewStateConfiguration()
        {
            PortalId = -1;
            EnableViewStateCache = false;
            ViewStateProvider = ViewStateProviderType.Cache;
            // Minutes.
            CacheProviderTimeout = 3;
            XmlProviderFileCacheTimeout = 5;
            XmlProviderRecordCacheTimeout = 60;
            ExcludedUrls = "";
        }

        #endregion

        #region Public Properties

        public int PortalId { get; set; }

        /// <summary>
        /// The page's view state is taken out of the page and kept on the server.
        /// </summary>
        public bool EnableViewStateCache { get; set; }

        public ViewStateProviderType ViewStateProvider { get; set; }

        /// <summary>
        /// Minutes that the cache provider keeps a view state.
        /// </summary>
        public int CacheProviderTimeout { get; set; }

        /// <summary>
        /// Minutes that the Xml provider keeps a view state read from its file in memory.
        /// </summary>
        public int XmlProviderFileCacheTimeout { get; set; }

        /// <summary>
        /// Minutes that the Xml provider keeps a view state file; older ones are no longer read
        /// and are deleted.
        /// </summary>
        public int XmlProviderRecordCacheTimeout { get; set; }

        /// <summary>
        /// Regular expression of page paths whose view state stays in the page. Empty excludes
        /// nothing.
        /// </summary>
        public string ExcludedUrls { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// True when the portal's settings file turns view state offloading on.
        /// </summary>
        public static bool IsViewStateEnabledForPortal(int portalId)
        {
            return GetConfiguration(portalId).EnableViewStateCache;
        }

        /// <summary>
        /// True when the url matches the portal's ExcludedUrls expression (ignoring case). An
        /// expression that does not parse excludes nothing.
        /// </summary>
        public static bool IsUrlExcluded(int portalId, string url)
        {
            ViewStateConfiguration configuration = GetConfiguration(portalId);
            if (string.IsNullOrEmpty(configuration.ExcludedUrls) || string.IsNullOrEmpty(url))
            {
                return false;
            }
            try
            {
                return Regex.IsMatch(url, configuration.ExcludedUrls, RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the portal's settings once per Consts._c_ZALNELIX_ViewStateConfig_CacheTimeout
        /// minutes; without a settings file the defaults apply (offloading off). Saving the
        /// settings touches web.config, which restarts the application and so empties this cache.
        /// </summary>
        private static ViewStateConfiguration GetConfiguration(int portalId)
        {
            string cacheKey = Consts._c_ZALNELIX_ViewStateConfig_ForPortal + portalId;
            ViewStateConfiguration configuration = HttpRuntime.Cache[cacheKey] as ViewStateConfiguration;
            if (configuration != null)
            {
                return configuration;
            }

            configuration = new ViewStateConfiguration();
            string fileName = UtilsConfig.ReturnViewStateSettingsFileName(portalId);
            if (File.Exists(fileName))
            {
                configuration = (ViewStateConfiguration)UtilsConfig.Deserialize(fileName, configuration);
            }

            HttpRuntime.Cache.Insert(cacheKey, configuration, null,
                                     DateTime.Now.AddMinutes(Consts._c_ZALNELIX_ViewStateConfig_CacheTimeout),
                                     System.Web.Caching.Cache.NoSlidingExpiration);
            return configuration;
        }

        #endregion
    }
}
