/*
 * Lets an administrator register a licence key for the current site alias, online or offline, and
 * shows the evaluation or registration state. On first load Page_Load fills the status text
 * through setLabelInfo; on postback BindModel copies the key into the model. OnSaveButtonClick
 * gets a LicenseUtility for the posted key, then either checks the offline key and verify code or
 * asks it for the installation status. On success it saves the key, keeps one stored domain record
 * per alias, shows a download link and drops two cache entries; other outcomes write messages into
 * _litEvaldDaysInUse.
 */
namespace ZalneLix.UDM_Pro.Views
{
    using DotNetNuke.Common;
    using ZalneLix.UDM_Pro.Components;
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using DotNetNuke.Framework;
    using DotNetNuke.Framework.JavaScriptLibraries;
    using DotNetNuke.Security;
    using WebFormsMvp;
    using DotNetNuke.Web.Mvp;
    using Presenters;
    using System.Data;
    using DotNetNuke.Entities.Tabs;
    using ZalneLix.UDM_Pro.Models;
    using DotNetNuke.UI.Skins;
    using DotNetNuke.UI.Skins.Controls;
    using DotNetNuke.Entities.Users;
    using ZalneLix.UDM_Pro.Tools.Licensing;
    using ZalneLix.Fusion.LS.Client;
    using LicService = ZalneLix.Fusion.LS.Client.LicService;
    using ZalneLix.UDM_Pro.Tools;
    using System.Web;
    using DotNetNuke.Entities.Portals;
    using System.Globalization;
    using DotNetNuke.Services.Exceptions;
    using DotNetNuke.Services.Localization;

    [PresenterBinding(typeof(ModuleLicensePresenter))]
    public class ModuleLicenseView : ModuleView<ModuleLicenseModel>, IModuleLicenseView
    {
        /// <summary>
        /// Controls declared by the markup: the buy panel, the status text, the key inputs for
        /// online and offline registration, and two rows that show a registration or download link
        /// after a save.
        /// </summary>
        protected Panel _pnlBuyLicense;
        protected HyperLink _hlBuyLicense;
        protected Literal _litEvaldDaysInUse;
        protected Label lblEnterLicenseKey;
        protected TextBox _txtLicenseKey;
        protected Label lblEnterLicenseOfflineKey;
        protected TextBox _txtLicenseOfflineKey;
        protected Label lblEnterVerifyKey;
        protected TextBox _txtEnterVerifyKey;
        protected Label lblOffline;
        protected CheckBox _chkOffline;
        protected HtmlGenericControl _trRegisterLinkPanel;
        protected Label _lblRegisterInfo;
        protected HyperLink _hlRegisterLink;
        protected HtmlGenericControl _trProperLicense;
        protected Label _lblProperLicense;
        protected HyperLink _hlProperLicense;
        protected Button _btnCheck;

