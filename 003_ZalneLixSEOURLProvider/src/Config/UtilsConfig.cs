/*
 * Helpers for a DNN friendly-URL module. The class builds absolute paths to the module's XML
 * settings, import, export and backup files under DesktopModules, reads and writes settings
 * objects with XmlSerializer, and checks web.config for the module's provider and HTTP handler
 * entries. Several lookups (domain redirects, localize-extension settings, locale lists and the
 * tab-to-alias map) load data from DNN APIs or the data provider. They then keep the result in the
 * ASP.NET cache for 5 or 60 minutes, mostly under keys suffixed with the portal ID, so they need a
 * live HttpContext. Web.config backups are numbered through counters kept by SeqBackupsNumbers.
 */
using ZalneLix.SEO.URLProvider.Data;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common.Utilities;
using System.Configuration;
using System.Xml.Serialization;
using System.Collections.Specialized;
using DotNetNuke.Services.Exceptions;
using System.Globalization;
using DotNetNuke.Framework.Providers;
using System.Web.Configuration;
using System.Web.UI.WebControls;
using System.Linq;
using System.Web;
using System.Web.Caching;
using System.Data;
using ZalneLix.SEO.URLProvider.Utils.LocalExtens;

namespace ZalneLix.SEO.URLProvider.Config
{
    /// <summary>
    /// The class has no fields. Its only state is files on disk and entries in
    /// HttpContext.Current.Cache.
    /// </summary>
    public static class UtilsConfig
    {
        /// <summary>
        /// Returns true only when web.config has a "dotnetnuke" section group and the friendlyUrl
        /// provider configuration lists a provider whose Type equals
        /// Consts._c_ZALNELIX_FRIENDLYURL_TYPE. The first match ends the loop.
        /// </summary>
        public static bool CheckMelveTecFriendlyUrlEnabled()
        {
            bool bDNNFN = false;
            // "~" opens the application-root web.config. Here it only confirms that the section
            // group exists before the provider configuration is read.
            System.Configuration.Configuration webConfig = WebConfigurationManager.OpenWebConfiguration("~");
            ConfigurationSectionGroup sg = webConfig.SectionGroups["dotnetnuke"];
            if ((sg != null))
            {
                ProviderConfiguration providerConfiguration = ProviderConfiguration.GetProviderConfiguration("friendlyUrl");
                foreach (var o in providerConfiguration.Providers.Values)
                {
                    DotNetNuke.Framework.Providers.Provider p = (Provider)o;
                    if (p.Type == Consts._c_ZALNELIX_FRIENDLYURL_TYPE) { bDNNFN = true; break; }
                }
            }

            return bDNNFN;
        }

        /// <summary>
        /// The o argument only supplies the runtime type for XmlSerializer. The deserialized object
        /// replaces it and is returned, so callers must cast and use the return value, as
        /// IsLoggingOn does.
        /// </summary>
        public static Object Deserialize(string file, Object o)
        {
            var ser = new XmlSerializer(o.GetType());

            // File.OpenText throws FileNotFoundException for a missing file, which is why the
            // callers in this class test File.Exists first.
            var streamReader = File.OpenText(file);
            o = ser.Deserialize(streamReader);
            streamReader.Close();
            return o;
        }

        /// <summary>
        /// Gives false when the global settings file is absent, otherwise the file's LoggingOnOff
        /// value. The file is read on every call, with no caching.
        /// </summary>
        public static bool IsLoggingOn()
        {
            bool bLOn = false;

            GlobalConfiguration settings = new GlobalConfiguration();
            string fileNameSettings = ReturnGlobalSettingsFileName();

            if (File.Exists(fileNameSettings))
            {
                settings = (GlobalConfiguration)UtilsConfig.Deserialize(fileNameSettings, settings);
                bLOn = settings.LoggingOnOff;
            }
            return bLOn;
        }

        public static string ReturnGlobalSettingsFileName()
        {
            // Paths are plain string concatenation onto HttpRuntime.AppDomainAppPath, which
            // normally ends in a separator, so a doubled backslash can appear. Windows file APIs
            // treat it as one separator.
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME + "\\" + Consts._c_GLOBAL_SETTINGS_FILENAME;

        }

