/*
 * Lists the tag rows attached to one gallery by joining the Tags table through the GalleryTag link
 * table.
 */
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZalneLix.UDM_Pro.Components
{
    public class UDMTagsRepository : EntityRepository<UDMTags>, IUDMTagsRepository
    {
        public List<UDMTags> GetAllByGalleryId(int galleryId)
        {
            List<UDMTags> result = new List<UDMTags>();
            using (IDataContext ctx = DataContext.Instance())
            {
                // Selects only the tag columns; a tag linked to the gallery twice comes back
                // twice, because no DISTINCT is applied.
                result = ctx.ExecuteQuery<UDMTags>(CommandType.Text, 
                    @"select t.* from {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_Tags t
                    inner join {databaseOwner}{objectQualifier}ZalneLix_UDM_Pro_GalleryTag gt on t.TagId = gt.TagId
                    where gt.GalleryId = @0",
                    galleryId).ToList();
            }
            return result;
        }
    }
}
