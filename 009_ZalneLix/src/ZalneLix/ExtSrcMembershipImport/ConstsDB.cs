/*
 * Holds string constants for the import module: stored procedure names, column and parameter
 * names, element names for an XML backup, mode codes sent to procedures, and raw SQL for a
 * replication trigger. The class is abstract and contains only const members, so it is never
 * instantiated and callers refer to the values through the type name. The trigger SQL contains
 * {databaseOwner} and {objectQualifier} tokens, which must be replaced with the installation's
 * owner and table prefix before the text is executed.
 */
namespace ZalneLix.ExtSrcMembershipImport
{
    public abstract class ConstsDB
    {
        //
        // Const struct ******************************
        //
        public const string SP_IMPORT = "ITSCS_UM_Import";


        //Sp for import
        public const string SP_IMPORT_ADD_USERS = "ITSCS_UM_Import_AddUsers";
        public const string SP_IMPORT_ADD_ROLES = "ITSCS_UM_Import_AddRoles";
        public const string SP_IMPORT_ADD_USER_ROLES = "ITSCS_UM_Import_AddUserRoles";

        public const string SP_EXPORT_GET_DATA = "ITSCS_UM_Export_GetData";



        //For import
        public const string USER_ID = "UserID";
        /// <summary>
        /// Same text as COLUMN_ROLES_ROLE_ID; changing one of them does not change the other.
        /// </summary>
        public const string ROLE_ID = "RoleID";

        public const string IMPORT_TYPE = "ImportType";

        public const string IMPORT_EXISTS_AS_NEW = "ImportExistsAsNew";
        public const string SUFFIX_FOR_EXISTS = "SuffixForExists";

        public const string USERS_ADDED = "UsersAdded";
        public const string USERS_COPIED = "UsersCopied";
        public const string USERS_IMPORTED = "UsersImported";

        public const string ROLES_ADDED = "RolesAdded";
        public const string IMPORTED_USER_ID = "ImportedUserID";

        public const string KEY_TO_ENCRYPT_BACKUP = "BACKUP_KEY_PLACEHOLDER";

        //for xml backup
        public const string DNN_BACKUP = "DNN_BACKUP";
        /// <summary>
        /// Element names for the XML backup; a reader of the backup must use exactly the same
        /// strings.
        /// </summary>
        public const string USERS = "USERS";
        public const string USER = "USER";
        public const string ROLES = "ROLES";
        public const string ROLE = "ROLE";
        public const string USER_ROLES = "USER_ROLES";
        public const string USER_ROLE = "USER_ROLE";

        //import parameters

        public const string USERS_XML = "UsersXML";
        public const string ROLES_XML = "RolesXML";
        public const string USER_ROLES_XML = "UserRolesXML";
        public const string ADDITIONAL_ROLES_XML = "AdditionalRolesXML";

        public const string CHECK_USERS = "CheckUsers";
        public const string CHECK_ROLES = "CheckRoles";

        public const string MODE = "Mode";
        /// <summary>
        /// This is a value for the MODE parameter, not a parameter name like the constants around
        /// it.
        /// </summary>
        public const string USER_ONE_BY_ONE = "USER_ONE_BY_ONE";


        //Users
        public const string SP_USERS_GET_ALL = "ITSCS_UM_Users_Get_All";
        public const string SP_USERS_GET_ONE = "ITSCS_UM_Users_Get_One";

        public const string COLUMN_USERS_USER_NAME = "UserName";
        /// <summary>
        /// Same text as USER_ID above; the two are separate constants that only happen to match.
        /// </summary>
        public const string COLUMN_USERS_USER_ID = "UserID";
        public const string COLUMN_USERS_USER_FULL_NAME = "FullName";

        public const string COLUMN_USERS_FIRST_NAME = "FirstName";
        public const string COLUMN_USERS_LAST_NAME = "LastName";
        public const string COLUMN_USERS_EMAIL = "Email";
        public const string COLUMN_USERS_NAME = "Name";
        public const string COLUMN_USERS_PASSWORD = "Password";

