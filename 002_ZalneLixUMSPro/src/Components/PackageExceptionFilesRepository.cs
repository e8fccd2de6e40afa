/*
 * Lists the exception-file rows recorded for a task by running a stored procedure through the DAL2
 * data context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Data;
using System.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public class PackageExceptionFilesRepository : EntityRepository<PackageExceptionFileInfo>, IPackageExceptionFilesRepository
    {
        public List<PackageExceptionFileInfo> Get_ByTaskId(Int32 TaskId)
        {
            List<PackageExceptionFileInfo> returnValue = null;

            using (IDataContext ctx = DataContext.Instance())
            {
                // ToList runs the query before the context is disposed. With no rows the result is
                // an empty list, not null.
                returnValue = ctx.ExecuteQuery<PackageExceptionFileInfo>(CommandType.StoredProcedure, "{databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_PackageExceptionFilesGet_ByTaskId", TaskId).ToList();
            }

            return returnValue;
        }
    }
}
