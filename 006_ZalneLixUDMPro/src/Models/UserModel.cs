/*
 * One DNN user row for the users grid: ids, username, names, photo, address, email and an Edit
 * string, with no table mapping attributes.
 */
using DotNetNuke.ComponentModel.DataAnnotations;
using System.Web;

namespace ZalneLix.UDM_Pro.Models
{
    public class UserModel
    {
        public int UserId { get; set; }
        public int PortalId { get; set; }
        public string Edit { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Photo { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Checkbox and IsImported carry ReadOnlyColumn, so DAL2 leaves them out of inserts and
        /// updates; they hold per-row display and import state only.
        /// </summary>
        [ReadOnlyColumn]
        public string Checkbox { get; set; }
        [ReadOnlyColumn]
        public bool IsImported { get; set; }
    }
}
