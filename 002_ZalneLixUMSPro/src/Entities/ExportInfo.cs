/*
 * One export definition per row: a portal, a name and template, a numeric data format, zip and
 * package options, and a target path.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_Exports")]
    [PrimaryKey("ExportId", AutoIncrement = true)]
    public class ExportInfo
    {
        public int ExportId { get; set; }
        public int PortalId { get; set; }
        public string ExportName { get; set; }
        public string ExportTemplate { get; set; }
        public int DataFormat { get; set; }
        public bool ZipFile { get; set; }
        public int PackageSize { get; set; }
        public bool PackageDisabled { get; set; }
        public string ExportPath { get; set; }
        /// <summary>
        /// All user ids for the export are held in this one string.
        /// </summary>
        public string ExportUserIds { get; set; }


    }
}
