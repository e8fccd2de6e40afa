/*
 * Fetches one global option row by its SettingName through the DNN DataContext. The name is bound
 * as @0 rather than concatenated into the SQL.
 */
using ZalneLix.UMS_Pro.Components.QueryAndActions;
using ZalneLix.UMS_Pro.Entities;
using System.Data;

namespace ZalneLix.UMS_Pro.Components
{
    public class GlobalOptionsRepository : EntityRepository<GlobalOptions>, IGlobalOptionsRepository
    {
        public GlobalOptions GetOptionByName(string optionName)
        {
            using (var ctx = DotNetNuke.Data.DataContext.Instance())
            {
                // An unknown option name gives null, so callers have to handle a missing option.
                return ctx.ExecuteSingleOrDefault<GlobalOptions>(CommandType.Text,
                    "select * from {databaseOwner}{objectQualifier}ZalneLix_UMS_Pro_GlobalOptions where SettingName = @0", optionName);
            }
        }
    }
}
