/*
 * Builds the list of field names offered for grid view settings. It puts fixed user columns first
 * and then the portal's profile property names.
 */
using ZalneLix.UDM_Pro.Entities;
using DotNetNuke.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZalneLix.UDM_Pro.Components
{
    public class UDMGridViewSettingsRepository : EntityRepository<UDMGridViewSettings>, IUDMGridViewSettingsRepository
    {
        public List<string> FilterList(int portalId)
        {
            var result = new List<string>();
            // These fixed names come first, in this order, followed by the portal's profile
            // properties.
            var userFields = new[] { "UserId", "UserName", "DisplayName", "Email", "FirstName", "LastName", "CreatedOnDate", "LastActiveDate", "LastModifiedOnDate",
            "CreatedByUserID", "IsAuthorized","IsDeleted","LastPasswordChange","LastLockOutDate", "LastLoginDate", "LastIPAddress" };
            result.AddRange(userFields);

            using (IDataContext ctx = DataContext.Instance())
            {
                // FirstName and LastName are excluded because they already appear in the fixed
                // list. DISTINCT removes repeats among profile property names, but a property with
                // the same name as another fixed field would still appear twice.
                result.AddRange(ctx.ExecuteQuery<string>(System.Data.CommandType.Text,
                    @"select distinct pd.PropertyName from {databaseOwner}{objectQualifier}ProfilePropertyDefinition
                pd where pd.PortalId = @0 and pd.PropertyName not in ('FirstName', 'LastName')", portalId).ToList());
            }
            return result;
        }
    }
}
