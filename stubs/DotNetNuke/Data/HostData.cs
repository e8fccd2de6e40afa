// Stand-in helper: the SQL that the stand-in's own host pieces run on DNN's tables (Schema.sql).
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
            DataProvider provider = DataProvider.Instance();
            SqlParameter[] parameters = new SqlParameter[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                parameters[i] = new SqlParameter("@p" + i, values[i]);
            }
            sql = sql.Replace("{databaseOwner}", provider.DatabaseOwner).Replace("{objectQualifier}", provider.ObjectQualifier);
            return SqlHelper.ExecuteDataset(provider.ConnectionString, CommandType.Text, sql, parameters).Tables[0];
        }
    }
}
