namespace ZalneLix.UMS_Pro.Entities
{
    /// <summary>
    /// A role (or, from GetPortalsByUserId, only a portal) as the page's role and portal lists show it.
    /// </summary>
    public class RolesPopulateResponse
    {
        public int GroupId { get; set; }
        public string RoleName { get; set; }
        public int PortalId { get; set; }
        public int RoleID { get; set; }
    }
}
