/*
 * A DotNetNuke module control that shows the licence state of the current domain and lets a user
 * check a licence key. Every request, including a postback, first runs page_Load. It hides the
 * register and proper-licence rows and fills the status literal through setLabelInfo, which reads
 * LicenseTools' cached answers. The check button then asks LicenseUtility for the key's
 * installation status on the current alias. A Registered result saves the key, replaces the
 * alias's stored domain record and clears two LicenseTools cache entries. Every other status is
 * reported as text in the same literal.
 */
namespace ZalneLix.SEO.SiteMap.UI {
	using System;
	using System.Data;
	using System.Web;
	using System.Web.Security;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.WebControls.WebParts;
	using System.Web.UI.HtmlControls;
	using ZalneLix.SEO.SiteMap;
	using ZalneLix.SEO.SiteMap.Data;
	using ZalneLix.SEO.SiteMap.Config;
	using global::System.Collections;
	using global::System.Reflection;
	using global::ZalneLix.Fusion.LS.Client;
	using global::ZalneLix.SEO.SiteMap.Utils;
	using global::ZalneLix.SEO.SiteMap.Utils.Licensing;
	
	
	public class UILicence : DotNetNuke.Entities.Modules.PortalModuleBase {
		
		protected System.Web.UI.WebControls.Literal _litEvaldDaysInUse;
		
		protected System.Web.UI.WebControls.TextBox _txtLicenseKey;
		
		protected System.Web.UI.WebControls.Button _btnCheck;
		
		protected System.Web.UI.WebControls.Label _lblRegisterInfo;
		
		protected System.Web.UI.WebControls.Label _lblProperLicense;
		
		protected System.Web.UI.HtmlControls.HtmlTableRow _trRegisterLinkPanel;
		
		protected System.Web.UI.HtmlControls.HtmlTableRow _trProperLicense;
		
		protected System.Web.UI.WebControls.HyperLink _hlRegisterLink;
		
		protected System.Web.UI.WebControls.HyperLink _hlProperLicense;
		
		protected System.Web.UI.WebControls.HyperLink _hlBuyLicense;
		
		protected System.Web.UI.WebControls.Panel _pnlBuyLicense;
		
