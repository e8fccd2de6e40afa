/*
 * Runs the user directory module's stored procedures against SQL Server through SqlHelper. The
 * constructor reads the default "data" provider's settings once. It normalises the database owner
 * and object qualifier so they can be put directly in front of a procedure name. Every data method
 * then calls DatabaseOwner + ObjectQualifier + name with ConnectionString. Only the paged user
 * search builds its parameters explicitly through GetCommand. GetCommand also stores that command
 * in a shared field that Command() returns, so Command() yields nothing before the first
 * GetCommand call and always yields the latest command. The other methods pass plain values that
 * SqlHelper matches to the procedure's parameters by position.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UserDirectoryManager
{
    public class SqlDataProvider : DataProvider
    {
        #region local constants

        /// <summary>
        /// Only the name stem: GetCommand prepends owner and qualifier, so an owner of dbo and a
        /// qualifier of dnn give dbo.dnn_ZalneLix_UDM_GetUsersQuick.
        /// </summary>
        private const string StoreProcNameUDM_GetUsers = "ZalneLix_UDM_GetUsersQuick";
        /// <summary>
        /// Parameter names of the search procedure without the @. MDPro_GetUsersQuick adds the @,
        /// so each must equal a parameter the procedure declares.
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
        private const string ColumnName_Users_TabModuleId = "tabmoduleid";
        private const string ColumnName_Users_Order1 = "order1";
        private const string ColumnName_Users_Order2 = "order2";
        private const string ColumnName_Users_Order3 = "order3";
        private const string ColumnName_Users_Direction = "direction";
        private const string ColumnName_Users_RecordCount = "recordcount";
        private const string ColumnName_Users_Order1Type = "order1type";
        private const string ColumnName_Users_Order2Type = "order2type";
        private const string ColumnName_Users_Order3Type = "order3type";
        /// <summary>
        /// Configuration section name. Both the configuration field below and RenameUser read this
        /// section's default provider.
        /// </summary>
        private const string providerType = "data";

        #endregion

        #region private members

        private readonly string mConnectionString;
        private readonly string mProviderPath;
        private readonly string mObjectQualifier;
        private readonly string mDatabaseOwner;
        /// <summary>
        /// Field initializers run before the constructor body, so the configuration is already
        /// loaded when the constructor reads the provider attributes.
        /// </summary>
        private readonly ProviderConfiguration mProviderConfiguration = ProviderConfiguration.GetProviderConfiguration(providerType);
        /// <summary>
        /// Last command created by GetCommand. It is null until the first call, replaced on every
        /// later call, and shared by everything that uses this instance.
        /// </summary>
        private SqlCommand _command = null;
        #endregion

        #region constructors
        public SqlDataProvider()
        {
            // Read the configuration specific information for this provider
            //  which is done for us in the ProviderConfiguration Class
            Provider objProvider = ((Provider)(mProviderConfiguration.Providers[mProviderConfiguration.DefaultProvider]));
            
            if(Convert.ToString(objProvider.Attributes["connectionStringName"]) != "" && Convert.ToString(ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]]) != "")
                mConnectionString = ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]];			
            else
                mConnectionString = objProvider.Attributes["connectionString"];

            // The value assigned here is the one ConnectionString returns and every SqlHelper call
            // below connects with.
            mConnectionString = Config.GetConnectionString();

            // Stored and exposed through ProviderPath only; none of the data methods here read it.
            mProviderPath = objProvider.Attributes["providerPath"];
            mObjectQualifier = objProvider.Attributes["objectQualifier"];

            // Adds a trailing underscore so the qualifier can be glued to a name: "dnn" becomes
            // "dnn_", "dnn_" stays as it is, and an empty qualifier stays empty.
            if (mObjectQualifier != "" & mObjectQualifier.EndsWith("_") == false)
            {
                mObjectQualifier += "_";
            }

            mDatabaseOwner = objProvider.Attributes["databaseOwner"];

            // Same rule with a dot for the owner: "dbo" becomes "dbo.", which makes "dbo.dnn_" the
            // full prefix.
            if (mDatabaseOwner != "" & mDatabaseOwner.EndsWith(".") == false)
            {
                mDatabaseOwner += ".";
            }
        }
        #endregion

        #region Properties
        public string ConnectionString
        {
            get
            {
                return mConnectionString;
            }
        }

        public string ProviderPath
        {
            get
            {
                return mProviderPath;
            }
        }

        public string ObjectQualifier
        {
            get
            {
                return mObjectQualifier;
            }
        }

        public string DatabaseOwner
        {
            get
            {
                return mDatabaseOwner;
            }
        }
        #endregion
        #region public functions
        /// <summary>
        /// Hands the field to Null.GetNull with DBNull.Value as the replacement, so a value the
        /// framework treats as null can be sent as a database null.
        /// </summary>
        public object GetNull(object Field)
        {
            return Null.GetNull(Field, DBNull.Value);
        }
        #endregion

        #region Data Functions

        /// <summary>
        /// Builds a fresh stored-procedure command with the fully prefixed name and no connection.
        /// It also overwrites _command, so Command() returns this instance until GetCommand runs
        /// again.
        /// </summary>
        public override SqlCommand GetCommand(string procedureName)
        {
             _command = new SqlCommand();

            _command.CommandText = DatabaseOwner + ObjectQualifier + procedureName;
            _command.CommandType = CommandType.StoredProcedure;

            return _command;
        }

        /// <summary>
        /// Returns whatever GetCommand created last, or null if it has not been called on this
        /// instance.
        /// </summary>
        public override SqlCommand Command()
        {
            return _command;
        }       

        /// <summary>
        /// Paged, sorted user search over up to three search conditions combined by mainoperator.
        /// It fills a GetCommand command with one typed parameter per argument, then executes it
        /// through SqlHelper on ConnectionString and returns the open reader.
        /// </summary>
        public override IDataReader MDPro_GetUsersQuick(int portalId, string search1name, string search1value, 
        int search1profile, string search1operator, string search2name, string search2value, int search2profile, 
        string search2operator, string search3name, string search3value, int search3profile, string search3operator, 
        string mainoperator, int page, int size, int tabmoduleid, string order1, string order2, string order3, 
        string direction, ref int recordcount, string order1Type, string order2Type, string order3Type)
        {
            SqlCommand cmd = GetCommand(StoreProcNameUDM_GetUsers);

            // All parameters are input except @recordcount. String parameters are marked nullable
            // and int ones are not. The NVarChar sizes cap the text sent: search names, values and
            // order columns at 50 characters, operators and direction at 4, order types at 1.
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_PortalID, SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, string.Empty, DataRowVersion.Proposed, portalId));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search1name, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, search1name));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search1value, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, search1value));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search1profile, SqlDbType.Int, 1, ParameterDirection.Input, false, 0, 0, string.Empty, DataRowVersion.Proposed, search1profile));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search1operator, SqlDbType.NVarChar, 4, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, search1operator));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search2name, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, search2name));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search2value, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, search2value));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search2profile, SqlDbType.Int, 1, ParameterDirection.Input, false, 0, 0, string.Empty, DataRowVersion.Proposed, search2profile));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search2operator, SqlDbType.NVarChar, 4, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, search2operator));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search3name, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, search3name));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search3value, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, search3value));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search3profile, SqlDbType.Int, 1, ParameterDirection.Input, false, 0, 0, string.Empty, DataRowVersion.Proposed, search3profile));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_search3operator, SqlDbType.NVarChar, 4, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, search3operator));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_mainoperator, SqlDbType.NVarChar, 4, ParameterDirection.Input, false, 0, 0, string.Empty, DataRowVersion.Proposed, mainoperator));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Page, SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, string.Empty, DataRowVersion.Proposed, page));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Size, SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, string.Empty, DataRowVersion.Proposed, size));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_TabModuleId, SqlDbType.Int, 100, ParameterDirection.Input, false, 0, 0, string.Empty, DataRowVersion.Proposed, tabmoduleid));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Order1, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, order1));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Order2, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, order2));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Order3, SqlDbType.NVarChar, 50, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, order3));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Direction, SqlDbType.NVarChar, 4, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, direction));
            // Sent as InputOutput with DBNull as its starting value, so the incoming value of the
            // recordcount argument is never passed to the procedure.
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_RecordCount, SqlDbType.Int, 100, ParameterDirection.InputOutput, false, 0, 0, string.Empty, DataRowVersion.Proposed, DBNull.Value));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Order1Type, SqlDbType.NVarChar, 1, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed,order1Type));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Order2Type, SqlDbType.NVarChar, 1, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, order2Type));
            cmd.Parameters.Add(new SqlParameter("@" + ColumnName_Users_Order3Type, SqlDbType.NVarChar, 1, ParameterDirection.Input, true, 0, 0, string.Empty, DataRowVersion.Proposed, order3Type));

            // The site's database is reached through SqlHelper; the command keeps the parameters,
            // and @recordcount gets its value when the reader is closed.
            SqlParameter[] parameters = new SqlParameter[cmd.Parameters.Count];
            // CopyTo copies references, so the array holds the same SqlParameter objects that
            // Command() exposes through _command.
            cmd.Parameters.CopyTo(parameters, 0);
            // The reader comes back still open. The caller must close it, which also releases the
            // connection SqlHelper opened for this call.
            return SqlHelper.ExecuteReader(ConnectionString, CommandType.StoredProcedure, cmd.CommandText, parameters);
        }

        public override IDataReader GetQuesions(int moduleID)
        {
            // This SqlHelper overload matches the values to the procedure's parameters by
            // position, so argument order must follow the procedure's declaration.
            return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_GetQuestions",
                moduleID);
        }

        public override IDataReader GetQuestionValue(Guid questID, int userID)
        {
            // Positional as well: questID binds to the procedure's first parameter and userID to
            // its second.
            return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_GetQuestionValue",
                questID, userID);
        }

        public override void RenameUser(int PortalId, int UserId, string NewUsername)
        {
            // Reads the provider configuration again to get the raw objectQualifier attribute,
            // without the underscore the constructor adds.
            ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(providerType);
            Provider _provider = _providerConfiguration.Providers[_providerConfiguration.DefaultProvider] as Provider;

            string objectQualifier = _provider.Attributes["objectQualifier"];

            // The procedure name uses the normalised ObjectQualifier, but the last argument is the
            // raw attribute: with a configured "dnn", the call goes to
            // dbo.dnn_ZalneLix_UDM_RenameUser and passes "dnn".
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_RenameUser",
                PortalId, UserId, NewUsername, objectQualifier);
        }

        #endregion Data Functions

        //license

        public override int ZalneLix_UDM_LicenseDomainsAdd(string Domain, string LastCheck, string DomainStatus)
        {
            // The procedure's first scalar result becomes the return value; a null result converts
            // to 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_LicenseDomainsAdd", Domain, LastCheck, DomainStatus));
        }

        public override void ZalneLix_UDM_LicenseDomainsUpdate(int DomainLicId, string Domain, string LastCheck, string DomainStatus)
        {
            // Positional arguments: the row id first, then domain, last-check text and status.
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_LicenseDomainsUpdate", DomainLicId, Domain, LastCheck, DomainStatus);
        }

        public override void ZalneLix_UDM_LicenseDomainsDelete(int DomainLicId)
        {
            // Removes the single row with this id.
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_LicenseDomainsDelete", DomainLicId);
        }

        public override IDataReader ZalneLix_UDM_LicenseDomainsGet(int DomainLicId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_LicenseDomainsGet", DomainLicId);
        }

        public override int ZalneLix_UDM_LicenseDomainsCountAll()
        {
            // Scalar count converted to int; a null result gives 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_LicenseDomainsCountAll"));
        }

        public override IDataReader ZalneLix_UDM_LicenseDomainsGetAll()
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_LicenseDomainsGetAll");
        }

        public override void ZalneLix_UDM_LicenseDomainsDeleteAll()
        {
            // Removes every license domain row in one call.
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_LicenseDomainsDeleteAll");
        }

        public override IDataReader ZalneLix_UDM_GetDomainAliasByTabs()
        {
            // Returns an open reader that the caller must close.
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_UDM_GetDomainAliasByTabs");
        }
    }
}
