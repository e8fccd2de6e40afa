/*
 * Declares the password-generation choices and a contract for exporting users, user roles and
 * roles, with profile definitions, to a named file. The contract reports its counts through
 * settable properties and returns its output through two out arrays.
 */
using System.Collections;
using System.Data;

using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

using ZalneLix.UMS.Tools.ImportExport;
using DotNetNuke.Common;

namespace ZalneLix.UMS.Tools.ImportExport
{
    public enum AutogeneratePasswordType
    {
        /// <summary>
        /// Zero, so an unassigned field of this enum type defaults to None.
        /// </summary>
        None = 0,
        WhereMissing = 1,
        GenerateAll = 2
    }

    interface IExportUsers
    {
        int UsersExported { get; set; }
        int UserRolesExported { get; set; }
        int RolesExported { get; set; }
        /// <summary>
        /// Under C# rules, any implementation must assign both bufferFiles and files before it
        /// returns.
        /// </summary>
        void ExportUsersData(string fileName, System.Data.DataTable dtUsers, System.Data.DataTable dtUsersRoles, ArrayList arrRoles, ProfilePropertyDefinitionCollection profiles, int portalId, out object[] bufferFiles, out string[] files, string templateName, string cutomTableName);
    }


}
