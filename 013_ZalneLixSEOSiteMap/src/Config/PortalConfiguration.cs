/*
 * Holds one portal's URL-rewriting and friendly-URL settings as a serializable bag of read/write
 * properties. The constructor sets the defaults: a hyphen replaces spaces, the page extension is
 * .aspx, friendly URLs, 404 redirect and link-click rewriting are on, and login/register
 * rewriting, keep-alive and right-to-left are off. Both ids start at -1.
 */
using System;

namespace ZalneLix.SEO.SiteMap.Config
{
    [Serializable]
    public class PortalConfiguration
    {
        #region Members

        private string _replaceSpaceWithChar;

        #endregion

        #region Constructor

        /// <summary>
        /// XmlSerializer calls this constructor before it assigns properties, so these defaults
        /// stay in place for any element that is missing from a deserialized file.
        /// </summary>
        public PortalConfiguration()
        {
            _replaceSpaceWithChar = "-";
            PageExtension = ".aspx";
            Enable404Redirect = true;
            EnableFriendlyURLs = true;
            EnableRewriteLinkClick = true;
            PortalId = -1;
            ModuleTabID = -1;
            RewriteLogin = false;
            RewriteRegister = false;
            KeepAliveEnabled = false;
            KeepAliveUrl = "";
            RightToLeftLanguage = false;
        }

        #endregion

        #region properties

        public bool Enable404Redirect { get; set; }
        public bool EnableFriendlyURLs { get; set; }
        public bool EnableRewriteLinkClick { get; set; }
        public bool KeepAliveEnabled { get; set; }
        public string KeepAliveUrl { get; set; }
        public int ModuleTabID { get; set; }
        public string PageExtension { get; set; }
        public int PortalId { get; set; }
        public string ReplaceSpaceWithChar {
            get { return _replaceSpaceWithChar; }
            set { _replaceSpaceWithChar = value; }
        }
        public bool RewriteLogin { get; set; }
        public bool RewriteRegister { get; set; }
        public bool RightToLeftLanguage { get; set; }

        #endregion

    }
}
