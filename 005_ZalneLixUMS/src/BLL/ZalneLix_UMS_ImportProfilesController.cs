using System;
using DotNetNuke.Common.Utilities;

namespace ZalneLix.UMS.BLL
{
    /// <summary>
    /// Controller for profile-property import rows; it only forwards to the data layer.
    /// </summary>
    public class ZalneLix_UMS_ImportProfilesController
    {
            #region CRUD Methods

        /// <summary>
        /// This method corresponds to the method of the same name in the DataProvider class
        /// and makes a call to it.
        /// </summary>
        public int Add(ZalneLix_UMS_ImportProfilesInfo zalneLix_UMS_ImportProfiles)
        {
            // Every field of the info object goes to the data layer in one call, so a new column
            // needs the provider signature and this argument list changed together.
            return Convert.ToInt32(ZalneLix.UMS.DAL.DataProvider.Instance().ZalneLix_UMS_ImportProfilesAdd(zalneLix_UMS_ImportProfiles.PropertyDefinitionID, zalneLix_UMS_ImportProfiles.ModuleDefID, zalneLix_UMS_ImportProfiles.Deleted, zalneLix_UMS_ImportProfiles.DataType, zalneLix_UMS_ImportProfiles.DefaultValue, zalneLix_UMS_ImportProfiles.PropertyCategory, zalneLix_UMS_ImportProfiles.PropertyName, zalneLix_UMS_ImportProfiles.Length, zalneLix_UMS_ImportProfiles.Required, zalneLix_UMS_ImportProfiles.ValidationExpression, zalneLix_UMS_ImportProfiles.ViewOrder, zalneLix_UMS_ImportProfiles.Visible, zalneLix_UMS_ImportProfiles.ImportId, zalneLix_UMS_ImportProfiles.Visibility));
        }

        #endregion

     }
 }
