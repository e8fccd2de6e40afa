/*
 * Execute runs in a fixed order. The file is read into a DataSet, and roles are added first so the
 * user-role step can find them by name. Users are then cut into packages, and each row goes
 * through importUser, which creates or updates the DNN user, logs an ImportUsers row through
 * addImportRow and attaches the user's roles. Counters on info.Results track what was in the file
 * and what was done, and IMPORT_OK is set only when the run reaches its end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.ImportExport
{
    /// <summary>
    /// The users import: reads the import's XML file (tables USER, ROLE and USER_ROLE, as DataSet.ReadXml reads
    /// them), adds the roles, then the users package by package (PackageSize a package) with their profile values
    /// and roles, keeping a row a user (ImportUsers), a role (ImportRoles) and a user role (ImportUserRoles).
    /// ExecuteDeleteImport deletes the file's users from the portal instead.
    /// </summary>
    public class ImportDB
    {
        /// <summary>
        /// These columns are handled as user fields; every other column is tried as a profile
        /// property.
        /// </summary>
        private static readonly string[] _userFields = { "Username", "Email", "FirstName", "LastName", "DisplayName", "Password" };

        public void Execute(ImportDataInfo info)
        {
            DataSet source = readSource(info);
            UserLayerInfo layer = info.UserLayerData;
            RoleController rc = new RoleController();

            // ReadXml gives no table for an element the file lacks, hence the null checks.
            DataTable roles = source.Tables["ROLE"];
            info.Results.RolesInBackup = roles == null ? 0 : roles.Rows.Count;
            // TypeOfImport is a set of flags; Roles, Users and UserRoles are each checked on their
            // own.
            if (roles != null && (layer.TypeOfImport & ImportType.Roles) == ImportType.Roles)
            {
                ImportRolesRepository importRoles = new ImportRolesRepository();
                foreach (DataRow row in roles.Rows)
                {
                    string roleName = row["RoleName"].ToString();
                    RoleInfo role = rc.GetRoleByName(layer.PortalID, roleName);
                    // An existing role of the same name is reused, and an ImportRoles row is
                    // written either way.
                    if (role == null)
                    {
                        role = new RoleInfo { PortalID = layer.PortalID, RoleName = roleName, Description = value(row, "Description"), RoleGroupID = -1, Status = RoleStatus.Approved };
                        role.RoleID = rc.AddRole(role);
                        info.Results.RolesAdded++;
                    }
                    importRoles.InsertItem(new ImportRoleInfo { ImportId = info.ImportId, PortalId = layer.PortalID, RoleId = role.RoleID, RoleName = roleName, Description = role.Description });
                }
            }

            DataTable users = source.Tables["USER"];
            info.Results.UsersInBackup = users == null ? 0 : users.Rows.Count;
            DataTable userRoles = source.Tables["USER_ROLE"];
            info.Results.UserRolesInBackup = userRoles == null ? 0 : userRoles.Rows.Count;
            if (users != null && (layer.TypeOfImport & ImportType.Users) == ImportType.Users)
            {
                ImportPackagesRepository packages = new ImportPackagesRepository();
                // Package size defaults to 500; with 500 and 1,200 users, the loop makes packages
                // starting at 0, 500 and 1000, holding 500, 500 and 200 users.
                int packageSize = info.PackageSize > 0 ? info.PackageSize : 500;
                for (int start = 0; start < users.Rows.Count; start += packageSize)
                {
                    // A package is logged with status 0 before its users and set to 1 after them,
                    // so a package left at 0 did not get through all its users.
                    ImportPackageInfo package = new ImportPackageInfo { ImportId = info.ImportId, Status = 0, ImportDate = DateTime.Now };
                    packages.InsertItem(package);
                    foreach (DataRow row in users.Rows.Cast<DataRow>().Skip(start).Take(packageSize))
                    {
                        importUser(info, row, package.PackageId, userRoles, rc);
                    }
                    packages.ImportPackagesUpdate(package.PackageId, info.ImportId, 1, DateTime.Now);
                }
            }
            // This is set after both steps, so an exception in either leaves it unset.
            info.Results.IMPORT_OK = true;
        }

        public void ExecuteDeleteImport(ImportDataInfo info)
        {
            DataTable users = readSource(info).Tables["USER"];
            int portalId = info.UserLayerData.PortalID;
            // Any other value of SearchUsersToDeleteBy looks users up by Username.
            bool byEmail = info.UserLayerData.SearchUsersToDeleteBy == "Email";
            foreach (DataRow row in users == null ? new DataRow[0] : users.Rows.Cast<DataRow>().ToArray())
            {
                UserInfo user = byEmail ? UserController.GetUserByEmail(portalId, value(row, "Email")) : UserController.GetUserByName(portalId, value(row, "Username"));
                // Super users are never deleted, and UsersImported here counts the users deleted.
                if (user != null && !user.IsSuperUser && UserController.DeleteUser(ref user, false, false))
                {
                    info.Results.UsersImported++;
                }
            }
            info.Results.IMPORT_OK = true;
        }

        private void importUser(ImportDataInfo info, DataRow row, int packageId, DataTable userRoles, RoleController rc)
        {
            UserLayerInfo layer = info.UserLayerData;
            string username = value(row, "Username");
            // Users are matched by Username within the portal.
            UserInfo user = UserController.GetUserByName(layer.PortalID, username);
            bool exists = user != null;
            if (exists)
            {
                info.Results.UsersExists++;
                // ImportExistsAsNew takes precedence: the suffixed name makes a new user, so "ann"
                // with suffix "_2" becomes "ann_2". Otherwise, without ImportExistsUpdateUserData,
                // the row is only logged as "Exists".
                if (layer.ImportExistsAsNew)
                {
                    username += layer.SuffixForAddingExists;
                    user = null;
                }
                else if (!layer.ImportExistsUpdateUserData)
                {
                    addImportRow(info, row, packageId, exists ? user.UserID : -1, username, false, exists, "Exists");
                    return;
                }
            }

            bool isNew = user == null;
            if (isNew)
            {
                user = new UserInfo { PortalID = layer.PortalID, Username = username };
                user.Profile.InitialiseProfile(layer.PortalID);
            }
            // value gives null for a missing or empty column, so an update keeps the stored value,
            // and a new user's DisplayName falls back to its username.
            user.Email = value(row, "Email") ?? user.Email;
            user.FirstName = value(row, "FirstName") ?? user.FirstName;
            user.LastName = value(row, "LastName") ?? user.LastName;
            user.DisplayName = value(row, "DisplayName") ?? user.DisplayName ?? username;
            foreach (DataColumn column in row.Table.Columns)
            {
                string text = value(row, column.ColumnName);
                // Only columns that name a profile property of the portal are set; a null value
                // clears the property unless ImportNotEmptyProfileData is on.
                if (!_userFields.Contains(column.ColumnName) && user.Profile.GetProperty(column.ColumnName) != null && (text != null || !layer.ImportNotEmptyProfileData))
                {
                    user.Profile.SetProfileProperty(column.ColumnName, text);
                }
            }

            string status;
            if (isNew)
            {
                string password = value(row, "Password");
                // GenerateAll replaces every password from the file; WhereMissing fills only the
                // empty ones.
                if (layer.AutogeneratePassword == AutogeneratePasswordType.GenerateAll || (layer.AutogeneratePassword == AutogeneratePasswordType.WhereMissing && String.IsNullOrEmpty(password)))
                {
                    password = UserController.GeneratePassword();
                }
                user.Membership.Password = password;
                user.Membership.Approved = layer.Authorized;
                UserCreateStatus created = UserController.CreateUser(ref user);
                status = created.ToString();
                // A failed create is logged with the UserCreateStatus name as its status, and the
                // user's roles are skipped.
                if (created != UserCreateStatus.Success)
                {
                    addImportRow(info, row, packageId, -1, username, false, exists, status);
                    return;
                }
                info.Results.UsersAdded++;
            }
            else
            {
                UserController.UpdateUser(layer.PortalID, user);
                status = "Updated";
            }
            // UsersImported counts both created and updated users; UsersAdded counts only the
            // created ones.
            info.Results.UsersImported++;
            addImportRow(info, row, packageId, user.UserID, username, true, exists, status);

            if (userRoles != null && (layer.TypeOfImport & ImportType.UserRoles) == ImportType.UserRoles)
            {
                ImportUserRoleRepository importUserRoles = new ImportUserRoleRepository();
                // User roles are matched by the file's Username, so a user imported under a
                // suffixed name still gets the roles listed under the name in the file.
                foreach (DataRow userRole in userRoles.Rows.Cast<DataRow>().Where(q => value(q, "Username") == value(row, "Username")))
                {
                    RoleInfo role = rc.GetRoleByName(layer.PortalID, value(userRole, "RoleName"));
                    if (role != null)
                    {
                        rc.AddUserRole(layer.PortalID, user.UserID, role.RoleID, DateTime.MinValue, DateTime.MinValue);
                        importUserRoles.InsertItem(new ImportUserRoleInfo { ImportId = info.ImportId, UserId = user.UserID, RoleId = role.RoleID, Username = username, RoleName = role.RoleName });
                        info.Results.UserRolesAdded++;
                    }
                }
            }
        }

        private static void addImportRow(ImportDataInfo info, DataRow row, int packageId, int userId, string username, bool imported, bool exists, string status)
        {
            StringWriter data = new StringWriter();
            using (XmlWriter w = XmlWriter.Create(data, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement("USER");
                foreach (DataColumn column in row.Table.Columns)
                {
                    // The password and the columns ending in _Id are kept out of the stored copy
                    // of the row.
                    if (column.ColumnName != "Password" && !column.ColumnName.EndsWith("_Id"))
                    {
                        w.WriteElementString(column.ColumnName, row[column].ToString());
                    }
                }
                w.WriteEndElement();
            }
            new ImportUsersRepository().InsertItem(new ImportUserInfo
            {
                ImportId = info.ImportId,
                PackageId = packageId,
                UserId = userId,
                UserName = username,
                UserData = data.ToString(),
                IsImported = imported,
                IsUserExists = exists,
                CreateStatusLog = status
            });
        }

        private static DataSet readSource(ImportDataInfo info)
        {
            DataSet ds = new DataSet();
            // An uploaded stream is read when present, otherwise the file at FilePath; either
            // stream is disposed after reading.
            using (Stream stream = info.FileData.FileStream ?? File.OpenRead(info.FileData.FilePath))
            {
                ds.ReadXml(stream);
            }
            return ds;
        }

        private static string value(DataRow row, string column)
        {
            // Null means a missing column, DBNull or empty text, so callers can use ?? for
            // fallbacks.
            return row.Table.Columns.Contains(column) && row[column] != DBNull.Value && row[column].ToString().Length > 0 ? row[column].ToString() : null;
        }
    }
}
