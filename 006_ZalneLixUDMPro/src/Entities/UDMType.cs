using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UDM_Pro.Entities
{
    /// <summary>
    /// Maps to the ZalneLix_UDM_Pro_Type table; TypeId is the auto-increment key, exposed here as
    /// EntityId.
    /// </summary>
    [TableName("ZalneLix_UDM_Pro_Type")]
    //setup the primary key for table
    [PrimaryKey("TypeId", AutoIncrement = true)]
    public class UDMType : IEntity
    {
        [ColumnName("TypeId")]
        public int EntityId { get; set; }
        public string TypeName { get; set; }
    }
}
