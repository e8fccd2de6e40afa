/*
 * Reads the default data provider's settings from the DotNetNuke provider configuration, then
 * hands out SQL Server commands, opened connections and data readers. DataProvider.Instance
 * creates it through reflection with its parameterless constructor. GetCommand and Command share
 * one stored command field, so Command returns a command only after GetCommand has run on the same
 * instance.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.UDM_Pro.Data
{
    public class SqlDataProvider : DataProvider
    {
        public const string MPROVIDERTYPE = "data";

        /// <summary>
        /// Field initializers run before the constructor body, so this configuration is already
        /// loaded when the constructor looks up the default provider's entry.
        /// </summary>
        public ProviderConfiguration _mProviderConfiguration = ProviderConfiguration.GetProviderConfiguration(MPROVIDERTYPE);
        public string _mConnectionString;
        public string _mProviderPath;
        public string _mObjectQualifier;
        public string _mDatabaseOwner;
        private SqlCommand _command;

        public SqlDataProvider()
        {
            //Read the configuration specific information for this provider

            var provider = (Provider)_mProviderConfiguration.Providers[_mProviderConfiguration.DefaultProvider];

            // Read the attributes for this provider
            //Get Connection string from web.config

            _mConnectionString = provider.Attributes["connectionString"];
            // When connectionStringName is non-empty and the app setting under that key is not an
            // empty string, that app setting replaces the attribute value.
            if (provider.Attributes["connectionStringName"] != "" && ConfigurationManager.AppSettings[provider.Attributes["connectionStringName"]] != "")
            {
                _mConnectionString = ConfigurationManager.AppSettings[provider.Attributes["connectionStringName"]];
            }

            // This assignment replaces both earlier values. ConnectionString, and through it
            // ExecuteStoredProcedure and ExecuteQuery, therefore use Config.GetConnectionString().
            _mConnectionString = Config.GetConnectionString();

            _mProviderPath = provider.Attributes["providerPath"];
            _mObjectQualifier = provider.Attributes["objectQualifier"];

            // Adds an underscore when it is missing, so abc becomes abc_. An empty qualifier stays
            // empty, which means names get no prefix.
            if (_mObjectQualifier != "" && !_mObjectQualifier.EndsWith("_"))
            {
                _mObjectQualifier += "_";
            }

            _mDatabaseOwner = provider.Attributes["databaseOwner"];
            // The same rule with a dot: dbo becomes dbo., so GetCommand can join owner, qualifier
            // and procedure name directly.
            if (_mDatabaseOwner != "" && !_mDatabaseOwner.EndsWith("."))
            {
                _mDatabaseOwner += ".";
            }
        }

        public string ConnectionString
        {
            get { return _mConnectionString; }
        }

        public string ProviderPath
        {
            get { return _mProviderPath; }
        }

        public string ObjectQualifier
        {
            get { return _mObjectQualifier; }
        }

        public string DatabaseOwner
        {
            get { return _mDatabaseOwner; }
        }

        public object GetNull(object field)
        {
            return Null.GetNull(field, DBNull.Value);
        }

        public override SqlCommand GetCommand(string procedureName)
        {
            _command = new SqlCommand();

            // For example, owner dbo. and qualifier abc_ turn GetItems into dbo.abc_GetItems.
            _command.CommandText = DatabaseOwner + ObjectQualifier + procedureName;
            _command.CommandType = CommandType.StoredProcedure;
            // The connection is left closed, and it must be opened before the command can execute.
            _command.Connection = new SqlConnection(Config.GetConnectionString());

            return _command;
        }

        /// <summary>
        /// Returns the command last built by GetCommand on this instance, or null if none has been
        /// built yet.
        /// </summary>
        public override SqlCommand Command()
        {
            return _command;
        }

        public override SqlConnection GetConnection()
        {
            var connection = new SqlConnection(Config.GetConnectionString());

            connection.Open();

            return connection;
        }

        public override IDataReader ExecuteStoredProcedure(string pStoredProcName, params object[] parameters)
        {
            // Unlike GetCommand, this passes the procedure name exactly as given, without the
            // owner or qualifier prefix.
            return SqlHelper.ExecuteReader(ConnectionString, pStoredProcName, parameters);
        }

        public override IDataReader ExecuteQuery(string pQueryText)
        {
            return SqlHelper.ExecuteReader(ConnectionString, CommandType.Text, pQueryText);
        }
    }
}
