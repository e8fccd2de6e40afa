/*
 * Drives the license page. On first load it fills settings through the presenter, shows the buy
 * panel and sets a status line from the evaluation or registration state. Saving checks the key,
 * then takes one of two paths: the offline path checks an offline key and a verification code, and
 * the online path asks the license service for the installation status. Both successful paths save
 * the key, record the domain through the license monitor, replace the domain's row in the module's
 * domain table, show the download link and clear two cached license entries. Failures and other
 * statuses are reported in the same status literal.
 */
using ZalneLix.Fusion.LS.Client;
using ZalneLix.Fusion.LS.Client.LicService;
using ZalneLix.UMS_Pro.Models;
using System;
using System.Web;
using ZalneLix.UMS_Pro.Presenters;
using WebFormsMvp;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Web.Mvp;
using ZalneLix.UMS_Pro.Tools;
using ZalneLix.UMS_Pro.Tools.Licensing;
using DotNetNuke.Services.Localization;
using System.Globalization;

namespace ZalneLix.UMS_Pro.Views
{
    [PresenterBinding(typeof(ModuleLicensePresenter))]
    public class ModuleLicenseView : ModuleView<ModuleLicenseModel>, IModuleLicenseView
    {
        /// <summary>
        /// Shown on first load, then hidden by setLabelInfo once any domain is registered.
        /// </summary>
        protected System.Web.UI.WebControls.Panel _pnlBuyLicense;
        protected System.Web.UI.WebControls.HyperLink _hlBuyLicense;
        /// <summary>
        /// Single status line for evaluation state, missing input, errors and registration links.
        /// </summary>
        protected System.Web.UI.WebControls.Literal _litEvaldDaysInUse;
        protected System.Web.UI.WebControls.Label lblEnterLicenseKey;
        protected System.Web.UI.WebControls.TextBox _txtLicenseKey;
        protected System.Web.UI.WebControls.Label lblEnterLicenseOfflineKey;
        protected System.Web.UI.WebControls.TextBox _txtLicenseOfflineKey;
        protected System.Web.UI.WebControls.Label lblEnterVerifyKey;
        protected System.Web.UI.WebControls.TextBox _txtEnterVerifyKey;
        protected System.Web.UI.WebControls.Label lblOffline;
        /// <summary>
        /// When checked, saving takes the offline path, which also needs the offline and verify
        /// keys.
        /// </summary>
        protected System.Web.UI.WebControls.CheckBox _chkOffline;
        /// <summary>
        /// Made visible only for a Pending online status.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl _trRegisterLinkPanel;
        protected System.Web.UI.WebControls.Label _lblRegisterInfo;
        protected System.Web.UI.WebControls.HyperLink _hlRegisterLink;
        /// <summary>
        /// Made visible only after a registration succeeds, together with the download link.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlGenericControl _trProperLicense;
        protected System.Web.UI.WebControls.Label _lblProperLicense;
        protected System.Web.UI.WebControls.HyperLink _hlProperLicense;
        protected System.Web.UI.WebControls.Button _btnCheck;

        #region Private Methods

        /// <summary>
        /// When no domain is registered, it reports expiry or days left for the current host and
        /// leaves the buy panel as it was. Otherwise it hides the panel and reports the alias as
        /// registered.
        /// </summary>
        private void setLabelInfo()
        {
            string request = Tools.Utils.ReturnProperAlias(Request);

            if (!LicenseTools.IsAnyDomainRegistered())
            {
                if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                {
                    _litEvaldDaysInUse.Text = string.Format("Evaluation has expired for domain: {0}", request);
                    return;
                }
                else
                {
                    _litEvaldDaysInUse.Text = string.Format("Your evaluation will expire in {0} days for domain: {1}", LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host), request);
                }
            }
            else
            {
                _pnlBuyLicense.Visible = false;
                _litEvaldDaysInUse.Text = "Your domain: " + request + " is registered!";
            }
        }

