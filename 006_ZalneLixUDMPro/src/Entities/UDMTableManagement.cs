/*
 * Maps one column definition row: name, data type, maximum length, and disabled, required and
 * custom flags, scoped to a module and keyed by the auto-increment ColumnId.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_TableManagement"), PrimaryKey("ColumnId", AutoIncrement = true)]
    public class UDMTableManagement : IEntity
    {
        [ColumnName("ColumnId")]
        public int EntityId { get; set; }

        public string ColumnName { get; set; }
        public string DataType { get; set; }
        public int MaxLength { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsRequired { get; set; }
        public bool IsCustom { get; set; }
        public int ModuleId { get; set; }

    }
}
