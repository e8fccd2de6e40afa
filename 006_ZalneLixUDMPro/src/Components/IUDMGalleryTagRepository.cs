/*
 * Extends the generic UDMGalleryTag repository with list lookups by gallery ID or by tag ID.
 */
using ZalneLix.UDM_Pro.Entities;
using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Components
{
    public interface IUDMGalleryTagRepository : IEntityRepository<UDMGalleryTag>
    {
        List<UDMGalleryTag> GetAllByGalleryId(int galleryId);

        List<UDMGalleryTag> GetAllByTagId(int tagId);
    }
}
