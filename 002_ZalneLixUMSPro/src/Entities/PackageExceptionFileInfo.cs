/*
 * A file stored as bytes in a row and tied to a package by PackageId.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_PackageExceptionFiles")]
    [PrimaryKey("ExceptionId", AutoIncrement = true)]
    public class PackageExceptionFileInfo
    {
        public int ExceptionId { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The file contents sit in the row itself as a byte array.
        /// </summary>
        public byte[] FileData { get; set; }
        public int PackageId { get; set; }
    }
}
