// Stand-in for DNN's DAL2 (DotNetNuke.Data: IDataContext, IRepository<T>; PetaPoco-based in DNN): SQL with PetaPoco's
// @0, @1, ... arguments and {databaseOwner}/{objectQualifier} tokens, stored procedures with their values in order,
// and repositories of entities mapped by their DataAnnotations, on MariaDB through SqlHelper.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Data.PetaPoco;
using Microsoft.ApplicationBlocks.Data;

namespace DotNetNuke.Data
{
    public interface IDataContext : IDisposable
    {
        IRepository<T> GetRepository<T>() where T : class;

        void Execute(CommandType type, string sql, params object[] args);

        IEnumerable<T> ExecuteQuery<T>(CommandType type, string sql, params object[] args);

        T ExecuteScalar<T>(CommandType type, string sql, params object[] args);

        T ExecuteSingleOrDefault<T>(CommandType type, string sql, params object[] args);

        void BeginTransaction();

        void Commit();

        void RollbackTransaction();
    }

    public interface IRepository<T> where T : class
    {
        IEnumerable<T> Get();

        T GetById<TProperty>(TProperty id);

        IEnumerable<T> Find(string sqlCondition, params object[] args);

        void Insert(T item);

        void Update(T item);

        void Delete(T item);
    }

    public class DataContext
    {
        public static IDataContext Instance()
        {
            return new PetaPocoDataContext();
        }
    }
}

namespace DotNetNuke.Data.PetaPoco
{
    public class PetaPocoDataContext : IDataContext
    {
        public IRepository<T> GetRepository<T>() where T : class
        {
            return new PetaPocoRepository<T>(this);
        }

        public void Execute(CommandType type, string sql, params object[] args)
        {
            if (type == CommandType.StoredProcedure)
            {
                SqlHelper.ExecuteNonQuery(Connection, Tokens(sql), args);
            }
            else
            {
                SqlHelper.ExecuteNonQuery(Connection, CommandType.Text, Arguments(sql, args), Parameters(args));
            }
        }

        public IEnumerable<T> ExecuteQuery<T>(CommandType type, string sql, params object[] args)
        {
            return Map<T>(Query(type, sql, args));
        }

        public T ExecuteScalar<T>(CommandType type, string sql, params object[] args)
        {
            DataTable table = Query(type, sql, args);
            return table.Rows.Count == 0 ? default(T) : (T)Convert(table.Rows[0][0], typeof(T));
        }

