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
                userid = int.Parse( Request.QueryString[ "userid" ] );
                portalid = int.Parse( Request.QueryString[ "portalid" ] );
            }

            var ctrl = new RoleController();
            var userCtrl = new UserController();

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

            DateTime newDate = DateTime.Parse( date );

            if( newDate == Null.NullDate )
            {
                return string.Empty;
            }

            return newDate.ToShortDateString();
        }
        #endregion
    }
}