        public static string ReturnPortalDefaultSettingsFileName(string folderName)
        {
            // Every portal gets the same location; the file name comes from Consts.
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME + "\\" + Consts._c_PORTAL_DEFAULT_SETTINGS_FILENAME;
        }

        public static string ReturnPluginConfigFileName(string folderName)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME + "\\PluginConfig.xml";
        }

        public static string ReturnPortalSettingsFileName(string folderName, int portalId)
        {
            // The portal ID is appended to the name, so portal 3 gives ...\portal_settings_3.xml.
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME + "\\portal_settings_" + portalId + ".xml";
        }

        /// <summary>
        /// File.CreateText overwrites an existing file, so each call replaces the whole file with
        /// the newly serialized object.
        /// </summary>
        public static void Serialize(string file, Object o)
        {
            var ser = new XmlSerializer(o.GetType());
            var stw = File.CreateText(file);
            ser.Serialize(stw, o);
            stw.Flush();
            stw.Close();
        }

        public static string ReturnImportFolder()
        {
            // Ends in a backslash so callers can append a file name directly.
            return (HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_IMPORT_FOLDERNAME + "\\");
        }
        /// <summary>
        /// Also used by ReturnLocalizeExtensionConfigurationByPortalID when portalId is -1, which
        /// yields viewstate_settings_-1.xml.
        /// </summary>
        public static string ReturnViewStateSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME + "\\viewstate_settings_" + portalId + ".xml";
        }

        public static string ReturnLocalizeExtensionSettingsFileName(int portalId)
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME + "\\localextension_settings_" + portalId + ".xml";
        }

        public static string ReturnViewStateXmlStoreFolder(int portalId)
        {
            // The folder constant, an underscore, then the portal ID. Portal 0 gives
            // "<constant>_0\".
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_ZALNELIX_ViewState_XmlStoreFolder + "_" + portalId + "\\";
        }

        public static string ReturnExportFolderName()
        {
            return (HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_Export_FOLDERNAME + "\\");
        }

        /// <summary>
        /// Returns true when system.web/httpHandlers lists a handler whose Type string exactly
        /// equals the CombineHttpHandler assembly-qualified name.
        /// </summary>
        public static bool CheckMelveTecCombineEnabled()
        {
            bool bEnabled = false;

            System.Configuration.Configuration section = WebConfigurationManager.OpenWebConfiguration("~");
            if (section != null)
            {
                // add httpHandlers
                var httpHandlers = (HttpHandlersSection)section.GetSection("system.web/httpHandlers");

                //try to get section group system.web/httphanlders             
                if (httpHandlers == null)
                {
                    // Any section added here goes only into the in-memory configuration object and
                    // is not saved by this method, so web.config on disk is unchanged. The loop
                    // then sees an empty handler list and the result stays false.
                    httpHandlers = new HttpHandlersSection();
                    ConfigurationSectionGroup sectionGroup = section.GetSectionGroup("system.web");
                    if (sectionGroup == null)
                    {
                        section.SectionGroups.Add("system.web", new ConfigurationSectionGroup());
                    }
                    sectionGroup.Sections.Add("httpHandlers", httpHandlers);
                }

                //check CombineHttpHandler in web.config
                foreach (HttpHandlerAction httpHandler in httpHandlers.Handlers)
                {
                    // Ordinal, case-sensitive comparison, so a type string with different spacing,
                    // casing or extra assembly details does not count as enabled.
                    if (httpHandler.Type == "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider")
                    {
                        bEnabled = true;
                        break;
                    }
                }
            }
            return bEnabled;
        }

        public static string ReturnCombineConfigStoreFolder()
        {
            string folder = (HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME + "\\" + Consts._c_ZALNELIX_CombineConfigFolder + "\\");
            // The folder is created on first use so callers can write into it straight away.
            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Fills a DropDownList with the files in pFolder that match pExtensions, creating the
        /// folder when it is absent. A null combo or folder returns at once without clearing the
        /// list.
        /// </summary>
        public static void BindDataFromFolder(DropDownList pCombo, string pFolder, string pExtensions, bool pAddEmptyRow, int pPortalID)
        {
            if (pCombo == null || pFolder == null)
            {
                return;
            }

            // With an empty extension, the later Replace removes every "." from the display text:
            // "site.css" shows as "sitecss".
            if (pExtensions == null)
            {
                pExtensions = "";
            }

            // Existing items are cleared first, so repeated binds do not duplicate entries.
            pCombo.Items.Clear();

            //Populate Folders
            if (pFolder != null)
            {
                var objFolder = new DirectoryInfo(pFolder);
                if (!objFolder.Exists)
                {
                    Directory.CreateDirectory(objFolder.FullName);
                }

                ArrayList arrFolders = DotNetNuke.Common.Globals.GetFileList(objFolder, pExtensions, false);

                ListItem objItem;
                if (pAddEmptyRow)
                {
                    // An optional blank entry with an empty value comes first, letting the user
                    // pick nothing.
                    objItem = new ListItem("", "");
                    pCombo.Items.Add(objItem);
                }

                foreach (DotNetNuke.Common.FileItem objFile in arrFolders)
                {
                    // Backslashes are removed from the file item's text. The display text then
                    // drops "." plus the extension while the value keeps the full name: "main.xml"
                    // with "xml" shows "main" and stores "main.xml". Replace strips every
                    // occurrence, so "a.xml.xml" shows "a".
                    String fname = objFile.Text.Replace("\\", "");
                    objItem = new ListItem(fname.Replace("." + pExtensions, ""), fname);
                    pCombo.Items.Add(objItem);
                }
            }
        }

        /// <summary>
        /// Splits the culture on '-'. Non-empty parts fill xx, zz and yyyy in order, and a fourth
        /// part or later is ignored. Each placeholder found is then replaced in a lower-cased copy
        /// of the format.
        /// </summary>
        public static string ReturnLangParam(string langFormat, string culture)
        {
            // A null or empty culture gives an empty string whatever the format.
            if (string.IsNullOrEmpty(culture)) return string.Empty;
            string _sxx = "";
            string _szz = "";
            string _syyyy = "";
            int idx = 0;
            foreach (string m in culture.Split('-'))
            {
                if (!string.IsNullOrEmpty(m))
                {
                    switch (idx)
                    {
                        case 0:
                            _sxx = m;
                            break;
                        case 1:
                            _szz = m;
                            break;
                        case 2:
                            _syyyy = m;
                            break;
                        default:
                            break;
                    }
                    idx++;
                }
            }
            // Each step lower-cases the whole string built so far, so parts inserted earlier lose
            // their case when a later placeholder is replaced. Format "xx-zz-yyyy" with
            // "sr-Latn-CS" gives "sr-latn-CS", and format "xx-zz" with "en-US" gives "en-US".
            if (langFormat.ToLower().Contains("xx")) langFormat = langFormat.ToLower().Replace("xx", _sxx);
            if (langFormat.ToLower().Contains("zz")) langFormat = langFormat.ToLower().Replace("zz", _szz);
            // When the culture has no third part, "-yyyy" is removed together with its hyphen.
            // Format "xx-zz-yyyy" with "en-US" gives "en-us" with no trailing hyphen.
            if (langFormat.ToLower().Contains("yyyy")) langFormat = langFormat.ToLower().Replace((String.IsNullOrEmpty(_syyyy) ? "-yyyy" : "yyyy"), _syyyy);
            return langFormat;
        }

        /// <summary>
        /// Returns the domain alias of the first redirect policy for the portal whose HttpStatus is
        /// 200, or "" when there is none.
        /// </summary>
        public static string ReturnDomainRedirect200(int portalId, string currAlias)
        {
            // With portalId -1, every portal's policies are scanned for an alias equal to
            // currAlias ignoring case, and the matching policy's PortalId is used. With no match
            // the method returns "".
            if (portalId == -1) //try to find portalId, when calling by LE
            {
                DomainRedirectController _cDomRed = new DomainRedirectController();
                var _cPortal = new PortalController();
                ArrayList _listPortals = UtilsConfig.GetPortals();
                foreach (PortalInfo _pInfo in _listPortals)
                {
                    ArrayList _lrPolicies = _cDomRed.GetAllByPortalID(_pInfo.PortalID);

                    foreach (DomainRedirectInfo _drPolicy in _lrPolicies)
                    {
                        if (_drPolicy.DomainAlias.ToLower() == currAlias.ToLower())
                        {
                            portalId = _drPolicy.PortalId;
                            break;
                        }
                        if (portalId != -1) break;
                    }
                }
                if (portalId == -1) return "";
            }

            ArrayList lRedirectsPortal = new ArrayList();

            //check if List is in cache
            if (HttpContext.Current.Cache["ZalneLix_SEOUP_DomainsRedirectsLists" + portalId] != null)
            {
                lRedirectsPortal = (ArrayList)HttpContext.Current.Cache["ZalneLix_SEOUP_DomainsRedirectsLists" + portalId];
                foreach (DomainRedirectInfo drPolicy in lRedirectsPortal)
                {
                    // The non-short-circuit & evaluates both comparisons; the outcome is the same
                    // as with &&.
                    if (drPolicy.HttpStatus == 200 & drPolicy.PortalId == portalId)
                    {
                        return (currAlias == drPolicy.DomainAlias) ? currAlias : drPolicy.DomainAlias;
                    }
                }
                return "";
            }
            DomainRedirectController _cDomRedirect = new DomainRedirectController();
            lRedirectsPortal = _cDomRedirect.GetAllByPortalID(portalId);
            // Absolute five-minute expiry with no sliding. Cache.Add leaves an entry that another
            // request stored in the meantime, and this call still answers from its own freshly
            // loaded list.
            var expirationTime = DateTime.Now.AddMinutes(5);
            if (HttpContext.Current.Cache["ZalneLix_SEOUP_DomainsRedirectsLists" + portalId] == null)
            {
                HttpContext.Current.Cache.Add("ZalneLix_SEOUP_DomainsRedirectsLists" + portalId, lRedirectsPortal, null, expirationTime, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.High, null);
            }
            foreach (DomainRedirectInfo drPolicy in lRedirectsPortal)
            {
                if (drPolicy.HttpStatus == 200 & drPolicy.PortalId == portalId)
                {
                    return (currAlias == drPolicy.DomainAlias) ? currAlias : drPolicy.DomainAlias;
                }
            }
            return "";
        }

        public static void DDLSelectItem(DropDownList ddl, string pValue)
        {
            // The previous selection is cleared first so at most one item is selected. A value not
            // in the list leaves nothing selected, and the control then shows its first item.
            ddl.ClearSelection();
            ListItem selectedItem = ddl.Items.FindByValue(pValue);
            if (selectedItem != null)
            {
                selectedItem.Selected = true;
            }
        }

        /// <summary>
        /// Settings stay cached for 60 minutes. When the file is missing, a new default object is
        /// cached, so a file created later is seen only after expiry.
        /// </summary>
        public static LocalizeExtensionConfiguration ReturnLocalizeExtensionConfigurationByPortalID(int portalId)
        {
            if (HttpContext.Current.Cache["ZalneLix_SEOUP_LEConfig" + portalId] != null)
            {
                return (LocalizeExtensionConfiguration)HttpContext.Current.Cache["ZalneLix_SEOUP_LEConfig" + portalId];
            }
            LocalizeExtensionConfiguration settings = new LocalizeExtensionConfiguration();

            // Portal 2 reads localextension_settings_2.xml. Portal -1 falls back to the viewstate
            // settings name, viewstate_settings_-1.xml.
            string fileNameSettings = UtilsConfig.ReturnViewStateSettingsFileName(portalId);
            if (portalId != -1) fileNameSettings = UtilsConfig.ReturnLocalizeExtensionSettingsFileName(portalId);
            if (File.Exists(fileNameSettings))
            {
                settings = (LocalizeExtensionConfiguration)UtilsConfig.Deserialize(fileNameSettings, settings);
            }
            var expirationTime = DateTime.Now.AddMinutes(60);
            if (HttpContext.Current.Cache["ZalneLix_SEOUP_LEConfig" + portalId] == null)
            {
                HttpContext.Current.Cache.Add("ZalneLix_SEOUP_LEConfig" + portalId, settings, null, expirationTime, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.High, null);
            }
            return settings;
        }

        /// <summary>
        /// Maps a language code, the first part of a culture, to the full culture code of a locale
        /// DNN returns for Null.NullInteger. Returns null when no locale matches.
        /// </summary>
        public static string ReturnCultureCodeByLangCode(string languageCode)
        {
            // get the matching languages
            Dictionary<string, string> localeLanguages = new Dictionary<string, string>();

            if (HttpContext.Current.Cache["SEOUP_LE_LocalizizationLists"] != null)
            {
                localeLanguages = (Dictionary<string, string>)HttpContext.Current.Cache["SEOUP_LE_LocalizizationLists"];
                // On a cache hit, an unknown code returns null without reloading the locales.
                if (localeLanguages.ContainsKey(languageCode)) return localeLanguages[languageCode];
            }
            else
            {
                var _locales = Localization.GetLocales(Null.NullInteger);
                foreach (KeyValuePair<string, Locale> _locale in _locales)
                {
                    // With format "xx", ReturnLangParam returns the first culture part unchanged:
                    // "en-US" gives key "en". The dictionary compares case-sensitively, so "EN"
                    // would not match.
                    string _key = UtilsConfig.ReturnLangParam("xx", _locale.Key);
                    // When several cultures share a language, such as "en-US" and "en-GB", only
                    // the first one enumerated is kept for that key.
                    if (!localeLanguages.ContainsKey(_key))
                    {
                        localeLanguages.Add(_key, _locale.Key);
                    }
                }
                var expirationTime = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache["SEOUP_LE_LocalizizationLists"] == null)
                {
                    HttpContext.Current.Cache.Add("SEOUP_LE_LocalizizationLists", localeLanguages, null, expirationTime, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.High, null);
                }
                if (localeLanguages.ContainsKey(languageCode)) return localeLanguages[languageCode];
            }
            return null;
        }

        /// <summary>
        /// Culture codes are lower-cased before storing, so "de-DE" becomes "de-de". The list is
        /// cached per portal for 60 minutes.
        /// </summary>
        public static StringCollection GetLanguagesByPortalID(int portalId)
        {
            if (HttpContext.Current.Cache["SEOUP_LE_LanguagesPortal" + portalId] != null)
            {
                return (StringCollection)HttpContext.Current.Cache["SEOUP_LE_LanguagesPortal" + portalId];
            }
            StringCollection languages = new StringCollection();
            var _locales = Localization.GetLocales(portalId);
            foreach (KeyValuePair<string, Locale> _locale in _locales)
            {
                languages.Add(_locale.Key.ToLowerInvariant());
            }
            var expirationTime = DateTime.Now.AddMinutes(60);
            if (HttpContext.Current.Cache["SEOUP_LE_LanguagesPortal" + portalId] == null)
            {
                HttpContext.Current.Cache.Add("SEOUP_LE_LanguagesPortal" + portalId, languages, null, expirationTime, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.High, null);
            }

            return languages;
        }

        public static void CreateSEOWebConfigBackup(string fileName)
        {
            // The counter is incremented and saved before the copy, so a failed copy still uses up
            // its number. A counter of 4 becomes 5 and produces seoup-5-web.config.
            string _bFileName = "seoup-{0}-web.config";
            SeqBackupsNumbers backups = new SeqBackupsNumbers();
            backups = SeqBackupsNumbers.DeserializeBackups(backups);
            backups.seoup = backups.seoup + 1;
            backups.SerializeBackups();
            _bFileName = string.Format(_bFileName, backups.seoup);
            String folder = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\";
            // An existing backup with the same number is replaced.
            if (File.Exists(folder + "\\" + _bFileName)) File.Delete(folder + "\\" + _bFileName);
            File.Copy(fileName, folder + "\\" + _bFileName, true);
        }

        /// <summary>
        /// Same steps as the SEO backup, but with its own "le" counter, so each kind of backup is
        /// numbered independently.
        /// </summary>
        public static void CreateLEWebConfigBackup(string fileName)
        {
            string _bFileName = "le-{0}-web.config";
            SeqBackupsNumbers backups = new SeqBackupsNumbers();
            backups = SeqBackupsNumbers.DeserializeBackups(backups);
            backups.le = backups.le + 1;
            backups.SerializeBackups();
            _bFileName = string.Format(_bFileName, backups.le);
            String folder = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\";
            if (File.Exists(folder + "\\" + _bFileName)) File.Delete(folder + "\\" + _bFileName);
            File.Copy(fileName, folder + "\\" + _bFileName, true);
        }

        /// <summary>
        /// Same steps, using the "cp" counter and prefix.
        /// </summary>
        public static void CreateCPWebConfigBackup(string fileName)
        {
            string _bFileName = "cp-{0}-web.config";
            SeqBackupsNumbers backups = new SeqBackupsNumbers();
            backups = SeqBackupsNumbers.DeserializeBackups(backups);
            backups.cp = backups.cp + 1;
            backups.SerializeBackups();
            _bFileName = string.Format(_bFileName, backups.cp);
            String folder = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\";
            if (File.Exists(folder + "\\" + _bFileName)) File.Delete(folder + "\\" + _bFileName);
            File.Copy(fileName, folder + "\\" + _bFileName, true);
        }
        /// <summary>
        /// Same steps, using the "oset" counter and prefix.
        /// </summary>
        public static void CreateOSetWebConfigBackup(string fileName)
        {
            string _bFileName = "oset-{0}-web.config";
            SeqBackupsNumbers backups = new SeqBackupsNumbers();
            backups = SeqBackupsNumbers.DeserializeBackups(backups);
            backups.oset = backups.oset + 1;
            backups.SerializeBackups();
            _bFileName = string.Format(_bFileName, backups.oset);
            String folder = HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\Config\\";
            if (File.Exists(folder + "\\" + _bFileName)) File.Delete(folder + "\\" + _bFileName);
            File.Copy(fileName, folder + "\\" + _bFileName, true);
        }

        /// <summary>
        /// Finds the longest portal alias at the start of a URL. Segments are split on '/', and
        /// empty segments and any segment containing "http" (including the scheme) are skipped.
        /// </summary>
        public static string ReturnAliasFromUrl(string inputUrl, string pScheme, bool replaceScheme)
        {
            string sRet = "";
            string[] words = inputUrl.Split(Convert.ToChar("/"));
            PortalAliasInfo pInfo = null;
            PortalAliasInfo pInfoTest = null;
            if (words.Length > 0)
            {
                foreach (string word in words)
                {
                    if (!word.Contains("http") & !String.IsNullOrEmpty(word))
                    {
                        if (sRet == "") sRet = word;
                        else sRet = sRet + "/" + word;
                        if (pInfo == null)
                        {
                            pInfo = PortalAliasController.GetPortalAliasInfo(sRet); ;
                        }
                        else
                        {
                            pInfoTest = PortalAliasController.GetPortalAliasInfo(sRet);
                            if (pInfoTest != null) break;
                            else
                            {
                                sRet = sRet.Replace("/" + word, "");
                                break;
                            }
                        }
                    }

                }
            }
            if (replaceScheme) sRet = sRet.Replace(pScheme + "://", "");
            return sRet;
        }

        public static string ReturnLicenseKeyFileName()
        {
            String folder = (HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME);
            return (folder + "\\" + "seolic.rgv");
        }

        public static Boolean IsValidDomain(string input)
        {
            if (string.IsNullOrEmpty(input)) return false;
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"^(http|https|ftp)://([a-zA-Z0-9_-]*(?:\.[a-zA-Z0-9_-]*)+):?([0-9]+)?/?");
            return re.IsMatch(input);
        }

        public static string ReturnPortalAliasByTabId(int tabId)
        {
            // One process-wide map from tab ID to domain alias, cached for 60 minutes.
            Dictionary<string, string> cache = new Dictionary<string, string>(); // cache[tabId] = aliasname
            const string _sCacheKey = "ZALNELIX_SEOUP_TabsPortalAlias_Cache";
            string _sKey = tabId.ToString();
            if (HttpContext.Current.Cache[_sCacheKey] != null)
            {
                cache = (Dictionary<string, string>)HttpContext.Current.Cache[_sCacheKey];
                if (cache.ContainsKey(_sKey))
                {
                    return cache[_sKey];
                }
                else
                {
                    // A new dictionary is filled and then replaces the cached one, so other
                    // requests holding the old instance never see it empty or partly filled.
                    cache = new Dictionary<string, string>();
                    // The old entry is removed before reloading because Cache.Add does not
                    // overwrite an existing key. Any tab ID missing from the map reloads the whole
                    // map on every call.
                    HttpContext.Current.Cache.Remove(_sCacheKey);
                    var result = DataProvider.Instance().ZalneLix_SEOUP_GetDomainAliasByTabs();
                    DataTable dtResult = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(result);
                    foreach (DataRow row in dtResult.Rows)
                    {
                        // Dictionary.Add throws ArgumentException on a repeated TabID, so the
                        // query has to return at most one row per tab.
                        cache.Add(row["TabID"].ToString(), row["DomainAlias"].ToString());
                    }
                    var expirationTime = DateTime.Now.AddMinutes(60);
                    // Another request may store a map between the Remove and this check. In that
                    // case this instance is not cached but still answers the current lookup.
                    if (HttpContext.Current.Cache[_sCacheKey] == null)
                    {
                        HttpContext.Current.Cache.Add(_sCacheKey, cache, null, expirationTime, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.High, null);
                    }
                    if (cache.ContainsKey(_sKey))
                    {
                        return cache[_sKey];
                    }
                }
            }
            else
            {
                var result = DataProvider.Instance().ZalneLix_SEOUP_GetDomainAliasByTabs();
                DataTable dtResult = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(result);
                foreach (DataRow row in dtResult.Rows)
                {
                    cache.Add(row["TabID"].ToString(), row["DomainAlias"].ToString());
                }

                var expirationTime = DateTime.Now.AddMinutes(60);
                if (HttpContext.Current.Cache[_sCacheKey] == null)
                {
                    HttpContext.Current.Cache.Add(_sCacheKey, cache, null, expirationTime, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.High, null);
                }
                if (cache.ContainsKey(_sKey))
                {
                    return cache[_sKey];
                }
            }
            // An empty string means no alias was found for the tab, even after a fresh load.
            return "";
        }

        public static string ReturnCDNSettingsFileName(int portalId)
        {
            // Portal 1 gives ...\cdn_settings_1.xml.
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME + "\\cdn_settings_" + portalId + ".xml";
        }

        public static string GetVirtualPath(string physicalPath)
        {
            if (string.IsNullOrEmpty(physicalPath))
            {
                return "";
            }
            var rootPath = HttpContext.Current.Server.MapPath("~/");

            physicalPath = physicalPath.Replace(rootPath, "");
            physicalPath = physicalPath.Replace("\\", "/");

            return "http://" + DotNetNuke.Common.Globals.GetPortalSettings().PortalAlias.HTTPAlias + "/" + physicalPath;
        }

        public static bool IsContentLocalizationEnabled(int portalId)
        {
             // Reads the portal setting as a boolean and defaults to false when it is absent.
             return PortalController.GetPortalSettingAsBoolean("ContentLocalizationEnabled", portalId, false);
        }

        public static string ReturnBackupNumbersFileName()
        {
            return HttpRuntime.AppDomainAppPath + "\\DesktopModules\\ZalneLix.SEO.URLProvider\\" + Consts._c_CONFIGURATION_FOLDERNAME + "\\backup_numbers.xml";
        }
        public static ArrayList GetPortals()
        {
            int portalCount = 0;
            // "%" is a SQL wildcard matching every portal name. Page 0 with size 1000 returns at
            // most 1000 portals, and the total count is discarded.
            return PortalController.GetPortalsByName("%", 0, 1000, ref portalCount);
        }

        /// <summary>
        /// Returns true as soon as a character has category OtherLetter, meaning letters without
        /// case such as CJK, Arabic or Hebrew. Accented Latin letters such as 'é' are
        /// LowercaseLetter and give false, as does an empty string.
        /// </summary>
        public static bool IsContainsUnicode(string word)
        {
            bool isUnicode = false;
            for (int i = 0; i < word.Length; i++)
            {
                if (char.GetUnicodeCategory(word[i]) == UnicodeCategory.OtherLetter)
                {
                    isUnicode = true;
                    break;
                }
            }
            return isUnicode;
        }
    }
}
