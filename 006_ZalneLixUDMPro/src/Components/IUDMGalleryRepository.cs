/*
 * Extends the generic UDMGallery repository with an existence check and a gallery list, both keyed
 * by people ID and flag.
 */
using ZalneLix.UDM_Pro.Entities;
using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Components
{
    public interface IUDMGalleryRepository : IEntityRepository<UDMGallery>
    {
        bool CheckIfExist(int PeopleId, bool IsDnn);
        List<UDMGallery> GetGalleryByPeopleId(int peopleId, bool IsDnn);
    }
}
