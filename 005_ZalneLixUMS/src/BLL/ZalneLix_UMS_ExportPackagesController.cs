using System;
using System.Collections;
using DotNetNuke.Common.Utilities;
using System.Data;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Controller class for ZalneLix_UMS_ExportPackages
    /// </summary>
    public class ZalneLix_UMS_ExportPackagesController
    {
        #region CRUD Methods

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public int Add(ZalneLix_UMS_ExportPackagesInfo zalneLix_UMS_ExportPackages)
        {
            // ExportPackageId is not passed; the value returned by the data layer is taken as the
            // new package id.
            return Convert.ToInt32(ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportPackagesAdd(zalneLix_UMS_ExportPackages.ExportId, zalneLix_UMS_ExportPackages.UserId, zalneLix_UMS_ExportPackages.IsExported, zalneLix_UMS_ExportPackages.PackageNo));
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public void Update(ZalneLix_UMS_ExportPackagesInfo zalneLix_UMS_ExportPackages)
        {
            // Update sends every column, so fields left unset on the object are written back as
            // their defaults.
            ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportPackagesUpdate(zalneLix_UMS_ExportPackages.ExportPackageId, zalneLix_UMS_ExportPackages.ExportId, zalneLix_UMS_ExportPackages.UserId, zalneLix_UMS_ExportPackages.IsExported, zalneLix_UMS_ExportPackages.PackageNo);
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public void Delete(int ExportPackageId)
        {
            ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportPackagesDelete(ExportPackageId);
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public ZalneLix_UMS_ExportPackagesInfo GetItem(int ExportPackageId)
        {
            // Stays null when the reader yields no row, so callers must check for null.
            ZalneLix_UMS_ExportPackagesInfo newItem = null;

            IDataReader dr = null;
            try
            {
                dr = ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportPackagesGet(ExportPackageId);
                // CBO.FillObject reads the first row into a new object and leaves it null when
                // there is none.
                newItem = CBO.FillObject<ZalneLix_UMS_ExportPackagesInfo>(dr);
            }
            finally
            {
                // The finally block closes the reader even if the mapping throws, which releases
                // its connection; the null check covers the provider itself throwing before dr is
                // assigned.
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
            // Convert.ToInt32 gives 0 for a null result and throws for text that is not numeric.
            return Convert.ToInt32(ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportPackagesCountAll());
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
                dr = ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportPackagesGetAll();
                // FillCollection yields an empty list, not null, when the reader has no rows.
                newItem = CBO.FillCollection(dr, typeof(ZalneLix_UMS_ExportPackagesInfo));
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
            // Removes every package row for every export, not just those of one export.
            ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportPackagesDeleteAll();
        }

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public ArrayList GetByZalneLix_UMS_Exports(int ExportId)
        {
            // Returns the packages of a single export; combine with PackageNo to put them in
            // order.
            ArrayList newItem = null;

            IDataReader dr = null;
            try
            {
                dr = ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ExportPackagesByZalneLix_UMS_Exports(ExportId);
                // The reader is mapped before the finally block runs, because a closed reader
                // cannot be read.
                newItem = CBO.FillCollection(dr, typeof(ZalneLix_UMS_ExportPackagesInfo));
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


        #endregion

    }
}