        public const string COLUMN_USERS_ADMIN_OF_PORTAL = "AdminOfPortal";
        public const string COLUMN_USERS_ADMIN_OF_ANY_PORTAL = "AdminOfAnyPortal";

        //Users Roles
        public const string SP_USERS_ROLES_UPDATE_USERS_ROLES = "ITSCS_UM_UsersRoles_UpdateUsersRoles";
        public const string SP_USERS_ROLES_UPDATE_USER_ROLES = "ITSCS_UM_UsersRoles_UpdateUserRoles";

        /// <summary>
        /// Same text as COLUMN_ROLES_ROLES, but the two are independent constants.
        /// </summary>
        public const string USERS_ROLES_ROLES = "Roles";

        public const string USERS_ROLES_UPDATE_MODE_ADD = "ADD";
        /// <summary>
        /// The code sent is the abbreviation UPD, not the full word.
        /// </summary>
        public const string USERS_ROLES_UPDATE_MODE_UPDATE_EXPIRY_DATE = "UPD";
        public const string USERS_ROLES_UPDATE_MODE_REMOVE = "REMOVE";
        public const string USERS_ROLES_UPDATE_MODE_EXPORT = "EXPORT";
        /// <summary>
        /// Same text as ROLES_MODE_DELETE, and USERS_ROLES_UPDATE_MODE_ADD matches ROLES_MODE_ADD;
        /// each pair is kept separately.
        /// </summary>
        public const string USERS_MODE_DELETE = "DELETE";        

        /// <summary>
        /// Same text as COLUMN_ROLES_EXPIRY_DATE.
        /// </summary>
        public const string USER_ROLES_EXPIRY_DATE = "ExpiryDate";
        public const string USERS_ROLES_ADMIN_ROLE_OF_PORTAL = "AdministratorRoleOfPortal";


        //Roles
        public const string SP_ROLES_GET_ALL = "ITSCS_UM_Roles_Get_All";
        public const string SP_ROLES_ADD_TO_PORTALS = "ITSCS_UM_Roles_AddToPortals";
        public const string SP_ROLES_GET_ONE = "ITSCS_UM_Roles_GetOne";
        public const string SP_ROLES_ADD_NOT_EXISTS = "ITSCS_UM_Roles_AddNotExists";


        public const string COLUMN_ROLES_ROLE_NAME = "RoleName";
        public const string COLUMN_ROLES_ROLE_ID = "RoleID";

        public const string COLUMN_ROLES_ROLES = "Roles";
        public const string COLUMN_ROLES_EXPIRY_DATE = "ExpiryDate";

        public const string ROLES_MODE_ADD = "ADD";
        public const string ROLES_MODE_DELETE = "DELETE";
        public const string ROLES_MODE_COPY = "COPY";

        //Portals
        public const string COLUMN_PORTALS_PORTAL_ID = "PortalID";
        public const string COLUMN_PORTALS_PORTAL_NAME = "PortalName";
        public const string COLUMN_PORTALS_PORTAL_ALIAS = "PortalAlias";        

        public const string SP_PORTALS_GET_ALL = "ITSCS_UM_Portals_GetAll";

        /// <summary>
        /// A shorter column name that is distinct from PortalID; the result set must use this exact
        /// text for lookups by it to match.
        /// </summary>
        public const string COLUMN_PORTALS_PORTAL_ID_SHORTCUT = "PortID";
        public const string COLUMN_USER_PORTALS_AUTHORIZED = "Authorized";

        //Replication
        public const string SP_REPLICATE_ALL = "ITSCS_UM_ReplicateAll";
        /// <summary>
        /// Returns a single bit column: 1 if sysobjects holds a trigger of that name, else 0. The
        /// trigger name must be spelled exactly as in the drop and create strings below, or the
        /// check and the scripts will refer to different objects.
        /// </summary>
        public const string SQL_EXISTS_TRIGGER_REPLICATION = "IF EXISTS (SELECT name " +
			" 			 FROM   sysobjects " +
			" 			WHERE  name = N'ITSCS_UM_Tigger_ReplicationUsersPortals' " +
			" 			  AND " +
			" 	  type = 'TR') " +
			" 	SELECT CAST(1 AS BIT) ELSE " +
			" 	SELECT CAST(0 AS BIT)";

