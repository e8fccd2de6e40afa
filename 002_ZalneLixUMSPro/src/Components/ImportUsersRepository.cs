/*
 * Reads imported user rows in two ways. Two SqlHelper readers fetch rows by package, and three
 * DAL2 calls back a paged, searchable list of the users of one task. GetAllData returns one page,
 * CountFilteredData counts the rows that match the same search and filter, and CountAllData gives
 * the unsearched total for the task. A caller pairs these three to size its pager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Data;
using System.Data;
using DotNetNuke.Common.Utilities;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public class ImportUsersRepository : EntityRepository<ImportUserInfo>, IImportUsersRepository
    {
        public IDataReader Get_ByPackageId(Int32 PackageId)
        {
            // Each reader keeps its connection open until the caller closes it.
            return SqlHelper.ExecuteReader(ConnectionString,
                    Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_ImportUsersGet_ByPackageId", PackageId);

        }

        public IDataReader DeleteUsersGet_ByPackageId(int PackageId)
        {
            return SqlHelper.ExecuteReader(ConnectionString,
                Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_DeleteUsersGet_ByPackageId", PackageId);
        }

        public List<ImportUserInfo> GetAllData(string Search, string OrderBy, string SortOrder, int Skip, int Take, int taskId, string filter, int portalId)
        {
            List<ImportUserInfo> list = new List<ImportUserInfo>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Arguments map to the procedure's parameters by position. Take therefore comes
                // before Skip here, even though the method lists Skip first, and reordering either
                // side silently swaps page size and offset.
                list = ctx.ExecuteQuery<ImportUserInfo>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ImportUsers_Search", Take, Skip, SortOrder, OrderBy, Search, taskId, filter, portalId).ToList();
            }
            return list;
        }

        public int CountFilteredData(string Search, int taskId, string filter, int portalId)
        {
            int count = 0;
            using (IDataContext ctx = DataContext.Instance())
            {
                // Takes the same search, task, filter and portal as GetAllData but no paging
                // values, so the count covers every matching row.
                count = ctx.ExecuteSingleOrDefault<int>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ImportUsers_SearchCount", Search, taskId, filter, portalId);
            }

            return count;
        }

        /// <summary>
        /// Unlike the other two methods, this applies no search text and no portal.
        /// </summary>
        public int CountAllData(int taskId, string filter)
        {
            int count = 0;
            using (IDataContext ctx = DataContext.Instance())
            {
                // Only the codes R, U and N have a query. Null or any other filter matches no case
                // and leaves the count at 0. For example, filter U counts the rows of the task's
                // import that have IsImported = 1 and IsUserExists = 1.
                switch (filter)
                {
                    case "R":
                        count = ctx.ExecuteSingleOrDefault<int>(CommandType.Text, @"select count(iu.ImportUserId) from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Tasks tsk
                            inner join {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ImportUsers iu on tsk.ImportId = iu.ImportId
                            where tsk.TaskId = @0 and IsImported = 0", taskId);
                        break;
                    case "U":
                        count = ctx.ExecuteSingleOrDefault<int>(CommandType.Text, @"select count(iu.ImportUserId) from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Tasks tsk
                            inner join {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ImportUsers iu on tsk.ImportId = iu.ImportId
                            where tsk.TaskId = @0 and IsImported = 1 and IsUserExists = 1", taskId);
                        break;
                    case "N":
                        count = ctx.ExecuteSingleOrDefault<int>(CommandType.Text, @"select count(iu.ImportUserId) from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_Tasks tsk
                            inner join {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_ImportUsers iu on tsk.ImportId = iu.ImportId
                            where tsk.TaskId = @0 and IsImported = 1 and IsUserExists = 0", taskId);
                        break;
                }
            }
            return count;
        }
    }
}