        /// <summary>
        /// Raised without a null check, so a handler must be attached before Page_Load or the save
        /// click runs.
        /// </summary>
        public event Action SaveModuleSettings;
        public event Action LoadModuleSettings;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                this.LoadModuleSettings();
                this.DataBind();
                try
                {
                    // The buy panel is shown before setLabelInfo because that method only ever
                    // hides it, when some domain is registered; the two link rows stay hidden
                    // until a save fills them.
                    _pnlBuyLicense.Visible = true;
                    setLabelInfo();
                    _trRegisterLinkPanel.Visible = false;
                    _trProperLicense.Visible = false;
                    _hlBuyLicense.NavigateUrl = "http://www.vendor-store.example/buy-now";


                }
                catch (Exception ex)
                {
                    // Any failure while setting up the status is logged and shown as a red module
                    // message instead of breaking the page.
                    Exceptions.LogException(ex);
                    Skin.AddModuleMessage(this, ex.Message, ModuleMessage.ModuleMessageType.RedError);
                }
            }
            else
            {
                this.BindModel();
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

                // The alias and the LicenseUtility are obtained before the empty-key check, so
                // they are read even when the method then returns early.
                string alias = LicenseUtilsConfig.ReturnProperAlias(Request);

                LicenseUtility lu = LicenseUtilsConfig.ReturnLicenseInstallationStatus(Request, _txtLicenseKey.Text);


                // An empty key stops here with a message; like every return below, this skips
                // SaveModuleSettings at the end of the method.
                if (string.IsNullOrEmpty(_txtLicenseKey.Text))
                {
                    _litEvaldDaysInUse.Text = "Please Enter License Key";
                    return;

                }
                LicService.InstallationStatus status = LicService.InstallationStatus.NotRegistered;
                // Offline registration needs both the offline key and the verify code; either one
                // missing gives a yellow warning and nothing is stored.
                if (_chkOffline.Checked)
                {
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
                    // A successful offline check runs the same steps as an online Registered
                    // status and then returns.
                    if (lu.OfflineRegistration(_txtLicenseOfflineKey.Text, _txtEnterVerifyKey.Text, _txtLicenseKey.Text, alias))
                    {
                        RegisteredLicenseMonitorEx rl = new RegisteredLicenseMonitorEx { LicenseKey = _txtLicenseKey.Text };
                        rl.SaveLicenseKey();
                        rl.Domains.AddEditDomain(alias, DateTime.Now, LicService.InstallationStatus.Registered.ToString());
                        UDMPro_LicenseDomainsController dc = new UDMPro_LicenseDomainsController();
                        List<UDMPro_LicenseDomainsInfo> all = dc.GetAll();
                        bool exist = false;
                        int keyInDb = -1;
                        // Finds the first stored domain whose decrypted, lower-cased name equals
                        // alias; that row is deleted so the row added below is the only one for
                        // this alias.
                        foreach (UDMPro_LicenseDomainsInfo lic in all)
                        {
                            exist = lic.DecryptedDomain.ToLower() == alias;
                            if (exist)
                            {
                                keyInDb = lic.DomainLicId;
                                break;
                            }
                        }
                        if (exist)
                        {
                            dc.Delete(keyInDb);
                        }
                        UDMPro_LicenseDomainsInfo udml = new UDMPro_LicenseDomainsInfo { EncryptInput = true };
                        udml.Domain = alias;
                        udml.DomainStatus = LicService.InstallationStatus.Registered.ToString();
                        // LastCheck is written with the en-US culture, so the stored text has
                        // month-first date order whatever culture the server runs under.
                        udml.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));
                        dc.Add(udml);
                        _trProperLicense.Visible = true;
                        _lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);
                        _hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
                        _hlProperLicense.NavigateUrl = lu.GetApplicationDownloadUrl();
                        // Refreshes the status text now that the key and the domain record have
                        // been stored.
                        setLabelInfo();
                        // Drops any cached entries under these two keys, so values cached before
                        // the registration are not served afterwards.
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
                        // A failed offline check only writes this message and returns without
                        // storing anything.
                        _litEvaldDaysInUse.Text = "Your verification code is invalid! Offline license registration process incomplete";
                        return;
                    }
                }
                else
                {
                    // Online path: the status comes from the LicenseUtility built from the request
                    // and the posted key.
                    status = lu.GetInstallationStatus();
                }

                // NotRegistered only writes a registration link, then falls through to the link
                // appended below and to SaveModuleSettings.
                if (status == LicService.InstallationStatus.NotRegistered)
                {
                    _litEvaldDaysInUse.Text = string.Format("Please register your license at: <a href=\"{0}\">Register</a>", lu.GetApplicationRegistrationUrl());


                }
                else if (status == LicService.InstallationStatus.LicenseInvalid)
                {
                    // LicenseInvalid shows the register row with the alias and the registration
                    // link, then returns.
                    _trRegisterLinkPanel.Visible = true;
                    _lblRegisterInfo.Text = Localization.GetString("_lblRegisterInfo.Text", LocalResourceFile) + " " + alias;
                    _hlRegisterLink.Text = Localization.GetString("_hlRegisterLink.Text", LocalResourceFile);
                    _hlRegisterLink.NavigateUrl = lu.GetApplicationRegistrationUrl();
                    return;
                }
                else if (status == LicService.InstallationStatus.Registered)
                {
                    // Registered repeats the offline success steps: store the key, record the
                    // alias, replace its stored domain row, show the download link, refresh the
                    // text and clear the caches.
                    RegisteredLicenseMonitorEx rl = new RegisteredLicenseMonitorEx { LicenseKey = _txtLicenseKey.Text };
                    rl.SaveLicenseKey();
                    rl.Domains.AddEditDomain(alias, DateTime.Now, LicService.InstallationStatus.Registered.ToString());
                    UDMPro_LicenseDomainsController dc = new UDMPro_LicenseDomainsController();
                    List<UDMPro_LicenseDomainsInfo> all = dc.GetAll();
                    bool exist = false;
                    int keyInDb = -1;
                    foreach (UDMPro_LicenseDomainsInfo lic in all)
                    {
                        exist = lic.DecryptedDomain.ToLower() == alias;
                        if (exist)
                        {
                            keyInDb = lic.DomainLicId;
                            break;
                        }
                    }
                    if (exist)
                    {
                        dc.Delete(keyInDb);

                    }

                    UDMPro_LicenseDomainsInfo udml = new UDMPro_LicenseDomainsInfo { EncryptInput = true };
                    udml.Domain = alias;
                    udml.DomainStatus = LicService.InstallationStatus.Registered.ToString();
                    udml.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));
                    dc.Add(udml);
                    _trProperLicense.Visible = true;
                    _lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);
                    _hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
                    _hlProperLicense.NavigateUrl = lu.GetApplicationDownloadUrl();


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
                    // Any other status is shown by name, and the check below appends a second
                    // line.
                    _litEvaldDaysInUse.Text = "License status: " + status.ToString();
                }

                // InstallationIsValid decides whether the download or the registration URL is
                // appended after a br break.
                if (lu.InstallationIsValid())
                {
                    _litEvaldDaysInUse.Text += "<br>" + lu.GetApplicationDownloadUrl();
                }
                else
                {
                    _litEvaldDaysInUse.Text += "<br>" + lu.GetApplicationRegistrationUrl();
                }
            }
            catch (Exception ex)
            {
                // A thrown error is logged and its message replaces the status text; the method
                // then goes on to SaveModuleSettings.
                Exceptions.LogException(ex);
                _litEvaldDaysInUse.Text = ex.Message;
            }
            // Reached only after NotRegistered, another unmatched status or a caught exception,
            // since every other branch returns first.
            this.SaveModuleSettings();

        }



        protected void OnReturnButtonClick(object sender, EventArgs eventArgs)
        {
            // Goes back to the page's normal view without saving anything.
            Response.Redirect(Globals.NavigateURL());
        }

        /// <summary>
        /// With no domain registered, reports evaluation expiry or days left, looked up by
        /// Request.Url.Host while the text shows the alias; otherwise hides the buy panel and
        /// reports the alias as registered.
        /// </summary>
        private void setLabelInfo()
        {
            string alias = LicenseUtilsConfig.ReturnProperAlias(Request);
            if (!LicenseTools.IsAnyDomainRegistered())
            {
                if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                {

                    _litEvaldDaysInUse.Text = string.Format("Evaluation has expired for domain: {0}", alias);
                }
                else
                {
                    _litEvaldDaysInUse.Text = string.Format("Your evaluation will expire in {0} days for domain: {1}",
                        LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host), alias);
                }
            }
            else
            {
                _pnlBuyLicense.Visible = false;
                _litEvaldDaysInUse.Text = "Your domain: " + alias + " is registered!";
            }

        }

        /// <summary>
        /// Reads the posted licence key into the model that the presenter saves.
        /// </summary>
        protected void BindModel()
        {
            Model.ModuleLicense = _txtLicenseKey.Text;
        }

    }
}