        #endregion Private Methods

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // First request only: the presenter fills the model through LoadModuleSettings before
            // DataBind, and the status widgets are reset.
            if (!Page.IsPostBack)
            {
                LoadModuleSettings();
                DataBind();
                try
                {
                    // Shown before setLabelInfo runs, so that call can hide it again when a domain
                    // is registered.
                    _pnlBuyLicense.Visible = true;
                    setLabelInfo();
                    _trRegisterLinkPanel.Visible = false;
                    _trProperLicense.Visible = false;
                    _hlBuyLicense.NavigateUrl = "http://www.vendor.example/buy-now";
                }
                catch (Exception exc)
                {
                    Exceptions.LogException(exc);
                    Skin.AddModuleMessage(this, exc.Message, ModuleMessage.ModuleMessageType.RedError);
                }
            }
            else
            {
                // BindModel is empty, so postbacks do no model work here.
                BindModel();
            }
        }

        protected void OnSaveButtonClick(object sender, EventArgs eventArgs)
        {
            if (!Page.IsValid)
            {
                return;
            }

            try
            {
                string request = Tools.Utils.ReturnProperAlias(Request);

                // The license helper is created from the typed key before the empty check below,
                // so it is built for an empty key too.
                LicenseUtility _license = LicenseUtilsConfig.ReturnLicenseInstallationStatus(Request, _txtLicenseKey.Text);

                if (string.IsNullOrEmpty(_txtLicenseKey.Text))
                {
                    _litEvaldDaysInUse.Text = "Please Enter License Key";
                    return;
                }

                // Starts as NotRegistered and is replaced only by the online status query.
                InstallationStatus onlineInstallationStatus = InstallationStatus.NotRegistered;
                if (_chkOffline.Checked)
                {
                    #region Verify Offline

                    // Offline registration needs all three inputs; each missing one stops with a
                    // localized warning.
                    if (string.IsNullOrEmpty(_txtLicenseOfflineKey.Text))
                    {
                        Skin.AddModuleMessage(this, Localization.GetString("EnterLicenseOfflineKey.Text", LocalResourceFile), ModuleMessage.ModuleMessageType.YellowWarning);
                        return;
                    }

                    if (string.IsNullOrEmpty(_txtEnterVerifyKey.Text))
                    {
                        Skin.AddModuleMessage(this, Localization.GetString("EnterVerifyKey.Text", LocalResourceFile), ModuleMessage.ModuleMessageType.YellowWarning);
                        return;
                    }

                    // Checks the offline key and verification code for this alias; a false result
                    // skips to the invalid-code message.
                    if (_license.OfflineRegistration(_txtLicenseOfflineKey.Text, _txtEnterVerifyKey.Text, _txtLicenseKey.Text, request))
                    {
                        // Saves the key and records the alias as registered at the current time
                        // through the license monitor.
                        var managerLicense = new RegisteredLicenseMonitorEx { LicenseKey = _txtLicenseKey.Text };
                        managerLicense.SaveLicenseKey();
                        managerLicense.Domains.AddEditDomain(request, DateTime.Now, InstallationStatus.Registered.ToString());

                        var lDomainC = new UmsPro_LicenseDomainsController();

                        // Looks up an existing row for this alias so it can be replaced rather
                        // than duplicated.
                        var domains = lDomainC.GetAll();

                        bool entryFound = false;
                        int idF = -1;

                        foreach (var item in domains)
                        {
                            // Stored domains are lowercased before comparison while the alias is
                            // used as returned. The loop stops at the first match, so at most one
                            // row is removed.
                            entryFound = item.DecryptedDomain.ToLower() == request;

                            if (entryFound)
                            {
                                idF = item.DomainLicId;
                                break;
                            }

                        }

                        if (entryFound)
                        {
                            lDomainC.Delete(idF);
                        }

                        // EncryptInput is set in the initializer, before Domain is assigned.
                        var newDEntry = new UmsPro_LicenseDomainsInfo { EncryptInput = true };

                        newDEntry.Domain = request;
                        newDEntry.DomainStatus = InstallationStatus.Registered.ToString();
                        // Timestamp saved as text in en-US format, independent of the server
                        // culture.
                        newDEntry.LastCheck = DateTime.Now.ToString(CultureInfo.CreateSpecificCulture("en-US"));

                        lDomainC.Add(newDEntry);

                        _trProperLicense.Visible = true;
                        _lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);
                        _hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
                        _hlProperLicense.NavigateUrl = _license.GetApplicationDownloadUrl();

                        // Refreshes the status line after the new row is added.
                        setLabelInfo();

                        // Drops the cached expiry and domain entries, so later readers of those
                        // keys miss the cache instead of seeing pre-registration data.
                        if (HttpContext.Current.Cache["FusionDL_License_IsExpired_Cache"] != null)
                        {
                            HttpContext.Current.Cache.Remove("FusionDL_License_IsExpired_Cache");
                        }

                        if (HttpContext.Current.Cache["FusionDL_License_Domains_Cache"] != null)
                        {
                            HttpContext.Current.Cache.Remove("FusionDL_License_Domains_Cache");
                        }

                        return;
                    }

                    // Reached only when OfflineRegistration fails; the online path is not tried
                    // afterwards.
                    _litEvaldDaysInUse.Text = "Your verification code is invalid! Offline license registration process incomplete";
                    return;

                    #endregion Verify Offline
                }

                // Online path: the service status picks one of four outcomes.
                onlineInstallationStatus = _license.GetInstallationStatus();

                if (onlineInstallationStatus == InstallationStatus.NotRegistered)
                {
                    // NotRegistered keeps this message and falls through, so a URL is appended
                    // below.
                    _litEvaldDaysInUse.Text = string.Format("Please register your license at: <a href=\"{0}\">Register</a>", _license.GetApplicationRegistrationUrl());
                }
                else if (onlineInstallationStatus == InstallationStatus.Pending)
                {
                    // Pending shows a registration link naming the alias and returns without
                    // saving settings.
                    _trRegisterLinkPanel.Visible = true;
                    _lblRegisterInfo.Text = Localization.GetString("_lblRegisterInfo.Text", LocalResourceFile) + " " + request;
                    _hlRegisterLink.Text = Localization.GetString("_hlRegisterLink.Text", LocalResourceFile);
                    _hlRegisterLink.NavigateUrl = _license.GetApplicationRegistrationUrl();
                    return;
                }
                else if (onlineInstallationStatus == InstallationStatus.Registered)
                {
                    // Same persistence, row replacement and cache clearing as the offline success
                    // path; a change to one path needs a matching change in the other.
                    var managerLicense = new RegisteredLicenseMonitorEx { LicenseKey = _txtLicenseKey.Text };
                    managerLicense.SaveLicenseKey();
                    managerLicense.Domains.AddEditDomain(request, DateTime.Now, InstallationStatus.Registered.ToString());

                    var lDomainC = new UmsPro_LicenseDomainsController();

                    var domains = lDomainC.GetAll();

                    bool entryFound = false;
                    int idF = -1;

                    foreach (var item in domains)
                    {
                        entryFound = item.DecryptedDomain.ToLower() == request;

                        if (entryFound)
                        {
                            idF = item.DomainLicId;
                            break;
                        }
                    }

                    if (entryFound)
                    {
                        lDomainC.Delete(idF);
                    }

                    var newDEntry = new UmsPro_LicenseDomainsInfo { EncryptInput = true };

                    newDEntry.Domain = request;
                    newDEntry.DomainStatus = InstallationStatus.Registered.ToString();
                    newDEntry.LastCheck = DateTime.Now.ToString(CultureInfo.CreateSpecificCulture("en-US"));

                    lDomainC.Add(newDEntry);

                    _trProperLicense.Visible = true;
                    _lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);
                    _hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
                    _hlProperLicense.NavigateUrl = _license.GetApplicationDownloadUrl();

                    setLabelInfo();

                    if (HttpContext.Current.Cache["FusionDL_License_IsExpired_Cache"] != null)
                    {
                        HttpContext.Current.Cache.Remove("FusionDL_License_IsExpired_Cache");
                    }

                    if (HttpContext.Current.Cache["FusionDL_License_Domains_Cache"] != null)
                    {
                        HttpContext.Current.Cache.Remove("FusionDL_License_Domains_Cache");
                    }

                    return;
                }
                else
                {
                    // Any other status is shown by name, then extended below.
                    _litEvaldDaysInUse.Text = "License status: " + onlineInstallationStatus.ToString();
                }

                // Appends the download URL for a valid installation, otherwise the registration
                // URL.
                if (_license.InstallationIsValid())
                {
                    _litEvaldDaysInUse.Text += "<br>" + _license.GetApplicationDownloadUrl();
                }
                else
                {
                    _litEvaldDaysInUse.Text += "<br>" + _license.GetApplicationRegistrationUrl();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown in the status line, and execution continues to
                // SaveModuleSettings.
                Exceptions.LogException(ex);
                _litEvaldDaysInUse.Text = ex.Message;
            }
            // Reached only after the NotRegistered or other-status outcomes or a caught exception;
            // every other path returns before saving.
            SaveModuleSettings();
        }

        /// <summary>
        /// Goes back to the module's default page without saving.
        /// </summary>
        protected void OnReturnButtonClick(object sender, EventArgs eventArgs)
        {
            Response.Redirect(NavigationManager.NavigateURL());
        }

        #endregion Event Handlers

        #region IModuleLicenseView Members

        /// <summary>
        /// Raised directly by the handlers, so they rely on the bound presenter having subscribed.
        /// </summary>
        public event Action SaveModuleSettings;

        public event Action LoadModuleSettings;

        protected void BindModel()
        {
        }

        #endregion
    }
}
