/*
 * Keeps per-portal access settings. For each action it holds a "|"-delimited list of allowed role
 * IDs and role group IDs; it also holds grid display settings and a list of deny rules.
 * LoadPermission reads the file Permission{portalID}.prm and copies its serialized Entry list back
 * into the action dictionary. SavePermission rebuilds that list from the dictionary before
 * writing, because the dictionary itself is excluded from XML. GetPermission allows an action when
 * one of the user's roles, or that role's group, is listed for it. GetDeny and CheckRoleDeny
 * refuse access when a deny rule matches one of the user's roles or groups, and superusers pass
 * without any rule check.
 */
using System;
using System.Collections.Generic;

using DotNetNuke.Entities.Users;

using System.IO;
using System.Web;
using DotNetNuke.Security.Roles;
using ZalneLix.UMS.DAL;
using System.Xml.Serialization;
using DotNetNuke.Entities.Portals;
using DotNetNuke.UI.WebControls;

using System.Collections;

namespace ZalneLix.UMS.Tools
{
    /// <summary>
    /// Instances travel through XmlSerializer, so every public field here is part of the saved file
    /// unless marked XmlIgnore.
    /// </summary>
    public class Permission
    {
        public int PortalID = -1;
        public string RolesOperator = "AND";
        public int GridWidth = 600;
        public int GridHeight = 300;
        public int GridPageSize = 15;

        public string ExcludedRoles = "|";

        /// <summary>
        /// Serialized as is; GetDeny searches it for rules matching action name, role or group
        /// element, and denied node.
        /// </summary>
        public List<DenyObject> DenyObjects = new List<DenyObject>();

