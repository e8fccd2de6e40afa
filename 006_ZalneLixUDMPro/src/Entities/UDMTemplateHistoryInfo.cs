/*
 * Entity for the ZalneLix_UDM_Pro_TemplatesHistory table, mapped through DotNetNuke data
 * annotations with the auto-increment HistoryId exposed as EntityId.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_TemplatesHistory")]
    //setup the primary key for table
    [PrimaryKey("HistoryId", AutoIncrement = true)]
    public class UDMTemplateHistoryInfo : IEntity
    {
        [ColumnName("HistoryId")]
        public int EntityId { get; set; }
        public int TemplateId { get; set; }
        public int VersionNumber { get; set; }
        public DateTime DateUpdated { get; set; }
        public int UpdatedBy { get; set; }

        /// <summary>
        /// Built from DateUpdated as the short date, a space, then the short time, both in the
        /// current culture; ReadOnlyColumn keeps it out of writes.
        /// </summary>
        [ReadOnlyColumn]
        public string DateUpdatedStr { get { return DateUpdated.ToShortDateString() + " " + DateUpdated.ToShortTimeString(); } }

        /// <summary>
        /// ReadOnlyColumn means it is never written. It is filled only when a query returns that
        /// column.
        /// </summary>
        [ReadOnlyColumn]
        public string UpdatedByUsername { get; set; }
    }
}