		/// <summary>
		/// The handlers are attached here, before Load is raised. This lets page_Load run on every
		/// request, and lets Click reach _btnCheck_Click on a postback, after page_Load has already
		/// reset the rows.
		/// </summary>
		protected override void OnInit(EventArgs e) {
			this.InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.page_Load);
			this._btnCheck.Click += new System.EventHandler(_btnCheck_Click);
		}
		
		
		private void _btnCheck_Click(object sender, EventArgs e) {
			try {
				// An empty key ends the handler with a prompt. The licence service is not called,
				// and no URL is appended at the end.
				if (String.IsNullOrEmpty(this._txtLicenseKey.Text)) {
					this._litEvaldDaysInUse.Text = "Please Enter License Key";
					return;
				}
				// The same alias is used for the service check, the saved domain list and the
				// stored-record lookup, so all three refer to one domain.
				string domainAlias = UtilsConfig.ReturnProperAlias(this.Request);
				LicenseUtility licenseUtility = new LicenseUtility(System.Reflection.Assembly.GetExecutingAssembly(), _txtLicenseKey.Text, domainAlias);
				// The LocationInvalid and Registered branches return early. Only NotRegistered and
				// the switch branch reach the URL append after this block.
				global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus installationStatus = licenseUtility.GetInstallationStatus();
				if ((installationStatus == global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.NotRegistered)) {
					// The literal renders markup, so the link is built as HTML with only the URL
					// attribute-encoded.
					this._litEvaldDaysInUse.Text = string.Format("Please register your license at: <a href=\"{0}\">Register</a>", HttpUtility.HtmlAttributeEncode(licenseUtility.GetApplicationRegistrationUrl()));
				}
				else {
					if ((installationStatus == global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LocationInvalid)) {
						// This row stays visible only for this response, because page_Load hides
						// it again on the next request.
						_trRegisterLinkPanel.Visible = true;
						_lblRegisterInfo.Text = DotNetNuke.Services.Localization.Localization.GetString("_lblRegisterInfo.Text", LocalResourceFile);
						_hlRegisterLink.Text = DotNetNuke.Services.Localization.Localization.GetString("_hlRegisterLink.Text", LocalResourceFile);
						_hlRegisterLink.NavigateUrl = licenseUtility.GetApplicationRegistrationUrl();
						return;
					}
					else {
						if ((installationStatus == global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered)) {
							RegisteredLicenseMonitorEx lm = new RegisteredLicenseMonitorEx();
							lm.LicenseKey = _txtLicenseKey.Text;
							lm.SaveLicenseKey();
							// The alias is recorded with the current time and the Registered
							// status name, in the list held by the monitor.
							lm.Domains.AddEditDomain(domainAlias, DateTime.Now, global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered.ToString());
							ZalneLix_SiteMap_LicenseDomainsController c = new ZalneLix_SiteMap_LicenseDomainsController();
							ArrayList ecrypt = c.GetAll();
							// This scans every stored record. Each decrypted domain is lowercased
							// and compared with the alias exactly as given, and the first match's
							// id is kept.
							bool domainFound = false;
							int dmLid = -1;
							foreach (ZalneLix_SiteMap_LicenseDomainsInfo d in ecrypt) {
								domainFound = (d.DecryptedDomain.ToLower() == domainAlias);
								if (domainFound) {
									dmLid = d.DomainLicId;
									break;
								}
							}
							// Only the matched record is deleted before the new one is added, so
							// this alias ends with one fresh record.
							if (domainFound) {
								c.Delete(dmLid);
							}
							ZalneLix_SiteMap_LicenseDomainsInfo dn = new ZalneLix_SiteMap_LicenseDomainsInfo();
							dn.EncryptInput = true;
							dn.Domain = domainAlias;
							dn.DomainStatus = global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Registered.ToString();
							// The check time is stored as text in en-US format, so the stored
							// string does not depend on the server's culture.
							dn.LastCheck = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US"));
							c.Add(dn);
							_trProperLicense.Visible = true;
							_lblProperLicense.Text = DotNetNuke.Services.Localization.Localization.GetString("_lblProperLicense.Text", LocalResourceFile);
							_hlProperLicense.Text = DotNetNuke.Services.Localization.Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
							_hlProperLicense.NavigateUrl = licenseUtility.GetApplicationDownloadUrl();
							setLabelInfo();
							// Removing these keys makes the next IsEvaluationExpired and
							// ReturnAllLicensedDomains calls ask the licensing client again,
							// instead of returning values cached for up to 15 minutes.
							if (HttpContext.Current.Cache["ZalneLix_SiteMap_License_IsExpired_Cache"] != null) {
								HttpContext.Current.Cache.Remove("ZalneLix_SiteMap_License_IsExpired_Cache");
							}
							if (HttpContext.Current.Cache["ZalneLix_SiteMap_License_Domains_Cache"] != null) {
								HttpContext.Current.Cache.Remove("ZalneLix_SiteMap_License_Domains_Cache");
							}
							return;
						}
						else {
							// A status not listed in the switch leaves checkStatus empty, so the
							// literal reads just "License status: ".
							string checkStatus = "";
							switch (installationStatus) {
								case global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LicenseExpired:
									checkStatus = "License expired";
									break;
								case global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LicenseInvalid:
									checkStatus = "License invalid";
									break;
								case global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.LocationInvalid:
									checkStatus = "Location invalid";
									break;
								case global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.Pending:
									checkStatus = "Pending";
									break;
								case global::ZalneLix.Fusion.LS.Client.LicService.InstallationStatus.NotRegistered:
									checkStatus = "Not Registered";
									break;
							}
							this._litEvaldDaysInUse.Text = "License status: " + checkStatus;
						}
					}
				}
				// The URL is appended as HTML-encoded plain text after a line break. It is the
				// download URL when the installation is valid and the registration URL otherwise.
				if (licenseUtility.InstallationIsValid()) {
					this._litEvaldDaysInUse.Text = (this._litEvaldDaysInUse.Text + ("<br>" + HttpUtility.HtmlEncode(licenseUtility.GetApplicationDownloadUrl())));
				}
				else {
					this._litEvaldDaysInUse.Text = (this._litEvaldDaysInUse.Text + ("<br>" + HttpUtility.HtmlEncode(licenseUtility.GetApplicationRegistrationUrl())));
				}
			}
			catch (Exception exc) {
				// Any failure, including one from the licensing client or the data layer, is
				// logged, and its encoded message replaces the literal.
				DotNetNuke.Services.Exceptions.Exceptions.LogException(exc);
				this._litEvaldDaysInUse.Text = HttpUtility.HtmlEncode(exc.Message);
			}
		}
		
		/// <summary>
		/// This makes the buy panel visible and hides both result rows. setLabelInfo may hide the
		/// panel again, and the click handler may show a row again later in the same request.
		/// </summary>
		private void page_Load(object sender, EventArgs e) {
                _pnlBuyLicense.Visible = true;
                setLabelInfo();
                this._trRegisterLinkPanel.Visible = false;
                this._trProperLicense.Visible = false;
                this._hlBuyLicense.NavigateUrl = "http://www.vendor.example/buy-now";
		}
		
		/// <summary>
		/// Registration is looked up by the configured alias, while the evaluation checks use
		/// Request.Url.Host. A registered alias hides the buy panel and skips the trial checks
		/// entirely.
		/// </summary>
		private void setLabelInfo() {
			string domain = UtilsConfig.ReturnProperAlias(this.Request);
			if ((!LicenseTools.IsDomainRegistered(domain))) {
				if (LicenseTools.IsEvaluationExpired(this.Request.Url.Host)) {
					this._litEvaldDaysInUse.Text = string.Format("Evaluation has expired for domain: {0}", HttpUtility.HtmlEncode(domain));
				}
				else {
					// The day count comes from ReturnEvaluationDaysLeft, so it can be up to 15
					// minutes old.
					this._litEvaldDaysInUse.Text = string.Format("Your evaluation will expire in {0} days", LicenseTools.ReturnEvaluationDaysLeft(this.Request.Url.Host));
				}
			}
            else
		    {
		        _pnlBuyLicense.Visible = false;
		        this._litEvaldDaysInUse.Text = "Your domain: " + HttpUtility.HtmlEncode(domain) + " is registred!";
		    }
		}
	}
}
