/*
 * Settings control for combining and minifying CSS, JavaScript and images, which edits one set of
 * options through dropdowns and stores it in two ways. Apply and the enable toggle pass the
 * current selections to CombineWebConfigController; the toggle also adds or removes a header
 * adapter through CombineAppBrowserController. Save serializes the same selections as a named .tpl
 * template in the combine config store folder, and choosing a template in the list loads its
 * values back into the dropdowns. The enable button's caption comes from reading web.config, so it
 * is refreshed after each toggle.
 */
#region Usings

using System;
using System.IO;
using System.Web.UI.WebControls;
using System.Xml;
using ZalneLix.SEO.URLProvider.Config;
using ZalneLix.SEO.URLProvider.Utils.Combine;
using DotNetNuke.Common;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

#endregion

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
    /// <summary>
    /// Handlers are wired in OnInit; the dropdowns are filled only on the first request, and on
    /// later postbacks their items and selections come from view state.
    /// </summary>
    public class SEOCombineAndMinify : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        #region Controls

        protected Button _cmdEnableCombine;
        protected DropDownList _ddlActive;
        protected DropDownList _ddlCombineCssFiles;
        protected DropDownList _ddlCombineJavascriptFiles;
        protected DropDownList _ddlMinifyCss;
        protected DropDownList _ddlMinifyJavascript;
        protected DropDownList _ddlEnableCookielessDomains;
        protected DropDownList _ddlPreloadAllImages;
        protected DropDownList _ddlImageUrlsLowercase;
        protected DropDownList _ddlInsertVersionIdInImageUrls;
        protected DropDownList _ddlExceptionOnMissingFile;
        protected DropDownList _ddlRemoveWhitespace;
        protected DropDownList _ddlHeadCaching;
        /// <summary>
        /// Lists the .tpl files in the config store folder; each item's value is the file name with
        /// its extension, which Save and the selection handler append to the folder path.
        /// </summary>
        protected DropDownList _ddlCombineTemplates;
        protected LinkButton _lnkApply;
        protected LinkButton _lnkSave;
        protected TextBox _txtTemplateName;
        /// <summary>
        /// Panel, label and icon together form one message area, used for both errors (red icon)
        /// and the save confirmation (green icon).
        /// </summary>
        protected Panel _pnlError;
        protected Label _lblErrorMesage;
        protected Image _imgInfoError;

        #endregion

        #region Overrides

        protected override void OnInit(EventArgs e)
        {
            // Handlers are attached before base.OnInit, so Load, which fires after Init, is
            // already wired.
            initializeComponent();
            base.OnInit(e);
        }

        #endregion

        #region Private Members

        private void initializeComponent()
        {
            Load += page_Load;
            _cmdEnableCombine.Click += _cmdEnableCombine_Click;
            _lnkSave.Click += _lnkSave_Click;
            _lnkApply.Click += _lnkApply_Click;
            _ddlCombineTemplates.SelectedIndexChanged += _ddlCombineTemplates_SelectedIndexChanged;
        }

        /// <summary>
        /// Copies the chosen template's settings into the dropdowns, so they can be edited and then
        /// applied or saved again.
        /// </summary>
        private void _ddlCombineTemplates_SelectedIndexChanged(object sender, EventArgs e)
        {
            var combineConfig = new CombineConfig();
            // Stops when the selected value contains a character that is invalid in a file name,
            // so it is never joined to the store folder path.
            if (!isFileName(_ddlCombineTemplates.SelectedValue))
            {
                return;
            }
            var fileuri = UtilsConfig.ReturnCombineConfigStoreFolder();
            fileuri = fileuri + _ddlCombineTemplates.SelectedValue;
            // Deserialize receives an empty CombineConfig and its result is cast back to that
            // type.
            combineConfig = (CombineConfig) UtilsConfig.Deserialize(fileuri, combineConfig);

            // Each assignment must match an existing item value in its dropdown; ASP.NET throws
            // ArgumentOutOfRangeException otherwise. The cookieless-domains and missing-file
            // dropdowns are not touched and keep their current values.
            _ddlActive.SelectedValue = combineConfig.Active;
            _ddlCombineCssFiles.SelectedValue = combineConfig.CombineCssFiles;
            _ddlCombineJavascriptFiles.SelectedValue = combineConfig.CombineJavaScriptFiles;
            _ddlHeadCaching.SelectedValue = combineConfig.HeadCaching;
            _ddlInsertVersionIdInImageUrls.SelectedValue = combineConfig.InsertVersionIdInImageUrls;
            _ddlPreloadAllImages.SelectedValue = combineConfig.PreloadAllImages;
            _ddlImageUrlsLowercase.SelectedValue = combineConfig.MakeImageUrlsLowercase;
            _ddlMinifyCss.SelectedValue = combineConfig.MinifyCss;
            _ddlMinifyJavascript.SelectedValue = combineConfig.MinifyJavaScript;
            _ddlRemoveWhitespace.SelectedValue = combineConfig.RemoveWhitespace;
        }

        /// <summary>
        /// Does nothing unless CheckMelveTecCombineEnabled reports true, so Apply only refreshes
        /// settings that the enable button already turned on.
        /// </summary>
        private void _lnkApply_Click(object sender, EventArgs e)
        {
            var cw = new CombineWebConfigController();

            if (UtilsConfig.CheckMelveTecCombineEnabled())
            {
                // RemoveConfig runs first, then SaveConfig writes the current selections. The
                // arguments are positional strings, so their order has to match SaveConfig's
                // parameter order.
                cw.RemoveConfig();
                cw.SaveConfig(_ddlActive.SelectedValue,
                              _ddlCombineCssFiles.SelectedValue,
                              _ddlCombineJavascriptFiles.SelectedValue,
                              _ddlHeadCaching.SelectedValue,
                              _ddlPreloadAllImages.SelectedValue,
                              _ddlImageUrlsLowercase.SelectedValue,
                              _ddlMinifyCss.SelectedValue,
                              _ddlMinifyJavascript.SelectedValue,
                              _ddlInsertVersionIdInImageUrls.SelectedValue,
                              _ddlRemoveWhitespace.SelectedValue);
            }
        }

        /// <summary>
        /// Builds a CombineConfig from the current selections and chooses the target file. A
        /// non-blank text box wins; otherwise the selected template is overwritten; with both empty
        /// a localized error is shown and nothing is written.
        /// </summary>
        private void _lnkSave_Click(object sender, EventArgs e)
        {
            var combineConfig = new CombineConfig
                {
                    Active = _ddlActive.SelectedValue,
                    CombineCssFiles = _ddlCombineCssFiles.SelectedValue,
                    CombineJavaScriptFiles = _ddlCombineJavascriptFiles.SelectedValue,
                    HeadCaching = _ddlHeadCaching.SelectedValue,
                    InsertVersionIdInImageUrls = _ddlInsertVersionIdInImageUrls.SelectedValue,
                    PreloadAllImages = _ddlPreloadAllImages.SelectedValue,
                    MakeImageUrlsLowercase = _ddlImageUrlsLowercase.SelectedValue,
                    MinifyCss = _ddlMinifyCss.SelectedValue,
                    MinifyJavaScript = _ddlMinifyJavascript.SelectedValue,
                    RemoveWhitespace = _ddlRemoveWhitespace.SelectedValue
                };

            var fileuri = UtilsConfig.ReturnCombineConfigStoreFolder();

            // The blank test uses the trimmed text, but the name is validated and appended
            // untrimmed: typing "Default" gives the store folder plus "Default.tpl".
            if (_txtTemplateName.Text.Trim() != string.Empty)
            {
                if (!isFileName(_txtTemplateName.Text))
                {
                    _pnlError.Visible = true;
                    _lblErrorMesage.Text = "The template name contains characters that are not allowed in a file name.";
                    _imgInfoError.ImageUrl = "~/images/red-error.gif";
                    return;
                }
                fileuri = fileuri + _txtTemplateName.Text + ".tpl";
            }
            else if (_txtTemplateName.Text.Trim() == string.Empty & _ddlCombineTemplates.SelectedValue != string.Empty)
            {
                if (!isFileName(_ddlCombineTemplates.SelectedValue))
                {
                    _pnlError.Visible = true;
                    _lblErrorMesage.Text = "The template name contains characters that are not allowed in a file name.";
                    _imgInfoError.ImageUrl = "~/images/red-error.gif";
                    return;
                }
                fileuri = fileuri + _ddlCombineTemplates.SelectedValue;
            }
            else if (_txtTemplateName.Text.Trim() == string.Empty & _ddlCombineTemplates.SelectedValue == string.Empty)
            {
                _pnlError.Visible = true;
                _lblErrorMesage.Text = Localization.GetString("Emptytemplatename", LocalResourceFile);
                _imgInfoError.ImageUrl = "~/images/red-error.gif";
                return;
            }

            try
            {
                // The same choice as above, repeated so the rebuilt list can select the file that
                // was just written.
                var template = _txtTemplateName.Text.Trim() != string.Empty ? _txtTemplateName.Text + ".tpl" : _ddlCombineTemplates.SelectedValue;
                // A failure here, in rebinding, or in selecting the new template is shown in the
                // message area, logged through Exceptions.LogException, and ends the handler
                // before the success message.
                UtilsConfig.Serialize(fileuri, combineConfig);
                bindTemplates();
                _ddlCombineTemplates.SelectedValue = template;
                // The text box is cleared, so a second Save without typing overwrites the template
                // now selected.
                _txtTemplateName.Text = "";
            }
            catch (Exception ex)
            {
                _pnlError.Visible = true;
                _lblErrorMesage.Text = ex.Message;
                _imgInfoError.ImageUrl = "~/images/red-error.gif";
                Exceptions.LogException(ex);
                return;
            }

            // The error panel is reused to report success, with a green icon and a localized text.
            _pnlError.Visible = true;
            _lblErrorMesage.Text = Localization.GetString("TemplateSavedOK", LocalResourceFile);
            _imgInfoError.ImageUrl = "~/images/green-ok.gif";
        }


        /// <summary>
        /// Toggles combining. If CheckMelveTecCombineEnabled is true, it removes the config and the
        /// header adapter. Otherwise it saves the current selections and adds the header adapter.
        /// </summary>
        private void _cmdEnableCombine_Click(object sender, EventArgs e)
        {
            var cw = new CombineWebConfigController();
            var combineAppBrowserController = new CombineAppBrowserController();

            if (UtilsConfig.CheckMelveTecCombineEnabled())
            {
                cw.RemoveConfig();
                combineAppBrowserController.RemoveHeaderAdapter();
            }
            else
            {
                cw.SaveConfig(_ddlActive.SelectedValue,
                              _ddlCombineCssFiles.SelectedValue,
                              _ddlCombineJavascriptFiles.SelectedValue,
                              _ddlHeadCaching.SelectedValue,
                              _ddlPreloadAllImages.SelectedValue,
                              _ddlImageUrlsLowercase.SelectedValue,
                              _ddlMinifyCss.SelectedValue,
                              _ddlMinifyJavascript.SelectedValue,
                              _ddlInsertVersionIdInImageUrls.SelectedValue,
                              _ddlRemoveWhitespace.SelectedValue);
                combineAppBrowserController.SaveHeaderAdapter();
            }
            // The caption is recomputed from web.config after the change, so the button reflects
            // the new state.
            setButtonCaption();
        }


        private void page_Load(object sender, EventArgs e)
        {
            // The message area is reset on every request, so a message appears only for the
            // postback that set it.
            _pnlError.Visible = false;
            _lblErrorMesage.Text = "";
            // Items.Add appends, so filling the dropdowns again on a postback would duplicate
            // every item and also reset the user's selections to their defaults.
            if (!IsPostBack)
            {
                setButtonCaption();
                bindActiveList();
                bindCombinesCSSFiles();
                bindJavascriptCSSFiles();
                bindminifyCssFiles();
                bindminifyJavascriptFiles();
                bindEnableCookielessDomains();
                bindPreloadAllImages();
                bindImageUrlsLowercase();
                bindInsertVersionIdInImageUrls();
                bindExceptionOnMissingFile();
                bindRemoveWhitespace();
                bindHeadCaching();
                bindTemplates();
            }
            // Link texts are set on every request, including postbacks.
            localizeControls();
        }

        /// <summary>
        /// True when the name has none of the characters Path.GetInvalidFileNameChars returns;
        /// IndexOfAny gives -1 when none is found. On Windows this includes both slash characters,
        /// so "..\x" is rejected and a name cannot point into another folder.
        /// </summary>
        private static bool isFileName(string name)
        {
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private void localizeControls()
        {
            _lnkApply.Text = Localization.GetString("_lnkApply", LocalResourceFile);
            _lnkSave.Text = Localization.GetString("_lnkSave", LocalResourceFile);
        }

        private void bindTemplates()
        {
            // Fills the template list from the store folder with files of extension "tpl", passing
            // false and the current PortalId to BindDataFromFolder.
            UtilsConfig.BindDataFromFolder(_ddlCombineTemplates, UtilsConfig.ReturnCombineConfigStoreFolder(), "tpl", false,
                                           PortalId);
        }

        /// <summary>
        /// The display text differs from the stored value ("Per Site" stores "PerSite"), and
        /// templates and SaveConfig receive the stored value.
        /// </summary>
        private void bindHeadCaching()
        {
            _ddlHeadCaching.Items.Add(new ListItem("None", "None"));
            _ddlHeadCaching.Items.Add(new ListItem("Per Site", "PerSite"));
            _ddlHeadCaching.Items.Add(new ListItem("Per Folder", "PerFolder"));
            _ddlHeadCaching.Items.Add(new ListItem("Per Page", "PerPage"));
            _ddlHeadCaching.Items.Add(new ListItem("Per Url", "PerUrl"));
            _ddlHeadCaching.SelectedValue = "None";
        }

        private void bindRemoveWhitespace()
        {
            // The yes/no dropdowns store the strings "true" and "false", not booleans.
            _ddlRemoveWhitespace.Items.Add(new ListItem("Yes", "true"));
            _ddlRemoveWhitespace.Items.Add(new ListItem("No", "false"));
            _ddlRemoveWhitespace.SelectedValue = "false";
        }

        private void bindExceptionOnMissingFile()
        {
            _ddlExceptionOnMissingFile.Items.Add(new ListItem("Never", "Never"));
            _ddlExceptionOnMissingFile.Items.Add(new ListItem("Always", "Always"));
            _ddlExceptionOnMissingFile.Items.Add(new ListItem("Release Mode Only", "ReleaseModeOnly"));
            _ddlExceptionOnMissingFile.Items.Add(new ListItem("Debug Mode Only", "DebugModeOnly"));
            _ddlExceptionOnMissingFile.SelectedValue = "Never";
        }

        private void bindInsertVersionIdInImageUrls()
        {
            _ddlInsertVersionIdInImageUrls.Items.Add(new ListItem("Yes", "true"));
            _ddlInsertVersionIdInImageUrls.Items.Add(new ListItem("No", "false"));
            _ddlInsertVersionIdInImageUrls.SelectedValue = "false";
        }

        private void bindImageUrlsLowercase()
        {
            _ddlImageUrlsLowercase.Items.Add(new ListItem("Yes", "true"));
            _ddlImageUrlsLowercase.Items.Add(new ListItem("No", "false"));
            _ddlImageUrlsLowercase.SelectedValue = "false";
        }

        private void bindPreloadAllImages()
        {
            _ddlPreloadAllImages.Items.Add(new ListItem("Yes", "true"));
            _ddlPreloadAllImages.Items.Add(new ListItem("No", "false"));
            _ddlPreloadAllImages.SelectedValue = "false";
        }

        private void bindEnableCookielessDomains()
        {
            _ddlEnableCookielessDomains.Items.Add(new ListItem("Never", "Never"));
            _ddlEnableCookielessDomains.Items.Add(new ListItem("Always", "Always"));
            _ddlEnableCookielessDomains.Items.Add(new ListItem("Release Mode Only", "ReleaseModeOnly"));
            _ddlEnableCookielessDomains.Items.Add(new ListItem("Debug Mode Only", "DebugModeOnly"));
            // Unlike the Active list, this dropdown defaults to "Always". Its value is not passed
            // to SaveConfig or written into templates.
            _ddlEnableCookielessDomains.SelectedValue = "Always";
        }

        private void bindminifyJavascriptFiles()
        {
            _ddlMinifyJavascript.Items.Add(new ListItem("Yes", "true"));
            _ddlMinifyJavascript.Items.Add(new ListItem("No", "false"));
            // Minifying defaults to on for JavaScript and for CSS below, while the image options
            // default to off.
            _ddlMinifyJavascript.SelectedValue = "true";
        }

        private void bindminifyCssFiles()
        {
            _ddlMinifyCss.Items.Add(new ListItem("Yes", "true"));
            _ddlMinifyCss.Items.Add(new ListItem("No", "false"));
            _ddlMinifyCss.SelectedValue = "true";
        }

        private void bindJavascriptCSSFiles()
        {
            _ddlCombineJavascriptFiles.Items.Add(new ListItem("None", "None"));
            _ddlCombineJavascriptFiles.Items.Add(new ListItem("Per Group", "PerGroup"));
            _ddlCombineJavascriptFiles.Items.Add(new ListItem("All", "All"));
            // Both combine dropdowns default to "PerGroup", between "None" and "All".
            _ddlCombineJavascriptFiles.SelectedValue = "PerGroup";
        }

        private void bindCombinesCSSFiles()
        {
            _ddlCombineCssFiles.Items.Add(new ListItem("None", "None"));
            _ddlCombineCssFiles.Items.Add(new ListItem("Per Group", "PerGroup"));
            _ddlCombineCssFiles.Items.Add(new ListItem("All", "All"));
            _ddlCombineCssFiles.SelectedValue = "PerGroup";
        }

        private void bindActiveList()
        {
            _ddlActive.Items.Add(new ListItem("Never", "Never"));
            _ddlActive.Items.Add(new ListItem("Always", "Always"));
            _ddlActive.Items.Add(new ListItem("Release Mode Only", "ReleaseModeOnly"));
            _ddlActive.Items.Add(new ListItem("Debug Mode Only", "DebugModeOnly"));
            // Defaults to "ReleaseModeOnly", one of the four values the Active setting can hold.
            _ddlActive.SelectedValue = "ReleaseModeOnly";
        }

        /// <summary>
        /// Sets the enable button's caption by looking for the CombineHttpHandler registration in
        /// the application's web.config. The "Enabled" text is used only when a matching entry
        /// exists; otherwise the "Disabled" text is used.
        /// </summary>
        private void setButtonCaption()
        {
            var filePath = DotNetNuke.Common.Globals.ApplicationMapPath + "\\web.config";
            var doc = new XmlDocument();
            // The file is opened read-only with FileShare.ReadWrite, so it can still be read while
            // another process holds it open for writing.
            var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                var exists = false;
                doc.Load(fs);
                // Only the classic system.web/httpHandlers section is searched; when that node is
                // missing, exists stays false.
                XmlNode systemWebNode = doc.SelectSingleNode("//configuration/system.web/httpHandlers");

                if (systemWebNode != null)
                {
                    // The XPath already matches on the exact type string, so the attribute loop
                    // below confirms the same type value on the node that was found.
                    var addNode =
                        systemWebNode.SelectSingleNode(
                            "add[@type='ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider']");
                    if (addNode != null)
                    {
                        foreach (XmlAttribute attribute in addNode.Attributes)
                        {
                            if (attribute.Name == "type" &&
                                attribute.Value ==
                                "ZalneLix.SEO.URLProvider.Utils.Combine.CombineHttpHandler, ZalneLix.SEO.URLProvider")
                            {
                                exists = true;
                                break;
                            }
                        }
                    }
                }
                _cmdEnableCombine.Text = !exists
                                             ? Localization.GetString("_cmdEnableCombineDisabled", LocalResourceFile)
                                             : Localization.GetString("_cmdEnableCombineEnabled", LocalResourceFile);
            }
            finally
            {
                fs.Close();
                fs.Dispose();
                doc = null;
            }
        }

        #endregion
    }
}
