/*
 * One row per portal listing a profile property definition id, with an auto-increment key.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_EUP_EncryptedProfiles")]
    [PrimaryKey("EncryptedProfileId", AutoIncrement = true)]
    public class EncryptedProfiles
    {
        public int EncryptedProfileId { get; set; }
        public int PropertyDefinitionId { get; set; }
        public int PortalId { get; set; }
    }
}
