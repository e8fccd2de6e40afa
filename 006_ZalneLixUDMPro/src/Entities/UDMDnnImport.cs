/*
 * Maps one import record to its DAL2 table. Each record ties a UserId and PortalId to a PeopleId
 * and ModuleId, with a Mapping string, and is keyed by the auto-increment DnnImportId.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    [TableName("ZalneLix_UDM_Pro_DnnImport"), PrimaryKey("DnnImportId", AutoIncrement = true)]
    public class UDMDnnImport : IEntity
    {
        [ColumnName("DnnImportId")]
        public int EntityId { get; set; }

        public int UserId { get; set; }
        public int PortalId { get; set; }
        public int PeopleId { get; set; }
        public int ModuleId { get; set; }
        public string Mapping { get; set; }
    }
}
