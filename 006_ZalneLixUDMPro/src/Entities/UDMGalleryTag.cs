/*
 * Link row that pairs one TagId with one GalleryId in its own DAL2 table, keyed by the
 * auto-increment GalleryTagId.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_GalleryTag"), PrimaryKey("GalleryTagId", AutoIncrement = true)]
    public class UDMGalleryTag : IEntity
    {
        [ColumnName("GalleryTagId")]
        public int EntityId { get; set; }
        public int TagId { get; set; }
        public int GalleryId { get; set; }
    }
}
