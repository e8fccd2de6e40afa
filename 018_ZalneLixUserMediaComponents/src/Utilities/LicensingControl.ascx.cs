/*
 * Gates a module behind a license key or a running trial. The host control calls CheckLicensing
 * during its Page_Load. checkLicense validates the saved key against the current portal alias
 * through LicenseUtility, and otherwise falls back to TrialChecker, which shows a trial banner
 * while time remains. When neither passes, every sibling control in the parent is hidden and the
 * registration table shown. The registration buttons save the entered key to GlobalConfig, then
 * redirect to the registration URL that LicenseUtility returns.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common.Lists;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using ZalneLix.Fusion.LS.Client;
using System.Reflection;
using DotNetNuke.Entities.Portals;

namespace ZalneLix.UserMediaComponents.Utilities
{
    public class LicensingControl : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        protected TextBox _txbLicenseKey;
        protected LinkButton _lnkRegister;
        protected HtmlTable _tblReg;
        protected LinkButton _lnkReg;
        protected HtmlTable _tblTrial;
        protected Label _lblTrial;
        protected LinkButton _lnkRegTrial;
        protected HyperLink _lnkBuy;

        #region Event handlers

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The handlers are wired after base.OnInit, still before Load, so page_Load is
            // attached in time for this request.
            initializeComponent();
          
        }

        private void initializeComponent()
        {
            Load += page_Load;
            _lnkRegister.Click += _lnkRegister_Click;
            _lnkReg.Click += _lnkReg_Click;
            _lnkRegTrial.Click += _lnkRegTrial_Click;
        }

        void page_Load(object sender, EventArgs e)
        {
            try
            {
                // On the first request, prefills the key box from the saved config. Any load error
                // goes to the platform's module exception handling.
                if (!IsPostBack)
                {
                    //just in case
                    GlobalConfig _config = GlobalConfig.Load();
                    if (!string.IsNullOrEmpty(_config.Key))
                    {
                        _txbLicenseKey.Text = _config.Key;
                    }
                }

            }
            catch (Exception exc) //Module failed to load
            {
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        #endregion

        #region Actions Controls Event Handlers
        
        public void CheckLicensing()
        {
            if (checkLicense()) return;

            // Hides every control in the parent except this one, matched by ID, so the host's UI
            // disappears while the licensing tables stay visible.
            foreach (System.Web.UI.Control ctl in Parent.Controls)
            {
                if (ctl.ID != ID)
                {
                    //for now , hide all controls
                    ctl.Visible = false;
                }

            }

            _tblReg.Visible = true;
        }

        private bool checkLicense()
        {

            GlobalConfig _config = GlobalConfig.Load();
            // The key is checked against the current portal alias, so the same key can pass on one
            // alias and fail on another.
            string licenseDomain = PortalAlias.HTTPAlias;

            bool Installed = false;
            //first we need to check license config
            if (!string.IsNullOrEmpty(_config.Key))
            {
                LicenseUtility checkLicense = new LicenseUtility(Assembly.GetExecutingAssembly(), _config.Key, licenseDomain);
                Installed = checkLicense.InstallationIsValid();
            }

            // A trial returns true even when a key exists but fails validation. The session key
            // written here is the same string as SESSKEY_IS_TRIAL.
            if (!Installed)
            {
                //we need to proceed with trial checking
                TrialChecker _Checker = new TrialChecker(Assembly.GetExecutingAssembly(), licenseDomain);
                _Checker.Check();
          
                if (!_Checker.IsExpired)
                {
                    // The remaining time is shown with one decimal, for example 2.5 day(s).
                    _lblTrial.Text = "This is TRIAL version which will expire in " + _Checker.ExpireTime.TotalDays.ToString("0.0") + " day(s).";
                    _tblTrial.Visible = true;
                    Session["DNNM_UMC_IsTrial"] = true;
                    return true;
                }

                // Once the trial has expired, the registration table is shown and the method
                // returns false.
                _tblReg.Visible = true;
            }

            if (Installed)
            {
                //trial needs to be removed only if license domains web domain is empty
                if (string.IsNullOrEmpty(_config.Domain) && !string.IsNullOrEmpty(_config.Key))
                {
                    Session.Remove(Constants.SESSKEY_IS_TRIAL);
                    _config.Domain = PortalAlias.HTTPAlias;
                    _config.Save();
                }
            }
            return Installed;
        }

        private static bool validateDomain(string domain)
        {
            PortalAliasController objPortalAliasController = new PortalAliasController();
            PortalAliasCollection coll = objPortalAliasController.GetPortalAliases();
            foreach (System.Collections.DictionaryEntry alias in coll)
            {
                // The match is a case-insensitive substring test against each alias key, so a
                // shorter domain matches any alias that contains it.
                if (alias.Key.ToString().ToLower().Contains(domain.ToLower()))
                {

                    return true;
                }
            }
            return false;
        }
        
        protected void _lnkRegister_Click(object sender, EventArgs e)
        {
            GlobalConfig objConfig = GlobalConfig.Load();
            objConfig.Key = _txbLicenseKey.Text;
            // Domain is taken from the request host, while the license utility below is given the
            // portal alias.
            objConfig.Domain = Request.Url.Host;
            objConfig.Save();

            LicenseUtility checkLicense = new LicenseUtility(Assembly.GetExecutingAssembly(), _txbLicenseKey.Text, PortalAlias.HTTPAlias);
            // Response.Redirect ends this response, so nothing after it runs.
            Response.Redirect(checkLicense.GetApplicationRegistrationUrl());
            
        }

        protected void _lnkReg_Click(object sender, EventArgs e)
        {
            GlobalConfig objConfig = GlobalConfig.Load();
            objConfig.Key = _txbLicenseKey.Text;
            // Does the same as _lnkRegister_Click: it saves the key and request host, then
            // redirects to the registration URL.
            objConfig.Domain = Request.Url.Host;
            objConfig.Save();

            LicenseUtility checkLicense = new LicenseUtility(Assembly.GetExecutingAssembly(), _txbLicenseKey.Text, PortalAlias.HTTPAlias);
            Response.Redirect(checkLicense.GetApplicationRegistrationUrl());
       
        }

        protected void _lnkRegTrial_Click(object sender, EventArgs e)
        {
            // Switches from the trial banner to the registration table so a key can be entered
            // during the trial.
            _tblReg.Visible = true;
            _tblTrial.Visible = false;
        }
        #endregion
    }
}
