/*
 * Maps a category's name and description to its DAL2 table, storing the shared EntityId property
 * in the CategoryId column.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_Category"), PrimaryKey("CategoryId", AutoIncrement = true)]
    public class UDMCategory : IEntity
    {
        [ColumnName("CategoryId")]
        public int EntityId { get; set; }

        public string CategoryName { get; set; }
        public string CategoryDescription { get; set; }
    }
}
