/*
 * Answers whether a query with a given name is already stored, using the DotNetNuke DAL2 data
 * context. Create, read, update and delete come from the inherited generic repository.
 */
using System.Linq;
using DotNetNuke.ComponentModel.DataAnnotations;
using DotNetNuke.Data;
using DotNetNuke.Common.Utilities;
using System.Data;
using System.Data.SqlClient;
using ZalneLix.UMS_Pro.Entities;
using ZalneLix.UMS_Pro.Components.QueryAndActions;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public class QueriesRepository : EntityRepository<Queries>, IQueriesRepository
    {
        public bool CheckIfQueryWithNameExist(string queryName)
        {
            bool breturn = false;
            using (IDataContext ctx = DataContext.Instance())
            {
                // Only the first matching QueryId is read. When no row matches, FirstOrDefault
                // yields 0, so the method returns false.
                int result = ctx.ExecuteQuery<int>(CommandType.Text, @"select QueryId from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_QM_Queries where QueryName = @0", queryName).FirstOrDefault();
                if (result > 0)
                {
                    breturn = true;
                } else {
                    breturn = false;
                }
            }

            return breturn;
        }
    }
}
