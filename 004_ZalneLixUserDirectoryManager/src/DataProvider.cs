/*
 * Abstract data access for the module: declares the database calls for user search, renaming,
 * dynamic questions and domain licence records. Instance() builds the concrete provider by
 * reflection and keeps the found constructor in DataCache, so later calls skip the type lookup
 * while each call still creates a new provider object.
 */
using System;
using System.Data;
using System.Reflection;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;
using System.Data.SqlClient;

namespace ZalneLix.UserDirectoryManager
{
    public abstract class DataProvider
    {
        /// <summary>
        /// Names the DNN "data" provider section whose DefaultProvider is read in Instance().
        /// </summary>
        private const string MDATAPROVIDERTYPE = "data";
        private const string MDATANAMESPACE = "ZalneLix.UserDirectoryManager";
        private const string MDATAASSEMBLYNAME = "ZalneLix.UserDirectoryManager";

        #region Abstract methods

        public abstract SqlCommand Command();
        public abstract SqlCommand GetCommand(string procedureName);

        /// <summary>
        /// Three search criteria, each a name, value, int and operator, combined by mainoperator;
        /// page and size pick the slice, three sort columns with types and a direction order it,
        /// and the total count comes back through recordcount.
        /// </summary>
        public abstract IDataReader MDPro_GetUsersQuick(int portalId,
            string search1name, string search1value, int search1profile, string search1operator,
            string search2name, string search2value, int search2profile, string search2operator,
            string search3name, string search3value, int search3profile, string search3operator,
            string mainoperator,
              int page, int size, int tabmoduleid,
              string order1, string order2, string order3, string direction,
              ref int recordcount, string order1Type, string order2Type, string order3Type);
        public abstract void RenameUser(int PortalId, int UserId, string NewUsername);
        #endregion

        #region "DynRails methods"

        //DynRails methods
        public abstract IDataReader GetQuesions(int moduleID);
        public abstract IDataReader GetQuestionValue(Guid questID, int userID);

        #endregion

        #region UDM licensing

        public abstract int ZalneLix_UDM_LicenseDomainsAdd(string Domain, string LastCheck, string DomainStatus);
        public abstract void ZalneLix_UDM_LicenseDomainsUpdate(int DomainLicId, string Domain, string LastCheck, string DomainStatus);
        public abstract void ZalneLix_UDM_LicenseDomainsDelete(int DomainLicId);
        public abstract IDataReader ZalneLix_UDM_LicenseDomainsGet(int DomainLicId);
        public abstract int ZalneLix_UDM_LicenseDomainsCountAll();
        public abstract IDataReader ZalneLix_UDM_LicenseDomainsGetAll();
        public abstract void ZalneLix_UDM_LicenseDomainsDeleteAll();
        public abstract IDataReader ZalneLix_UDM_GetDomainAliasByTabs();
        #endregion



        public static DataProvider Instance()
        {
            // The cache holds the ConstructorInfo, not a provider instance.
            ConstructorInfo ctor = (ConstructorInfo)DataCache.GetCache("ZalneLix.UserDirectoryManager.dataprovider");
            if (ctor == null)
            {
                ProviderConfiguration config = ProviderConfiguration.GetProviderConfiguration(MDATAPROVIDERTYPE);
                string _type = null;
                try
                {
                    _type = MDATANAMESPACE + "." + config.DefaultProvider + ", " + MDATAASSEMBLYNAME + "." + config.DefaultProvider;
                    // This assignment decides the type loaded: SqlDataProvider from the
                    // ZalneLix.UserDirectoryManager assembly, whatever config.DefaultProvider
                    // holds.
                    _type = "ZalneLix.UserDirectoryManager.SqlDataProvider" + ", " + "ZalneLix.UserDirectoryManager";
                    // throwOnError true makes an unknown type throw here, and the catch wraps it
                    // with the type name.
                    Type objType = System.Type.GetType(_type, true);
                    // Needs a public parameterless constructor on the provider type.
                    ctor = objType.GetConstructor(Type.EmptyTypes);
                    DataCache.SetCache("ZalneLix.UserDirectoryManager.dataprovider", ctor);
                }
                catch (Exception e)
                {
                    throw new ApplicationException("Could not load data provider " + _type, e);
                }
            }
            // Invoke with null passes no arguments and yields a new provider on every call.
            return (DataProvider)ctor.Invoke(null);
        }

    }
}
