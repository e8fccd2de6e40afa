using System;
using System.Xml.Serialization;

namespace ZalneLix.SEO.URLProvider.Config
{
    /// <summary>
    /// Settings shared by all portals, kept in Config/global_settings.xml under
    /// DesktopModules/ZalneLix.SEO.URLProvider and read and written through
    /// UtilsConfig.Deserialize/Serialize. The constructor sets the defaults that apply when the
    /// file is missing or lacks an element, since XmlSerializer runs it before reading.
    /// </summary>
    [Serializable]
    public class GlobalConfiguration
    {
        #region Constructors

        public GlobalConfiguration()
        {
            // Both lists are regular expressions matched against the request; an empty
            // expression would match every request, so the defaults are never empty.
            DoNotRewrite = "/portals/|/desktopmodules/|/providers/|/install/|/js/|linkclick\\.aspx|\\.axd|\\.ashx|\\.asmx";
            ExcludeFileExtensions = "\\.(css|js|gif|jpg|jpeg|png|bmp|ico|swf|flv|txt|xml|pdf|zip|axd|ashx|asmx)(\\?|$)";
            // Minutes.
            CacheTimeout = 60;
            KeepAliveRequestMinutes = 10;
            CapitalsURLToSmallLetters = false;
            Generate301RulesAllPagesWithCapitals = false;
            LoggingOnOff = false;
            BackupWebConfig = true;
            EncodeNationalCharacters = false;
            ReplaceRobotstxtFile = false;
            AbsoluteRulesMatch = false;
            EnablePlugRules = false;
            LocalizationSelect = LocalizationSelector.None;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Regular expression of request URLs that are neither rewritten nor filtered.
        /// </summary>
        public string DoNotRewrite { get; set; }

        /// <summary>
        /// Minutes that the rule and tab dictionaries stay cached.
        /// </summary>
        public int CacheTimeout { get; set; }

        /// <summary>
        /// Minutes between two keep-alive requests to each portal.
        /// </summary>
        public int KeepAliveRequestMinutes { get; set; }

        public bool CapitalsURLToSmallLetters { get; set; }
        public bool Generate301RulesAllPagesWithCapitals { get; set; }
        public bool LoggingOnOff { get; set; }

        /// <summary>
        /// Regular expression of request paths that never get the 404 page.
        /// </summary>
        public string ExcludeFileExtensions { get; set; }

        /// <summary>
        /// A copy of web.config is saved before the provider changes it.
        /// </summary>
        public bool BackupWebConfig { get; set; }

        public bool EncodeNationalCharacters { get; set; }
        public bool ReplaceRobotstxtFile { get; set; }
        public bool AbsoluteRulesMatch { get; set; }
        public bool EnablePlugRules { get; set; }
        public LocalizationSelector LocalizationSelect { get; set; }

        #endregion
    }
}
