/*
 * Actions maps one row of a table through the DNN data-annotation attributes, with an
 * auto-increment key, and holds email fields, flags and role-id strings. ActionsPermissions has no
 * table attributes and only pairs an action id and name with a type number and type name.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_Actions")]
    [PrimaryKey("ActionId", AutoIncrement = true)]
    public class Actions
    {
        public int ActionId { get; set; }
        public string ActionName { get; set; }
        public string ChoosenAction { get; set; }
        public int QueryId { get; set; }
        public int PortalId { get; set; }
        public string FromEmail { get; set; }
        public string ToEmail { get; set; }
        public string CCEmail { get; set; }
        public string BCCEmail { get; set; }
        public string SubjectEmail { get; set; }
        public string BodyEmail { get; set; }
        public bool NotifyUser { get; set; }
        public bool DeleteAdmins { get; set; }
        /// <summary>
        /// Both role-id fields hold their ids in one string each; nothing in this class splits or
        /// checks them.
        /// </summary>
        public string RoleIdsToRemove { get; set; }
        public string RoleIdsToSet { get; set; }
    }
    /// <summary>
    /// With no TableName or PrimaryKey attribute, these annotations do not bind this class to a
    /// table.
    /// </summary>
    public class ActionsPermissions
    {
        public int ActionId { get; set; }
        public string ActionName { get; set; }
        public int ActionType { get; set; }
        public string TypeName { get; set; }

    }
}
