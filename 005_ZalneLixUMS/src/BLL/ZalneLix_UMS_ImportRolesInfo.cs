/*
 * Carries one role record for an import as private fields behind get/set properties, with no
 * validation. ZalneLix_UMS_ImportRolesController.Add reads every property except ImportRoleId and
 * passes them to the data provider, returning the provider's result converted to an int.
 * ImportRoleId is the only value Equals and GetHashCode look at.
 */
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL
{
    public class ZalneLix_UMS_ImportRolesInfo
    {
        #region Private Declarations

        /// <summary>
        /// This is the identity key for Equals and GetHashCode. It stays 0 until set, so any two
        /// instances that have not been given an id compare equal.
        /// </summary>
        private int mImportRoleId;
        private int mPackageId;
        private int mRoleId;
        private int mPortalId;
        private string mRoleName;
        private string mDescription;
        /// <summary>
        /// ServiceFee and TrialFee are single-precision floats, so some decimal amounts are not
        /// held exactly; for example 0.1f is slightly more than one tenth.
        /// </summary>
        private float mServiceFee;
        private string mBillingFrequency;
        private int mTrialPeriod;
        private string mTrialFrequency;
        private int mBillingPeriod;
        private float mTrialFee;
        private bool mIsPublic;
        private bool mAutoAssignment;
        private int mImportId;

        #endregion


        public int ImportRoleId
        {
            get { return mImportRoleId; }
            set { mImportRoleId = value; }
        }

        public int PackageId
        {
            get { return mPackageId; }
            set { mPackageId = value; }
        }

        public int RoleId
        {
            get { return mRoleId; }
            set { mRoleId = value; }
        }

        public int PortalId
        {
            get { return mPortalId; }
            set { mPortalId = value; }
        }

        public string RoleName
        {
            get { return mRoleName; }
            set { mRoleName = value; }
        }

        public string Description
        {
            get { return mDescription; }
            set { mDescription = value; }
        }
        public float ServiceFee
        {
            get { return mServiceFee; }
            set { mServiceFee = value; }
        }

        public string BillingFrequency
        {
            get { return mBillingFrequency; }
            set { mBillingFrequency = value; }
        }

        public int TrialPeriod
        {
            get { return mTrialPeriod; }
            set { mTrialPeriod = value; }
        }

        public string TrialFrequency
        {
            get { return mTrialFrequency; }
            set { mTrialFrequency = value; }
        }

        public int BillingPeriod
        {
            get { return mBillingPeriod; }
            set { mBillingPeriod = value; }
        }

        public float TrialFee
        {
            get { return mTrialFee; }
            set { mTrialFee = value; }
        }


        public bool IsPublic
        {
            get { return mIsPublic; }
            set { mIsPublic = value; }
        }

        public bool AutoAssignment
        {
            get { return mAutoAssignment; }
            set { mAutoAssignment = value; }
        }

        public int ImportId
        {
            get { return mImportId; }
            set { mImportId = value; }
        }

        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }
            ZalneLix_UMS_ImportRolesInfo p = (ZalneLix_UMS_ImportRolesInfo)obj;
            return (mImportRoleId == p.ImportRoleId);
        }

        public override int GetHashCode()
        {
            // This hashes the same single field that Equals compares, so equal objects always give
            // equal hashes. Changing ImportRoleId while the object sits in a Hashtable or HashSet
            // leaves it stored under its old hash, where lookups can no longer find it.
            return mImportRoleId.GetHashCode();
        }
    }
}
