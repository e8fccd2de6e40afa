/*
 * Holds the two field choices made in the second step of the Excel import. Both strings stay null
 * until they are set.
 */
using System;
using System.Web;


using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Framework;

namespace ZalneLix.SEO.URLProvider.Utils.Import
{
    [Serializable()]
    public class ImportExcelStep2
    {
        public string FieldSearchTab { get; set; }

        public string FieldRedirectUrl { get; set; }
    }
}
