/*
 * Hosts the query, action, schedule, global option and licence controls on one module page. During
 * Load it gives each of them this module's configuration, so they all work on the same module
 * instance. It then derives the site alias from the request URL and checks it against the
 * registered domains. An unregistered alias whose evaluation period has expired gets a warning
 * banner in place of the editors. Exceptions raised during this load go to the platform's module
 * load exception handler instead of propagating.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using DotNetNuke.Framework;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Common.Utilities;
using DotNetNuke.UI.Skins;
using DotNetNuke.UI.Skins.Controls;
using DotNetNuke.Services.Search;
using DotNetNuke.Services.Exceptions;

using ZalneLix.AdvancedScheduler;
using System.Data.SqlClient;
using ZalneLix.QueryManager.QMActions.Components;

namespace ZalneLix.QueryManager
{
    /// <summary>
    /// Each protected control field is matched by name to a control declared in the markup, so
    /// renaming a field means renaming the control too.
    /// </summary>
    public class QueryManagerView : PortalModuleBase, IPortable, ISearchable
    {

        #region Controls declarations

        protected QMQueryView _ctlQueries;
        protected ZalneLix.QueryManager.QMActions.QueryManagerView _ctlActions;
        protected ZalneLix.AdvancedScheduler.ASView _ctlSchedules;
        protected ZalneLix.QueryManager.UI.UserControls.GlobalOptions _ctlGlobalOptions;
        protected ZalneLix.QueryManager.UI.UILicence _ctlSEOLicense;
        protected Literal _litStyle;

        #endregion

        #region Event Handlers
        private void Page_Load(System.Object sender, System.EventArgs e)
        {
            try
            {
                // PortalModuleBase reads the module id, portal and settings from
                // ModuleConfiguration, so copying it keeps every child working on this module.
                _ctlQueries.ModuleConfiguration = this.ModuleConfiguration;
                _ctlActions.ModuleConfiguration = this.ModuleConfiguration;
                _ctlSchedules.ModuleConfiguration = this.ModuleConfiguration;
                _ctlGlobalOptions.ModuleConfiguration = this.ModuleConfiguration;
                _ctlSEOLicense.ModuleConfiguration = this.ModuleConfiguration;
                string currentUrl = Request.Url.AbsoluteUri;
                // The registered-domain check uses this alias, built from the absolute URL and its
                // scheme, while the evaluation check below is given only the host name.
                string currentAlias = Tools.Utils.ReturnAliasFromUrl(currentUrl, Request.Url.Scheme, true);
                if (ZalneLix.QueryManager.Utils.Licensing.LicenseTools.IsDomainRegistered(currentAlias) == false)
                {
                    // Only unregistered aliases reach the evaluation check; a registered alias
                    // skips it entirely.
                    if (ZalneLix.QueryManager.Utils.Licensing.LicenseTools.IsEvaluationExpired(Request.Url.Host))
                    {
                        string styleMessage = "<table border=\"1\" bordercolor=\"#FFCC00\" style=\"background-color:#FFFFCC\" width=\"100%\" cellpadding=\"3\" cellspacing=\"3\">" +
                            "\t<tr>" +
                            "\t\t<td align=\"center\"><h1>ZalneLix QueryManager license is expired. Please purchase license on <a href=\"{0}\" target=\"_blank\">www.zalnelix.example</a></h1></td>" +
                            "\t</tr></table>";
                        // The banner is placed into the literal as raw HTML markup and rendered as
                        // it is.
                        _litStyle.Text = styleMessage;
                        blockAllOptions();
                        // Returning here skips the first-request branch below, and the licence
                        // control stays visible because blockAllOptions does not hide it.
                        return;
                    }
                }
                if (!Page.IsPostBack)
                {
                }

            }
            catch (Exception exc)
            {
                //Module failed to load
                Exceptions.ProcessModuleLoadException(this, exc);
            }



        }
        #region "Optional Interfaces"

        #region Public methods

        /// <summary>
        /// Export returns null, import does nothing and search returns null, so these interfaces
        /// supply no content.
        /// </summary>
        public string ExportModule(int moduleID)
        {
            return null;

        }

        public void ImportModule(int moduleID, string content, string version, int userId)
        {

        }

        public SearchItemInfoCollection GetSearchItems(ModuleInfo modInfo)
        {
            return null;

        }
        #endregion
        #endregion

        #region Web Form Designer Generated Code
        // This call is required by the Web Form Designer.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {

            this.Load += new System.EventHandler(this.Page_Load);

        }

        #endregion

        #region Optional Interfaces

        /// <summary>
        /// The Load handler is attached during Init, after base initialisation, so it is in place
        /// before the Load event fires.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }
        #endregion

        #endregion

        /// <summary>
        /// Hides four of the five hosted controls; the licence control keeps its visibility.
        /// </summary>
        private void blockAllOptions()
        {
            _ctlQueries.Visible = false;
            _ctlActions.Visible = false;
            _ctlSchedules.Visible = false;
            _ctlGlobalOptions.Visible = false;
        }

    }
}
