using System;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Controller for role import rows.
    /// </summary>
    public class ZalneLix_UMS_ImportRolesController
    {
            #region CRUD Methods

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public int Add(ZalneLix_UMS_ImportRolesInfo zalneLixUMSImportRoles)
        {
            // ImportRoleId is never passed here, so the data layer supplies the key and the
            // returned value is taken as the new id; a null or non-numeric return makes
            // Convert.ToInt32 throw.
            return Convert.ToInt32(ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ImportRolesAdd(zalneLixUMSImportRoles.PackageId, zalneLixUMSImportRoles.RoleId, zalneLixUMSImportRoles.PortalId, zalneLixUMSImportRoles.RoleName, zalneLixUMSImportRoles.Description, zalneLixUMSImportRoles.ServiceFee, zalneLixUMSImportRoles.BillingFrequency, zalneLixUMSImportRoles.TrialPeriod, zalneLixUMSImportRoles.TrialFrequency, zalneLixUMSImportRoles.BillingPeriod, zalneLixUMSImportRoles.TrialFee, zalneLixUMSImportRoles.IsPublic, zalneLixUMSImportRoles.AutoAssignment, zalneLixUMSImportRoles.ImportId));
        }

        #endregion

     }
 }
