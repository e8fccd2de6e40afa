using System;
using System.Collections;
using DotNetNuke.Common.Utilities;
using System.Data;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Controller class for ZalneLix_UMS_Exports
    /// </summary>
    public class ZalneLix_UMS_ExportsController
    {
        #region CRUD Methods

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public int Add(ZalneLix_UMS_ExportsInfo zalneLix_UMS_Exports)
        {
            // ExportId is omitted because the data layer assigns it; the returned value becomes
            // the new export's id.
            return Convert.ToInt32(ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportsAdd(zalneLix_UMS_Exports.PortalId, zalneLix_UMS_Exports.ExportTemplate, zalneLix_UMS_Exports.DataFormat, zalneLix_UMS_Exports.ZipFile, zalneLix_UMS_Exports.PackageSize, zalneLix_UMS_Exports.PackageDisabled));
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public void Update(ZalneLix_UMS_ExportsInfo zalneLix_UMS_Exports)
        {
            // Every column is written, so load the row with GetItem first and then change it, or
            // fields left unset will overwrite stored values.
            ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportsUpdate(zalneLix_UMS_Exports.ExportId, zalneLix_UMS_Exports.PortalId, zalneLix_UMS_Exports.ExportTemplate, zalneLix_UMS_Exports.DataFormat, zalneLix_UMS_Exports.ZipFile, zalneLix_UMS_Exports.PackageSize, zalneLix_UMS_Exports.PackageDisabled);
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public void Delete(int ExportId)
        {
            // Only the export row is removed here; its packages are cleared through the packages
            // controller.
            ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportsDelete(ExportId);
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public ZalneLix_UMS_ExportsInfo GetItem(int ExportId)
        {
            // Stays null if no export has this id.
            ZalneLix_UMS_ExportsInfo newItem = null;

            IDataReader dr = null;
            try
            {
                dr = ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportsGet(ExportId);
                // Mapping has to happen while the reader is open, which is why it sits inside the
                // try.
                newItem = CBO.FillObject<ZalneLix_UMS_ExportsInfo>(dr);
            }
            finally
            {
                // The reader is released on both success and failure, so the connection is not
                // held.
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }

            return newItem;
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public int CountAll()
        {
            // A null result from the data layer converts to 0.
            return Convert.ToInt32(ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportsCountAll());
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public ArrayList GetAll()
        {
            ArrayList newItem = null;

            IDataReader dr = null;
            try
            {
                dr = ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportsGetAll();
                // An empty result gives an empty ArrayList; each item is a
                // ZalneLix_UMS_ExportsInfo that must be cast back.
                newItem = CBO.FillCollection(dr, typeof(ZalneLix_UMS_ExportsInfo));
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                    dr = null;
                }
            }

            return newItem;
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public void DeleteAll()
        {
            // Clears all exports at once, whatever their PortalId.
            ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportsDeleteAll();
        }

        #endregion

    }
}
