/*
 * Declares an enum naming two import modes, AllInOne and RecordByRecord, with values starting at
 * one.
 */
using System.Web.Security;
using System.Data.SqlClient;
using System.Data.OleDb;

using DotNetNuke;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Security.Profile;
using DotNetNuke.Services.Mail;
using DotNetNuke.Entities.Portals;

using ICSharpCode.SharpZipLib.Zip;

namespace ZalneLix.UMS.Tools.ImportExport
{
    public enum ImportMethod
    {
        /// <summary>
        /// Numbering starts at 1, so an uninitialized ImportMethod (value 0) matches neither
        /// member.
        /// </summary>
        AllInOne = 1,
        /// <summary>
        /// Implicitly takes the value 2, one past AllInOne.
        /// </summary>
        RecordByRecord
    }
}
