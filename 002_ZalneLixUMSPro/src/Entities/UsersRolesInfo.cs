/*
 * Holder for one user-role link with optional effective and expiry dates.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities {

  public class UsersRolesInfo {
    public int UserRoleId { get; set; }
    public int RoleId { get; set; }
    public int PortalId { get; set; }
    public int UserID { get; set; }
    public string UserName { get; set; }
    public DateTime? EffectiveDate { get; set; }
    public DateTime? ExpiryDate { get; set; }

    /// <summary>
    /// A missing date displays as "-" instead of failing on .Value, and a present date uses the
    /// current culture's short date.
    /// </summary>
    [ReadOnlyColumn]
    public string EffectiveDateStr { get { return EffectiveDate.HasValue ? EffectiveDate.Value.ToShortDateString() : "-"; } }
    [ReadOnlyColumn]
    public string ExpiryDateStr { get { return ExpiryDate.HasValue ? ExpiryDate.Value.ToShortDateString() : "-"; } }

  }
}