        /// <summary>
        /// Every action starts as "|", meaning no role is allowed. Values take a form such as
        /// "|5|g2|", where bare numbers are role IDs and "g"-prefixed numbers are role group IDs.
        /// The enclosing pipes make Contains match whole IDs: "|12|" does not match the probe "|2|"
        /// for role 2. It is XmlIgnore because XmlSerializer cannot write a Dictionary.
        /// </summary>
        [XmlIgnore()]
        public Dictionary<string, string> _permissions = new Dictionary<string, string>
            {
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.ExecuteImport), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.FileExport), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.FileImport), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.FileDelete), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.TasksView), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.WebServiceImport), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.EmailTemplates), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.AuditView), "|" },

                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.RolesAdding), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.RolesDeleting), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.RolesDuplicating), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.RolesEditing), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.RolesMoving), "|" },

                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersAdding), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersAddingToGroup), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersMoving), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersRemoving), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersUpdatexpire), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersAuthorize), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersDelete), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersDeleteHard), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersRestore), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersExport), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersResetPassword), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersForcePasswordChange), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersSendAccountInfo), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersEmail), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersAddNew), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersEdit), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.UsersLockedOut), "|" },

                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsRemoveUsersfromRole), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsAddUserstoPortalandorRole), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsAddUserstoRoleGroup), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsMoveUserstoPortalwithRole), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsUpdateRoleExpireDate), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsDeleteUsers), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsHardDeleteUsers), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsRestoreDeletedUsers), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsSetAuthorized), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsResetPassword), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsForcePasswordChange), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsExportUsers), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsSendAccountInfo), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsSendEmailMessage), "|" },
                { Enum.GetName(typeof(Consts.Actions), Consts.Actions.BulkActionsSetLockedOut), "|" }
            };
        /// <summary>
        /// Serializable mirror of _permissions; SavePermission fills it and LoadPermission reads
        /// it.
        /// </summary>
        public List<Entry> _listOfPermissions = new List<Entry>();

        /// <summary>
        /// Returns a new object rather than filling this one. A missing file yields defaults with
        /// every action set to "|". The deserialized object starts with the default dictionary, so
        /// actions absent from the file keep "|", and file keys not in the defaults are added by
        /// the indexer.
        /// </summary>
        public Permission LoadPermission(int portalID)
        {
            string path = HttpContext.Current.Server.MapPath(Consts._path_Permissions + "Permission" + portalID + ".prm");
            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Permission));
                Stream stream = File.OpenRead(path);
                Permission permission = (Permission)(serializer.Deserialize(stream));
                stream.Close();

                foreach (Entry entry in permission._listOfPermissions)
                {
                    // Key and Value are typed object, so they are turned back into strings here.
                    permission._permissions[entry.Key.ToString()] = entry.Value.ToString();
                }
                return permission;
            }
            else
                return new Permission();
        }

        /// <summary>
        /// Writes to the same Permission{portalID}.prm path that LoadPermission reads, creating the
        /// folder first when it does not exist.
        /// </summary>
        public void SavePermission(int portalID)
        {
            string path = HttpContext.Current.Server.MapPath(Consts._path_Permissions + "Permission" + portalID + ".prm");
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            // Clearing first keeps repeated saves from writing duplicate entries.
            _listOfPermissions.Clear();
            foreach (string key in _permissions.Keys)
            {
                _listOfPermissions.Add(new Entry(key, _permissions[key]));
            }

            using (Stream stream = File.Create(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Permission));
                serializer.Serialize(stream, this);
                stream.Close();
            }
        }

        /// <summary>
        /// Unlike GetDeny, there is no superuser shortcut here. An action name missing from
        /// _permissions makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public bool GetPermission(Consts.Actions action, int userID, int portalID)
        {
            RoleController role_Controller = new RoleController();

            String[] roles = UserController.GetUserById(portalID, userID).Roles;

            string name = Enum.GetName(typeof(Consts.Actions), action);
            return compare(roles, _permissions[name], portalID);
        }

        /// <summary>
        /// The first matching role wins. Example: for input "|3|g7|", a role with ID 3, or any role
        /// in group 7, returns true; otherwise the loop ends with false.
        /// </summary>
        private bool compare(IEnumerable<string> arrRoles, string input, int portalID)
        {
            RoleController role_Controller = new RoleController();
            foreach (string roleName in arrRoles)
            {
                RoleInfo info = role_Controller.GetRoleByName(portalID, roleName);
                if (input.Contains("|" + info.RoleID + "|"))
                {
                    return true;
                }
                // -1 marks a role that belongs to no group, so the group check is skipped for it.
                if (info.RoleGroupID != -1)
                {
                    if (input.Contains("|g" + info.RoleGroupID + "|"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when allowed and false when denied. The element is
        /// "group_{portal}_{groupID}" or "role_{portal}_{roleID}", and nodeID must match exactly.
        /// Example: action "RolesEditing", portal 0, a user in role 5 and node "role_0_9" are
        /// denied by the rule {RolesEditing, role_0_5, role_0_9}.
        /// </summary>
        public bool GetDeny(string action, int userID, int portalID, string nodeID)
        {
            RoleController role_Controller = new RoleController();

            UserController uc = new UserController();
            UserInfo user = uc.GetUser(portalID, userID);

            // A user that is not found is not rejected here; it falls through to the role checks.
            if (user != null)
            {
                if (user.IsSuperUser)
                {
                    return true;
                }
            }

            String[] roles = role_Controller.GetRolesByUser(userID, portalID);

            foreach (string roleName in roles)
            {
                RoleInfo info = role_Controller.GetRoleByName(portalID, roleName);

                // For each role, a rule on its group is checked before a rule on the role itself,
                // and either one denies.
                if (info.RoleGroupID != -1)
                {
                    DenyObject doGroup = this.DenyObjects.Find(delegate(DenyObject p)
                       {
                           return p.ActionName == action && p.ElementID == "group_" + portalID + "_" + info.RoleGroupID && p.DenyElementID == nodeID;
                       });

                    if (doGroup != null)
                    {
                        return false;
                    }
                }

                DenyObject doRole = DenyObjects.Find(delegate(DenyObject p)
                {
                    return p.ActionName == action && p.ElementID == "role_" + portalID + "_" + info.RoleID && p.DenyElementID == nodeID;
                });

                if (doRole != null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Targets another role as the node by building its element ID, e.g. role 9 in portal 0
        /// becomes "role_0_9", and checks that against the caller's roles.
        /// </summary>
        public bool CheckRoleDeny(Consts.Actions action, int userID, int portalID, int roleID)
        {
            string elementID = "role_" + portalID + "_" + roleID;
            return GetDeny(Enum.GetName(typeof(Consts.Actions), action), userID, portalID, elementID);
        }
    }

    /// <summary>
    /// Key/value pair in a form XmlSerializer can write; the parameterless constructor is required
    /// for reading it back.
    /// </summary>
    public class Entry
    {
        public object Key;
        public object Value;

        public Entry() { }

        public Entry(object key, object value)
        {
            this.Key = key;
            this.Value = value;
        }
    }
}
