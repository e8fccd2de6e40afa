/*
 * Contract for an exporter that writes a portal's users, user roles, roles and profile definitions
 * to a file. It returns produced buffers and file names through out parameters and keeps a counter
 * for each exported kind.
 */
using System.Collections.Generic;
using System.Data;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Security.Roles;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.ImportExport
{
    internal interface IExportUsers
    {
        int UsersExported { get; set; }
        int UserRolesExported { get; set; } 
        int RolesExported { get; set; } 

        void ExportUsersData(
            string fileName, DataTable dtUsers, DataTable dtUsersRoles, IList<RoleInfo> arrRoles,
            ProfilePropertyDefinitionCollection profiles, int portalId, 
            out object[] bufferFiles, out string[] files, string templateName, string cutomTableName);
    }
}
