/*
 * Declares the import categories as combinable bit flags, a reload hook, and a contract for
 * saving, loading, renaming and purging named XML templates.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Xml;
using System.Xml.Schema;

using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common.Utilities;

using ZalneLix.UMS.BLL;

namespace ZalneLix.UMS.Tools.ImportExport
{
    /// <summary>
    /// Each value is a distinct power of two, so categories can combine; for example, Users |
    /// UserRoles is 5, and ANDing with UserRoles gives 4.
    /// </summary>
    [Flags]
    public enum ImportType
    {
        Users = 1,
        Roles = 2,
        UserRoles = 4,
        AdditionalRoles = 8
    };

    public interface IReloadable
    {
        void ReLoad();
    }

    /// <summary>
    /// With no access modifier, this interface is internal, so only this assembly can implement or
    /// use it.
    /// </summary>
    interface ITemplates
    {
        string ControlNames { get; set; }
        DataTable FileListing { get; }
        XmlDocument XmlTemplateDoc { get; set; }
        XmlDocument XmlDocumentSimple { get; }
        void SetFormValues();
        void CollectFormValues();
        void SaveTemplate(string sTemplateName);
        void LoadTemplate(string templateName);
        void PurgeTemplate(string templateName);
        void RenameTemplate(string sTemplateName, string sNewName);
    }
}
