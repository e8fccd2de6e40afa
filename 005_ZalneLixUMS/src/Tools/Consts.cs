/*
 * Gathers the module's shared names in one place: app-relative folder paths under the module's
 * DesktopModules directory, session, cache and settings keys, type and status codes for worker
 * tasks, and two enums that list bulk and query actions. The class holds data and no logic. Other
 * code reads these members by type name, and any two callers reach the same session or cache entry
 * only if they use the same key string. Constant members are fixed at compile time. The static
 * string fields and the default-settings dictionary are ordinary mutable statics, shared by every
 * caller in the application domain.
 */
namespace ZalneLix.UMS.Tools
{
    using System.Collections.Generic;

    /// <summary>
    /// Declared abstract, so it is never instantiated. Every member is static, a const or a nested
    /// enum, and is reached through the type name, e.g. Consts.MODULE_NAME.
    /// </summary>
    public abstract class Consts
    {
        /// <summary>
        /// Folder paths start with ~/ so they resolve against the web application root. Each ends
        /// with a slash, so a file name joined by concatenation falls inside the folder. These are
        /// static fields rather than const, so any code can reassign them at run time, and every
        /// later reader sees the new value.
        /// </summary>
        public static string _path_Templates = "~/DesktopModules/ZalneLix.UMS/Templates/Users/";

        public static string _path_Templates_Email = "~/DesktopModules/ZalneLix.UMS/Templates/Email/";
        public static string _path_Templates_ImportExport = "~/DesktopModules/ZalneLix.UMS/Templates/ImportExport/";
        public static string _path_Templates_AccountInfo = "~/DesktopModules/ZalneLix.UMS/Templates/AccountInfo/";
        public static string _path_Templates_ImportEmail = "~/DesktopModules/ZalneLix.UMS/Templates/ImportEmail/";
        public static string _path_Templates_PasswordReset = "~/DesktopModules/ZalneLix.UMS/Templates/PasswordResetEmail/";
        public static string _path_Templates_Mapping = "~/DesktopModules/ZalneLix.UMS/Templates/MappingImport/";
        public static string _path_Templates_MappingEx = "~/DesktopModules/ZalneLix.UMS/Templates/MappingImportEx/";
        public static string _path_Templates_SQL_Mapping = "~/DesktopModules/ZalneLix.UMS/Templates/SqlMappingImport/";
        public static string _path_Templates_Export = "~/DesktopModules/ZalneLix.UMS/Templates/Export/";

        public static string _path_Permissions = "~/DesktopModules/ZalneLix.UMS/Permissions/";
        public static string _path_Module = "~/DesktopModules/ZalneLix.UMS/";

        /// <summary>
        /// Unlike the folder paths, these image paths carry no ~/ prefix, so they are relative
        /// rather than rooted at the application.
        /// </summary>
        public const string PATH_TO_IMG_GO_UP = "images/GoUp.GIF";
        public const string PATH_TO_IMG_GO_DOWN = "images/GoDown.GIF";

        /// <summary>
        /// This template path is a const, so, unlike the other template paths, it cannot be
        /// reassigned. Its value is copied into each referencing assembly at compile time, and that
        /// assembly must be rebuilt to see a change.
        /// </summary>
        public const string _path_Templates_LDAP_Mapping = "~/DesktopModules/ZalneLix.UMS/Templates/LDAPMappingImport/";

        /// <summary>
        /// The exact spelling of each session key string is what matters: a value written under one
        /// spelling is not found under another.
        /// </summary>
        public static string _sess_Available_Portals = "DNNMUMS_AvaliblePortals";
        public static string _sess_TreeRoles = "DNNMUMS_TreeRoles";

        public static string _ms_Follow_Profile_Visibility = "UMS_ms_Follow_Profile_Visibility";

        /// <summary>
        /// Static initializers run in textual order, so this dictionary reads
        /// _ms_Follow_Profile_Visibility after it has been set. If the key field moved below this
        /// line, the key would be null, the Add inside the collection initializer would throw, and
        /// type initialization would fail. The value is the string "true", not a bool, so anything
        /// wanting a bool has to parse it.
        /// </summary>
        public static Dictionary<string, string> _defaultModuleSettings = new Dictionary<string, string>
        {
            { _ms_Follow_Profile_Visibility, "true" }
        };

