/*
 * Shows the roles of the user named by the userid and portalid query parameters, together with
 * that user's name. Viewing is allowed for host users, the portal's administrator, the user
 * themself, or a viewer whose session holds their own user ID and this portal as the
 * available-portals value. Every failed check returns early and leaves the grid unbound.
 * FormatDate turns a date string into a short date and shows empty or null dates as blank.
 */
#region

using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;

using ZalneLix.UMS.Tools;

using Microsoft.ApplicationBlocks.Data;


#endregion

namespace ZalneLix.UMS.UI
{
    public class UserRoles : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.GridView _grdRoles;
        protected System.Web.UI.WebControls.Label _lblUserName;

        #region Web Form Designer generated code

        override protected void OnInit( EventArgs e )
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit( e );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += Page_Load;
        }

        #endregion

        #region Event Handlers

        private void Page_Load( object sender, System.EventArgs e )
        {
            // Everything is bound on the first request only; postbacks leave the page as is.
            if( Page.IsPostBack )
            {
                return;
            }

            int userid;
            int portalid;

            userid = -1;
            portalid = -1;

            //Get the userid and portalid from the querystring
            if( ( Request.QueryString[ "userid" ] == null ) || ( Request.QueryString[ "portalid" ] == null ) )
            {
                return;
            }
            else
            {
                // A non-numeric value makes int.Parse throw instead of returning.
                userid = int.Parse( Request.QueryString[ "userid" ] );
                portalid = int.Parse( Request.QueryString[ "portalid" ] );
            }

            //Only the user, a portal administrator, a host user or a user of the module's users grid
            //(whose session lists the portal) may view the roles
            UserInfo currentUser = UserController.GetCurrentUserInfo();
            // An anonymous viewer has user ID -1 and gets an empty page.
            if( currentUser == null || currentUser.UserID == -1 )
            {
                return;
            }

            PortalInfo portalInfo = new PortalController().GetPortal( portalid );
            bool isSelf = currentUser.UserID == userid && currentUser.PortalID == portalid;
            // Administrator rights count only when the viewer's home portal is the requested
            // portal.
            bool isPortalAdmin = portalInfo != null && currentUser.PortalID == portalid && currentUser.IsInRole( portalInfo.AdministratorRoleName );
            // Both checks compare strings, so the session's portals value must equal this portal
            // ID exactly. For example, a value of "0" allows portal 0 only.
            bool isGridUser = Convert.ToString( Session[ Consts.SESSKEY_CURRENT_USER_ID ] ) == currentUser.UserID.ToString()
                && Convert.ToString( Session[ Consts._sess_Available_Portals ] ) == portalid.ToString();
            if( !( currentUser.IsSuperUser || isPortalAdmin || isSelf || isGridUser ) )
            {
                return;
            }

            var ctrl = new RoleController();
            var userCtrl = new UserController();

            // If no user is found, the name label stays unchanged, but the role list is still
            // bound.
            UserInfo userInfo = userCtrl.GetUser( portalid, userid );

            if( userInfo != null )
            {
                _lblUserName.Text = userInfo.Username;
            }

            ArrayList roles = ctrl.GetUserRoles( portalid, userid );
            _grdRoles.DataSource = roles;
            _grdRoles.DataBind();
        }
        #endregion

        #region Methods
        public string FormatDate( string date )
        {
            if( string.IsNullOrEmpty( date ) )
            {
                return string.Empty;
            }

            // Parsing follows the current culture and throws on text it can't read.
            DateTime newDate = DateTime.Parse( date );

            // Null.NullDate marks an unset date, which is shown as blank instead of as a real
            // date.
            if( newDate == Null.NullDate )
            {
                return string.Empty;
            }

            return newDate.ToShortDateString();
        }
        #endregion
    }
}
