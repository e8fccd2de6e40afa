/*
 * A user row staged during an import. It holds the raw user data string, whether it was imported,
 * whether the user exists, and a status log.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_ImportUsers")]
    [PrimaryKey("ImportUserId", AutoIncrement = true)]
    public class ImportUserInfo
    {
        public int ImportUserId { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserData { get; set; }
        public bool IsImported { get; set; }
        public string CreateStatusLog { get; set; }
        public int ImportId { get; set; }
        /// <summary>
        /// Nullable, so a staged user may belong to no package while still carrying its ImportId.
        /// </summary>
        public int? PackageId { get; set; }
        public bool IsUserExists { get; set; }
        public string UserImportInfo { get; set; }
    }

    

}
