// Stand-in for DNN's DAL2 (DotNetNuke.Data.DataContext, IRepository<T>): runs SQL and stored procedures on MariaDB
// through MySqlConnector on the site's connection. The {databaseOwner}/{objectQualifier} tokens are replaced, @0, @1,
// ... take the arguments in order (a list argument becomes a list of values, as PetaPoco does), a stored procedure is
// CALLed with the arguments in order; rows fill objects column to property by name; the repository maps an entity
// to the table its TableName names (with the object qualifier) and the key its PrimaryKey names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using DotNetNuke.ComponentModel.DataAnnotations;
using MySqlConnector;

namespace DotNetNuke.Data
{
    public interface IDataContext : IDisposable
    {
        void BeginTransaction();
        void Commit();
        void RollbackTransaction();
        void Execute(CommandType type, string sql, params object[] args);
        IEnumerable<T> ExecuteQuery<T>(CommandType type, string sql, params object[] args);
        T ExecuteScalar<T>(CommandType type, string sql, params object[] args);
        T ExecuteSingleOrDefault<T>(CommandType type, string sql, params object[] args);
        IRepository<T> GetRepository<T>() where T : class;
    }

    public interface IRepository<T> where T : class
    {
        IEnumerable<T> Get();
        T GetById<TProperty>(TProperty id);
        void Insert(T item);
        void Update(T item);
        void Delete(T item);
    }

    public class DataContext : IDataContext
    {
        private readonly MySqlConnection _connection;
        private MySqlTransaction _transaction;

        private DataContext()
        {
            _connection = new MySqlConnection(DataProvider.Instance().ConnectionString);
            _connection.Open();
        }

        public static IDataContext Instance()
        {
            return new DataContext();
        }

        public void BeginTransaction()
        {
            _transaction = _connection.BeginTransaction();
        }

        public void Commit()
        {
            _transaction.Commit();
            _transaction = null;
        }

