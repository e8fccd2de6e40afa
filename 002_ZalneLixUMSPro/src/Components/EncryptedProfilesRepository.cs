/*
 * Reads rows of the EUP encrypted profiles table through the DNN DataContext, either one row by
 * property definition id or every row for a portal. The ids pass as numbered @0 parameters rather
 * than being joined into the SQL text.
 */
using ZalneLix.UMS_Pro.Components.QueryAndActions;
using ZalneLix.UMS_Pro.Entities;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZalneLix.UMS_Pro.Components
{
    public class EncryptedProfilesRepository : EntityRepository<EncryptedProfiles>, IEncryptedProfilesRepository
    {
        public EncryptedProfiles GetDataByPropertyId(int propertyDefinitionId)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // Returns null when no row has this property definition id.
                return ctx.ExecuteSingleOrDefault<EncryptedProfiles>(CommandType.Text,
                    "select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_EUP_EncryptedProfiles" +
                @"
                where PropertyDefinitionId = @0", propertyDefinitionId);
            }
        }

        public List<EncryptedProfiles> GetDataByPortalId(int portalId)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // A portal with no rows gives an empty list, not null.
                return ctx.ExecuteQuery<EncryptedProfiles>(CommandType.Text,
                    "select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_EUP_EncryptedProfiles" +
                @"
                where PortalId = @0", portalId).ToList();
            }
        }
    }
}
