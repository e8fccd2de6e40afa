/*
 * Adds to the generic UDMGridViewSettings repository a list of filter strings for a portal.
 */
using ZalneLix.UDM_Pro.Entities;
using System.Collections.Generic;

namespace ZalneLix.UDM_Pro.Components
{
    public interface IUDMGridViewSettingsRepository : IEntityRepository<UDMGridViewSettings>
    {
        List<string> FilterList(int portalId);
    }
}