        public const string _c_CA_APPKEY = "YOUR_COMPONENTART_APP_KEY";

        public const string USER_SELECT_ALL_CHECKED = "UserSelectAllChecked";
        public const string ROLE_SELECT_ALL_CHECKED = "RoleSelectAllChecked";
        public const string EXPORT_EXCEPTIONS = "Exceptions";   // used for exception export
        /// <summary>
        /// Import report outcomes are plain strings, and "-" is kept distinct from Success and
        /// Failed.
        /// </summary>
        public const string IMPORT_REPORT_RESULT_NOT_USED = "-";
        public const string IMPORT_REPORT_RESULT_SUCCESS = "Success";
        public const string IMPORT_REPORT_RESULT_FAILED = "Failed";

        // worker tasks consts
        public const string _C_SELECTEDTAB = "SelectedTab";
        public const string _C_TASKEXCEPTIONINFO = "TaskExceptionInfo";
        public const string _C_TASKID = "TaskId";

        #region Bulk Action enums
        /// <summary>
        /// Members have no explicit values, so each one gets its position counted from zero:
        /// UsersRemoving is 0, UsersAdding is 1, and so on. Inserting or reordering members shifts
        /// every later number, which changes the meaning of any value held as an integer.
        /// </summary>
        public enum Actions
        {
            UsersRemoving,
            UsersAdding,
            UsersAddingToGroup,
            UsersMoving,
            UsersUpdatexpire,
            UsersAddNew,
            UsersDelete,
            UsersDeleteHard,
            UsersRestore,
            UsersAuthorize,
            UsersResetPassword,
            UsersForcePasswordChange,
            UsersExport,
            UsersSendAccountInfo,
            UsersEmail,
            UsersEdit,
            RolesAdding,
            RolesDuplicating,
            RolesEditing,
            RolesDeleting,
            RolesMoving,
            FileImport,
            FileExport,
            ExecuteImport,
            FileDelete,
            TasksView,
            EmailTemplates,
            WebServiceImport,
            AuditView,
            UsersLockedOut,

            /// <summary>
            /// Numbering continues without a gap after UsersLockedOut, which is 29, so this member
            /// is 30; the blank line does not restart the count.
            /// </summary>
            BulkActionsRemoveUsersfromRole,
            BulkActionsAddUserstoPortalandorRole,
            BulkActionsAddUserstoRoleGroup,
            BulkActionsMoveUserstoPortalwithRole,
            BulkActionsUpdateRoleExpireDate,
            BulkActionsDeleteUsers,
            BulkActionsHardDeleteUsers,
            BulkActionsRestoreDeletedUsers,
            BulkActionsSetAuthorized,
            BulkActionsResetPassword,
            BulkActionsForcePasswordChange,
            BulkActionsExportUsers,
            BulkActionsSendAccountInfo,
            BulkActionsSendEmailMessage,
            BulkActionsSetLockedOut
        }
        #endregion

        #region Query enums
        /// <summary>
        /// NoAction comes first and so is 0, the value a default-initialized QueryActions field or
        /// variable takes.
        /// </summary>
        public enum QueryActions
        {
            NoAction,
            SendEmail,
            DeleteUsers,
            RolesSwitching,
            ForceUpdatePassword,
        }
        #endregion

