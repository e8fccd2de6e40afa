namespace ZalneLix.UMS_Pro.Entities
{
    /// <summary>
    /// A row of the roles grid (procedure RolesTable).
    /// </summary>
    public class RoleTableInfo
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }
        public int PortalID { get; set; }
    }
}
