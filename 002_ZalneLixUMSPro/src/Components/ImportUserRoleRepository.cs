/*
 * Reads the user-to-role rows of one package by calling a stored procedure through SqlHelper.
 */
using System;
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Data;
using System.Data;
using DotNetNuke.Common.Utilities;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public class ImportUserRoleRepository : EntityRepository<ImportUserRoleInfo>, IImportUserRoleRepository
    {
        public IDataReader Get_ByPackageId(Int32 PackageId)
        {
            // The caller must close the returned reader, because its connection stays open until
            // then.
            return SqlHelper.ExecuteReader(ConnectionString,
                    Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_Pro_ImportUserRolesGet_ByPackageId", PackageId);
        }
    }
}
