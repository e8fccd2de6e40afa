using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    /// <summary>
    /// Maps to the ZalneLix_UDM_Pro_Templates table; TemplateId is exposed as EntityId.
    /// </summary>
    [TableName("ZalneLix_UDM_Pro_Templates")]
    //setup the primary key for table
    [PrimaryKey("TemplateId", AutoIncrement = true)]
    public class UDMTemplateInfo : IEntity
    {
        [ColumnName("TemplateId")]
        public int EntityId { get; set; }
        public string TemplateName { get; set; }
    }
}
