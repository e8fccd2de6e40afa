using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Summary description for ZalneLix_UMS_ExportPackagesInfo.
    /// </summary>
    public class ZalneLix_UMS_ExportPackagesInfo
    {
        #region Private Declarations

        /// <summary>
        /// Key that Equals and GetHashCode depend on; it stays 0 until the data layer assigns it.
        /// </summary>
        private int mExportPackageId;
        private int mExportId;
        private int mUserId;
        private bool mIsExported;
        /// <summary>
        /// Position of this package within its export, in steps of the export's PackageSize.
        /// </summary>
        private int mPackageNo;

        #endregion

        #region Public Methods

        /// <summary>
        /// Summary for ExportPackageId property.
        /// </summary>
        public int ExportPackageId
        {
            get { return mExportPackageId; }
            set { mExportPackageId = value; }
        }

        /// <summary>
        /// Summary for ExportId property.
        /// </summary>
        public int ExportId
        {
            get { return mExportId; }
            set { mExportId = value; }
        }

        /// <summary>
        /// Summary for UserId property.
        /// </summary>
        public int UserId
        {
            get { return mUserId; }
            set { mUserId = value; }
        }

        /// <summary>
        /// Summary for IsExported property.
        /// </summary>
        public bool IsExported
        {
            get { return mIsExported; }
            set { mIsExported = value; }
        }

        /// <summary>
        /// Summary for PackageNo property.
        /// </summary>
        public int PackageNo
        {
            get { return mPackageNo; }
            set { mPackageNo = value; }
        }


        /// <summary>
        /// Equality uses ExportPackageId only, so flags like IsExported do not affect it.
        /// </summary>
        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }
            ZalneLix_UMS_ExportPackagesInfo p = (ZalneLix_UMS_ExportPackagesInfo)obj;
            return (mExportPackageId == p.ExportPackageId);
        }

        /// <summary>
        /// Changing ExportPackageId while the object sits in a hashed collection puts it in the
        /// wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return mExportPackageId.GetHashCode();
        }


        #endregion

    }
}
