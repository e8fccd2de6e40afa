/*
 * Holds one portal's URL-rewriting settings as an XML-serializable object. The constructor sets
 * defaults, so any element missing from a settings file keeps its default value.
 * PortalDefaultConfiguration adds nothing and carries the same defaults under a separate type.
 */
using System;
using System.Xml.Serialization;

namespace ZalneLix.SEO.URLProvider.Config
{
    /// <summary>
    /// Marks the type for runtime serialization; XmlSerializer itself needs only the public
    /// parameterless constructor and public read-write properties.
    /// </summary>
    [Serializable]
    public class PortalConfiguration
    {
        #region Private Members

        private string _replaceSpaceWithChar;

        #endregion

        #region Constructors

		// initialize objects that could not be initialized through XmlSerializer
		public PortalConfiguration()
		{
			// Assigns the backing field directly, so this default skips the validation in the
			// ReplaceSpaceWithChar setter.
			this._replaceSpaceWithChar = Consts._c_DEFAULT_REPLACE_WITH_CHAR;
			this.PageExtension = ".aspx";
			this.Enable404Redirect = true;
			this.EnableFriendlyURLs = true;
			this.EnableRewriteLinkClick =  true;
			this.PortalId = -1;
			ModuleTabID = -1;
			RewriteLogin = false;
			RewriteRegister = false;
			DefaultURLFormat = URLFormat.SEOFriendly;
			KeepAliveEnabled = false;
			KeepAliveUrl = "";
			RightToLeftLanguage = false;
			GenerateRuleDefaultHomePage = false;
			GenerateEmptyRuleDefaultHomePage = false;
			EmptyRuleDefaultHomePageHttpStatus = "200";
			EnableLanguageParameterInUrls = false;
			FormatOfLanguageStringInURL = Consts._c_DefaultFormatOfLanguageStringInURL;
            EnableCDN = false;
        }

        #endregion
        #region Public Properties

        public URLFormat DefaultURLFormat { get; set; }
        public bool Enable404Redirect { get; set; }
        public bool EnableFriendlyURLs { get; set; }
        public bool EnableRewriteLinkClick { get; set; }
        public bool KeepAliveEnabled { get; set; }
        public string KeepAliveUrl { get; set; }
        public int ModuleTabID { get; set; }
        public string PageExtension { get; set; }
        public int PortalId { get; set; }

        public string ReplaceSpaceWithChar
        {
            get { return _replaceSpaceWithChar; }
            // Every assignment, including each one XmlSerializer makes while reading a file,
            // passes through ReturnValidReplaceWithCharSetting before it is stored.
            set { _replaceSpaceWithChar = Utils.Tabs.ReplaceUtils.ReturnValidReplaceWithCharSetting(value); }
        }

        public bool RewriteLogin { get; set; }
        public bool RewriteRegister { get; set; }
        public bool RightToLeftLanguage { get; set; }
		public bool GenerateRuleDefaultHomePage { get; set; }
		public bool GenerateEmptyRuleDefaultHomePage { get; set; }
		public string EmptyRuleDefaultHomePageHttpStatus { get; set; }
        public bool EnableLanguageParameterInUrls { get; set; }
        public string FormatOfLanguageStringInURL { get; set; }
        /// <summary>
        /// Left out of the portal settings XML; PortalSettingsDictionaryController fills it from
        /// the separate CDN config file after loading.
        /// </summary>
        [XmlIgnore]
        public bool EnableCDN { get; set; }

        #endregion
    }

    [Serializable]
    public class PortalDefaultConfiguration : PortalConfiguration
    {
        #region Constructors

        public PortalDefaultConfiguration()
        {
        }

        #endregion
    }
}
