/*
 * Plain holder pairing a role id with its name.
 */
namespace ZalneLix.UMS_Pro.Entities
{
    public class UMSRoleInfo
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }
    }
}
