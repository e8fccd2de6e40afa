/*
 * Maps one gallery item to its DAL2 table: content type, content, owner PeopleId, description and
 * an IsDnn flag, keyed by GalleryId.
 */
using DotNetNuke.ComponentModel.DataAnnotations;
using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_Gallery"), PrimaryKey("GalleryId", AutoIncrement = true)]
    public class UDMGallery : IEntity
    {
        [ColumnName("GalleryId")]
        public int EntityId { get; set; }

        public string ContentType { get; set; }
        public string Content { get; set; }
        public int PeopleId { get; set; }
        public string Description { get; set; }
        public bool IsDnn { get; set; }

        /// <summary>
        /// ReadOnlyColumn makes DAL2 leave GalleryTagIds and GalleryTags out of inserts and
        /// updates, so tag values set here are never written to the gallery table.
        /// </summary>
        [ReadOnlyColumn]
        public List<int> GalleryTagIds { get; set; }

        [ReadOnlyColumn]
        public string GalleryTags { get; set; }
    }
}
