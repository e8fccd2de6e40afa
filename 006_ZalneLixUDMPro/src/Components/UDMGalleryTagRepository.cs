/*
 * Queries the GalleryTag link table, which pairs galleries with tags, from either side. One method
 * lists the links for a gallery and the other lists the links for a tag. Each opens and disposes
 * its own DataContext.
 */
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZalneLix.UDM_Pro.Components
{
    public class UDMGalleryTagRepository : EntityRepository<UDMGalleryTag>, IUDMGalleryTagRepository
    {
        public List<UDMGalleryTag> GetAllByGalleryId(int galleryId)
        {
            List<UDMGalleryTag> result = new List<UDMGalleryTag>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Returns only the link rows, not the tags themselves;
                // UDMTagsRepository.GetAllByGalleryId joins through to the tag rows.
                result = ctx.ExecuteQuery<UDMGalleryTag>(CommandType.Text, 
                    @"select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_GalleryTag where GalleryId = @0", galleryId).ToList();
            }
            return result;
        }

        public List<UDMGalleryTag> GetAllByTagId(int tagId)
        {
            List<UDMGalleryTag> result = new List<UDMGalleryTag>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Returns every gallery link for the tag, or an empty list when the tag is unused.
                result = ctx.ExecuteQuery<UDMGalleryTag>(CommandType.Text,
                    @"select * from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_GalleryTag where TagId = @0", tagId).ToList();
            }
            return result;
        }
    }
}
