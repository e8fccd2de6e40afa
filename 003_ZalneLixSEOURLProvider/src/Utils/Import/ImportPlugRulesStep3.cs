/*
 * Holds the table of rules prepared in the third step of the plug rules import, ready for
 * insertion. It is null until assigned.
 */
using System;
using System.Web;

using System.Data;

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
    public class ImportPlugRulesStep3
    {
        public DataTable PreparedRulesToInsert { get; set; }
    }
}
