/*
 * Script-callable service that reads and edits per-portal Permission objects cached in session
 * under "DNNMUMS_Permissions" plus the portal ID. GetPermission and GetDeny load any missing entry
 * through LoadPermission. SetPermission and SetDeny change only entries that are already cached,
 * and only for a host user or that portal's administrator. SavePerm writes every cached entry
 * back. A read must therefore load the cache before edits take effect, and edits are kept only
 * once SavePerm runs.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Services;
using System.Web.UI.WebControls;
using ZalneLix.UMS.Tools;
using DotNetNuke.Entities.Portals;

using DotNetNuke.Services.Localization;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Users;

#endregion

namespace ZalneLix.UMS.UI.UserControls
{
    [WebService( Namespace = "http://tempuri.org/" )]
    [WebServiceBinding( ConformsTo = WsiProfiles.BasicProfile1_1 )]
    [System.Web.Script.Services.ScriptService]
    public class UMS_SecurityService : System.Web.Services.WebService
    {
        /// <summary>
        /// Used only by SetDeny to list the roles in a role group.
        /// </summary>
        private RoleController _rleCtrl = new RoleController();

        [WebMethod( EnableSession = true )]
        public string GetPermission( string action )
        {
            // Until something stores a current portal ID in session, this returns an empty string;
            // the value itself is only null-checked.
            if( Session[ "DNNMUMS_CurrentPortalID" ] == null )
            {
                return string.Empty;
            }

            string roles = string.Empty;

            var portalCtrl = new PortalController();
            ArrayList portals = portalCtrl.GetPortals();
            Permission permission;

            // Every portal is visited, so the result merges permitted roles from all portals, each
            // tagged with its portal ID.
            foreach( PortalInfo portalInfo in portals )
            {
                if( Session[ "DNNMUMS_Permissions" + portalInfo.PortalID ] == null )
                {
                    var tempPermission = new Permission();
                    permission = tempPermission.LoadPermission( portalInfo.PortalID );
                    Session[ "DNNMUMS_Permissions" + portalInfo.PortalID ] = permission;
                }
                else
                {
                    permission = Session[ "DNNMUMS_Permissions" + portalInfo.PortalID ] as Permission;
                }
                
                // An action missing from a portal's map adds nothing for that portal.
                if( permission != null && permission._permissions.ContainsKey( action ) )
                {
                    roles += getRolesIDs( permission._permissions[ action ], portalInfo.PortalID );
                }
            }
            return roles;
        }

        /// <summary>
        /// Prefixes each '|'-separated ID with its portal and drops empty segments. For example,
        /// "3|g5|" with portal 0 becomes "0_3|0_g5|".
        /// </summary>
        private static string getRolesIDs( string input, int portalID )
        {
            string[] rolesArray = input.Split( '|' );
            string output = string.Empty;

            foreach( string t in rolesArray )
            {
                if( !string.IsNullOrEmpty( t ) )
                {
                    output += portalID + "_" + t + "|";
                }
            }

            return output;
        }

        /// <summary>
        /// Anonymous callers (null user or negative ID) are refused and host users pass for any
        /// portal. Anyone else must have this portal as their home portal and hold its
        /// administrator role.
        /// </summary>
        private static bool canEditPermissions( int portalID )
        {
            UserInfo user = UserController.GetCurrentUserInfo();
            if( user == null || user.UserID < 0 )
            {
                return false;
            }
            if( user.IsSuperUser )
            {
                return true;
            }
            PortalInfo portal = new PortalController().GetPortal( portalID );
            return portal != null && user.PortalID == portalID && user.IsInRole( portal.AdministratorRoleName );
        }

        [WebMethod( EnableSession = true )]
        public void SetPermission( string[] actions, string roleID, bool allow )
        {
            // roleID must have the form "x_portal_id". int.Parse throws on a non-numeric portal
            // segment, and a string with fewer segments makes the index throw.
            int currentPortalID = int.Parse( roleID.Split( '_' )[ 1 ] );
            if( !canEditPermissions( currentPortalID ) )
            {
                return;
            }
            var perm = Session[ "DNNMUMS_Permissions" + currentPortalID ] as Permission;

            // When nothing is cached for the portal, the call is ignored without error.
            if( perm == null )
            {
                return;
            }

            perm.PortalID = currentPortalID;

            foreach( string action in actions )
            {
                setPerm( roleID, action, ref perm, allow );
            }

            Session[ "DNNMUMS_Permissions" + currentPortalID ] = perm;
        }

        /// <summary>
        /// The third '_' segment is the ID, and a 'g' is added whenever the string contains "group"
        /// anywhere. For example, "group_0_5" is stored as "g5".
        /// </summary>
        private static void setPerm( string role, string actionName, ref Permission perm, bool add )
        {
            string roleID = role.Split( '_' )[ 2 ];

            if( role.Contains( "group" ) )
            {
                roleID = 'g' + roleID;
            }
            perm._permissions[ actionName ] = setPermProp( perm._permissions[ actionName ], roleID, add );
        }

        /// <summary>
        /// Entries are '|'-terminated IDs. Removal puts a '|' in front so that the first entry is
        /// bounded too, swaps "|id|" for "|", and strips the added pipe. For example, removing 5
        /// from "3|5|7|" gives "|3|5|7|", then "|3|7|", then "3|7|".
        /// </summary>
        private static string setPermProp( string prop, string roleID, bool add )
        {
            string updatedProp = prop;

            if( add )
            {
                if( !updatedProp.Contains( "|" + roleID + "|" ) )
                {
                    updatedProp += roleID + "|";
                }
            }
            else
            {
                updatedProp = ( "|" + updatedProp ).Replace( "|" + roleID + "|", "|" ).Substring( 1 );
            }

            return updatedProp;
        }

        [WebMethod( EnableSession = true )]
        public void SavePerm()
        {
            // Every portal with a cached entry is saved, including entries that were only read and
            // never changed.
            var portalCtrl = new PortalController();
            ArrayList portals = portalCtrl.GetPortals();

            foreach( PortalInfo portalInfo in portals )
            {
                if( Session[ "DNNMUMS_Permissions" + portalInfo.PortalID ] != null )
                {
                    var perm = Session[ "DNNMUMS_Permissions" + portalInfo.PortalID ] as Permission;

                    if( perm != null )
                    {
                        perm.SavePermission( portalInfo.PortalID );
                    }
                }
            }
        }

        /// <summary>
        /// Entries are matched on the whole triple of action, element and denied ID. Denying adds
        /// one only if no match exists, and allowing removes only the first match.
        /// </summary>
        private static void updateDenyPerm( string action, string elementID, string roleID, bool deny, ref Permission perm )
        {
            var denyObject = new DenyObject
            {
                ActionName = action,
                ElementID = elementID,
                DenyElementID = roleID
            };

            DenyObject curDeny = perm.DenyObjects.Find( p => p.ActionName == action
                && p.ElementID == elementID
                && p.DenyElementID == roleID );

            if( deny )
            {
                if( curDeny == null )
                {
                    perm.DenyObjects.Add( denyObject );
                }
            }
            else
            {
                if( curDeny != null )
                {
                    perm.DenyObjects.Remove( curDeny );
                }
            }
        }

        [WebMethod( EnableSession = true )]
        public void SetDeny( string[] actions, string elementID, string roleID, bool deny )
        {
            int currentPortalID = int.Parse( elementID.Split( '_' )[ 1 ] );
            if( !canEditPermissions( currentPortalID ) )
            {
                return;
            }

            var perm = Session[ "DNNMUMS_Permissions" + currentPortalID ] as Permission;

            if( perm == null )
            {
                return;
            }

            perm.PortalID = currentPortalID;

            foreach( string action in actions )
            {
                updateDenyPerm( action, elementID, roleID, deny, ref perm );

                // A denial on a group is also applied to each role in that group, under the
                // element ID "role_portal_roleID", so GetDeny for a member role sees it.
                if( elementID.Contains( "group" ) )
                {
                    int roleGroupID = int.Parse( elementID.Split( '_' )[ 2 ] );
                    ArrayList roles = _rleCtrl.GetRolesByGroup( currentPortalID, roleGroupID );

                    foreach( RoleInfo roleInfo in roles )
                    {
                        updateDenyPerm( action, "role_" + currentPortalID + "_" + roleInfo.RoleID, roleID, deny, ref perm );
                    }
                }
            }
            Session[ "DNNMUMS_Permissions" + currentPortalID ] = perm;
        }

        [WebMethod( EnableSession = true )]
        public string GetDeny( string[] actions, string elementID )
        {
            // Unlike GetPermission, this loads only the portal named in elementID and needs no
            // current portal in session.
            int currentPortalID = int.Parse( elementID.Split( '_' )[ 1 ] );
            Permission permission;
            if( Session[ "DNNMUMS_Permissions" + currentPortalID ] == null )
            {
                var tempPermission = new Permission();
                permission = tempPermission.LoadPermission( currentPortalID );
                Session[ "DNNMUMS_Permissions" + currentPortalID ] = permission;
            }
            else
            {
                permission = Session[ "DNNMUMS_Permissions" + currentPortalID ] as Permission;
            }

            string roles = string.Empty;

            foreach( string action in actions )
            {
                // Denied IDs are appended once per matching action, so an ID denied for two listed
                // actions appears twice.
                List<DenyObject> denyObjects = permission.DenyObjects.FindAll( p => p.ActionName == action && p.ElementID == elementID );
                foreach( DenyObject denyObject in denyObjects )
                {
                    roles += denyObject.DenyElementID + "|";
                }
            }

            return roles;
        }
    }
}
