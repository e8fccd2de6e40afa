/*
 * Maps a row holding, for one module, three numbered search slots. Each slot is an on/off flag
 * paired with an operators string, and the row is keyed by the auto-increment SearchOperatorsId.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_SearchOperators"), PrimaryKey("SearchOperatorsId", AutoIncrement = true)]
    public class UDMSearchOperators : IEntity
    {
        [ColumnName("SearchOperatorsId")]
        public int EntityId { get; set; }

        public bool Search1 { get; set; }
        public bool Search2 { get; set; }
        public bool Search3 { get; set; }
        /// <summary>
        /// Operator lists are kept as plain strings, one per slot, so any splitting happens where
        /// they are read.
        /// </summary>
        public string Search1Operators { get; set; }
        public string Search2Operators { get; set; }
        public string Search3Operators { get; set; }
        public int ModuleId { get; set; }
    }
}
