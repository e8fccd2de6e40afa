// Stand-in for the Data Access Application Block's SqlHelper. SQL Server can't be had here, so each call
// runs on MariaDB through MySqlConnector: a stored procedure's parameters are derived from the procedure
// (information_schema) and take the values in order; SqlParameters passed in are copied by name. SQL text with T-SQL's
// TOP runs as MariaDB's LIMIT, its [names], ALTER COLUMN and sp_rename of a column as MariaDB's forms of them.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Microsoft.ApplicationBlocks.Data
{
    public sealed class SqlHelper
    {
        private static readonly Hashtable _parameterNames = Hashtable.Synchronized(new Hashtable());
        private static readonly Regex _top = new Regex(@"\bselect\s+(distinct\s+)?top\s*\(?\s*(\d+)\s*\)?\s", RegexOptions.IgnoreCase);
        private static readonly Regex _alterColumn = new Regex(@"\Galter\s+column\s+(?!(\w+|\[(\]\]|[^\]])*\]|`(``|[^`])*`)\s+(set|drop)\b)", RegexOptions.IgnoreCase);
        private static readonly Regex _renameColumn = new Regex(@"\Gexec(ute)?\s+sp_rename\s+N?'(?<table>(''|[^'])*)\.(?<column>(''|[^'.])*)'\s*,\s*N?'(?<name>(''|[^'])*)'(\s*,\s*N?'column')?", RegexOptions.IgnoreCase);

        private SqlHelper()
        {
        }

        public static int ExecuteNonQuery(string connectionString, string spName, params object[] parameterValues)
        {
            using (MySqlCommand command = CreateProcedureCommand(connectionString, spName, parameterValues))
            using (command.Connection)
            {
                return command.ExecuteNonQuery();
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (MySqlCommand command = CreateCommand(connectionString, commandType, commandText, commandParameters))
            using (command.Connection)
            {
                int result = command.ExecuteNonQuery();
                CopyOutputValues(command, commandParameters);
                return result;
            }
        }

        public static object ExecuteScalar(string connectionString, string spName, params object[] parameterValues)
        {
            using (MySqlCommand command = CreateProcedureCommand(connectionString, spName, parameterValues))
            using (command.Connection)
            {
                return command.ExecuteScalar();
            }
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (MySqlCommand command = CreateCommand(connectionString, commandType, commandText, commandParameters))
            using (command.Connection)
            {
                object result = command.ExecuteScalar();
                CopyOutputValues(command, commandParameters);
                return result;
            }
        }

        public static IDataReader ExecuteReader(string connectionString, string spName, params object[] parameterValues)
        {
            MySqlCommand command = CreateProcedureCommand(connectionString, spName, parameterValues);
            return OpenReader(command);
        }

        /// <summary>The command's rows; output parameters get their values (read here in full, so they are there when the reader closes).</summary>
        public static IDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            MySqlCommand command = CreateCommand(connectionString, commandType, commandText, commandParameters);
            // With only input parameters, the rows stream from a reader that closes its
            // connection, as in the real SqlHelper. Otherwise they come from one DataTable, so
            // only the first result set is kept and NextResult gives false, where the real reader
            // would move to the next set.
            if (commandParameters == null || Array.TrueForAll(commandParameters, delegate(SqlParameter p) { return p.Direction == ParameterDirection.Input; }))
            {
                return OpenReader(command);
            }
            DataTable table = new DataTable();
            using (command.Connection)
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                table.Load(reader);
            }
            CopyOutputValues(command, commandParameters);
            return table.CreateDataReader();
        }

        public static DataSet ExecuteDataset(string connectionString, string spName, params object[] parameterValues)
        {
            using (MySqlCommand command = CreateProcedureCommand(connectionString, spName, parameterValues))
            {
                return Fill(command);
            }
        }

        public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            using (MySqlCommand command = CreateCommand(connectionString, commandType, commandText, commandParameters))
            {
                DataSet result = Fill(command);
                CopyOutputValues(command, commandParameters);
                return result;
            }
        }

        private static IDataReader OpenReader(MySqlCommand command)
        {
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                command.Connection.Dispose();
                throw;
            }
        }

        private static DataSet Fill(MySqlCommand command)
        {
            DataSet dataSet = new DataSet();
            using (command.Connection)
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command))
            {
                adapter.Fill(dataSet);
            }
            return dataSet;
        }

        private static MySqlCommand CreateProcedureCommand(string connectionString, string spName, object[] parameterValues)
        {
            string[] names = GetParameterNames(connectionString, spName);
            if (parameterValues == null)
            {
                parameterValues = new object[0];
            }
            // The real SqlHelper runs the procedure without parameters when no values are given.
            // Here the values must always match the procedure's parameter count, so an empty or
            // null list works only for a procedure that takes none.
            if (parameterValues.Length != names.Length)
            {
                throw new ArgumentException("Parameter count does not match Parameter Value count.");
            }
            MySqlCommand command = OpenCommand(connectionString, CommandType.StoredProcedure, spName);
            for (int i = 0; i < names.Length; i++)
            {
                object value = parameterValues[i];
                IDataParameter given = value as IDataParameter;
                command.Parameters.AddWithValue(names[i], given == null ? (value ?? DBNull.Value) : given.Value);
            }
            return command;
        }

        private static MySqlCommand CreateCommand(string connectionString, CommandType commandType, string commandText, SqlParameter[] commandParameters)
        {
            MySqlCommand command = OpenCommand(connectionString, commandType, commandText);
            if (commandParameters != null)
            {
                foreach (SqlParameter parameter in commandParameters)
                {
                    // Only the name without @, the value and the direction are carried over, so a
                    // SqlParameter's type and size don't reach the command. The real SqlHelper
                    // attaches the parameters themselves. A null entry in the array throws here,
                    // where the real one skips it.
                    MySqlParameter copy = command.Parameters.AddWithValue(parameter.ParameterName.TrimStart('@'), parameter.Value ?? DBNull.Value);
                    copy.Direction = parameter.Direction;
                }
            }
            return command;
        }

        private static void CopyOutputValues(MySqlCommand command, SqlParameter[] commandParameters)
        {
            if (commandParameters == null)
            {
                return;
            }
            foreach (SqlParameter parameter in commandParameters)
            {
                if (parameter.Direction != ParameterDirection.Input)
                {
                    parameter.Value = command.Parameters[parameter.ParameterName.TrimStart('@')].Value;
                }
            }
        }

        private static MySqlCommand OpenCommand(string connectionString, CommandType commandType, string commandText)
        {
            MySqlConnection connection = new MySqlConnection(connectionString);
            connection.Open();
            MySqlCommand command = connection.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandType == CommandType.Text ? TopToLimit(SqlServerForms(commandText)) : commandText;
            return command;
        }

        /// <summary>
        /// SQL Server's "SELECT [DISTINCT] TOP n ..." as MariaDB's "SELECT [DISTINCT] ... LIMIT n": the limit goes to the end
        /// of that query (the statement, or the subquery in parentheses), outside string literals.
        /// </summary>
        private static string TopToLimit(string sql)
        {
            // Each pass rewrites the first TOP still left. For select top 2 a from t where b in
            // (select top 1 c from u), the first pass gives select a from t where b in (select top
            // 1 c from u) LIMIT 2. The second pass ends the inner query at its closing
            // parenthesis, as (select c from u LIMIT 1).
            for (Match match = _top.Match(sql); match.Success; match = _top.Match(sql))
            {
                int start = match.Index + match.Length;
                int end = start;
                for (int depth = 0; end < sql.Length; end++)
                {
                    char c = sql[end];
                    if (c == '\'')
                    {
                        end = sql.IndexOf('\'', end + 1);
                        if (end < 0)
                        {
                            end = sql.Length;
                            break;
                        }
                    }
                    else if (c == '(')
                    {
                        depth++;
                    }
                    else if ((c == ')' && depth-- == 0) || (c == ';' && depth == 0))
                    {
                        break;
                    }
                }
                sql = sql.Substring(0, match.Index) + "select " + match.Groups[1].Value + sql.Substring(start, end - start).TrimEnd() +
                    " LIMIT " + match.Groups[2].Value + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>
        /// SQL Server's forms as MariaDB's, outside string literals, quoted names and comments: a [name] (with ]] in it) as
        /// `name`, ALTER COLUMN c type as MODIFY COLUMN c type, and exec sp_rename 'table.column', 'new' as ALTER TABLE's
        /// RENAME COLUMN.
        /// </summary>
        private static string SqlServerForms(string sql)
        {
            StringBuilder result = new StringBuilder(sql.Length);
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                bool wordStart = i == 0 || !(char.IsLetterOrDigit(sql[i - 1]) || sql[i - 1] == '_');
                Match match;
                if (c == '\'' || c == '"' || c == '`')
                {
                    int end = i + 1;
                    for (; end < sql.Length; end++)
                    {
                        if (sql[end] == '\\' && c != '`')
                        {
                            end++;
                        }
                        else if (sql[end] == c)
                        {
                            if (end + 1 == sql.Length || sql[end + 1] != c)
                            {
                                break;
                            }
                            end++;
                        }
                    }
                    end = Math.Min(end, sql.Length - 1);
                    result.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if ((c == '-' && i + 1 < sql.Length && sql[i + 1] == '-') || (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*'))
                {
                    int end = c == '-' ? sql.IndexOf('\n', i) : sql.IndexOf("*/", i + 2);
                    end = end < 0 ? sql.Length - 1 : end + (c == '-' ? 0 : 1);
                    result.Append(sql, i, end - i + 1);
                    i = end;
                }
                else if (c == '[')
                {
                    StringBuilder name = new StringBuilder();
                    for (i++; i < sql.Length; i++)
                    {
                        if (sql[i] == ']')
                        {
                            if (i + 1 == sql.Length || sql[i + 1] != ']')
                            {
                                break;
                            }
                            i++;
                        }
                        name.Append(sql[i]);
                    }
                    result.Append(Quoted(name.ToString()));
                }
                else if (wordStart && (match = _alterColumn.Match(sql, i)).Success)
                {
                    result.Append("MODIFY COLUMN ");
                    i += match.Length - 1;
                }
                else if (wordStart && (match = _renameColumn.Match(sql, i)).Success)
                {
                    string table = match.Groups["table"].Value.Replace("''", "'");
                    result.Append("ALTER TABLE ").Append(Quoted(table.Substring(table.LastIndexOf('.') + 1))).Append(" RENAME COLUMN ")
                        .Append(Quoted(match.Groups["column"].Value.Replace("''", "'"))).Append(" TO ").Append(Quoted(match.Groups["name"].Value.Replace("''", "'")));
                    i += match.Length - 1;
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        private static string Quoted(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        private static string[] GetParameterNames(string connectionString, string spName)
        {
            string key = connectionString + "|" + spName;
            string[] names = (string[])_parameterNames[key];
            if (names == null)
            {
                ArrayList found = new ArrayList();
                using (MySqlCommand command = OpenCommand(connectionString, CommandType.Text,
                    "SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION"))
                {
                    command.Parameters.AddWithValue("name", spName);
                    using (command.Connection)
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            found.Add(reader.GetString(0));
                        }
                    }
                }
                names = (string[])found.ToArray(typeof(string));
                _parameterNames[key] = names;
            }
            return names;
        }

        /// <summary>Runs the command on the connection's database (its connection string, on MariaDB).</summary>
        public static IDataReader ExecuteReader(SqlConnection connection, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
        {
            // Only the connection's string is used, to open and close a new connection. The real
            // SqlHelper runs the command on the given connection and leaves it open.
            return ExecuteReader(connection.ConnectionString, commandType, commandText, commandParameters);
        }
    }
}