        // common session keys
        public const string SESSKEY_USERS_CURR_TEMPLATE = "DNNMUMS_CurrentUserTemplate";
        /// <summary>
        /// Holds the same string as SESSKEY_CURRENT_PORTAL_ID below, so both constants address one
        /// session entry, and a write through either one is visible through the other.
        /// </summary>
        public const string SESSKEY_USERS_CURR_PORTALID = "DNNMUMS_CurrentPortalID";
        public const string SESSKEY_CURR_TEMPLATE = "DNNMUMS_CurrentTemplate";
        public const string SESSKEY_COLUMNS_VIS = "DNNMUMS_VisibleColumns";
        public const string SESSKEY_SEARCH1FIELDS = "DNNMUMS_Search1Fields";
        public const string SESSKEY_SEARCH2FIELDS = "DNNMUMS_Search2Fields";
        public const string SESSKEY_SEARCH3FIELDS = "DNNMUMS_Search3Fields";
        public const string SESSKEY_SEARCH_CURR_PORTALID = "DNNMUMS_SearchCurrentPortalID";
        public const string SESSKEY_GLBSETT_CURR_PORTALID = "DNNMUMS_GlbSettCurrentPortalID";
        public const string SESSKEY_SEARCH_ORDER1 = "DNNMUMS_SearchOrder1";
        public const string SESSKEY_SEARCH_ORDER2 = "DNNMUMS_SearchOrder2";
        public const string SESSKEY_SEARCH_ORDER3 = "DNNMUMS_SearchOrder3";
        public const string SESSKEY_INCLUDE_ROLES = "DNNMUMS_IncludeRoles";
        public const string SESSKEY_EXCLUDE_ROLES = "DNNMUMS_ExcludeRoles";
        public const string SESSKEY_CHECKED_USERS = "DNNMUMS_CheckedUsers";
        public const string SESSKEY_CURRENT_PORTAL_ID = "DNNMUMS_CurrentPortalID";
        public const string SESSKEY_CURRENT_LOCALE = "DNNMUMS_CurrentLocale";
        public const string SESSKEY_CURRENT_TAB_ID = "DNNMUMS_CurrentTabID";
        public const string SESSKEY_CURRENT_USER_ID = "DNNMUMS_CurrentUserID";
        public const string SESSKEY_PERMISSIONS = "DNNMUMS_Permissions";
        public const string SESSKEY_NEW_USER_ROLES = "DNNMUMS_NewUserRoles";
        public const string SESSKEY_MAPPING_FIELDS = "DNNMUMS_MappingFields";
        public const string SESSKEY_MAPPING_FIELDS_TEMPLATE = "DNNMUMS_MappingFieldsTemplate";
        public const string SESSKEY_CURR_IMPORT = "DNNMUMS_CurrentImport";
        public const string SESSKEY_SEARCH_TEMPLATE_PERMISSION = "DNNMUMS_SearchTemplatePermission";
        public const string SESSKEY_IS_TRIAL = "DNNMUMS_IsTrial";
        public const string SS_LICENCE_STATUS = "DNNMUMS_LicenceStatus";

        /// <summary>
        /// Matches the folder segment in the ~/DesktopModules paths of this class.
        /// </summary>
        public const string MODULE_NAME = "ZalneLix.UMS";
        public const string DEF_TEMPLATE_NAME = "Default";
        public const string NEW_TEMPLATE_NAME = "newtemplate";
        public const int TRIAL_LIMIT = 5;

        public const string SETT_SEARCH_OPERATOR = "ZalneLix_UMS_SearchOperator";

        public const string PROFILE_PREFIX = "PROFILE";

        public const string EXPORT_DIR = "Export";

        public const string _c_pass_Not_Available = "N/A";

        #region Worker Tasks
        /// <summary>
        /// Task types and task statuses are single letters. "E" is both the export type and the
        /// error status, so a code can only be read correctly when it is known whether it is a type
        /// or a status.
        /// </summary>
        public const string _C_TASK_TYPE_EXPORT = "E";
        public const string _C_TASK_TYPE_IMPORT = "I";
        public const string _C_TASK_TYPE_DELETE = "D";
        public const string _C_TASK_TYPE_HARDDELETE = "H";

        public const string _C_TASKSTATUS_LOADINGDATA = "L";
        public const string _C_TASKSTATUS_INPROGRESS = "P";
        public const string _C_TASKSTATUS_SUCCESSFUL = "S";
        public const string _C_TASKSTATUS_ERROR = "E";

        public const int _c_ExportPackageSize = 30000;
        #endregion
        #region Export Templates

