/*
 * Plain request and response types for role handling. They cover a role with its RSVP link, role
 * groups, the fields of a role edit request, and a page of role rows for a table.
 */
using System.Collections.Generic;
using ZalneLix.UMS_Pro.Entities;
using DotNetNuke.Security.Roles;

namespace ZalneLix.UMS_Pro.Domain
{
    public class RolePopulateResponse
    {
        public RoleInfo RoleInfo { get; set; }
        public string RSVPLink { get; set; }
    }

    public class GroupRoles 
    {
        public int RoleGroupId { get; set; }
        public string RoleGroupName { get; set; }
    }

    public class RolesRequest
    {
        public int RoleId { get; set; }
        public int GroupRoleId { get; set; }
        public int PortalId { get; set; }
        public string RoleName { get; set; }
        public string RoleDesc { get; set; }
        public bool IsPublic { get; set; }
        public int RoleStatus { get; set; }
        public bool IsAutoAssign { get; set; }
        public int SecurityMode{ get; set; }
        public string RSVPCode { get; set; }
        public string RSVPLink { get; set; }
        public string Icon { get; set; }
        public bool Copy { get; set; }
        public bool IsGroup { get; set; }
        public int RoleGroupId { get; set; }
    }
    /// <summary>
    /// Has the same shape as RolePopulateResponse: a DNN RoleInfo paired with an RSVP link string.
    /// </summary>
    public class PopulateRolesResponse
    {
        public RoleInfo RoleInfo { get; set; }
        public string RSVPLink { get; set; }
    }
    /// <summary>
    /// The lowercase names draw, recordsTotal, recordsFiltered and data match the keys the
    /// DataTables plugin reads from a server-side response.
    /// </summary>
    public class RolesTableResponse
    {
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public List<RoleTableInfo> data { get; set; }
    }
}
