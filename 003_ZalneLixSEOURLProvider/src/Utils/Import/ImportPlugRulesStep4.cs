/*
 * Holds the number of rules the plug rules import inserted in its final step. The value is 0 until
 * set.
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
    public class ImportPlugRulesStep4
    {
        public int NumberOfImportedRules { get; set; }
    }
}