        /// <summary>
        /// Key names for the export template editor's state; unlike the session keys above, they
        /// carry no DNNMUMS_ prefix.
        /// </summary>
        public const string _c_UMSExportTemplateEditStep = "UMSExportTemplateEditStep";
        public const string _c_UMSExportTemplate = "UMSExportTemplate";
        public const string _c_UMSExportTemplateCurrPortalID = "UMSExportTemplateCurrPortalID";
        public const string _c_UMSExportTemplateEditMode = "UMSExportTemplateEditMode";
        #endregion

        public const string C_ACTIONSYMBOL_XMLTAG = "ZalneLix.QMActions.ActionSymbol";
        public const string C_ACTIONVERSION_XMLTAG = "ZalneLix.QMActions.ActionVersion";

        public const string _c_LicenseKeyFileName = "umslic.rgv";
        public const string _c_ZalneLix_UMS_License_Domains_Cache = "ZalneLix_UMS_License_Domains_Cache";
        public const int _c_ZalneLix_UMS_License_CacheTimeout = 15;
        public const string _c_ZalneLix_UMS_License_IsExpired_Cache = "ZalneLix_UMS_License_IsExpired_Cache";
        public const string _c_ZalneLix_UMS_License_NoOfDaysLeft_Cache = "ZalneLix_UMS_License_NoOfDaysLeft_Cache";
        public const string _c_ZalneLix_UMS_License_Feature_Cache = "ZalneLix_UMS_License_Feature_Cache";

        public const string _c_ZALNELIX_UMS_TabsPortalAlias_Cache = "ZALNELIX_UMS_TabsPortalAlias_Cache";

        /// <summary>
        /// These are keys only: each one names a setting, and the setting values themselves,
        /// including the FTP password, are not held in this class.
        /// </summary>
        public const string _c_Sett_ImportFileSelection = "ImportFileSelection";
        public const string _c_Sett_FTPHost = "FTPHost";
        public const string _c_Sett_FTPUsername = "FTPUsername";
        public const string _c_Sett_FTPPassword = "FTPPassword";
        public const string _c_Sett_FTPPath = "FTPPath";
        public const string _c_Sett_FTPFilename = "FTPFilename";
        public const string _c_Sett_FTPDeleteFile = "FTPDeleteFile";

        /// <summary>
        /// Two-letter codes that tell legacy import mapping templates apart from advanced ones; a
        /// comparison matches only these exact strings.
        /// </summary>
        public const string _c_Imp_MappingType_LegacyTemplates = "LT";
        public const string _c_Imp_MappingType_AdvancedTemplates = "AT";

        #region Logging and Audit
        public const string _c_EnableAuditTracking = "EnableAuditTracking";
        /// <summary>
        /// Ends with an underscore, as do the audit settings file names below, so each reads as a
        /// prefix that gets a suffix before it names a file.
        /// </summary>
        public const string _c_AuditTrackingFileName = "ImportRecByRec_";
        public const string _c_AuditTrackingFolder = "Logs";

        /// <summary>
        /// Audit settings are split into users, profile and roles, and each has a folder, a
        /// file-name prefix and a cache key. These nine members are mutable statics, not const.
        /// </summary>
        public static string _c_path_UsersAuditSettings = "~/DesktopModules/ZalneLix.UMS/Templates/Audit/Users/";
        public static string _c_path_ProfileAuditSettings = "~/DesktopModules/ZalneLix.UMS/Templates/Audit/Profile/";
        public static string _c_path_RolesAuditSettings = "~/DesktopModules/ZalneLix.UMS/Templates/Audit/Roles/";
        public static string _c_file_UsersAuditSettings = "UsersAuditSettings_";
        public static string _c_file_ProfileAuditSettings = "ProfileAuditSettings_";
        public static string _c_file_RolesAuditSettings = "RolesAuditSettings_";
        public static string _c_Cache_UsersAudit = "Cache_UsersAudit";
        public static string _c_Cache_RolesAudit = "Cache_RolesAudit";
        public static string _c_Cache_ProfileAudit = "Cache_ProfileAudit";

        #endregion

        public const string _c_ImportBackupsFolder = "ImportBackups";

        /// <summary>
        /// A mutable static rather than a const, unlike the ImportBackups folder name above it.
        /// </summary>
        public static string _c_CONFIGURATION_FOLDERNAME = "Config";
    }
}
