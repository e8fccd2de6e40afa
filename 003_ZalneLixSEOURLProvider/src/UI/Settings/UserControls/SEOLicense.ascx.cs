/*
 * Shows the license or evaluation state for the host name of the current portal, and registers a
 * license key either online or with offline and verification keys. The host name comes from the
 * portal alias of the tabid in the query string, or from the request URL when there is none. A
 * successful registration saves the key through RegisteredLicenseMonitorEx, replaces the domain's
 * row in the license-domains table, shows a download link and drops two cache entries. Page_Load
 * runs on every request and resets the status text and visible rows before the Check click handler
 * runs, so anything the handler reveals lasts for that response only.
 */
using System;
using System.Web;

namespace ZalneLix.SEO.URLProvider.UI.Settings.UserControls
{
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;

  using ZalneLix.Fusion.LS.Client;
  using LicService = ZalneLix.Fusion.LS.Client.LicService;

  using ZalneLix.SEO.URLProvider.Config;
  using ZalneLix.SEO.URLProvider.Utils.Licensing;
  using ZalneLix.SEO.URLProvider.Data;
  
  /// <summary>
  ///		Summary description for SEOLicense.
  /// </summary>
  public partial class SEOLicense : DotNetNuke.Entities.Modules.PortalModuleBase
  {
    #region Controls
    /// <summary>
    /// Holds the status shown to the user. Some branches put raw HTML (a link or a line break) into
    /// it.
    /// </summary>
    protected System.Web.UI.WebControls.Literal _litEvaldDaysInUse;
    protected System.Web.UI.WebControls.TextBox	_txtLicenseKey;
    protected System.Web.UI.WebControls.TextBox	_txtLicenseOfflineKey;
    protected System.Web.UI.WebControls.TextBox	_txtEnterVerifyKey;
    /// <summary>
    /// When checked, Check takes the offline path, which needs both the offline key and the verify
    /// key.
    /// </summary>
    protected System.Web.UI.WebControls.CheckBox _chkOffline;
    protected System.Web.UI.WebControls.Button _btnCheck;
    protected System.Web.UI.WebControls.Label _lblRegisterInfo;
    protected System.Web.UI.WebControls.Label _lblProperLicense;
    protected System.Web.UI.HtmlControls.HtmlTableRow _trRegisterLinkPanel;
    protected System.Web.UI.HtmlControls.HtmlTableRow _trProperLicense;
    protected System.Web.UI.WebControls.HyperLink _hlRegisterLink;
    protected System.Web.UI.WebControls.HyperLink _hlProperLicense;
    protected System.Web.UI.WebControls.HyperLink _hlBuyLicense;
    protected System.Web.UI.WebControls.Panel _pnlBuyLicense;
    #endregion

    #region Event Handlers

    /// <summary>
    /// OnInit event handler.
    /// </summary>
    /// <param name="e">Event arguments.</param>
    override protected void OnInit(EventArgs e)
    {
      // 
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      base.OnInit(e);
    }
		
    /// <summary>
    /// Sets up event handlers for the user control.
    /// </summary>
    private void InitializeComponent()
    {
      Load += new System.EventHandler(this.page_Load);
      _btnCheck.Click += new System.EventHandler(this._btnCheck_Click);
    }