        public void RollbackTransaction()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                _transaction = null;
            }
        }

        public void Execute(CommandType type, string sql, params object[] args)
        {
            using (MySqlCommand command = CreateCommand(type, sql, args))
            {
                command.ExecuteNonQuery();
            }
        }

        public IEnumerable<T> ExecuteQuery<T>(CommandType type, string sql, params object[] args)
        {
            List<T> items = new List<T>();
            using (MySqlCommand command = CreateCommand(type, sql, args))
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    items.Add(Fill<T>(reader));
                }
            }
            return items;
        }

        public T ExecuteScalar<T>(CommandType type, string sql, params object[] args)
        {
            using (MySqlCommand command = CreateCommand(type, sql, args))
            {
                object value = command.ExecuteScalar();
                return value == null || value == DBNull.Value ? default(T) : (T)ChangeType(value, typeof(T));
            }
        }

        public T ExecuteSingleOrDefault<T>(CommandType type, string sql, params object[] args)
        {
            return ExecuteQuery<T>(type, sql, args).SingleOrDefault();
        }

        public IRepository<T> GetRepository<T>() where T : class
        {
            return new Repository<T>(this);
        }

        public void Dispose()
        {
            if (_transaction != null)
            {
                _transaction.Dispose();
            }
            _connection.Dispose();
        }

        internal MySqlCommand CreateCommand(CommandType type, string sql, object[] args)
        {
            DataProvider provider = DataProvider.Instance();
            sql = sql.Replace("{databaseOwner}", provider.DatabaseOwner).Replace("{objectQualifier}", provider.ObjectQualifier);
            if (args == null)
            {
                args = new object[0];
            }
            MySqlCommand command = _connection.CreateCommand();
            command.Transaction = _transaction;
            if (type == CommandType.StoredProcedure)
            {
                StringBuilder call = new StringBuilder("CALL ").Append(sql.Trim()).Append("(");
                for (int i = 0; i < args.Length; i++)
                {
                    call.Append(i == 0 ? "" : ", ").Append("@p").Append(i);
                    command.Parameters.AddWithValue("@p" + i, ToDbValue(args[i]));
                }
                command.CommandText = call.Append(")").ToString();
                return command;
            }
            command.CommandText = Regex.Replace(sql, @"@(\d+)", delegate(Match match)
            {
                int index = int.Parse(match.Groups[1].Value);
                object arg = args[index];
                if (arg is IEnumerable && !(arg is string) && !(arg is byte[]))
                {
                    List<string> names = new List<string>();
                    foreach (object item in (IEnumerable)arg)
                    {
                        string name = "@p" + index + "_" + names.Count;
                        command.Parameters.AddWithValue(name, ToDbValue(item));
                        names.Add(name);
                    }
                    return names.Count == 0 ? "NULL" : string.Join(", ", names.ToArray());
                }
                if (!command.Parameters.Contains("@p" + index))
                {
                    command.Parameters.AddWithValue("@p" + index, ToDbValue(arg));
                }
                return "@p" + index;
            });
            return command;
        }

        private static object ToDbValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value.GetType().IsEnum)
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            return value;
        }

        internal static T Fill<T>(IDataRecord reader)
        {
            Type type = typeof(T);
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsPrimitive || target == typeof(string) || target == typeof(DateTime) || target == typeof(decimal) || target == typeof(Guid))
            {
                object value = reader.GetValue(0);
                return value == DBNull.Value ? default(T) : (T)ChangeType(value, type);
            }
            T item = Activator.CreateInstance<T>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                PropertyInfo property = type.GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                object value = reader.GetValue(i);
                if (property == null || !property.CanWrite || value == DBNull.Value || property.IsDefined(typeof(IgnoreColumnAttribute), true))
                {
                    continue;
                }
                property.SetValue(item, ChangeType(value, property.PropertyType), null);
            }
            return item;
        }

        internal static object ChangeType(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            if (target.IsEnum) return value is string ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, value);
            if (target == typeof(Guid)) return value is byte[] ? new Guid((byte[])value) : new Guid(value.ToString());
            if (target == typeof(bool) && value is string) return ((string)value) == "1" || bool.Parse((string)value);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    internal class Repository<T> : IRepository<T> where T : class
    {
        private readonly DataContext _context;
        private readonly string _table;
        private readonly PrimaryKeyAttribute _key;

        public Repository(DataContext context)
        {
            _context = context;
            TableNameAttribute table = (TableNameAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(TableNameAttribute));
            _table = "{databaseOwner}{objectQualifier}" + (table != null ? table.TableName : typeof(T).Name);
            _key = (PrimaryKeyAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(PrimaryKeyAttribute));
        }

        public IEnumerable<T> Get()
        {
            return _context.ExecuteQuery<T>(CommandType.Text, "SELECT * FROM " + _table);
        }

        public T GetById<TProperty>(TProperty id)
        {
            return _context.ExecuteQuery<T>(CommandType.Text, "SELECT * FROM " + _table + " WHERE " + _key.ColumnName + " = @0", id).FirstOrDefault();
        }

        public void Insert(T item)
        {
            List<PropertyInfo> columns = Columns().Where(p => !(_key.AutoIncrement && IsKey(p))).ToList();
            string sql = "INSERT INTO " + _table + " (" + string.Join(", ", columns.Select(p => p.Name).ToArray()) + ") VALUES (" +
                string.Join(", ", columns.Select((p, i) => "@" + i).ToArray()) + ")";
            _context.Execute(CommandType.Text, sql, columns.Select(p => p.GetValue(item, null)).ToArray());
            if (_key.AutoIncrement)
            {
                PropertyInfo key = typeof(T).GetProperty(_key.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                object id = _context.ExecuteScalar<object>(CommandType.Text, "SELECT LAST_INSERT_ID()");
                key.SetValue(item, DataContext.ChangeType(id, key.PropertyType), null);
            }
        }

        public void Update(T item)
        {
            List<PropertyInfo> columns = Columns().Where(p => !IsKey(p)).ToList();
            List<object> values = columns.Select(p => p.GetValue(item, null)).ToList();
            values.Add(KeyValue(item));
            string sql = "UPDATE " + _table + " SET " + string.Join(", ", columns.Select((p, i) => p.Name + " = @" + i).ToArray()) +
                " WHERE " + _key.ColumnName + " = @" + columns.Count;
            _context.Execute(CommandType.Text, sql, values.ToArray());
        }

        public void Delete(T item)
        {
            _context.Execute(CommandType.Text, "DELETE FROM " + _table + " WHERE " + _key.ColumnName + " = @0", KeyValue(item));
        }

        private object KeyValue(T item)
        {
            return typeof(T).GetProperty(_key.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).GetValue(item, null);
        }

        private bool IsKey(PropertyInfo property)
        {
            return string.Equals(property.Name, _key.ColumnName, StringComparison.OrdinalIgnoreCase);
        }

        private IEnumerable<PropertyInfo> Columns()
        {
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite &&
                !p.IsDefined(typeof(ReadOnlyColumnAttribute), true) && !p.IsDefined(typeof(IgnoreColumnAttribute), true));
        }
    }
}
