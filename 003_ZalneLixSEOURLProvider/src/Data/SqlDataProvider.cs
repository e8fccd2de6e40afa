/*
 * Implements the abstract data layer on SQL Server. Each data call becomes a stored procedure call
 * or a text query over the connection read from the DotNetNuke data provider configuration. The
 * constructor reads the connection string, object qualifier and database owner once, and each
 * procedure or table name is then built as owner plus qualifier plus a fixed name. Most methods
 * pass the work to the Data Application Block's SqlHelper in one line and return a reader, a
 * converted scalar or nothing. The three import methods instead build their own connection through
 * GetConnection, run a long procedure that reports counts in output parameters, and close the
 * connection before returning.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;

using DotNetNuke;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Common.Utilities;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.SEO.URLProvider.Data
{
	/// <summary>
	/// Concrete provider whose only state is the settings read at construction. Its methods share
	/// nothing else between calls, so they can be called in any order.
	/// </summary>
	public class SqlDataProvider:DataProvider
	{

		/// <summary>
		/// Key of the provider section read from configuration; it selects the "data" provider list
		/// whose default entry the constructor reads.
		/// </summary>
		public const string MPROVIDERTYPE= "data";
		public string _mConnectionString;
		public string _mProviderPath;
		public string _mObjectQualifier;
		public string _mDatabaseOwner;
		/// <summary>
		/// Field initializers run before the constructor body, so this configuration is already
		/// loaded when the constructor looks up the default provider.
		/// </summary>
		public ProviderConfiguration _mProviderConfiguration = ProviderConfiguration.GetProviderConfiguration(MPROVIDERTYPE);
		
		// constructor
		public SqlDataProvider()
		{
			// Read the configuration specific information for this provider
			Provider objProvider = ((Provider) _mProviderConfiguration.Providers[_mProviderConfiguration.DefaultProvider]);

			// Read the attributes for this provider
			//Get Connection string from web.config
			_mConnectionString = objProvider.Attributes["connectionString"];

			// When the provider names an app setting through connectionStringName and that setting
			// is not empty, its value replaces the inline connectionString attribute read just
			// above.
			if (objProvider.Attributes["connectionStringName"] != "" && System.Configuration.ConfigurationSettings.AppSettings[objProvider.Attributes["connectionStringName"]] != "")
			{
				_mConnectionString = System.Configuration.ConfigurationSettings.AppSettings[objProvider.Attributes["connectionStringName"]];
			}

			_mProviderPath = objProvider.Attributes["providerPath"];
			_mObjectQualifier = objProvider.Attributes["objectQualifier"];

			// The qualifier is joined directly to the object name, so it needs a trailing
			// underscore. For example "dnn" becomes "dnn_", giving "dnn_ZalneLix_SEOUP_...". An
			// empty qualifier stays empty so that unprefixed names still resolve.
			if (_mObjectQualifier != "" && _mObjectQualifier.EndsWith("_") == false)
			{
				_mObjectQualifier += "_";
			}

			_mDatabaseOwner = objProvider.Attributes["databaseOwner"];

			// The owner needs a trailing dot to act as a schema prefix. For example "dbo" becomes
			// "dbo.", so a full name reads "dbo.dnn_ZalneLix_SEOUP_RedirectRulesAdd". An empty
			// owner leaves the default schema in effect.
			if (_mDatabaseOwner != "" && _mDatabaseOwner.EndsWith(".") == false)
			{
				_mDatabaseOwner += ".";
			}
		}

		#region Properties

		/// <summary>
		/// The read-only properties return the values fixed by the constructor. The data methods
		/// read these properties, so every name they build uses the normalized qualifier and owner.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				return _mConnectionString;
			}
		}

		public string ProviderPath
		{
			get
			{
				return _mProviderPath;
			}
		}

		public string ObjectQualifier
		{
			get
			{
				return _mObjectQualifier;
			}
		}

		public string DatabaseOwner
		{
			get
			{
				return _mDatabaseOwner;
			}
		}
		#endregion

		#region Private Functions

		/// <summary>
		/// Passes the value to the DotNetNuke Null helper with DBNull.Value as the replacement, so
		/// a field holding the platform's null marker can be sent to the database as DBNull.
		/// </summary>
		public object GetNull(Object field)
		{
			return Null.GetNull(field, DBNull.Value);
		}

		#endregion

		#region "Public Methods"

		/// <summary>
		/// The SqlHelper overload that takes plain values matches them to the procedure's
		/// parameters by position, so these arguments must stay in the procedure's order. The
		/// single scalar result goes through Convert.ToInt32, which gives 0 for a null result and
		/// throws on DBNull.
		/// </summary>
		public override int ZalneLix_SEOUP_RedirectRulesAdd(int PortalId, int TabId, int HttpStatus, bool Active, string Url, bool Auto, bool Manual, bool IsDeleted, bool Hidden, bool Disabled, bool DeleteOldHttpStatus200, string pLocale, string pFormattedLocale)
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesAdd", PortalId, TabId, HttpStatus, Active, Url, Auto, Manual, IsDeleted, Hidden, Disabled, DeleteOldHttpStatus200, pLocale, pFormattedLocale));
		}

		/// <summary>
		/// RedirectId comes first, followed by the same fields as Add without the
		/// DeleteOldHttpStatus200 flag and the two locale strings; the order again follows the
		/// procedure.
		/// </summary>
		public override void ZalneLix_SEOUP_RedirectRulesUpdate(int RedirectId, int PortalId, int TabId, int HttpStatus, bool Active, string Url, bool Auto, bool Manual, bool IsDeleted, bool Hidden, bool Disabled)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesUpdate", RedirectId, PortalId, TabId, HttpStatus, Active, Url, Auto, Manual, IsDeleted, Hidden, Disabled);
		}

		public override void ZalneLix_SEOUP_RedirectRulesDelete(int redirectId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesDelete", redirectId);
		}

		/// <summary>
		/// Returns an open reader. The caller must read and close it, because the connection behind
		/// it stays in use until the reader is closed.
		/// </summary>
		public override IDataReader ZalneLix_SEOUP_RedirectRulesGet(int redirectId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesGet", redirectId);
		}

		/// <summary>
		/// Returns the procedure's scalar as an int; a procedure that returns no row gives 0.
		/// </summary>
		public override int ZalneLix_SEOUP_RedirectRulesCountAll()
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesCountAll"));
		}

		public override IDataReader ZalneLix_SEOUP_RedirectRulesGetAll()
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesGetAll");
		}

		public override void ZalneLix_SEOUP_RedirectRulesDeleteAll()
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesDeleteAll");
		}

		public override IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByTabId(int tabId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesGet_ByTabId", tabId);
		}

		public override IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByTabId_Status200(int tabId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesGet_ByTabId_Status200", tabId);
		}

		/// <summary>
		/// Runs the generating procedure in one call. notAllowedPortals is passed through as a
		/// single string, and the procedure decides how it is read.
		/// </summary>
		public override void ZalneLix_SEOUP_GenerateRedirectRules(int portalId, bool rulesWithCapitals, string notAllowedPortals)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_GenerateRedirectRules", portalId, rulesWithCapitals, notAllowedPortals);
		}
	
		/// <summary>
		/// URL, locale and current alias are all strings and are matched by position, so swapping
		/// two of them would not be caught by the compiler.
		/// </summary>
		public override IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByUrl(string Url, string pLocale, string pCurrAlias)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesGet_ByUrl", Url, pLocale, pCurrAlias);
		}

		public override IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByUrlRegex(string Url)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesGet_ByUrlRegex", Url);
		}

		public override IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByTabIdAlias(int tabId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesGet_ByTabIdAlias", tabId);
		}

	    /// <summary>
	    /// Convert.ToBoolean yields false when the procedure returns no row and treats any nonzero
	    /// numeric result as true. It throws on DBNull.
	    /// </summary>
	    public override bool ZalneLix_SEOUP_Update_RebuildCache()
		{
		    return Convert.ToBoolean(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_Update_RebuildCache"));
		}

		public override void ZalneLix_SEOUP_RedirectRulesDeleteAutomatic()
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesDeleteAutomatic");
		}

		/// <summary>
		/// Sets the active flag by tab id rather than by redirect id; the procedure decides which
		/// rules that covers.
		/// </summary>
		public override void ZalneLix_SEOUP_RedirectRules_SetActive(int tabId, bool active)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRules_SetActive", tabId, active);
		}

		public override IDataReader ZalneLix_SEOUP_RedirectRulesGetAll_ByStatus200()
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesGetAll_ByStatus200");
		}
		public override IDataReader ZalneLix_SEOUP_DomainRedirectGetAll(int portalID)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_DomainRedirectGetAll", portalID);
		}

		public override IDataReader ZalneLix_SEOUP_DomainRedirectGetByDNNPortalAliasID(int dNNPortalAliasId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_DomainRedirectGetByDNNPortalAliasID", dNNPortalAliasId);
		}

	    public override int ZalneLix_SEOUP_DomainRedirectAdd(string domainAlias, int portalID, int dNNPortalAliasId, int httpStatus)
		{
		    // The values go as portalID, dNNPortalAliasId, domainAlias, httpStatus, which is not
		    // the signature's order, because they must follow the procedure's parameter order.
		    // Reordering them to match the signature would bind them to the wrong parameters.
		    return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_DomainRedirectAdd", portalID, dNNPortalAliasId, domainAlias, httpStatus));
		}

		public override void ZalneLix_SEOUP_DomainRedirectUpdate(int domainID, int portalID, int dNNPortalAliasId, string domainAlias, int httpStatus)
		{
			// Update passes domainID first and then keeps the signature's order, unlike Add above.
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_DomainRedirectUpdate", domainID, portalID, dNNPortalAliasId, domainAlias, httpStatus);
		}

		public override void ZalneLix_SEOUP_DomainRedirectDelete(int domainID)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_DomainRedirectDelete", domainID);
		}

		public override void ZalneLix_SEOUP_DomainRedirectSet301(int domainID, int portalID)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_DomainRedirectSet301", domainID, portalID);
		}

		public override string ZalneLix_SEOUP_LinkClickMediaGetFilePath(int TabId, int Mid, string File, int PortalId)
		{
			// Convert.ToString turns a null or DBNull result into an empty string, so callers get
			// "" rather than null when the procedure returns nothing.
			return Convert.ToString(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_LinkClickMediaGetFilePath", TabId, Mid, File, PortalId));
		}

		/// <summary>
		/// Builds a new, unopened SqlConnection from the stored connection string, with its
		/// connection timeout forced to 6000 seconds. The import methods open and close it
		/// themselves.
		/// </summary>
		public override IDbConnection GetConnection()
		{
			string connString = _mConnectionString;

			string[] items = connString.Split(';');

			connString = "";
			bool timeout = false;
			for (int index = 0; index < items.Length; index++)
			{
				// Any segment containing TIMEOUT in any letter case, such as "Connect Timeout=30",
				// is replaced whole by the fixed setting, and the flag records that a timeout was
				// present.
				if (items[index].ToUpper().IndexOf("TIMEOUT") > -1)
				{
					items[index] = "Connection Timeout = 6000";
					timeout = true;
				}

				// Each segment is rejoined with a trailing semicolon. For example, "Data
				// Source=s;Connect Timeout=30" becomes "Data Source=s;Connection Timeout = 6000;".
				connString = connString + items[index] + ";";
			}

			// With no timeout segment, the setting is appended after the last semicolon. For
			// example, "Data Source=s;Initial Catalog=d" becomes "Data Source=s;Initial
			// Catalog=d;Connection Timeout = 6000".
			if (timeout == false)
			{
				connString = connString + "Connection Timeout = 6000";
			}


			return new SqlConnection(connString);
		}


        /// <summary>
        /// Sends the XML list to the import procedure and returns the rows it selects as a
        /// DataTable. The caller's total and excluded values go in first and come back replaced by
        /// the procedure's output counts.
        /// </summary>
        public override DataTable ZalneLix_SEOUP_TabRewrite_Import(string xmlLists, ref int total, ref int excluded)
		{
			IDbConnection oConnection = GetConnection();
			// The try/finally closes the connection even when opening, executing or converting
			// throws.
			try
			{
				oConnection.Open();

				SqlCommand oCommand = (SqlCommand)oConnection.CreateCommand();

				oCommand.Transaction = null;
				oCommand.CommandType = CommandType.StoredProcedure;
				oCommand.CommandText = DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabRewrite_Import";
				// A command timeout of 600 seconds lets a large import run up to ten minutes,
				// where the default for a command is 30 seconds.
				oCommand.CommandTimeout = 600;
                // The XML goes as a Text parameter with size 0, so its length follows the value
                // instead of a declared limit.
                oCommand.Parameters.Add(new SqlParameter("@P_XML", SqlDbType.Text, 0, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, xmlLists));
				oCommand.Parameters.Add(new SqlParameter("@P_NO_EXCLUDED_O", SqlDbType.Int, 0, ParameterDirection.Output, false, 4, 0, "", DataRowVersion.Proposed, null));
				oCommand.Parameters.Add(new SqlParameter("@P_NO_TOTAL_O", SqlDbType.Int, 0, ParameterDirection.Output, false, 1, 0, "", DataRowVersion.Proposed, null));
				// The output parameters are seeded with the ref values before the call, and the
				// procedure's own assignments replace them.
				oCommand.Parameters["@P_NO_EXCLUDED_O"].Value = excluded;
				oCommand.Parameters["@P_NO_TOTAL_O"].Value = total;


				// The reader is drained into a DataTable, so the result stays usable after the
				// connection closes.
				SqlDataReader oReader = oCommand.ExecuteReader();
				DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(oReader);
				// The reader must be closed before the output parameters are read, because
				// SqlClient fills output values only after the results are consumed and the reader
				// is closed.
				if (oReader != null) oReader.Close();

				// Convert.ToInt32 throws if an output is left as NULL, so the procedure must set
				// both counts on every path that returns.
				excluded = Convert.ToInt32(oCommand.Parameters["@P_NO_EXCLUDED_O"].Value);
				total = Convert.ToInt32(oCommand.Parameters["@P_NO_TOTAL_O"].Value);

				return dt;
			}
			finally
			{
				//make sure the DB connection is closed
				oConnection.Close();
				oConnection = null;
			}

		}

        /// <summary>
        /// Follows the same flow as the tab import, with the page extension added as one more
        /// input. The result table and the two counts come back the same way.
        /// </summary>
        public override DataTable ZalneLix_SEOUP_Rewrite_Import(string xmlLists, ref int total, ref int excluded, string pageExtension)
		{
			IDbConnection oConnection = GetConnection();
			try
			{
				oConnection.Open();

				SqlCommand oCommand = (SqlCommand)oConnection.CreateCommand();

				oCommand.Transaction = null;
				oCommand.CommandType = CommandType.StoredProcedure;
				oCommand.CommandText = DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_Rewrite_Import";
				oCommand.CommandTimeout = 600;
                oCommand.Parameters.Add(new SqlParameter("@P_XML", SqlDbType.Text, 0, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, xmlLists));
                // The extension is declared as NVarChar of 10 characters.
                oCommand.Parameters.Add(new SqlParameter("@P_EXTENSION", SqlDbType.NVarChar, 10, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, pageExtension));
				oCommand.Parameters.Add(new SqlParameter("@P_NO_EXCLUDED_O", SqlDbType.Int, 0, ParameterDirection.Output, false, 4, 0, "", DataRowVersion.Proposed, null));
				oCommand.Parameters.Add(new SqlParameter("@P_NO_TOTAL_O", SqlDbType.Int, 0, ParameterDirection.Output, false, 1, 0, "", DataRowVersion.Proposed, null));
				oCommand.Parameters["@P_NO_EXCLUDED_O"].Value = excluded;
				oCommand.Parameters["@P_NO_TOTAL_O"].Value = total;

				SqlDataReader oReader = oCommand.ExecuteReader();
				DataTable dt = DotNetNuke.Common.Globals.ConvertDataReaderToDataTable(oReader);
				if (oReader != null) oReader.Close();

				excluded = Convert.ToInt32(oCommand.Parameters["@P_NO_EXCLUDED_O"].Value);
				total = Convert.ToInt32(oCommand.Parameters["@P_NO_TOTAL_O"].Value);

				return dt;
			}
			finally
			{
				//make sure the DB connection is closed
				oConnection.Close();
				oConnection = null;
			}

		}

		public override IDataReader ZalneLix_SEOUP_PluginsGetAll()
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PluginsGetAll");
		}

		/// <summary>
		/// Enable and disable take only the plugin id and return nothing, so success shows only as
		/// the absence of an exception.
		/// </summary>
		public override void ZalneLix_SEOUP_PluginsDisable(int PluginId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PluginsDisable", PluginId);
		}

		public override IDataReader ZalneLix_SEOUP_PluginsGet(int PluginId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PluginsGet", PluginId);
		}

		public override void ZalneLix_SEOUP_PluginsEnable(int PluginId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PluginsEnable", PluginId);
		}

	    /// <summary>
	    /// Uses the same boolean conversion as the rebuild-cache check: no row gives false and
	    /// nonzero gives true.
	    /// </summary>
	    public override bool ZalneLix_SEOUP_Check_TabsTG()
		{
		    return Convert.ToBoolean(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_Check_TabsTG"));
		}

		public override void ZalneLix_SEOUP_DisableEnable_TabsTG()
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_DisableEnable_TabsTG");
		}

		public override void ZalneLix_SEOUP_RedirectRules_SetIsRegex(int redirectId, bool isRegex)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRules_SetIsRegex", redirectId, isRegex);
		}

		public override IDataReader ZalneLix_SEOUP_RedirectRules_GetSubTabs(int RootTabId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRules_GetSubTabs", RootTabId);
		}

		/// <summary>
		/// The deleteAll flag is passed through unchanged after portalId; its effect is decided by
		/// the procedure.
		/// </summary>
		public override void ZalneLix_SEOUP_RedirectRulesDelete_ByPortal(int portalId, bool deleteAll)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesDelete_ByPortal", portalId, deleteAll);
		}

		/// <summary>
		/// Runs plain text SQL instead of a procedure. It reads TabID, Locale and TabName from a
		/// table whose name has the same owner and qualifier prefix as the procedures.
		/// </summary>
		public override IDataReader Apollo_GetLocalizedTabNames()
		{
            return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, CommandType.Text, "select TabID, Locale, TabName from " + DatabaseOwner + ObjectQualifier + "Apollo_TabLocalization");
	    }

        public override IDataReader Ealo_GetLocalizedTabNames()
	    {
            // The aliases rename StringName to TabID and StringText to TabName, and the filter
            // keeps only rows whose Qualifier is 'Tab'. This reader therefore has the same three
            // columns as the Apollo one, and callers can read either the same way.
            return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, CommandType.Text, "select TabID = StringName, Locale, TabName = StringText from " + DatabaseOwner + ObjectQualifier + "Ealo where Qualifier = 'Tab' ");
		}

		public override IDataReader ZalneLix_SEOUP_RedirectRules_GetManuals(int portalId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRules_GetManuals", portalId);
		}

		/// <summary>
		/// Works like the other imports but returns no rows. The procedure runs through
		/// ExecuteNonQuery, and only the total and excluded counts come back through the ref
		/// arguments.
		/// </summary>
		public override void ZalneLix_SEOUP_ManualRules_Import(string xmlLists, ref int total, ref int excluded)
		{
			IDbConnection oConnection = GetConnection();
			try
			{
				oConnection.Open();

				SqlCommand oCommand = (SqlCommand)oConnection.CreateCommand();

				oCommand.Transaction = null;
				oCommand.CommandType = CommandType.StoredProcedure;
				oCommand.CommandText = DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_ManualRules_Import";
				oCommand.CommandTimeout = 600;
                oCommand.Parameters.Add(new SqlParameter("@P_XML", SqlDbType.Text, 0, ParameterDirection.Input, false, 4, 0, "", DataRowVersion.Proposed, xmlLists));
				oCommand.Parameters.Add(new SqlParameter("@P_NO_EXCLUDED_O", SqlDbType.Int, 0, ParameterDirection.Output, false, 4, 0, "", DataRowVersion.Proposed, null));
				oCommand.Parameters.Add(new SqlParameter("@P_NO_TOTAL_O", SqlDbType.Int, 0, ParameterDirection.Output, false, 1, 0, "", DataRowVersion.Proposed, null));
				oCommand.Parameters["@P_NO_EXCLUDED_O"].Value = excluded;
				oCommand.Parameters["@P_NO_TOTAL_O"].Value = total;

				// ExecuteNonQuery has finished the call when it returns, so the output parameters
				// can be read right after it with no reader to close.
				oCommand.ExecuteNonQuery();

				excluded = Convert.ToInt32(oCommand.Parameters["@P_NO_EXCLUDED_O"].Value);
				total = Convert.ToInt32(oCommand.Parameters["@P_NO_TOTAL_O"].Value);
			}
			finally
			{
				//make sure the DB connection is closed
				oConnection.Close();
			}

		}

		/// <summary>
		/// Add and update take the same three values in the same order. Only the procedure name
		/// differs, so the procedure decides whether an existing row matters.
		/// </summary>
		public override void ZalneLix_SEOUP_TabsNoIndexAdd(int TabID, int PortalId, bool IsNoindex)
		{
		    SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsNoIndexAdd", TabID, PortalId, IsNoindex);
		}

        public override void ZalneLix_SEOUP_TabsNoIndexUpdate(int TabID, int PortalId, bool IsNoindex)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsNoIndexUpdate", TabID, PortalId, IsNoindex);
        }

		public override void ZalneLix_SEOUP_TabsNoIndexDelete(int TabID)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsNoIndexDelete", TabID);
		}

		public override IDataReader ZalneLix_SEOUP_TabsNoIndexGet(int TabID)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsNoIndexGet", TabID);
		}

		public override int ZalneLix_SEOUP_TabsNoIndexCountAll()
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsNoIndexCountAll"));
		}

		public override IDataReader ZalneLix_SEOUP_TabsNoIndexGetAll()
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsNoIndexGetAll");
		}

		public override void ZalneLix_SEOUP_TabsNoIndexDeleteAll()
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsNoIndexDeleteAll");
		}

		public override IDataReader ZalneLix_SEOUP_TabsNoIndexGetByPortalId(int portalId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsNoIndexGetByPortalId", portalId);
		}

		/// <summary>
		/// Takes only the tab id. The delete, get, count and delete-all methods that follow use
		/// procedures with the same TabsToRebuild prefix.
		/// </summary>
		public override void ZalneLix_SEOUP_TabsToRebuildAdd(int TabId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsToRebuildAdd", TabId);
		}

		public override void ZalneLix_SEOUP_TabsToRebuildDelete(int TabId)
		{

			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsToRebuildDelete", TabId);
		}

		public override IDataReader ZalneLix_SEOUP_TabsToRebuildGet(int TabId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsToRebuildGet", TabId);
		}

		public override int ZalneLix_SEOUP_TabsToRebuildCountAll()
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsToRebuildCountAll"));
		}

		public override IDataReader ZalneLix_SEOUP_TabsToRebuildGetAll()
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsToRebuildGetAll");
		}

		public override void ZalneLix_SEOUP_TabsToRebuildDeleteAll()
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_TabsToRebuildDeleteAll");
		}

		/// <summary>
		/// LastCheck is sent as a string, not a date, so its format is whatever the caller
		/// supplies. The returned scalar is converted to int.
		/// </summary>
		public override int ZalneLix_SEOUP_LicenseDomainsAdd(string Domain, string LastCheck, string DomainStatus)
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_LicenseDomainsAdd", Domain, LastCheck, DomainStatus));
		}

		public override void ZalneLix_SEOUP_LicenseDomainsUpdate(int DomainLicId, string Domain, string LastCheck, string DomainStatus)
		{

			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_LicenseDomainsUpdate", DomainLicId, Domain, LastCheck, DomainStatus);
		}

		public override void ZalneLix_SEOUP_LicenseDomainsDelete(int DomainLicId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_LicenseDomainsDelete", DomainLicId);
		}

		public override IDataReader ZalneLix_SEOUP_LicenseDomainsGet(int DomainLicId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_LicenseDomainsGet", DomainLicId);
		}

		public override int ZalneLix_SEOUP_LicenseDomainsCountAll()
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_LicenseDomainsCountAll"));
		}

		public override IDataReader ZalneLix_SEOUP_LicenseDomainsGetAll()
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_LicenseDomainsGetAll");
		}

		public override void ZalneLix_SEOUP_LicenseDomainsDeleteAll()
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_LicenseDomainsDeleteAll");
		}

        public override IDataReader ZalneLix_SEOUP_GetDomainAliasByTabs()
        {
            return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_GetDomainAliasByTabs");
        }

        /// <summary>
        /// PortalId, LookFor and SendTo are passed in that order. The scalar converts to int, and
        /// to 0 when the procedure returns nothing.
        /// </summary>
        public override int ZalneLix_SEOUP_CDNRulesAdd(int PortalId, string LookFor, string SendTo)
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_CDNRulesAdd", PortalId, LookFor, SendTo));
		}

		public override void ZalneLix_SEOUP_CDNRulesUpdate(int CDNRuleId, int PortalId, string LookFor, string SendTo)
		{

			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_CDNRulesUpdate", CDNRuleId, PortalId, LookFor, SendTo);
		}

		public override void ZalneLix_SEOUP_CDNRulesDelete(int CDNRuleId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_CDNRulesDelete", CDNRuleId);
		}

		public override IDataReader ZalneLix_SEOUP_CDNRulesGet(int CDNRuleId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_CDNRulesGet", CDNRuleId);
		}

		public override int ZalneLix_SEOUP_CDNRulesCountAll()
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_CDNRulesCountAll"));
		}

		public override IDataReader ZalneLix_SEOUP_CDNRulesGetAll()
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_CDNRulesGetAll");
		}

		public override void ZalneLix_SEOUP_CDNRulesDeleteAll()
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_CDNRulesDeleteAll");
		}

		public override IDataReader ZalneLix_SEOUP_CDNRulesGetAll_ByPortalId(int PortalId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_CDNRulesGetAll_ByPortalId", PortalId);
		}

		/// <summary>
		/// Each sub-rule carries a parent RedirectId. The delete-by-redirect method further down
		/// takes that same id.
		/// </summary>
		public override int ZalneLix_SEOUP_SubRedirectRulesAdd(int RedirectId, string Url)
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_SubRedirectRulesAdd", RedirectId, Url));
		}

		public override void ZalneLix_SEOUP_SubRedirectRulesUpdate(int SubRuleId, int RedirectId, string Url)
		{

			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_SubRedirectRulesUpdate", SubRuleId, RedirectId, Url);
		}

		public override void ZalneLix_SEOUP_SubRedirectRulesDelete(int SubRuleId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_SubRedirectRulesDelete", SubRuleId);
		}

		public override IDataReader ZalneLix_SEOUP_SubRedirectRulesGet(int SubRuleId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_SubRedirectRulesGet", SubRuleId);
		}

		public override int ZalneLix_SEOUP_SubRedirectRulesCountAll()
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_SubRedirectRulesCountAll"));
		}

		public override IDataReader ZalneLix_SEOUP_SubRedirectRulesGetAll()
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_SubRedirectRulesGetAll");
		}

		public override void ZalneLix_SEOUP_SubRedirectRulesDeleteAll()
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_SubRedirectRulesDeleteAll");
		}

		public override void ZalneLix_SEOUP_SubRedirectRulesDelete_ByRedirectId(int RedirectId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_SubRedirectRulesDelete_ByRedirectId", RedirectId);
		}

		/// <summary>
		/// Returns the procedure's scalar as an int, or 0 when no row comes back; what the number
		/// means is set by the procedure.
		/// </summary>
		public override int ZalneLix_SEOUP_Import_CheckUrl(int PortalID, string FieldSearchTabValue)
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_Import_CheckUrl", PortalID, FieldSearchTabValue));
		}

		public override void ZalneLix_SEOUP_ContentLocalizationEnabled_DeleteRules(int portalId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_ContentLocalizationEnabled_DeleteRules", portalId);
		}

		/// <summary>
		/// Url and UrlRewrite are passed in that order, and the returned scalar is converted to int
		/// like the other add calls.
		/// </summary>
		public override int ZalneLix_SEOUP_PlugRulesAdd(string Url, string UrlRewrite)
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PlugRulesAdd", Url, UrlRewrite));
		}

		public override void ZalneLix_SEOUP_PlugRulesUpdate(int PlgRuleId, string Url, string UrlRewrite)
		{

			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PlugRulesUpdate", PlgRuleId, Url, UrlRewrite);
		}

		public override void ZalneLix_SEOUP_PlugRulesDelete(int PlgRuleId)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PlugRulesDelete", PlgRuleId);
		}

		public override IDataReader ZalneLix_SEOUP_PlugRulesGet(int PlgRuleId)
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PlugRulesGet", PlgRuleId);
		}

		public override int ZalneLix_SEOUP_PlugRulesCountAll()
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PlugRulesCountAll"));
		}

		public override IDataReader ZalneLix_SEOUP_PlugRulesGetAll()
		{
			return (IDataReader)SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PlugRulesGetAll");
		}

		public override void ZalneLix_SEOUP_PlugRulesDeleteAll()
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_PlugRulesDeleteAll");
		}
		#endregion
		
	}
}
