/*
 * One row per portal listing an allowed profile property definition id.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_EUP_ProfilesAllowed")]
    [PrimaryKey("AllowedProfileId", AutoIncrement = true)]
    public class ProfilesAllowed
    {
        public int AllowedProfileId { get; set; }
        public int PropertyDefinitionId { get; set; }
        public int PortalId { get; set; }
    }
}
