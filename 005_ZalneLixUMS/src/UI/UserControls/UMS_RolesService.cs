/*
 * Serves a browser tree of portals, role groups and roles through web methods that page script can
 * call, and writes the tree's edits back to the role store. buildRolesTree builds the first levels
 * of the tree. When a node is expanded, it calls getRolesGroup and getRoles to load that node's
 * children. Node IDs such as "group_<portal>_<group>" carry the portal and object IDs, and every
 * other method parses them back out. The drag, context-menu, rename and edit methods check
 * permission through checkDeny, which reads the current portal and user from session, so those
 * session keys must be set before any such call. Session also holds the expanded nodes, the users
 * selected for ExecuteAction, and "|"-delimited role lists for filters, new users and
 * search-template permissions.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Entities.Users;
using ZalneLix.UDM.ComponentArt.Web.UI.N2;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Roles;
using DotNetNuke.UI.UserControls;
using ZalneLix.UMS.Tools;
using ZalneLix.UMS.DAL;
using ZalneLix.UMS.UI;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Mail;
using System.Collections.Generic;
using System.Web.UI;
using System.Text.RegularExpressions;
using System.Linq;

namespace ZalneLix.UMS.UI.UserControls
{
    /// <summary>
    /// ScriptService lets page script call these web methods directly. Methods marked EnableSession
    /// share the caller's ASP.NET session, and most of them depend on it.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    public class UMS_RolesService : WebService
    {
        /// <summary>
        /// One role controller and one user controller per service instance, shared by every method
        /// handling the request.
        /// </summary>
        private readonly RoleController _rleCtrl = new RoleController();
        private readonly UserController _usrCtrl = new UserController();

        /// <summary>
        /// Answers the tree's load and expand requests: a null request.Node means the first load,
        /// otherwise it is the node being expanded. CustomParameter picks the tree mode ("newUser",
        /// "noedit", "chkRoles", "chkRoles2", "SearchPerm"). It is passed down so that each level
        /// sets checkboxes and editing the same way.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public TreeViewWebServiceResponse buildRolesTree( TreeViewWebServiceRequest request)
        {
            TreeViewWebServiceResponse resp = new TreeViewWebServiceResponse();
            resp.Nodes.Clear();

            if (request.Node == null)
            {
                // Create the top-level node in the tree
                TreeViewNode rootNode = new TreeViewNode();
                rootNode.ID = "rootNode";
                rootNode.Text = "Portals";
                rootNode.Expanded = true;
                rootNode.ImageUrl = "~/images/icon_sitesettings_16px.gif";
                rootNode.EditingEnabled = false;
                rootNode.DraggingEnabled = false;
                rootNode.DroppingEnabled = false;

                PortalController portalCtrl = new PortalController();
                ArrayList availablePortals = new ArrayList();
                // The session value is either "ALL" or a single portal ID. A missing session value
                // throws here, and a non-numeric one fails in Int32.Parse.
                if (Session[Consts._sess_Available_Portals].ToString() == "ALL")
                {
                    availablePortals = portalCtrl.GetPortals();

                }
                else
                {
                    PortalInfo availablePortal = portalCtrl.GetPortal(Int32.Parse(Session[Consts._sess_Available_Portals].ToString()));
                    availablePortals.Add(availablePortal);
                }
                foreach (PortalInfo portal in availablePortals)
                {
                    // For example, portal 3 becomes "portal_3"; later requests and actions read
                    // the ID back from position 1.
                    string ID = "portal_" + portal.PortalID;
                    // UseWebService makes the client call back into buildRolesTree when this node
                    // is expanded, so its children are loaded only on demand.
                    TreeViewNode portalNode = new TreeViewNode { ID = ID, Text = portal.PortalName, ImageUrl = "~/images/icon_solutions_16px.gif", EditingEnabled = false, DraggingEnabled = false, UseWebService = true };
                    if (request.CustomParameter == "newUser")
                        portalNode.ShowCheckBox = true;
                    // The expanded state is restored from session only in the plain editing mode;
                    // the picker modes leave it as created.
                    if (request.CustomParameter != "noedit" && request.CustomParameter != "chkRoles" && request.CustomParameter != "chkRoles2" && request.CustomParameter != "newUser")
                        portalNode.Expanded = getNodeExpandedFromSession(ID);
                    
                    // A portal remembered as expanded gets its groups now, because the client will
                    // not request them.
                    if (portalNode.Expanded)
                        foreach (TreeViewNode node in getRolesGroup(portal.PortalID, request.CustomParameter))
                            portalNode.Nodes.Add(node);
                    rootNode.Nodes.Add(portalNode);
                }
                resp.Nodes.Clear();
                resp.AddNode(rootNode);
            }
            else
            {
                // Expanding a portal returns its groups plus its ungrouped roles, and expanding a
                // group returns that group's roles. Any other node ID gets an empty response,
                // since Nodes was cleared.
                if (request.Node.ID.Contains("portal"))
                {
                    foreach (TreeViewNode node in getRolesGroup(ZalneLix.UMS.Utils.GetIDFromNodeID(request.Node.ID, 1), request.CustomParameter))
                        resp.AddNode(node);
                }
                else if (request.Node.ID.Contains("group"))  //examine the clicked node to learn how to populate a new set of nodes
                {
                   
                     foreach (TreeViewNode node in getRoles(ZalneLix.UMS.Utils.GetIDFromNodeID(request.Node.ID, 1), ZalneLix.UMS.Utils.GetIDFromNodeID(request.Node.ID, 2), request.CustomParameter))
                         resp.AddNode(node);
                }
            }
            return resp;
        }

        /// <summary>
        /// Builds one node per role group of the portal, then appends the roles that have no group,
        /// loaded through getRoles with group -1.
        /// </summary>
        ArrayList getRolesGroup(int portalID, string customParam)
        {
            ArrayList groups = RoleController.GetRoleGroups(portalID);
            ArrayList nodes = new ArrayList();

            foreach (DotNetNuke.Security.Roles.RoleGroupInfo group in groups)
            {
                // For example, group 7 in portal 0 gives "group_0_7", which is parsed back as
                // portal at position 1 and group at position 2.
                string ID = "group_" + group.PortalID + "_" + group.RoleGroupID;
                TreeViewNode tNode = new TreeViewNode { ID = ID, Text = group.RoleGroupName, ImageUrl = "~/images/icon_users_16px.gif",UseWebService=true };

                // In "noedit" trees, groups stay collapsed and read-only. Other modes allow
                // renaming and restore the expanded state from session.
                if (customParam != "noedit")
                {
                    tNode.EditingEnabled = true;
                    tNode.Expanded = getNodeExpandedFromSession(ID);
                }
                else
                {
                    tNode.EditingEnabled = false;
                    tNode.Expanded = false;
                }
                if (customParam == "chkRoles")
                {
                    tNode.ShowCheckBox = true;
                    tNode.EditingEnabled = false;
                }
                // Groups restored as expanded are filled now, matching the eager load at portal
                // level.
                if (tNode.Expanded)
                    foreach (TreeViewNode node in getRoles(portalID, group.RoleGroupID, customParam))
                        tNode.Nodes.Add(node);
                nodes.Add(tNode);
            }
            foreach (TreeViewNode node in getRoles(portalID, -1, customParam))
                nodes.Add(node);

            return nodes;
        }
        /// <summary>
        /// Returns the role nodes of a portal, filtered by group ID and by tree mode. A groupID of
        /// -1 matches roles whose RoleGroupID is -1, which are the ungrouped roles; a value below
        /// -1 returns every role of the portal.
        /// </summary>
        ArrayList getRoles(int portalID, int groupID, string customParam)
        {
            ZalneLix.UMS.Tools.Permission perms;
            // The portal's Permission is loaded once per session and kept under a per-portal key,
            // so repeated expansions reuse it.
            if (Session["DNNMUMS_Permissions" + portalID] == null)
            {
                Permission prms = new Permission();
                perms = prms.LoadPermission(portalID);
                Session["DNNMUMS_Permissions" + portalID] = perms;
            }

            else
                perms = Session["DNNMUMS_Permissions" + portalID] as Permission;

            IList<RoleInfo> _RolesList = groupID < -1 ? DotNetNuke.Framework.ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(portalID) : DotNetNuke.Framework.ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(portalID, r => r.RoleGroupID == groupID);
            ArrayList nodes = new ArrayList();
            foreach (RoleInfo role in _RolesList)
            {

                // For example, role 12 in portal 0 gives "role_0_12", while Value holds the bare
                // role ID for checkbox handlers.
                string ID = "role_" + role.PortalID + "_" + role.RoleID;
                TreeViewNode tNode = new TreeViewNode { ID = ID, Text = role.RoleName
                    , Value = role.RoleID.ToString(),ImageUrl = "~/images/icon_hostusers_16px.gif"};
                // Renaming is allowed only outside the read-only and checkbox modes.
                tNode.EditingEnabled = customParam != "noedit" && customParam != "chkRoles" && customParam != "chkRoles2";
                if (customParam == "chkRoles" || customParam == "newUser" || customParam == "SearchPerm")
                {
                    tNode.ShowCheckBox = true;
                
                }
                if (customParam == "chkRoles")
                    tNode.EditingEnabled = false;

                string treeRoles = string.Empty;
                if (Session[Consts._sess_TreeRoles] != null)
                    treeRoles = Session[Consts._sess_TreeRoles].ToString();
                // In "noedit" mode, roles listed in the session tree-roles string are left out.
                // Entries look like "p0_r12|" and are written by SetRolesOptions with key "1".
                if (customParam == "noedit" && treeRoles.Contains("p" + portalID + "_r" + role.RoleID + "|"))
                    continue;

                // In "newUser" mode, roles that fail the check for adding new users are left out,
                // so the new-user picker shows only roles the current user may assign.
                if (customParam == "newUser" && !checkDeny(Consts.Actions.UsersAddNew, tNode.ID))
                    continue;
                 nodes.Add(tNode);

            }
            return nodes;
        }

        /// <summary>
        /// Handles a drag and drop. Each dragged node that passes the moving check is treated as a
        /// role or a group relative to the drop target prtNodeID; nodes that are neither are
        /// ignored.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void TreeNodeMoved(string[] srcNodes, string prtNodeID)
        { 
            foreach (string nodeID in srcNodes)
            {
                if (checkDeny(Consts.Actions.RolesMoving, nodeID))
                {
                    if (nodeID.Contains("role"))
                        handleMovedRole(nodeID, prtNodeID);

                    else if (nodeID.Contains("group"))
                        handleMovedGroup(nodeID, prtNodeID);
                }
            }
        }

        /// <summary>
        /// A group dropped onto another portal is recreated there with its roles, while the source
        /// group and its roles stay where they were. Drops onto groups or roles do nothing.
        /// </summary>
        void handleMovedGroup(string srcNodeID, string prtNodeID)
        {
            // For example, source "group_2_7" yields group 7 in portal 2.
            int ID = ZalneLix.UMS.Utils.GetIDFromNodeID(srcNodeID, 2);
            int prtID = ZalneLix.UMS.Utils.GetIDFromNodeID(srcNodeID, 1);

            RoleGroupInfo node = RoleController.GetRoleGroup(prtID, ID);
            ArrayList childRoles = _rleCtrl.GetRolesByGroup(node.PortalID, node.RoleGroupID);
            
            if (prtNodeID.Contains("portal"))
            {
                int newprtID = ZalneLix.UMS.Utils.GetIDFromNodeID(prtNodeID, 1);
                // This also stops a drop onto the group's own portal, because the group's name
                // already exists there.
                if (checkRoleGroupExist(node.RoleGroupName, newprtID))
                    return;
                node.PortalID = newprtID;

                // AddRoleGroup returns the new group's ID, and the copied roles must use that ID.
                node.RoleGroupID = RoleController.AddRoleGroup(node);
                foreach (RoleInfo child in childRoles)
                {
                    // Roles whose name is already taken in the target portal are skipped rather
                    // than duplicated.
                    if (!checkRoleExist(child.RoleName, node.PortalID))
                    {
                        RoleInfo r = _rleCtrl.GetRoleById(child.PortalID, child.RoleID);
                        r.PortalID = node.PortalID;
                        r.RoleGroupID = node.RoleGroupID;
                        // Setting RoleID to -1 makes AddRole create a new role instead of reusing
                        // the source ID.
                        r.RoleID = -1;
                        _rleCtrl.AddRole(r);
                    }
                }
            }
         
        }

        /// <summary>
        /// Moves or copies a role depending on the drop target. Dropped onto its own portal, it
        /// becomes ungrouped. Dropped onto another portal, a new ungrouped copy is added unless the
        /// name already exists there. Dropped onto a group, it is reassigned within its portal or
        /// copied into the other portal.
        /// </summary>
        void handleMovedRole(string srcNodeID, string prtNodeID)
        {
            int roleID = ZalneLix.UMS.Utils.GetIDFromNodeID(srcNodeID, 2);
            int prtID = ZalneLix.UMS.Utils.GetIDFromNodeID(srcNodeID, 1);

            RoleInfo node = _rleCtrl.GetRoleById(prtID, roleID);
            if (prtNodeID.Contains("portal"))
            {
                int newprtID = ZalneLix.UMS.Utils.GetIDFromNodeID(prtNodeID, 1);
                if (prtID == newprtID)
                {
                    // Writes only when the role actually belongs to a group.
                    if (node.RoleGroupID != -1)
                    {
                        node.RoleGroupID = -1;
                        _rleCtrl.UpdateRole(node);
                     }
                    return;
                }

                else
                {
                    if (checkRoleExist(node.RoleName, newprtID))
                        return;
                    node.PortalID = newprtID;
                    node.RoleGroupID = -1;
                    node.RoleID = -1;
                    _rleCtrl.AddRole(node);
                }
            }

            else if (prtNodeID.Contains("group"))
            {
                int grpID = ZalneLix.UMS.Utils.GetIDFromNodeID(prtNodeID, 2);
                int newprtID = ZalneLix.UMS.Utils.GetIDFromNodeID(prtNodeID, 1);
                // Dropping a role onto its current group changes nothing.
                if (node.RoleGroupID == grpID)
                    return;
                // When the group is in another portal, a new copy of the role is added there and
                // the original stays in its own portal.
                if (node.PortalID != newprtID)
                {
                    node.PortalID = newprtID;
                    node.RoleGroupID = grpID;
                    node.RoleID = -1;
                    _rleCtrl.AddRole(node);
                    return;
                }
                node.RoleGroupID = grpID;
                _rleCtrl.UpdateRole(node);
             }
        }

        /// <summary>
        /// Runs a context-menu command on each selected node, silently skipping nodes that fail the
        /// permission check. The result becomes true once any node is processed, so false means no
        /// node was processed or the command was unknown.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public bool MenuAction(string[] nodes, string command)
        {
            bool boolresult = false;

            foreach (string nodeID in nodes)
            {
                int objectID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 2);
                int portalID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 1);

                switch (command)
                {
                    // Roles get a free "Duplicate_" name. Groups are copied together with all
                    // their roles, and each role is renamed the same way.
                    case "Duplicate":
                        if (!checkDeny(Consts.Actions.RolesDuplicating, nodeID))
                            continue;
                        if (nodeID.Contains("role"))
                        {
                            RoleInfo r = _rleCtrl.GetRoleById(portalID, objectID);
                            // The fetched role keeps its other properties; only its name changes
                            // before it is added.
                            r.RoleName = getDuplicateName(r.RoleName, true, portalID);
                            _rleCtrl.AddRole(r);
                        }
                        if (nodeID.Contains("group"))
                        {
                            RoleGroupInfo parentGrp = RoleController.GetRoleGroup(portalID, objectID);
                            ArrayList childRoles = _rleCtrl.GetRolesByGroup(portalID, objectID);
                            parentGrp.RoleGroupName = getDuplicateName(parentGrp.RoleGroupName, false, portalID);
                            // The new group's ID from AddRoleGroup places the copied roles in the
                            // copy instead of the source group.
                            int nID = RoleController.AddRoleGroup(parentGrp);
                            foreach (RoleInfo child in childRoles)
                            {
                                RoleInfo r = _rleCtrl.GetRoleById(portalID,child.RoleID);
                                r.RoleName = getDuplicateName(child.RoleName, true, portalID);
                                r.RoleGroupID = nID; 

                                _rleCtrl.AddRole(r);
                            }

                        }
                        boolresult = true;
                        break;

                    case "Delete":
                        if (!checkDeny(Consts.Actions.RolesDeleting, nodeID))
                            continue;
                        if (nodeID.Contains("group"))
                        {   //first remove the child roles
                            ArrayList childRoles = _rleCtrl.GetRolesByGroup(portalID, objectID);
                            foreach (RoleInfo child in childRoles)
                                _rleCtrl.DeleteRole(child);
                            RoleController.DeleteRoleGroup(portalID, objectID);
                        }
                        else
                        {
                            // Looks the role up by ID with a predicate and deletes it only when
                            // found.
                            var role = _rleCtrl.GetRole(portalID, r => r.RoleID == objectID);
                            if (role != null)
                                _rleCtrl.DeleteRole(role);
                        }
                        boolresult = true;
                        break;


                }
               
            }
           
            return boolresult;
        }

        /// <summary>
        /// Renames a node, or, when the ID contains "_new", creates a group or role from a
        /// placeholder node added on the client. A name clash within the portal makes it return
        /// without change. The "GetRoles" cache is cleared only when the method reaches its end, so
        /// early returns leave the cache as it was.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void RenameNode(string nodeID, string newName)
        {
            int portalID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 1);
            int objectID = -1;
            // Portal IDs have no position 2, so objectID stays -1 for them.
            if (!nodeID.Contains("portal_"))
                objectID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 2);


            if (nodeID.Contains("_new"))
            {
                if (!checkDeny(Consts.Actions.RolesAdding, nodeID))
                    return;
                if (nodeID.Contains("_newgroup"))
                {
                    
                    if (checkRoleGroupExist(newName, portalID))
                        return;
                    RoleGroupInfo grp = new RoleGroupInfo
                    {
                        PortalID = portalID,
                        RoleGroupName = newName
                    };
                    RoleController.AddRoleGroup(grp);
                }
                if (nodeID.Contains("_newrole"))
                {
                   
                    if (checkRoleExist(newName, portalID))
                        return;

                    int groupID = -1;
                    // A new role placed beside an existing role takes that role's group, and one
                    // placed under a group takes that group; otherwise it stays ungrouped (-1).
                    if (nodeID.Contains("role_"))
                    {
                        RoleInfo roleInfo = _rleCtrl.GetRoleById(portalID, objectID);
                        groupID = roleInfo.RoleGroupID;
                    }
                    else if (nodeID.Contains("group_"))
                        groupID = objectID;

                    // New roles are private, not auto-assigned, approved security roles; their
                    // other settings are left to SaveRole.
                    RoleInfo newRole = new RoleInfo
                    {
                        IsPublic = false,
                        AutoAssignment = false,
                        PortalID = portalID,
                        RoleGroupID = groupID,
                        RoleName = newName,
                        SecurityMode = SecurityMode.SecurityRole,
                        Status = RoleStatus.Approved
                        
                    };
                    _rleCtrl.AddRole(newRole);
                }
            }

            else if (nodeID.Contains("group"))
            {
                if (!checkDeny(Consts.Actions.RolesEditing, nodeID))
                    return;
                
                // The name check runs before the group is read, so renaming a group to its current
                // name also returns without change.
                if (checkRoleGroupExist(newName, portalID))
                    return;

                RoleGroupInfo grp = RoleController.GetRoleGroup(portalID, objectID);
                grp.RoleGroupName = newName;
                RoleController.UpdateRoleGroup(grp);
            }
            else
            {
                if (!checkDeny(Consts.Actions.RolesEditing, nodeID))
                    return;
                
                if (checkRoleExist(newName, portalID))
                        return;
                // Role renames go straight to the data provider by role ID rather than through the
                // role controller.
                DataProvider.Instance().UpdateRoleName(objectID, newName);
            }
            // Cleared so that later role reads pick up the changed names.
            DataCache.RemoveCache("GetRoles");
        }

        /// <summary>
        /// Returns the fields of a role or group joined by "_!_" for the edit form to split. For
        /// example, "roledata_!_0_!_12_!_Editors_!_desc_!_False_!_True" holds portal, ID, name,
        /// description, IsPublic and AutoAssignment. Without EnableSession this method has no
        /// session state, and IDs that are neither role nor group give an empty string.
        /// </summary>
        [WebMethod]
        public string LoadData(string nodeID)
        {
            int portalID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 1);
            int objectID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 2);
            
            string result = string.Empty;

            if (nodeID.Contains("role"))
            {
                RoleInfo r = _rleCtrl.GetRoleById(portalID, objectID);
                result = "roledata_!_" + portalID + "_!_" + objectID + "_!_" + r.RoleName + "_!_" + r.Description + "_!_" + r.IsPublic + "_!_" + r.AutoAssignment;
            }
            else if (nodeID.Contains("group"))
            {
                RoleGroupInfo g = RoleController.GetRoleGroup(portalID, objectID);

                result = "groupdata_!_" + portalID + "_!_" + objectID + "_!_" + g.RoleGroupName + "_!_" + g.Description ;

            }
            return result;
        }

        /// <summary>
        /// parms is "portal|group|name|description", for example "0|7|Staff|Office staff". Unlike
        /// RenameNode, this method makes no existing-name check.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void SaveGroup(string parms)
        {
            string[] p = parms.Split('|');
            int portalID = int.Parse(p[0]);
            int grpID = int.Parse(p[1]);
            if (!checkDeny(Consts.Actions.RolesEditing, "group_" + portalID + "_" + grpID))
                return;
            string grpName = p[2];
            string grpDesc = p[3];
            RoleGroupInfo g = RoleController.GetRoleGroup(portalID, grpID);
            g.RoleGroupName = grpName;
            g.Description = grpDesc;
            RoleController.UpdateRoleGroup(g);

        }

        /// <summary>
        /// parms is "portal|role|name|description|isPublic|autoAssign", for example
        /// "0|12|Editors|Content team|True|False"; the last two fields must parse as bool.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void SaveRole(string parms)
        {
            string[] p = parms.Split('|');
            int portalID = int.Parse(p[0]);
            int roleID = int.Parse(p[1]);
            if (!checkDeny(Consts.Actions.RolesEditing, "role_" + portalID + "_" + roleID))
                return;
            string roleName = p[2];
            string roleDesc = p[3];
            bool roleIsPublic = bool.Parse(p[4]);
            bool roleAutoAssign = bool.Parse(p[5]);

            RoleInfo r = _rleCtrl.GetRoleById(portalID, roleID);

            r.Description = roleDesc;
            r.IsPublic = roleIsPublic;
            r.AutoAssignment = roleAutoAssign;
            _rleCtrl.UpdateRole(r);

            // The new name is compared with the stored one. When it differs, it is written through
            // the data provider after the other fields are saved, as RenameNode does, with no
            // duplicate-name check.
            if (r.RoleName != roleName)
            {
                DataProvider.Instance().UpdateRoleName(roleID, roleName);
            }
        }

        /// <summary>
        /// Records the client's expand and collapse under "UMSRolesTree_" plus the node ID, so that
        /// buildRolesTree and getRolesGroup can restore those nodes and fill them eagerly.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void SessionExpandedNode(string nodeID, bool expanded)
        {
            if (expanded)
            {
                Session["UMSRolesTree_" + nodeID] = "exp";
                
            }
            else
            {
                Session.Remove("UMSRolesTree_" + nodeID);

            }
        }

        /// <summary>
        /// Only the presence of the key matters, not its value. Without a session, every node
        /// counts as collapsed.
        /// </summary>
        bool getNodeExpandedFromSession(string nodeID)
        {
            if (Context.Session != null && (Context.Session["UMSRolesTree_" + nodeID] != null))
                return true;
              return false;
        }

        /// <summary>
        /// The name lookup is within one portal; a non-null result means the name is taken.
        /// </summary>
        bool checkRoleExist(string roleName, int portalID)
        {
            RoleInfo isRoleExist = _rleCtrl.GetRoleByName(portalID, roleName);
            return isRoleExist != null;

        }
        /// <summary>
        /// Reports whether a group with this ID exists in the given portal.
        /// </summary>
        static bool checkRoleGroupExist(int groupID, int portalID)
        {
            RoleGroupInfo grp = RoleController.GetRoleGroup(portalID, groupID);
            return grp != null;
        }
        /// <summary>
        /// Names are compared with ordinal, case-sensitive equality, so "Staff" and "staff" count
        /// as different.
        /// </summary>
        static bool checkRoleGroupExist(string name, int portalID)
        {
            ArrayList grp = RoleController.GetRoleGroups(portalID);

            foreach (RoleGroupInfo g in grp)
            {
                if (g.RoleGroupName == name)
                    return true;
            }
            return false;

        }
        /// <summary>
        /// Tries "Duplicate_&lt;name&gt;", then "Duplicate2_&lt;name&gt;",
        /// "Duplicate3_&lt;name&gt;" and so on, until the name is free among the portal's roles or
        /// groups. For example, with "Duplicate_Editors" taken, a role "Editors" becomes
        /// "Duplicate2_Editors".
        /// </summary>
        string getDuplicateName(string name, bool isRole, int portalID)
        {
            string retValue = string.Empty;
            int nextDupCount =1;
            bool AvailableName = false;
            while (AvailableName == false )
            {
                if(nextDupCount==1)
                    retValue = "Duplicate_"+name;
                else 
                    retValue ="Duplicate" + nextDupCount + "_" + name;

                if (isRole == true)
                {
                    if (!checkRoleExist(retValue, portalID))
                        AvailableName = true;
                }
                else
                {
                    if (!checkRoleGroupExist(retValue, portalID))
                    AvailableName = true;
                
                }

                nextDupCount++;
            }
            
            return retValue;

           
        }



        /// <summary>
        /// Treats the session value as a concatenation of entries like "p0_r12|", starting from an
        /// empty string when the key is missing. Adding appends the entry only if it is not already
        /// present; removing deletes every occurrence.
        /// </summary>
        void updateSession(string sessionKey, string value, bool add)
        {

            string treeRoles = string.Empty;
            if (Session[sessionKey] != null)
                treeRoles = Session[sessionKey].ToString();
            if (add)
            {
                if (!treeRoles.Contains(value))
                    treeRoles += value;
            }
            else
                treeRoles = treeRoles.Replace(value, "");

            Session[sessionKey] = treeRoles;
        }

        /// <summary>
        /// Loads the portal's permissions fresh and asks whether the current user may perform the
        /// named action on the node; callers go ahead only when this returns true. The current
        /// portal and user IDs must be in session, or parsing throws.
        /// </summary>
        private bool checkDeny(Consts.Actions action, string nodeID)
        {
             int portalID= Int32.Parse(Session["DNNMUMS_CurrentPortalID"].ToString());
			int userID= Int32.Parse(Session["DNNMUMS_CurrentUserID"].ToString());

            // The permission store is queried by the enum member's name.
            string actionx = Enum.GetName(typeof(Consts.Actions), action);
            ZalneLix.UMS.Tools.Permission prms = new Permission();
            ZalneLix.UMS.Tools.Permission prm = prms.LoadPermission(portalID);
            return prm.GetDeny(actionx, userID, portalID, nodeID);
          }

        /// <summary>
        /// Applies a user-to-role operation to the users checked in session, against the role or
        /// group in nodeID, and returns a status message for display. action is "1" to "5": remove
        /// from role, add to role, add to every role of a group, move, set expiry date. Any other
        /// number returns "Done".
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string ExecuteAction(string action, string nodeID, string date1, string date2)
        {
            int GivenAction = Int32.Parse(action);
            int portalID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 1);

            // A value of "|" alone counts as an empty selection.
            if (Session["DNNMUMS_CheckedUsers"] == null || Session["DNNMUMS_CheckedUsers"].ToString() == "|")
                return "No Users selected!";

            string CurrLocale = "en-US";
            if (Session["DNNMUMS_CurrentLocale"] != null)
                CurrLocale = Session["DNNMUMS_CurrentLocale"].ToString();

            // Dates from the client are parsed with the session's locale, defaulting to en-US.
            CultureInfo culture = new CultureInfo(CurrLocale);

            // The permission action is the enum value one below the command; for example, command
            // 2 checks enum value 1.
            if (!checkDeny((ZalneLix.UMS.Tools.Consts.Actions)(GivenAction - 1), nodeID))
                return "You don't have permission to perform this Action on selected Role.";
                       
            // When this portal's "Registered Users" role exists, users added to any other role are
            // also made members of it.
            RoleInfo regUsersRole = _rleCtrl.GetRoleByName(portalID, "Registered Users");

            char[] splitter = { '|' };
            // Each entry is read with the user ID at position 0 and the user's own portal at
            // position 1.
            string[] checkedUsers = Session["DNNMUMS_CheckedUsers"].ToString().Split(splitter, System.StringSplitOptions.RemoveEmptyEntries);

            //limit actions to 5 users for trial version
            if (Session["DNNMUMS_IsTrial"] != null && (bool)Session["DNNMUMS_IsTrial"] == true && checkedUsers.Length > 5)
            {
                Array.Resize(ref checkedUsers, 5);
            }

            switch (GivenAction)
            {  
                case 1:    //remove users from role
                    foreach (string selUser in checkedUsers)
                    {
                        if (!string.IsNullOrEmpty(selUser))
                        {
                            // The role ID comes from the target node at position 2, so this branch
                            // is meant for role nodes.
                            int userID = ZalneLix.UMS.Utils.GetIDFromNodeID(selUser, 0);
                            int roleID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 2);
                            _rleCtrl.DeleteUserRole(portalID,userID, roleID);
                        }

                    }

                    return "Users removed from Role.";

                case 2:     //add users to role
                    foreach (string selUser in checkedUsers)
                    {
                        if (!string.IsNullOrEmpty(selUser))
                        {
                            int userId = Utils.GetIDFromNodeID(selUser, 0);
                            int prtID = Utils.GetIDFromNodeID(selUser, 1);
                            //make user a member of the target portal first
                            if (prtID != portalID)           
                                if (_usrCtrl.GetUser(portalID, userId) == null)
                                    DataProvider.Instance().AddUserToPortal(userId, portalID);
                            int roleID = -1;
                            // On a group node no role is assigned here: roleID stays -1, and the
                            // user only gets Registered Users below.
                            if (nodeID.Contains("role_"))
                            {
                                roleID = Utils.GetIDFromNodeID(nodeID, 2);
                                DateTime eDate = Null.NullDate;
                                // The effective date is read from date1 and the expiry date from
                                // date2, both with the session culture.
                                DateTime.TryParse(date1, culture, DateTimeStyles.None, out eDate);
                                DateTime exDate = Null.NullDate;
                                DateTime.TryParse(date2, culture, DateTimeStyles.None, out exDate);

                                _rleCtrl.AddUserRole(portalID, userId, roleID, eDate, exDate);
                            }
                            

                                //check if the user is in Registered Users and role is not REGISTERED USERS
                            if (regUsersRole != null && regUsersRole.RoleID != roleID)
                            {
                               //skip date for registered users always 
                                
                                _rleCtrl.AddUserRole(portalID, userId, regUsersRole.RoleID, Null.NullDate, Null.NullDate);

                            }
                           
                        }
                    }
                    return "Users added to Role.";

                case 3:     //add user to role group
                    foreach (string selUser in checkedUsers)
                    {
                        if (!string.IsNullOrEmpty(selUser))
                        {
                            int userId = Utils.GetIDFromNodeID(selUser, 0);
                            int prtID = Utils.GetIDFromNodeID(selUser, 1);
                            //make user a member of the target portal first
                            if (prtID != portalID)  
                                 // user is not linked to the current portal so link it
                                if (_usrCtrl.GetUser(portalID, userId) == null)
                                    DataProvider.Instance().AddUserToPortal(userId, portalID);
                            // Every role of the group is granted without dates and without the
                            // Registered Users step that case 2 adds.
                            int grpID = Utils.GetIDFromNodeID(nodeID, 2);
                            ArrayList roles = _rleCtrl.GetRolesByGroup(portalID, grpID);
                            //add the user to all the roles of the group
                            foreach (RoleInfo r in roles)
                            {
                                _rleCtrl.AddUserRole(portalID, userId, r.RoleID, Null.NullDate, Null.NullDate);
                            }
                           }
                    }
                    return "Users added to Role Group.";

                case 4: //move user to role or role group
                    foreach (string selUser in checkedUsers)
                    {
                        if (!string.IsNullOrEmpty(selUser))
                        {
                            int userId = Utils.GetIDFromNodeID(selUser, 0);
                            int prtID = Utils.GetIDFromNodeID(selUser, 1);
                            //make user a member of the target portal first
                            if (prtID != portalID)  
                                // user is not linked to the current portal so link it
                                if (_usrCtrl.GetUser(portalID, userId) == null)
                                {
                                    // Only a user newly linked to the target portal is unlinked
                                    // from the portal they came from; a user already in both
                                    // portals keeps both.
                                    DataProvider.Instance().AddUserToPortal(userId, portalID);
                            // remove the user from the portal he comes from
                                    DataProvider.Instance().DeleteUserFromPortal(userId, prtID);
                                }

                                    // Same as case 2 but without dates.
                                    int roleID = -1;
                                    if (nodeID.Contains("role_"))
                                    {
                                        roleID = Utils.GetIDFromNodeID(nodeID, 2);
                                        _rleCtrl.AddUserRole(portalID, userId, roleID, Null.NullDate, Null.NullDate);
                                    }
                                    //check if the user is in Registered Users and role is not REGISTERED USERS
                                    if (regUsersRole != null && regUsersRole.RoleID != roleID)
                                    {
                                        _rleCtrl.AddUserRole(portalID, userId, regUsersRole.RoleID, Null.NullDate, Null.NullDate);
                                        
                                    }
                                    

                        }

                    }
                    return "Users moved to Role.";
                case 5:     //set expire date
                    foreach (string selUser in checkedUsers)
                    {
                        if (!string.IsNullOrEmpty(selUser))
                        {
                            int userId = Utils.GetIDFromNodeID(selUser, 0);
                            int roleID = Utils.GetIDFromNodeID(nodeID, 2);

                            // Users who are not members of the role are skipped.
                            UserRoleInfo usrRoleInfo = _rleCtrl.GetUserRole(portalID, userId, roleID);
                            //check if user role is valid (user is a member of the role)
                            if (usrRoleInfo != null)
                            {
                                DateTime newDate = Null.NullDate;
                                DateTime.TryParse(date1, culture, DateTimeStyles.None, out newDate);

                                //if any value is entered in the given field
                                if (newDate != Null.NullDate)
                                {

                                    // The first user whose effective date is later than the new
                                    // date stops the loop with the error message; users handled
                                    // before that one are already updated.
                                    DateTime effectiveDateForRole = usrRoleInfo.EffectiveDate;
                                    //check if the new expire date is greater then the current effective date   
                                    if (newDate < effectiveDateForRole)
                                        return "Expiry Date must be Greater than Effective Date";
                                    DataProvider.Instance().UpdateExpireDate(usrRoleInfo.UserRoleID, newDate);
                                }

                            }
                        }

                    }
                    return "Expire Date updated.";
                default:
                    return "Done";
            }

        }

        /// <summary>
        /// Stores a role's filter options in session as "p&lt;portal&gt;_r&lt;role&gt;|" entries.
        /// Key "1" keeps the list of roles hidden from the "noedit" tree, so unchecking adds the
        /// role to it. Key "2" puts the role in the include list and takes it out of the exclude
        /// list when checked, and key "3" does the reverse; unchecking flips both lists the other
        /// way.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void SetRolesOptions(string nodeID, bool chkd, string key)
        {
            // For example, "role_0_12" gives "p0_r12|"; the trailing bar keeps "p0_r1|" from
            // matching inside "p0_r12|".
            string nID = "p" + ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 1) + "_r" + ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 2) + "|";
            
            switch (key)
            {
                case "1":
                    updateSession(ZalneLix.UMS.Tools.Consts._sess_TreeRoles, nID, !chkd);
                    break;
                case "2":
                    updateSession("DNNMUMS_IncludeRoles", nID, chkd);
                    updateSession("DNNMUMS_ExcludeRoles", nID, !chkd);
                   
                    break;
                case "3":
                    updateSession("DNNMUMS_ExcludeRoles", nID, chkd);
                    updateSession("DNNMUMS_IncludeRoles", nID, !chkd);
                    break;

            }



        }
        /// <summary>
        /// Returns three flags "shown|excluded|included" for a role node, for example "1|0|1".
        /// Non-role nodes get an empty string.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetRoleOptions(string nodeID)
        {
            if (!nodeID.Contains("role_"))
                return string.Empty;
            int portalID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 1);
            int objectID = ZalneLix.UMS.Utils.GetIDFromNodeID(nodeID, 2);
            string nID = "p" + portalID+ "_r" + objectID + "|";
            

            string result = string.Empty;
            string IncludeRoles = string.Empty;
            string ExcludeRoles = string.Empty;
            string TreeRoles = string.Empty;
            if (Session[ZalneLix.UMS.Tools.Consts._sess_TreeRoles] != null)
                TreeRoles = Session[ZalneLix.UMS.Tools.Consts._sess_TreeRoles].ToString();
            if (Session["DNNMUMS_ExcludeRoles"] != null)
                ExcludeRoles = Session["DNNMUMS_ExcludeRoles"].ToString();
            if (Session["DNNMUMS_IncludeRoles"] != null)
                IncludeRoles = Session["DNNMUMS_IncludeRoles"].ToString();
            // The first flag is 1 when the role's entry is not in the hidden tree-roles list.
            result += !TreeRoles.Contains(nID) || !TreeRoles.Contains("p"+portalID+"_") ? "1|" : "0|";
            result += ExcludeRoles.Contains(nID) ? "1|" : "0|";
            result += IncludeRoles.Contains(nID) ? "1" : "0";
            

            return result;
        }
        /// <summary>
        /// Keeps the new user's chosen role IDs in session as "|"-bounded entries, for example
        /// "|5|7|". Adding 5 again changes nothing, and removing 5 leaves "|7|". The bars on both
        /// sides keep ID 5 from matching 15.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void SetUserRoles(string roleID, bool add)
        {
            string selectedRoles = "|";
            if (Session["DNNMUMS_NewUserRoles"] != null)
                selectedRoles = Session["DNNMUMS_NewUserRoles"].ToString();
            if (add)
            {
                if (!selectedRoles.Contains("|" + roleID+"|"))
                    selectedRoles = selectedRoles + roleID + "|";
            }
            else
            {
                if (selectedRoles.Contains("|" + roleID + "|"))
                    selectedRoles = selectedRoles.Replace("|"+roleID + "|", "|");
            }
            Session["DNNMUMS_NewUserRoles"] = selectedRoles;
        }
        /// <summary>
        /// Uses the same "|"-bounded list as SetUserRoles, under a separate session key for
        /// search-template permission roles.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void SetSearchTemplatePermissionRoles(string roleID, bool add)
        {
            string selectedRoles = "|";
            if (Session["DNNMUMS_SearchTemplatePermission"] != null)
                selectedRoles = Session["DNNMUMS_SearchTemplatePermission"].ToString();
            if (add)
            {
                if (!selectedRoles.Contains("|" + roleID + "|"))
                    selectedRoles = selectedRoles + roleID + "|";
            }
            else
            {
                if (selectedRoles.Contains("|" + roleID + "|"))
                    selectedRoles = selectedRoles.Replace("|" + roleID + "|", "|");
            }
            Session["DNNMUMS_SearchTemplatePermission"] = selectedRoles;
        }
        /// <summary>
        /// Returns the list as stored, or an empty string before any role has been set.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public string GetSearchTemplatePermissionRoles()
        {
            if (Session["DNNMUMS_SearchTemplatePermission"] != null)
                return Session["DNNMUMS_SearchTemplatePermission"].ToString();
            return string.Empty;
        }

    }
}
