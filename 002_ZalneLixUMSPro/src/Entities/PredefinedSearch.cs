/*
 * One stored filter of a search template: the filter's id and name, an operator string and an
 * input string.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_SearchTemplates_PredefinedSearch")]
    [PrimaryKey("PredefinedSearchId", AutoIncrement = true)]
    public class PredefinedSearch
    {
        public int PredefinedSearchId { get; set; }
        public int SearchTemplateId { get; set; }
        public int FilterId { get; set; }
        public string FilterName { get; set; }
        public string FilterOperator { get; set; }
        public string FilterInput { get; set; }
    }
}
