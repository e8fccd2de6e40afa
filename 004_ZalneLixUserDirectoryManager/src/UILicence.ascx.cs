/*
 * Lets an administrator enter a license key and shows the license or evaluation state for the
 * current site alias. On every load the control shows the buy panel, hides both link rows and
 * fills the status text through setLabelInfo. ASP.NET raises Load before a postback's click event,
 * so the check button's handler runs afterwards and its text and visibility changes override those
 * defaults. The handler asks the licensing client for the status of the key on this alias and
 * branches on it. Only a Registered result changes stored state: it saves the key, replaces this
 * alias's row in the license domains table and clears two cache entries.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Modules;
using ZalneLix.UserDirectoryManager.Utilities;
using ZalneLix.UserDirectoryManager.Utilities.Licensing;
using ZalneLix.UserDirectoryManager.Data;

namespace ZalneLix.UserDirectoryManager
{
    public class UILicence : PortalModuleBase
    {
        protected Literal _litEvaldDaysInUse;
        protected TextBox _txtLicenseKey;
        protected Button _btnCheck;
        protected Label _lblRegisterInfo;
        protected Label _lblProperLicense;
        protected HtmlTableRow _trRegisterLinkPanel;
        protected HtmlTableRow _trProperLicense;
        protected HyperLink _hlRegisterLink;
        protected HyperLink _hlProperLicense;
        protected HyperLink _hlBuyLicense;
        protected Panel _pnlBuyLicense;

        #region Event Handlers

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
            Load += new EventHandler(this.page_Load);
            _btnCheck.Click +=new EventHandler(_btnCheck_Click);
        }

		#endregion

        #region Event Handlers

        private void _btnCheck_Click(object sender, EventArgs e)
        {
            try
            {
                // A null or empty key stops here with a prompt, before any call to the licensing
                // client.
                if (string.IsNullOrEmpty(_txtLicenseKey.Text))
                {
                    _litEvaldDaysInUse.Text = "Please Enter License Key";
                    return;
                }

                // This alias is both the domain checked by the licensing client and the domain
                // stored below.
                var txtDomain = Utils.ReturnProperAlias(Request);

                var licenseUtility = new ZalneLix.Fusion.LS.Client.LicenseUtility(Assembly.GetExecutingAssembly(), _txtLicenseKey.Text, txtDomain);
                var status = licenseUtility.GetInstallationStatus();

                // NotRegistered shows a registration link but does not return, so it also reaches
                // the URL appended after the branches.
                if (status == ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.NotRegistered)
                {
                    _litEvaldDaysInUse.Text = string.Format("Please register your license at: <a href=\"{0}\">Register</a>", licenseUtility.GetApplicationRegistrationUrl());
                }
                else if (status == ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LocationInvalid)
                {
                    // LocationInvalid shows the localized registration row and returns before the
                    // URL line, so the status text keeps what setLabelInfo wrote during load.
                    _trRegisterLinkPanel.Visible = true;
                    _lblRegisterInfo.Text = Localization.GetString("_lblRegisterInfo.Text", LocalResourceFile);
                    _hlRegisterLink.Text = Localization.GetString("_hlRegisterLink.Text", LocalResourceFile);
                    _hlRegisterLink.NavigateUrl = licenseUtility.GetApplicationRegistrationUrl();
                    return;
                }
                else if(status == ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered)
                {
                    var monitor = new RegisteredLicenseMonitorEx();
					monitor.LicenseKey = _txtLicenseKey.Text;
                    monitor.SaveLicenseKey();

                    // The monitor's own domain list records this alias as Registered with the
                    // current time, apart from the table rows handled next.
                    monitor.Domains.AddEditDomain(txtDomain, DateTime.Now, ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered.ToString());


                    var domainsController = new ZalneLix_UDM_LicenseDomainsController();
                    var domainList = domainsController.GetAll();

                    var domainFound = false;
                    var domainLicId = -1;

                    foreach (ZalneLix_UDM_LicenseDomainsInfo domain in domainList)
                    {
                        // DecryptedDomain is lowercased before the comparison, while txtDomain is
                        // compared exactly as ReturnProperAlias returned it. The break keeps
                        // domainFound true and domainLicId set for the first match.
                        domainFound = domain.DecryptedDomain.ToLower() == txtDomain;
                        if (domainFound)
                        {
                            domainLicId = domain.DomainLicId;
                            break;
                        }
                    }

                    // Deleting the matching row before adding a new one keeps one row for this
                    // alias; only the first match is removed.
                    if (domainFound)
                        domainsController.Delete(domainLicId);

                    // The flag is set in the initializer, so it is already true when Domain and
                    // the other values are assigned.
                    var domainInfo = new ZalneLix_UDM_LicenseDomainsInfo {EncryptInput = true};
                    domainInfo.Domain = txtDomain;
                    domainInfo.DomainStatus = ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered.ToString();
                    // Formats with en-US so the stored last-check text does not depend on the
                    // server's culture.
                    domainInfo.LastCheck = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US"));

                    domainsController.Add(domainInfo);
                    
                    _trProperLicense.Visible = true;
                    _lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);
                    _hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
                    _hlProperLicense.NavigateUrl = licenseUtility.GetApplicationDownloadUrl();

                    // Rewrites the status text now that the domain is stored, replacing what
                    // page_Load produced before the click.
                    setLabelInfo();

                    // Drops the cached expiry and domain entries so later reads of these keys do
                    // not return values computed before this registration.
                    if (HttpContext.Current.Cache["ZalneLix_UDM_License_IsExpired_Cache"] != null)
                        HttpContext.Current.Cache.Remove("ZalneLix_UDM_License_IsExpired_Cache");

                    if (HttpContext.Current.Cache["ZalneLix_UDM_License_Domains_Cache"] != null)
                        HttpContext.Current.Cache.Remove("ZalneLix_UDM_License_Domains_Cache");
                    return;
                }
                else
                {
                    // A status not named in the switch leaves txtStatus empty, so the text reads
                    // just "License status: ".
                    string txtStatus = "";
                    switch (status)
                    {
                        case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LicenseExpired:
                            txtStatus = "License expired";
                            break;
                        case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LicenseInvalid:
                            txtStatus = "License invalid";
                            break;
                        case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LocationInvalid:
                            txtStatus = "Location invalid";
                            break;
                        case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Pending:
                            txtStatus = "Pending";
                            break;
                        case ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.NotRegistered:
                            txtStatus = "Not Registered";
                            break;
                    }

                    _litEvaldDaysInUse.Text = "License status: " + txtStatus;
                }

                // Reached only by NotRegistered and the switch branch. It appends the download URL
                // for a valid installation and the registration URL otherwise.
                if (licenseUtility.InstallationIsValid())
                    _litEvaldDaysInUse.Text += "<br>" + licenseUtility.GetApplicationDownloadUrl();
                else
                    _litEvaldDaysInUse.Text += "<br>" + licenseUtility.GetApplicationRegistrationUrl();
            }
            catch (Exception ex)
            {
                // Any failure in the check is logged and its message replaces the status text.
                Exceptions.LogException(ex);
                _litEvaldDaysInUse.Text = ex.Message;
            }
        }

        private void page_Load(object sender, EventArgs e)
        {
            // Defaults for every request. On a postback the click handler runs after this and may
            // change them.
            _pnlBuyLicense.Visible = true;
            setLabelInfo();
            _trRegisterLinkPanel.Visible = false;
            _trProperLicense.Visible = false;
            _hlBuyLicense.NavigateUrl = "http://www.vendor.example/buy-now";
        }

		#endregion

        private void setLabelInfo()
        {
            var host = Utils.ReturnProperAlias(Request);

            // Registration is checked against the alias, but both evaluation calls use
            // Request.Url.Host, so the two can see different names.
            if (!LicenseTools.IsDomainRegistered(host))
            {
                if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
                    _litEvaldDaysInUse.Text = string.Format("Evaluation has expired for domain: {0}", host);

                else
                    _litEvaldDaysInUse.Text = string.Format("Your evaluation will expire in {0} days",
                                                  LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host));
            }
            else
            {
                // A registered domain hides the buy panel that page_Load just made visible.
                _pnlBuyLicense.Visible = false;
                _litEvaldDaysInUse.Text = "Your domain: " + host + " is registred!";
            }
        }
    }
}
