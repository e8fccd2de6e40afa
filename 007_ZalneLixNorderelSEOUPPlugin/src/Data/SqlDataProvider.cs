/*
 * Reads the default "data" provider's settings from DotNetNuke configuration once per instance,
 * then maps each catalog and friendly-URL operation to one SQL Server stored procedure call
 * through SqlHelper. Every procedure name is built as DatabaseOwner + ObjectQualifier + a fixed
 * name, so the constructor must normalise those two prefixes before any call is made. Scalar
 * results are converted to string, bool or int, and readers are handed back open to the caller.
 * Two methods send inline SQL text instead of a procedure name.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.ApplicationBlocks.Data;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.Norderel.SEOUP.Plugin.Data
{
    /// <summary>
    /// Implements the abstract DataProvider operations; after construction an instance holds only
    /// read-only settings, so calls share no other state.
    /// </summary>
    public class SqlDataProvider : DataProvider
    {
        #region Private Members
        public const string Mprovidertype = "data";
        public string _mConnectionString;
        public string _mProviderPath;
        public string _mObjectQualifier;
        public string _mDatabaseOwner;
       
        /// <summary>
        /// Field initializers run before the constructor body, so this configuration is already
        /// loaded when the constructor looks up the default provider in it.
        /// </summary>
        public ProviderConfiguration _mProviderConfiguration = DotNetNuke.Framework.Providers.ProviderConfiguration.GetProviderConfiguration(Mprovidertype);
        
        #endregion

        #region Constructors
        public  SqlDataProvider()
        {
            //Read the configuration specific information for this provider
            Provider _mObjProvider = ((Provider)(_mProviderConfiguration.Providers[_mProviderConfiguration.DefaultProvider]));

            //Read the attributes for this provider
            //Get Connection string from web.config
            _mConnectionString = _mObjProvider.Attributes["connectionString"];

            // The named entry replaces the inline connectionString only when both the
            // connectionStringName attribute and the appSettings value it points to are non-empty;
            // otherwise the inline attribute value stays.
            if (!string.IsNullOrEmpty(_mObjProvider.Attributes["connectionStringName"]) && !string.IsNullOrEmpty(ConfigurationSettings.AppSettings[_mObjProvider.Attributes["connectionStringName"]]))
            {
                _mConnectionString = ConfigurationSettings.AppSettings[_mObjProvider.Attributes["connectionStringName"]];
            }

            //Get Provider path from web.config (presently not used - reseved for future usage)
            _mProviderPath = _mObjProvider.Attributes["providerPath"];

            //Get Object Qualifier from web.config (if present) 
            _mObjectQualifier = _mObjProvider.Attributes["objectQualifier"];

            // A non-empty qualifier gets a trailing underscore so it joins procedure names
            // cleanly: "dnn" becomes "dnn_" and "dnn_" is left as is, while an empty qualifier
            // adds nothing to names.
            if (_mObjectQualifier != "" && _mObjectQualifier.EndsWith("_") == false)
            {
                _mObjectQualifier += "_";
            }

            //Get database owner from web.config (if present) 
            _mDatabaseOwner = _mObjProvider.Attributes["databaseOwner"];

            // The owner gets a trailing dot the same way, so "dbo" becomes "dbo.", and with
            // qualifier "dnn_" a call targets "dbo.dnn_ZalneLix_Norderel_GetProductName".
            if (_mDatabaseOwner != "" && _mDatabaseOwner.EndsWith(".") == false)
            {
                _mDatabaseOwner += ".";
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Read-only after construction; every method below passes it to SqlHelper, which opens a
        /// connection for each call.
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

        /// <summary>
        /// Hands the field to DotNetNuke's Null helper with DBNull.Value as the replacement, so a
        /// value that helper treats as the null marker for its type becomes a database NULL.
        /// </summary>
        public object GetNull(object field)
        {
            return Null.GetNull(field, DBNull.Value);
        }
        #endregion

        #region object methods
        //Catalog specific:


        public override string ZalneLix_Norderel_GetProductName(int productId)
        {
            // SqlHelper matches the trailing arguments to the procedure's parameters by position,
            // so their order here must follow the procedure's declaration; a missing or NULL
            // scalar becomes an empty string through Convert.ToString.
            return Convert.ToString(SqlHelper.ExecuteScalar(
            ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_GetProductName",
            productId));
        }

        public override string ZalneLix_Norderel_GetCategoryName(int categoryId)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar(
            ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_GetCategoryName",
            categoryId));
        }

        public override string ZalneLix_Norderel_GetCategoryNameEx(int categoryId)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar(
            ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_GetCategoryNameEx",
            categoryId));
        }


        /// <summary>
        /// No arguments are sent; the first column of the result is read as a bool, and
        /// Convert.ToBoolean gives false when no row comes back.
        /// </summary>
        public override bool ZalneLix_Norderel_Update_RebuildCache()
        {
            return Convert.ToBoolean(
          SqlHelper.ExecuteScalar(ConnectionString,
            DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_Update_RebuildCache"));
        }

        /// <summary>
        /// The seven values go to the procedure in exactly this order, url first and pLocale last;
        /// the first column of its result is returned as an int, or 0 when there is no row.
        /// </summary>
        public override int ZalneLix_Norderel_FreeUrlRulesAdd(string url, string urlRewrite,
        int tabId, int pStruct, int productId, int categoryId, string pLocale)
        {
            return Convert.ToInt32(
              SqlHelper.ExecuteScalar(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRulesAdd",
              url, urlRewrite, tabId, pStruct, productId, categoryId, pLocale));
        }

        /// <summary>
        /// Sends catRuleId first and the three new values after it; the row count that
        /// ExecuteNonQuery returns is dropped.
        /// </summary>
        public override void ZalneLix_Norderel_FreeUrlRulesUpdate(int catRuleId, string url, string urlRewrite, int tabId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
              DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRulesUpdate", catRuleId, url, urlRewrite, tabId);
        }

        public override void ZalneLix_Norderel_FreeUrlRulesDelete(int catRuleId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
              DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRulesDelete", catRuleId);
        }

        /// <summary>
        /// The reader is returned still open with its connection tied to it, so the caller must
        /// close or dispose the reader to release that connection.
        /// </summary>
        public override IDataReader ZalneLix_Norderel_FreeUrlRulesGet(int catRuleId)
        {
            return (IDataReader)
              SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRulesGet", catRuleId);
        }

        /// <summary>
        /// Convert.ToInt32 yields 0 when the procedure returns no row.
        /// </summary>
        public override int ZalneLix_Norderel_FreeUrlRulesCountAll()
        {
            return Convert.ToInt32(
              SqlHelper.ExecuteScalar(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRulesCountAll"));
        }

        public override IDataReader ZalneLix_Norderel_FreeUrlRulesGetAll()
        {
            return (IDataReader)
              SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRulesGetAll");
        }

        /// <summary>
        /// A single procedure call with no filter argument; the scheduled delete job calls it
        /// before it regenerates rules for all products.
        /// </summary>
        public override void ZalneLix_Norderel_FreeUrlRulesDeleteAll()
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
              DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRulesDeleteAll");
        }

        public override IDataReader ZalneLix_Norderel_FreeUrlRules_GetByUrlRewrite(string urlRewrite)
        {
            return (IDataReader)
              SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRules_GetByUrlRewrite", urlRewrite);
        }

        public override IDataReader ZalneLix_Norderel_FreeUrlRules_GetByUrl(string url, int PortalId)
        {
            return (IDataReader)
              SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRules_GetByUrl", url, PortalId);
        }
        public override IDataReader ZalneLix_Norderel_GetDomainAliasByTabID(int tabId)
        {
            return (IDataReader)
              SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_GetDomainAliasByTabID", tabId);
        }
        public override bool ZalneLix_Norderel_FreeUrlRules_UrlExists(string pUrl, string pUrlRewrite)
        {
            return Convert.ToBoolean(
              SqlHelper.ExecuteScalar(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRules_UrlExists", pUrl, pUrlRewrite));
        }
        public override int ZalneLix_Norderel_GetUrlStructureType()
        {
            return Convert.ToInt32(
              SqlHelper.ExecuteScalar(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_GetUrlStructureType")); ;
        }

        /// <summary>
        /// pDefaultValue is passed to the procedure alongside the name rather than applied here, so
        /// any fallback to it happens in SQL.
        /// </summary>
        public override string ZalneLix_Norderel_GetModuleSetting(string pSettingName, string pDefaultValue)
        {
            return Convert.ToString(
              SqlHelper.ExecuteScalar(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_GetModuleSetting", pSettingName, pDefaultValue));
        }

        public override void ZalneLix_Norderel_FreeUrlRulesDelete_ByUrlRewrite(string urlRewrite)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
              DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRulesDelete_ByUrlRewrite", urlRewrite);
        }

        public override void ZalneLix_Norderel_Delete_txtSearch()
        {
            SqlHelper.ExecuteNonQuery(ConnectionString,
              DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_Delete_txtSearch");
        }
        public override IDataReader ZalneLix_Norderel_GetProductsNames()
        {
            return (IDataReader)
              SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_GetProductsNames");
        }
        public override IDataReader ZalneLix_Norderel_GetDomainAliasByTabs()
        {
            return (IDataReader)
              SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_GetDomainAliasByTabs");
        }
        /// <summary>
        /// source is passed untyped as an object, and SqlHelper assigns it as is to the procedure's
        /// parameter.
        /// </summary>
        public override IDataReader ZalneLix_Norderel_GetCategoriesNames(object source)
        {
            return (IDataReader)
              SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_GetCategoriesNames", source);
        }
        public override IDataReader ZalneLix_Norderel_NorderelGetAllProducts(int portalId)
        {
            return (IDataReader)
              SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_NorderelGetAllProducts", portalId);
        }
        public override IDataReader ZalneLix_Norderel_FreeUrlRules_Get200ByCatRuleId(int catRuleId)
        {
            return (IDataReader)
               SqlHelper.ExecuteReader(ConnectionString,
                DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_FreeUrlRules_Get200ByCatRuleId", catRuleId);
        }
        //Advanced Searc specific:

        public override IDataReader CAT_GetResource()
        {
            // Sends SQL text instead of a procedure, with dbo.CAT_Resources written in full, so
            // DatabaseOwner and ObjectQualifier are not applied. In LIKE, _ matches any one
            // character, so 'advcat_%name%' matches names beginning with "advcat", then one more
            // character, with "name" somewhere after it.
            return (IDataReader)SqlHelper.ExecuteReader(ConnectionString,
                      System.Data.CommandType.Text,
                        "select * from dbo.CAT_Resources  where name like 'advcat_%name%' or name like 'Product_%name%'");
        }
        public override IDataReader Apollo_GetLocalizedTabNames()
        {
            // Also inline SQL, but the table name gets the same owner and qualifier prefixes as
            // procedure names, for example "dbo.dnn_Apollo_TabLocalization", and only TabID,
            // Locale and TabName are returned.
            return (IDataReader)SqlHelper.ExecuteReader(ConnectionString,
                      System.Data.CommandType.Text,
                      "select TabID, Locale, TabName from " + DatabaseOwner + ObjectQualifier + "Apollo_TabLocalization");
        }
        public override IDataReader ZalneLix_Norderel_NorderelGetCategories()
        {
            return (IDataReader)SqlHelper.ExecuteReader(ConnectionString,
             DatabaseOwner + ObjectQualifier + "ZalneLix_Norderel_NorderelGetCategories");
        }
        #endregion

    }

}
