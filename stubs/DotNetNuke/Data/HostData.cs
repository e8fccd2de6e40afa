// Stand-in helper: the SQL that the stand-in's own pieces run on DNN's tables (Schema.sql).
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace DotNetNuke.Data
{
    internal static class HostData
    {
        /// <summary>Runs a query with {databaseOwner}/{objectQualifier} tokens and @p0, @p1, ... parameters.</summary>
        internal static DataTable Query(string sql, params object[] values)
        {
            return SqlHelper.ExecuteDataset(DataProvider.Instance().ConnectionString, CommandType.Text, Tokens(sql), Parameters(values)).Tables[0];
        }

        /// <summary>Runs statements as Query does, reading no result.</summary>
        internal static void Execute(string sql, params object[] values)
        {
            SqlHelper.ExecuteNonQuery(DataProvider.Instance().ConnectionString, CommandType.Text, Tokens(sql), Parameters(values));
        }

        private static string Tokens(string sql)
        {
            DataProvider provider = DataProvider.Instance();
            return sql.Replace("{databaseOwner}", provider.DatabaseOwner).Replace("{objectQualifier}", provider.ObjectQualifier);
        }

        private static SqlParameter[] Parameters(object[] values)
        {
            SqlParameter[] parameters = new SqlParameter[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                parameters[i] = new SqlParameter("@p" + i, values[i] ?? System.DBNull.Value);
            }
            return parameters;
        }
    }
}
