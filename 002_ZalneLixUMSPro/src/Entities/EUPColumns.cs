/*
 * DAL2 mapping for a per-portal list of column names; AutoIncrement lets the database assign
 * ColumnsForPortalId on insert.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_EUP_ColumnsForPortal")]
    [PrimaryKey("ColumnsForPortalId", AutoIncrement = true)]
    public class EUPColumns
    {
        public int ColumnsForPortalId { get; set; }
        public int PortalId { get; set; }
        public string ColumnName { get; set; }
    }
}
