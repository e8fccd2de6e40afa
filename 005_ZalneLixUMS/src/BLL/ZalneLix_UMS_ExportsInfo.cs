using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Summary description for ZalneLix_UMS_ExportsInfo.
    /// </summary>
    public class ZalneLix_UMS_ExportsInfo
    {
        #region Private Declarations

        /// <summary>
        /// Identity key for this export; Equals and the hash use nothing else.
        /// </summary>
        private int mExportId;
        private int mPortalId;
        private string mExportTemplate;
        private string mDataFormat;
        private bool mZipFile;
        /// <summary>
        /// Used to split an export into numbered packages; its unit and any check for zero or
        /// negative values are left to other code.
        /// </summary>
        private int mPackageSize;
        private bool mPackageDisabled;

        #endregion

        #region Public Methods

        /// <summary>
        /// Summary for ExportId property.
        /// </summary>
        public int ExportId
        {
            get { return mExportId; }
            set { mExportId = value; }
        }

        /// <summary>
        /// Summary for PortalId property.
        /// </summary>
        public int PortalId
        {
            get { return mPortalId; }
            set { mPortalId = value; }
        }

        /// <summary>
        /// Summary for ExportTemplate property.
        /// </summary>
        public string ExportTemplate
        {
            get { return mExportTemplate; }
            set { mExportTemplate = value; }
        }

        /// <summary>
        /// Summary for DataFormat property.
        /// </summary>
        public string DataFormat
        {
            get { return mDataFormat; }
            set { mDataFormat = value; }
        }

        /// <summary>
        /// Summary for ZipFile property.
        /// </summary>
        public bool ZipFile
        {
            get { return mZipFile; }
            set { mZipFile = value; }
        }

        /// <summary>
        /// Summary for PackageSize property.
        /// </summary>
        public int PackageSize
        {
            get { return mPackageSize; }
            set { mPackageSize = value; }
        }

        /// <summary>
        /// Summary for PackageDisabled property.
        /// </summary>
        public bool PackageDisabled
        {
            get { return mPackageDisabled; }
            set { mPackageDisabled = value; }
        }


        /// <summary>
        /// Two exports with the same ExportId are equal even if their templates or formats differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            //Check for null and compare run-time types.
            if ((obj == null) || this.GetType() != obj.GetType())
            {
                return false;
            }
            ZalneLix_UMS_ExportsInfo p = (ZalneLix_UMS_ExportsInfo)obj;
            return (mExportId == p.ExportId);
        }

        /// <summary>
        /// Keep this hash in step with Equals; do not change ExportId while the object is stored in
        /// a hashed set.
        /// </summary>
        public override int GetHashCode()
        {
            return mExportId.GetHashCode();
        }
        #endregion
    }
}
