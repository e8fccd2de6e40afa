using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    /// <summary>
    /// The mapper treats ExportPackageId as the auto-increment key; ExportId links the
    /// package to its export.
    /// </summary>
    [TableName("ZalneLix_UMS_Pro_ExportPackages")]
    [PrimaryKey("ExportPackageId", AutoIncrement = true)]
    public class ExportPackageInfo
    {
        public int ExportPackageId { get; set; }
        public int ExportId { get; set; }
        public int UserId { get; set; }
        public bool IsExported { get; set; }
        public int PackageNo { get; set; }
       
    }
}
