/*
 * Holds the constants the module shares: request parameter names, action symbols and their
 * parameter keys, schedule setting codes, default settings, licence cache keys and file names.
 * Stored action parameter lists begin with the symbol and version tags, which record the action
 * that wrote them, and editors compare against these values when reading the lists back.
 */
using DotNetNuke.Common;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.QueryManager
{
    #region Consts class
    /// <summary>
    /// Consts class is used to store constants that are used throughout the ZalneLix.QueryManager module.
    /// </summary>
    public abstract class Consts
    {
        #region Base Module Constants
        /// <summary>
        /// Request parameter names that the edit views read their ids from.
        /// </summary>
        public const string C_QueryID = "QueryId";
        public const string C_ActionQueryID = "ActionQueryId";

        //Actions
        public const string C_ActionNoActionSymbol = "NOACTION";
        /// <summary>
        /// Symbols are written into saved parameter lists and compared with them later, so changing
        /// one stops previously saved parameters from matching.
        /// </summary>
        public const string C_ActionRolesSymbol = "ROLES";
        public const string C_ActionEmailSymbol = "EMAIL";
        public const string C_ActionDeleteUserSymbol = "DELETEUSER";
        
        /// <summary>
        /// Names reserved for the header entries of a parameter list; readers skip entries with
        /// these names, so an action parameter must not use them.
        /// </summary>
        public const string C_ActionSymbol_XmlTag = "ZalneLix.QMActions.ActionSymbol";
        public const string C_ActionVersion_XmlTag = "ZalneLix.QMActions.ActionVersion";

        /// <summary>
        /// Version written next to each action's parameters. The roles editor writes its version
        /// but does not check it when reading.
        /// </summary>
        public const string C_ActionNoAction_Version = "1";

        public const string C_ActionRoles_Version = "1";
        
        public const string C_ActionEmail_Version = "1";
        /// <summary>
        /// Parameter names for the email action's settings.
        /// </summary>
        public const string C_ActionEmail_ToAddress = "ToAddress";
        public const string C_ActionEmail_CcAddress = "CcAddress";
        public const string C_ActionEmail_BccAddress = "BccAddress";
        public const string C_ActionEmail_FromAddress = "FromAddress";
        public const string C_ActionEmail_Subject = "Subject";
        public const string C_ActionEmail_EmailBody = "EmailBody";
        
        public const string C_ActionDeleteUser_Version = "1";
        /// <summary>
        /// Parameter names for the delete-user action's options.
        /// </summary>
        public const string C_ActionDeleteUser_Notify = "Notify";
        public const string C_ActionDeleteUser_DeleteAdmin = "DeleteAdmin";
        
        public const string C_DateStart = "DateStart";
        public const string C_DateEnd = "DateEnd";

        public const string C_ScheduleKind = "ScheduleKind";
        /// <summary>
        /// One-letter codes for the schedule kinds: run once, run on chosen days of the week, or
        /// repeat.
        /// </summary>
        public const string C_ScheduleKind_Once = "O";
        public const string C_ScheduleKind_DaysOfWeek = "D";
        public const string C_ScheduleKind_Repeat = "R";
        public const string C_DaysOfWeek = "DaysOfWeek";
        public const string C_RepeatValue = "RepeatValue";
        public const string C_RepeatUnit = "RepeatUnit";
        /// <summary>
        /// Unit codes for repeat intervals; minutes use "mi" so they stay distinct from months,
        /// "m".
        /// </summary>
        public const string C_RepeatMinutes = "mi";
        public const string C_RepeatHours = "h";
        public const string C_RepeatDays = "d";
        public const string C_RepeatWeeks = "w";
        public const string C_RepeatMonths = "m";
        public const string C_RepeatYears = "y";

        public const string C_EmailForErrorsNotify = "EmailForErrorsNotify";

        public const string C_ExceptionToken = "{%EXCEPTION%}";
        #endregion

        /// <summary>
        /// Default value for each setting key, keyed by the setting name constants above.
        /// </summary>
        public static Dictionary<string, string> _c_Sett_Default_Values = new Dictionary<string, string>()
        {
            { C_EmailForErrorsNotify, "" }
        };
        #region License constants
        //Cache keys
        public const string _c_ZalneLix_QueryManager_License_IsExpired_Cache = "ZalneLix_QueryManager_License_IsExpired_Cache";
        public const string _c_ZalneLix_QueryManager_License_Trial_Guid = "985d6fc4-2252-427d-abbf-147d0c7f9a35";
        public const int _c_ZalneLix_QueryManager_License_CacheTimeout = 15;
        public const string _c_ZalneLix_QueryManager_License_Domains_Cache = "ZalneLix_QueryManager_License_Domains_Cache";

        /// <summary>
        /// Cache keys for licence and portal alias data.
        /// </summary>
        public const string _c_ZALNELIX_QueryManager_TabsPortalAlias_Cache = "ZALNELIX_QueryManager_TabsPortalAlias_Cache";
        public const string _c_ZalneLix_QueryManager_License_NoOfDaysLeft_Cache = "ZalneLix_QueryManager_License_NoOfDaysLeft_Cache";

        //Folders
        public const string _c_CONFIGURATION_FOLDERNAME = "Config";

        /// <summary>
        /// File name of the licence key file.
        /// </summary>
        public const string _c_LicenseKeyFileName = "qmmaplic.rgv";


        #endregion
    }
    #endregion
}
