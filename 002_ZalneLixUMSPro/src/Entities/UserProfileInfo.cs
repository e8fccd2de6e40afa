/*
 * DAL2 mapping for a per-user profile row. UserProfileId is generated by the database, and
 * LastUpdateDate is non-nullable, so an unset date reads as DateTime.MinValue.
 */
using DotNetNuke.ComponentModel.DataAnnotations;
using System;
namespace ZalneLix.UMS_Pro.Entities
{
    [DotNetNuke.ComponentModel.DataAnnotations.TableNameAttribute("ZalneLix_UMS_Pro_UserProfile")]
    [DotNetNuke.ComponentModel.DataAnnotations.PrimaryKeyAttribute("UserProfileId", AutoIncrement = true)]
    public class UserProfileInfo
    {
        public int UserProfileId { get; set; }
        public int UserId { get; set; }
        public DateTime LastUpdateDate { get; set; }
    }
}
