using ZalneLix.UDM_Pro.Entities;
using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Components
{
    /// <summary>
    /// Tags looked up through the gallery they belong to.
    /// </summary>
    public interface IUDMTagsRepository : IEntityRepository<UDMTags>
    {
        List<UDMTags> GetAllByGalleryId(int galleryId);
    }
}
