/*
 * Maps one search field setting per row: order position, name, visibility, header, Search1 to
 * Search3 flags, module and IsDnn flag, keyed by SearchOptionsId.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_SearchOptions"), PrimaryKey("SearchOptionsId", AutoIncrement = true)]
    public class UDMSearchOptions : IEntity
    {
        [ColumnName("SearchOptionsId")]
        public int EntityId { get; set; }

        public int OrderId { get; set; }
        public string Name { get; set; }
        public bool Visibility { get; set; }
        public string Header { get; set; }
        /// <summary>
        /// Search1 to Search3 share their numbering with the three slots in UDMSearchOperators.
        /// </summary>
        public bool Search1 { get; set; }
        public bool Search2 { get; set; }
        public bool Search3 { get; set; }
        public int ModuleId { get; set; }
        public bool IsDnn { get; set; }
    }
}
