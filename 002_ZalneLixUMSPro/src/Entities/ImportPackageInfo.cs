/*
 * One package of an import, with a numeric status and a date, linked to its import by ImportId.
 */
using DotNetNuke.ComponentModel.DataAnnotations;
using System;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_ImportPackages")]
    [PrimaryKey("PackageId", AutoIncrement = true)]
    public class ImportPackageInfo
    {
        public int PackageId { get; set; }
        public int ImportId { get; set; }
        public int Status { get; set; }
        public DateTime ImportDate { get; set; }
    }
}
