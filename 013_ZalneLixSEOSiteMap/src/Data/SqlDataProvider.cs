/*
 * Implements the module's data provider for SQL Server. The constructor reads the default provider
 * entry of the DotNetNuke "data" configuration once and fills the connection string, owner and
 * qualifier. Every database method then runs one stored procedure through SqlHelper, building its
 * name as owner + qualifier + procedure name. Readers are returned to the caller, who must close
 * them. Scalar results are converted to int or string, and non-query calls return nothing. All
 * methods depend on the settings the constructor fills, so no call is meaningful before
 * construction has read them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common;
using DotNetNuke.Framework.Providers;
using Microsoft.ApplicationBlocks.Data;
using System.Configuration;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.SEO.SiteMap.Data
{
	/// <summary>
	/// Summary description for SqlDataProvider.
	/// </summary>
	public class SqlDataProvider : DataProvider
	{

		#region Private Members

		/// <summary>
		/// Key of the provider section read from configuration; the same section names the default
		/// provider the constructor reads.
		/// </summary>
		public const string MPROVIDERTYPE = "data";

		/// <summary>
		/// Filled once by the constructor; the owner and qualifier keep their trailing separators
		/// so they can be placed directly in front of procedure names.
		/// </summary>
		public string _mConnectionString;
		public string _mProviderPath;
		public string _mObjectQualifier;
		public string _mDatabaseOwner;
		/// <summary>
		/// A field initializer runs before the constructor body, so the provider lookup in the
		/// constructor can rely on this being loaded.
		/// </summary>
		public ProviderConfiguration _mProviderConfiguration = ProviderConfiguration.GetProviderConfiguration(MPROVIDERTYPE);


		public SqlDataProvider() {

			// read the configuration specific information for this provider
			Provider objProvider = ((Provider) (_mProviderConfiguration.Providers[_mProviderConfiguration.DefaultProvider]));

			// Read the attributes for this provider
            _mConnectionString = objProvider.Attributes["connectionString"];
            // A named entry in the connectionStrings section overrides the inline connectionString
            // attribute, but only when both the attribute name and the stored string are
            // non-empty.
            if (objProvider.Attributes["connectionStringName"] != "" && ConfigurationManager.ConnectionStrings[objProvider.Attributes["connectionStringName"]].ConnectionString != "")
			{
                _mConnectionString = ConfigurationManager.ConnectionStrings[objProvider.Attributes["connectionStringName"]].ConnectionString;
			}
			_mProviderPath = objProvider.Attributes["providerPath"];
			_mObjectQualifier = objProvider.Attributes["objectQualifier"];

			// Appending the underscore lets the qualifier be concatenated directly: "dnn" becomes
			// "dnn_", so a procedure resolves as "dnn_ZalneLix_..."; an empty qualifier stays
			// empty and adds nothing.
			if (_mObjectQualifier != "" && !_mObjectQualifier.EndsWith("_")) {
				_mObjectQualifier += "_";
			}

			_mDatabaseOwner = objProvider.Attributes["databaseOwner"];

			// Likewise the owner gets a trailing dot: "dbo" becomes "dbo.", and combined with the
			// qualifier a name reads "dbo.dnn_ZalneLix_...".
			if (_mDatabaseOwner != "" && !_mDatabaseOwner.EndsWith(".")) {
				_mDatabaseOwner += ".";
			}

		}

		/// <summary>
		/// Read-only views of the constructor's settings; the procedure methods below read these
		/// properties, not the fields.
		/// </summary>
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

		#endregion

		#region Private Methods

		/// <summary>
		/// Passes the field through Null.GetNull with DBNull.Value as the replacement, so a
		/// platform null value can be sent to a procedure as a database null.
		/// </summary>
		public object GetNull(object Field)
		{
			return Null.GetNull(Field, DBNull.Value);
		}

		#endregion

		#region Database procedures

        /// <summary>
        /// SqlHelper assigns the values to the procedure's parameters by position, so the argument
        /// order here must follow the procedure's declared order; includeOnlyActive is typed object
        /// and passed on unchanged.
        /// </summary>
        public override IDataReader ZalneLix_SiteMap_NorderelGetAllProducts(int portalID, object includeOnlyActive)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_NorderelGetAllProducts",
                                            portalID,
                                            includeOnlyActive);
        }

        public override int ZalneLix_SiteMap_GetTabModuleId_ByPortal(int portalID)
        {
            // ExecuteScalar gives the first column of the first row; when no row comes back the
            // result is null and Convert.ToInt32 turns it into 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_GetTabModuleId_ByPortal", portalID));
        }

        public override IDataReader ZalneLix_SiteMap_GetActiveForumsTopics(int portalID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_GetActiveForumsTopics", portalID);
        }

        public override IDataReader ZalneLix_SiteMap_GetVantrianProperites(int portalID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_GetVantrianProperites", portalID);
        }

        public override IDataReader ZalneLix_SiteMap_UVGGetAllVideos()
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_UVGGetAllVideos");
        }

        public override IDataReader ZalneLix_CB_Admin_FullView_GetTabId(int ArticleID, int PortalId)
        {
            // Two values, sent in the order article id then portal id, matching the procedure's
            // parameter order.
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_CB_Admin_FullView_GetTabId", ArticleID, PortalId);
        }

       public override IDataReader ZalneLix_SiteMap_CB_GetArticlesByPortal(int PortalId)
        {
           return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_CB_GetArticlesByPortal", PortalId);   
        }

        public override IDataReader ZalneLix_SEOUP_RedirectRulesGet_ByTabId_Status200(int tabId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SEOUP_RedirectRulesGet_ByTabId_Status200", tabId);
        }

        public override string ZalneLix_SiteMap_NewsArticles_GetSEOShorternID(int tabId)
        {
            // Convert.ToString turns a missing row (null) or a database null into an empty string,
            // so callers get "" rather than null.
            return Convert.ToString(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_NewsArticles_GetSEOShorternID", tabId));
        }

        public override string ZalneLix_SiteMap_NorderelGetProductUrl(int productId)
        {
            return Convert.ToString(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_NorderelGetProductUrl", productId));
        }

        public override IDataReader ZalneLix_SiteMap_NorderelGetCategories()
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_NorderelGetCategories");
        }

        public override IDataReader ZalneLix_SiteMap_GetActiveSocialUserVanityNames(int portalID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_GetActiveSocialUserVanityNames", portalID);
        }

        public override IDataReader ZalneLix_SiteMap_GetActiveSocialGroupVanityNames(int portalID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_GetActiveSocialGroupVanityNames", portalID);
        }

        public override int ZalneLix_SiteMap_LicenseDomainsAdd(string Domain, string LastCheck, string DomainStatus)
        {
            // Returns the procedure's scalar converted to int; LastCheck and DomainStatus are sent
            // as strings, so their format is whatever the caller builds.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_LicenseDomainsAdd", Domain, LastCheck, DomainStatus));
        }

        public override void ZalneLix_SiteMap_LicenseDomainsUpdate(int DomainLicId, string Domain, string LastCheck, string DomainStatus)
        {
            // Sends four values by position and returns nothing, so a caller cannot tell from here
            // how many rows changed.
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_LicenseDomainsUpdate", DomainLicId, Domain, LastCheck, DomainStatus);
        }

        public override void ZalneLix_SiteMap_LicenseDomainsDelete(int DomainLicId)
        {
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_LicenseDomainsDelete", DomainLicId);
        }

        public override IDataReader ZalneLix_SiteMap_LicenseDomainsGet(int DomainLicId)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_LicenseDomainsGet", DomainLicId);
        }

        public override int ZalneLix_SiteMap_LicenseDomainsCountAll()
        {
            // Same scalar handling as above: an empty result becomes 0.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_LicenseDomainsCountAll"));
        }

        public override IDataReader ZalneLix_SiteMap_LicenseDomainsGetAll()
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_LicenseDomainsGetAll");
        }

        public override void ZalneLix_SiteMap_LicenseDomainsDeleteAll()
        {
            // Takes no parameters, so which rows go is decided entirely inside the procedure.
            SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_LicenseDomainsDeleteAll");
        }

        public override IDataReader ZalneLix_SiteMap_GetDomainAliasByTabs()
        {
            // Takes no portal id, unlike most readers here.
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_GetDomainAliasByTabs");
        }

        public override IDataReader ZalneLix_SiteMap_GetLiveBlogPosts(int portalID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_GetLiveBlogPosts", portalID);
        }

        public override IDataReader ZalneLix_SiteMap_GetSunBlogEntries(int portalID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_GetSunBlogEntries", portalID);
        }

        public override IDataReader ZalneLix_SiteMap_EasyDNNNewEntries(int portalID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_EasyDNNNewEntries", portalID);
        }

        public override IDataReader ZalneLix_SiteMap_GetNBStoreProductDetailsTab(int portalID)
        {
            // The NBStore readers below all take only the portal id and differ only in the
            // procedure they call.
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_GetNBStoreProductDetailsTab", portalID);
        }

        public override IDataReader ZalneLix_SiteMap_NBStore_GetCategories(int portalID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_NBStore_GetCategories", portalID);
        }

        public override IDataReader ZalneLix_SiteMap_NBStore_GetProducts(int portalID)
        {
            return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "ZalneLix_SiteMap_NBStore_GetProducts", portalID);
        }

		#endregion

	}
}
