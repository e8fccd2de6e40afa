/*
 * Data access for the module's entities, built on the DotNetNuke data layer. EntityRepository<T>
 * provides CRUD and stored-procedure reads, and each method opens its own DataContext and disposes
 * it before returning, so calls share no connection or transaction. The derived repositories add
 * named stored procedures, reached either through DataContext with
 * "{databaseOwner}{objectQualifier}" placeholders that the data layer fills in, or through
 * SqlHelper with prefixes from Config and the connection string read in the constructor. Methods
 * that return IDataReader hand the open reader to the caller, who must read and close it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Data;
using DotNetNuke.Framework.Providers;
using System.Text;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    /// <summary>
    /// Entity repository for working with database entities.
    /// </summary>
    public class EntityRepository<T> : IEntityRepository<T> where T : class
    {
        /// <summary>
        /// Read once in the constructor and used by the SqlHelper calls in the derived
        /// repositories.
        /// </summary>
        private readonly string connectionString;
        private readonly string objectQualifier;
        private readonly string databaseOwner;

        public string ConnectionString => connectionString;

        /// <summary>
        /// Reads the connection string and the data provider's objectQualifier and databaseOwner
        /// attributes. It normalises them to end in "_" and "." so they can be placed directly in
        /// front of a procedure name; empty or whitespace values are kept as they are.
        /// </summary>
        public EntityRepository()
        {
            connectionString = DataProvider.Instance().UpgradeConnectionString;
            var providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
            var defaultprovider = (Provider)providerConfiguration.Providers[providerConfiguration.DefaultProvider];
            objectQualifier = defaultprovider.Attributes["objectQualifier"];
            if (!string.IsNullOrWhiteSpace(objectQualifier) && !objectQualifier.EndsWith("_"))
            {
                objectQualifier += "_";
            }

            databaseOwner = defaultprovider.Attributes["databaseOwner"];
            if (!string.IsNullOrWhiteSpace(databaseOwner) && !databaseOwner.EndsWith("."))
            {
                databaseOwner += ".";
            }
        }

        public void InsertItem(T entity)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<T>();
                rep.Insert(entity);
            }
        }

        /// <summary>
        /// Loads the entity by id and then deletes that instance, which takes two round trips, each
        /// with its own context.
        /// </summary>
        public void DeleteItem(int itemId)
        {
            T t = GetItem(itemId);
            DeleteItem(t);
        }

        public void DeleteItem(T entity)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<T>();
                rep.Delete(entity);
            }
        }

        /// <summary>
        /// Returns whatever rep.Get yields for the whole entity table, with no filter or paging.
        /// </summary>
        public IEnumerable<T> GetItems()
        {
            IEnumerable<T> items;
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<T>();
                items = rep.Get();
            }

            return items;
        }

        public T GetItem(int itemId)
        {
            T item;
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<T>();
                item = rep.GetById(itemId);
            }

            return item;
        }

        public void UpdateItem(T entity)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                var rep = ctx.GetRepository<T>();
                rep.Update(entity);
            }
        }

        /// <summary>
        /// procedureName is passed on unchanged, so the caller must supply any owner and qualifier,
        /// for example through BuildAdoProcedureName. args are handed to the procedure in the order
        /// given.
        /// </summary>
        public T GetItemFromProcedure(string procedureName, params object[] args)
        {
            T items;
            using (IDataContext ctx = DataContext.Instance())
            {
                items = ctx.ExecuteSingleOrDefault<T>(CommandType.StoredProcedure, procedureName, args);
            }

            return items;
        }

        public IEnumerable<T> GetItemsFromProcedure(string procedureName, params object[] args)
        {
            IEnumerable<T> items;
            using (IDataContext ctx = DataContext.Instance())
            {
                items = ctx.ExecuteQuery<T>(CommandType.StoredProcedure, procedureName, args);
            }

            return items;
        }

        /// <summary>
        /// Example: owner "dbo." and qualifier "dnn_" turn "MyProc" into "dbo.dnn_MyProc". When
        /// both attributes are empty, the name comes back unchanged.
        /// </summary>
        public string BuildAdoProcedureName(string procedure)
        {
            return new StringBuilder()
                .Append(databaseOwner)
                .Append(objectQualifier)
                .Append(procedure)
                .ToString();
        }
    }

    /// <summary>
    /// Repository for Export entities.
    /// </summary>
    public class ExportRepository : EntityRepository<Entities.ExportInfo>, IExportRepository
    {
        /// <summary>
        /// Runs the Prepare procedure for the given portal and export id; the next method runs the
        /// PrepareSelected variant with the same arguments. Neither returns anything.
        /// </summary>
        public void ZalneLix_UMS_ExportUsersPackages_Prepare(int portalId, int exportId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ExportUsersPackages_Prepare", portalId, exportId);
            }
        }

        public void ZalneLix_UMS_ExportUsersPackages_PrepareSelected(int portalId, int exportId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ExportUsersPackages_PrepareSelected", portalId, exportId);
            }
        }

        /// <summary>
        /// Returns the scalar result of the GetCount procedure as an int.
        /// </summary>
        public Int32 ZalneLix_UMS_ExportUsersPackages_GetCount(int exportId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                return ctx.ExecuteScalar<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ExportUsersPackages_GetCount", exportId);
            }
        }

        /// <summary>
        /// Reads the package's users into a DataTable. The roles for the same package are returned
        /// by the next method as a raw reader, which the caller must close to release its
        /// connection.
        /// </summary>
        public DataTable ZalneLix_UMS_GetExportUsers_ByExportPackage(int portalId, int exportId, int packageNo)
        {

            return Globals.ConvertDataReaderToDataTable(Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(ConnectionString, Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_GetExportUsers_ByExportPackage", portalId, exportId, packageNo));
        }
        public IDataReader ZalneLix_UMS_GetExportUsersRoles_ByExportPackage(int portalId, int exportId, int packageNo)
        {
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(ConnectionString, Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_GetExportUsersRoles_ByExportPackage", portalId, exportId, packageNo);
        }
        /// <summary>
        /// customTableName is sent as a procedure parameter rather than joined into SQL text here.
        /// The returned reader is owned by the caller.
        /// </summary>
        public IDataReader ZalneLix_UMS_ExternalTablesGetData(string customTableName)
        {

            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(ConnectionString, Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_ExternalTablesGetData", customTableName);
        }
        public DataTable ZalneLix_UMS_GetExportUsers(int portalId)
        {

            return Globals.ConvertDataReaderToDataTable(Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(ConnectionString, Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_GetExportUsers", portalId));
        }

        public IDataReader ZalneLix_UMS_GetExportUsersRoles(int portalId)
        {
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(ConnectionString, Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_GetExportUsersRoles", portalId);
        }

        /// <summary>
        /// Deletes through a stored procedure by task id, unlike the inherited DeleteItem, which
        /// goes through the repository.
        /// </summary>
        public void ZalneLix_UMS_ExportDelete(int taskId)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                ctx.Execute(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ExportDelete", taskId);
            }
        }

    }

    /// <summary>
    /// Repository for ImportPackage entities.
    /// </summary>
    public class ImportPackagesRepository : EntityRepository<Entities.ImportPackageInfo>, IImportPackagesRepository
    {
        /// <summary>
        /// SingleOrDefault returns null when the procedure gives no row and throws when it gives
        /// more than one.
        /// </summary>
        public ImportPackageInfo Get_NotImported()
        {
            ImportPackageInfo item = null;
            using (IDataContext ctx = DataContext.Instance())
            {
                item = ctx.ExecuteQuery<ImportPackageInfo>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ImportPackagesGet_NotImported").SingleOrDefault();
            }

            return item;
        }

        /// <summary>
        /// Follows the same single-row rule as above; NotImportedOnly is passed straight to the
        /// procedure.
        /// </summary>
        public ImportPackageInfo Get_ByImportId(int ImportId, bool NotImportedOnly)
        {
            ImportPackageInfo item = null;
            using (IDataContext ctx = DataContext.Instance())
            {
                item = ctx.ExecuteQuery<ImportPackageInfo>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ImportPackagesGet_ByImportId", ImportId, NotImportedOnly).SingleOrDefault();
            }

            return item;
        }

        /// <summary>
        /// Runs the update inside an explicit transaction on this context. On any failure it rolls
        /// back and rethrows the original exception, so callers see the error and nothing is
        /// committed.
        /// </summary>
        public void ImportPackagesUpdate(Int32 PackageId, Int32 ImportId, Int32 Status, DateTime ImportDate)
        {
            using (IDataContext ctx = DataContext.Instance())
            {
                try
                {
                    ctx.BeginTransaction();

                    ctx.Execute(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ImportPackagesUpdate", PackageId, ImportId, Status, ImportDate);

                    ctx.Commit();
                    
                }
                catch
                {
                    ctx.RollbackTransaction();
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Repository for ImportProfile entities.
    /// </summary>
    public class ImportProfilesRepository : EntityRepository<Entities.ImportProfileInfo>, IImportProfilesRepository
    {
        /// <summary>
        /// Returns an open reader over the rows for ImportId; the caller owns it and must close it.
        /// </summary>
        public IDataReader Get_ByImportId(int ImportId)
        {
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(ConnectionString, Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_ImportProfilesGet_ByImportId", ImportId);
        }
    }
}
