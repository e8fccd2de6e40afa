/*
 * Builds a dictionary that maps each portal ID, as a string, to its PortalConfiguration. Each
 * entry is read from the portal's settings file, with EnableCDN taken from the portal's CDN config
 * file. GetPortalSettingsDictionary returns the cached dictionary when one is present. Otherwise
 * it builds a new one and hands it to PortalSettingsController for caching with the given timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

using DotNetNuke.Entities.Portals;

using ZalneLix.SEO.URLProvider.Cache;
using ZalneLix.SEO.URLProvider.Utils.CDN;

namespace ZalneLix.SEO.URLProvider.Config
{
    internal static class PortalSettingsDictionaryController
    {
        #region Internal Methods

        internal static Dictionary<string, object> CreatePortalSettingsDictionary()
        {
            var prtSettingsDictionary = new Dictionary<string, object>();
            
            var prtController = new PortalController();

            // Keys come from PortalID.ToString(), so portal 0 becomes "0"; a repeated portal ID
            // would make Dictionary.Add throw.
            foreach (PortalInfo portal in UtilsConfig.GetPortals())
			{
                addPortalSettingsDictionary(prtSettingsDictionary, portal.PortalID.ToString());
			}

            return prtSettingsDictionary;
        }

        internal static Dictionary<string, object> GetPortalSettingsDictionary(int cacheTimeout)
        {
            Dictionary<string, object> prtSettingsDictionary;

            if (HttpContext.Current.Cache[Consts._c_PORTAL_SETTINGS_DICTIONARY_CACHE] == null)
            {
                prtSettingsDictionary = CreatePortalSettingsDictionary();

                var portalSettingsController = new PortalSettingsController();
                portalSettingsController.AddPortalSettingsCollectionToCache(prtSettingsDictionary, cacheTimeout);
            }
            else
                prtSettingsDictionary =
                    (Dictionary<string, object>) HttpContext.Current.Cache[Consts._c_PORTAL_SETTINGS_DICTIONARY_CACHE];

            return prtSettingsDictionary;
        }

        #endregion

        #region Private Methods

        private static void addPortalSettingsDictionary(Dictionary<string, object> prtSettingsDictionary, string portalId)
        {
            if (portalId == string.Empty)
                throw new ArgumentNullException("portalId");

            // Starts from the constructor defaults, so a portal without a settings file still gets
            // an entry.
            var prtSettings = new PortalConfiguration();

            // Convert.ToInt32 throws FormatException for a non-numeric ID.
            string portalSettingsPath = UtilsConfig.ReturnPortalSettingsFileName(Consts._c_MODULE_NAME, Convert.ToInt32(portalId));

            if (File.Exists(portalSettingsPath))
            {
                prtSettings = (PortalConfiguration)UtilsConfig.Deserialize(portalSettingsPath, prtSettings);
            }

            string cdnConfigFilePath = UtilsConfig.ReturnCDNSettingsFileName(Convert.ToInt32(portalId));
            var cdnConfig = new ContentDeliveryNetworkConfig();
            if (File.Exists(cdnConfigFilePath))
            {
                cdnConfig = (ContentDeliveryNetworkConfig)UtilsConfig.Deserialize(cdnConfigFilePath, cdnConfig);
            }

            // Copied by hand because EnableCDN is marked XmlIgnore and never comes from the portal
            // file. Without a CDN file, it takes whatever a fresh ContentDeliveryNetworkConfig
            // holds.
            prtSettings.EnableCDN = cdnConfig.EnableCDN;

            prtSettingsDictionary.Add(portalId, prtSettings);
        }

        #endregion
    }
}