        /// <summary>
        /// Drops the trigger only if it exists, so it can be run when none is installed; the owner
        /// and qualifier tokens are left as literal text for the caller to substitute.
        /// </summary>
        public const string SQL_DELETE_TRIGGER_REPLICATION = "IF EXISTS (SELECT name FROM   sysobjects WHERE  name = N'ITSCS_UM_Tigger_ReplicationUsersPortals' AND 	  type = 'TR') " +
			" DROP Trigger {databaseOwner}{objectQualifier}ITSCS_UM_Tigger_ReplicationUsersPortals";


        /// <summary>
        /// The trigger fires on inserts into UserPortals and does its work only when exactly one
        /// row was inserted; e.g., a bulk insert of 5 rows leaves it doing nothing. It reads the
        /// inserted row and adds a UserPortals row for the user in every portal that has none for
        /// them, copying the Authorized and date values. Then, for each portal that has an
        /// auto-assignment role and some role the user is not in, it inserts the lowest
        /// auto-assignment RoleID with a null ExpiryDate and IsTrialUsed 0. DISTINCT collapses the
        /// repeated rows that the role join yields per portal.
        /// </summary>
        public const string SQL_ADD_TRIGGER_REPLICATION = "CREATE TRIGGER {databaseOwner}{objectQualifier}ITSCS_UM_Tigger_ReplicationUsersPortals ON {databaseOwner}{objectQualifier}UserPortals FOR INSERT AS " +
			" IF(SELECT COUNT(*) FROM Inserted) = 1 " +
			" BEGIN " +
            " 	DECLARE " + 
			" 		@UserID int, " +
			" 		@PortalID int, " +
			" 		@Authorized bit, " +
			" 		@CreatedDate datetime, " +
			" 		@LastLoginDate datetime " +
			" 	SELECT @UserID = UserId, " +
			" 		@PortalID = PortalId, " +
			" 		@Authorized = Authorized, " +
			" 		@CreatedDate = CreatedDate, " +
			" 		@LastLoginDate = LastLoginDate " +
            " 	FROM Inserted  " +
        " IF EXISTS( " +
        " SELECT 1 FROM UserPORTALS " +
        " WHERE PortalId = @PortalID AND USERID = @UserID ) " +
        "   BEGIN " +
        "     INSERT INTO UserPortals (UserID, PortalID, Authorized, CreatedDate, LastLoginDate) " +
        "       SELECT @UserID, P.PortalID, @Authorized, @CreatedDate, @LastLoginDate " +
        "       FROM Portals P LEFT JOIN UserPortals UP ON UP.PortalId = P.PortalID AND UP.UserId = @UserID " +
        "       WHERE UP.PortalId IS NULL " +
        "     INSERT INTO UserRoles(UserID, RoleID, ExpiryDate, IsTrialUsed ) " +
        "       SELECT DISTINCT @UserID, " +
        "       (SELECT min(R.RoleID) FROM Roles R WHERE R.PortalId = P.PortalId AND R.AutoAssignment=1), null, 0 " +
        "       FROM Portals P " +
        "       LEFT JOIN Roles RR ON RR.PortalId = P.PortalId " +
        "       LEFT JOIN UserRoles UR ON UR.RoleId = RR.RoleId " +
        "       AND UR.UserId = @UserID " +
        "       WHERE UR.UserId IS NULL " +
        "         AND (SELECT min(R.RoleID) FROM Roles R WHERE R.PortalId = P.PortalId AND R.AutoAssignment=1) IS NOT NULL " +
        "   END " +

		" END"
        ;


 
	     
    }
}
