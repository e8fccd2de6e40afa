/*
 * Builds the permission editor for the security user control. On each load it registers two script
 * services with the AJAX script manager, when AJAX is installed, and sets the same app key on all
 * three trees. On the first request only, it drops every portal's cached permission object from
 * session, stored under "DNNMUMS_Permissions" plus the portal ID. Because UMS_SecurityService
 * reloads missing entries from storage, this discards unsaved edits from an earlier visit. The
 * control then fills the actions tree from the Consts.Actions enum names and a fixed set of
 * import/export entries.
 */
#region

using System;
using System.Collections;
using System.Data;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.Entities.Users;
using ZalneLix.UMS.Tools;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using System.Web.UI;

#endregion

namespace ZalneLix.UMS.UI.UserControls
{
    public class UMS_Security : PortalModuleBase
    {
        private const string TreeAppKey = "YOUR_TREE_APP_KEY";

        protected TreeView _treActions;
        protected TreeView _treSecurityRoles;
        protected TreeView _treDenyRoles;

        #region Event Handlers

        private void Page_Load( object sender, EventArgs e )
        {
            // Client script can reach the roles and security services only when this branch runs;
            // without AJAX no service references are registered.
            if( DotNetNuke.Framework.AJAX.IsInstalled() )
            {
                DotNetNuke.Framework.AJAX.RegisterScriptManager();
                ScriptManager scriptManager = ScriptManager.GetCurrent( Page );

                // Both service paths are relative to ControlPath, so the .asmx files must sit in
                // the same folder as this control.
                var serviceRef1 = new ServiceReference { Path = ControlPath + "UMS_RolesService.asmx" };
                var serviceRef2 = new ServiceReference { Path = ControlPath + "UMS_SecurityService.asmx" };
                
                scriptManager.Services.Add( serviceRef1 );
                scriptManager.Services.Add( serviceRef2 );

            }

            // The key is set on every request, postbacks included, before any tree is rendered.
            _treActions.AppKey = TreeAppKey;
            _treSecurityRoles.AppKey = TreeAppKey;
            _treDenyRoles.AppKey = TreeAppKey;
            
            // On postbacks the tree is not rebuilt and the session cache is kept, so edits made
            // through the services survive until SavePerm.
            if( !Page.IsPostBack )
            {
                var portalCtrl = new PortalController();
                ArrayList portals = portalCtrl.GetPortals();

                foreach( PortalInfo portalInfo in portals )
                {
                    {
                       // Removing the entry makes the next GetPermission or GetDeny call load a
                       // fresh Permission for this portal. Any SetPermission or SetDeny changes
                       // that were never saved are lost.
                       Session.Remove( "DNNMUMS_Permissions" + portalInfo.PortalID ); 
                    }
                    
                }
                bindActionsTree();
            }
        }

        #endregion

        #region Methods

        private void bindActionsTree()
        {
            // Clearing first keeps a second call from adding a duplicate root.
            _treActions.Nodes.Clear();

            var rootNode = new TreeViewNode
            {
                ID = "nodeRoot",
                Text = Localization.GetString( "nodeRoot", LocalResourceFile ),
                Expanded = true,
                ImageUrl = "~/images/icon_sitesettings_16px.gif",
            };

            // The folder nodes exist before the loop so that each action can be filed under one of
            // them.
            TreeViewNode usersNode = addNode( "nodeUsers", "folder.gif" );
            TreeViewNode rolesNode = addNode( "nodeRoles", "folder.gif" );
            TreeViewNode bulkNode = addNode( "nodeBulkActions", "folder.gif" );

            // The enum name becomes both node ID and resource key, and its prefix picks the
            // folder. The checks run in order, so a name starting with "Users" never reaches the
            // later checks. A name with none of the three prefixes gets no node.
            foreach( string actionName in Enum.GetNames( typeof( Consts.Actions ) ) )
            {
                if( actionName.StartsWith( "Users" ) )
                {
                    usersNode.Nodes.Add( addNode( actionName, "tasks.gif" ) );
                }
                else if( actionName.StartsWith( "Roles" ) )
                {
                    rolesNode.Nodes.Add( addNode( actionName, "tasks.gif" ) );
                }
                else if( actionName.StartsWith( "BulkActions" ) )
                {
                    bulkNode.Nodes.Add( addNode( actionName, "tasks.gif" ) );
                }
            }

            // These import/export entries use fixed IDs and do not come from the enum.
            TreeViewNode importExportNode = addNode( "nodeImportExport", "folder.gif" );
            importExportNode.Nodes.Add( addNode( "FileExport", "tasks.gif" ) );
            importExportNode.Nodes.Add( addNode( "FileImport", "tasks.gif" ) );
            importExportNode.Nodes.Add( addNode( "FileDelete", "tasks.gif" ) );
            importExportNode.Nodes.Add( addNode( "ExecuteImport", "tasks.gif" ) );
            importExportNode.Nodes.Add( addNode( "TasksView", "tasks.gif" ) );
            importExportNode.Nodes.Add( addNode( "WebServiceImport", "tasks.gif" ) );
            
            // The order of these adds sets the display order, so bulk actions show last even
            // though their folder was built earlier.
            rootNode.Nodes.Add( usersNode );
            rootNode.Nodes.Add( rolesNode );
            rootNode.Nodes.Add( importExportNode );
            rootNode.Nodes.Add( addNode( "EmailTemplates", "tasks.gif" ) );
            rootNode.Nodes.Add( addNode( "AuditView", "tasks.gif" ) );            
            rootNode.Nodes.Add( bulkNode );

            _treActions.Nodes.Add( rootNode );
        }

        /// <summary>
        /// The node ID doubles as the localization key. The icon is used as given, unlike the
        /// root's app-relative image path.
        /// </summary>
        private TreeViewNode addNode( string nodeID, string icon )
        {
            return new TreeViewNode
            {
                ID = nodeID,
                Text = Localization.GetString( nodeID, LocalResourceFile ),
                Expanded = true,
                ImageUrl = icon
            };
        }
        #endregion

        #region Web Form Designer generated code

        /// <summary>
        ///   Raises <see cref = "E:System.Web.UI.Control.Init"></see> event.
        /// </summary>
        /// <param name = "e">
        ///   An <see cref = "T:System.EventHandler"></see> object that contains the event data.
        /// </param>
        protected override void OnInit( EventArgs e )
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // InitializeComponent runs before base.OnInit so that Page_Load is attached before
            // Load can fire.
            base.OnInit( e );
        }

        /// <summary>
        ///   Required method for Designer support - do not modify
        ///   the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            Load += Page_Load;
        }

        #endregion
        
    }
}
