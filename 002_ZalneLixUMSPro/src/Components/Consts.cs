/*
 * Central store of string keys, virtual paths and code letters shared across the module, so every
 * caller reads and writes settings, cache entries, session values and files under the same names.
 * Template folders are app-relative virtual paths that callers turn into disk paths, while the
 * setting, cache and task constants are plain keys or single-letter codes compared by value.
 * Fields marked const are copied into callers at compile time, whereas the static string fields
 * are read at run time and can be reassigned by any code in the process.
 */
using System.Collections.Generic;
using System.Web;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// Holds only constants and static fields, so it carries no per-instance state.
    /// </summary>
    public class Consts


    {
        /// <summary>
        /// Only the key name is defined here; the setting's value is stored and read elsewhere
        /// under this key.
        /// </summary>
        public const string _c_GlobaSett_InternalKey = "InternalKey";


        /// <summary>
        /// Each template folder begins with "~/", so it has to be mapped to a disk path (for
        /// example with Server.MapPath) before any file access, and each ends with a slash.
        /// </summary>
        public static string _path_Templates_Email = "~/DesktopModules/ZalneLix.UMS_Pro/Templates/Email/";
        public static string _path_Templates_AccountInfo = "~/DesktopModules/ZalneLix.UMS_Pro/Templates/AccountInfo/";
        public static string _path_Templates_ImportEmail = "~/DesktopModules/ZalneLix.UMS_Pro/Templates/ImportEmail/";
        public static string _path_Templates_PasswordReset = "~/DesktopModules/ZalneLix.UMS_Pro/Templates/PasswordResetEmail/";
        public static string _c_path_UsersAuditSettings = "~/DesktopModules/ZalneLix.UMS_Pro/Templates/Audit/Users/";
        public static string _c_path_ProfileAuditSettings = "~/DesktopModules/ZalneLix.UMS_Pro/Templates/Audit/Profile/";
        public static string _c_path_RolesAuditSettings = "~/DesktopModules/ZalneLix.UMS_Pro/Templates/Audit/Roles/";

        /// <summary>
        /// These file-name prefixes end in an underscore, so whatever suffix a caller appends
        /// follows the underscore directly.
        /// </summary>
        public static string _c_file_UsersAuditSettings = "UsersAuditSettings_";
        public static string _c_file_ProfileAuditSettings = "ProfileAuditSettings_";
        public static string _c_file_RolesAuditSettings = "RolesAuditSettings_";

        /// <summary>
        /// Three distinct cache keys keep the users, roles and profile audit data in separate cache
        /// entries.
        /// </summary>
        public static string _c_Cache_UsersAudit = "Cache_UsersAudit";
        public static string _c_Cache_RolesAudit = "Cache_RolesAudit";
        public static string _c_Cache_ProfileAudit = "Cache_ProfileAudit";

        /// <summary>
        /// EupPortalPrefix ends in an underscore and serves as a prefix. The three UMSPro_ keys
        /// also index _defaultModuleSettings below, so renaming one of them changes the default
        /// lookup too.
        /// </summary>
        public const string _c_GlobaSett_EupPortalPrefix = "EUP_Portal_";
        public const string _c_GlobaSett_CustomUPEnabled = "UMSPro_CustomUPEnabled";
        public const string _c_GlobaSett_CustomUPTableName = "UMSPro_CustomUPTableName";
        public const string _c_GlobaSett_UsersTabOpenByDefault = "UMSPro_UsersTabOpenByDefault";

        /// <summary>
        /// Defaults keyed by the setting names above: the custom profile table is off and named
        /// "VApp_UserProfile", and the users tab starts closed. Values are stored as text such as
        /// "false", so callers must parse them rather than compare them to a bool. The dictionary
        /// is static and mutable, so an entry changed at run time affects every later reader in the
        /// process.
        /// </summary>
        public static Dictionary<string,string> _defaultModuleSettings = new Dictionary<string, string>()
        {
            { _c_GlobaSett_CustomUPEnabled, "false" },
            { _c_GlobaSett_CustomUPTableName, "VApp_UserProfile" },
            { _c_GlobaSett_UsersTabOpenByDefault, "false" },
        };

        /// <summary>
        /// The value "UserId" differs only in letter case from ConstsDB.USER_ID ("UserID"), so the
        /// two match only where keys are compared case-insensitively.
        /// </summary>
        public const string _c_Url_UserId = "UserId";

        /// <summary>
        /// There is one list-template setting name for each content kind, and each string is the
        /// constant's own name without the _c_Sett_ prefix.
        /// </summary>
        public const string _c_Sett_DefaultPortalsListTemplate = "DefaultPortalsListTemplate";
        public const string _c_Sett_DefaultSummaryTemplate = "DefaultSummaryTemplate";
        public const string _c_Sett_DefaultSummaryMostPopularContentTemplate = "DefaultSummaryMostPopularContentTemplate";
        public const string _c_Sett_DefaultFilesListTemplate = "DefaultFilesListTemplate";
        public const string _c_Sett_DefaultProjectTasksListTemplate = "DefaultProjectTasksListTemplate";
        public const string _c_Sett_DefaultLinksListTemplate = "DefaultLinksListTemplate";
        public const string _c_Sett_DefaultPeopleListTemplate = "DefaultPeopleListTemplate";
        public const string _c_Sett_DefaultSlidersListTemplate = "DefaultSlidersListTemplate";
        public const string _c_Sett_DefaultCXListTemplate = "DefaultCXListTemplate";
        public const string _c_Sett_DefaultHistoryListTemplate = "DefaultHistoryListTemplate";
        public const string _c_Sett_DefaultNewsListTemplate = "DefaultNewsListTemplate";
        public const string _c_Sett_DefaultArticleListTemplate = "DefaultArticleListTemplate";
        public const string _c_Sett_DefaultEventListTemplate = "DefaultEventListTemplate";

        public const string _c_Sett_DefaultResultCommentsTemplate = "DefaultResultCommentsTemplate";

        /// <summary>
        /// These are the edit-template counterparts of the list keys above, each ending in
        /// EditTemplate instead of ListTemplate.
        /// </summary>
        public const string _c_Sett_DefaultFilesEditTemplate = "DefaultFilesEditTemplate";
        public const string _c_Sett_DefaultProjectTasksEditTemplate = "DefaultProjectTasksEditTemplate";
        public const string _c_Sett_DefaultLinksEditTemplate = "DefaultLinksEditTemplate";
        public const string _c_Sett_DefaultPeopleEditTemplate = "DefaultPeopleEditTemplate";
        public const string _c_Sett_DefaultSlidersEditTemplate = "DefaultSlidersEditTemplate";
        public const string _c_Sett_DefaultCXEditTemplate = "DefaultCXEditTemplate";
        public const string _c_Sett_DefaultHistoryEditTemplate = "DefaultHistoryEditTemplate";
        public const string _c_Sett_DefaultNewsEditTemplate = "DefaultNewsEditTemplate";
        public const string _c_Sett_DefaultArticleEditTemplate = "DefaultArticleEditTemplate";
        public const string _c_Sett_DefaultEventEditTemplate = "DefaultEventEditTemplate";

        /// <summary>
        /// Has the same value as ConstsDB.PROFILE.
        /// </summary>
        public const string PROFILE_PREFIX = "PROFILE";

        public const string EXPORT_DIR = "Export";
        public const string EXPORT_EXCEPTIONS = "Exceptions";
        /// <summary>
        /// Task type codes and task status codes are single letters. "E" is both the export type
        /// and the error status, so a code must only be compared within its own group.
        /// </summary>
        public const string _C_TASK_TYPE_EXPORT = "E";
        public const string _C_TASK_TYPE_IMPORT = "I";
        public const string _C_TASK_TYPE_DELETE = "D";
        public const string _C_TASK_TYPE_HARDDELETE = "H";
        public const string _C_TASKSTATUS_LOADINGDATA = "L";
        public const string _C_TASKSTATUS_INPROGRESS = "P";
        public const string _C_TASKSTATUS_SUCCESSFUL = "S";
        public const string _C_TASKSTATUS_ERROR = "E";

        public const string _C_SELECTEDTAB = "SelectedTab";

        public const string _C_TASKEXCEPTIONINFO = "TaskExceptionInfo";

        public const string _C_TASKID = "TaskId";

        /// <summary>
        /// Literal "N/A" text used as the password value.
        /// </summary>
        public const string _c_pass_Not_Available = "N/A";

        public const int _c_ExportPackageSize = 30000;

        /// <summary>
        /// Four separate keys that share the UMSExportTemplate stem; setting one does not set the
        /// others.
        /// </summary>
        public const string _c_UMSExportTemplateEditStep = "UMSExportTemplateEditStep";
        public const string _c_UMSExportTemplate = "UMSExportTemplate";
        public const string _c_UMSExportTemplateCurrPortalID = "UMSExportTemplateCurrPortalID";
        public const string _c_UMSExportTemplateEditMode = "UMSExportTemplateEditMode";

        /// <summary>
        /// The export and import template folders are const, unlike the static template paths
        /// above.
        /// </summary>
        public const string _path_Templates_Export = "~/DesktopModules/ZalneLix.UMS_Pro/Templates/Export/";
        public const string _path_Templates_Import = "~/DesktopModules/ZalneLix.UMS_Pro/Templates/Import/";
        /// <summary>
        /// This path points under ZalneLix.UMS rather than ZalneLix.UMS_Pro, unlike the other
        /// template folders.
        /// </summary>
        public static string _path_Templates_MappingEx = "~/DesktopModules/ZalneLix.UMS/Templates/MappingImportEx/";

        /// <summary>
        /// Two-letter codes for the import mapping type, compared as plain strings.
        /// </summary>
        public const string _c_Imp_MappingType_LegacyTemplates = "LT";
        public const string _c_Imp_MappingType_AdvancedTemplates = "AT";

        public const string _c_Cache_ImportTaskInfo = "ImportTaskInfo";
        public const string _c_ZALNELIX_UMS_TabsPortalAlias_Cache = "ZALNELIX_UMS_TabsPortalAlias_Cache";
        public const string _c_ImportBackupsFolder = "ImportBackups";
        /// <summary>
        /// This file-name prefix also ends in an underscore, so a suffix can be appended to it
        /// directly.
        /// </summary>
        public const string _c_AuditTrackingFileName = "ImportRecByRec_";
        public const string _c_AuditTrackingFolder = "Logs";


        public const string SESSKEY_IS_TRIAL = "EVNEFEN_IsTrial";
        public const int TRIAL_LIMIT = 5;
        /// <summary>
        /// Unlike the other template paths, this one starts with "/" rather than "~/", so it is
        /// rooted at the site root instead of the application root. It ends at the shared Templates
        /// folder rather than at a subfolder.
        /// </summary>
        public const string _c_path_Import_Schema = "/DesktopModules/ZalneLix.UMS_Pro/Templates/";
    }


}