    /// <summary>
    /// Resolves the host name and creates a LicenseUtility for this assembly and the typed key. It
    /// then follows either the offline or the online path. Any exception is logged and its message
    /// shown in the status literal.
    /// </summary>
    private void _btnCheck_Click(object sender, System.EventArgs e)
		{
			try
			{
				var url = Request.Url.AbsoluteUri;

				int tabId;
				// A missing or non-numeric tabid becomes DotNetNuke's Null.NullInteger (-1), which
				// the test below treats as no tab.
				if (!int.TryParse(Request.QueryString["tabid"], out tabId))
				{
					tabId = DotNetNuke.Common.Utilities.Null.NullInteger;
				}

				var hostName = UtilsConfig.ReturnAliasFromUrl(url, Request.Url.Scheme, true);
				if (tabId != -1)
				{
					// A tab's portal alias takes precedence over the alias taken from the URL and
					// is lower-cased, matching the lower-cased stored domains it is compared with
					// later.
					hostName = UtilsConfig.ReturnPortalAliasByTabId(tabId).ToLower();
				}			

				var licUtil = new LicenseUtility(System.Reflection.Assembly.GetExecutingAssembly(), _txtLicenseKey.Text, hostName);

				var installationStatus = LicService.InstallationStatus.NotRegistered;
				#region Offline Registration
				if (_chkOffline.Checked)
				{
					// The empty-field checks run in order, so with both fields empty only the
					// offline-key warning is shown.
					if (_txtLicenseOfflineKey.Text == "")
					{
						DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, DotNetNuke.Services.Localization.Localization.GetString("EnterLicenseOfflineKey.Text", this.LocalResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning);
						return;
					}

					if (_txtEnterVerifyKey.Text == "")
					{
						DotNetNuke.UI.Skins.Skin.AddModuleMessage(this, DotNetNuke.Services.Localization.Localization.GetString("EnterVerifyKey.Text", this.LocalResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.YellowWarning);
						return;
					}

					
					
					//Install and create regkey
					if (licUtil.OfflineRegistration(_txtLicenseOfflineKey.Text, _txtEnterVerifyKey.Text, _txtLicenseKey.Text, hostName))
					{
						// On offline success, the same steps run as for an online Registered
						// status: save the key, record the domain, replace its stored row, update
						// the UI and clear the caches.
						var objRegisteredLicenseMonitorEx = new RegisteredLicenseMonitorEx();
	
						objRegisteredLicenseMonitorEx.LicenseKey = _txtLicenseKey.Text;
						objRegisteredLicenseMonitorEx.SaveLicenseKey();

						// Records the host as Registered with the current local time.
						objRegisteredLicenseMonitorEx.Domains.AddEditDomain(
								hostName,
								DateTime.Now,
								LicService.InstallationStatus.Registered.ToString());

						#region Add License data

						var controller = new ZalneLix_SEOUP_LicenseDomainsController();
						// Finds the first stored row whose decrypted domain, lower-cased, equals
						// the host name, and deletes it before adding a fresh row. This way the
						// host's status and last-check time are replaced rather than added a
						// second time.
						var objLicDomains = controller.GetAll();

						bool flag = false;
						int domainLicId = -1;
						foreach (ZalneLix_SEOUP_LicenseDomainsInfo domainLicDetails in objLicDomains)
						{
							flag = domainLicDetails.DecryptedDomain.ToLower() == hostName;
							if (flag)
							{
								domainLicId = domainLicDetails.DomainLicId;
								break;
							}
						}
						if (flag) controller.Delete(domainLicId);

						var domainLicInfo = new ZalneLix_SEOUP_LicenseDomainsInfo
						{
							EncryptInput = true,
							Domain = hostName,
							DomainStatus = LicService.InstallationStatus.Registered.ToString(),
							LastCheck = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US"))
						};

						controller.Add(domainLicInfo);
						#endregion


						_trProperLicense.Visible = true;
						_lblProperLicense.Text = DotNetNuke.Services.Localization.Localization.GetString("_lblProperLicense.Text", this.LocalResourceFile);
						_hlProperLicense.Text = DotNetNuke.Services.Localization.Localization.GetString("_hlProperLicense.Text", this.LocalResourceFile);
						_hlProperLicense.NavigateUrl = licUtil.GetApplicationDownloadUrl();
						// Refreshes the status text now that the domain has been recorded; it may
						// switch to the registered message and hide the buy panel.
						setLabelInfo();

						// Removes the cached expiry flag and domain list so they are not reused
						// after registration.
						if (HttpContext.Current.Cache["ZalneLix_SEOUP_License_IsExpired_Cache"] != null)
						{
							HttpContext.Current.Cache.Remove("ZalneLix_SEOUP_License_IsExpired_Cache");
						}

						if (HttpContext.Current.Cache["ZalneLix_SEOUP_License_Domains_Cache"] != null)
						{
							HttpContext.Current.Cache.Remove("ZalneLix_SEOUP_License_Domains_Cache");
						}
						

						return;
					}		
					//Verification failed
					_litEvaldDaysInUse.Text  = "Your verification code is invalid! Offline license registration process incomplete";
					return;
				}
				#endregion

				//Standard licensing
				installationStatus = licUtil.GetInstallationStatus();
				// Online path: the status comes from LicenseUtility. The NotRegistered case here
				// also falls through to the link appended below.
				if (installationStatus == LicService.InstallationStatus.NotRegistered)
				{		
					_litEvaldDaysInUse.Text = string.Format("Please register your license at: <a href=\"{0}\">Register</a>",licUtil.GetApplicationRegistrationUrl());
				}
				else if (installationStatus == LicService.InstallationStatus.NotRegistered)
				{
					_trRegisterLinkPanel.Visible = true;
					_lblRegisterInfo.Text = DotNetNuke.Services.Localization.Localization.GetString("_lblRegisterInfo.Text", this.LocalResourceFile) + " " + hostName;
					_hlRegisterLink.Text = DotNetNuke.Services.Localization.Localization.GetString("_hlRegisterLink.Text", this.LocalResourceFile);
					_hlRegisterLink.NavigateUrl = licUtil.GetApplicationRegistrationUrl();
					return;
				}
				else if (installationStatus == LicService.InstallationStatus.Registered)
				{
					// Registered: persists the key and the domain exactly as the offline success
					// branch does.
					var objRegisteredLicenseMonitorEx = new RegisteredLicenseMonitorEx();
	
					objRegisteredLicenseMonitorEx.LicenseKey = _txtLicenseKey.Text;
					objRegisteredLicenseMonitorEx.SaveLicenseKey();

					objRegisteredLicenseMonitorEx.Domains.AddEditDomain(
							hostName,
							DateTime.Now,
							LicService.InstallationStatus.Registered.ToString());

					#region Add License data

					var controller = new ZalneLix_SEOUP_LicenseDomainsController();
					var objLicDomains = controller.GetAll();

					bool flag = false;
					int domainLicId = -1;
					foreach (ZalneLix_SEOUP_LicenseDomainsInfo domainLicDetails in objLicDomains)
					{
						flag = domainLicDetails.DecryptedDomain.ToLower() == hostName;
						if (flag)
						{
							domainLicId = domainLicDetails.DomainLicId;
							break;
						}
					}
					if (flag) controller.Delete(domainLicId);

					var domainLicInfo = new ZalneLix_SEOUP_LicenseDomainsInfo
					{
						EncryptInput = true,
						Domain = hostName,
						DomainStatus = LicService.InstallationStatus.Registered.ToString(),
						LastCheck = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US"))
					};

					controller.Add(domainLicInfo);
					#endregion


					_trProperLicense.Visible = true;
					_lblProperLicense.Text = DotNetNuke.Services.Localization.Localization.GetString("_lblProperLicense.Text", this.LocalResourceFile);
					_hlProperLicense.Text = DotNetNuke.Services.Localization.Localization.GetString("_hlProperLicense.Text", this.LocalResourceFile);
					_hlProperLicense.NavigateUrl = licUtil.GetApplicationDownloadUrl();
					setLabelInfo();

					if (HttpContext.Current.Cache["ZalneLix_SEOUP_License_IsExpired_Cache"] != null)
					{
						HttpContext.Current.Cache.Remove("ZalneLix_SEOUP_License_IsExpired_Cache");
					}

					if (HttpContext.Current.Cache["ZalneLix_SEOUP_License_Domains_Cache"] != null)
					{
						HttpContext.Current.Cache.Remove("ZalneLix_SEOUP_License_Domains_Cache");
					}
					
					
					return;
				}
				else
				{					
					// Any other status is shown by its enum name, for example "License status: "
					// followed by that name, and then a link line is appended below.
					_litEvaldDaysInUse.Text = "License status: " + installationStatus;
				}

				// Appends the download URL when the installation is valid, otherwise the
				// registration URL.
				if (licUtil.InstallationIsValid())
				{
					_litEvaldDaysInUse.Text += "<br>" + licUtil.GetApplicationDownloadUrl();
				}
				else 
				{							
					_litEvaldDaysInUse.Text += "<br>" + licUtil.GetApplicationRegistrationUrl();				
				}				
			}
			catch (Exception ex)
			{
				DotNetNuke.Services.Exceptions.Exceptions.LogException(ex);
				_litEvaldDaysInUse.Text = ex.Message;
			}
		}

		/// <summary>
		/// Runs on postbacks too, before the click handler. It resets the buy panel, the status
		/// text and the two optional rows on every request.
		/// </summary>
		private void page_Load(object sender, System.EventArgs e)
		{
			_pnlBuyLicense.Visible = true;
			setLabelInfo();		

			_trRegisterLinkPanel.Visible = false;
			_trProperLicense.Visible = false;
			_hlBuyLicense.NavigateUrl = "http://www.vendor.example/buy-now";
			
		}

		/// <summary>
		/// Uses the same host-name resolution as Check. An unregistered domain gets an expired
		/// message or a days-left count; a registered domain hides the buy panel.
		/// </summary>
		private void setLabelInfo()
		{
			var url = Request.Url.AbsoluteUri;

			int tabId;
			if (!int.TryParse(Request.QueryString["tabid"], out tabId))
			{
				tabId = DotNetNuke.Common.Utilities.Null.NullInteger;
			}

			var hostName = UtilsConfig.ReturnAliasFromUrl(url, Request.Url.Scheme, true);
			if (tabId != -1)
			{
				hostName = UtilsConfig.ReturnPortalAliasByTabId(tabId).ToLower();
			}

			if (!LicenseTools.IsDomainRegistered(hostName))
			{
				if (LicenseTools.IsEvaluationExpired(Request.Url.Host))
				{
					_litEvaldDaysInUse.Text = string.Format("Evaluation has expired for domain: {0}", hostName);
				}
				else
				{
					// If ReturnEvaluationDaysLeft returns 12, this reads "Your evaluation will
					// expire in 12 days for domain: " followed by the host name.
					_litEvaldDaysInUse.Text = string.Format("Your evaluation will expire in {0} days for domain: {1}",
					                                        LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host),
					                                        hostName);
				}
			}
			else
			{
				_pnlBuyLicense.Visible = false;
				_litEvaldDaysInUse.Text = "Your domain: " + hostName + " is registered!";
			}
		}
    #endregion

  }
}
