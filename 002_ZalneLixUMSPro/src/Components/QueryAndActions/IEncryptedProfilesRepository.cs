/*
 * Internal repository contract for EncryptedProfiles that adds lookups by profile property
 * definition id and by portal.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;

namespace ZalneLix.UMS_Pro.Components.QueryAndActions
{
    internal interface IEncryptedProfilesRepository : IEntityRepository<EncryptedProfiles>
    {
        EncryptedProfiles GetDataByPropertyId(int propertyDefinitionId);
        List<EncryptedProfiles> GetDataByPortalId(int portalId);
    }
}
