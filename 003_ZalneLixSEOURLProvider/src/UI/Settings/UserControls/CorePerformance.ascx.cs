/*
 * Shows and saves which client-resource file registration providers use composite files and
 * whether the composite file processor minifies CSS and JS and persists files, all stored in the
 * site's web.config. On first display, setButtonCaption reads web.config under clientDependency
 * and sets each checkbox through returnIsProviderEnabled, which reads one attribute of one named
 * provider element. On save, the click handler backs up web.config, passes all nine checkbox
 * states to CPWebConfigController.SaveConfig, then re-reads web.config so the checkboxes show what
 * was actually stored.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Linq.Expressions;
using System.IO;
using System.Text;
using System.Xml;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.UI.Skins;

using ZalneLix.SEO.URLProvider.Utils.CorePerform;
using ZalneLix.SEO.URLProvider.Config;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
	public class CorePerformance : PortalModuleBase
	{
        #region Controls
        protected UserControl _dshLoaderControlProvider;
        protected HtmlTable tblLoaderControlProvider;
        protected Label lblFileRegistrationInfo;
        protected UserControl lblDnnBodyProvider;
        protected CheckBox _chkDnnBodyProvider;
        protected UserControl lblDnnFormBottomProvider;
        protected CheckBox _chkDnnFormBottomProvider;
        protected UserControl lblPageHeaderProvider;
        protected CheckBox _chkPageHeaderProvider;
        protected UserControl lblLazyLoadProvider;
        protected CheckBox _chkLazyLoadProvider;
        protected UserControl lblLoaderControlProvider;
        protected CheckBox _chkLoaderControlProvider;
        protected UserControl lblDnnPageHeaderProvider;
        protected CheckBox _chkDnnPageHeaderProvider;
        protected UserControl _dshcompositeFiles;
        protected HtmlTable tblcompositeFiles;
        protected Label lblCompositeFilesInfo;
        protected UserControl lblEnableCssMinify;
        protected CheckBox _chkEnableCssMinify;
        protected UserControl lblEnableJsMinify;
        protected CheckBox _chkEnableJsMinify;
        protected UserControl lblPersistFiles;
        protected CheckBox _chkPersistFiles;
        protected Label lblWebConfigBackupInfo;
        protected LinkButton _lnkUpdate;
        protected Label _lblSettingsSaved;
        #endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Wires the Load and Click handlers before base.OnInit runs, so they are attached before
		/// the page raises Load and the postback events.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.page_Load);
            _lnkUpdate.Click += new EventHandler(_lnkUpdate_Click);
		}
		#endregion

        #region EventHandler(s)
        private void _lnkUpdate_Click(object sender, EventArgs e)
        {
            // Builds the physical web.config path from the application root, for example a root of
            // C:\site gives C:\site\web.config.
            string _WebConfig = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            // The backup is taken before SaveConfig writes, so the file is copied while it still
            // holds the previous settings.
            UtilsConfig.CreateCPWebConfigBackup(_WebConfig);

            CPWebConfigController cController = new CPWebConfigController();
            cController.SaveConfig(_chkDnnBodyProvider.Checked,
                 _chkDnnFormBottomProvider.Checked,
                 _chkPageHeaderProvider.Checked,
                 _chkLazyLoadProvider.Checked,
                 _chkLoaderControlProvider.Checked,
                 _chkDnnPageHeaderProvider.Checked,
                 _chkEnableCssMinify.Checked,
                 _chkEnableJsMinify.Checked,
                 _chkPersistFiles.Checked);

            // Re-reading web.config after the save makes the checkboxes reflect the stored values
            // rather than only what was posted.
            setButtonCaption();
            _lblSettingsSaved.Text = Localization.GetString("lblSettingsSaved", this.LocalResourceFile);
            _lblSettingsSaved.Visible = true;
        }

        /// <summary>
        /// Handles the Load event of the page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void page_Load(object sender, EventArgs e)
        {
            // Cleared on every request; Load runs before the click handler, so a save in the same
            // postback sets the text again afterwards.
            _lblSettingsSaved.Text = string.Empty;

            // On postback the checkboxes keep their posted values; reloading them here would
            // overwrite the user's edits before _lnkUpdate_Click reads them.
            if (!this.IsPostBack)
            {
                setButtonCaption();
            }
            localizeControls();          
        }
        #endregion

        #region Methods
        private void localizeControls()
        {
            _lnkUpdate.Text = Localization.GetString("_lnkUpdate.Text", this.LocalResourceFile);
        }

        /// <summary>
        /// Despite its name, it sets no caption: it loads the nine checkbox states from web.config,
        /// leaving a group untouched when its XML section is missing.
        /// </summary>
        private void setButtonCaption()
        {
            string _WebConfig = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";

            XmlDocument doc = new XmlDocument();
            // FileShare.ReadWrite lets the file open even while another process holds it open for
            // writing; the stream is opened only for reading.
            FileStream _fileStreamWC = new FileStream(_WebConfig, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            try
            {
                doc.Load(_fileStreamWC);
                XmlNode fileRegistrationProviders = doc.SelectSingleNode("//configuration/clientDependency/fileRegistration/providers");

                if (fileRegistrationProviders != null)
                {
                    _chkDnnBodyProvider.Checked = returnIsProviderEnabled(fileRegistrationProviders, "DnnBodyProvider", "enableCompositeFiles");
                    _chkDnnFormBottomProvider.Checked = returnIsProviderEnabled(fileRegistrationProviders, "DnnFormBottomProvider", "enableCompositeFiles");
                    _chkPageHeaderProvider.Checked = returnIsProviderEnabled(fileRegistrationProviders, "PageHeaderProvider", "enableCompositeFiles");
                    _chkLazyLoadProvider.Checked = returnIsProviderEnabled(fileRegistrationProviders, "LazyLoadProvider", "enableCompositeFiles");
                    _chkLoaderControlProvider.Checked = returnIsProviderEnabled(fileRegistrationProviders, "LoaderControlProvider", "enableCompositeFiles");
                    _chkDnnPageHeaderProvider.Checked = returnIsProviderEnabled(fileRegistrationProviders, "DnnPageHeaderProvider", "enableCompositeFiles");
                }

                XmlNode compositeFilesProviders = doc.SelectSingleNode("//configuration/clientDependency/compositeFiles/fileProcessingProviders");
                if (compositeFilesProviders != null)
                {
                    _chkEnableCssMinify.Checked = returnIsProviderEnabled(compositeFilesProviders, "CompositeFileProcessor", "enableCssMinify");
                    _chkEnableJsMinify.Checked = returnIsProviderEnabled(compositeFilesProviders, "CompositeFileProcessor", "enableJsMinify");
                    _chkPersistFiles.Checked = returnIsProviderEnabled(compositeFilesProviders, "CompositeFileProcessor", "persistFiles");
                }
            }
            finally
            {
                // Runs even when Load or an XPath query throws, so the file handle is released on
                // failure too.
                _fileStreamWC.Close();
                _fileStreamWC.Dispose();
                doc = null;
            }
        }

        /// <summary>
        /// Finds the add element whose name attribute equals pProviderName and returns its
        /// pAttributeName attribute as a bool; a missing element or attribute gives false.
        /// </summary>
        private bool returnIsProviderEnabled(XmlNode providers, string pProviderName, string pAttributeName)
        {
            XmlNode providerAdd = providers.SelectSingleNode("add[@name='" + pProviderName + "']");
            if (providerAdd != null)
            {
                foreach (XmlAttribute item in providerAdd.Attributes)
                {
                    // The attribute name match is exact and case-sensitive, so "EnableCssMinify"
                    // would not match "enableCssMinify".
                    if (item.Name == pAttributeName)
                    {
                        // Convert.ToBoolean accepts "true" or "false" in any letter case; any
                        // other text throws FormatException to the caller, and the first matching
                        // attribute decides the result.
                        return Convert.ToBoolean(item.Value);
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