        public T ExecuteSingleOrDefault<T>(CommandType type, string sql, params object[] args)
        {
            return Map<T>(Query(type, sql, args)).FirstOrDefault();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Each call runs on a connection of its own and commits as it runs; a transaction here spans no more than
        /// one call, which is how the parts use it.
        /// </summary>
        public void BeginTransaction()
        {
        }

        public void Commit()
        {
        }

        public void RollbackTransaction()
        {
        }

        internal DataTable Query(CommandType type, string sql, object[] args)
        {
            if (type == CommandType.StoredProcedure)
            {
                return SqlHelper.ExecuteDataset(Connection, Tokens(sql), args).Tables[0];
            }
            DataSet result = SqlHelper.ExecuteDataset(Connection, CommandType.Text, Arguments(sql, args), Parameters(args));
            return result.Tables.Count == 0 ? new DataTable() : result.Tables[0];
        }

        private static string Connection
        {
            get { return DataProvider.Instance().ConnectionString; }
        }

        internal static string Tokens(string sql)
        {
            DataProvider provider = DataProvider.Instance();
            return sql.Replace("{databaseOwner}", provider.DatabaseOwner).Replace("{objectQualifier}", provider.ObjectQualifier);
        }

        /// <summary>PetaPoco's @0, @1, ... as named parameters @p0, @p1, ...; a list argument as its items @p0_0, @p0_1, ...</summary>
        private static string Arguments(string sql, object[] args)
        {
            return Regex.Replace(Tokens(sql), @"(?<![@\w])@(\d+)\b", delegate(Match match)
            {
                int index = int.Parse(match.Groups[1].Value);
                System.Collections.ICollection list = args != null && index < args.Length ? List(args[index]) : null;
                if (list == null)
                {
                    return "@p" + index;
                }
                List<string> names = new List<string>();
                for (int i = 0; i < list.Count; i++)
                {
                    names.Add("@p" + index + "_" + i);
                }
                return list.Count == 0 ? "NULL" : string.Join(", ", names.ToArray());
            });
        }

        private static System.Collections.ICollection List(object arg)
        {
            return arg is string || arg is byte[] ? null : arg as System.Collections.ICollection;
        }

        private static SqlParameter[] Parameters(object[] args)
        {
            args = args ?? new object[0];
            List<SqlParameter> parameters = new List<SqlParameter>();
            for (int i = 0; i < args.Length; i++)
            {
                System.Collections.ICollection list = List(args[i]);
                if (list == null)
                {
                    parameters.Add(new SqlParameter("@p" + i, args[i] ?? DBNull.Value));
                    continue;
                }
                int item = 0;
                foreach (object value in list)
                {
                    parameters.Add(new SqlParameter("@p" + i + "_" + item++, value ?? DBNull.Value));
                }
            }
            return parameters.ToArray();
        }

        /// <summary>Rows as T: a simple type from the first column, object/dynamic as a dynamic row, else the entity's properties by column.</summary>
        internal static IEnumerable<T> Map<T>(DataTable table)
        {
            List<T> items = new List<T>();
            Type type = typeof(T);
            foreach (DataRow row in table.Rows)
            {
                if (type == typeof(object))
                {
                    IDictionary<string, object> item = new ExpandoObject();
                    foreach (DataColumn column in table.Columns)
                    {
                        item[column.ColumnName] = row[column] == DBNull.Value ? null : row[column];
                    }
                    items.Add((T)item);
                }
                else if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || Nullable.GetUnderlyingType(type) != null)
                {
                    items.Add((T)Convert(row[0], type));
                }
                else
                {
                    T item = Activator.CreateInstance<T>();
                    foreach (DataColumn column in table.Columns)
                    {
                        PropertyInfo property = EntityMap.Property(type, column.ColumnName);
                        if (property != null && property.CanWrite)
                        {
                            property.SetValue(item, Convert(row[column], property.PropertyType), null);
                        }
                    }
                    items.Add(item);
                }
            }
            return items;
        }

