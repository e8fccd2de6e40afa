using System;
using System.Configuration;
using System.Web;
using System.Web.Configuration;

namespace ZalneLix.SEO.URLProvider.Utils.Combine
{
    /// <summary>
    /// The combineAndMinify section of web.config, as CombineWebConfigController writes it from
    /// the SEOCombineAndMinify settings control. The defaults are the control's defaults.
    /// </summary>
    public class ConfigSection : ConfigurationSection
    {
        private const string _sectionName = "combineAndMinify";

        /// <summary>
        /// Never, Always, ReleaseModeOnly or DebugModeOnly (debug = compilation debug="true").
        /// </summary>
        [ConfigurationProperty("active", DefaultValue = "ReleaseModeOnly")]
        public string Active
        {
            get { return (string)this["active"]; }
            set { this["active"] = value; }
        }

        /// <summary>
        /// None, PerGroup (each run of consecutive style sheets) or All.
        /// </summary>
        [ConfigurationProperty("combineCSSFiles", DefaultValue = "PerGroup")]
        public string CombineCSSFiles
        {
            get { return (string)this["combineCSSFiles"]; }
            set { this["combineCSSFiles"] = value; }
        }

        /// <summary>
        /// None, PerGroup (each run of consecutive scripts) or All.
        /// </summary>
        [ConfigurationProperty("combineJavaScriptFiles", DefaultValue = "PerGroup")]
        public string CombineJavaScriptFiles
        {
            get { return (string)this["combineJavaScriptFiles"]; }
            set { this["combineJavaScriptFiles"] = value; }
        }

        /// <summary>
        /// None, PerSite, PerFolder, PerPage or PerUrl: how widely the head adapter shares the
        /// tags it made.
        /// </summary>
        [ConfigurationProperty("headCaching", DefaultValue = "None")]
        public string HeadCaching
        {
            get { return (string)this["headCaching"]; }
            set { this["headCaching"] = value; }
        }

        [ConfigurationProperty("preloadAllImages", DefaultValue = false)]
        public bool PreloadAllImages
        {
            get { return (bool)this["preloadAllImages"]; }
            set { this["preloadAllImages"] = value; }
        }

        [ConfigurationProperty("makeImageUrlsLowercase", DefaultValue = false)]
        public bool MakeImageUrlsLowercase
        {
            get { return (bool)this["makeImageUrlsLowercase"]; }
            set { this["makeImageUrlsLowercase"] = value; }
        }

        [ConfigurationProperty("minifyCSS", DefaultValue = true)]
        public bool MinifyCSS
        {
            get { return (bool)this["minifyCSS"]; }
            set { this["minifyCSS"] = value; }
        }

        [ConfigurationProperty("minifyJavaScript", DefaultValue = true)]
        public bool MinifyJavaScript
        {
            get { return (bool)this["minifyJavaScript"]; }
            set { this["minifyJavaScript"] = value; }
        }

        [ConfigurationProperty("insertVersionIdInImageUrls", DefaultValue = false)]
        public bool InsertVersionIdInImageUrls
        {
            get { return (bool)this["insertVersionIdInImageUrls"]; }
            set { this["insertVersionIdInImageUrls"] = value; }
        }

        [ConfigurationProperty("removeWhitespace", DefaultValue = false)]
        public bool RemoveWhitespace
        {
            get { return (bool)this["removeWhitespace"]; }
            set { this["removeWhitespace"] = value; }
        }

        /// <summary>
        /// The section of the site, or null when web.config has none (combining switched off).
        /// </summary>
        internal static ConfigSection Current
        {
            get { return WebConfigurationManager.GetSection(_sectionName) as ConfigSection; }
        }

        /// <summary>
        /// Whether combining and minifying apply to this request, by the active setting.
        /// </summary>
        internal bool IsActive(HttpContext context)
        {
            switch (Active)
            {
                case "Always":
                    return true;
                case "ReleaseModeOnly":
                    return !context.IsDebuggingEnabled;
                case "DebugModeOnly":
                    return context.IsDebuggingEnabled;
                default:
                    return false;
            }
        }
    }
}
