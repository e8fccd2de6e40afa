/*
 * Edits caching options in the application's web.config. On each load the server software string
 * is shown, and the settings panel is visible only when that string contains "/7.". On the first
 * load the checkboxes are set from what the file already contains. On update the backup call runs,
 * the eleven checkbox states are passed to OSWebConfigController.SaveConfig, and the checkboxes
 * are read again from the written file.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DotNetNuke.Services.Localization;
using System.IO;
using System.Xml;
using ZalneLix.SEO.URLProvider.Utils.Combine;
using DotNetNuke.Common;
using ZalneLix.SEO.URLProvider.Config;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Modules;
using ZalneLix.SEO.URLProvider.Utils;


namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    public class OtherOptions : PortalModuleBase
    {
        protected Label lblOtherSettingsInfo;
        protected UserControl lblServerVersion;
        protected Label _lblServerVersionInfo;
        protected Panel _pnlSettings;
        protected UserControl _dshCaching;
        protected HtmlTable tblCaching;
        protected Label lblCachingInfo;
        protected UserControl lblJsProfile;
        protected CheckBox _chkJsProfile;
        protected UserControl lblCssProfile;
        protected CheckBox _chkCssProfile;
        protected UserControl lblHtmProfile;
        protected CheckBox _chkHtmProfile;
        protected UserControl lblHtmlProfile;
        protected CheckBox _chkHtmlProfile;
        protected UserControl lblIcoProfile;
        protected CheckBox _chkIcoProfile;
        protected UserControl lblGifProfile;
        protected CheckBox _chkGifProfile;
        protected UserControl lblJpgProfile;
        protected CheckBox _chkJpgProfile;
        protected UserControl lblPngProfile;
        protected CheckBox _chkPngProfile;
        protected UserControl _dshHeaders;
        protected HtmlTable tblHeaders;
        protected Label lblHeadersInfo;
        protected UserControl lblETagHeader;
        protected CheckBox _chkETagHeader;
        protected UserControl lblVaryHeader;
        protected CheckBox _chkVaryHeader;
        protected UserControl _dshStaticContent;
        protected HtmlTable tblStaticContent;
        protected Label lblStaticContentInfo;
        protected UserControl lblClientCache;
        protected CheckBox _chkClientCache;
        protected Label lblWebConfigBackupInfo;
        protected LinkButton _lnkUpdate;
        protected Label _lblSettingsSaved;

        protected override void OnInit(EventArgs e)
        {
            initializeComponent();
            base.OnInit(e);
        }

        private void initializeComponent()
        {
            this.Load += new System.EventHandler(this.page_Load);
            _lnkUpdate.Click += new System.EventHandler(this._lnkUpdate_Click);
        }

        /// <summary>
        /// The backup call runs before SaveConfig rewrites the file.
        /// </summary>
        private void _lnkUpdate_Click(object sender, EventArgs e)
        {
            string webConfigPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            UtilsConfig.CreateOSetWebConfigBackup(webConfigPath);
            OSWebConfigController controller = new OSWebConfigController();

            // SaveConfig takes its flags by position, so this order has to match its parameter
            // order: eight extension profiles, then ETag, Vary and client cache.
            controller.SaveConfig(
                _chkJsProfile.Checked,
                _chkCssProfile.Checked,
                _chkHtmProfile.Checked,
                _chkHtmlProfile.Checked,
                _chkIcoProfile.Checked,
                _chkGifProfile.Checked,
                _chkJpgProfile.Checked,
                _chkPngProfile.Checked,
                _chkETagHeader.Checked,
                _chkVaryHeader.Checked,
                _chkClientCache.Checked);

            // Reading the file again makes the checkboxes show what was actually written rather
            // than what was submitted.
            setButtonCaption();
            _lblSettingsSaved.Text = Localization.GetString("lblSettingsSaved", this.LocalResourceFile);
            _lblSettingsSaved.Visible = true;
        }

        /// <summary>
        /// The saved message is cleared on every request, so it appears only on the response to an
        /// update.
        /// </summary>
        private void page_Load(object sender, EventArgs e)
        {
            _lblSettingsSaved.Text = string.Empty;
            _lblServerVersionInfo.Text = System.Web.HttpContext.Current.Request.ServerVariables["SERVER_SOFTWARE"];
            setVisibilityOfSettings();

            // Checkbox states come from the file only on the first request; on postbacks they keep
            // the values the user submitted.
            if (!this.IsPostBack)
            {
                setButtonCaption();
            }

            localizeControls();
        }

        /// <summary>
        /// Shows the settings only when the server software string contains "/7."; for example, a
        /// string ending in "/7.5" shows them and one ending in "/8.0" hides them.
        /// </summary>
        private void setVisibilityOfSettings()
        {
            bool isIIS7 = System.Web.HttpContext.Current.Request.ServerVariables["SERVER_SOFTWARE"].Contains("/7.");
            _pnlSettings.Visible = isIIS7;
        }

        private void localizeControls()
        {
            _lnkUpdate.Text = Localization.GetString("_lnkUpdate.Text", this.LocalResourceFile);
        }

        /// <summary>
        /// Loads web.config read-only while still letting other readers open it, then sets each
        /// checkbox from the presence of the matching element.
        /// </summary>
        private void setButtonCaption()
        {
            string webConfigPath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            var doc = new XmlDocument();
            // With no resolver, the document does not fetch external resources such as DTDs while
            // loading.
            doc.XmlResolver = null;
            using (System.IO.FileStream fs = new System.IO.FileStream(webConfigPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    doc.Load(fs);
                    // When a section is missing, its checkboxes keep their current values instead
                    // of being set to false.
                    XmlNode profiles = doc.SelectSingleNode("//configuration/system.webServer/caching/profiles");
                    if (profiles != null)
                    {
                        _chkJsProfile.Checked = returnIsProfileEnabled(profiles, ".js");
                        _chkCssProfile.Checked = returnIsProfileEnabled(profiles, ".css");
                        _chkHtmProfile.Checked = returnIsProfileEnabled(profiles, ".htm");
                        _chkHtmlProfile.Checked = returnIsProfileEnabled(profiles, ".html");
                        _chkIcoProfile.Checked = returnIsProfileEnabled(profiles, ".ico");
                        _chkGifProfile.Checked = returnIsProfileEnabled(profiles, ".gif");
                        _chkJpgProfile.Checked = returnIsProfileEnabled(profiles, ".jpg");
                        _chkPngProfile.Checked = returnIsProfileEnabled(profiles, ".png");
                    }

                    XmlNode headers = doc.SelectSingleNode("//configuration/system.webServer/httpProtocol/customHeaders");
                    if (headers != null)
                    {
                        _chkETagHeader.Checked = returnIsCustomHeaderEnabled(headers, "ETag");
                        _chkVaryHeader.Checked = returnIsCustomHeaderEnabled(headers, "Vary");
                    }

                    XmlNode staticContent = doc.SelectSingleNode("//configuration/system.webServer/staticContent");
                    if (staticContent != null)
                    {
                        _chkClientCache.Checked = returnIsClientCacheEnabled(staticContent);
                    }
                }
                finally
                {
                    fs.Close();
                    fs.Dispose();
                    doc = null;
                }
            }
        }

        /// <summary>
        /// A profile counts as enabled when any "add" child has the given extension, whatever its
        /// other attributes are; the same presence test is used for headers by name.
        /// </summary>
        private bool returnIsProfileEnabled(XmlNode profiles, string pProfileExtension)
        {
            XmlNode profile = profiles.SelectSingleNode("add[@extension='" + pProfileExtension + "']");
            return (profile != null);
        }

        private bool returnIsCustomHeaderEnabled(XmlNode headers, string pHeaderName)
        {
            XmlNode header = headers.SelectSingleNode("add[@name='" + pHeaderName + "']");
            return (header != null);
        }

        private bool returnIsClientCacheEnabled(XmlNode staticContent)
        {
            // Only a clientCache element whose cacheControlMode is UseMaxAge counts; any other
            // mode reads as unchecked.
            XmlNode cache = staticContent.SelectSingleNode("clientCache[@cacheControlMode='UseMaxAge']");
            return (cache != null);
        }
    }
}
