/*
 * Request and response for working with an SQL or LDAP data source. The request carries the source
 * settings, a column template and where to save it. The response returns status, messages, an HTML
 * result and the schema column lists.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Tools.ImportExport;

namespace ZalneLix.UMS_Pro.Domain
{
    public class SqlAdRequest
    {
        public string SqlConnection { get; set; }
        public string SqlQuery { get; set; }
        public List<DataTemplateModel> DataTemplateList { get; set; }
        public string TemplateName { get; set; }
        public string SavePlace { get; set; }
        public string EditTemplate { get; set; }
        public string MainId { get; set; }
        public int PortalId { get; set; }
        /// <summary>
        /// LDAPPath, UserName, Password and Filter describe the directory source, while
        /// SqlConnection and SqlQuery describe the database source.
        /// </summary>
        public string LDAPPath { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Filter { get; set; }
    }

    public class SqlAdResponse
    {
        public bool OK { get; set; }
        public string Message { get; set; }
        public string ErrorMessage { get; set; }
        public string HtmlResult { get; set; }
        public int ImportId { get; set; }
        public string FileNameInfo { get; set; }
        public List<string> TableSchema { get; set; }
        public List<string> UserSchema { get; set; }
        public List<string> UserProfileSchema { get; set; }
        public List<string> UserRoleSchema { get; set; }
        public List<string> RoleSchema { get; set; }
    }
}
