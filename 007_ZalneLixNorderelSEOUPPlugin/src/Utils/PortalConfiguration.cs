/*
 * Holds one portal's settings for friendly URLs, 404 redirects, login and register rewriting,
 * keep-alive and language segments in URLs. The constructor sets every default, so a new instance
 * is usable without further setup. Callers then override values through plain properties, none of
 * which validate input.
 */
using System;
using System.Xml.Serialization;
namespace ZalneLix.Norderel.SEOUP.Plugin.Utils
{
    [Serializable()]
    public class PortalConfiguration
    {
        private string _replaceSpaceWithChar;

        public PortalConfiguration()
        {
            // Spaces are replaced with a hyphen unless this is overridden.
            _replaceSpaceWithChar = "-";

            this.PageExtension = ".aspx";
            this.Enable404Redirect = true;
            this.EnableFriendlyURLs = true;
            this.EnableRewriteLinkClick = true;
            this.PortalId = -1;
            this.ModuleTabID = -1;
            this.RewriteLogin = false;
            this.RewriteRegister = false;

            this.KeepAliveEnabled = false;
            this.KeepAliveUrl = "";

            this.RightToLeftLanguage = false;
            this.EnableLanguageParameterInUrls = true;
            // The default language format comes from a shared constant, so it changes with Consts
            // rather than here.
            this.FormatOfLanguageStringInURL = Consts._c_DefaultFormatOfLanguageStringInURL;
        }

        public bool Enable404Redirect { get; set; }
        public bool EnableFriendlyURLs { get; set; }
        public bool EnableRewriteLinkClick { get; set; }
        public bool KeepAliveEnabled { get; set; }
        public string KeepAliveUrl { get; set; }
        public int ModuleTabID { get; set; }
        public string PageExtension { get; set; }
        public int PortalId { get; set; }
        /// <summary>
        /// The setter accepts any string, including null or several characters.
        /// </summary>
        public string ReplaceSpaceWithChar { get { return _replaceSpaceWithChar; } set { _replaceSpaceWithChar = value; } }
        public bool RewriteLogin { get; set; }
        public bool RewriteRegister { get; set; }

        //multilanguage
        public bool RightToLeftLanguage { get; set; }
        public bool EnableLanguageParameterInUrls { get; set; }
        public string FormatOfLanguageStringInURL { get; set; }
    }
}
