/*
 * Maps one row of ZalneLix_UMS_Pro_ImportProfiles through DNN's data annotations; the table key
 * ImportProfileId is filled in by the database on insert.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    /// <summary>
    /// A profile property definition staged by an import.
    /// </summary>
    [TableName("ZalneLix_UMS_Pro_ImportProfiles")]
    [PrimaryKey("ImportProfileId", AutoIncrement = true)]
    public class ImportProfileInfo
    {
        public int ImportProfileId { get; set; }
        /// <summary>
        /// This is nullable, so a row can be stored without an import.
        /// </summary>
        public int? ImportId { get; set; }
        public int PropertyDefinitionID { get; set; }
        public int ModuleDefID { get; set; }
        public bool Deleted { get; set; }
        public int DataType { get; set; }
        public string DefaultValue { get; set; }
        public string PropertyCategory { get; set; }
        public string PropertyName { get; set; }
        public int Length { get; set; }
        public bool Required { get; set; }
        public string ValidationExpression { get; set; }
        public int ViewOrder { get; set; }
        public bool Visible { get; set; }
        public string Visibility { get; set; }
    }
}
