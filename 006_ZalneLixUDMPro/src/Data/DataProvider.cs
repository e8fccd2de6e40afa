using System;
using System.Reflection;

using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace ZalneLix.UDM_Pro.Data
{
    /// <summary>
    /// Base for data access; Instance builds the concrete provider through reflection and caches
    /// its constructor.
    /// </summary>
    public abstract class DataProvider
    {
        //return the provider
        #region Shared/Static Methods

        private const string MDATAPROVIDERTYPE = "data";
        private const string MDATANAMESPACE = "ZalneLix.UDM_Pro.Data";
        private const string MDATAASSEMBLYNAME = "ZalneLix.UDM_Pro.Data";

        public static DataProvider Instance()
        {
            // The cache holds the parameterless constructor, not a provider instance, so every
            // call returns a new object.
            var objProvider = (ConstructorInfo)DataCache.GetCache(MDATANAMESPACE + ".dataprovider");
            if (objProvider == null)
            {
                var providerConfiguration = ProviderConfiguration.GetProviderConfiguration(MDATAPROVIDERTYPE);
                string assembly = "";
                try
                {
                    // Construct the full namespace of the provider's class name (as a string)
                    assembly = MDATANAMESPACE + "." + providerConfiguration.DefaultProvider + ", " + MDATAASSEMBLYNAME + "." + providerConfiguration.DefaultProvider;
                    // This overwrites the name built from configuration, so the type is always
                    // ZalneLix.UDM_Pro.Data.SqlDataProvider in the ZalneLix.UDM_Pro assembly.
                    assembly = MDATANAMESPACE + ".SqlDataProvider" + ", " + "ZalneLix.UDM_Pro";

                    // Get the Type object from that class name string using the System.Type object
                    var objType = Type.GetType(assembly, true);
                    // Now, we pull the constructor (ConstructorInfo) out of the type
                    objProvider = objType.GetConstructor(Type.EmptyTypes);

                    // Cache the ConstructorInfo so we don't have to build it each time.
                    DataCache.SetCache(MDATANAMESPACE + ".dataprovider", objProvider);
                }
                catch (Exception ex)
                {
                    // The assembly was not found, and we don't want to cache the error - we want to re-try each
                    // and every time so that if the provider does appear in the bin directory, we won't need to
                    // recycle/restart the web app...

                    throw new ApplicationException("Could not load data provider " + assembly, ex);
                }
            }

            // Invoke with null calls the parameterless constructor and returns a fresh instance.
            return (DataProvider)objProvider.Invoke(null);
        }

        #endregion

        #region Abstract methods

        public abstract System.Data.SqlClient.SqlCommand Command();
        public abstract System.Data.SqlClient.SqlCommand GetCommand(string procedureName);
        public abstract System.Data.SqlClient.SqlConnection GetConnection();


        public abstract System.Data.IDataReader ExecuteStoredProcedure(string pStoredProcName, params object[] parameters);

        public abstract System.Data.IDataReader ExecuteQuery(string pQueryText);

        #endregion
    }
}
