/*
 * Maps one grid column setting per row: order position, display name, visibility, bound column
 * name, owning module and an IsDnn flag, keyed by Id.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_GridViewSettings"), PrimaryKey("Id", AutoIncrement = true)]
    public class UDMGridViewSettings : IEntity
    {
        [ColumnName("Id")]
        public int EntityId { get; set; }

        public int OrderId { get; set; }
        public string Name { get; set; }
        public bool Visibility { get; set; }
        public string ColumnName { get; set; }
        public int ModuleId { get; set; }
        public bool IsDnn { get; set; }
    }
}
