// Stand-in for DNN's data provider: reads the dotnetnuke/data configuration and runs scripts and
// stored procedures on MariaDB (through SqlHelper's stand-in).
using System;
using System.Configuration;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;
using DotNetNuke.Framework.Providers;
using Microsoft.ApplicationBlocks.Data;

namespace DotNetNuke.Data
{
    public class DataProvider
    {
        private static DataProvider _instance;
        private readonly string _connectionString;
        private readonly string _databaseOwner;
        private readonly string _objectQualifier;

        public DataProvider()
        {
            ProviderConfiguration configuration = ProviderConfiguration.GetProviderConfiguration("data");
            Provider provider = (Provider)configuration.Providers[configuration.DefaultProvider];
            string name = provider.Attributes["connectionStringName"];
            ConnectionStringSettings settings = string.IsNullOrEmpty(name) ? null : ConfigurationManager.ConnectionStrings[name];
            _connectionString = settings != null ? settings.ConnectionString : provider.Attributes["connectionString"];
            _databaseOwner = provider.Attributes["databaseOwner"] ?? "";
            if (_databaseOwner != "" && !_databaseOwner.EndsWith("."))
            {
                _databaseOwner += ".";
            }
            _objectQualifier = provider.Attributes["objectQualifier"] ?? "";
            if (_objectQualifier != "" && !_objectQualifier.EndsWith("_"))
            {
                _objectQualifier += "_";
            }
        }

        /// <summary>
        /// Here Instance lazily builds this concrete class from the data provider configuration. In
        /// DNN, DataProvider is abstract, and Instance returns the configured provider type created
        /// through its component factory.
        /// </summary>
        public static DataProvider Instance()
        {
            if (_instance == null)
            {
                _instance = new DataProvider();
            }
            return _instance;
        }

        public string ConnectionString
        {
            get { return _connectionString; }
        }

        public string DatabaseOwner
        {
            get { return _databaseOwner; }
        }

        public string ObjectQualifier
        {
            get { return _objectQualifier; }
        }

        /// <summary>
        /// Replaces the {databaseOwner} and {objectQualifier} tokens, splits the script on lines that hold
        /// only GO and runs each batch. Returns the errors, empty when all batches ran.
        /// </summary>
        public string ExecuteScript(string script)
        {
            script = script.Replace("{databaseOwner}", DatabaseOwner).Replace("{objectQualifier}", ObjectQualifier);
            StringBuilder errors = new StringBuilder();
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length == 0)
                {
                    continue;
                }
                try
                {
                    SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.Text, batch);
                }
                catch (Exception exc)
                {
                    errors.Append(exc.Message).Append(Environment.NewLine).Append(batch).Append(Environment.NewLine);
                }
            }
            return errors.ToString();
        }

        /// <summary>The user's profile values (table UserProfile).</summary>
        public virtual IDataReader GetUserProfile(int userId)
        {
            // DNN runs the GetUserProfile stored procedure here; this stub issues the SELECT
            // directly.
            return HostData.Query("SELECT ProfileID, UserID, PropertyDefinitionID AS PropertyDefinitionId, PropertyValue, Visibility, ExtendedVisibility " +
                "FROM {databaseOwner}{objectQualifier}UserProfile WHERE UserID = @p0", userId).CreateDataReader();
        }

        /// <summary>Sets the user's value of a profile property (replacing the one stored).</summary>
        public virtual void UpdateProfileProperty(int profileId, int userId, int propertyDefinitionId, string propertyValue, int visibility,
            string extendedVisibility, DateTime lastUpdatedDate)
        {
            // profileId is ignored here, and the row for the user and property is deleted and
            // reinserted. DNN instead passes all the arguments to its UpdateProfileProperty stored
            // procedure.
            HostData.Execute("DELETE FROM {databaseOwner}{objectQualifier}UserProfile WHERE UserID = @p0 AND PropertyDefinitionID = @p1; " +
                "INSERT INTO {databaseOwner}{objectQualifier}UserProfile (UserID, PropertyDefinitionID, PropertyValue, Visibility, ExtendedVisibility, LastUpdatedDate) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", userId, propertyDefinitionId, propertyValue, visibility, extendedVisibility, lastUpdatedDate);
        }

        /// <summary>The connection for upgrades: the provider's upgradeConnectionString, or else its connection.</summary>
        public string UpgradeConnectionString
        {
            get
            {
                ProviderConfiguration configuration = ProviderConfiguration.GetProviderConfiguration("data");
                string upgrade = ((Provider)configuration.Providers[configuration.DefaultProvider]).Attributes["upgradeConnectionString"];
                return string.IsNullOrEmpty(upgrade) ? ConnectionString : upgrade;
            }
        }

        /// <summary>Runs SQL (tokens replaced) and reads its rows.</summary>
        public IDataReader ExecuteSQL(string sql)
        {
            return SqlHelper.ExecuteReader(ConnectionString, CommandType.Text, sql.Replace("{databaseOwner}", DatabaseOwner).Replace("{objectQualifier}", ObjectQualifier));
        }
    }
}
