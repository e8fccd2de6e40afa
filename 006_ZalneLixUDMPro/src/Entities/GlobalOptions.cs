/*
 * Maps one named option value of a module to its DAL2 table, keyed by an auto-increment id.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_GlobalOptions"), PrimaryKey("OptionId", AutoIncrement = true)]
    public class GlobalOptions : IEntity
    {
        /// <summary>
        /// EntityId is stored in the OptionId column, so hand-written queries must use that column
        /// name.
        /// </summary>
        [ColumnName("OptionId")]
        public int EntityId { get; set; }

        public string Name { get; set; }
        public string Value { get; set; }
        public int ModuleId { get; set; }
    }
}
