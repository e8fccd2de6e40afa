/*
 * Reads the role rows that belong to one import by calling a stored procedure through SqlHelper.
 */
using System;
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Data;
using System.Data;
using DotNetNuke.Common.Utilities;
using Microsoft.ApplicationBlocks.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public class ImportRolesRepository : EntityRepository<ImportRoleInfo>, IImportRolesRepository
    {
        public IDataReader Get_ByImportId(Int32 ImportId)
        {
            // The caller must close the returned reader, because its connection stays open until
            // then.
            return SqlHelper.ExecuteReader(ConnectionString,
                   Config.GetDataBaseOwner() + Config.GetObjectQualifer() + "ZalneLix_UMS_ProImportRolesGet_byImportID", ImportId);
        }
    }
}
