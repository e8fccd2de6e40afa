using System;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Controller for user-role import rows; it keeps no state, so one instance can be shared.
    /// </summary>
    public class ZalneLix_UMS_ImportUserRolesController
    {
            #region CRUD Methods

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public int Add(ZalneLix_UMS_ImportUserRolesInfo zalneLix_UMS_ImportUserRoles)
        {
            // UserRoleId is passed through to the data layer as given; Convert.ToInt32 throws if
            // the provider returns null or a value that is not numeric.
            return Convert.ToInt32(ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ImportUserRolesAdd(zalneLix_UMS_ImportUserRoles.UserRoleId, zalneLix_UMS_ImportUserRoles.UserId, zalneLix_UMS_ImportUserRoles.RoleId, zalneLix_UMS_ImportUserRoles.ExpiryDate, zalneLix_UMS_ImportUserRoles.EffectiveDate, zalneLix_UMS_ImportUserRoles.IsTrialUsed, zalneLix_UMS_ImportUserRoles.ImportId, zalneLix_UMS_ImportUserRoles.RoleName, zalneLix_UMS_ImportUserRoles.Username));
        }

        #endregion

     }
 }
