/*
 * Pairs an ImportId with a RoleId under its own ImportRoleId, which alone drives Equals and
 * GetHashCode. The fields are plain ints with no validation.
 */
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL
{
    public class ZalneLix_UMS_ImportsRolesInfo
    {
        #region Private Declarations

        private int mImportRoleId;
        private int mImportId;
        private int mRoleId;
        private int mExpirationDate;

        #endregion


        public int ImportRoleId
        {
            get { return mImportRoleId; }
            set { mImportRoleId = value; }
        }


        public int ImportId
        {
            get { return mImportId; }
            set { mImportId = value; }
        }


        public int RoleId
        {
            get { return mRoleId; }
            set { mRoleId = value; }
        }


        /// <summary>
        /// ExpirationDate is an int, not a DateTime. It defaults to 0, and this class does not say
        /// what its units mean.
        /// </summary>
        public int ExpirationDate
        {
            get { return mExpirationDate; }
            set { mExpirationDate = value; }
        }

        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }
            ZalneLix_UMS_ImportsRolesInfo p = (ZalneLix_UMS_ImportsRolesInfo)obj;
            // The runtime types must match, so a subclass instance never equals a base instance.
            // After that, only ImportRoleId decides equality, whatever ImportId or RoleId hold.
            return (mImportRoleId == p.ImportRoleId);
        }

        public override int GetHashCode()
        {
            return mImportRoleId.GetHashCode();
        }
    }
}
