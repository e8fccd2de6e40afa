/*
 * A DotNetNuke module control that shows the evaluation or registration status for the current
 * site alias and checks a license key the user enters. The alias comes from
 * Utils.ReturnProperAlias. On each load, panels are reset and setLabelInfo writes the status text.
 * Clicking check asks LicensingUtility for the installation status of the key and alias. When the
 * status is Registered, the key is saved and the domain is recorded both in the monitor's list and
 * in the database. Then two license cache entries are removed and success links are shown. Other
 * statuses show messages or registration links.
 */
using System;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Bravara.Modules.LicenceMaster.Client;
using InstallationService = Bravara.Modules.LicenceMaster.Client.InstallationService;
using DotNetNuke.Services.Log.EventLog;
using ZalneLix.SEO.QueryManager.Data;
using ZalneLix.QueryManager.Tools;

namespace ZalneLix.QueryManager.UI
{
	public class UILicence : PortalModuleBase
	{
		#region Controls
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
		#endregion

		#region Event Handlers
		/// <summary>
		/// Handlers are wired before base.OnInit so the Load subscription is in place before the
		/// Load event fires.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(page_Load);
			_btnCheck.Click += new EventHandler(_btnCheck_Click);
		}

		/// <summary>
		/// Only NotRegistered, LocationInvalid and Registered are handled by their own branches. Every
		/// other status falls to the switch, then gets a download or registration link appended.
		/// </summary>
		private void _btnCheck_Click(object sender,
			  EventArgs e)
		{

			// Any failure during the check is logged and its message is shown in the status
			// literal instead of reaching the page.
			try
			{
				// Check for empty licence
				if (string.IsNullOrEmpty(_txtLicenseKey.Text))
				{
					// An empty key stops here, before any licensing call is made.
					_litEvaldDaysInUse.Text = "Please Enter License Key";
					return;
				}

				// Get current Domain
				string appAlias = Tools.Utils.ReturnProperAlias(Request);

				// Check Licence status
				LicensingUtility lu =
					  new LicensingUtility(Assembly.GetExecutingAssembly(), _txtLicenseKey.Text,
											 appAlias);

				InstallationService.InstallationStatus
					  instStatus = lu.GetInstallationStatus();

				// Check is valid licence 
				if (instStatus == InstallationService.InstallationStatus.NotRegistered)
				{
					// This branch does not return, so control also reaches the link appended after
					// the if/else chain.
					_litEvaldDaysInUse.Text =
						  string.Format("Please register your license at: <a href=\"{0}\">Register</a>",
										lu.GetApplicationRegistrationUrl());
				}
				else if (instStatus == InstallationService.InstallationStatus.LocationInvalid)
				{
					// Returns early, so the URL link at the end is not appended for this status.
					_trRegisterLinkPanel.Visible = true;
					_lblRegisterInfo.Text = Localization.GetString("_lblRegisterInfo.Text", LocalResourceFile);
					_hlRegisterLink.Text = Localization.GetString("_hlRegisterLink.Text", LocalResourceFile);
					_hlRegisterLink.NavigateUrl = lu.GetApplicationRegistrationUrl();
					return;
				}
				else if (instStatus == InstallationService.
						InstallationStatus.Registered)
				{

					// Init the monitor
					Utils.Licensing.RegisteredLicenseMonitorEx monitor =
						  new Utils.Licensing.RegisteredLicenseMonitorEx();
					// Set the license key and store it in the file
					monitor.LicenseKey = _txtLicenseKey.Text;
					// The key is stored before the domain bookkeeping, so a failure in the
					// bookkeeping still leaves the key saved.
					monitor.SaveLicenseKey();

					// save domain & status
					monitor.
						Domains.AddEditDomain(appAlias, DateTime.Now,
											  InstallationService.InstallationStatus.Registered.ToString());



					ZalneLix_QueryManager_LicenseDomainsController sqlMonitor =
						   new
								 ZalneLix_QueryManager_LicenseDomainsController();

					// Load current list of Domains
					ArrayList clist = sqlMonitor.GetAll();

					// Finds the first stored row whose decrypted domain, lowercased, equals
					// appAlias. The comparison is exact, so appAlias must already be in lowercase
					// form to match.
					bool r = false;
					int DomainLicId = -1;
					foreach (ZalneLix_QueryManager_LicenseDomainsInfo d in clist)
					{
						r = (d.DecryptedDomain.ToLower() == appAlias);
						if (r)
						{
							DomainLicId = d.DomainLicId;
							break;
						}
					}

					// Removing the matched row before adding a new one keeps the database at one
					// row for this domain after each successful check.
					if (r)
						sqlMonitor.Delete(DomainLicId);


					ZalneLix_QueryManager_LicenseDomainsInfo info = new ZalneLix_QueryManager_LicenseDomainsInfo();
					info.EncryptInput = true;
					info.Domain = appAlias;
					info.DomainStatus = InstallationService.InstallationStatus.Registered.ToString();
					// LastCheck is written with en-US formatting, so the stored text does not
					// depend on the server's current culture.
					info.LastCheck = DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US"));
					sqlMonitor.Add(info);

					_trProperLicense.Visible = true;
					_lblProperLicense.Text = Localization.GetString("_lblProperLicense.Text", LocalResourceFile);
					_hlProperLicense.Text = Localization.GetString("_hlProperLicense.Text", LocalResourceFile);
					_hlProperLicense.NavigateUrl = lu.GetApplicationDownloadUrl();
					// Re-evaluates the status text now that the domain is registered; this also
					// hides the buy panel.
					setLabelInfo();

					// Removing these entries means the next lookup under either key finds nothing
					// cached and has to read the data again.
					if (HttpContext.Current.Cache["ZalneLix_QueryManager_License_IsExpired_Cache"] != null)
						HttpContext.Current.Cache.Remove("ZalneLix_QueryManager_License_IsExpired_Cache");

					if (HttpContext.Current.Cache["ZalneLix_QueryManager_License_Domains_Cache"] != null)
						HttpContext.Current.Cache.Remove("ZalneLix_QueryManager_License_Domains_Cache");
					return;
				}
				else
				{
					string sStatus = "";
					// The default case leaves sStatus empty, which shows "License status: " with
					// no text after it.
					switch (instStatus)
					{
						case InstallationService.InstallationStatus.LicenceExpired:
							sStatus = "License expired";
							break;
						case InstallationService.InstallationStatus.LicenceInvalid:
							sStatus = "License invalid";
							break;
						case InstallationService.InstallationStatus.LocationInvalid:
							sStatus = "Location invalid";
							break;
						case InstallationService.InstallationStatus.Pending:
							sStatus = "Pending";
							break;
						case InstallationService.InstallationStatus.NotRegistered:
							sStatus = "Not Registered";
							break;
						default:
							break;
					}
					_litEvaldDaysInUse.Text = "License status: " + sStatus;
				}

				// Reached for NotRegistered and for the statuses in the switch. A valid
				// installation gets the download URL and any other gets the registration URL, each
				// after a line break.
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
				Exceptions.LogException(ex);
				_litEvaldDaysInUse.Text = ex.Message;
			}

		}
		/// <summary>
		/// Registration is checked for the resolved alias, while the evaluation checks are keyed by
		/// Request.Url.Host. The two can differ when the alias includes a path or comes from the
		/// tab mapping.
		/// </summary>
		private void setLabelInfo()
		{
			string appAlias = Tools.Utils.ReturnProperAlias(Request);

			if (!Utils.Licensing.LicenseTools.IsDomainRegistered(appAlias))
			{
				if (Utils.Licensing.
					LicenseTools.IsEvaluationExpired(Request.Url.Host))
					_litEvaldDaysInUse.Text = string.Format("Evaluation has expired for domain: {0}", appAlias);
				else
				{
					_litEvaldDaysInUse.Text =
						string.Format("Your evaluation will expire in {0} days",
						Utils.Licensing.LicenseTools.ReturnEvaluationDaysLeft(Request.Url.Host));
				}
			}
			else
			{
				// Hiding the buy panel here overrides the visible setting made in page_Load.
				_pnlBuyLicense.Visible = false;
				_litEvaldDaysInUse.Text = "Your domain: " + appAlias + " is registred!";
			}
		}
		/// <summary>
		/// Runs on every request, including postbacks. Button events fire after Load, so visibility
		/// set by the click handler wins over these defaults.
		/// </summary>
		private void page_Load(object sender,
			  EventArgs e)
		{

			// Must run before setLabelInfo, which may hide this panel for a registered domain.
			_pnlBuyLicense.Visible = true;
			setLabelInfo();
			_trRegisterLinkPanel.Visible = false;
			_trProperLicense.Visible = false;
			_hlBuyLicense.NavigateUrl = "http://www.modulevendor.example/buy-now";
		}
		#endregion


	}
}
