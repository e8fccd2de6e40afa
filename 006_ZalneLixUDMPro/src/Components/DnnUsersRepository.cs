/*
 * Reads DNN user and portal data for one portal at a time. Each method opens its own DataContext
 * in a using block, runs one query, disposes the context and returns, so calls share no connection
 * or state and can run in any order. The search-driven methods call stored procedures with the
 * search text and portal id. CountAllUsers and GetPortalList run inline SQL instead. In every
 * query the {databaseOwner}{objectQualifier} tokens are replaced with the installation's table
 * prefix before it runs.
 */
using ZalneLix.UDM_Pro.Models;
using DotNetNuke.Data;
using System.Collections.Generic;
using System.Linq;

namespace ZalneLix.UDM_Pro.Components
{
    public class DnnUsersRepository
    {
        public List<UserModel> GetAllUsers(string Search, string OrderBy, string SortOrder, int Skip, int Take, int PortalId)
        {
            List<UserModel> result = new List<UserModel>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Arguments bind by position, so their order (Take, Skip, SortOrder, OrderBy,
                // Search, PortalId) must match the procedure's parameter order; swapping Skip and
                // Take would return the wrong page without any error.
                result = ctx.ExecuteQuery<UserModel>(System.Data.CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_DnnUsers", Take, Skip, SortOrder, OrderBy, Search, PortalId).ToList();
            }

            return result;
        }

        public List<string> CheckAllUsers(string Search, int PortalId)
        {
            List<string> result = new List<string>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Each row's single column becomes one string in the list, and an empty list comes
                // back when nothing matches.
                result = ctx.ExecuteQuery<string>(System.Data.CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_DnnUsersCheckAll", Search, PortalId).ToList();

            }
            return result;
        }

        public int CountFilteredUsers(string Search, int PortalId)
        {
            int result = 0;
            using (IDataContext ctx = DataContext.Instance())
            {
                // ExecuteSingleOrDefault yields 0 when the procedure returns no row, so a failed
                // match reads the same as zero users.
                result = ctx.ExecuteSingleOrDefault<int>(System.Data.CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_DnnUsersCount", Search, PortalId);
            }
            return result;
        }

        public int CountAllUsers(int PortalId)
        {
            int result = 0;
            using (IDataContext ctx = DataContext.Instance())
            {
                // Counts every user linked to the portal through UserPortals and ignores any
                // search text; @0 binds PortalId.
                result = ctx.ExecuteSingleOrDefault<int>(System.Data.CommandType.Text, @"select count (u.UserId) from {databaseOwner}{objectQualifier}Users u 
                 inner join {databaseOwner}{objectQualifier}UserPortals up on u.UserId = up.UserId
                 where up.PortalId = @0", PortalId);
            }
            return result;
        }

        public List<PortalsListInfo> GetPortalList()
        {
            List<PortalsListInfo> result = new List<PortalsListInfo>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // No filter or distinct is applied, so every PortalLocalization row is returned
                // with only its id and name filled.
                result = ctx.ExecuteQuery<PortalsListInfo>(System.Data.CommandType.Text, "select pl.PortalId, pl.PortalName from {databaseOwner}{objectQualifier}PortalLocalization pl").ToList();
            }
            return result;
        }
    }
}
