/*
 * One import run and its options. It records the uploaded file, its uploader and portal, and a
 * numeric mode. Duplicate handling, password generation, role and profile flags, and mapping
 * settings sit beside SQL, LDAP and connection strings for other kinds of source.
 */
using System;
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_Imports")]
    [PrimaryKey("ImportId", AutoIncrement = true)]
    public class ImportInfo
    {
        public int ImportId { get; set; }
        public string FileName { get; set; }
        public DateTime UploadedDate { get; set; }
        public int UploadedBy { get; set; }
        public int PortalId { get; set; }
        public int ImportMode { get; set; }
        public string HandlingDuplicates { get; set; }
        public string ImportWithSuffix { get; set; }
        public bool SendNotification { get; set; }
        /// <summary>
        /// Plain bool options are stored as non-null columns, unlike ExpiryDate below.
        /// </summary>
        public bool Authorized { get; set; }
        public bool GeneratePasswords { get; set; }
        public int GeneratePasswordsType { get; set; }
        public string EmailTemplate { get; set; }
        public bool ImportExistsUpdateUserData { get; set; }
        public bool ImportExistsUpdate_PasswordUpdate { get; set; }
        public bool AddRoles { get; set; }
        public bool AddUserRoles { get; set; }
        public string MappingSchema { get; set; }
        public bool ImportControlled { get; set; }
        public bool ReadFirstRow { get; set; }
        /// <summary>
        /// SqlString, LDAPParameters and ConnectionString are plain strings, and each may be null
        /// when its source is not used.
        /// </summary>
        public string SqlString { get; set; }
        public string LDAPParameters { get; set; }
        public string ConnectionString { get; set; }
        public string AdditionalRolesXML { get; set; }
        public string MappingType { get; set; }
        public bool ImportNotEmptyProfileData { get; set; }
        public bool EnableAuditTracking { get; set; }
        /// <summary>
        /// Nullable, so an import can be saved with no expiry date at all.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }
    }
}
