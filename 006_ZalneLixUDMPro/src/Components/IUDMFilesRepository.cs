/*
 * Adds to the generic UDMFiles repository a lookup of files by people ID and flag.
 */
using ZalneLix.UDM_Pro.Entities;
using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Components
{
    public interface IUDMFilesRepository : IEntityRepository<UDMFiles>
    {
        List<UDMFiles> GetAllByPeopleId(int peopleId, bool isDnn);
    }
}
