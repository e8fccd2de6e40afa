/*
 * Holds the settings of one import as auto-properties with no logic of their own: text fields,
 * ints and flags covering passwords, roles, notification and duplicate handling. Nothing in this
 * class checks how these values fit together. Equality and hashing use ImportId only.
 */
using System;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Summary description for ZalneLix_UMS_ImportsInfo.
    /// </summary>
    public class ZalneLix_UMS_ImportsInfo
    {
        #region Public Methods

        public int ImportId { get; set; }


        public string FileName { get; set; }


        public string ConnectionString { get; set; }


        public string SqlString { get; set; }


        public string LDAPParameters { get; set; }


        public string EmailTemplate { get; set; }


        public string MappingSchema { get; set; }


        /// <summary>
        /// DateTime is a value type, so an unset UploadedDate reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime UploadedDate { get; set; }


        public int UploadedBy { get; set; }


        public int PortalId { get; set; }


        /// <summary>
        /// ImportMode and GeneratePasswordsType are raw ints, and this class enforces no range on
        /// them; any int value is stored as given.
        /// </summary>
        public int ImportMode { get; set; }


        public string HandlingDuplicates { get; set; }


        public string ImportWithSuffix { get; set; }


        public bool SendNotification { get; set; }


        public bool ImportControlled { get; set; }


        public bool Authorized { get; set; }


        public bool GeneratePasswords { get; set; }


        public int GeneratePasswordsType { get; set; }


        public bool ImportExistsUpdateUserData { get; set; }


        public bool ImportExistsUpdate_PasswordUpdate { get; set; }


        public bool AddRoles { get; set; }


        public bool AddUserRoles { get; set; }


        public bool ReadFirstRow { get; set; }


        public string AdditionalRolesXML { get; set; }


        public string MappingType { get; set; }

        public bool ImportNotEmptyProfileData { get; set; }

        public bool EnableAuditTracking { get; set; }

        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }
            ZalneLix_UMS_ImportsInfo p = (ZalneLix_UMS_ImportsInfo)obj;
            // Equality needs the identical runtime type and the same ImportId. Two imports still
            // at the default ImportId of 0 therefore compare equal.
            return (ImportId == p.ImportId);
        }

        public override int GetHashCode()
        {
            return ImportId.GetHashCode();
        }

        #endregion

    }
}
