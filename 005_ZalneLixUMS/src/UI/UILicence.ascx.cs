/*
 * Shows evaluation or registration status for a module license and lets an administrator register
 * a license key, either online or offline with two extra keys. On every load the page shows the
 * buy panel and hides the result rows, and setLabelInfo then sets the status text, hiding the buy
 * panel once any domain is registered. The button handler builds a LicenseUtility for the key and
 * the current alias. On success it saves the key through RegisteredLicenseMonitorEx, replaces the
 * matching row in the license domains table, shows the download link and drops two cache entries.
 * Failures are written to the status literal.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using ZalneLix.UMS.DAL;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Reflection;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.Tools.Licensing;

namespace ZalneLix.UMS.UI
{
    public class UILicence : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        /// <summary>
        /// _litEvaldDaysInUse is the single status output: setLabelInfo, validation messages,
        /// status results and exception messages all overwrite or append to its Text.
        /// </summary>
        protected Literal _litEvaldDaysInUse;
        protected TextBox _txtLicenseKey;
        protected TextBox _txtLicenseOfflineKey;
        protected TextBox _txtEnterVerifyKey;
        /// <summary>
        /// _chkOffline selects the offline path, which also requires _txtLicenseOfflineKey and
        /// _txtEnterVerifyKey.
        /// </summary>
        protected CheckBox _chkOffline;
        protected Button _btnCheck;
        protected Label _lblRegisterInfo;
        protected Label _lblProperLicense;
        protected HtmlTableRow _trRegisterLinkPanel;
        protected HtmlTableRow _trProperLicense;
        protected HyperLink _hlRegisterLink;
        protected HyperLink _hlProperLicense;
        protected HyperLink _hlBuyLicense;
        protected Panel _pnlBuyLicense;

        #region Control Init Methods

        /// <summary>
        /// InitializeComponent attaches the Load and button handlers before base.OnInit runs, so
        /// both are in place before the Load event of this request.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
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
            this._btnCheck.Click += new EventHandler(_btnCheck_Click);

        }

        #endregion

        /// <summary>
        /// Validates the inputs, then either registers offline or asks the license service for the
        /// installation status; any exception is logged and its message shown in place of the
        /// status text.
        /// </summary>
        private void _btnCheck_Click(object sender, EventArgs e)
        {
            try
            {
                // An empty key stops here with a plain message, before any license call is made.
                if (string.IsNullOrEmpty(_txtLicenseKey.Text))
                {
                    _litEvaldDaysInUse.Text = "Please Enter License Key";
                    return;
                }

                // Url starts as the current portal alias; it is the domain recorded for the
                // license and the value matched against stored domains.
                string Url = Utils.ReturnProperAlias(Request);

                ZalneLix.Fusion.LS.Client.LicenseUtility _instPanel = new ZalneLix.Fusion.LS.Client.LicenseUtility(System.Reflection.Assembly.GetExecutingAssembly(), _txtLicenseKey.Text, Url);
                // Only the online branch assigns _status; the offline branch never reads it.
                ZalneLix.Fusion.LS.Client.LicService.InstallationStatus _status = ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.NotRegistered;

                if (_chkOffline.Checked)
                {
                    // The two offline keys are checked in order, so a missing offline key is
                    // reported before a missing verify key, each as a yellow module warning.
                    if (string.IsNullOrEmpty(_txtLicenseOfflineKey.Text))
                    {
                        DotNetNuke.UI.Skins.Skin.AddModuleMessage(
                        this,
                        Localization.GetString("EnterLicenseOfflineKey.Text", LocalResourceFile),
                        DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning);
                        return;
                    }

                    if (string.IsNullOrEmpty(_txtEnterVerifyKey.Text))
                    {
                        DotNetNuke.UI.Skins.Skin.AddModuleMessage(
                        this,
                        Localization.GetString("EnterVerifyKey.Text", LocalResourceFile),
                        DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning);
                        return;
                    }


                    // Offline registration checks the two keys against the license key and Url;
                    // false leads to the invalid verification message and nothing is stored.
                    if (_instPanel.OfflineRegistration(_txtLicenseOfflineKey.Text, _txtEnterVerifyKey.Text, _txtLicenseKey.Text, Url))
                    {
                        RegisteredLicenseMonitorEx _monitor = new RegisteredLicenseMonitorEx();
                        _monitor.LicenseKey = _txtLicenseKey.Text;
                        // The monitor starts as PerDomain; when FeatureLicensed with 1 returns
                        // false for this key it becomes PerHost, and that choice is saved with the
                        // key.
                        _monitor.LicenseFeature = Features.PerDomain;

                        if (!_instPanel.FeatureLicensed(_txtLicenseKey.Text, 1))
                        {
                            _monitor.LicenseFeature = Features.PerHost;
                        }

                        _monitor.SaveLicenseKey();


                        if (_monitor.LicenseFeature == Features.PerHost)
                        {
                            // For a PerHost license the host GUID takes the place of the alias, so
                            // the host is recorded as the licensed domain instead of the current
                            // site.
                            Url = DotNetNuke.Entities.Host.Host.GUID;
                        }

                        _monitor.Domains.AddEditDomain(Url, DateTime.Now, ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered.ToString());


                        ZalneLix_UMS_LicenseDomainsController _dcont = new ZalneLix_UMS_LicenseDomainsController();

                        // Each stored domain is decrypted, lowercased and compared with Url
                        // exactly; the first match is deleted, so re-registering leaves one row
                        // for this domain instead of two.
                        ArrayList _arr = _dcont.GetAll();
                        bool _domainExist = false;
                        int _domainId = -1;
                        foreach (ZalneLix_UMS_LicenseDomainsInfo _record in _arr)
                        {
                            _domainExist = (_record.DecryptedDomain.ToLower() == Url);
                            if (_domainExist)
                            {
                                _domainId = _record.DomainLicId;
                                break;
                            }
                        }

                        if (_domainExist)
                        {
                            _dcont.Delete(_domainId);
                        }

                        // EncryptInput is set in the initializer, before Domain and the other
                        // values are assigned.
                        ZalneLix_UMS_LicenseDomainsInfo _lic = new ZalneLix_UMS_LicenseDomainsInfo() { EncryptInput = true };
                        _lic.Domain = Url;
                        _lic.DomainStatus = ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered.ToString();
                        // LastCheck is formatted with en-US so the stored date text has the same
                        // layout whatever the server culture.
                        _lic.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));

                        _dcont.Add(_lic);

                        _trProperLicense.Visible = true;
                        _lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);

                        _hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
                        _hlProperLicense.NavigateUrl = _instPanel.GetApplicationDownloadUrl();

                        // setLabelInfo runs after the new row is added, so it can now find a
                        // registered domain, hide the buy panel and show the registered message.
                        setLabelInfo();

                        // Both cache entries are removed so the next read of expiry and domain
                        // data does not return what was cached before this registration.
                        if (HttpContext.Current.Cache["ZalneLix_UMS_License_IsExpired_Cache"] != null)
                        {
                            HttpContext.Current.Cache.Remove("ZalneLix_UMS_License_IsExpired_Cache");
                        }
                        if (HttpContext.Current.Cache["ZalneLix_UMS_License_Domains_Cache"] != null)
                        {
                            HttpContext.Current.Cache.Remove("ZalneLix_UMS_License_Domains_Cache");
                        }
                    }
                    else
                    {
                        _litEvaldDaysInUse.Text = "Your verification code is invalid! Offline license registration process incomplete";
                        return;
                    }

                }
                else
                {

                    // Online path: the license service decides the status, and each case sets the
                    // output differently.
                    _status = _instPanel.GetInstallationStatus();
                    switch (_status)
                    {
                        case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.NotRegistered:
                            // NotRegistered breaks out of the switch, so a URL is appended below
                            // as well.
                            _litEvaldDaysInUse.Text = string.Format("Please register your license at: <a href=\"{0}\">Register</a>", _instPanel.GetApplicationRegistrationUrl());
                            break;
                        case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LocationInvalid:

                            // LocationInvalid shows the register row and link and returns,
                            // skipping the appended URL.
                            _trRegisterLinkPanel.Visible = true;
                            _lblRegisterInfo.Text = Localization.GetString("_lblRegisterInfo.Text", LocalResourceFile);

                            _hlRegisterLink.Text = Localization.GetString("_hlRegisterLink.Text", LocalResourceFile);
                            _hlRegisterLink.NavigateUrl = _instPanel.GetApplicationRegistrationUrl();
                            return;

                        case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered:

                            // Registered repeats the offline success steps, but always saves
                            // PerDomain and never swaps Url for the host GUID.
                            RegisteredLicenseMonitorEx _monitor = new RegisteredLicenseMonitorEx();
                            _monitor.LicenseKey = _txtLicenseKey.Text;
                            _monitor.LicenseFeature = Features.PerDomain;
                            _monitor.SaveLicenseKey();

                            _monitor.Domains.AddEditDomain(Url, DateTime.Now, ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered.ToString());
                            ZalneLix_UMS_LicenseDomainsController _dcont = new ZalneLix_UMS_LicenseDomainsController();

                            ArrayList _arr = _dcont.GetAll();
                            bool _domainExist = false;
                            int _domainId = -1;
                            foreach (ZalneLix_UMS_LicenseDomainsInfo _record in _arr)
                            {
                                _domainExist = (_record.DecryptedDomain.ToLower() == Url);
                                if (_domainExist)
                                {
                                    _domainId = _record.DomainLicId;
                                    break;
                                }
                            }

                            if (_domainExist)
                            {
                                _dcont.Delete(_domainId);
                            }

                            ZalneLix_UMS_LicenseDomainsInfo _lic = new ZalneLix_UMS_LicenseDomainsInfo() { EncryptInput = true };
                            _lic.Domain = Url;
                            _lic.DomainStatus = ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered.ToString();
                            _lic.LastCheck = DateTime.Now.ToString(new CultureInfo("en-US"));

                            _dcont.Add(_lic);

                            _trProperLicense.Visible = true;
                            _lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);

                            _hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
                            _hlProperLicense.NavigateUrl = _instPanel.GetApplicationDownloadUrl();

                            setLabelInfo();
                            

                            if (HttpContext.Current.Cache["ZalneLix_UMS_License_IsExpired_Cache"] != null)
                            {
                                HttpContext.Current.Cache.Remove("ZalneLix_UMS_License_IsExpired_Cache");
                            }
                            if (HttpContext.Current.Cache["ZalneLix_UMS_License_Domains_Cache"] != null)
                            {
                                HttpContext.Current.Cache.Remove("ZalneLix_UMS_License_Domains_Cache");
                            }
                            return;

                        default:
                            // A status with no matching case leaves license_status empty, giving
                            // "License status: " with nothing after it.
                            string license_status = "";
                            switch (_status)
                            {
                                case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LicenseExpired:
                                    license_status = "License expired";
                                    break;
                                case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LicenseInvalid:
                                    license_status = "License invalid";
                                    break;
                                case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LocationInvalid:
                                    license_status = "Location invalid";
                                    break;
                                case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Pending:
                                    license_status = "Pending";
                                    break;
                                case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.NotRegistered:
                                    license_status = "Not Registered";
                                    break;
                            }
                            _litEvaldDaysInUse.Text = "License status: " + license_status;
                            break;
                    }

                    // Reached only after NotRegistered or the default case; appends the download
                    // URL when the installation is valid, otherwise the registration URL.
                    if (_instPanel.InstallationIsValid())
                    { 
                        _litEvaldDaysInUse.Text = _litEvaldDaysInUse.Text + "<br>" + _instPanel.GetApplicationDownloadUrl();
                    }
                    else
                    {
                        _litEvaldDaysInUse.Text = _litEvaldDaysInUse.Text + "<br>" + _instPanel.GetApplicationRegistrationUrl();
                    }
                }
            }
            catch (Exception ec)
            {
                // The exception is logged through DotNetNuke and its message replaces the status
                // text.
                DotNetNuke.Services.Exceptions.Exceptions.LogException(ec);
                _litEvaldDaysInUse.Text = ec.Message;
            }    
        }

        /// <summary>
        /// Runs on every request, postbacks included, before the button Click event, so the click
        /// handler's visibility and text changes win over these defaults.
        /// </summary>
        private void page_Load(object sender, System.EventArgs e)
        {
            
            // The buy panel is shown first so setLabelInfo can hide it when a domain is
            // registered.
            _pnlBuyLicense.Visible = true;
           
            setLabelInfo();

            _trRegisterLinkPanel.Visible = false;
            _trProperLicense.Visible = false;

            _hlBuyLicense.NavigateUrl = "http://www.vendor.example/buy-now";
        }

        /// <summary>
        /// Writes one of three status messages: evaluation expired, days left, or registered.
        /// </summary>
        private void setLabelInfo()
        {
            string myDomain = Utils.ReturnProperAlias(Request);
            // The evaluation checks use the request host, while the messages show the portal alias
            // from Utils, so the two can differ.
            if (!LicenseTools.IsAnyDomainRegistered())
            {
                if (LicenseTools.IsEvaluationExpired(this.Request.Url.Host))
                {
                    _litEvaldDaysInUse.Text = String.Format("Evaluation has expired for domain: {0}", myDomain);
                }
                else
                {
                    _litEvaldDaysInUse.Text = String.Format("Your evaluation will expire in {0} days", LicenseTools.ReturnEvaluationDaysLeft(this.Request.Url.Host));
                }
            }
            else
            {
                // Once any domain is registered the buy panel is hidden, whichever domain the
                // request came from.
                _pnlBuyLicense.Visible = false;
                _litEvaldDaysInUse.Text = "Your domain: " + myDomain + " is registred!";
            }
        }
    }
}
