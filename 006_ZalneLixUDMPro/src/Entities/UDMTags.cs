/*
 * Maps a tag name to its DAL2 table, with EntityId stored in the auto-increment TagId column.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_Tags"), PrimaryKey("TagId", AutoIncrement = true)]
    public class UDMTags : IEntity
    {
        [ColumnName("TagId")]
        public int EntityId { get; set; }

        public string TagName { get; set; }
    }
}
