/*
 * DAL2 mapping onto the Users table, with UserId generated by the database on insert.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
  [TableName("Users")]
  [PrimaryKey("UserId", AutoIncrement = true)]
  public class Users {
    public int UserId { get; set; }
    public string Username { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public bool IsSuperUser { get; set; }
    public int AffiliateId { get; set; }
    public string Email { get; set; }
    public string DisplayName { get; set; }
    public bool UpdatePassword { get; set; }
    public string LastIPAddress { get; set; }
    public bool IsDeleted { get; set; }
    public int CreatedByUserID { get; set; }
    public DateTime CreatedOnDate { get; set; }
    public int LastModifiedByUserID { get; set; }
    public DateTime LastModifiedOnDate { get; set; }
    public Guid PasswordResetToken { get; set; }
    public DateTime PasswordResetExpiration { get; set; }
    public string LowerEmail { get; set; }
    /// <summary>
    /// LastActiveDate and Biography are IgnoreColumn, so DAL2 never loads or saves them. Unless
    /// code sets LastActiveDate, LastActiveDateStr formats DateTime.MinValue.
    /// </summary>
    [IgnoreColumn]
    public DateTime LastActiveDate { get; set; }
    [IgnoreColumn]
    public string Biography { get; set; }

    /// <summary>
    /// The three Str properties are getter-only ReadOnlyColumn members, so they are never written.
    /// Each shows only the short date in the current culture and drops the time.
    /// </summary>
    [ReadOnlyColumn]
    public string CreatedOnDateStr { get { return CreatedOnDate.ToShortDateString(); } }
    [ReadOnlyColumn]
    public string LastModifiedOnDateStr { get { return LastModifiedOnDate.ToShortDateString(); } }
    [ReadOnlyColumn]
    public string LastActiveDateStr { get { return LastActiveDate.ToShortDateString(); } }
  }
}
