/*
 * Gives a user-management module on DotNetNuke its SQL Server data access. Most public methods
 * call one stored procedure whose full name is the database owner, then the object qualifier, then
 * the procedure name; the constructor reads all three from the "data" provider configuration.
 * Short calls hand their arguments by position to SqlHelper. Calls that carry binary files, paged
 * searches with output counts, or export tables build an explicit SqlCommand and run it through
 * runCommand, which returns a reader over a buffered table. Before sending, DotNetNuke null
 * sentinels, zero ids and empty strings are turned into DBNull, and GetCommand and Command share
 * the _command field.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Microsoft.ApplicationBlocks.Data;            
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace ZalneLix.UMS.DAL
{

    /// <summary>
    /// Each stored procedure name is built from the owner and qualifier that the constructor reads
    /// once per instance, so both must be set before any method here runs.
    /// </summary>
    public class SqlDataProvider : DataProvider	
    {
        #region "public functions/providers"

        /// <summary>
        /// Builds a stored-procedure command named owner + qualifier + procedureName, for example
        /// "dbo." + "dnn_" + "ZalneLix_UMS_SearchUsers". No connection is attached, because
        /// runCommand supplies the connection string itself. The command is also stored in
        /// _command, so each call replaces the one Command() hands out.
        /// </summary>
        public override SqlCommand GetCommand(string procedureName)
        {
            _command = new SqlCommand();
            _command.CommandText = this.DatabaseOwner + this.ObjectQualifier + procedureName;
            _command.CommandType = CommandType.StoredProcedure;
            return _command;
        }


        /// <summary>
        /// Returns whichever command the last GetCommand call on this instance built, including the
        /// ones that SearchUsers and the audit searches build. Before any GetCommand call this
        /// returns null.
        /// </summary>
        public override SqlCommand Command()
        {
            return _command;
        }

        /// <summary>
        /// Runs a command built here on the site's database through SqlHelper (SQL Server is not at hand: its
        /// stand-in runs it); the command's output parameters get the procedure's values. Its rows come back as a
        /// reader over a detached table.
        /// </summary>
        private IDataReader runCommand(SqlCommand command)
        {
            // SqlHelper.ExecuteDataset takes a SqlParameter array, so the collection is copied
            // into an array sized to its count. These are the same parameter objects, so output
            // values written to them can be read back from the command afterward.
            SqlParameter[] parameters = new SqlParameter[command.Parameters.Count];
            command.Parameters.CopyTo(parameters, 0);
            // ExecuteDataset opens its own connection from ConnectionString and reads every row
            // into memory before returning. The returned reader therefore needs no open
            // connection.
            DataSet result = SqlHelper.ExecuteDataset(this.ConnectionString, command.CommandType, command.CommandText, parameters);
            // A procedure that returns no result set gets an empty DataTable, so callers get a
            // reader that reads no rows instead of an index error. When a procedure returns
            // several result sets, only the first one is exposed.
            return (result.Tables.Count == 0 ? new DataTable() : result.Tables[0]).CreateDataReader();
        }

        /// <summary>
        /// Null.GetNull swaps the DotNetNuke null sentinel of the field's type (for dates,
        /// Null.NullDate) for DBNull.Value, so the procedure receives SQL NULL. Other values pass
        /// through unchanged.
        /// </summary>
        private object GetNull(object Field)
        {
            return Null.GetNull(Field, DBNull.Value);
        }


        /// <summary>
        /// Returns a new, unopened SqlConnection on the same database, with its connection timeout
        /// forced to mConnectionTimeOut. The caller opens and disposes it.
        /// </summary>
        public override IDbConnection GetConnection()
        {
            string conn = this.ConnectionString;
            // Splits the connection string into its "key=value" segments on ";" so that each one
            // can be tested for a timeout key.
            string[] pConn = conn.Split(new char[] { ';' });
            conn = "";
            bool timeOutFound = false;

            for (int i = 0; i < pConn.Length; i++)
            {
                // ToUpper makes the test case-insensitive, so "Connect Timeout=15" and "connection
                // timeout=30" both match. Every matching segment is replaced with the fixed value.
                if (pConn[i].ToUpper().IndexOf("TIMEOUT") > -1)
                {
                    pConn[i] = "Connection Timeout = " + mConnectionTimeOut.ToString();
                    timeOutFound = true;
                }
                // Each segment is re-added with a trailing ";". For example,
                // "Server=a;Database=b;Connect Timeout=30" becomes "Server=a;Database=b;Connection
                // Timeout = 500;".
                conn = conn + pConn[i] + ";";
            }

            // When no segment named a timeout, one is appended. For example, "Server=a;Database=b"
            // becomes "Server=a;Database=b;Connection Timeout = 500".
            if (!timeOutFound)
            {
                conn = conn + "Connection Timeout = " + mConnectionTimeOut.ToString();
            }

            return new SqlConnection(conn);
        }


        /// <summary>
        /// SqlHelper.ExecuteNonQuery(connectionString, spName, values) looks up the procedure's
        /// parameters and assigns the values by position. In this and every wrapper like it, the
        /// argument order must match the order of the procedure's parameters, not their names.
        /// </summary>
        public override void AddUserToPortal(int userID, int portalID)
        {
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_MLSP_AddUserToPortal", userID, portalID);
        }
        /// <summary>
        /// Takes the same user and portal pair as AddUserToPortal, in the same order.
        /// </summary>
        public override void DeleteUserFromPortal(int userID, int portalID)
        {
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_MLSP_DeleteUserFromPortal", userID, portalID);
        }
        /// <summary>
        /// The new name goes in as the second value, after the role id.
        /// </summary>
        public override void UpdateRoleName(int roleID, string roleName)
        {
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_MLSP_UpdateRoleName", roleID, roleName);
        }
        /// <summary>
        /// The date is sent as given. Unlike ZalneLix_UMS_ImportUserRolesAdd, a Null.NullDate here
        /// is not turned into DBNull.
        /// </summary>
        public override void UpdateExpireDate(int userRoleID, DateTime newDate)
        {
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_MLSP_UpdateExpireDate", userRoleID, newDate);
        }
        public override DateTime GetLastModifiedDate(int userId)
        {
            // ExecuteScalar returns the first column of the first row. Convert.ToDateTime turns a
            // missing row (null) into DateTime.MinValue, and throws InvalidCastException if the
            // column holds DBNull.
            return Convert.ToDateTime(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_GetLastModifiedDate", userId));
        }
        

        public override void RenameUser(int PortalId, int UserId, string NewUsername)
        {
            // The object qualifier is passed a second time, as the last argument, so the procedure
            // receives the table prefix as data as well as in its own name.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_RenameUser", PortalId, UserId, NewUsername, this.ObjectQualifier);
        }


        /// <summary>
        /// Runs the paged user search. Up to three name/value/profile/operator criteria are joined
        /// by mainoperator, results are ordered by up to three columns in the given direction, and
        /// role filtering uses the include and exclude lists. The method turns the user ids in the
        /// result into UserInfo objects and writes the total match count into recordcount.
        /// </summary>
        public override ArrayList SearchUsers(int portalId,
                                            string search1name, string search1value, int search1profile, string search1operator,
                                            string search2name, string search2value, int search2profile, string search2operator,
                                            string search3name, string search3value, int search3profile, string search3operator,
                                            string mainoperator,
                                            int page, int size,
                                            string order1, string order2, string order3, string direction, ref  int recordcount, string includeRoles, string excudeRoles)
        {
            // GetCommand also stores this command in _command, so Command() returns the search
            // command after this call.
            SqlCommand myCommand = this.GetCommand(StoreProcNameUDM_GetUsers);

            // Each name is "@" plus one of the constants below, for example "@portalid". For Int
            // parameters the size argument has no effect, because Int has a fixed length.
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_PortalID, SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, portalId));
            // For input strings, the NVarChar size caps what is sent: a search value longer than
            // 50 characters reaches the procedure cut to its first 50.
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search1name, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, search1name));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search1value, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, search1value));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search1profile, SqlDbType.Int, 1, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, search1profile));
            // Operator parameters hold at most 4 characters. A value such as "like" fits, and
            // anything longer is cut.
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search1operator, SqlDbType.NVarChar, 4, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, search1operator));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search2name, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, search2name));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search2value, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, search2value));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search2profile, SqlDbType.Int, 1, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, search2profile));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search2operator, SqlDbType.NVarChar, 4, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, search2operator));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search3name, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, search3name));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search3value, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, search3value));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search3profile, SqlDbType.Int, 1, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, search3profile));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search3operator, SqlDbType.NVarChar, 4, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, search3operator));
            // mainoperator shares the 4-character limit that the per-criterion operators have.
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_mainoperator, SqlDbType.NVarChar, 4, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, mainoperator));
            // page and size are sent unchanged. How they select rows is up to the procedure.
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Page, SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, page));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Size, SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, size));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Order1, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, order1));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Order2, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, order2));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Order3, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, order3));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Direction, SqlDbType.NVarChar, 4, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, direction));
            // recordcount starts as DBNull and is InputOutput, so the procedure can write back the
            // total number of matching users across all pages, not just this page.
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_RecordCount, SqlDbType.Int, 100, ParameterDirection.InputOutput, false, 0, 0, "", DataRowVersion.Proposed, DBNull.Value));                        
            // The include and exclude role lists may each be up to 200 characters before being
            // cut.
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_IncludeRoles, SqlDbType.NVarChar, 200, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, includeRoles));
            myCommand.Parameters.Add(new SqlParameter("@" + ColumnName_Users_ExcludeRoles, SqlDbType.NVarChar, 200, ParameterDirection.Input, true, 0, 0, "", DataRowVersion.Proposed, excudeRoles));

            // runCommand buffers the whole page in memory before the loop starts.
            IDataReader dr = runCommand(myCommand);
            ArrayList al = new ArrayList();
            DotNetNuke.Entities.Users.UserController uc = new DotNetNuke.Entities.Users.UserController();
            while (dr.Read())
            {
                // Only column 0 is read, through its string form, so it must hold integer text. A
                // DBNull yields "", on which int.Parse throws FormatException.
                int userId = int.Parse(dr[0].ToString());
                // Each row costs one GetUser lookup. Ids that resolve to no user are skipped, so
                // the list can hold fewer items than size while recordcount still counts those
                // users.
                DotNetNuke.Entities.Users.UserInfo ui = uc.GetUser(portalId, userId);
                if (ui != null)
                {
                    al.Add(ui);
                }
            }
            dr.Close();
            // Output parameters are filled only after the reader has been closed.
            object rc = myCommand.Parameters["@" + ColumnName_Users_RecordCount].Value;
            // When the procedure leaves the output NULL, the caller's recordcount keeps the value
            // it was passed with.
            if (rc != null && rc != DBNull.Value)
            {
                recordcount = Convert.ToInt32(rc);
            }
            // The ArrayList holds UserInfo objects in the order the procedure returned their ids.
            return al;
        }

        public override void ZalneLix_UMS_ImportPackagesUpdate(int packageId, int importId, int Status, DateTime ImportDate)
        {
            // All four values go to the procedure in this order: package, import, status, date.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportPackagesUpdate", packageId, importId, Status, ImportDate);
        }
        public override int ZalneLix_UMS_ImportProfilesAdd(int PropertyDefinitionID, int ModuleDefID, bool Deleted, int DataType, string DefaultValue, string PropertyCategory, string PropertyName, int Length, bool Required, string ValidationExpression, int ViewOrder, bool Visible, int ImportId, string Visibility)
        {
            // ExecuteScalar returns the new row's key as the first column. Convert.ToInt32 turns a
            // missing row (null) into 0 and throws on DBNull.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportProfilesAdd", PropertyDefinitionID, ModuleDefID, Deleted, DataType, DefaultValue, PropertyCategory, PropertyName, Length, Required, ValidationExpression, ViewOrder, Visible, ImportId, Visibility));
        }
        public override int ZalneLix_UMS_ImportRolesAdd(int PackageId, int RoleId, int PortalId, string RoleName, string Description, float ServiceFee, string BillingFrequency, int TrialPeriod, string TrialFrequency, int BillingPeriod, float TrialFee, bool IsPublic, bool AutoAssignment, int ImportId)
        {
            // The float fees and the bool flags are sent as given. The procedure's parameter types
            // decide how SQL Server converts them.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportRolesAdd", PackageId, RoleId, PortalId, RoleName, Description, ServiceFee, BillingFrequency, TrialPeriod, TrialFrequency, BillingPeriod, TrialFee, IsPublic, AutoAssignment, ImportId));
        }

        public override int ZalneLix_UMS_ImportsAdd(string FileName, DateTime UploadedDate, int UploadedBy, int PortalId, int ImportMode, string HandlingDuplicates, string ImportWithSuffix, bool SendNotification, bool Authorized, bool GeneratePasswords, int GeneratePasswordsType, bool ImportExistsUpdateUserData, bool ImportExistsUpdate_PasswordUpdate, bool AddRoles, bool AddUserRoles, string emailTemplate, bool importConrolled, string mappingSchema, string connectionString, string sqlString, string lDAPParameters, string AdditionalRolesXML, string MappingType, bool ImportNotEmptyProfileData, bool EnableAuditTracking)
        {
            // Sends 25 values in procedure order. The connectionString and sqlString arguments are
            // import settings stored as data; they are separate from this.ConnectionString, which
            // the call itself runs on.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportsAdd", FileName, UploadedDate, UploadedBy, PortalId, ImportMode, HandlingDuplicates, ImportWithSuffix, SendNotification, Authorized, GeneratePasswords, GeneratePasswordsType, ImportExistsUpdateUserData, ImportExistsUpdate_PasswordUpdate, AddRoles, AddUserRoles, emailTemplate, importConrolled, mappingSchema, connectionString, sqlString, lDAPParameters, AdditionalRolesXML, MappingType, ImportNotEmptyProfileData, EnableAuditTracking));
        }

        public override void ZalneLix_UMS_ImportsUpdate(int ImportId, string FileName, DateTime UploadedDate, int UploadedBy, int PortalId, int ImportMode, string HandlingDuplicates, string ImportWithSuffix, bool SendNotification, bool Authorized, bool GeneratePasswords, int GeneratePasswordsType, bool AddRoles, bool AddUserRoles, string emailTemplate, string mappingSchema, bool readFirstRow, string AdditionalRolesXML, string MappingType, bool ImportNotEmptyProfileData, bool EnableAuditTracking)
        {
            // Sends 21 values by position. This list differs from the add call's list, so its
            // order must be checked against the update procedure on its own.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportsUpdate", ImportId, FileName, UploadedDate, UploadedBy, PortalId, ImportMode, HandlingDuplicates, ImportWithSuffix, SendNotification, Authorized, GeneratePasswords, GeneratePasswordsType, AddRoles, AddUserRoles, emailTemplate, mappingSchema, readFirstRow, AdditionalRolesXML, MappingType, ImportNotEmptyProfileData, EnableAuditTracking);
        }

        public override void ZalneLix_UMS_ImportsDelete(int ImportId)
        {
            // Removes the import row with this id; what else it removes is up to the procedure.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportsDelete", ImportId);
        }

        public override IDataReader ZalneLix_UMS_ImportsGet(int ImportId)
        {
            // SqlHelper.ExecuteReader with a connection string returns a reader that owns its
            // connection. The caller must close or dispose the reader to release that connection,
            // as with every reader-returning wrapper here.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportsGet", ImportId);
        }
        public override int ZalneLix_UMS_ImportUserRolesAdd(int userRoleId, int userId, int roleId, DateTime expiryDate, DateTime effectiveDate, bool isTrialUsed, int importId, string roleName, string userName)
        {
            // A Null.NullDate expiry is sent as DBNull, so the column gets SQL NULL; any other
            // date is sent as is.
            object objExpiryDate = System.DBNull.Value;
            if (expiryDate != Null.NullDate)
            {
                objExpiryDate = expiryDate;
            }
            // The effective date follows the same rule: Null.NullDate becomes DBNull.
            object objEffectiveDate = System.DBNull.Value;
            if (effectiveDate != Null.NullDate)
            {
                objEffectiveDate = effectiveDate;
            }

            object objRoleName = System.DBNull.Value;
            object objUserName = System.DBNull.Value;
            // Both null and "" become DBNull for the role and user names, so an empty name is
            // never stored as an empty string.
            if (!string.IsNullOrEmpty(roleName))
            {
                objRoleName = roleName;
            }
            if (!string.IsNullOrEmpty(userName))
            {
                objUserName = userName;
            }

            // The converted values take their slots among the nine positional values, and the
            // first column of the result becomes the new id.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportUserRolesAdd", userRoleId, userId, roleId, objExpiryDate, objEffectiveDate, isTrialUsed, importId, objRoleName, objUserName));
        }
        public override int ZalneLix_UMS_ImportUsersAdd(int userId, string UserName, string UserData, bool IsImported, string CreateStatusLog, int ImportId, bool IsUserExists, string UserImportInfo)
        {
            // UserData and UserImportInfo are sent as given, null included, and the first result
            // column becomes the new row's id (0 if no row).
            return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportUsersAdd", userId, UserName, UserData, IsImported, CreateStatusLog, ImportId, IsUserExists, UserImportInfo));
        }

        public override void ZalneLix_UMS_ImportUsersUpdate(int ImportUserId, bool IsImported, string CreateStatusLog, bool IsUserExists, string UserImportInfo)
        {
            // Updates the status fields of one imported-user row, found by ImportUserId.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportUsersUpdate", ImportUserId, IsImported, CreateStatusLog, IsUserExists, UserImportInfo);
        }

        public override IDataReader ZalneLix_UMS_ImportUsersGet(int ImportUserId)
        {
            // Returns the imported-user row or rows for the given id, as a reader the caller must
            // close.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportUsersGet", ImportUserId);
        }


        public override void ZalneLix_UMS_DeleteUsersAddByEmail(string email, int ImportId, string delType)
        {
            // Passes the email, the import id and the delete-type string, in that order.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_DeleteUsersAddByEmail", email, ImportId, delType);
        }
        public override void ZalneLix_UMS_CreatePackagesForDelete(int ImportId, int PackageSize)
        {
            // The package size is passed to the procedure, which does the grouping.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_CreatePackagesForDelete", ImportId, PackageSize);
        }

        public override IDataReader ZalneLix_UMS_DeleteUsersGet_ByPackageId(int PackageId)
        {
            // Reads the users queued for deletion in one package.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_DeleteUsersGet_ByPackageId", PackageId);
        }


        public override void ZalneLix_UMS_DeleteUserHard(int userID)
        {
            // The procedure called is ZalneLix_UMS_DeleteUser_Hard, with an underscore the method
            // name lacks.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_DeleteUser_Hard", userID);
        }


        /// <summary>
        /// Uses an explicit command because the file body must be sent as a typed binary parameter.
        /// The command's name gets the same owner and qualifier prefix as the wrappers.
        /// </summary>
        public override void ZalneLix_UMS_PackageExceptionFilesAdd(string FileName, byte[] FileData,int PackageId)
        {
            SqlCommand myCommand = new SqlCommand();

            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_PackageExceptionFilesAdd";
            // Sets the command's timeout field to 120, from mCommandTimeOut.
            myCommand.CommandTimeout = this.mCommandTimeOut;

            // The file name is cut to 255 characters if longer.
            myCommand.Parameters.Add(new SqlParameter("@FileName", SqlDbType.NVarChar, 255, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, FileName));
            // The Image parameter is sized to the array's length. A null FileData throws
            // NullReferenceException here, before anything reaches the database.
            myCommand.Parameters.Add("@FileData", SqlDbType.Image, FileData.Length).Value = FileData;
            myCommand.Parameters.Add(new SqlParameter("@PackageId", SqlDbType.Int, 4, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, PackageId));

            // The reader that runCommand returns is discarded; the call is made only for the
            // insert.
            runCommand(myCommand);
        }

        public override IDataReader ZalneLix_UMS_PackageExceptionFilesGet(int ExceptionId)
        {
            // Returns the stored exception file or files for the given id.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_PackageExceptionFilesGet", ExceptionId);
        }

        public override IDataReader ZalneLix_UMS_PackageExceptionFilesGet_ByTaskId(int taskId)
        {
            // Returns the exception files tied to a task.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_PackageExceptionFilesGet_ByTaskId", taskId);
        }


        /// <summary>
        /// Adds a task row and returns its id from the first result column. Before sending, it
        /// turns the null markers for the end time, the import id and the export id into DBNull.
        /// </summary>
        public override int ZalneLix_UMS_TasksAdd(DateTime TaskCreatedDate, int CreatedBy, string TaskType, string UserIP, DateTime StartTime, DateTime EndTime, int PortalId, string TaskStatus, int ImportId, string Exception, int ExportId, string TaskName)
        {
            // An EndTime equal to Null.NullDate is sent as SQL NULL.
            object objEndTime = System.DBNull.Value;
            if (EndTime != Null.NullDate)
            {
                objEndTime = EndTime;
            }
            object objImportID = System.DBNull.Value;
            // An ImportId of 0 is folded into Null.NullInteger first, so both 0 and -1 become
            // DBNull. For example, 7 is sent as 7 and 0 is sent as NULL.
            if (ImportId == 0)
            {
                ImportId = Null.NullInteger;
            }
            if (ImportId != Null.NullInteger)
            {
                objImportID = ImportId;
            }
            object objExportID = System.DBNull.Value;
            // ExportId gets the same treatment in one test: -1 and 0 become DBNull, and any other
            // value is passed through.
            if (!(ExportId == Null.NullInteger) && !(ExportId == 0))
            {
                objExportID = ExportId;
            }
            // StartTime and TaskCreatedDate are sent unconverted, so a Null.NullDate in either
            // reaches the procedure as a real date.
            return Convert.ToInt32(
                SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_TasksAdd",
                TaskCreatedDate, CreatedBy, TaskType, UserIP, StartTime, objEndTime,
                PortalId, TaskStatus, objImportID, Exception, objExportID, TaskName));
        }

        public override void ZalneLix_UMS_TasksUpdate(int TaskId, DateTime TaskCreatedDate, int CreatedBy, string TaskType, string UserIP, DateTime StartTime, DateTime EndTime, int PortalId, string TaskStatus, string Exception, bool IsEnabled)
        {
            // Only the end time is mapped to DBNull here; there are no import or export ids to
            // fold.
            object objEndTime = System.DBNull.Value;
            if (EndTime != Null.NullDate)
            {
                objEndTime = EndTime;
            }
            // Eleven values are sent in procedure order, IsEnabled last.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_TasksUpdate",
                TaskId, TaskCreatedDate, CreatedBy, TaskType, UserIP, StartTime, objEndTime,
                PortalId, TaskStatus, Exception, IsEnabled);
        }

        public override void ZalneLix_UMS_TasksDelete(int TaskId)
        {
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_TasksDelete", TaskId);
        }

        public override IDataReader ZalneLix_UMS_TasksGet(int TaskId)
        {
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_TasksGet", TaskId);
        }

        public override IDataReader ZalneLix_UMS_TasksGet_ByImportId(int ImportId)
        {
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_TasksGet_ByImportId", ImportId);
        }

        public override void ZalneLix_UMS_TasksRefreshStatuses()
        {
            // Takes no arguments; the procedure works on whatever task rows it selects.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_TasksRefreshStatuses");
        }


        /// <summary>
        /// Like the exception-file upload, this builds an explicit command so the file body travels
        /// as a typed Image parameter.
        /// </summary>
        public override void ZalneLix_UMS_TasksFilesAdd(int TaskId, Guid FileGuid, byte[] FileData,bool IsZipped,string FileExt)
        {
            SqlCommand myCommand = new SqlCommand();

            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_TasksFilesAdd";
            // Sets the command's timeout field to 120.
            myCommand.CommandTimeout = this.mCommandTimeOut;

            myCommand.Parameters.Add(new SqlParameter("@TaskId", SqlDbType.Int, 4, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, TaskId));
            // The Guid is sent as a UniqueIdentifier. The size of 0 is fine because that type has
            // a fixed length.
            myCommand.Parameters.Add(new SqlParameter("@FileGuid", SqlDbType.UniqueIdentifier, 0, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, FileGuid));
            // The parameter is sized to the array's length. A null FileData throws before anything
            // is sent.
            myCommand.Parameters.Add("@FileData", SqlDbType.Image, FileData.Length).Value = FileData;
            // IsZipped goes in as a Bit parameter. The size of 10 has no effect on a Bit.
            myCommand.Parameters.Add(new SqlParameter("@IsZipped", SqlDbType.Bit, 10, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, IsZipped));
            // The file extension is cut to 10 characters if longer.
            myCommand.Parameters.Add(new SqlParameter("@FileExt", SqlDbType.NVarChar, 10, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, FileExt));

            // The returned reader is not used; the call exists only for the insert.
            runCommand(myCommand);

        }

        public override void ZalneLix_UMS_TasksFilesDelete(int TaskId)
        {
            // Deletes by task id rather than by file id.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_TasksFilesDelete", TaskId);
        }

        public override IDataReader ZalneLix_UMS_TasksFilesGet(int TaskId)
        {
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_TasksFilesGet", TaskId);
        }

        /// <summary>
        /// Four filters are passed in this order: user, portal, task type, culture code.
        /// </summary>
        public override IDataReader ZalneLix_UMS_Tasks_ByUserId(int userId, int portalId, string taskType, string cultureCode)
        {
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Tasks_ByUserId", userId, portalId, taskType, cultureCode);
        }

        /// <summary>
        /// Adds a schedule row and returns its id. The task id and the next start date are sent as
        /// NULL when they carry a sentinel.
        /// </summary>
        public override int ZalneLix_UMS_AS_SchedulesAdd(string StartingParams, DateTime NextStart, bool Enabled, string ObjectParams,string ObjectClassPath, string ObjectAssemblyName, int taskID)
        {
            object objTaskID = System.DBNull.Value;
            // A taskID of 0 or Null.NullInteger (-1) is sent as DBNull; any other id is sent as
            // is.
            if (taskID != Null.NullInteger && taskID != 0)
            {
                objTaskID = taskID;
            }
            // NextStart goes through GetNull, so Null.NullDate becomes SQL NULL, while
            // StartingParams and the object strings are passed as given.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_AS_SchedulesAdd", StartingParams, GetNull(NextStart), Enabled, ObjectParams, ObjectClassPath, ObjectAssemblyName, objTaskID));
        }

        public override void ZalneLix_UMS_AS_SchedulesUpdate(int ScheduleId, string StartingParams, DateTime NextStart, bool Enabled, string ObjectParams,string ObjectClassPath, string ObjectAssemblyName, int taskID)
        {
            // Uses the same 0 / -1 to DBNull mapping for taskID as the add call.
            object objTaskID = System.DBNull.Value;
            if (taskID != Null.NullInteger && taskID != 0)
            {
                objTaskID = taskID;
            }
            // ScheduleId comes first, and the other values follow in the same order as in the add
            // call.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_AS_SchedulesUpdate", ScheduleId, StartingParams, GetNull(NextStart), Enabled, ObjectParams,ObjectClassPath, ObjectAssemblyName, objTaskID);
        }

        public override void ZalneLix_UMS_AS_SchedulesDelete(int ScheduleId)
        {
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_AS_SchedulesDelete", ScheduleId);
        }

        public override IDataReader ZalneLix_UMS_AS_SchedulesGet(int ScheduleId)
        {
            // Reads one schedule row by id.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_AS_SchedulesGet", ScheduleId);
        }

        public override IDataReader ZalneLix_UMS_AS_SchedulesGetAll()
        {
            // Returns all schedules, with no filter.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_AS_SchedulesGetAll");
        }
        public override IDataReader ZalneLix_UMS_AS_SchedulesGetByObject(string ObjectParam,string ObjectClassPath)
        {
            // Looks up schedules by their object parameter and class path, in that order.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_AS_SchedulesGetByObject", ObjectParam, ObjectClassPath);
        }

        public override void ZalneLix_UMS_AS_SchedulesItemSettingsAdd(int ScheduleID, string SettingName, string SettingValue)
        {
            // Adds one named setting to a schedule.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_AS_SchedulesItemSettingsAdd", ScheduleID, SettingName, SettingValue);
        }

        public override IDataReader ZalneLix_UMS_AS_SchedulesItemSettingsGet(int ScheduleID, string SettingName)
        {
            // Reads one named setting of a schedule.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_AS_SchedulesItemSettingsGet", ScheduleID, SettingName);
        }


        public override void ZalneLix_UMS_CreatePackagesForImport(int ImportId, int PackageSize)
        {
            // Passes the package size to the procedure, as the delete variant does.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_CreatePackagesForImport", ImportId, PackageSize);
        }
        
        public override IDataReader ZalneLix_UMS_ImportProfilesGet_ByImportId(int ImportId)
        {
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportProfilesGet_ByImportId", ImportId);
        }

        public override IDataReader ZalneLix_UMS_ImportPackagesGet_ByImportId(int ImportId, bool notImportedOnly)
        {
            // notImportedOnly is passed on as a bool flag, which the procedure uses to narrow its
            // rows.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportPackagesGet_ByImportId", ImportId, notImportedOnly);
        }

        public override IDataReader ZalneLix_UMS_ImportUsersGet_ByPackageId(int PackageId)
        {
            // Reads the imported-user rows of one package.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportUsersGet_ByPackageId", PackageId);
        }

        public override IDataReader ZalneLix_UMS_ImportRolesGet_byImportID(int ImportId)
        {
            // Reads the role rows of one import.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportRolesGet_byImportID", ImportId);
        }

        public override IDataReader ZalneLix_UMS_ImportUserRolesGet_ByPackageId(int PackageId)
        {
            // Reads the user-role rows of one package.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportUserRolesGet_ByPackageId", PackageId);
        }

        public override IDataReader ZalneLix_UMS_ImportPackagesGet_NotImported()
        {
            // Takes no arguments and returns packages across all imports.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportPackagesGet_NotImported");
        }

        public override void ZalneLix_UMS_UnlockUsers()
        {
            // Takes no arguments; which users it unlocks is up to the procedure.
            SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_UnlockUsers");
        }

        /// <summary>
        /// Builds an explicit command so it can set CommandTimeout to 600 and pass the portal id as
        /// a typed Int parameter.
        /// </summary>
        public override DataTable ZalneLix_UMS_GetExportUsers(int portalId)
        {
            var myCommand = new SqlCommand();

            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_GetExportUsers";
            myCommand.CommandTimeout = 600;
            myCommand.Parameters.Add(new SqlParameter("@" + "PortalId", SqlDbType.Int, 4, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, portalId));

            // runCommand already returns a reader over a buffered table.
            // ConvertDataReaderToDataTable copies its rows into the DataTable that is returned.
            return DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(runCommand(myCommand));
        }
        public override IDataReader ZalneLix_UMS_GetExportUsersRoles(int portalId)
        {
            // Unlike the user export above, the role export comes back as a live reader on an open
            // connection.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_GetExportUsersRoles", portalId);
        }

        #region "UMS_Queries"
        /// <summary>
        /// The query wrappers follow the same pattern: Add and the count calls convert the first
        /// result column with Convert.ToInt32 (0 when there is no row), Get calls return live
        /// readers, and the rest are non-queries.
        /// </summary>
        public override int ZalneLix_UMS_QueriesAdd(string name, string description, string query) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_QueriesAdd", name, description, query)); }
        public override void ZalneLix_UMS_QueriesUpdate(int queryId, string name, string description, string query) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_QueriesUpdate", queryId, name, description, query); }
        public override void ZalneLix_UMS_QueriesDelete(int queryId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_QueriesDelete", queryId); }
        public override IDataReader ZalneLix_UMS_QueriesGet(int queryId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_QueriesGet", queryId); }
        /// <summary>
        /// Returns the total row count, or 0 if the procedure returns no row.
        /// </summary>
        public override int ZalneLix_UMS_QueriesCountAll() { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_QueriesCountAll")); }
        public override IDataReader ZalneLix_UMS_QueriesGetAll() { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_QueriesGetAll"); }
        /// <summary>
        /// Takes no arguments; it deletes every row the procedure targets.
        /// </summary>
        public override void ZalneLix_UMS_QueriesDeleteAll() { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_QueriesDeleteAll"); }
        /// <summary>
        /// Looks up a saved query by its name instead of its id.
        /// </summary>
        public override IDataReader ZalneLix_UMS_QueriesGetByName(string queryName) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_QueriesGetByName", queryName); }
        #endregion
        /// <summary>
        /// Runs the given text as one CommandType.Text batch with no parameters and no owner or
        /// qualifier prefix, so any object names inside it must already be written out in full.
        /// </summary>
        public override IDataReader ZalneLix_UMS_ExecuteQuery(string query) { return SqlHelper.ExecuteReader(this.ConnectionString, CommandType.Text, query); }
        #region "UMS_Actions"
        /// <summary>
        /// Action wrappers follow the same pattern as the query wrappers: the add call returns the
        /// new id from the first result column.
        /// </summary>
        public override int ZalneLix_UMS_ActionsAdd(string symbol, string name) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsAdd", symbol, name)); }
        public override void ZalneLix_UMS_ActionsUpdate(int actionId, string symbol, string name) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsUpdate", actionId, symbol, name); }
        public override void ZalneLix_UMS_ActionsDelete(int actionId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsDelete", actionId); }
        public override IDataReader ZalneLix_UMS_ActionsGet(int actionId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsGet", actionId); }
        /// <summary>
        /// Returns 0 when the procedure returns no row.
        /// </summary>
        public override int ZalneLix_UMS_ActionsCountAll() { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsCountAll")); }
        public override IDataReader ZalneLix_UMS_ActionsGetAll() { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsGetAll"); }
        public override void ZalneLix_UMS_ActionsDeleteAll() { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsDeleteAll"); }
        #endregion
        #region "UMS_ActionsQueries"
        /// <summary>
        /// Action-query links are scoped to a portal: the portal id comes first when adding, and
        /// count, get-all and delete-all take only the portal id.
        /// </summary>
        public override int ZalneLix_UMS_ActionsQueriesAdd(int portalId, int actionId, int queryId, string actionParams, string name) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsQueriesAdd", portalId, actionId, queryId, actionParams, name)); }
        public override void ZalneLix_UMS_ActionsQueriesUpdate(int actionQueryId, int portalId, int actionId, int queryId, string actionParams, string name) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsQueriesUpdate", actionQueryId, portalId, actionId, queryId, actionParams, name); }
        public override void ZalneLix_UMS_ActionsQueriesDelete(int actionQueryId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsQueriesDelete", actionQueryId); }
        public override IDataReader ZalneLix_UMS_ActionsQueriesGet(int actionQueryId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsQueriesGet", actionQueryId); }
        /// <summary>
        /// The count is limited to one portal.
        /// </summary>
        public override int ZalneLix_UMS_ActionsQueriesCountAll(int portalId) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsQueriesCountAll", portalId)); }
        public override IDataReader ZalneLix_UMS_ActionsQueriesGetAll(int portalId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsQueriesGetAll", portalId); }
        public override void ZalneLix_UMS_ActionsQueriesDeleteAll(int portalId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsQueriesDeleteAll", portalId); }
        /// <summary>
        /// Looks up a link by portal and name, in that order.
        /// </summary>
        public override IDataReader ZalneLix_UMS_ActionsQueriesGetByName(int portalID, string aqName) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ActionsQueriesGetByName", portalID, aqName); }
        #endregion
        #region "UMS_Audit_Profile"
        /// <summary>
        /// Audit-profile rows record one property change of one user, with old and new values as
        /// strings.
        /// </summary>
        public override int ZalneLix_UMS_Audit_ProfileAdd(int PropertyDefinitionID, int LastModifiedByUserID, DateTime LastModifiedOnDate, string PropertyValueOld, string PropertyValueNew, int UserId) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_ProfileAdd", PropertyDefinitionID, LastModifiedByUserID, LastModifiedOnDate, PropertyValueOld, PropertyValueNew, UserId)); }
        public override void ZalneLix_UMS_Audit_ProfileUpdate(int AuditProfileId, int PropertyDefinitionID, int LastModifiedByUserID, DateTime LastModifiedOnDate, string PropertyValueOld, string PropertyValueNew, int UserId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_ProfileUpdate", AuditProfileId, PropertyDefinitionID, LastModifiedByUserID, LastModifiedOnDate, PropertyValueOld, PropertyValueNew, UserId); }
        public override void ZalneLix_UMS_Audit_ProfileDelete(int AuditProfileId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_ProfileDelete", AuditProfileId); }
        public override IDataReader ZalneLix_UMS_Audit_ProfileGet(int AuditProfileId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_ProfileGet", AuditProfileId); }
        public override int ZalneLix_UMS_Audit_ProfileCountAll() { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_ProfileCountAll")); }
        public override IDataReader ZalneLix_UMS_Audit_ProfileGetAll() { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_ProfileGetAll"); }
        public override void ZalneLix_UMS_Audit_ProfileDeleteAll() { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_ProfileDeleteAll"); }
        #endregion
        #region "UMS_Audit_UserRole"
        /// <summary>
        /// Audit user-role rows record a role being added to or removed from a user, marked by
        /// IsRoleAdded.
        /// </summary>
        public override int ZalneLix_UMS_Audit_UserRoleAdd(int RoleId, int UserId, int LastModifiedByUserID, DateTime LastModifiedOnDate, bool IsRoleAdded) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UserRoleAdd", RoleId, UserId, LastModifiedByUserID, LastModifiedOnDate, IsRoleAdded)); }
        public override void ZalneLix_UMS_Audit_UserRoleUpdate(int AuditUserRoleId, int RoleId, int UserId, int LastModifiedByUserID, DateTime LastModifiedOnDate, bool IsRoleAdded) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UserRoleUpdate", AuditUserRoleId, RoleId, UserId, LastModifiedByUserID, LastModifiedOnDate, IsRoleAdded); }
        public override void ZalneLix_UMS_Audit_UserRoleDelete(int AuditUserRoleId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UserRoleDelete", AuditUserRoleId); }
        public override IDataReader ZalneLix_UMS_Audit_UserRoleGet(int AuditUserRoleId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UserRoleGet", AuditUserRoleId); }
        public override int ZalneLix_UMS_Audit_UserRoleCountAll() { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UserRoleCountAll")); }
        public override IDataReader ZalneLix_UMS_Audit_UserRoleGetAll() { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UserRoleGetAll"); }
        public override void ZalneLix_UMS_Audit_UserRoleDeleteAll() { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UserRoleDeleteAll"); }
        #endregion
        #region "UMS_Audit_Users"
        /// <summary>
        /// Audit user rows record a change to one named user field, with old and new values.
        /// </summary>
        public override int ZalneLix_UMS_Audit_UsersAdd(int UserId, string FieldName, int LastModifiedByUserID, DateTime LastModifiedOnDate, string FieldValueOld, string FieldValueNew) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UsersAdd", UserId, FieldName, LastModifiedByUserID, LastModifiedOnDate, FieldValueOld, FieldValueNew)); }
        public override void ZalneLix_UMS_Audit_UsersUpdate(int AuditUserId, int UserId, string FieldName, int LastModifiedByUserID, DateTime LastModifiedOnDate, string FieldValueOld, string FieldValueNew) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UsersUpdate", AuditUserId, UserId, FieldName, LastModifiedByUserID, LastModifiedOnDate, FieldValueOld, FieldValueNew); }
        public override void ZalneLix_UMS_Audit_UsersDelete(int AuditUserId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UsersDelete", AuditUserId); }
        public override IDataReader ZalneLix_UMS_Audit_UsersGet(int AuditUserId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UsersGet", AuditUserId); }
        public override int ZalneLix_UMS_Audit_UsersCountAll() { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UsersCountAll")); }
        public override IDataReader ZalneLix_UMS_Audit_UsersGetAll() { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UsersGetAll"); }
        public override void ZalneLix_UMS_Audit_UsersDeleteAll() { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_Audit_UsersDeleteAll"); }
        #endregion
        public override DataTable ZalneLix_UMS_Audit_ProfileAllSearch(Int32 pageSize, Int32 PageIndex, out Int32 TotalRows, string pSort, string searchFieldName, string searchFieldValue, string searchFieldOperator, string searchFilter, int PortalId)
        {
            // An out parameter must be assigned before it is read. The 0 also seeds the
            // InputOutput parameter sent to the procedure.
            TotalRows = 0;
            // GetCommand adds the owner and qualifier prefix and replaces _command.
            var myCommand = this.GetCommand("ZalneLix_UMS_Audit_ProfileAllSearch");
            // These names must match the procedure's parameters exactly, since SqlClient binds
            // explicit parameters by name.
            myCommand.Parameters.Add(new SqlParameter("@" + "P_PAGESIZE", SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, pageSize));
            myCommand.Parameters.Add(new SqlParameter("@" + "PageIndex", SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, PageIndex));
            myCommand.Parameters.Add(new SqlParameter("@" + "totalRows", SqlDbType.Int, 100, ParameterDirection.InputOutput, false, 0, 0, "", DataRowVersion.Proposed, TotalRows));
            // The sort expression is cut to 10 characters, and the field name, value and operator
            // to 50 each.
            myCommand.Parameters.Add(new SqlParameter("@" + "sort", SqlDbType.NVarChar, 10, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, pSort));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFieldName", SqlDbType.NVarChar, 50, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFieldName));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFieldValue", SqlDbType.NVarChar, 50, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFieldValue));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFieldOperator", SqlDbType.NVarChar, 50, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFieldOperator));
            // The free-form filter can be up to 250 characters.
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFilter", SqlDbType.NVarChar, 250, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFilter));
            myCommand.Parameters.Add(new SqlParameter("@" + "PortalId", SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, PortalId));
            // Sets the command's timeout field to 600.
            myCommand.CommandTimeout = 600;
            var dr = runCommand(myCommand);
            var dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dr);
            // runCommand always returns a reader, so this null test always passes and the reader
            // is closed before the output count is read.
            if ((dr != null))
            {
                dr.Close();
            }
            // The procedure must set @totalRows: a DBNull left in it makes the (int) cast throw
            // InvalidCastException.
            TotalRows = (int)myCommand.Parameters["@totalRows"].Value;
            return dt;
        }
        public override DataTable ZalneLix_UMS_Audit_UserRoleGetAllSearch(Int32 pageSize, Int32 PageIndex, out Int32 TotalRows, string pSort, string searchFieldName, string searchFieldValue, string searchFieldOperator, string searchFilter, int PortalId)
        {
            TotalRows = 0;
            var myCommand = this.GetCommand("ZalneLix_UMS_Audit_UserRoleGetAllSearch");
            myCommand.Parameters.Add(new SqlParameter("@" + "P_PAGESIZE", SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, pageSize));
            myCommand.Parameters.Add(new SqlParameter("@" + "PageIndex", SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, PageIndex));
            myCommand.Parameters.Add(new SqlParameter("@" + "totalRows", SqlDbType.Int, 100, ParameterDirection.InputOutput, false, 0, 0, "", DataRowVersion.Proposed, TotalRows));
            myCommand.Parameters.Add(new SqlParameter("@" + "sort", SqlDbType.NVarChar, 10, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, pSort));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFieldName", SqlDbType.NVarChar, 50, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFieldName));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFieldValue", SqlDbType.NVarChar, 50, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFieldValue));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFieldOperator", SqlDbType.NVarChar, 50, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFieldOperator));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFilter", SqlDbType.NVarChar, 250, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFilter));
            myCommand.Parameters.Add(new SqlParameter("@" + "PortalId", SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, PortalId));
            myCommand.CommandTimeout = 600;
            var dr = runCommand(myCommand);
            var dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dr);
            if ((dr != null))
            {
                dr.Close();
            }
            TotalRows = (int)myCommand.Parameters["@totalRows"].Value;
            return dt;
        }
        /// <summary>
        /// Works the same way as the other two audit searches, for user-field audit rows.
        /// </summary>
        public override DataTable ZalneLix_UMS_Audit_UsersGetAllSearch(Int32 pageSize, Int32 PageIndex, out Int32 TotalRows, string pSort, string searchFieldName, string searchFieldValue, string searchFieldOperator, string searchFilter, int PortalId)
        {
            TotalRows = 0;
            var myCommand = this.GetCommand("ZalneLix_UMS_Audit_UsersGetAllSearch");
            myCommand.Parameters.Add(new SqlParameter("@" + "P_PAGESIZE", SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, pageSize));
            myCommand.Parameters.Add(new SqlParameter("@" + "PageIndex", SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, PageIndex));
            myCommand.Parameters.Add(new SqlParameter("@" + "totalRows", SqlDbType.Int, 100, ParameterDirection.InputOutput, false, 0, 0, "", DataRowVersion.Proposed, TotalRows));
            myCommand.Parameters.Add(new SqlParameter("@" + "sort", SqlDbType.NVarChar, 10, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, pSort));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFieldName", SqlDbType.NVarChar, 50, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFieldName));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFieldValue", SqlDbType.NVarChar, 50, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFieldValue));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFieldOperator", SqlDbType.NVarChar, 50, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFieldOperator));
            myCommand.Parameters.Add(new SqlParameter("@" + "searchFilter", SqlDbType.NVarChar, 250, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, searchFilter));
            myCommand.Parameters.Add(new SqlParameter("@" + "PortalId", SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, "", DataRowVersion.Proposed, PortalId));
            myCommand.CommandTimeout = 600;
            var dr = runCommand(myCommand);
            var dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(dr);
            if ((dr != null))
            {
                dr.Close();
            }
            TotalRows = (int)myCommand.Parameters["@totalRows"].Value;
            return dt;
        }
        #region "UMS_LicenseDomains"
        /// <summary>
        /// LastCheck is a string rather than a date, so its format is whatever the caller and the
        /// procedure agree on.
        /// </summary>
        public override int ZalneLix_UMS_LicenseDomainsAdd(string Domain, string LastCheck, string DomainStatus) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_LicenseDomainsAdd", Domain, LastCheck, DomainStatus)); }
        public override void ZalneLix_UMS_LicenseDomainsUpdate(int DomainLicId, string Domain, string LastCheck, string DomainStatus) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_LicenseDomainsUpdate", DomainLicId, Domain, LastCheck, DomainStatus); }
        public override void ZalneLix_UMS_LicenseDomainsDelete(int DomainLicId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_LicenseDomainsDelete", DomainLicId); }
        public override IDataReader ZalneLix_UMS_LicenseDomainsGet(int DomainLicId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_LicenseDomainsGet", DomainLicId); }
        /// <summary>
        /// Returns the row count, or 0 if the procedure returns no row.
        /// </summary>
        public override int ZalneLix_UMS_LicenseDomainsCountAll() { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_LicenseDomainsCountAll")); }
        public override IDataReader ZalneLix_UMS_LicenseDomainsGetAll() { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_LicenseDomainsGetAll"); }
        public override void ZalneLix_UMS_LicenseDomainsDeleteAll() { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_LicenseDomainsDeleteAll"); }
        #endregion
        /// <summary>
        /// Finds the user by username rather than id; pLock chooses between locking and unlocking.
        /// </summary>
        public override void ZalneLix_UMS_User_LockUnlock(string pUsername, bool pLock) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_User_LockUnlock", pUsername, pLock); }
        /// <summary>
        /// Takes no arguments.
        /// </summary>
        public override IDataReader ZalneLix_UMS_GetDomainAliasByTabs() { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_GetDomainAliasByTabs"); }
        #region "UMS_ExportPackages"
        /// <summary>
        /// Export package rows link a user to a numbered package of one export.
        /// </summary>
        public override int ZalneLix_UMS_ExportPackagesAdd(int ExportId, int UserId, bool IsExported, int PackageNo) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportPackagesAdd", ExportId, UserId, IsExported, PackageNo)); }
        public override void ZalneLix_UMS_ExportPackagesUpdate(int ExportPackageId, int ExportId, int UserId, bool IsExported, int PackageNo) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportPackagesUpdate", ExportPackageId, ExportId, UserId, IsExported, PackageNo); }
        public override void ZalneLix_UMS_ExportPackagesDelete(int ExportPackageId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportPackagesDelete", ExportPackageId); }
        public override IDataReader ZalneLix_UMS_ExportPackagesGet(int ExportPackageId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportPackagesGet", ExportPackageId); }
        /// <summary>
        /// Returns the row count, or 0 if the procedure returns no row.
        /// </summary>
        public override int ZalneLix_UMS_ExportPackagesCountAll() { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportPackagesCountAll")); }
        public override IDataReader ZalneLix_UMS_ExportPackagesGetAll() { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportPackagesGetAll"); }
        public override void ZalneLix_UMS_ExportPackagesDeleteAll() { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportPackagesDeleteAll"); }
        #endregion
        /// <summary>
        /// Reads the package rows that belong to one export.
        /// </summary>
        public override IDataReader ZalneLix_UMS_ExportPackagesByZalneLix_UMS_Exports(int ExportId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportPackagesByZalneLix_UMS_Exports", ExportId); }
        #region "UMS_Exports"
        /// <summary>
        /// An export row holds the template, the format and the packaging settings of one portal's
        /// export.
        /// </summary>
        public override int ZalneLix_UMS_ExportsAdd(int PortalId, string ExportTemplate, string DataFormat, bool ZipFile, int PackageSize, bool PackageDisabled) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportsAdd", PortalId, ExportTemplate, DataFormat, ZipFile, PackageSize, PackageDisabled)); }
        public override void ZalneLix_UMS_ExportsUpdate(int ExportId, int PortalId, string ExportTemplate, string DataFormat, bool ZipFile, int PackageSize, bool PackageDisabled) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportsUpdate", ExportId, PortalId, ExportTemplate, DataFormat, ZipFile, PackageSize, PackageDisabled); }
        public override void ZalneLix_UMS_ExportsDelete(int ExportId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportsDelete", ExportId); }
        public override IDataReader ZalneLix_UMS_ExportsGet(int ExportId) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportsGet", ExportId); }
        public override int ZalneLix_UMS_ExportsCountAll() { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportsCountAll")); }
        public override IDataReader ZalneLix_UMS_ExportsGetAll() { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportsGetAll"); }
        public override void ZalneLix_UMS_ExportsDeleteAll() { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportsDeleteAll"); }
        #endregion
        /// <summary>
        /// The prepare call takes the portal and export ids and returns nothing. The count call
        /// returns its scalar as an int, 0 when no row.
        /// </summary>
        public override void ZalneLix_UMS_ExportUsersPackages_Prepare(int PortalId, int ExportId) { SqlHelper.ExecuteNonQuery(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportUsersPackages_Prepare", PortalId, ExportId); }
        public override int ZalneLix_UMS_ExportUsersPackages_GetCount(int ExportId) { return Convert.ToInt32(SqlHelper.ExecuteScalar(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExportUsersPackages_GetCount", ExportId)); }

        /// <summary>
        /// Returns one numbered package of export users as a DataTable. It uses an explicit command
        /// with CommandTimeout 600 and three typed Int parameters.
        /// </summary>
        public override DataTable ZalneLix_UMS_GetExportUsers_ByExportPackage(int portalId, int ExportId, int PackageNo)
        {
            var myCommand = new SqlCommand();

            myCommand.CommandType = CommandType.StoredProcedure;
            myCommand.CommandText = this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_GetExportUsers_ByExportPackage";
            myCommand.CommandTimeout = 600;
            myCommand.Parameters.Add(new SqlParameter("@" + "PortalId", SqlDbType.Int, 4, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, portalId));
            myCommand.Parameters.Add(new SqlParameter("@" + "ExportId", SqlDbType.Int, 4, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, ExportId));
            myCommand.Parameters.Add(new SqlParameter("@" + "PackageNo", SqlDbType.Int, 4, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, PackageNo));

            // The buffered reader from runCommand is copied into the returned DataTable, as in
            // ZalneLix_UMS_GetExportUsers.
            return DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(runCommand(myCommand));
        }
        /// <summary>
        /// The roles of the same package come back as a live reader, which the caller must close.
        /// </summary>
        public override IDataReader ZalneLix_UMS_GetExportUsersRoles_ByExportPackage(int portalId, int ExportId, int PackageNo) { return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_GetExportUsersRoles_ByExportPackage", portalId, ExportId, PackageNo); }


        public override IDataReader ZalneLix_UMS_ExternalTablesGetAll()
        {
            // Lists the external tables, with no filter.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExternalTablesGetAll");
        }

        public override IDataReader ZalneLix_UMS_ExternalTablesColumnsGetAll(int tableId)
        {
            // Lists the columns of one external table, by its id.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExternalTablesColumnsGetAll", tableId);
        }

        public override IDataReader ZalneLix_UMS_ExternalTablesGetData(string CustomTableName)
        {
            // The table name reaches the procedure only as a parameter value; it is not added to
            // the command text.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ExternalTablesGetData", CustomTableName);
        }

        public override IDataReader ZalneLix_UMS_ImportUsers_Search(int TaskId, string UsersFilter)
        {
            // Passes the task id and the filter string, in that order.
            return SqlHelper.ExecuteReader(this.ConnectionString, this.DatabaseOwner + this.ObjectQualifier + "ZalneLix_UMS_ImportUsers_Search", TaskId, UsersFilter);
        }
        #endregion

        #region "private vars"
        /// <summary>
        /// Set by the constructor. Every SqlHelper call and runCommand use it through
        /// ConnectionString.
        /// </summary>
        private string _connectionString;
        private string _providerPath;
        /// <summary>
        /// Either empty or ending in "_", as the constructor ensures; it is joined in front of
        /// every procedure name.
        /// </summary>
        private string _objectQualifier;
        /// <summary>
        /// Either empty or ending in ".", as the constructor ensures.
        /// </summary>
        private string _databaseOwner;

        /// <summary>
        /// Shared state between GetCommand and Command. SearchUsers and the three audit searches
        /// overwrite it through GetCommand.
        /// </summary>
        private SqlCommand _command;

        /// <summary>
        /// Written into the connection string by GetConnection, replacing any timeout value already
        /// there.
        /// </summary>
        private int mConnectionTimeOut = 500;
        /// <summary>
        /// Assigned as CommandTimeout on the two file-upload commands.
        /// </summary>
        private int mCommandTimeOut = 120;

        /// <summary>
        /// This field initializer runs before the constructor body, which reads the default
        /// provider's attributes from this configuration.
        /// </summary>
        private readonly ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);
        private const string ProviderType = "data";

        /// <summary>
        /// The short procedure name for SearchUsers; GetCommand adds the owner and qualifier prefix
        /// to it.
        /// </summary>
        private const string StoreProcNameUDM_GetUsers = "ZalneLix_UMS_SearchUsers";
        /// <summary>
        /// Parameter names of the search procedure, without the leading "@". Each one must match a
        /// parameter of ZalneLix_UMS_SearchUsers.
        /// </summary>
        private const string ColumnName_Users_PortalID = "portalid";
        private const string ColumnName_Users_search1name = "search1name";
        private const string ColumnName_Users_search1value = "search1value";
        private const string ColumnName_Users_search1profile = "search1profile";
        private const string ColumnName_Users_search1operator = "search1operator";
        private const string ColumnName_Users_search2name = "search2name";
        private const string ColumnName_Users_search2value = "search2value";
        private const string ColumnName_Users_search2profile = "search2profile";
        private const string ColumnName_Users_search2operator = "search2operator";
        private const string ColumnName_Users_search3name = "search3name";
        private const string ColumnName_Users_search3value = "search3value";
        private const string ColumnName_Users_search3profile = "search3profile";
        private const string ColumnName_Users_search3operator = "search3operator";
        private const string ColumnName_Users_mainoperator = "mainoperator";
        private const string ColumnName_Users_Page = "page";
        private const string ColumnName_Users_Size = "size";
        private const string ColumnName_Users_Order1 = "order1";
        private const string ColumnName_Users_Order2 = "order2";
        private const string ColumnName_Users_Order3 = "order3";
        private const string ColumnName_Users_Direction = "direction";
        private const string ColumnName_Users_RecordCount = "recordcount";
        private const string ColumnName_Users_IncludeRoles = "includeroles";
        private const string ColumnName_Users_ExcludeRoles = "excluderoles";

        #endregion

        #region "constructors & destructors"
        public SqlDataProvider()
        {
            // Reads the default provider's entry from the "data" section. If no such entry exists,
            // the cast yields null and the next line throws NullReferenceException.
            Provider _Provider = (Provider)_providerConfiguration.Providers[_providerConfiguration.DefaultProvider];

            if ((_Provider.Attributes["connectionStringName"] != "") || (System.Configuration.ConfigurationSettings.AppSettings[_Provider.Attributes["connectionStringName"]] != ""))
            {
                _connectionString = System.Configuration.ConfigurationSettings.AppSettings[_Provider.Attributes["connectionStringName"]];
            }
            else
            {
                _connectionString = _Provider.Attributes["connectionString"];
            }

            _connectionString = DotNetNuke.Common.Utilities.Config.GetConnectionString();
            // The provider path is read from the provider's attributes as is.
            _providerPath = _Provider.Attributes["providerPath"];
            _objectQualifier = _Provider.Attributes["objectQualifier"];

            // A qualifier such as "dnn" becomes "dnn_", and an empty one stays empty, so procedure
            // names are then unprefixed. Because & evaluates both sides, EndsWith runs even for an
            // empty value, so a missing attribute (null) throws here.
            if ((_objectQualifier != "") & (_objectQualifier.EndsWith("_") == false))
            {
                _objectQualifier += "_";
            }

            // The owner is read raw and normalized below, the same way as the qualifier.
            _databaseOwner = _Provider.Attributes["databaseOwner"];

            // The owner gets a trailing "." the same way: "dbo" becomes "dbo.", giving full names
            // such as "dbo.dnn_ZalneLix_UMS_TasksAdd".
            if ((_databaseOwner != "") & (_databaseOwner.EndsWith(".") == false))
            {
                _databaseOwner += ".";
            }

        }
        #endregion

        #region "properties"
        /// <summary>
        /// Read-only. Every SqlHelper call and runCommand read it on each call.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return _connectionString;
            }
        }


        public string ProviderPath
        {
            get
            {
                return _providerPath;
            }
        }


        /// <summary>
        /// Ends with "_" unless empty, so it can be joined directly in front of a procedure name.
        /// RenameUser also sends it to its procedure as a value.
        /// </summary>
        public string ObjectQualifier
        {
            get
            {
                return _objectQualifier;
            }
        }


        /// <summary>
        /// Ends with "." unless empty, and comes first in every full procedure name built here.
        /// </summary>
        public string DatabaseOwner
        {
            get
            {
                return _databaseOwner;
            }
        }

        #endregion
    }
}
