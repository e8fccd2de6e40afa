/*
 * A named query row holding its text and a description.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_QM_Queries")]
    [PrimaryKey("QueryId", AutoIncrement = true)]
    public class Queries
    {
        public int QueryId { get; set; }
        public string QueryName { get; set; }
        public string QueryText { get; set; }
        public string QueryDescription { get; set; }
    }
}
