using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    /// <summary>
    /// The declared key ExportId differs from the ExportPackageId field, so the mapper treats
    /// ExportId as the auto-increment key.
    /// </summary>
    [TableName("ZalneLix_UMS_Pro_ExportPackages")]
    [PrimaryKey("ExportId", AutoIncrement = true)]
    public class ExportPackageInfo
    {
        public int ExportPackageId { get; set; }
        public int ExportId { get; set; }
        public int UserId { get; set; }
        public bool IsExported { get; set; }
        public int PackageNo { get; set; }
       
    }
}
