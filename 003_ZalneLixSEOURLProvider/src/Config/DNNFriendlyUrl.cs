/*
 * Collects the friendly-URL settings from three sources: the attributes of the configured
 * provider, a portal-default settings file and a global settings file. All three are read once in
 * the constructor. Provider attributes and global values are stored directly. Most portal-level
 * getters instead resolve their value on each call through returnPropertyValue. That method looks
 * in a dictionary of per-portal configurations keyed by portal id and falls back to the
 * portal-default file contents, so what those getters return depends on PortalId at the moment of
 * the call. Set PortalId before reading them.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using ZalneLix.SEO;
using ZalneLix.SEO.URLProvider.Utils.Tabs;
using DotNetNuke.Entities.Users;
using ZalneLix.SEO.URLProvider.Utils;
using ZalneLix.SEO.URLProvider.Utils.Robots;
using ZalneLix.SEO.URLProvider.Utils.LocalExtens;
using DotNetNuke.Entities.Host;
using Microsoft.ApplicationBlocks.Data;


#endregion

namespace ZalneLix.SEO.URLProvider.Config
{
    /// <summary>
    /// Built from a DNN Provider entry; a caller may also pass null, which keeps only the
    /// hard-coded defaults assigned at the top of the constructor.
    /// </summary>
    public class DNNFriendlyUrl
	{
	    #region Fields

	    /// <summary>
	    /// Assigned only in the constructor from provider attributes; with a null provider they
	    /// keep their type defaults (null or false).
	    /// </summary>
	    private readonly string _fileExtension;
	    private readonly bool _includePageName;
	    /// <summary>
	    /// Contents of the portal-default settings file, used by returnPropertyValue whenever no
	    /// per-portal entry applies; stays null when the constructor received a null provider.
	    /// </summary>
	    private readonly PortalDefaultConfiguration _portalDefaultConfig;
	    private readonly string _regexMatch;
	    private readonly string _urlFormat;

	    #endregion

	    #region  Private Properties

	    /// <summary>
	    /// Backing fields for the setters below; the getters of the portal-level properties read
	    /// through returnPropertyValue rather than these fields.
	    /// </summary>
	    private string _defaultURLFormat;
	    private bool _enable404Redirect;
	    private bool _enableRewriteLinkClick;
	    private int _moduleTabID;
	    private string _pageExtension;
	    /// <summary>
	    /// -1 means no portal is selected, and returnPropertyValue then answers from the
	    /// portal-default configuration.
	    /// </summary>
	    private int _portalId;
	    private string _replaceSpaceWithChar;
	    private bool _rewriteLogin;
	    private bool _rewriteRegister;
	    private bool _rightToLeftLanguage;
	    private string _excludeFileExtensions;
	    private bool _EnableLanguageParameterInUrls;
	    private string _FormatOfLanguageStringInURL;

	    #endregion

	    #region  Public Constructor

	    /// <summary>
	    /// Order matters here: the portal-default file is loaded before any portal-level getter can
	    /// run, and the global settings fill the auto-properties last.
	    /// </summary>
	    public DNNFriendlyUrl(Provider provider)
	    {
	        // These defaults are assigned before the null check so they hold even when no provider
	        // is given.
	        _urlFormat = "HumanFriendly";
	        _moduleTabID = -1;
	        _pageExtension = ".aspx";
	        _portalId = -1;
            _replaceSpaceWithChar = Consts._c_DEFAULT_REPLACE_WITH_CHAR;

	        // Without a provider the constructor stops here, so the global settings below are
	        // never loaded and those properties stay at 0, false or null.
	        if (provider == null)
	            return;
	        _portalDefaultConfig = new PortalDefaultConfiguration();
	        string configDefaultPath = UtilsConfig.ReturnPortalDefaultSettingsFileName(Consts._c_MODULE_NAME);
	        // When the file is absent, the freshly constructed PortalDefaultConfiguration with its
	        // own defaults is kept.
	        if (File.Exists(configDefaultPath))
	        {
	            _portalDefaultConfig = (PortalDefaultConfiguration) UtilsConfig.Deserialize(configDefaultPath, _portalDefaultConfig);
	        }
	        // bool.Parse accepts only true or false (case-insensitive, surrounding whitespace
	        // allowed) and throws FormatException otherwise; an absent or empty attribute means
	        // true.
	        _includePageName = !string.IsNullOrEmpty(provider.Attributes["includePageName"])
	                               ? bool.Parse(provider.Attributes["includePageName"])
	                               : true;
	        // The default pattern matches any single character that is not an ASCII letter, digit
	        // or space.
	        _regexMatch = !string.IsNullOrEmpty(provider.Attributes["regexMatch"])
	                          ? provider.Attributes["regexMatch"]
	                          : "[^a-zA-Z0-9 ]";
	        _fileExtension = !string.IsNullOrEmpty(provider.Attributes["fileExtension"])
	                             ? provider.Attributes["fileExtension"]
	                             : ".aspx";
	        if (!string.IsNullOrEmpty(provider.Attributes["urlFormat"]))
	            _urlFormat = provider.Attributes["urlFormat"];

	        // Unlike the attributes above, this test is only for null, so an empty attribute sets
	        // an empty extension instead of keeping .aspx.
	        if (provider.Attributes[Consts._c_PAGEEXTENSION] != null)
	            _pageExtension = provider.Attributes[Consts._c_PAGEEXTENSION];
            // A present attribute is passed through the ReplaceUtils validator; an absent one
            // yields the constant default.
            _replaceSpaceWithChar = provider.Attributes[Consts._c_REPLACE_WITH_CHAR_SETTING] == null
                                        ? Consts._c_DEFAULT_REPLACE_WITH_CHAR
                                        : ReplaceUtils.ReturnValidReplaceWithCharSetting(
                                              provider.Attributes[Consts._c_REPLACE_WITH_CHAR_SETTING]);
	        // The tab id attribute goes through the same validator and then int.Parse, which
	        // throws on text that is not an integer; an absent attribute means -1.
	        _moduleTabID = provider.Attributes[Consts._c_MODULE_TAB_ID_SETTINGS] == null
	                           ? -1
	                           : int.Parse(
	                               ReplaceUtils.ReturnValidReplaceWithCharSetting(
	                                   provider.Attributes[Consts._c_MODULE_TAB_ID_SETTINGS]));
	        // Global settings are read the same way as the portal defaults: the file contents if
	        // the file exists, otherwise a default instance.
	        var globalConfig = new GlobalConfiguration();
	        string globalSettingsPath = UtilsConfig.ReturnGlobalSettingsFileName();
	        if (File.Exists(globalSettingsPath))
	        {
	            globalConfig = (GlobalConfiguration) UtilsConfig.Deserialize(globalSettingsPath, globalConfig);
	        }
	        // Removes every occurrence of the substring "/portals/|", e.g.
	        // "/admin/|/portals/|/images/" becomes "/admin/|/images/".
	        DoNotRewrite = globalConfig.DoNotRewrite.Replace("/portals/|", "");
	        CacheTimeout = globalConfig.CacheTimeout;
	        KeepAliveRequestMinutes = globalConfig.KeepAliveRequestMinutes;
	        CapitalsURLToSmallLetters = globalConfig.CapitalsURLToSmallLetters;
	        Generate301RulesAllPagesWithCapitals = globalConfig.Generate301RulesAllPagesWithCapitals;
	        LoggingOnOff = globalConfig.LoggingOnOff;
	        _rewriteLogin = false;
	        _rewriteRegister = false;
	        _rightToLeftLanguage = false;
	        _excludeFileExtensions = globalConfig.ExcludeFileExtensions;
	        EncodeNationalCharacters = globalConfig.EncodeNationalCharacters;
	        LocalizationSelect = globalConfig.LocalizationSelect;
	        ReplaceRobotstxtFile = globalConfig.ReplaceRobotstxtFile;
	        EnablePlugRules = globalConfig.EnablePlugRules;
	        AbsoluteRulesMatch = globalConfig.AbsoluteRulesMatch;
	    }

	    #endregion

	    #region Public Properties

	    #region Config.xml

	    /// <summary>
	    /// Passed to the portal settings dictionary controller on every per-portal lookup.
	    /// </summary>
	    public int CacheTimeout { get; set; }

	    public bool CapitalsURLToSmallLetters { get; set; }

	    /// <summary>
	    /// The getter reads the portal configuration, not _defaultURLFormat, and receives the
	    /// format already converted to a string.
	    /// </summary>
	    public string DefaultURLFormat
	    {
	        get { return (string) returnPropertyValue("DefaultURLFormat"); }
	        set { _defaultURLFormat = value; }
	    }

	    public string DoNotRewrite { get; set; }

	    public bool Enable404Redirect
	    {
	        // Unboxes the lookup result; the name matches a switch case, so the lookup does not
	        // return null for an unknown name.
	        get { return (bool) returnPropertyValue("Enable404Redirect"); }
	        set { _enable404Redirect = value; }
	    }

	    public bool EnableRewriteLinkClick
	    {
	        get { return (bool)returnPropertyValue("EnableRewriteLinkClick"); }
	        set { _enableRewriteLinkClick = value; }
	    }

	    public string FileExtension
	    {
	        get { return _fileExtension; }
	    }

	    public bool Generate301RulesAllPagesWithCapitals { get; set; }

	    public bool IncludePageName
	    {
	        get { return _includePageName; }
	    }

	    public int KeepAliveRequestMinutes { get; set; }

	    public bool LoggingOnOff { get; set; }

	    public int ModuleTabID
	    {
	        // Comes from the portal configuration, not from the tab id attribute parsed in the
	        // constructor.
	        get { return (int) returnPropertyValue("ModuleTabID");}
	        set { _moduleTabID = value; }
	    }

	    public string PageExtension
	    {
	        get { return (string) returnPropertyValue("PageExtension"); }
	        set { _pageExtension = value; }
	    }

	    public int PortalId
	    {
	        get { return _portalId; }
	        set { _portalId = value; }
	    }

	    public string RegexMatch
	    {
	        get { return _regexMatch; }
	    }

	    public string ReplaceSpaceWithChar
	    {
	        // Read per portal; the setter runs the value through the same validator as the
	        // provider attribute.
	        get { return (string) returnPropertyValue("ReplaceSpaceWithChar"); }
	        set { _replaceSpaceWithChar = ReplaceUtils.ReturnValidReplaceWithCharSetting(value); }
	    }

	    public bool RewriteLogin
	    {
	        get { return (bool) returnPropertyValue("RewriteLogin"); }
	        set { _rewriteLogin = value; }
	    }

	    public bool RewriteRegister
	    {
	        get { return (bool) returnPropertyValue("RewriteRegister"); }
	        set { _rewriteRegister = value; }
	    }

	    public bool RightToLeftLanguage
	    {
	        get { return (bool) returnPropertyValue("RightToLeftLanguage"); }
	        set { _rightToLeftLanguage = value; }
	    }

	    /// <summary>
	    /// Derived per portal from EnableFriendlyURLs: true yields "HumanFriendly", false yields
	    /// "SearchFriendly".
	    /// </summary>
	    public string UrlFormat
	    {
	        get { return (string) returnPropertyValue("UrlFormat"); }
	    }

	    /// <summary>
	    /// Returns the provider attribute urlFormat (default "HumanFriendly"), independent of
	    /// portal settings.
	    /// </summary>
	    public string UseUrlFormat
	    {
	        get { return _urlFormat; }
	    }

	    public string ExcludeFileExtensions
	    {
	        get { return _excludeFileExtensions; }
	        set { _excludeFileExtensions = value; }
	    }

	    public bool EncodeNationalCharacters { get; set; }

	    public LocalizationSelector LocalizationSelect { get; set; }

	    public bool ReplaceRobotstxtFile { get; set; }

	    public bool EnablePlugRules { get; set; }

	    public bool AbsoluteRulesMatch { get; set; }

	    #region InfoBlock properties

	    public bool EnableLanguageParameterInUrls
	    {
	        get { return (bool)returnPropertyValue("EnableLanguageParameterInUrls"); }
	        set { _EnableLanguageParameterInUrls = value; }
	    }
        public string FormatOfLanguageStringInUrl
				{
					// The lookup key spells "URL" in capitals, unlike the property name; switch
					// matching is case-sensitive, so this string must stay identical to the case
					// label.
					get { return (string)returnPropertyValue("FormatOfLanguageStringInURL"); }
					set { _FormatOfLanguageStringInURL = value; }
				}
        public bool EnableFriendlyURLs
        {
            get { return (bool)returnPropertyValue("EnableFriendlyURLs"); }
        }

        public bool GenerateEmptyRuleDefaultHomePage
        {
            get { return (bool)returnPropertyValue("GenerateEmptyRuleDefaultHomePage"); }
        }

				public bool EnableCDN
				{
				    get { return (bool)returnPropertyValue("EnableCDN"); }
				}

        #endregion

	    #endregion

	    #endregion

	    /// <summary>
	    /// Resolves a portal-level setting by name. It fetches the dictionary of portal
	    /// configurations, passing CacheTimeout, and looks up the current portal id as a string,
	    /// e.g. PortalId 3 uses key "3". If the dictionary is null, PortalId is -1 or the key is
	    /// missing, the value comes from the portal-default file instead. An empty name or a name
	    /// matched by no case yields null, which the bool and int getters cannot unbox.
	    /// </summary>
	    private object returnPropertyValue(string propertyName)
	    {
	        // Returns before the dictionary is fetched, so an empty name never touches the
	        // settings controller.
	        if (propertyName == string.Empty)
	            return null;
	        object finalValue = null;

            Dictionary<string,object> portalSettingsDictionary =
                 PortalSettingsDictionaryController.GetPortalSettingsDictionary(CacheTimeout);

            // Dictionary keys are portal ids in string form.
            var stringPortal = _portalId.ToString();

	        switch (propertyName)
	        {
	            case "PageExtension":
	                // This guard is repeated in every case: any one of the three conditions
	                // selects the portal-default value.
	                if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
	                    finalValue = _portalDefaultConfig.PageExtension;
	                else
	                    if (portalSettingsDictionary.ContainsKey(stringPortal))
	                    {
	                        // The stored entry is cast to PortalConfiguration; an entry of another
	                        // type would throw InvalidCastException.
	                        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal] ;
	                        finalValue = finalPortalConfig.PageExtension;
	                    }
	                break;
	            case "ReplaceSpaceWithChar":
	                if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
	                    finalValue = _portalDefaultConfig.ReplaceSpaceWithChar;
	                else
	                    if (portalSettingsDictionary.ContainsKey(stringPortal))
	                    {
	                        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
	                        finalValue = finalPortalConfig.ReplaceSpaceWithChar;
	                    }
	                break;
	            case "ModuleTabID":
	                if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
	                    finalValue = _portalDefaultConfig.ModuleTabID;
	                else
	                    if (portalSettingsDictionary.ContainsKey(stringPortal))
	                    {
	                        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
	                        finalValue = finalPortalConfig.ModuleTabID;
	                    }
	                break;
	            case "Enable404Redirect":
	                if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
	                    finalValue = _portalDefaultConfig.Enable404Redirect;
	                else
	                    if (portalSettingsDictionary.ContainsKey(stringPortal))
	                    {
	                        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
	                        finalValue = finalPortalConfig.Enable404Redirect;
	                    }
	                break;
	            case "EnableRewriteLinkClick":
	                if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
	                    finalValue = _portalDefaultConfig.EnableRewriteLinkClick;
	                else
	                    if (portalSettingsDictionary.ContainsKey(stringPortal))
	                    {
	                        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
	                        finalValue = finalPortalConfig.EnableRewriteLinkClick;
	                    }
	                break;
                case "UrlFormat":
                    if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
                        finalValue = _portalDefaultConfig.EnableFriendlyURLs ? "HumanFriendly" : "SearchFriendly";
                    else
                        if (portalSettingsDictionary.ContainsKey(stringPortal))
                        {
                            var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
                            finalValue = finalPortalConfig.EnableFriendlyURLs ? "HumanFriendly" : "SearchFriendly";
                        }
                    break;
	            case "RewriteLogin":
	                if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
	                    finalValue = _portalDefaultConfig.RewriteLogin;
	                else
	                    if (portalSettingsDictionary.ContainsKey(stringPortal))
	                    {
	                        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
	                        finalValue = finalPortalConfig.RewriteLogin;
	                    }
	                break;
	            case "RewriteRegister":
	                if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
	                    finalValue = _portalDefaultConfig.RewriteRegister;
	                else
	                    if (portalSettingsDictionary.ContainsKey(stringPortal))
	                    {
	                        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
	                        finalValue = finalPortalConfig.RewriteRegister;
	                    }
	                break;
	            case "DefaultURLFormat":
	                if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
	                    finalValue = _portalDefaultConfig.DefaultURLFormat.ToString();
	                else
	                    if (portalSettingsDictionary.ContainsKey(stringPortal))
	                    {
	                        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
	                        finalValue = finalPortalConfig.DefaultURLFormat.ToString();
	                    }
	                break;
	            case "RightToLeftLanguage":
	                if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
	                    finalValue = _portalDefaultConfig.RightToLeftLanguage;
	                else
	                    if (portalSettingsDictionary.ContainsKey(stringPortal))
	                    {
	                        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
	                        finalValue = finalPortalConfig.RightToLeftLanguage;
	                    }
	                break;

                case "EnableLanguageParameterInUrls":
                    if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
                        finalValue = _portalDefaultConfig.EnableLanguageParameterInUrls;
                    else
                        if (portalSettingsDictionary.ContainsKey(stringPortal))
                        {
                            var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
                            finalValue = finalPortalConfig.EnableLanguageParameterInUrls;
                        }
                    break;

				case "FormatOfLanguageStringInURL":
					if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
						finalValue = _portalDefaultConfig.FormatOfLanguageStringInURL;
					else
						if (portalSettingsDictionary.ContainsKey(stringPortal))
						{
							var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
							finalValue = finalPortalConfig.FormatOfLanguageStringInURL;
						}
					break;

                case "EnableFriendlyURLs":
                    if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
                        finalValue = _portalDefaultConfig.EnableFriendlyURLs;
                    else
                        if (portalSettingsDictionary.ContainsKey(stringPortal))
                        {
                            var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
                            finalValue = finalPortalConfig.EnableFriendlyURLs;
                        }
                    break;

                case "GenerateEmptyRuleDefaultHomePage":
                    if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
                        finalValue = _portalDefaultConfig.GenerateEmptyRuleDefaultHomePage;
                    else
                        if (portalSettingsDictionary.ContainsKey(stringPortal))
                        {
                            var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
                            finalValue = finalPortalConfig.GenerateEmptyRuleDefaultHomePage;
                        }
                    break;

				case "EnableCDN":
				    if ((portalSettingsDictionary == null) || (_portalId == -1) || (!portalSettingsDictionary.ContainsKey(stringPortal)))
				        finalValue = _portalDefaultConfig.EnableCDN;
				    else if (portalSettingsDictionary.ContainsKey(stringPortal))
				    {
				        var finalPortalConfig = (PortalConfiguration)portalSettingsDictionary[stringPortal];
				        finalValue = finalPortalConfig.EnableCDN;
				    }
                    break;

	        }
	        // Null here when no case matched or when the chosen setting itself is null.
	        return finalValue;
	    }

        /// <summary>
        /// Plain auto-property, not involved in the per-portal lookup.
        /// </summary>
        public int LastTabId { get; set; }
	}
}
