/*
 * DAL2 mapping for a saved search template; only the first eight properties are persisted. The
 * five IgnoreColumn members are never read from or written to the table, so they keep their
 * defaults of 0 or null unless code sets them.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_SearchTemplates")]
    [PrimaryKey("SearchTemplateId", AutoIncrement = true)]
    public class SearchTemplates
    {
        public int SearchTemplateId { get; set; }
        public string TemplateName { get; set; }
        public string TableColumns { get; set; }
        public string RolesVisibleInBulkActions { get; set; }
        public string RolesIncludedInBulkActions { get; set; }
        public string RolesExcludedInBulkActions { get; set; }
        public string RolesWithAccess { get; set; }
        public int PortalId { get; set; }
        [IgnoreColumnAttribute]
        public int PredefinedSearchId { get; set; }
        [IgnoreColumnAttribute]
        public int FilterId { get; set; }
        [IgnoreColumnAttribute]
        public string FilterName { get; set; }
        [IgnoreColumnAttribute]
        public string FilterOperator { get; set; }
        [IgnoreColumnAttribute]
        public string FilterInput { get; set; }
    }
}
