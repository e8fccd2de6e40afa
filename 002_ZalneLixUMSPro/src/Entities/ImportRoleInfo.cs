/*
 * A role row staged during an import, with fee, trial and billing fields, and public and
 * auto-assign flags.
 */
using DotNetNuke.ComponentModel.DataAnnotations;

namespace ZalneLix.UMS_Pro.Entities
{
    [TableName("ZalneLix_UMS_Pro_ImportRoles")]
    [PrimaryKey("ImportRoleId", AutoIncrement = true)]
    public class ImportRoleInfo
    {
        public int ImportRoleId { get; set; }
        /// <summary>
        /// PackageId and ImportId are nullable, so a staged role can exist with neither link set.
        /// </summary>
        public int? PackageId { get; set; }
        public int RoleId { get; set; }
        public int PortalId { get; set; }
        public string RoleName { get; set; }
        public string Description { get; set; }
        public string ServiceFee { get; set; }
        public string BillingFrequency { get; set; }
        public int TrialPeriod { get; set; }
        public string TrialFrequency { get; set; }
        public int BillingPeriod { get; set; }
        /// <summary>
        /// TrialFee is a decimal while ServiceFee above is a string, so the two fees differ in
        /// type.
        /// </summary>
        public decimal TrialFee { get; set; }
        public bool IsPublic { get; set; }
        public bool AutoAssignment { get; set; }
        public int? ImportId { get; set; }
    }
}
