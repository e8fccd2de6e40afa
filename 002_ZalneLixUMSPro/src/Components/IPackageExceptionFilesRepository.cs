/*
 * Repository contract for PackageExceptionFileInfo that adds a list lookup by task id.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components
{
    public interface IPackageExceptionFilesRepository : IEntityRepository<PackageExceptionFileInfo>
    {
        List<PackageExceptionFileInfo> Get_ByTaskId(int TaskId);
    }
}
