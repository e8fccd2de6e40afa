/*
 * SQL Server implementation of the module's data provider. The constructor reads the default
 * "data" provider's attributes from DotNetNuke configuration. Almost every method then calls a
 * stored procedure through the Data Access Application Block's SqlHelper, naming it as database
 * owner plus object qualifier plus a fixed procedure name. Queries, actions, action-query links,
 * schedules, global options and license domains each get the same add, update, delete, get, count
 * and list set, and read methods return open readers the caller must close. Three methods work on
 * raw connections instead: ExecuteQuery runs caller-supplied SQL text, GetHelperModuleURL runs
 * inside the caller's transaction, and GetConnection builds an unopened connection with a forced
 * timeout.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke;
using DotNetNuke.Framework.Providers;
using System.Configuration;
using Microsoft.ApplicationBlocks.Data;
namespace ZalneLix.QueryManager.Data
{
	#region Base SqlDataProvider Class


	/// <summary>
	/// Overrides the DataProvider data methods one to one, each passing its arguments straight
	/// through to one procedure.
	/// </summary>
	public class SqlDataProvider : DataProvider
	{

		/// <summary>
		/// Section name handed to GetProviderConfiguration to select the "data" provider settings.
		/// </summary>
		public const string mProviderType = "data";

		public string mConnectionString;
		public string mProviderPath;
		public string mObjectQualifier;
		public string mDatabaseOwner;
		/// <summary>
		/// Seconds written into the connection string only by GetConnection; the SqlHelper calls
		/// and ExecuteQuery use the configured string unchanged.
		/// </summary>
		private int mConnectionTimeOut = 500;
		/// <summary>
		/// Seconds applied only to the commands this class builds itself, ExecuteQuery and
		/// GetHelperModuleURL; commands created inside SqlHelper keep their own timeout.
		/// </summary>
		private int mCommandTimeOut = 120;


		/// <summary>
		/// A field initializer, so it is loaded before the constructor body runs and reads the
		/// default provider from it.
		/// </summary>
		public ProviderConfiguration mProviderConfiguration = ProviderConfiguration.GetProviderConfiguration(mProviderType);

		public SqlDataProvider()
		{

			//Read the configuration specific information for this provider
			Provider objProvider = ((Provider) (mProviderConfiguration.Providers[mProviderConfiguration.DefaultProvider]));

			//Read the attributes for this provider

			//Get Connection string from web.config
			mConnectionString = objProvider.Attributes["connectionString"];
			// A non-empty connectionStringName attribute names an appSettings entry; when that
			// entry is not empty, it replaces the connectionString attribute read just above.
			if  (objProvider.Attributes["connectionStringName"] != "")
			{
                if (ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]] != "")
				{
                    mConnectionString = ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]];

				}
			}
			
			

			mProviderPath = objProvider.Attributes["providerPath"];
			mObjectQualifier = objProvider.Attributes["objectQualifier"];

			// Makes the qualifier end in an underscore so it can prefix procedure names directly,
			// e.g. "dnn" becomes "dnn_"; an empty qualifier stays empty.
			if (mObjectQualifier != "" && mObjectQualifier.EndsWith("_") == false)
			{
				mObjectQualifier += "_";
			}
			mDatabaseOwner = objProvider.Attributes["databaseOwner"];
			// The owner likewise gets a trailing dot: with "dbo" and "dnn", the query add
			// procedure is called as "dbo.dnn_ZalneLix_QM_QueriesAdd". Empty values leave the bare
			// name.
			if (mDatabaseOwner != "" && mDatabaseOwner.EndsWith(".") == false)
			{
				mDatabaseOwner += ".";
			}
		}
		#region properties
		/// <summary>
		/// These read-only properties are what every method uses to build procedure names and open
		/// connections.
		/// </summary>
		public string ConnectionString
		{
			get { return  mConnectionString;}
		}

		public string ProviderPath
		{
			get { return  mProviderPath;}
		}

		public string ObjectQualifier
		{
			get { return  mObjectQualifier;}
		}

		public string DatabaseOwner
		{
			get { return  mDatabaseOwner;}
		}
		#endregion

		/// <summary>
		/// Passes the value to DotNetNuke's Null.GetNull with DBNull.Value as the replacement, so a
		/// value DotNetNuke treats as null reaches the database as DBNull.
		/// </summary>
		public object GetNull(object field)
		{
			return DotNetNuke.Common.Utilities.Null.GetNull(field, DBNull.Value);
		}

		#region zalneLix_QM_Queries

		/// <summary>
		/// SqlHelper's parameter-array overloads discover the procedure's parameters and assign
		/// these values by position, so the argument order must match the procedure's declaration.
		/// The first column of the first returned row is converted to int, and a null scalar
		/// becomes 0.
		/// </summary>
		public override int ZalneLix_QM_QueriesAdd(string Name, string Description, string Query)
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_QueriesAdd", Name, Description, Query));
		}
		public override void ZalneLix_QM_QueriesUpdate(int QueryId, string Name, string Description, string Query)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_QueriesUpdate", QueryId, Name, Description, Query);
		}

		public override void  ZalneLix_QM_QueriesDelete(int QueryId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_QueriesDelete", QueryId);
		}

		/// <summary>
		/// SqlHelper opens its own connection for the returned reader and ties it to that reader,
		/// so closing the reader also closes the connection.
		/// </summary>
		public override IDataReader ZalneLix_QM_QueriesGet(int QueryId)
		{
			return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_QueriesGet", QueryId);
		}


		public override int ZalneLix_QM_QueriesCountAll()
		{
		// Same conversion as the add methods: a procedure that returns no row yields 0 here.
		return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_QueriesCountAll"));
		}

		public override IDataReader ZalneLix_QM_QueriesGetAll()
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_QueriesGetAll");
		}

		public override void  ZalneLix_QM_QueriesDeleteAll()
		{
		SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_QueriesDeleteAll");
		}

		public override IDataReader ZalneLix_QM_QueriesGetByName(string QueryName)
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_QueriesGetByName",  QueryName);
		}

		

		/// <summary>
		/// Runs the given text as an ad hoc SQL command, not as a stored procedure, with the
		/// 120-second command timeout. Open happens outside the try, so a failed open throws with
		/// nothing left to clean up.
		/// </summary>
		public override IDataReader ZalneLix_QM_ExecuteQuery(string Query)
		{
			System.Data.SqlClient.SqlConnection objConnection;
			System.Data.SqlClient.SqlCommand objCommand;
			
			objConnection = new System.Data.SqlClient.SqlConnection(ConnectionString);
			objCommand = new System.Data.SqlClient.SqlCommand(Query, objConnection);
			objCommand.CommandTimeout = mCommandTimeOut;
			objConnection.Open();
			try
			{
				// CloseConnection hands the connection to the returned reader: it stays open after
				// this method returns and closes only when the caller closes the reader.
				return objCommand.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				// If ExecuteReader throws, no reader owns the connection, so it is closed here
				// before the same exception is rethrown.
				objConnection.Close();
				throw;
			}
			
		}
			
		#endregion
		#region zalneLix_QM_Actions

		/// <summary>
		/// Actions are written and read by id or as a full list, with the same positional-argument
		/// rule as queries.
		/// </summary>
		public override int ZalneLix_QM_ActionsAdd(string Symbol, string Name)
		{
		return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsAdd",  Symbol, Name));
		}
		public override void ZalneLix_QM_ActionsUpdate(int ActionId, string Symbol, string Name)
		{
		SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsUpdate", ActionId, Symbol, Name);
		}

		public override void  ZalneLix_QM_ActionsDelete(int ActionId)
		{
		SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsDelete", ActionId);
		}

		public override IDataReader ZalneLix_QM_ActionsGet(int ActionId)
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsGet", ActionId);
		}


		public override int ZalneLix_QM_ActionsCountAll()
		{
		return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsCountAll"));
		}

		public override IDataReader ZalneLix_QM_ActionsGetAll()
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsGetAll");
		}

		public override void  ZalneLix_QM_ActionsDeleteAll()
		{
		SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsDeleteAll");
		}

		#endregion
		#region zalneLix_QM_ActionsQueries

		/// <summary>
		/// Action-query rows carry a PortalId. The count, list, delete-all and by-name calls below
		/// pass it to their procedures, while get, update and delete work by ActionQueryId alone.
		/// </summary>
		public override int ZalneLix_QM_ActionsQueriesAdd(int PortalId, int ActionId, int QueryId, string ActionParams, string Name)
		{
		return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesAdd", PortalId, ActionId, QueryId, ActionParams, Name));
		}
		public override void ZalneLix_QM_ActionsQueriesUpdate(int ActionQueryId, int PortalId, int ActionId, int QueryId, string ActionParams, string Name)
		{
		SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesUpdate", ActionQueryId, PortalId, ActionId, QueryId, ActionParams, Name);
		}

		public override void  ZalneLix_QM_ActionsQueriesDelete(int ActionQueryId)
		{
		SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesDelete", ActionQueryId);
		}

		public override IDataReader ZalneLix_QM_ActionsQueriesGet(int ActionQueryId)
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesGet", ActionQueryId);
		}


		public override int ZalneLix_QM_ActionsQueriesCountAll(int PortalId)
		{
		return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesCountAll", PortalId));
		}

		public override IDataReader ZalneLix_QM_ActionsQueriesGetAll(int PortalId)
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesGetAll",  PortalId);
		}

		public override void  ZalneLix_QM_ActionsQueriesDeleteAll(int PortalId)
		{
		SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesDeleteAll", PortalId);
		}

		/// <summary>
		/// Reads the link rows for one action id; the next method does the same for one query id.
		/// </summary>
		public override IDataReader ZalneLix_QM_ActionsQueriesByZalneLix_QM_Actions(int ActionId)
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesByZalneLix_QM_Actions", ActionId);
		}

		public override IDataReader ZalneLix_QM_ActionsQueriesByZalneLix_QM_Queries(int QueryId)
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesByZalneLix_QM_Queries", QueryId);
		}

		/// <summary>
		/// A name lookup that also takes the portal id, unlike the query lookup by name.
		/// </summary>
		public override IDataReader ZalneLix_QM_ActionsQueriesGetByName(int PortalId, string ActionQueryName)
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_ActionsQueriesGetByName",  PortalId, ActionQueryName);
		}

		#endregion
		#region Schedule
		/// <summary>
		/// NextStart goes through GetNull, so a date DotNetNuke treats as null is sent as DBNull;
		/// the other values are passed as given.
		/// </summary>
		public override int ZalneLix_AS_SchedulesAdd(string StartingParams, DateTime NextStart, bool Enabled, string ObjectParams, string ObjectClassPath, string ObjectAssemblyName, string ErrorMessage)
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_AS_SchedulesAdd", StartingParams, GetNull(NextStart), Enabled, ObjectParams, ObjectClassPath, ObjectAssemblyName, ErrorMessage));
		}
		public override void ZalneLix_AS_SchedulesUpdate(int ScheduleId, string StartingParams, DateTime NextStart, bool Enabled, string ObjectParams, string ObjectClassPath, string ObjectAssemblyName, string ErrorMessage)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_AS_SchedulesUpdate", ScheduleId, StartingParams, GetNull(NextStart), Enabled, ObjectParams, ObjectClassPath, ObjectAssemblyName, ErrorMessage);
		}

		public override void  ZalneLix_AS_SchedulesDelete(int ScheduleId)
		{
		SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_AS_SchedulesDelete", ScheduleId);
		}

		public override IDataReader ZalneLix_AS_SchedulesGet(int ScheduleId)
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_AS_SchedulesGet", ScheduleId);
		}


		public override int ZalneLix_AS_SchedulesCountAll()
		{
		return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_AS_SchedulesCountAll"));
		}

		public override IDataReader ZalneLix_AS_SchedulesGetAll()
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_AS_SchedulesGetAll");
		}

		public override void  ZalneLix_AS_SchedulesDeleteAll()
		{
		SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_AS_SchedulesDeleteAll");
		}

		/// <summary>
		/// Finds schedules by the pair of object parameter and class path rather than by id.
		/// </summary>
		public override IDataReader ZalneLix_AS_SchedulesGetByObject(string ObjectParam, string ObjectClassPath)
		{
		return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_AS_SchedulesGetByObject",  ObjectParam, ObjectClassPath);
		}

		#endregion
		#region Scheduler
		/// <summary>
		/// Runs a stored procedure on the caller's connection and transaction instead of opening a
		/// new connection.
		/// </summary>
		public override string ZalneLix_AS__GetHelperModuleURL(IDbTransaction i_transactionObject)
		{
			SqlDataReader myReader;
			string returnValue;
		 
			SqlCommand myCommand;
			// The casts require the transaction to belong to a SqlClient connection.
			myCommand = (SqlCommand)(i_transactionObject.Connection.CreateCommand());
			// SqlClient rejects a command on a connection with a pending transaction unless the
			// command's Transaction is set to that transaction.
			myCommand.Transaction = (SqlTransaction)(i_transactionObject);
			myCommand.CommandType = CommandType.StoredProcedure;
			myCommand.CommandText = DatabaseOwner + ObjectQualifier + "ZalneLix_AS__GetHelperModuleURL";
			myCommand.CommandTimeout = mCommandTimeOut;

			myReader = myCommand.ExecuteReader();
			// Only the first column of the first row is used; when the procedure returns no row,
			// the result is an empty string.
			if (myReader.Read())
			{
				returnValue = (string) myReader.GetValue(0);
			}
			else
			{
				returnValue = "";
			}
			// Closed before returning, because the shared connection must be free of open readers
			// before the caller runs its next command on it.
			myReader.Close();
			return returnValue;
		 
		}

		/// <summary>
		/// Returns a new, unopened SqlConnection whose connection string has its timeout forced to
		/// 500 seconds; opening and disposing it is the caller's job.
		/// </summary>
		public override IDbConnection  GetConnection()
		{
			string sConnectionString = ConnectionString;
			string[] arrParams = sConnectionString.Split(new char[]{';'});
			bool boolFoundConnectionTimeout = false;
			sConnectionString = string.Empty;
			
			for (int i = 0; i < arrParams.Length; i++)
			{
				// Any segment containing TIMEOUT in any case is replaced whole: "Server=a;Connect
				// Timeout=15" becomes "Server=a;Connection Timeout = 500;".
				if (arrParams[i].ToUpper().IndexOf("TIMEOUT") > -1)
				{
					arrParams[i] = "Connection Timeout = " + mConnectionTimeOut;
					boolFoundConnectionTimeout = true;

				}
				// Every segment gets a ';' back, including an empty one left by a trailing
				// semicolon, which adds an extra ';'.
				sConnectionString += arrParams[i] + ";";
			}
			if (!boolFoundConnectionTimeout)
			{
				// Appended when no timeout segment existed: "Server=a;Database=b" becomes
				// "Server=a;Database=b;Connection Timeout = 500".
				sConnectionString += "Connection Timeout = " + mConnectionTimeOut;
			}

			return new System.Data.SqlClient.SqlConnection(sConnectionString);
		}
		#endregion
		#region Global Options

        /// <summary>
        /// Options are keyed by setting name rather than a numeric id, and add returns nothing,
        /// unlike the other add methods.
        /// </summary>
        public override void ZalneLix_QM_GlobalOptionsAdd(string SettingName, string SettingValue)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_GlobalOptionsAdd", SettingName, SettingValue);
        }
        public override void ZalneLix_QM_GlobalOptionsUpdate(string SettingName, string SettingValue)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_GlobalOptionsUpdate", SettingName, SettingValue);
        }

        public override void ZalneLix_QM_GlobalOptionsDelete(string SettingName)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_GlobalOptionsDelete", SettingName);
        }

        public override IDataReader ZalneLix_QM_GlobalOptionsGet(string SettingName)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_GlobalOptionsGet", SettingName);
        }


        public override int ZalneLix_QM_GlobalOptionsCountAll()
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_GlobalOptionsCountAll"));
        }

        public override IDataReader ZalneLix_QM_GlobalOptionsGetAll()
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_GlobalOptionsGetAll");
        }

        public override void ZalneLix_QM_GlobalOptionsDeleteAll()
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QM_GlobalOptionsDeleteAll");
        }

		#endregion
		#region License Domain

        /// <summary>
        /// LastCheck is passed as a string, not a date, so no GetNull conversion applies to it.
        /// </summary>
        public override int ZalneLix_QueryManager_LicenseDomainsAdd(string Domain, string LastCheck, string DomainStatus)
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QueryManager_LicenseDomainsAdd", Domain, LastCheck, DomainStatus));
        }
        public override void ZalneLix_QueryManager_LicenseDomainsUpdate(int DomainLicId, string Domain, string LastCheck, string DomainStatus)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QueryManager_LicenseDomainsUpdate", DomainLicId, Domain, LastCheck, DomainStatus);
        }

        public override void ZalneLix_QueryManager_LicenseDomainsDelete(int DomainLicId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QueryManager_LicenseDomainsDelete", DomainLicId);
        }

        public override IDataReader ZalneLix_QueryManager_LicenseDomainsGet(int DomainLicId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QueryManager_LicenseDomainsGet", DomainLicId);
        }


        public override int ZalneLix_QueryManager_LicenseDomainsCountAll()
        {
            return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QueryManager_LicenseDomainsCountAll"));
        }

        public override IDataReader ZalneLix_QueryManager_LicenseDomainsGetAll()
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QueryManager_LicenseDomainsGetAll");
        }

        public override void ZalneLix_QueryManager_LicenseDomainsDeleteAll()
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QueryManager_LicenseDomainsDeleteAll");
        }

        /// <summary>
        /// Takes no arguments; the reader it returns must still be closed by the caller like the
        /// others.
        /// </summary>
        public override IDataReader ZalneLix_QueryManager_GetDomainAliasByTabs()
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_QueryManager_GetDomainAliasByTabs");
        }

		#endregion
	}
	#endregion
}
