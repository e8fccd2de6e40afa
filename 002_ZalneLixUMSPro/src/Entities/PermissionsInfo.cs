/*
 * One permission row for an action and role in a portal, with included and excluded flags and a
 * comma-separated portal list. A read-only property turns that list into strings on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_Permissions")]
    [PrimaryKey("PermissionId", AutoIncrement = true)]
    public class PermissionsInfo
    {
        public int PermissionId { get; set; }
        public int ActionType { get; set; }
        public int ActionId { get; set; }
        public int RoleId { get; set; }
        public int PortalId { get; set; }
        public bool Included { get; set; }
        public bool Excluded { get; set; }
        public string PortalsList { get; set; }

        [ReadOnlyColumn] public string ActionName { get; set; }
        /// <summary>
        /// Builds a new list on every get. Null, empty or whitespace gives an empty list, "5" gives
        /// ["5"], and "3,7" gives ["3","7"]. Parts are not trimmed, so "3, 7" yields "3" and " 7",
        /// and a trailing comma adds an empty entry.
        /// </summary>
        [ReadOnlyColumn] public List<string> PortalsListArray {
            get
            {
                if (string.IsNullOrWhiteSpace(PortalsList))
                {
                    return new List<string>();
                }
                else
                {
                    if (!PortalsList.Contains(","))
                    {
                        return new List<string> { PortalsList };
                    }
                    else
                    {
                        return PortalsList.Split(',').ToList();
                    }
                }
            }
        }
    }
}