        internal static object Convert(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (target.IsInstanceOfType(value))
            {
                return value;
            }
            if (target.IsEnum)
            {
                return Enum.ToObject(target, System.Convert.ToInt32(value));
            }
            if (target == typeof(Guid))
            {
                return new Guid(value.ToString());
            }
            return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>An entity's table, key and columns, as its DataAnnotations name them.</summary>
    internal static class EntityMap
    {
        internal static string Table(Type type)
        {
            TableNameAttribute table = (TableNameAttribute)Attribute.GetCustomAttribute(type, typeof(TableNameAttribute));
            return DataProvider.Instance().DatabaseOwner + DataProvider.Instance().ObjectQualifier + (table == null ? type.Name : table.TableName);
        }

        internal static PrimaryKeyAttribute Key(Type type)
        {
            return (PrimaryKeyAttribute)Attribute.GetCustomAttribute(type, typeof(PrimaryKeyAttribute));
        }

        internal static string Column(PropertyInfo property)
        {
            ColumnNameAttribute column = (ColumnNameAttribute)Attribute.GetCustomAttribute(property, typeof(ColumnNameAttribute));
            return column == null ? property.Name : column.ColumnName;
        }

        internal static PropertyInfo Property(Type type, string columnName)
        {
            foreach (PropertyInfo property in type.GetProperties())
            {
                if (string.Equals(Column(property), columnName, StringComparison.OrdinalIgnoreCase) && !Attribute.IsDefined(property, typeof(IgnoreColumnAttribute)))
                {
                    return property;
                }
            }
            return null;
        }

        /// <summary>The properties written to the table: not read-only, not ignored, of a simple type.</summary>
        internal static List<PropertyInfo> Written(Type type)
        {
            List<PropertyInfo> written = new List<PropertyInfo>();
            foreach (PropertyInfo property in type.GetProperties())
            {
                Type propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (property.CanRead && property.CanWrite && !Attribute.IsDefined(property, typeof(ReadOnlyColumnAttribute)) && !Attribute.IsDefined(property, typeof(IgnoreColumnAttribute)) &&
                    (propertyType.IsPrimitive || propertyType.IsEnum || propertyType == typeof(string) || propertyType == typeof(decimal) || propertyType == typeof(DateTime) || propertyType == typeof(Guid)))
                {
                    written.Add(property);
                }
            }
            return written;
        }
    }

    public class PetaPocoRepository<T> : IRepository<T> where T : class
    {
        private readonly PetaPocoDataContext _context;

        public PetaPocoRepository(PetaPocoDataContext context)
        {
            _context = context;
        }

        /// <summary>
        /// This reads the table on every call, whereas DNN's repository serves entities marked
        /// Cacheable from its cache.
        /// </summary>
        public IEnumerable<T> Get()
        {
            return _context.ExecuteQuery<T>(CommandType.Text, "SELECT * FROM " + EntityMap.Table(typeof(T)));
        }

        public T GetById<TProperty>(TProperty id)
        {
            return Find(EntityMap.Key(typeof(T)).ColumnName + " = @0", id).FirstOrDefault();
        }

        /// <summary>
        /// The stub adds WHERE itself, so the condition is passed without it; DNN's repository
        /// takes the condition with its own WHERE.
        /// </summary>
        public IEnumerable<T> Find(string sqlCondition, params object[] args)
        {
            return _context.ExecuteQuery<T>(CommandType.Text, "SELECT * FROM " + EntityMap.Table(typeof(T)) + " WHERE " + sqlCondition, args);
        }

        public void Insert(T item)
        {
            PrimaryKeyAttribute key = EntityMap.Key(typeof(T));
            List<string> columns = new List<string>();
            List<object> values = new List<object>();
            PropertyInfo keyProperty = null;
            foreach (PropertyInfo property in EntityMap.Written(typeof(T)))
            {
                if (key != null && string.Equals(EntityMap.Column(property), key.ColumnName, StringComparison.OrdinalIgnoreCase))
                {
                    keyProperty = property;
                    if (key.AutoIncrement)
                    {
                        continue;
                    }
                }
                columns.Add(EntityMap.Column(property));
                values.Add(property.GetValue(item, null));
            }
            StringBuilder sql = new StringBuilder("INSERT INTO ").Append(EntityMap.Table(typeof(T))).Append(" (").Append(string.Join(", ", columns)).Append(") VALUES (");
            for (int i = 0; i < values.Count; i++)
            {
                sql.Append(i == 0 ? "" : ", ").Append("@").Append(i);
            }
            sql.Append("); SELECT LAST_INSERT_ID()");
            object id = _context.ExecuteScalar<object>(CommandType.Text, sql.ToString(), values.ToArray());
            if (keyProperty != null && key.AutoIncrement)
            {
                keyProperty.SetValue(item, PetaPocoDataContext.Convert(id, keyProperty.PropertyType), null);
            }
        }

        public void Update(T item)
        {
            PrimaryKeyAttribute key = EntityMap.Key(typeof(T));
            List<string> sets = new List<string>();
            List<object> values = new List<object>();
            object id = null;
            foreach (PropertyInfo property in EntityMap.Written(typeof(T)))
            {
                if (string.Equals(EntityMap.Column(property), key.ColumnName, StringComparison.OrdinalIgnoreCase))
                {
                    id = property.GetValue(item, null);
                    continue;
                }
                sets.Add(EntityMap.Column(property) + " = @" + values.Count);
                values.Add(property.GetValue(item, null));
            }
            values.Add(id);
            _context.Execute(CommandType.Text, "UPDATE " + EntityMap.Table(typeof(T)) + " SET " + string.Join(", ", sets) + " WHERE " + key.ColumnName + " = @" + (values.Count - 1), values.ToArray());
        }

        public void Delete(T item)
        {
            PrimaryKeyAttribute key = EntityMap.Key(typeof(T));
            PropertyInfo keyProperty = null;
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                if (string.Equals(EntityMap.Column(property), key.ColumnName, StringComparison.OrdinalIgnoreCase))
                {
                    keyProperty = property;
                }
            }
            _context.Execute(CommandType.Text, "DELETE FROM " + EntityMap.Table(typeof(T)) + " WHERE " + key.ColumnName + " = @0", keyProperty.GetValue(item, null));
        }
    }
}
