/*
 * Generic data-access wrapper over the DNN DataContext for any entity class T. Each CRUD or
 * stored-procedure method opens its own context, works through GetRepository<T> or an Execute
 * call, and disposes the context before returning. The constructor also reads the data provider's
 * objectQualifier and databaseOwner so that BuildAdoProcedureName can produce fully prefixed
 * procedure names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web.Configuration;

using System.Data.SqlClient;
using DotNetNuke.Data;
using DotNetNuke.Framework.Providers;
using System.Linq;

namespace ZalneLix.UDM_Pro.Components
{
    /// <summary>
    /// Provides a basic dataaccess-layer where the object can be instantiated and 
    /// the methods can be used to access and retrieve data from the database
    /// </summary>
    public class EntityRepository<T> : IEntityRepository<T> where T : class
    {

        /// <summary>
        /// Upgrade connection string from the DNN data provider. It is only exposed through
        /// ConnectionString; the data methods below go through DataContext instead.
        /// </summary>
        private readonly string connectionString;
        private readonly string objectQualifier;
        private readonly string databaseOwner;

        public string ConnectionString { get { return connectionString; } }

        public EntityRepository()
        {
            connectionString = DotNetNuke.Data.DataProvider.Instance().UpgradeConnectionString;
            ProviderConfiguration providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
            Provider provider = (Provider)providerConfiguration.Providers[providerConfiguration.DefaultProvider];
            // Both attributes are normalized to end in their separator so they can be concatenated
            // directly: qualifier "dnn" becomes "dnn_" and owner "dbo" becomes "dbo.". Empty or
            // whitespace values are left unchanged.
            this.objectQualifier = provider.Attributes["objectQualifier"];
            if (!string.IsNullOrWhiteSpace(objectQualifier) && !objectQualifier.EndsWith("_"))
            {
                objectQualifier = objectQualifier + "_";
            }
            this.databaseOwner = provider.Attributes["databaseOwner"];
            if (!string.IsNullOrWhiteSpace(databaseOwner) && !databaseOwner.EndsWith("."))
            {
                databaseOwner = databaseOwner + ".";
            }

        }
        public void InsertItem(T entity)
        {
            using (DotNetNuke.Data.IDataContext ctx = DotNetNuke.Data.DataContext.Instance())
            {
                ctx.GetRepository<T>().Insert(entity);
            }
        }


        /// <summary>
        /// Uses two separate contexts: the entity is fetched by id first, then passed to the entity
        /// overload to be deleted.
        /// </summary>
        public void DeleteItem(int itemId)
        {
            var entity = GetItem(itemId);
            DeleteItem(entity);
        }

        public void DeleteItem(T entity)
        {
            using (DotNetNuke.Data.IDataContext ctx = DotNetNuke.Data.DataContext.Instance())
            {
                ctx.GetRepository<T>().Delete(entity);
            }
        }

        public IEnumerable<T> GetItems()
        {
            IEnumerable<T> items;
            using (DotNetNuke.Data.IDataContext ctx = DotNetNuke.Data.DataContext.Instance())
            {
                items = ctx.GetRepository<T>().Get();
            }
            return items;
        }

        public T GetItem(int itemId)
        {
            T item;
            using (DotNetNuke.Data.IDataContext ctx = DotNetNuke.Data.DataContext.Instance())
            {
                item = ctx.GetRepository<T>().GetById(itemId);

            }
            return item;
        }

        public void UpdateItem(T entity)
        {
            using (DotNetNuke.Data.IDataContext ctx = DotNetNuke.Data.DataContext.Instance())
            {
                ctx.GetRepository<T>().Update(entity);

            }
        }
        /// <summary>
        /// Runs procedureName as a stored procedure, with args as its positional parameters. It
        /// maps the single result row, or the default of T, to the return value.
        /// </summary>
        public T GetItemFromProcedure(string procedureName, params object[] args)
        {
            T item;
            using (DotNetNuke.Data.IDataContext ctx = DotNetNuke.Data.DataContext.Instance())
            {
                item = ctx.ExecuteSingleOrDefault<T>(System.Data.CommandType.StoredProcedure, procedureName, args);


            }
            return item;
        }
        /// <summary>
        /// Same call pattern as GetItemFromProcedure, but every returned row is mapped to a T.
        /// </summary>
        public IEnumerable<T> GetItemsFromProcedure(string procedureName, params object[] args)
        {
            IEnumerable<T> item;
            using (DotNetNuke.Data.IDataContext ctx = DotNetNuke.Data.DataContext.Instance())
            {
                item = ctx.ExecuteQuery<T>(System.Data.CommandType.StoredProcedure, procedureName, args);


            }
            return item;
        }
        /// <summary>
        /// Prepends owner and qualifier to the name: "dbo." and "dnn_" with "GetUsers" give
        /// "dbo.dnn_GetUsers". A null or empty part adds nothing, since StringBuilder.Append
        /// ignores null, leaving plain "GetUsers".
        /// </summary>
        public string BuildAdoProcedureName(string procedure)
        {
            return new StringBuilder().Append(databaseOwner).Append(objectQualifier).Append(procedure).ToString();
        }

    }
}
