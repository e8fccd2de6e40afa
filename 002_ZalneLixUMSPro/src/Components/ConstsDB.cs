/*
 * Names for the tables, columns, modes and package properties used when users and roles move in
 * and out as XML or DataTables, plus reflection helpers that turn DataTable rows into typed
 * objects. Several constants share a value, such as USER_ID and COLUMN_USERS_USER_ID ("UserID") or
 * the ADD and DELETE modes for users and roles, so a compared string cannot show which constant
 * produced it. The helpers match columns to public properties by exact name and skip anything that
 * does not fit without reporting it.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// Contains only constants. Because the class is abstract it cannot be instantiated, and its
    /// members are reached through the type name.
    /// </summary>
    public abstract class ConstsDB
    {
        public const string USER_ID = "UserID";
        public const string ROLE_ID = "RoleID";

        //Import package properties
        public const string IMPORT_TYPE = "ImportType";
        /// <summary>
        /// Import package property keys; each value is simply the property name.
        /// </summary>
        public const string IMPORT_EXISTS_AS_NEW = "ImportExistsAsNew";
        public const string SUFFIX_FOR_EXISTS = "SuffixForExists";
        public const string USERS_ADDED = "UsersAdded";
        public const string USERS_COPIED = "UsersCopied";
        public const string USERS_IMPORTED = "UsersImported";
        public const string ROLES_ADDED = "RolesAdded";
        public const string IMPORTED_USER_ID = "ImportedUserID";

        public const string KEY_TO_ENCRYPT_BACKUP = "keyMuEnc";


        public const string DNN_BACKUP = "DNN_BACKUP";

        /// <summary>
        /// Upper-case node names. PROFILE has the same value as Consts.PROFILE_PREFIX.
        /// </summary>
        public const string USERS = "USERS";
        public const string USER = "USER";
        public const string ROLES = "ROLES";
        public const string ROLE = "ROLE";
        public const string USER_ROLES = "USER_ROLES";
        public const string USER_ROLE = "USER_ROLE";
        public const string PROFILE = "PROFILE";

        public const string USERS_XML = "UsersXML";
        public const string ROLES_XML = "RolesXML";
        public const string USER_ROLES_XML = "UserRolesXML";
        public const string ADDITIONAL_ROLES_XML = "AdditionalRolesXML";

        public const string CHECK_USERS = "CheckUsers";
        public const string CHECK_ROLES = "CheckRoles";

        public const string MODE = "Mode";

        public const string USER_ONE_BY_ONE = "USER_ONE_BY_ONE";

        //XML COLUMNS NAMES
        public const string COLUMN_USERS_USER_NAME = "UserName";
        public const string COLUMN_USERS_USER_ID = "UserID";
        public const string COLUMN_USERS_USER_FULL_NAME = "FullName";
        public const string COLUMN_USERS_FIRST_NAME = "FirstName";
        public const string COLUMN_USERS_LAST_NAME = "LastName";
        public const string COLUMN_USERS_EMAIL = "Email";
        public const string COLUMN_USERS_NAME = "Name";
        public const string COLUMN_USERS_PASSWORD = "Password";
        public const string COLUMN_USERS_ADMIN_OF_PORTAL = "AdminOfPortal";
        public const string COLUMN_USERS_ADMIN_OF_ANY_PORTAL = "AdminOfAnyPortal";

        //Users roles

        public const string USERS_ROLES_ROLES = "Roles";
        /// <summary>
        /// USERS_ROLES_UPDATE_MODE_ADD has the same value as ROLES_MODE_ADD, and USERS_MODE_DELETE
        /// the same as ROLES_MODE_DELETE. A bare mode string is therefore ambiguous without knowing
        /// whether a user or a role operation is meant.
        /// </summary>
        public const string USERS_ROLES_UPDATE_MODE_ADD = "ADD";
        public const string USERS_ROLES_UPDATE_MODE_UPDATE_EXPIRY_DATE = "UPD";
        public const string USERS_ROLES_UPDATE_MODE_REMOVE = "REMOVE";
        public const string USERS_ROLES_UPDATE_MODE_EXPORT = "EXPORT";
        public const string USERS_MODE_DELETE = "DELETE";
        public const string USERS_MODE_CHANGE_PASS = "ChangePasswd";

        public const string USER_ROLES_EXPIRY_DATE = "ExpiryDate";

        public const string USERS_ROLES_ADMIN_ROLE_OF_PORTAL = "AdministratorRoleOfPortal";

        public const string USERS_MODE_CHANGE_AUTHORIZE = "ChangeAuthorize";

        public const string USERS_MODE_ACCOUNT_INFO_SEND = "AccountInfoSend";


        //Role XML columns

        public const string COLUMN_ROLES_ROLE_NAME = "RoleName";
        public const string COLUMN_ROLES_ROLE_ID = "RoleID";
        public const string COLUMN_ROLES_ROLES = "Roles";
        public const string COLUMN_ROLES_EXPIRY_DATE = "ExpiryDate";

        public const string ROLES_MODE_ADD = "ADD";
        public const string ROLES_MODE_DELETE = "DELETE";
        public const string ROLES_MODE_COPY = "COPY";

        public const string COLUMN_ROLES_ADMIN_ROLE_OF_PORTAL = "AdministratorRoleOfPortal";

        //Portals XML columns

        public const string COLUMN_PORTALS_PORTAL_ID = "PortalID";
        public const string COLUMN_PORTALS_PORTAL_NAME = "PortalName";
        public const string COLUMN_PORTALS_PORTAL_ALIAS = "PortalAlias";

        /// <summary>
        /// This is a shorter name for the same portal id concept as COLUMN_PORTALS_PORTAL_ID, so a
        /// lookup must use whichever form the data actually carries.
        /// </summary>
        public const string COLUMN_PORTALS_PORTAL_ID_SHORTCUT = "PortID";

        public const string COLUMN_USER_PORTALS_AUTHORIZED = "Authorized";
        
        public const string _c_Col_ImportUserId = "ImportUserId";
    }


    public static class DataTableHelper
    {
        /// <summary>
        /// Creates a T and copies into each of its public properties the row column of the same
        /// name. For a Nullable property, an empty cell text (DBNull prints as "") leaves the
        /// property null; otherwise the cell is converted to the underlying type, e.g. "42" becomes
        /// int 42. Other properties go straight through Convert.ChangeType, so a DBNull cell, a
        /// missing column or a read-only property throws; the exception is swallowed and the
        /// property keeps its default.
        /// </summary>
        public static T ToObject<T>(this System.Data.DataRow row) where T : class, new()
        {
            T obj = new T();
            foreach (var prop in obj.GetType().GetProperties())
            {
                try
                {
                    // Nullable<T> is recognised by its generic type name "Nullable`1", which
                    // contains "Nullable".
                    if (prop.PropertyType.IsGenericType && prop.PropertyType.Name.Contains("Nullable"))
                    {
                        if (!string.IsNullOrEmpty(row[prop.Name].ToString()))
                            prop.SetValue(obj, Convert.ChangeType(row[prop.Name],
                                 Nullable.GetUnderlyingType(prop.PropertyType), null));
                    }
                    else
                        prop.SetValue(obj, Convert.ChangeType(row[prop.Name], prop.PropertyType), null);
                }
                catch { continue; }
            }
            return obj;
        }

        /// <summary>
        /// Maps every row through ToObject, in table order. An empty table gives an empty list. Any
        /// exception, including one from a null table, returns null instead of a partial list, so
        /// callers must check for null.
        /// </summary>
        public static List<T> DataTableToList<T>(this System.Data.DataTable table) where T : class, new()
        {
            try
            {
                List<T> list = new List<T>();

                foreach (var row in table.AsEnumerable())
                {
                    T obj = row.ToObject<T>();
                   
                    list.Add(obj);
                }

                return list;
            }
            catch
            {
                return null;
            }
        }
    }
}
